/*
 * Collects a list of damaged goods with quantities and saves them, together with header details,
 * through one stored procedure call. The caller supplies Params before showing the window.
 * Window_Loaded fills any preset selectors from Params and binds the grid to GoodsList. Add and
 * Delete change that list and refresh the grid. Save checks the inputs, turns the list into a
 * table-valued parameter, runs the procedure and writes Done and the new Id back into Params for
 * the caller to read.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.OtherReports
{
    public partial class NewDamaged : Window
    {
        #region Variables

        /// <summary>
        /// Must be set before the window loads, since Window_Loaded reads it without a null check.
        /// Save resets Done and then sets Done and Id on success, so the caller can inspect them
        /// after the window closes.
        /// </summary>
        public DamParam Params;

        /// <summary>
        /// Backing list for the grid, created in Window_Loaded and handed to BrowseList in
        /// StartGrid. Add and Delete change it and Save reads it. Its items are cast to
        /// GoodsDamaged wherever they are read.
        /// </summary>
        List<object> GoodsList;

        #endregion

        #region Constructors

        public NewDamaged()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                GoodsList = new List<object>();

                #region Assign Inputs
                // Only positive preset IDs are loaded into their selectors. Zero or negative
                // values leave the selector as it is.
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
                #endregion

                // Must run after GoodsList is created, because the grid's BrowseList is built over
                // that exact list instance.
                StartGrid();

            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        
        private void PushFocus()
        {
            DGGrid.Focus();
        }
        
        public void StartGrid()
        {
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, DGGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Item"; Column.Footer = "";
            Column.FieldName = "Name";
            Column.FillGrid = true;
            DGGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, DGGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Quantity"; Column.Footer = "";
            Column.FieldName = "Quantity";
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            DGGrid.Columns.Add(Column);
            
            // The grid browses GoodsList directly, so later changes to the list appear only after
            // DGGrid.Reset is called.
            DGGrid.BrowseData = new BrowseList(DGGrid, GoodsList);

            DGGrid.Start();
        }
        
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            bool Done = false;

            try
            {
                AddNewDamaged Win = new AddNewDamaged();
                Win.Owner = this;
                Win.ShowDialog();

                if (!Win.IsCancelled)
                {
                    // Duplicates are detected by goods ID. The throw skips the Add, and the catch
                    // shows the message and leaves Done false, so the grid is not reset.
                    foreach (GoodsDamaged Gds in GoodsList)
                    {
                        if (Gds.Goods == Win.Goods.ID) throw new DorlenoException(Win.Goods.EntityName + "\nis already added !");
                    }

                    GoodsList.Add(new GoodsDamaged { Goods = Win.Goods.ID, Name = Win.Goods.EntityName, Quantity = Win.Quantity.Amount });

                    Done = true;
                }
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                // The grid is reset only when a row was actually added. Focus returns to the grid
                // on every path, including cancel and error.
                if (Done)
                {
                    DGGrid.Reset();
                }

                PushFocus();
            }
        }
        
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // Guards GetCurrentDataObject so it is only called when a current row can exist.
            if (DGGrid.HasRows())
            {
                GoodsDamaged Dlt = (GoodsDamaged)DGGrid.GetCurrentDataObject();
                GoodsList.Remove(Dlt);
                DGGrid.Reset();
            }

            PushFocus();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            Params.Done = false;
            SqlConnection cnn = null;
            try
            {
                #region Checks

                // The date is compared without its time part, and both financial year bounds are
                // inclusive.
                DateTime JDate = Date.Date.Value.GetJustDate();

                if (JDate < Settings.StartDate.Value || JDate > Settings.EndDate.Value) throw new DorlenoException("Date should be within\nthe current financial year !");
                
                if (Account.ID == 0) throw new DorlenoException("Account\nis not selected !");
                
                if (GoodsList.Count == 0) throw new DorlenoException("Item(s)\nis not selected !");
                
                #endregion

                #region Variables

                // Rows are numbered from 1 in list order, so three items get SNO values 1, 2 and
                // 3.
                int SNo = 0;

                // The row fields set below (SNO, GOODS, QUANTITY) must exist in this table,
                // because it is sent as the ONEX.GENERALTYPE table-valued parameter.
                DataTable GRDT = CommonSQL.GetGeneralTable();

                foreach (GoodsDamaged Gds in GoodsList)
                {
                    DataRow NewDTRow = GRDT.NewRow();
                    NewDTRow["SNO"] = ++SNo;
                    NewDTRow["GOODS"] = Gds.Goods;
                    NewDTRow["QUANTITY"] = Gds.Quantity;
                    GRDT.Rows.Add(NewDTRow);
                }

                string DText = Utility.GetValidatedSQLText(Description.Text).Trim();

                #endregion

                cnn = ConnectionString.GetConnection();

                SqlCommand Cmd = new SqlCommand("EXEC ONEX.SAVEDAMAGED @OPERATOR, @SESSION, @LOCATION, @FINYEAR, @DATE, @ACCOUNT, @SALESMAN, @ROUTE, @CONSULTANT, @DESCRIPTION, @DETAIL, @NID OUTPUT; ", cnn);
                // A timeout of zero lets the command wait without limit.
                Cmd.CommandTimeout = 0;

                Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                Cmd.Parameters.AddWithValue("@LOCATION", Settings.Location);
                Cmd.Parameters.AddWithValue("@FINYEAR", Settings.FinYear);
                Cmd.Parameters.AddWithValue("@DATE", JDate);
                Cmd.Parameters.AddWithValue("@ACCOUNT", Account.ID);
                Cmd.Parameters.AddWithValue("@SALESMAN", Salesman.ID);
                Cmd.Parameters.AddWithValue("@ROUTE", Route.ID);
                Cmd.Parameters.AddWithValue("@CONSULTANT", Consultant.ID);
                Cmd.Parameters.AddWithValue("@DESCRIPTION", DText);
                Cmd.Parameters.Add("@DETAIL", SqlDbType.Structured).TypeName = "ONEX.GENERALTYPE"; Cmd.Parameters["@DETAIL"].Value = GRDT;
                // Receives the ID of the saved record, which is read once the command completes.
                Cmd.Parameters.Add("@NID", SqlDbType.Int).Direction = ParameterDirection.Output;

                Cmd.ExecuteNonQuery();

                // These are reached only if execution succeeds. On any exception, Done keeps the
                // false value set at the start of the method.
                Params.Id = (int)Cmd.Parameters["@NID"].Value;
                Params.Done = true;
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            finally
            {
                // Runs whether the save succeeded or failed.
                ConnectionString.CloseConnection(cnn);
            }

            // The window closes only when Params holds a positive Id. Otherwise it stays open and
            // focus returns to the grid.
            if(Params.Id > 0) this.Close(); else PushFocus();
        }
    }
}
