/*
 * Lets the user pick one pricing policy for a caller, which passes in a ReturnValue and reads it
 * back after the window closes. On load the grid is filled and, if RetParams already holds a
 * positive ID, moved to that row. Enter or Select writes the chosen ID and name, clears Cancelled
 * and closes. Escape, Cancel or the close control only close the window, leaving RetParams as the
 * caller set it.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    public partial class PricingPolicySelection : Window
    {
        /// <summary>
        /// Must be assigned before the window loads. A positive ID on entry preselects that policy,
        /// and Select overwrites ID, Name and Cancelled.
        /// </summary>
        public ReturnValue RetParams { get; set; }

        public PricingPolicySelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
                // Zero or a negative ID leaves the grid at its default position.
                if (RetParams.ID > 0)
                {
                    PolicySelectionGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception e1) { WinExtension.Invalidate(this); ExceptionMessage.ShowError(e1, Title); }
            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn col = new DGridColumn(DGridColumnType.TextBox, PolicySelectionGrid);
            col.DataType = DGridDataType.String;
            col.Header = "Name";
            col.Footer = "";
            col.FieldName = "NAME";
            col.IsSortColumn = true;
            col.Width = 400.0D;
            PolicySelectionGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, PolicySelectionGrid);
            col.DataType = DGridDataType.Integer;
            col.Header = "ID";
            col.Footer = "";
            col.FieldName = "ID";
            col.IsPrimaryKey = true;
            col.Hidden = true;
            col.HorizontalContentAlignment = HorizontalAlignment.Right;
            PolicySelectionGrid.Columns.Add(col);

            PolicySelectionGrid.ProcessKey = ProcessKey;
            
            PolicySelectionGrid.BrowseData = new SQLBrowse(PolicySelectionGrid, ConnectionString.Database,
            "ONEX.PRICINGPOLICY",
            null,
            null);

            PolicySelectionGrid.Start();
        }

        /// <summary>
        /// Enter and Escape are handled inside the grid and return true. Other keys return false.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool RetValue = false;
            switch (Key)
            {
                case Key.Enter:
                    Select();
                    RetValue = true;
                    break;
                case Key.Escape:
                    Cancel();
                    RetValue = true;
                    break;
            }
            return RetValue;
        }

        /// <summary>
        /// If the ID or name cannot be read, the exception is shown and the window is invalidated.
        /// It stays open, and Cancelled is left untouched.
        /// </summary>
        private void Select()
        {
            if (this.IsValid() && PolicySelectionGrid.HasRows())
            {
                try
                {
                    FieldValue ID = PolicySelectionGrid.GetCurrentFieldValue("ID");
                    if (ID.Present)
                    {
                        RetParams.ID = (int)ID.Value;
                    }
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    FieldValue NAME = PolicySelectionGrid.GetCurrentFieldValue("NAME");
                    if (NAME.Present)
                    {
                        RetParams.Name = (string)NAME.Value;
                    }
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    // This is the only place Cancelled is cleared. A caller can rely on it only if
                    // it set Cancelled to true before opening the window.
                    RetParams.Cancelled = false;
                    Close();
                }
                catch (Exception e1) { WinExtension.Invalidate(this); ExceptionMessage.ShowError(e1, Title); }
            }
        }

        /// <summary>
        /// Closes without touching RetParams, so the caller sees whatever values it passed in.
        /// </summary>
        private void Cancel()
        {
            Close();
        }

        public void PushFocus()
        {
            PolicySelectionGrid.Focus();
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
