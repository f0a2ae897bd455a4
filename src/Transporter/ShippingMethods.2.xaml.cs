/*
 * Browse window over PELRINEX.SHIPMETHOD that offers only editing, with no new or delete action.
 * Loading builds a two-column grid. Edit_Click reads the current row's ID and name into an
 * IOParams and opens EditShippingMethod as a modal child. It refreshes the grid if that dialog
 * reports Done. Focus returns to the grid after loading and after every edit attempt, whether it
 * succeeded or not.
 */
using System;
using System.Windows;
using Dorleno;

namespace Dorleno.Transporter
{
    /// <summary>
    /// Interaction logic for ShippingMethods.xaml
    /// </summary>
    public partial class ShippingMethods : Window
    {
        public ShippingMethods()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A failure while building or starting the grid is shown and the window
                // invalidated, but the window stays open.
                StartGrid();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            PushFocus();
        }

        /// <summary>
        /// Both columns read PELRINEX.SHIPMETHOD; the hidden ID column is the key that Edit_Click
        /// passes on.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn MyColumn;

            MyColumn = new DGridColumn(DGridColumnType.TextBox, ShippingMethodGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                Width = 300
            };
            ShippingMethodGrid.Columns.Add(MyColumn);

            MyColumn = new DGridColumn(DGridColumnType.TextBox, ShippingMethodGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right
            };
            ShippingMethodGrid.Columns.Add(MyColumn);
            // The two null arguments pass no extra settings to the browse source, so the whole
            // table is listed.
            ShippingMethodGrid.BrowseData = new SQLBrowse(ShippingMethodGrid, ConnectionString.Database,
                                                      "PELRINEX.SHIPMETHOD", null, null);

            ShippingMethodGrid.Start();
        }

        private void PushFocus()
        {
            ShippingMethodGrid.Focus();
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            // Edit needs a current row; on an empty grid nothing opens and only focus is restored.
            if (this.IsValid() && ShippingMethodGrid.HasRows())
            {
                try
                {
                    IOParams Params = new IOParams();

                    FieldValue FieldV = ShippingMethodGrid.GetCurrentFieldValue("ID");
                    FieldValue FieldN = ShippingMethodGrid.GetCurrentFieldValue("NAME");
                    // The edit dialog needs both values; if either is missing from the current
                    // row, the DataReadError message is raised and shown instead.
                    if (FieldV.Present && FieldN.Present)
                    {
                        Params.ID = (int)FieldV.Value;
                        Params.Name = (string)FieldN.Value;
                        // The same Params object is handed to the dialog, so its Done flag can be
                        // read here once ShowDialog returns.
                        EditShippingMethod NewForm = new EditShippingMethod
                        {
                            Params = Params,
                            Owner = this
                        };
                        NewForm.ShowDialog();
                        // The grid is refreshed only when Done is true; otherwise it is left as it
                        // was.
                        if (Params.Done)
                            ShippingMethodGrid.RepositionRefresh();
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                }
                catch (Exception ex)
                {
                    // Any failure in opening the dialog or reading the row ends here, and focus
                    // still goes back to the grid.
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            PushFocus();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

    }
}
