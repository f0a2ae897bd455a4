/*
 * Lists the pricing policies from ONEX.PRICINGPOLICY sorted by name and starts the other policy
 * screens. New and Edit open NewEditPricingPolicy with a fresh IOParams and then check its Done
 * flag to decide whether to move or refresh the grid. Prices passes the current policy's ID and
 * name to PriceList. Each action first checks IsValid, which a failed load turns off through
 * Invalidate, and every path ends by returning focus to the grid.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    public partial class PricingPolicy : Window
    {
        /// <summary>
        /// Holds the ID of the policy most recently created through New, and is set only when the
        /// dialog reports Done.
        /// </summary>
        public int LastID;

        public PricingPolicy()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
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
            DGridColumn c = new DGridColumn(DGridColumnType.TextBox, PolicyGrid);
            c.DataType = DGridDataType.String;
            c.Header = "Name";
            c.Footer = "";
            c.FieldName = "NAME";
            c.IsSortColumn = true;
            c.Width = 440;
            PolicyGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, PolicyGrid);
            c.DataType = DGridDataType.Integer;
            c.Header = "ID";
            c.Footer = "";
            c.FieldName = "ID";
            c.IsPrimaryKey = true;
            c.Hidden = true;
            c.HorizontalContentAlignment = HorizontalAlignment.Right;
            PolicyGrid.Columns.Add(c);

            PolicyGrid.BrowseData = new SQLBrowse(PolicyGrid, ConnectionString.Database, "ONEX.PRICINGPOLICY", null, null);
            PolicyGrid.Start();
        }

        private void PushFocus()
        {
            PolicyGrid.Focus();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    IOParams Params = new IOParams();
                    NewEditPricingPolicy Dialog = new NewEditPricingPolicy();
                    Dialog.Params = Params;
                    Dialog.Owner = this;
                    Dialog.ShowDialog();
                    // Done true means the dialog saved a policy and left its ID in Params.ID, and
                    // the grid then moves to that row. A cancelled dialog leaves the grid as it
                    // was.
                    if (Params.Done)
                    {
                        LastID = Params.ID;
                        PolicyGrid.RepositionNew(Params.ID.ToString());
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
            PushFocus();
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && PolicyGrid.HasRows())
            {
                try
                {
                    IOParams Params = new IOParams();
                    FieldValue Value;
                    Value = PolicyGrid.GetCurrentFieldValue("ID");
                    if (Value.Present)
                    {
                        // Unlike New, the dialog here gets the current row's ID before it opens.
                        Params.ID = (int)Value.Value;
                        NewEditPricingPolicy Dialog = new NewEditPricingPolicy();
                        Dialog.Params = Params;
                        Dialog.Owner = this;
                        Dialog.ShowDialog();
                        if (Params.Done)
                        {
                            // Refreshes the current row in place, and only when the edit was
                            // saved.
                            PolicyGrid.RepositionRefresh();
                        }
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
            PushFocus();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Both ID and Name must be read from the current row, since PriceList shows Name in its
        /// Policy box and puts ID into its column SQL. A missing value raises DataReadError before
        /// any window opens.
        /// </summary>
        private void Price_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && PolicyGrid.HasRows())
            {
                try
                {
                    IOParams Params = new IOParams();
                    FieldValue Value;
                    Value = PolicyGrid.GetCurrentFieldValue("ID");
                    if (Value.Present)
                    {
                        Params.ID = (int)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    Value = PolicyGrid.GetCurrentFieldValue("NAME");
                    if (Value.Present)
                    {
                        Params.Name = (string)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    PriceList Dialog = new PriceList();
                    Dialog.Params = Params;
                    Dialog.Owner = this;
                    Dialog.ShowDialog();
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
            PushFocus();
        }
    }
}
