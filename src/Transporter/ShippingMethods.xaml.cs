/*
 * Management window for shipping method names: it lists ONEX.SHIPMETHOD in a grid and lets the
 * user rename the selected entry. Edit reads ID and NAME of the current row into a fresh IOParams
 * and opens EditShippingMethod as a modal child with it. The grid is refreshed only when that
 * dialog sets Done. There is no add or delete here, and focus returns to the grid after every
 * action.
 */
using System;
using System.Windows;

namespace Dorleno.Transporter
{
    // ::::::::::::::::::::::::::::::: Shipping Methods :::::::::::::::::::::::::::::::::::::::::
    public partial class ShippingMethods : Window
    {
        public ShippingMethods()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        // ................................. LOAD and CLOSE...........
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
            }
            catch (Exception ex)
            {
                this.Invalidate();   // System crash must stop further data processing.
                ExceptionMessage.ShowError(ex, Title);
            }
            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn Column;

            // Same column layout as the shipping method picker but without FillGrid. NAME is the
            // sort column, and the hidden ID is the primary key that Edit reads back.
            Column = new DGridColumn(DGridColumnType.TextBox, ShippingMethodGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.Width = 300;
            ShippingMethodGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ShippingMethodGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ShippingMethodGrid.Columns.Add(Column);

            ShippingMethodGrid.BrowseData = new SQLBrowse(ShippingMethodGrid, ConnectionString.Database, "ONEX.SHIPMETHOD");
            ShippingMethodGrid.Start();
        }

        // ................................. Push Focus..............
        private void PushFocus()
        {
            ShippingMethodGrid.Focus();
        }

        // EDIT Toolbar
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                // With no rows, Edit is skipped entirely and only focus is restored.
                if (ShippingMethodGrid.HasRows())
                {
                    try
                    {
                        IOParams Param = new IOParams();
                        FieldValue Col = ShippingMethodGrid.GetCurrentFieldValue("ID");
                        FieldValue Name = ShippingMethodGrid.GetCurrentFieldValue("NAME");

                        // Both values must be present. If either read fails, no dialog opens and
                        // the error goes to the catch.
                        if (Col.Present && Name.Present)
                        {
                            Param.ID = (int)Col.Value;
                            Param.Name = (string)Name.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        EditShippingMethod w = new EditShippingMethod()
                        {
                            Params = Param,
                            Owner = this
                        };
                        // ShowDialog blocks until the edit window closes, so Param.Done is read
                        // only after that window has finished with it.
                        w.ShowDialog();
                        if (Param.Done)
                        {
                            // Refresh keeps the current position rather than moving to a new key,
                            // because the edited row already exists.
                            ShippingMethodGrid.RepositionRefresh();
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, Title);
                    }
                }
            }
            PushFocus();
        }

        // CLOSE Toolbar
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

    }
}
