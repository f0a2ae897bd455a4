/*
 * Lists the document's priced batch lines, compares each line's applied rate with its batch's
 * current rate and with the last posted price read from the database, and writes the chosen rates
 * back to the batch table. Window_Loaded filters G.MainList into ItemList and builds the grid. It
 * then starts GetLastPriceAsync, which fills LastPrice and DiffLastPrice and resets the grid. The
 * user toggles each line's UpdatePrice flag with Enter. SavePriceAsync then updates only the
 * flagged batches inside one serializable transaction. StartWait and StopWait disable the window
 * around both database passes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Data.SqlClient;

namespace Dorleno.Documents
{
   public partial class UpdatePrice : Window
   {
      /// <summary>
      /// The caller must set G before the window loads, because Window_Loaded reads its Document,
      /// Account and MainList straight away.
      /// </summary>
      public GenBox G;
      /// <summary>
      /// Holds the same InvetoryObject instances as G.MainList, so CurrentPrice, DiffPrice,
      /// LastPrice and UpdatePrice set here are also visible on the document's own lines.
      /// </summary>
      public List<object> ItemList { get; set; }

      public UpdatePrice()
      {
         InitializeComponent();
         CommonProperties.SetWindowProperties(this);
      }

      private void Window_Loaded(object sender, RoutedEventArgs e)
      {
         try
         {
            ItemList = new List<object>();

            // Document 4 is titled for the purchase rate; every other document is titled with the
            // configured name of sale rate A.
            Title = "Update " + (G.Document.ID == 4 ? "Purchase" : Settings.Global.SellingRates.SaleRateA + " Price");

            foreach (InvetoryObject I in G.MainList)
            {
               // Only lines with goods, a batch with a positive ID, Free equal to "N" and a
               // positive amount are listed. Other lines are never shown or updated.
               if (I.HasGoods && I.Goods.Batch != null && I.Goods.Batch.ID > 0 && I.Free == "N" && I.amount > 0)
               {
                  // Document 4 compares against the batch's PRate and all other documents against
                  // RateA. This matches the column SavePriceAsync writes, PRATE or SRATEA.
                  if (G.Document.ID == 4)
                     I.CurrentPrice = I.Goods.Batch.PRate;
                  else
                     I.CurrentPrice = I.Goods.Batch.RateA;

                  // For example, AppliedRate 120 and CurrentPrice 100 give DiffPrice 20, so
                  // UpdatePrice starts as "Y". Equal rates give 0 and "N", so only lines whose
                  // price differs are preselected.
                  I.DiffPrice = (I.AppliedRate - I.CurrentPrice);
                  I.UpdatePrice = (I.DiffPrice != 0 ? "Y" : "N");

                  ItemList.Add(I);
               }
            }

            StartGrid();
         }
         catch (Exception X)
         {
            ExceptionMessage.ShowError(X, Title);
         }

         // Started without await after the grid exists, so the grid shows at once and the last
         // prices appear when the query pass finishes and calls PUGrid.Reset.
         GetLastPriceAsync();
      }

      /// <summary>
      /// Runs one query per listed item, in sequence, on a single connection.
      /// </summary>
      private async Task<bool> GetLastPriceAsync()
      {
         bool Done = false;
         SqlConnection Connection = null;

         StartWait();

         try
         {
            Connection = await ConnectionString.GetConnectionAsync();

            // One command object is reused for every item. Clearing its parameters on each pass
            // keeps the parameter names from being added twice.
            SqlCommand Command = new SqlCommand("", Connection);

            foreach (InvetoryObject I in ItemList)
            {
               Command.Parameters.Clear();

               // Picks the newest posted, non-free, positive-amount line, ordered by T.DATE, for
               // the same goods, in a type 'R' transaction of the same document. When G.Account.ID
               // is positive it also limits the result to that account, and @ACCOUNT is added only
               // in that case so the text and the parameters always match.
               string CommandText = "SELECT TOP(1) I.APPLIEDRATE FROM ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID WHERE I.FREE = 'N' AND I.AMDPOSTED = 'Y' AND I.AMOUNT > 0 AND I.GOODS = @GOODS AND T.TYPE = 'R' AND T.DOCUMENT = @DOCUMENT" + (G.Account.ID > 0 ? " AND T.ACCOUNT = @ACCOUNT" : "") + " ORDER BY T.DATE DESC;";
               Command.CommandText = CommandText;

               Command.Parameters.AddWithValue("@GOODS", I.Goods.ID);
               Command.Parameters.AddWithValue("@DOCUMENT", G.Document.ID);
               if (G.Account.ID > 0) Command.Parameters.AddWithValue("@ACCOUNT", G.Account.ID);

               object objLastPrice = await Command.ExecuteScalarAsync();
               // A null result means no earlier posted line exists, so LastPrice and DiffLastPrice
               // keep their values. For example, AppliedRate 120 against LastPrice 110 gives
               // DiffLastPrice 10.
               if (objLastPrice != null)
               {
                  I.LastPrice = (decimal)objLastPrice;
                  I.DiffLastPrice = I.AppliedRate - I.LastPrice;
               }
            }
         }
         catch (Exception X)
         {
            ExceptionMessage.ShowError(X, Title);
         }
         finally
         {
            // Runs whether or not a query threw. It closes the connection, and StopWait re-enables
            // the window.
            ConnectionString.CloseConnection(Connection);

            StopWait();
         }

         // Redraws the grid so the newly filled last-price columns show.
         PUGrid.Reset();
         PushFocus();
         return Done;
      }

      private void Cancel_Click(object sender, RoutedEventArgs e)
      {
         Close();
      }

      public void PushFocus()
      {
         PUGrid.Focus();
      }

      /// <summary>
      /// Disabling the whole window blocks Save, Cancel and row toggling while a database pass is
      /// running.
      /// </summary>
      private void StartWait()
      {
         IsEnabled = false;
         Wait.StartWait();

         Message.Visibility = Visibility.Visible;
      }

      private void StopWait()
      {
         IsEnabled = true;
         Wait.StopWait();

         Message.Visibility = Visibility.Hidden;
      }

      /// <summary>
      /// Each FieldName binds to a property of InvetoryObject, and the order of the Add calls is
      /// the column order on screen.
      /// </summary>
      private void StartGrid()
      {
         DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, PUGrid);
         Column.DataType = DGridDataType.Integer;
         Column.Header = "No.";
         Column.ToolTip = "Serial Number";
         Column.FieldName = "SNO";
         Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
         PUGrid.Columns.Add(Column);

         Column = new DGridColumn(DGridColumnType.TextBox, PUGrid);
         Column.DataType = DGridDataType.String;
         Column.Header = "Items";
         Column.FieldName = "Name";
         Column.FillGrid = true;
         PUGrid.Columns.Add(Column);

         Column = new DGridColumn(DGridColumnType.TextBox, PUGrid);
         Column.DataType = DGridDataType.String;
         Column.Header = "Batch";
         Column.FieldName = "BatchNumber";
         PUGrid.Columns.Add(Column);

         Column = new DGridColumn(DGridColumnType.TextBox, PUGrid);
         Column.DataType = DGridDataType.String;
         Column.Header = "Unit";
         Column.FieldName = "Unit";
         PUGrid.Columns.Add(Column);

         Column = new DGridColumn(DGridColumnType.TextBox, PUGrid);
         Column.DataType = DGridDataType.Decimal;
         Column.Header = "Quantity";
         Column.FieldName = "Quantity";
         Column.MinWidth = 70;
         Column.Decimals = Settings.Global.QuantityDecimals;
         Column.FormatString = Settings.Global.QuantityFormat;
         Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
         PUGrid.Columns.Add(Column);

         Column = new DGridColumn(DGridColumnType.TextBox, PUGrid);
         Column.DataType = DGridDataType.Decimal;
         Column.Header = "Rate";
         Column.FieldName = "Rate";
         Column.ToolTip = "Document Rate";
         Column.MinWidth = 70;
         Column.Decimals = Settings.Global.Decimals;
         Column.FormatString = Settings.Global.NumberFormat;
         Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
         PUGrid.Columns.Add(Column);

         Column = new DGridColumn(DGridColumnType.CheckBox, PUGrid);
         Column.DataType = DGridDataType.String;
         Column.Header = "U";
         Column.ToolTip = "Update " + (G.Document.ID == 4 ? "Purchase" : Settings.Global.SellingRates.SaleRateA + " Price");
         Column.FieldName = "UpdatePrice";
         // "Y" shows as checked. Mouse clicks are off, so the flag changes only through ProcessKey
         // when Enter is pressed.
         Column.GetBool = delegate (string g) { return g == "Y" ? true : false; };
         Column.AllowMouseClick = false;
         Column.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
         Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
         PUGrid.Columns.Add(Column);

         Column = new DGridColumn(DGridColumnType.TextBox, PUGrid);
         Column.DataType = DGridDataType.Decimal;
         Column.Header = "Amount";
         Column.FieldName = "Amount";
         Column.MinWidth = 80;
         Column.Decimals = Settings.Global.Decimals;
         Column.FormatString = Settings.Global.NumberFormat;
         Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
         PUGrid.Columns.Add(Column);

         Column = new DGridColumn(DGridColumnType.TextBox, PUGrid);
         Column.DataType = DGridDataType.Decimal;
         Column.Header = "Price";
         Column.FieldName = "AppliedRate";
         Column.ToolTip = "Document Price [ Unit ]";
         Column.MinWidth = 70;
         Column.Decimals = Settings.Global.Decimals;
         Column.FormatString = Settings.Global.NumberFormat;
         Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
         PUGrid.Columns.Add(Column);

         Column = new DGridColumn(DGridColumnType.TextBox, PUGrid);
         Column.DataType = DGridDataType.Decimal;
         Column.Header = "C. Price";
         Column.FieldName = "CurrentPrice";
         Column.ToolTip = "Current Price [ Unit ]";
         Column.MinWidth = 70;
         Column.Decimals = Settings.Global.Decimals;
         Column.FormatString = Settings.Global.NumberFormat;
         Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
         PUGrid.Columns.Add(Column);

         Column = new DGridColumn(DGridColumnType.TextBox, PUGrid);
         Column.DataType = DGridDataType.Decimal;
         Column.Header = "Variance";
         Column.FieldName = "DiffPrice";
         Column.ToolTip = "Document Price - Current Price";
         Column.MinWidth = 70;
         Column.Decimals = Settings.Global.Decimals;
         Column.FormatString = Settings.Global.NumberFormat;
         Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
         PUGrid.Columns.Add(Column);

         Column = new DGridColumn(DGridColumnType.TextBox, PUGrid);
         Column.DataType = DGridDataType.Decimal;
         Column.Header = "L. Price";
         Column.FieldName = "LastPrice";
         Column.ToolTip = "Last Price [ Unit ]";
         Column.MinWidth = 70;
         Column.Decimals = Settings.Global.Decimals;
         Column.FormatString = Settings.Global.NumberFormat;
         Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
         PUGrid.Columns.Add(Column);

         Column = new DGridColumn(DGridColumnType.TextBox, PUGrid);
         Column.DataType = DGridDataType.Decimal;
         Column.Header = "Variance";
         Column.FieldName = "DiffLastPrice";
         Column.ToolTip = "Document Price - Last Price";
         Column.MinWidth = 70;
         Column.Decimals = Settings.Global.Decimals;
         Column.FormatString = Settings.Global.NumberFormat;
         Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
         PUGrid.Columns.Add(Column);

         // BrowseList wraps ItemList itself, so the grid shows the same objects that
         // SavePriceAsync later reads.
         PUGrid.BrowseData = new BrowseList(PUGrid, ItemList);
         PUGrid.ProcessKey = ProcessKey;
         PUGrid.Start();
      }

      /// <summary>
      /// Enter flips the current row's flag between "Y" and "N" and refreshes the grid. It returns
      /// true so the grid treats the key as consumed; any other key returns false and gets the
      /// grid's own handling.
      /// </summary>
      public bool ProcessKey(DGrid Grid, System.Windows.Input.Key Key)
      {
         bool Handled = false;

         if (Key == System.Windows.Input.Key.Enter)
         {
            InvetoryObject I = (InvetoryObject)PUGrid.GetCurrentDataObject();

            I.UpdatePrice = (I.UpdatePrice == "Y" ? "N" : "Y");

            PUGrid.RefreshGrid();

            Handled = true;
         }

         return Handled;
      }

      private void Save_Click(object sender, RoutedEventArgs e)
      {
         SavePriceAsync();
      }

      /// <summary>
      /// All updates share one serializable transaction, so either every flagged batch rate is
      /// written or the rollback undoes them all.
      /// </summary>
      public async Task<bool> SavePriceAsync()
      {
         bool Done = false;
         int Counter = 0;
         SqlConnection Connection = null;
         SqlTransaction SaveTransaction = null;

         StartWait();

         try
         {
            Connection = await ConnectionString.GetConnectionAsync();
            SaveTransaction = Connection.BeginTransaction(System.Data.IsolationLevel.Serializable);

            SqlCommand Command = new SqlCommand("", Connection);
            Command.Transaction = SaveTransaction;

            foreach (InvetoryObject I in ItemList)
            {
               if (I.UpdatePrice == "Y")
               {
                  Command.Parameters.Clear();

                  // Only the column name is spliced in, chosen from two fixed strings; the values
                  // go through parameters. Document 4 writes PRATE and others write SRATEA,
                  // mirroring the CurrentPrice choice in Window_Loaded.
                  Command.CommandText = "UPDATE ONEX.BATCH SET " + (G.Document.ID == 4 ? "PRATE" : "SRATEA") + " = @RATE WHERE ID = @ID";

                  Command.Parameters.AddWithValue("@RATE", I.AppliedRate);
                  Command.Parameters.AddWithValue("@ID", I.Goods.Batch.ID);

                  await Command.ExecuteNonQueryAsync();

                  // Counts the UPDATE statements run, so three flagged lines give "Saved 3
                  // row(s)."
                  Counter++;
               }
            }

            SaveTransaction.Commit();

            Done = true;
         }
         catch (Exception X)
         {
            Done = false;

            // The rollback has its own try, so an error during rollback is shown too and the
            // original exception is still reported after it.
            try
            {
               SaveTransaction.Rollback();
            }
            catch (Exception Y)
            {
               ExceptionMessage.ShowError(Y, Title);
            }

            ExceptionMessage.ShowError(X, Title);
         }
         finally
         {
            ConnectionString.CloseConnection(Connection);

            StopWait();
         }

         // Shown after the wait ends, with the count of updates run in the loop.
         if (Done)
            AlertBox.MessageBoxEx("Saved " + Counter + " row(s).", Title, MessageBoxButton.OK, MessageBoxImage.Information, false);

         PushFocus();
         return Done;
      }
   }
}
