/*
 * Lists the pricing policies from ONEX.PRICINGPOLICY, sorted by name, and opens the dialogs that
 * act on the selected one. New and Edit open NewEditPricingPolicy with a new IOParams each time.
 * They move or refresh the grid only when that dialog sets Done. Price reads the current row's ID
 * and name into a new IOParams and opens the PriceList window for that policy. Every action ends
 * by returning focus to the grid.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    public partial class PricingPolicy : Window
    {
        /// <summary>
        /// Holds the ID of the last policy created through New in this window. It is written only
        /// when the dialog reports Done.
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
            catch (Exception e1) { WinExtension.Invalidate(this); ExceptionMessage.ShowError(e1, Title); }
            // Focus goes back to the grid even if StartGrid failed and the window was invalidated.
            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn col = new DGridColumn(DGridColumnType.TextBox, PolicyGrid);
            col.DataType = DGridDataType.String;
            col.Header = "Name";
            col.Footer = "";
            col.FieldName = "NAME";
            col.IsSortColumn = true;
            col.Width = 440.0D;
            PolicyGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, PolicyGrid);
            col.DataType = DGridDataType.Integer;
            col.Header = "ID";
            col.Footer = "";
            col.FieldName = "ID";
            col.IsPrimaryKey = true;
            col.Hidden = true;
            col.HorizontalContentAlignment = HorizontalAlignment.Right;
            PolicyGrid.Columns.Add(col);

            PolicyGrid.BrowseData = new SQLBrowse(PolicyGrid, ConnectionString.Database,
            "ONEX.PRICINGPOLICY",
            null,
            null);

            PolicyGrid.Start();
        }

        private void PushFocus()
        {
            PolicyGrid.Focus();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                try
                {
                    // No ID is set before the dialog opens. Params.ID is read back afterwards as
                    // the new policy's key.
                    IOParams Params = new IOParams();
                    NewEditPricingPolicy d = new NewEditPricingPolicy();
                    d.Params = Params;
                    d.Owner = this;
                    d.ShowDialog();
                    if (Params.Done == true)
                    {
                        LastID = Params.ID;
                        // Moves the grid to the new row by its primary key, passed as text.
                        PolicyGrid.RepositionNew(Params.ID.ToString());
                    }
                }
                catch (Exception e1) { ExceptionMessage.ShowError(e1, Title); }
            }
            PushFocus();
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this) && PolicyGrid.HasRows())
            {
                try
                {
                    IOParams Params = new IOParams();
                    FieldValue ID = PolicyGrid.GetCurrentFieldValue("ID");
                    if (ID.Present)
                    {
                        // The current row's key is the only input the edit dialog gets. The grid
                        // refreshes only if the dialog reports Done.
                        Params.ID = (int)ID.Value;
                        NewEditPricingPolicy d = new NewEditPricingPolicy();
                        d.Params = Params;
                        d.Owner = this;
                        d.ShowDialog();
                        if (Params.Done == true)
                        {
                            PolicyGrid.RepositionRefresh();
                        }
                    }
                    else throw new DorlenoException(ErrorStrings.DataReadError);
                    
                }
                catch (Exception e1) { ExceptionMessage.ShowError(e1, Title); }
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

        private void Price_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this) && PolicyGrid.HasRows())
            {
                try
                {
                    // A new IOParams carries just the ID and Name that PriceList reads at load.
                    // PriceList's own edits write goods fields into this object, which is
                    // discarded when the window closes.
                    IOParams Params = new IOParams();

                    FieldValue ID = PolicyGrid.GetCurrentFieldValue("ID");
                    if (ID.Present)
                    {
                        Params.ID = (int)ID.Value;
                    }
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    FieldValue NAME = PolicyGrid.GetCurrentFieldValue("NAME");
                    if (NAME.Present)
                    {
                        Params.Name = (string)NAME.Value;
                    }
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    PriceList d = new PriceList();
                    d.Params = Params;
                    d.Owner = this;
                    d.ShowDialog();
                }
                catch (Exception e1) { ExceptionMessage.ShowError(e1, Title); }
            }
            PushFocus();
        }
    }
}
