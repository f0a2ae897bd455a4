#define Full

using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;

namespace Dorleno.Documents
{
    /// <summary>
    /// Interaction logic for Billwise.xaml
    /// </summary>

    public partial class Billwise : Window
    {
        public decimal Discount;
        public decimal Allocation;
        public BillParams Params;
        public bool ShowDiscount;
        public List<object> Bills;
        public bool Started;

        #region Window

        public Billwise()
        {
            this.InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
#if Full || Lite
            try
            {

                Bills = new List<object>();

                Party.Text = Params.Party;
                DocDate.Date = Params.Date;
                CreditPeriod.OriginalAmount = (decimal)Params.CreditPeriod;
                GetDueDate();
                SkipBill.IsChecked = Params.Skip;
                Amount.OriginalAmount = Params.Amount;
                PriorPeriod.OriginalAmount = Params.PriorPeriod;

                StartGrid();

                SetControls();

                HelpBox.ToolTip = "Press Enter key\nin Allocation column to insert Balance amount";
                NonZero.Content = "Show All " + (Params.IsBill ? "Payments" : "Bills");

            }

            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }

            GetBillAsync();
#endif
        }

        #endregion

        #region Methods

        public void GetDueDate()
        {
#if Full || Lite

            DueDate.Date = Params.Date.AddDays((int)CreditPeriod.Amount);

#endif
        }

        public void PushFocus()
        {
#if Full || Lite
            BillwiseGrid.Focus();
#endif
        }

        #endregion

        #region Wait

        private void StartWait()
        {
#if Full || Lite

            Started = false;
            IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;

#endif
        }

        private void StopWait()
        {
#if Full || Lite

            Wait.StopWait();
            Message.Visibility = Visibility.Collapsed;
            IsEnabled = true;
            Started = true;

#endif
        }

        #endregion

        #region Visibility

        public void SetControls()
        {
#if Full || Lite

            PriorEdit.IsEnabled = !SkipBill.IsChecked.Value;
            if (SkipBill.IsChecked.Value)
                PriorPeriod.IsReadOnly = true;

            if (Params.IsViewMode)
            {
                PanelOne.IsEnabled = false;
                PanelTwo.IsEnabled = false;
                PanelThree.IsEnabled = false;
                BillwiseGrid.Editable = false;
                SaveButton.IsEnabled = false;

                CancelButton.Content = "OK";
            }


#endif
        }

        #endregion

        #region Handlers

        #region Events

        private void Skip_Checked(object sender, RoutedEventArgs e)
        {
#if Full || Lite

            if (Started)
            {
                PriorPeriod.OriginalAmount = 0;
                foreach (BillObject BO in Bills)
                {
                    BO.Allocation = 0;
                    BO.Discount = 0;
                }

                BillwiseGrid.Reset();
                UpdateDisplay();
                SetControls();
                PushFocus();
            }
#endif
        }

        private void Skip_UnChecked(object sender, RoutedEventArgs e)
        {
#if Full || Lite

            if (Started)
            {
                SetControls();
                PushFocus();
            }

#endif
        }

        private void Prior_Edit(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
#if Full || Lite

            if (SkipBill.IsChecked == false)
            {
                PriorPeriod.IsReadOnly = false;
                PriorPeriod.Focus();
            }

            else
                PushFocus();


#endif
        }

        private void PriorPeriod_Leave(object sender, RoutedEventArgs e)
        {
#if Full || Lite

            if (Started)
            {
                UpdateDisplay();
                PushFocus();
            }

#endif
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
#if Full || Lite

            Close();

#endif
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
#if Full || Lite

            bool Continue = true;

            List<object> Selected = new List<object>();

            UpdateDisplay();

            foreach (object o in Bills)
            {
                BillObject BO = (BillObject)o;

                if (BO.Allocation > 0 || BO.Discount > 0)
                {
                    if (SkipBill.IsChecked == false)
                    {
                        if (BO.Allocation > BO.Balance || BO.Discount > BO.Balance)
                        {
                            AlertBox.MessageBoxEx(BO.Number + "\nInvalid Allocation !", "Payment Tracking", MessageBoxButton.OK, MessageBoxImage.Warning);
                            Continue = false;
                            break;
                        }
                        else
                        {
                            if (Continue)
                                Selected.Add(o);
                        }
                    }

                    else
                    {
                        AlertBox.MessageBoxEx(BO.Number + "\nSkip Payment Tracking is enabled.\nCan not allocate now !", "Payment Tracking", MessageBoxButton.OK, MessageBoxImage.Warning);
                        Continue = false;
                        break;
                    }
                }
            }

            if (SkipBill.IsChecked == false)
            {
                if (Balance.OriginalAmount < 0)
                {
                    AlertBox.MessageBoxEx("Overallocation !", "Payment Tracking", MessageBoxButton.OK, MessageBoxImage.Warning);
                    Continue = false;
                }

                if (Balance.OriginalAmount > 0)
                {
                    if (AlertBox.MessageBoxEx("No or under-allocation !\nAre you sure you want to continue saving ?", "Payment Tracking", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                        Continue = false;
                }
            }

            if (Continue)
            {
                Params.Bills.Clear();
                Params.Bills.AddRange(Selected);
                Close();
            }
            else
                PushFocus();


#endif
        }

        private void CreditPeriod_NumberBoxLeave(object sender, RoutedEventArgs e)
        {
#if Full || Lite

            if (Started)
            {
                GetDueDate();
                PushFocus();
            }

#endif
        }

        #endregion

        #endregion

        #region Grid

        public void StartGrid()
        {
#if Full || Lite

            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, BillwiseGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Date";
            Column.FieldName = "Date";
            Column.FormatString = Settings.Country.DateFormat;
            BillwiseGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BillwiseGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Number";
            Column.Footer = "";
            Column.FieldName = "Number";
            BillwiseGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BillwiseGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Document";
            Column.Footer = "";
            Column.FieldName = "DocumentName";
            Column.FillGrid = true;
            BillwiseGrid.Columns.Add(Column);

            if (!Params.IsBill)
            {
                Column = new DGridColumn(DGridColumnType.TextBox, BillwiseGrid);
                Column.DataType = DGridDataType.DateTime;
                Column.Header = "Due On";
                Column.FieldName = "DueDate";
                Column.FormatString = Settings.Country.DateFormat;
                BillwiseGrid.Columns.Add(Column);
            }

            Column = new DGridColumn(DGridColumnType.TextBox, BillwiseGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Amount";
            Column.FieldName = "Amount";
            Column.MinWidth = 84;
            Column.Decimals = Settings.Global.Decimals;
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            BillwiseGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BillwiseGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Balance";
            Column.FieldName = "Balance";
            Column.ToolTip = "Balance after Allocations";
            Column.MinWidth = 84;
            Column.Decimals = Settings.Global.Decimals;
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            BillwiseGrid.Columns.Add(Column);

            if (Settings.Global.BillDiscount &&
                Params.DocumentEditMode == DocumentEditMode.New && !Params.IsBill)

            {
                Column = new DGridColumn(DGridColumnType.TextBox, BillwiseGrid);
                Column.DataType = DGridDataType.Decimal;
                Column.Header = "Dis %";
                Column.ToolTip = "Discount in Percent";
                Column.FieldName = "Percent";
                Column.Decimals = 2;
                Column.HorizontalContentAlignment = HorizontalAlignment.Right;
                BillwiseGrid.Columns.Add(Column);

                Column = new DGridColumn(DGridColumnType.TextBox, BillwiseGrid);
                Column.DataType = DGridDataType.Decimal;
                Column.Header = "Discount";
                Column.FieldName = "Discount";
                Column.MinWidth = 84;
                Column.Decimals = Settings.Global.Decimals;
                Column.FormatString = Settings.Global.NumberFormat;
                Column.HorizontalContentAlignment = HorizontalAlignment.Right;
                BillwiseGrid.Columns.Add(Column);

                ShowDiscount = true;
            }


            Column = new DGridColumn(DGridColumnType.TextBox, BillwiseGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Allocation";
            Column.FieldName = "Allocation";
            Column.MinWidth = 84;
            Column.Decimals = Settings.Global.Decimals;
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            BillwiseGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BillwiseGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Customer";
            Column.ToolTip = "Customer or Vendor";
            Column.Footer = "";
            Column.FieldName = "Customer";
            BillwiseGrid.Columns.Add(Column);


            BillwiseGrid.BrowseData = new BrowseList(BillwiseGrid, Bills);
            BillwiseGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            BillwiseGrid.ProcessData = new DGridProcessData(ProcessData);
            BillwiseGrid.Start();


#endif

        }

        public void UpdateDisplay()
        {
#if Full || Lite

            Discount = 0;

            Allocation = PriorPeriod.Amount;
            foreach (object o in Bills)
            {
                Discount += ((BillObject)o).Discount;
                Allocation += ((BillObject)o).Allocation;
            }

            BillwiseGrid.GetColumn("Allocation").Footer = Allocation.ToString(Settings.Global.NumberFormat);
            if (ShowDiscount)
                BillwiseGrid.GetColumn("Discount").Footer = Discount.ToString(Settings.Global.NumberFormat);

            Balance.OriginalAmount = Params.Amount - Allocation;

            BillwiseGrid.RefreshGrid();

#endif
        }


        #endregion

        #region IO

        public bool ProcessKey(DGrid grid, Key key)
        {
            bool Processed = false;

            bool RefreshFooter = false;

#if Full || Lite

            DGridColumn Column;

            Column = grid.ActiveColumns[grid.CurrentColumn];
            BillObject BO = (BillObject)grid.GetCurrentDataObject();

            try
            {
                bool EditKey = DGrid.IsEditKey(key);

                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)) EditKey = false;


                if (!Processed)
                {

                    if (SkipBill.IsChecked == false && (EditKey || key == Key.Enter))
                    {
                        switch (Column.FieldName)
                        {
                            case "Allocation":
                                if (key == Key.Enter && BO.Allocation == 0 && Balance.OriginalAmount > 0)
                                {
                                    decimal Money = BO.Balance;
                                    if (Money >= Balance.OriginalAmount)
                                        BO.Allocation = Balance.OriginalAmount;
                                    else
                                        BO.Allocation = Money;

                                    Processed = true;
                                    RefreshFooter = true;
                                }

                                if (!Processed)
                                    grid.SetEditMode(DGridEditBoxType.NumberBox, null, false, 0, key);
                                Processed = true;
                                break;

                            case "Percent":
                                if (BO.Balance > 0)
                                {
                                    grid.SetEditMode(DGridEditBoxType.NumberBox, null, true, 2, key);
                                    Processed = true;

                                }
                                break;

                            case "Discount":
                                if (BO.Balance > 0)
                                {
                                    grid.SetEditMode(DGridEditBoxType.NumberBox, null, true, 2, key);
                                    Processed = true;
                                }

                                break;
                        }

                        if (key == Key.Enter)
                            Processed = true;
                    }
                }
            }

            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }

#endif


            if (RefreshFooter)
                UpdateDisplay();

            return Processed;
        }

        public bool ProcessData(DGrid grid, DGridEditBoxType EditType)
        {
#if Full || Lite

            BillObject BO = (BillObject)grid.EditObject;

            try
            {

                switch (grid.EditColumn.FieldName)
                {

                    case "Allocation":
                        BO.Allocation = grid.NumberBox.Amount;
                        UpdateDisplay();
                        break;

                    case "Percent":

                        if (BO.Balance > 0)
                        {
                            if (grid.NumberBox.Amount <= 100)
                            {
                                BO.Percent = grid.NumberBox.Amount;
                                BO.Discount = Rounding.GetRounded(BO.Balance * BO.Percent / 100, Settings.Global.DiscountRoundOff);
                                UpdateDisplay();
                            }
                        }

                        break;

                    case "Discount":

                        if (BO.Balance > 0)
                        {
                            if (grid.NumberBox.Amount <= BO.Balance)
                            {
                                BO.Discount = grid.NumberBox.Amount;
                                BO.Percent = Rounding.GetRounded(BO.Discount * 100 / BO.Balance, Settings.Global.DiscountRoundOff);
                                UpdateDisplay();

                            }
                        }
                        break;

                }
            }

            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }

#endif
            return true;
        }

        #endregion

        #region Data

        #region Get

        private async Task<bool> GetBillAsync()
        {
            bool Status = false;

#if Full || Lite

            List<object> Saved = new List<object>();
            if (Bills.Count == 0)
                Saved.AddRange(Params.Bills);
            else
            {
                foreach (object o in Bills)
                    if (((BillObject)o).Allocation > 0 || ((BillObject)o).Discount > 0)
                        Saved.Add(o);
            }

            Bills.Clear();

            SqlConnection? Connection = null;
            try
            {
                StartWait();

                string Select = string.Format("SELECT *, ONEX.GETDOCUMENT(DOCUMENT) AS DOCUMENTNAME, " +
                    (!Params.IsBill ? " DATEADD(DAY, CREDITPERIOD, DATE)" : "NULL") + " AS DUEDATE, " +
                    (!Params.IsBill ? " AMOUNT - ONEX.BILLBALANCE(ID, {0})" : "AMOUNT - ONEX.PAYMENTBALANCE(ID, {0})") + " AS BPBALANCE, " +
                    "ONEX.GETPEOPLE(PEOPLE) AS CUSTOMER FROM ONEX.TRANS WHERE ", Params.ParentId.ToString());

                string IDs = "";
                foreach (object o in Saved)
                {
                    IDs += string.IsNullOrEmpty(IDs) ? "" : ", ";
                    BillObject BO = (BillObject)o;
                    if (Params.IsBill)
                        IDs += BO.Payment.ToString();
                    else
                        IDs += BO.Bill.ToString();
                }

                string Sql = "";
                if (!string.IsNullOrEmpty(IDs))
                    Sql = Select + " ID IN (" + IDs + ")";

                if (!Params.IsViewMode)
                {

                    if (!string.IsNullOrEmpty(Sql))
                        Sql += " UNION ";

                    Sql += Select +
                        " TYPE = 'R' AND " +
                        "(DOCUMENT = " + Params.GetDocIDs()[0].ToString() + " OR " +
                        "DOCUMENT = " + Params.GetDocIDs()[1].ToString() + ") AND " +
                        "BILL = 'Y' AND " +
                        "ACCOUNT = " + Params.Account.ToString();
                    if (NonZero.IsChecked == false)
                    {
                        if (!Params.IsBill)
                            Sql += string.Format(" AND (AMOUNT - ONEX.BILLBALANCE(ID, {0})) != 0", Params.ParentId.ToString());
                        else
                            Sql += string.Format(" AND (AMOUNT - ONEX.PAYMENTBALANCE(ID, {0})) != 0", Params.ParentId.ToString());
                    }

                    Sql += Params.People > 0 ? " AND PEOPLE = " + Params.People.ToString() : "";
                }

                if (!string.IsNullOrEmpty(Sql)) Sql += " ORDER BY TRANSORT;";

                if (!string.IsNullOrEmpty(Sql))
                {
                    Connection = await ConnectionString.GetConnectionAsync();
                    SqlCommand Command = new SqlCommand(Sql, Connection);
                    Command.CommandTimeout = 0;

                    DataTable DT = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                    foreach (DataRow DR in DT.Rows)
                    {
                        int ID = (int)DR["ID"];
                        BillObject BO = new BillObject();

                        if (Params.IsBill)
                            BO.Payment = ID;
                        else
                            BO.Bill = ID;

                        BO.Date = (DateTime)DR["DATE"];
                        BO.Number = (string)DR["NUMBER"];
                        BO.DocumentName = (string)DR["DOCUMENTNAME"];
                        if (!Params.IsBill)
                            BO.DueDate = (DateTime)DR["DUEDATE"];
                        BO.Amount = (decimal)DR["AMOUNT"];
                        BO.Balance = (decimal)DR["BPBALANCE"];
                        BO.Customer = (string)DR["CUSTOMER"];

                        foreach (object o in Saved)
                        {
                            bool Equal = false;
                            BillObject BO2 = (BillObject)o;
                            if (Params.IsBill)
                            {
                                if (BO2.Payment == BO.Payment)
                                {
                                    Equal = true;
                                }
                            }
                            else
                            {
                                if (BO2.Bill == BO.Bill)
                                {
                                    Equal = true;
                                }
                            }

                            if (Equal)
                            {
                                BO.Allocation = BO2.Allocation;
                                BO.Discount = BO2.Discount;
                                BO.Percent = BO2.Percent;
                                break;
                            }

                        }

                        Bills.Add(BO);
                    }
                }

                Status = true;
            }

            catch (Exception Ex)
            {

                Status = false;
                ExceptionMessage.ShowError(Ex, Title);
            }

            finally
            {
                ConnectionString.CloseConnection(Connection);

                BillwiseGrid.Reset();
                UpdateDisplay();
                StopWait();
                PushFocus();

            }

#endif
            return Status;

        }

        private void NonZero_Checked(object sender, RoutedEventArgs e)
        {
#if Full || Lite

            if (Started)
            {
                GetBillAsync();
            }
#endif
        }


        #endregion

        #endregion
    }


}
