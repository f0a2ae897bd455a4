/*
 * Lets the user pick one record of the type given in RetParams from a browsable grid, and hands
 * its ID and name back through that same object. Window_Loaded adapts the title and buttons to the
 * type. StartGrid then defines the columns, binds the grid to the type's ONEX table and, for
 * projects and goods, filters by the current location. Enter and the Select button both end in
 * Select, which copies the ID and Name of the current row into RetParams and closes. The other
 * buttons open a new project, a read-only short address or the row's properties, and each returns
 * focus to the grid afterwards.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

// Dorleno.Miscellaneous

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for JWPBSelection.xaml
    /// </summary>
    public partial class JWPBSelection : Window
    {
        /// <summary>
        /// Shared with the caller: it brings in the record type and an optional starting ID, and
        /// carries back ID, Name and Cancelled. It must be assigned before the window loads,
        /// because Window_Loaded reads it at once.
        /// </summary>
        public ReturnValue RetParams;

        public JWPBSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Title = "Select " + Utility.GetJWPBNName(RetParams.JWPBNType);
            // Note reasons get neither a New nor a Properties button; every other type gets New
            // with its type name appended to the button text from the XAML.
            if (RetParams.JWPBNType == JWPBNTypes.NoteReason)
            {
                this.NewButton.Visibility = Visibility.Hidden;
                this.Properties.Visibility = Visibility.Hidden;
            }
            else
            {
                this.NewButton.Content = ((string)this.NewButton.Content) + " " + Utility.GetJWPBNName(RetParams.JWPBNType);
            }
            // The Address button is hidden for BOM, note reasons and projects, and stays visible
            // for every other type.
            if (RetParams.JWPBNType == JWPBNTypes.BOM || RetParams.JWPBNType == JWPBNTypes.NoteReason || RetParams.JWPBNType == JWPBNTypes.Project)
            {
                Address.Visibility = Visibility.Hidden;
            }
            // If building or positioning the grid fails, the window is marked with Invalidate, and
            // Select and Address both check IsValid before touching the grid.
            try
            {
                StartGrid();
                // A positive incoming ID moves the grid to that record; zero or less leaves the
                // position as Start set it.
                if (RetParams.ID > 0)
                {
                    JWPBGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            PushFocus();
        }

        /// <summary>
        /// NAME is the sort column and fills the spare width, and ID is the hidden primary key that
        /// Select and Properties read back from the current row.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn oColumn = new DGridColumn(DGridColumnType.TextBox, JWPBGrid);
            oColumn.DataType = DGridDataType.String;
            oColumn.Header = "Name";
            oColumn.Footer = "";
            oColumn.FieldName = "NAME";
            oColumn.Width = 360;
            oColumn.IsSortColumn = true;
            oColumn.FillGrid = true;
            JWPBGrid.Columns.Add(oColumn);
            // Job work carries a hidden SHORTADDRESS column so Address_Click can read the short address
            // ID of the current row.
            if (RetParams.JWPBNType == JWPBNTypes.JobWork)
            {
                oColumn = new DGridColumn(DGridColumnType.TextBox, JWPBGrid);
                oColumn.DataType = DGridDataType.Integer;
                oColumn.Header = "AD";
                oColumn.Footer = "";
                oColumn.FieldName = "SHORTADDRESS";
                oColumn.Hidden = true;
                oColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
                JWPBGrid.Columns.Add(oColumn);
            }
            if (RetParams.JWPBNType == JWPBNTypes.Project)
            {
                oColumn = new DGridColumn(DGridColumnType.TextBox, JWPBGrid);
                oColumn.DataType = DGridDataType.String;
                oColumn.Header = "Customer";
                oColumn.Footer = "";
                oColumn.FieldName = "CUSTOMER";
                // Customer is not a stored column; Function asks the browse for ONEX.GETPEOPLE
                // applied to the PEOPLE field, aliased as CUSTOMER.
                oColumn.Function = "ONEX.GETPEOPLE(PEOPLE) AS CUSTOMER";
                JWPBGrid.Columns.Add(oColumn);
            }
            oColumn = new DGridColumn(DGridColumnType.TextBox, JWPBGrid);
            oColumn.DataType = DGridDataType.Integer;
            oColumn.Header = "ID";
            oColumn.Footer = "";
            oColumn.FieldName = "ID";
            oColumn.IsPrimaryKey = true;
            oColumn.Hidden = true;
            oColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            JWPBGrid.Columns.Add(oColumn);
            JWPBGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            JWPBGrid.BrowseData = new SQLBrowse(JWPBGrid, ConnectionString.Database, "ONEX." + Utility.GetJWPBNTable(RetParams.JWPBNType), null, null);
            JWPBGrid.Start();
            // Projects and job work are limited to the current Settings.Location. The filter is
            // registered under the key PRO after Start has already run, and Reset follows it.
            if (RetParams.JWPBNType == JWPBNTypes.Project || RetParams.JWPBNType == JWPBNTypes.JobWork)
            {
                string strWhere = ("LOCATION = " + Settings.Location.ToString());
                JWPBGrid.AddWhere("PRO", strWhere);
                JWPBGrid.Reset();
            }
        }

        /// <summary>
        /// Returns true only for Enter and Escape, after acting on them; every other key returns
        /// false.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool blnReturn = false;
            switch (Key)
            {
                case Key.Enter:
                    Select();
                    blnReturn = true;
                    break;
                case Key.Escape:
                    Cancel();
                    blnReturn = true;
                    break;
            }
            return (blnReturn);
        }

        /// <summary>
        /// Nothing happens on an invalidated window or an empty grid. Both ID and NAME must be
        /// present. If ID is read but NAME is missing, RetParams.ID has already changed, Cancelled
        /// is left untouched and the window stays open with an error shown.
        /// </summary>
        private void Select()
        {
            if (this.IsValid() && JWPBGrid.HasRows())
            {
                try
                {
                    FieldValue fvalTemp = JWPBGrid.GetCurrentFieldValue("ID");
                    if (fvalTemp.Present == true)
                    {
                        RetParams.ID = (int)fvalTemp.Value;
                    }
                    else
                    {
                        throw (new DorlenoException(ErrorStrings.DataReadError));
                    }
                    fvalTemp = JWPBGrid.GetCurrentFieldValue("NAME");
                    if (fvalTemp.Present == true)
                    {
                        RetParams.Name = (string)fvalTemp.Value;
                    }
                    else
                    {
                        throw (new DorlenoException(ErrorStrings.DataReadError));
                    }
                    // Only a successful selection clears Cancelled; Cancel closes without writing
                    // to RetParams, so the caller sees whatever Cancelled held before.
                    RetParams.Cancelled = false;
                    this.Close();
                }
                catch (Exception ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
        }

        private void Cancel()
        {
            this.Close();
        }

        /// <summary>
        /// Every handler ends here so keyboard input returns to the grid, where ProcessKey handles
        /// Enter and Escape.
        /// </summary>
        public void PushFocus()
        {
            JWPBGrid.Focus();
        }

        //Title Bar

        private void Close_Click(Object sender, MouseButtonEventArgs e)
        {
            Cancel();
        }

        //Buttons

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        /// <summary>
        /// After a successful Select the window is closing, so the focus call matters only when
        /// Select did nothing or failed.
        /// </summary>
        private void Select_Click(object sender, RoutedEventArgs e)
        {
            Select();
            PushFocus();
        }

        /// <summary>
        /// Only projects can be created here; for any other type the click just refocuses the grid.
        /// A positive LastID from the Projects dialog moves the grid to the new record, otherwise
        /// the grid is refreshed in place.
        /// </summary>
        private void New_JWPB_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (RetParams.JWPBNType == JWPBNTypes.Project)
                {
                    Projects oNew = new Projects();
                    oNew.Owner = this;
                    oNew.ShowDialog();
                    if (oNew.LastID > 0)
                    {
                        JWPBGrid.RepositionNew(oNew.LastID.ToString());
                    }
                    else
                    {
                        JWPBGrid.RepositionRefresh();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
            PushFocus();
        }

        /// <summary>
        /// Unlike Select, this does not check IsValid or HasRows first, so an empty grid ends in
        /// the DataReadError message. PropertyParams identifies the record by the type's short name
        /// and the row ID, with the name attached.
        /// </summary>
        private void Properties_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int iID = 0;
                string strName = "";
                FieldValue fvalTemp = JWPBGrid.GetCurrentFieldValue("ID");
                if (fvalTemp.Present == true)
                {
                    iID = (int)fvalTemp.Value;
                }
                else
                {
                    throw (new DorlenoException(ErrorStrings.DataReadError));
                }
                fvalTemp = JWPBGrid.GetCurrentFieldValue("NAME");
                if (fvalTemp.Present == true)
                {
                    strName = (string)fvalTemp.Value;
                }
                else
                {
                    throw (new DorlenoException(ErrorStrings.DataReadError));
                }
                PropertyParams cParams = new PropertyParams(Utility.GetJWPBNShortName(RetParams.JWPBNType), iID)
                {
                    Name = strName
                };
                cParams.ReadProperties();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
            PushFocus();
        }

        /// <summary>
        /// Opens the short address of the current row read-only; the ID passed on is the
        /// SHORTADDRESS value, not the row's own ID.
        /// </summary>
        private void Address_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && JWPBGrid.HasRows())
            {
                try
                {
                    IOParams oParams = new IOParams();
                    oParams.IsReadOnly = true;
                    FieldValue fvalTemp = JWPBGrid.GetCurrentFieldValue("SHORTADDRESS");
                    if (fvalTemp.Present == true)
                    {
                        oParams.ID = (int)fvalTemp.Value;
                        ShortAddress oWindow = new ShortAddress()
                        {
                            Params = oParams,
                            Owner = this
                        };
                        oWindow.ShowDialog();
                    }
                    else
                    {
                        throw (new DorlenoException(ErrorStrings.DataReadError));
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            PushFocus();
        }

    }

}
