/*
 * Lets the user pick a pricing policy from ONEX.PRICINGPOLICY and reports it through the RetParams
 * object the caller supplies. On load, a positive RetParams.ID moves the grid to that policy, so
 * the picker opens on the earlier choice. Select, by button or Enter, writes the row's ID and
 * name, sets Cancelled to false and closes. Cancel, by button or Escape, closes without touching
 * RetParams.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    public partial class PricingPolicySelection : Window
    {
        /// <summary>
        /// Must be set before the window loads. Cancelled keeps the value the caller gave it unless
        /// Select succeeds.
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
                // An ID of zero or less leaves the grid at its default position.
                if (RetParams.ID > 0)
                {
                    PolicySelectionGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, Title);
            }
            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn c = new DGridColumn(DGridColumnType.TextBox, PolicySelectionGrid);
            c.DataType = DGridDataType.String;
            c.Header = "Name";
            c.Footer = "";
            c.FieldName = "NAME";
            c.IsSortColumn = true;
            c.Width = 400;
            PolicySelectionGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, PolicySelectionGrid);
            c.DataType = DGridDataType.Integer;
            c.Header = "ID";
            c.Footer = "";
            c.FieldName = "ID";
            c.IsPrimaryKey = true;
            c.Hidden = true;
            c.HorizontalContentAlignment = HorizontalAlignment.Right;
            PolicySelectionGrid.Columns.Add(c);

            PolicySelectionGrid.ProcessKey = ProcessKey;
            PolicySelectionGrid.BrowseData = new SQLBrowse(PolicySelectionGrid, ConnectionString.Database, "ONEX.PRICINGPOLICY", null, null);
            PolicySelectionGrid.Start();
        }

        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool ReturnValue = false;

            switch (Key)
            {
                case Key.Enter:
                    Select();
                    ReturnValue = true;
                    break;

                case Key.Escape:
                    Cancel();
                    ReturnValue = true;
                    break;
            }
            return ReturnValue;
        }

        /// <summary>
        /// If a read fails, the window stays open with the error shown and is marked with
        /// Invalidate, so later Select calls do nothing. RetParams.ID may already hold the new ID
        /// if only the NAME read failed.
        /// </summary>
        private void Select()
        {
            if (this.IsValid() && PolicySelectionGrid.HasRows())
            {
                try
                {
                    FieldValue Value;
                    Value = PolicySelectionGrid.GetCurrentFieldValue("ID");
                    if (Value.Present)
                    {
                        RetParams.ID = (int)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    Value = PolicySelectionGrid.GetCurrentFieldValue("NAME");
                    if (Value.Present)
                    {
                        RetParams.Name = (string)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    RetParams.Cancelled = false;
                    Close();
                }
                catch (Exception Ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
        }

        /// <summary>
        /// Leaves RetParams as it was.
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
            // Returning focus matters when Select leaves the window open, as on an empty grid or
            // after an error.
            PushFocus();
        }
    }
}
