/*
 * Lets the user pick one row from a lookup table and returns its ID and name through RetParams.
 * The caller fills RetParams before showing the window, including the type and any current ID. On
 * load, the grid is built over the table that the type maps to and moved to that ID. Enter or the
 * Select button copies the current row into RetParams and closes. Escape, Cancel or the close
 * handler only close, leaving RetParams as the caller left it.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    public partial class EWAYIOVCSelection : Window
    {
        public ReturnValue RetParams;

        public EWAYIOVCSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // RetParams is read here, outside the try block, so it must be assigned before the
            // window loads.
            Title = "Select " + Utility.GetEWAYIOVCName(RetParams.EWAYIOVCType);
            try
            {
                StartGrid();
                // An ID of zero or less means there is no current choice, so the grid keeps its
                // starting position.
                if (RetParams.ID > 0)
                {
                    EWAYIOVCGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            PushFocus();
        }

        public void StartGrid()
        {
            // NAME is the visible, sorted column. ID is hidden but marked as the primary key, and
            // its value, as a string, is what RepositionNew receives on load.
            var C1 = new DGridColumn(DGridColumnType.TextBox, EWAYIOVCGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                Width = 360,
                IsSortColumn = true
            };
            EWAYIOVCGrid.Columns.Add(C1);

            C1 = new DGridColumn(DGridColumnType.TextBox, EWAYIOVCGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            EWAYIOVCGrid.Columns.Add(C1);
            // Start runs last, after the columns, key handler and browse source are all assigned.
            // The table name is the lookup's table prefixed with "ONEX.".
            EWAYIOVCGrid.ProcessKey = ProcessKey;
            EWAYIOVCGrid.BrowseData = new SQLBrowse(EWAYIOVCGrid, ConnectionString.Database, "ONEX."+Utility.GetEWAYIOVCTable(RetParams.EWAYIOVCType), null, null);
            EWAYIOVCGrid.Start();
        }

        public bool ProcessKey(DGrid Grid, Key Key)
        {
            // Only Enter and Escape are acted on and return true; every other key returns false.
            bool _ReturnValue = false;
            switch (Key)
            {
                case Key.Enter:
                    Select();
                    _ReturnValue = true;
                    break;
                case Key.Escape:
                    Cancel();
                    _ReturnValue = true;
                    break;
            }
            return _ReturnValue;
        }

        private void Select()
        {
            if (this.IsValid() && EWAYIOVCGrid.HasRows())
            {
                try
                {
                    FieldValue retFieldValue;
                    // ID is stored before NAME is read. If NAME is absent, the exception leaves
                    // RetParams.ID updated while Name keeps its old value, and the window stays
                    // open.
                    retFieldValue = EWAYIOVCGrid.GetCurrentFieldValue("ID");
                    if (retFieldValue.Present)
                    {
                        RetParams.ID = (int)retFieldValue.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    retFieldValue = EWAYIOVCGrid.GetCurrentFieldValue("NAME");
                    if (retFieldValue.Present)
                    {
                        RetParams.Name = (string)retFieldValue.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    // Cancelled is cleared only here, after both fields have been read.
                    RetParams.Cancelled = false;
                    this.Close();
                }
                catch (Exception ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
        }

        private void Cancel()
        {
            Close();
        }

        public void PushFocus()
        {
            EWAYIOVCGrid.Focus();
        }

        private void Close_Click(object sender, MouseButtonEventArgs e)
        {
            Cancel();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            Select();
            PushFocus();
        }
    }
}
