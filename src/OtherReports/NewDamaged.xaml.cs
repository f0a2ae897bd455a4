/*
 * Code-behind for a window that records a damaged-stock entry. Window_Loaded fills any account,
 * salesman, route and consultant passed in through Params and builds a two-column grid bound to
 * GoodsList. Add_Click and Delete_Click change GoodsList and then reset the grid so it shows the
 * list again. Save_Click checks the date, the account and the item count, packs the items into a
 * table-valued parameter and runs a stored procedure that returns the new number into Params.Id.
 * The window closes only when that number is above zero.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;

namespace Dorleno.OtherReports
{
    public partial class NewDamaged : Window
    {
        /// <summary>
        /// Its Account, Salesman, Route and Consultant values above zero preselect those boxes on
        /// load, and Save_Click writes Done and Id into it.
        /// </summary>
        public DamParam Params = default;

        /// <summary>
        /// Holds GoodsDamaged objects, and the grid's BrowseList wraps this same list. Any change
        /// here is shown only after DGGrid.Reset.
        /// </summary>
        private List<object> GoodsList;

        public NewDamaged()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Created before StartGrid, because the grid binds to this instance.
                GoodsList = new List<object>();

                // A value of zero or less leaves the box unselected; the same rule holds for the
                // three checks below.
                if (Params.Account > 0)
                {
                    Account.ID = Params.Account;
                    Account.ReadData();
                }

                if (Params.Salesman > 0)
                {
                    Salesman.ID = Params.Salesman;
                    Salesman.ReadData();
                }

                if (Params.Route > 0)
                {
                    Route.ID = Params.Route;
                    Route.ReadData();
                }

                if (Params.Consultant > 0)
                {
                    Consultant.ID = Params.Consultant;
                    Consultant.ReadData();
                }

                StartGrid();
            }
            catch (Exception ex)
            {
                this.Invalidate();

                ExceptionMessage.ShowError(ex, Title);
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void PushFocus()
        {
            DGGrid.Focus();
        }

        #region "Grid"

        public void StartGrid()
        {
            // Shows each row's Name; the second column shows its Quantity with the global quantity
            // format.
            DGridColumn col = new DGridColumn(DGridColumnType.TextBox, DGGrid);
            col.DataType = DGridDataType.String;
            col.Header = "Item";
            col.Footer = "";
            col.FieldName = "Name";
            col.FillGrid = true;

            DGGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, DGGrid);
            col.DataType = DGridDataType.Decimal;
            col.Header = "Quantity";
            col.Footer = "";
            col.FieldName = "Quantity";
            col.FormatString = Settings.Global.QuantityFormat;
            col.CoerceDecimal = Utility.CoerceDecimal;
            col.HorizontalContentAlignment = HorizontalAlignment.Right;

            DGGrid.Columns.Add(col);

            DGGrid.BrowseData = new BrowseList(DGGrid, GoodsList);

            DGGrid.Start();
        }

        #endregion

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            // Stays false when the dialog is cancelled or the item is a duplicate, so the grid is
            // reset only after a row was really added. Focus returns to the grid in every case.
            Boolean IsResetGrid = default;

            try
            {
                AddNewDamaged X = new AddNewDamaged();
                X.Owner = this;
                X.ShowDialog();

                if (X.IsCancelled == false)
                {
                    // Duplicates are found by goods ID. Picking item 12 a second time throws,
                    // shows the message and leaves the list unchanged.
                    foreach (GoodsDamaged _g in GoodsList)
                    {
                        if (_g.Goods == X.Goods.ID)
                        {
                            throw new DorlenoException(X.Goods.EntityName + "\nis already added !");
                        }
                    }

                    GoodsList.Add(new GoodsDamaged() { Goods = X.Goods.ID, Name = X.Goods.EntityName, Quantity = X.Quantity.Amount });

                    IsResetGrid = true;
                }
            }
            catch (Exception ex)
            {
                IsResetGrid = false;

                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                if (IsResetGrid)
                {
                    DGGrid.Reset();
                }

                PushFocus();
            }
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (DGGrid.HasRows())
            {
                // The current row's object is removed from GoodsList, and the reset redraws the
                // grid without it.
                var row = (GoodsDamaged)DGGrid.GetCurrentDataObject();

                GoodsList.Remove(row);

                DGGrid.Reset();
            }

            PushFocus();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Cleared first, so any failure below leaves Done false.
            Params.Done = false;

            SqlConnection Conn = null;

            try
            {
                var _date = Date.Date.Value.GetJustDate();

                // Both bounds are inclusive, so the first and last days of the financial year are
                // accepted.
                if (_date < Settings.StartDate.Value || _date > Settings.EndDate.Value)
                {
                    throw new DorlenoException("Date should be within\nthe current financial year !");
                }

                if (Account.ID == 0)
                {
                    throw new DorlenoException("Account\nis not selected !");
                }

                if (GoodsList.Count == 0)
                {
                    throw new DorlenoException("Item(s)\nis not selected !");
                }

                // SNO numbers the rows from 1 in list order, so three items get 1, 2 and 3. The +=
                // raises the counter before its value is stored.
                var snotypecounter = 0;

                var goodstype = CommonSQL.GetGeneralTable();

                foreach (GoodsDamaged item in GoodsList)
                {
                    DataRow dr = goodstype.NewRow();

                    dr["SNO"] = (snotypecounter += 1);
                    dr["GOODS"] = item.Goods;
                    dr["QUANTITY"] = item.Quantity;

                    goodstype.Rows.Add(dr);
                }

                var _desc = Utility.GetValidatedSQLText(Description.Text).Trim();

                // Opened only after all checks pass, so a rejected entry never touches the
                // database.
                Conn = ConnectionString.GetConnection();

                SqlCommand cmd = new SqlCommand("EXEC PELRINEX.SAVEDAMAGED @OPERATOR, @SESSION, @LOCATION, @FINYEAR, @DATE, @ACCOUNT, @SALESMAN, @ROUTE, @CONSULTANT, @DESCRIPTION, @DETAIL, @NID OUTPUT; ", Conn);
                // A timeout of zero lets the command run with no time limit.
                cmd.CommandTimeout = 0;
                cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                cmd.Parameters.AddWithValue("@LOCATION", Settings.Location);
                cmd.Parameters.AddWithValue("@FINYEAR", Settings.FinYear);

                cmd.Parameters.AddWithValue("@DATE", _date);
                cmd.Parameters.AddWithValue("@ACCOUNT", Account.ID);
                cmd.Parameters.AddWithValue("@SALESMAN", Salesman.ID);
                cmd.Parameters.AddWithValue("@ROUTE", Route.ID);
                cmd.Parameters.AddWithValue("@CONSULTANT", Consultant.ID);
                cmd.Parameters.AddWithValue("@DESCRIPTION", _desc);

                // The whole DataTable goes in as the PELRINEX.GENERALTYPE table type, so its SNO,
                // GOODS and QUANTITY columns must match that type.
                cmd.Parameters.Add("@DETAIL", SqlDbType.Structured);
                cmd.Parameters["@DETAIL"].TypeName = "PELRINEX.GENERALTYPE";
                cmd.Parameters["@DETAIL"].Value = goodstype;

                cmd.Parameters.Add("@NID", SqlDbType.Int);
                cmd.Parameters["@NID"].Direction = ParameterDirection.Output;

                cmd.ExecuteNonQuery();

                // The cast throws if @NID comes back null; the catch below then reports it and
                // Done stays false.
                Params.Id = (int)cmd.Parameters["@NID"].Value;

                Params.Done = true;
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
            finally
            {
                // Runs after success and failure alike, so the connection is always handed back.
                ConnectionString.CloseConnection(Conn);
            }

            // With no positive Id the window stays open and the entry can be corrected and saved
            // again.
            if (Params.Id > 0)
            {
                Close();
                return;
            }

            PushFocus();
        }
    }
}
