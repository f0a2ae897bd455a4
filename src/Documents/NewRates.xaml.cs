/*
 * Shows a caller-supplied list of inventory rows in a grid and lets the user tick which ones get a
 * new price. It then writes each ticked row's applied rate through the ONEX.UPDATEPRICES
 * procedure. The caller sets list and G before the window loads: Window_Loaded builds the columns
 * over list, and SaveAsync reads G for the price category and document type. The tick state lives
 * in each row's NewPrice string as "Y" or "N". It is flipped by ProcessKey or set for every row by
 * SelectRows. IsCancelled tells the caller how the window ended.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Documents
{
    public partial class NewRates : Window
    {
        /// <summary>
        /// Set true by the Return button and by a failed save, and false after a successful save.
        /// Cancel closes without touching it.
        /// </summary>
        public bool IsCancelled;
        /// <summary>
        /// Each element is cast to InvetoryObject in ProcessKey, SelectRows and SaveAsync, so any
        /// other element type throws there. It must be assigned before the window loads, because
        /// StartGrid hands it to the grid.
        /// </summary>
        public List<object> list;
        /// <summary>
        /// Read only by SaveAsync, for the price category and the document type that decides which
        /// rate parameter gets the price.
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
            catch (Exception error)
            {
                ExceptionMessage.ShowError(error, Title);
            }

            // Focus moves to the grid even when building it failed.
            PushFocus();
        }

        #region Grid

        private void PushFocus()
        {
            NPGrid.Focus();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Return_Click(object sender, RoutedEventArgs e)
        {
            IsCancelled = true;
            Close();
        }

        public void StartWait()
        {
            // StopWait undoes each step here. SaveAsync calls it in its finally block, so the
            // window is enabled again even when the save throws.
            Message.Visibility = Visibility.Visible;

            Wait.StartWait();

            Cursor = Cursors.Wait;

            // Disabling the window blocks clicks and keys while the updates run.
            IsEnabled = false;
        }

        public void StopWait()
        {
            Wait.StopWait();

            Message.Visibility = Visibility.Hidden;

            IsEnabled = true;

            Cursor = Cursors.Arrow;
        }

        public void StartGrid()
        {
            // Each FieldName names the row field the column shows, and the checkbox column reads
            // NewPrice.
            DGridColumn C = new(DGridColumnType.TextBox, NPGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "No.",
                ToolTip = "Serial Number",
                FieldName = "SNO",
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            NPGrid.Columns.Add(C);

            C = new(DGridColumnType.TextBox, NPGrid)
            {
                DataType = DGridDataType.String,
                Header = "Items",
                FieldName = "Name",
                FillGrid = true
            };
            NPGrid.Columns.Add(C);

            C = new(DGridColumnType.TextBox, NPGrid)
            {
                DataType = DGridDataType.String,
                Header = "Batch",
                FieldName = "BatchNumber"
            };
            NPGrid.Columns.Add(C);

            C = new(DGridColumnType.TextBox, NPGrid)
            {
                DataType = DGridDataType.String,
                Header = "Unit",
                FieldName = "PrimaryUnit"
            };
            NPGrid.Columns.Add(C);

            C = new(DGridColumnType.TextBox, NPGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Quantity",
                FieldName = "QuantityInUnit",
                MinWidth = 50,
                Decimals = Settings.Global.QuantityDecimals,
                FormatString = Settings.Global.QuantityFormat,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            NPGrid.Columns.Add(C);

            C = new(DGridColumnType.TextBox, NPGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Price",
                FieldName = "AppliedRate",
                Decimals = Settings.Global.Decimals,
                FormatString = Settings.Global.NumberFormat,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            NPGrid.Columns.Add(C);

            C = new(DGridColumnType.CheckBox, NPGrid)
            {
                Header = "S",
                ToolTip = "Selected for Price Update",
                Footer = "",
                FieldName = "NewPrice",
                GetBool = delegate (string Value)
                {
                    // Only the exact string "Y" shows as ticked. "N", null or any other value
                    // shows unticked.
                    return Value == "Y"? true: false;
                },
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            NPGrid.Columns.Add(C);

            NPGrid.BrowseData = new BrowseList(NPGrid, list);

            NPGrid.ProcessKey = ProcessKey;

            NPGrid.Start();
        }

        public bool ProcessKey(DGrid Grid, Key Key)
        {
            if (Key == Key.Space || Key == Key.Enter)
            {
                // The space and Enter keys toggle the current row between "Y" and "N". Every key
                // reaches the refresh; only these two return true, so the grid still moves on others.
                InvetoryObject Object = (InvetoryObject)NPGrid.GetCurrentDataObject();

                Object.NewPrice = Object.NewPrice == "Y" ? "N" : "Y";
            }
            
            NPGrid.RefreshGrid();

            return Key == Key.Space || Key == Key.Enter;
        }

        /// <summary>
        /// Sets every row at once and then redraws the grid a single time, rather than once per
        /// row.
        /// </summary>
        private void SelectRows(bool selected)
        {
            foreach (InvetoryObject Object in list)
                Object.NewPrice = selected ? "Y" : "N";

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

        /// <summary>
        /// Writes only the rows marked "Y"; unticked rows keep their prices. The first failure
        /// stops the loop and reports the whole save as failed, but rows written before it stay
        /// updated.
        /// </summary>
        public async Task<bool> SaveAsync()
        {
            // Done starts true, so an empty list, or one with no ticked rows, runs no command and
            // is still reported as saved.
            bool Done = true;

            StartWait();

            SqlConnection? Connection = null;

            try
            {
                // A single connection serves every update in the loop.
                Connection = await ConnectionString.GetConnectionAsync();
                
                foreach (InvetoryObject I in list)
                {
                    if (I.NewPrice != "Y")
                        continue;

                    decimal Rate = I.AppliedRate;

                    try
                    {
                        SqlCommand Update = new("", Connection);

                        string Sql = "EXEC ONEX.UPDATEPRICES @GOODS, @BATCH, @CATEGORY, @SRATE, @PRATE, @COST, @MRP; ";

                        Update.CommandText = Sql;
                        Update.Parameters.AddWithValue("@GOODS", I.Goods.ID);
                        Update.Parameters.AddWithValue("@BATCH", I.Goods.Batch.ID);
                        Update.Parameters.AddWithValue("@CATEGORY", G.GeneralPanel.PriceCategory.ID);
                        // Only one of the two rates carries the price. For a SuppliesOutwards
                        // document with rate 12.50, @SRATE gets 12.50 and @PRATE gets 0;
                        // SuppliesInwards is the reverse. Any other document type sends 0 for
                        // both.
                        Update.Parameters.AddWithValue("@SRATE", G.Document.DocumentType == DocumentType.SuppliesOutwards ? Rate : decimal.Zero);
                        Update.Parameters.AddWithValue("@PRATE", G.Document.DocumentType == DocumentType.SuppliesInwards ? Rate : decimal.Zero);
                        // Cost and MRP are always passed as 0.
                        Update.Parameters.AddWithValue("@COST", 0);
                        Update.Parameters.AddWithValue("@MRP", 0);

                        await Update.ExecuteNonQueryAsync();
                    }
                    catch (Exception)
                    {
                        // A row's error is not shown here. The user only sees the general failure
                        // box, while a connection error reaches the outer catch and is shown.
                        Done = false;
                    }

                    if (Done == false)
                        break;
                }
            }
            catch (Exception error)
            {
                Done = false;

                ExceptionMessage.ShowError(error, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                
                StopWait();
            }

            // A failed save marks the window as cancelled for the caller.
            IsCancelled = !Done;

            AlertBox.MessageBoxEx
            (
                Done ? "Saved\nnew prices." : "Could not save\nnew prices !",
                Title,
                MessageBoxButton.OK,
                Done ? MessageBoxImage.Information : MessageBoxImage.Error
            );
            
            // The window closes after either outcome, once the user has dismissed the message.
            Close();
            
            return Done;
        }

        #endregion Grid

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // The task is not awaited, so this handler returns at the first await. The result
            // reaches the caller only through IsCancelled.
            SaveAsync();
        }
    }
}
