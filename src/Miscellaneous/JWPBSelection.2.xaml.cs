/*
 * A selection window for one record of the kind named by RetParams.JWPBNType, such as a project,
 * BOM, job work or note reason; the chosen ID and Name go back through RetParams. The caller must
 * set RetParams before the window loads. Window_Loaded adapts the title and buttons to the type,
 * builds and filters the grid in StartGrid, and moves to a preset ID. Enter or Select copies the
 * current row into RetParams and closes. Escape or Cancel closes without writing anything.
 * Properties and Address open related views for the current row.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    public partial class JWPBSelection : Window
    {
        /// <summary>
        /// The caller supplies JWPBNType and an optional ID to preselect, and reads back ID, Name
        /// and Cancelled. Only Select writes Cancelled, setting it to false, so after a cancel it
        /// keeps whatever value the caller gave it.
        /// </summary>
        public ReturnValue RetParams;

        public JWPBSelection()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Error messages further down also use this title as their caption.
            this.Title = "Select " + Utility.GetJWPBNName(RetParams.JWPBNType);

            // NoteReason hides both New and Properties. Every other type appends its name to the
            // New button's existing caption.
            if (RetParams.JWPBNType == JWPBNTypes.NoteReason)
            {
                NewButton.Visibility = Visibility.Collapsed;
                Properties.Visibility = Visibility.Collapsed;
            }
            else
            {
                NewButton.Content += " " + Utility.GetJWPBNName(RetParams.JWPBNType);
            }

            // Address is hidden for these three types. For any other type it keeps the visibility
            // declared in the markup.
            if (RetParams.JWPBNType == JWPBNTypes.BOM
                || RetParams.JWPBNType == JWPBNTypes.NoteReason
                || RetParams.JWPBNType == JWPBNTypes.Project)
            {
                this.Address.Visibility = Visibility.Collapsed;
            }

            try
            {
                this.StartGrid();

                // An ID above zero moves the grid to that row, passed as text to match the grid's
                // key lookup. Zero or less keeps the grid's default position.
                if (RetParams.ID > 0)
                {
                    this.JWPBGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception ex)
            {
                // After a failed start the window is invalidated. Select and Address_Click test
                // IsValid before doing anything.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            // Focus goes to the grid even when loading failed.
            PushFocus();
        }

        /// <summary>
        /// The columns decide which fields the browse reads. NAME is the visible sort column, ID is
        /// the hidden primary key, and job work and projects add one column each. ProcessKey and
        /// BrowseData are both set before Start is called.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column;

            Column = new DGridColumn(DGridColumnType.TextBox, this.JWPBGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.Width = 360;
            Column.IsSortColumn = true;
            Column.FillGrid = true;
            this.JWPBGrid.Columns.Add(Column);

            // The address column is added only for job work, the type whose table carries
            // SHORTADDRESS. Address_Click reads it, so any type that shows the Address button
            // must also have this column.
            if (RetParams.JWPBNType == JWPBNTypes.JobWork)
            {
                Column = new DGridColumn(DGridColumnType.TextBox, this.JWPBGrid);
                Column.DataType = DGridDataType.Integer;
                Column.Header = "AD";
                Column.Footer = "";
                Column.FieldName = "SHORTADDRESS";
                Column.Hidden = true;
                Column.HorizontalContentAlignment = HorizontalAlignment.Right;
                this.JWPBGrid.Columns.Add(Column);
            }

            if (RetParams.JWPBNType == JWPBNTypes.Project)
            {
                Column = new DGridColumn(DGridColumnType.TextBox, this.JWPBGrid);
                Column.DataType = DGridDataType.String;
                Column.Header = "Customer";
                Column.Footer = "";
                Column.FieldName = "CUSTOMER";
                // Function gives the SQL expression for this column, so the customer is computed
                // from the PEOPLE field and not read as a stored column.
                Column.Function = "ONEX.GETPEOPLE(PEOPLE) AS CUSTOMER";
                this.JWPBGrid.Columns.Add(Column);
            }

            Column = new DGridColumn(DGridColumnType.TextBox, this.JWPBGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            // Select, Properties and RepositionNew all locate rows through this hidden key.
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.JWPBGrid.Columns.Add(Column);

            // Key presses in the grid go to ProcessKey, so Enter and Escape work while the grid
            // has focus.
            this.JWPBGrid.ProcessKey = new DGridProcessKey(this.ProcessKey);

            // The browsed table is the type's table in the ONEX schema.
            this.JWPBGrid.BrowseData = new SQLBrowse(this.JWPBGrid,
                                                        ConnectionString.Database,
                                                        "ONEX." + Utility.GetJWPBNTable(RetParams.JWPBNType),
                                                        null,
                                                        null);

            this.JWPBGrid.Start();

            // Projects and BOMs are limited to the current location after Start, and Reset then
            // reloads the grid. For example, Settings.Location 3 adds "LOCATION = 3" under the key
            // "PRO".
            if (RetParams.JWPBNType == JWPBNTypes.Project
                || RetParams.JWPBNType == JWPBNTypes.BOM)
            {
                string WhereClause = "LOCATION = " + Settings.Location;
                this.JWPBGrid.AddWhere("PRO", WhereClause);
                this.JWPBGrid.Reset();
            }
        }

        /// <summary>
        /// Returns true only for Enter and Escape. Any other key returns false and is left to the
        /// grid.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Handled = false;

            switch (Key)
            {
                case Key.Enter:
                    Select();   // Return.
                    Handled = true;
                    break;
                case Key.Escape:
                    Cancel();
                    Handled = true;
                    break;
            }
            return Handled;
        }

        /// <summary>
        /// Both ID and NAME must be present, otherwise an error is shown and the window stays open.
        /// ID is written to RetParams before NAME is read, so a missing NAME leaves RetParams.ID
        /// changed while Cancelled is left untouched.
        /// </summary>
        private void Select()
        {
            if (this.IsValid() == false)
                return;

            if (this.JWPBGrid.HasRows() == false)
                return;

            try
            {
                FieldValue FValue = this.JWPBGrid.GetCurrentFieldValue("ID");
                if (FValue.Present == true)
                {
                    RetParams.ID = (int)FValue.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                FValue = this.JWPBGrid.GetCurrentFieldValue("NAME");
                if (FValue.Present == true)
                {
                    RetParams.Name = (string)FValue.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                // This is the only place that marks the selection as made, and it happens only
                // after both fields were read.
                RetParams.Cancelled = false;
                this.Close();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
        }

        /// <summary>
        /// Closes without writing to RetParams.
        /// </summary>
        private void Cancel()
        {
            this.Close();
        }

        public void PushFocus()
        {
            this.JWPBGrid.Focus();
        }

        #region Events

        private void Close_Click(object sender, MouseButtonEventArgs e)
        {
            Cancel();  // Esc.
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel();  // Esc.
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            Select();   // Return.
            // Focus is restored for the case where Select returned early or failed and the window
            // is still open.
            PushFocus();
        }

        /// <summary>
        /// Only the Project type opens an editor here. For any other type the click only returns
        /// focus to the grid.
        /// </summary>
        private void New_JWPB_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                 if (RetParams.JWPBNType == JWPBNTypes.Project)
                {
// New Window.
                    Projects W = new Projects();
                    W.Owner = this;
                    W.ShowDialog();

// Go to newly added row if present.
// Else refresh grid.
                    if (W.LastID > 0)
                    {
                        this.JWPBGrid.RepositionNew(W.LastID.ToString());
                    }
                    else
                    {
                        this.JWPBGrid.RepositionRefresh();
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
        /// Reads the current row's ID and NAME and passes them, with the type's short name, to
        /// PropertyParams, which loads that record's properties. A missing field shows an error and
        /// nothing is read.
        /// </summary>
        private void Properties_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int ID = 0;
                string Name = "";

                FieldValue FValue = this.JWPBGrid.GetCurrentFieldValue("ID");
                if (FValue.Present)
                {
                    ID = (int)FValue.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                FValue = this.JWPBGrid.GetCurrentFieldValue("NAME");
                if (FValue.Present)
                {
                    Name = (string)FValue.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                PropertyParams Params = new PropertyParams(Utility.GetJWPBNShortName(RetParams.JWPBNType), ID) { Name = Name };
                Params.ReadProperties();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
            PushFocus();
        }

        /// <summary>
        /// Opens the current row's short address for viewing, using the ID stored in its
        /// SHORTADDRESS field.
        /// </summary>
        private void Address_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() == false)
                return;

            if (this.JWPBGrid.HasRows() == false)
                return;

            try
            {
                IOParams Params = new IOParams();
                // The address window only shows the address and cannot change it.
                Params.IsReadOnly = true;

                // Only job work grids have a SHORTADDRESS column. For other types the field is absent
                // and an error is shown.
                FieldValue FValue = this.JWPBGrid.GetCurrentFieldValue("SHORTADDRESS");
                if (FValue.Present == true)
                {
                    Params.ID = (int)FValue.Value;

// Browse.
                    ShortAddress W = new ShortAddress();
                    W.Params = Params;
                    W.Owner = this;
                    W.ShowDialog();
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
            PushFocus();
        }

        #endregion Events
    }
}
