/*
 * Shows a caller-supplied list of inventory rows in a grid, lets staff tick rows, and writes
 * prices through the UPDATEPRICES stored procedure. The caller must assign list, holding
 * InvetoryObject items, and G before loading and saving. StartGrid binds the grid to list.
 * ProcessKey and SelectRows switch each row's NewPrice text between "Y" and "N". SaveAsync walks
 * list over one connection and always closes the window afterwards. The caller then reads
 * IsCancelled to learn how the window ended.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;

namespace Dorleno.Documents
{
    public partial class NewRates : Window
    {
        /// <summary>
        /// Set to true by Return and after a save that did not complete; a successful save sets it
        /// back to false, and Cancel leaves it as it was.
        /// </summary>
        public bool IsCancelled = false;
        /// <summary>
        /// Every element is cast to InvetoryObject in ProcessKey, SelectRows and SaveAsync, so an
        /// element of any other type throws at that point.
        /// </summary>
        public List<object> list;
        /// <summary>
        /// Read only by SaveAsync, for the price category and the document type; if it is
        /// unassigned, the first item fails and the save reports failure.
        /// </summary>
        public GenBox G;

        public NewRates()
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
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
            // Runs even when StartGrid throws, so focus goes to the grid whether or not its
            // columns were built.
            PushFocus();
        }

        private void PushFocus()
        {
            NPGrid.Focus();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Return_Click(object sender, RoutedEventArgs e)
        {
            IsCancelled = true;
            this.Close();
        }

        /// <summary>
        /// Disables the whole window while SaveAsync awaits the database, so no button can be
        /// clicked during the save; StopWait reverses each step.
        /// </summary>
        public void StartWait()
        {
            this.Message.Visibility = Visibility.Visible;
            this.Wait.StartWait();
            this.Cursor = Cursors.Wait;
            this.IsEnabled = false;
        }

        public void StopWait()
        {
            this.Wait.StopWait();
            this.Message.Visibility = Visibility.Hidden;
            this.IsEnabled = true;
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Columns are added in display order and matched to row data by FieldName; the data source
        /// and key handler are attached, and Start is called, only after all seven columns exist.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column;

            Column = new DGridColumn(DGridColumnType.TextBox, NPGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "No.";
            Column.ToolTip = "Serial Number";
            Column.FieldName = "SNO";
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            NPGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, NPGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Items";
            Column.FieldName = "Name";
            Column.FillGrid = true;
            NPGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, NPGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Batch";
            Column.FieldName = "BatchNumber";
            NPGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, NPGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Unit";
            Column.FieldName = "PrimaryUnit";
            NPGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, NPGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Quantity";
            Column.FieldName = "QuantityInUnit";
            Column.MinWidth = 50;
            // Quantity takes the quantity-specific decimals and format, while Price takes the
            // general ones, so the two columns can show different precision.
            Column.Decimals = Settings.Global.QuantityDecimals;
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            NPGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, NPGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Price";
            Column.FieldName = "AppliedRate";
            Column.Decimals = Settings.Global.Decimals;
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            NPGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, NPGrid);
            Column.Header = "S";
            Column.ToolTip = "Selected for Price Update";
            Column.Footer = "";
            Column.FieldName = "NewPrice";
            // The tick shows only when NewPrice is exactly "Y"; "N", any other text, or null shows
            // an empty box.
            Column.GetBool = delegate(string value) { return value == "Y" ? true : false; };
            Column.HorizontalContentAlignment = HorizontalAlignment.Left;
            NPGrid.Columns.Add(Column);

            NPGrid.BrowseData = new BrowseList(NPGrid, list);
            NPGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            NPGrid.Start();
        }

        /// <summary>
        /// Enter or Space toggles the current row, e.g. "Y" becomes "N", while "N" or any other
        /// value becomes "Y". Every key triggers a refresh; only these two return true, so the
        /// grid still moves on the others.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            if (Key == Key.Enter || Key == Key.Space)
            {
                InvetoryObject IO = (InvetoryObject)NPGrid.GetCurrentDataObject();
                IO.NewPrice = IO.NewPrice == "Y" ? "N" : "Y";
            }
            NPGrid.RefreshGrid();
            return Key == Key.Enter || Key == Key.Space;
        }

        /// <summary>
        /// Sets the flag on every row first, then refreshes the grid once after the loop rather
        /// than once per row.
        /// </summary>
        private void SelectRows(bool selected)
        {
            foreach (InvetoryObject IO in list)
            {
                IO.NewPrice = selected ? "Y" : "N";
            }
            NPGrid.RefreshGrid();
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            SelectRows(true);
        }

        private void Unselect_Click(object sender, RoutedEventArgs e)
        {
            SelectRows(false);
        }

        public async Task<bool> SaveAsync()
        {
            bool Done = true;

            StartWait();
            SqlConnection Connection = null;

            try
            {
                Connection = await ConnectionString.GetConnectionAsync();

                foreach (InvetoryObject IO in list)
                {
                    if (IO.NewPrice != "Y")
                        continue;

                    decimal Price = IO.AppliedRate;
                    try
                    {
                        SqlCommand Command = new SqlCommand("", Connection);

                        string sqlText = "EXEC PELRINEX.UPDATEPRICES @GOODS, @BATCH, @CATEGORY, @SRATE, @PRATE, @COST, @MRP; ";

                        Command.CommandText = sqlText;
                        Command.Parameters.AddWithValue("@GOODS", IO.Goods.ID);
                        Command.Parameters.AddWithValue("@BATCH", IO.Goods.Batch.ID);
                        Command.Parameters.AddWithValue("@CATEGORY", G.GeneralPanel.PriceCategory.ID);
                        Command.Parameters.AddWithValue("@SRATE", G.Document.DocumentType == DocumentType.SuppliesOutwards ? Price : 0);
                        Command.Parameters.AddWithValue("@PRATE", G.Document.DocumentType == DocumentType.SuppliesInwards ? Price : 0);
                        Command.Parameters.AddWithValue("@COST", 0);
                        Command.Parameters.AddWithValue("@MRP", 0);
                        await Command.ExecuteNonQueryAsync();
                    }
                    catch (Exception)
                    {
                        // The per-item exception is not shown; it only surfaces as the final
                        // "Could not save" alert. The outer catch, which handles a failed
                        // connection, does show its error.
                        Done = false;
                    }

                    if (!Done)
                        break;
                }
            }
            catch (Exception e)
            {
                Done = false;
                ExceptionMessage.ShowError(e, this.Title);
            }
            finally
            {
                // Runs whether the loop finished, broke early or never started, so the connection
                // is closed and the window re-enabled before the result alert appears.
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }

            // After every save attempt the window closes; IsCancelled is the only way the caller
            // can tell success from failure.
            IsCancelled = !Done;

            AlertBox.MessageBoxEx(Done ? "Saved\nnew prices." : "Could not save\nnew prices !", this.Title, MessageBoxButton.OK, Done ? MessageBoxImage.Information : MessageBoxImage.Error);
            this.Close();
            return Done;
        }

        /// <summary>
        /// The outcome reaches the caller through IsCancelled and the alert shown inside SaveAsync,
        /// not through this handler.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            SaveAsync();
        }
    }
}
