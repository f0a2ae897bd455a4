/*
 * Shows a trial balance from the data in Params, either as a flat list of accounts or as a tree of
 * financial groups with their accounts nested under them. Window_Loaded builds the columns of
 * table T, fills its rows, binds T to the grid and then writes the totals into the footers. Type
 * "O" reports opening balances and type "C" reports adjusted balances. A positive amount goes in
 * the Debit column and a negative one goes in the Credit column as its absolute value. The Group
 * checkbox switches between the two views, clicking a group's icon expands or collapses that
 * group, and F7 opens the ledger of the current account.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.FinancialReports
{
    /// <summary>
    /// Interaction logic for TrialBalance.xaml
    /// </summary>
    public partial class TrialBalance : Window
    {
        /// <summary>
        /// Must be set before the window loads, because Window_Loaded reads it at once. If it is
        /// null, the resulting exception is caught and shown by the handler in Window_Loaded.
        /// </summary>
        public FSParams Params; 
        /// <summary>
        /// Running totals that AddAccountRow adds to. Only BuildAccountsTable resets them to zero.
        /// </summary>
        public decimal Debits;
        public decimal Credits;


        /// <summary>
        /// Created once by BuildTable and bound to the grid in StartGrid. Later rebuilds clear and
        /// refill this same table rather than replacing it.
        /// </summary>
        public DataTable T;
        DGridRowColor GridRowColor;
        /// <summary>
        /// Stays false until the first load finishes. Until then the rebuild methods skip
        /// SetFooters, because the DEBIT and CREDIT grid columns do not exist before StartGrid
        /// runs.
        /// </summary>
        public bool Started;

        public TrialBalance()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
            
        }
     
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            GridRowColor = new DGridRowColor();
            GridRowColor.Targets.Add("NAME");
            GridRowColor.Targets.Add("CODE");
            GridRowColor.Foreground = AllColors.EntityNameColor;
            GridRowColor.IsItalic = true;
            try
            {
                Title = Params.Name;
                // An opening-balance report is dated at the period start. Any other type is dated
                // at the period end.
                Date.Date = Params.Type == "O" ? Params.StartDate : Params.Date;
              
                // The order matters: T needs its columns before rows are added, and the grid
                // columns must exist before SetFooters can look them up.
                BuildTable();
                BuildAccountsTable();
                StartGrid();
                SetFooters();
            }
            catch (Exception ex) { ExceptionMessage.ShowError(ex, Title); }
            // Set even when setup threw an exception, so later rebuilds will always refresh the
            // footers.
            Started = true;   
            PushFocus();
        }

        private void PushFocus() { TrialBalanceGrid.Focus(); }

        private void Window_Close(object sender, MouseButtonEventArgs e) { Close(); }
        private void Close_Click(object sender, RoutedEventArgs e) { Close(); }

        public void BuildTable()
        {
            T = new DataTable();
            DataColumn Col = new DataColumn("TYPE", typeof(string));
            T.Columns.Add(Col);
            Col = new DataColumn("EXPAND", typeof(string));
            T.Columns.Add(Col);
            Col = new DataColumn("FINGROUP", typeof(int));
            T.Columns.Add(Col);
            Col = new DataColumn("ACCOUNT", typeof(int));
            T.Columns.Add(Col);
            Col = new DataColumn("ACCOUNTTYPE", typeof(string));
            T.Columns.Add(Col);
            Col = new DataColumn("NAME", typeof(string));
            T.Columns.Add(Col);
            Col = new DataColumn("CODE", typeof(string));
            T.Columns.Add(Col);
            Col = new DataColumn("DEBIT", typeof(decimal));
            T.Columns.Add(Col);
            Col = new DataColumn("CREDIT", typeof(decimal));
            T.Columns.Add(Col);

        }
        /// <summary>
        /// The new row starts as an account row with no expand icon and a group and account of 0.
        /// It is added to T before it is returned, so callers fill in its fields while it is
        /// already in the table. DEBIT and CREDIT stay DBNull, so their cells are blank.
        /// </summary>
        public DataRow GetNewRow()
        {
            DataRow R = T.NewRow();
            R["TYPE"] = "A";
            R["EXPAND"] = "None";
            R["FINGROUP"] = 0;
            R["ACCOUNT"] = 0;
            T.Rows.Add(R);
            return R;
        }

        /// <summary>
        /// Expects R to have non-null decimal OPENING and ADJUSTED columns, because both are cast
        /// directly. Only the balance that matches Params.Type is used. A zero balance, or any type
        /// other than "O" or "C", adds no row. For example, with type "C" and ADJUSTED -250, the
        /// method adds a row with CREDIT 250 and raises Credits by 250.
        /// </summary>
        public void AddAccountRow(DataRow R, string Prefix = "")
        {
            decimal Opening = (decimal)R["OPENING"];
            decimal Adjusted = (decimal)R["ADJUSTED"];
            if (Params.Type == "O" && Opening != 0)
            {
                DataRow Row = GetNewRow();
                Row["ACCOUNT"] = R["ACCOUNT"];
                Row["ACCOUNTTYPE"] = R["TYPE"];
                Row["NAME"] = Prefix + R["NAME"]?.ToString();
                Row["CODE"] = R["CODE"];
                if (Opening > 0)
                {
                    Row["DEBIT"] = Opening;
                    Debits += Opening;
                }
                else
                {
                    // Credits are stored and totalled as positive amounts.
                    Opening = -1 * Opening;
                    Row["CREDIT"] = Opening;
                    Credits += Opening;
                }
            }
            if (Params.Type == "C" && Adjusted != 0)
            {
                DataRow Row = GetNewRow();
                Row["ACCOUNT"] = R["ACCOUNT"];
                Row["ACCOUNTTYPE"] = R["TYPE"];
                Row["NAME"] = Prefix + R["NAME"]?.ToString();
                Row["CODE"] = R["CODE"];
                if (Adjusted > 0)
                {
                    Row["DEBIT"] = Adjusted;
                    Debits += Adjusted;
                }
                else
                {
                    Adjusted = -1 * Adjusted;
                    Row["CREDIT"] = Adjusted;
                    Credits += Adjusted;
                }
            }
        }

        /// <summary>
        /// Flat view: each row of Params.Accounts is added in its stored order, with no indent. The
        /// totals are reset first so they cover only this rebuild.
        /// </summary>
        public void BuildAccountsTable()
        {
            T.Rows.Clear();
            Debits = 0;
            Credits = 0;
            foreach (DataRow R in Params.Accounts.Rows)
                AddAccountRow(R);
            if (Started)
                SetFooters();
        }

        /// <summary>
        /// The footers show the running totals in the flat view and are left blank in the tree
        /// view.
        /// </summary>
        public void SetFooters(bool IsTree = false)
        {
            if (!IsTree)
            {
                TrialBalanceGrid.GetColumn("DEBIT").Footer = Debits.ToString(Settings.Global.NumberFormat);
                TrialBalanceGrid.GetColumn("CREDIT").Footer = Credits.ToString(Settings.Global.NumberFormat);
            }
            else
            {
                TrialBalanceGrid.GetColumn("DEBIT").Footer = "";
                TrialBalanceGrid.GetColumn("CREDIT").Footer = "";
            }
            TrialBalanceGrid.RefreshGrid();
        }

        
        /// <summary>
        /// Groups with PARENT 0 are the roots of the tree. Each root is expanded recursively, in
        /// the order it appears in Params.Groups.
        /// </summary>
        public void BuildTreeTable()
        {
            T.Rows.Clear();
            foreach (DataRow G in Params.Groups.Rows)
            {
                if ((int)G["PARENT"] == 0)
                    ExpandGroup(G, 0);
            }
            if (Started)
                SetFooters(true);
        }

        /// <summary>
        /// For example, Level 2 gives 10 spaces. ProcessKey trims this indent off again before
        /// passing the name to the ledger.
        /// </summary>
        public string GetPrefix(int Level) { return Level == 0 ? "" : new string(' ', Level * 5); }

        /// <summary>
        /// Adds a group row carrying the group's own balance. That balance is shown on the row but
        /// is never added to Debits or Credits. If the group is expanded (EXPAND 1), its child
        /// groups are emitted first, then its own accounts, all one level deeper. Children are
        /// found by scanning every row of Params.Groups for a matching PARENT.
        /// </summary>
        public void ExpandGroup(DataRow G, int Level)
        {
            int Expand = (int)G["EXPAND"];
            int FinGroup = (int)G["FINGROUP"];
            decimal Opening = (decimal)G["OPENING"];
            decimal Adjusted = (decimal)G["ADJUSTED"];
            string Prefix = GetPrefix(Level);
            
            DataRow Row = GetNewRow();
            Row["TYPE"] = "G";
            // An expanded group shows the "Contract" icon and a collapsed group shows "Expand".
            // Account rows keep "None", which ProcessIconData ignores.
            Row["EXPAND"] = Expand == 1 ? "Contract" : "Expand";
            Row["FINGROUP"] = G["FINGROUP"];
            Row["NAME"] = Prefix + G["NAME"]?.ToString();
            if (Params.Type == "O" && Opening != 0)
            {
                if (Opening > 0)
                    Row["DEBIT"] = Opening;
                else
                {
                    Opening = -1 * Opening;
                    Row["CREDIT"] = Opening;
                }
            }
            if (Params.Type == "C" && Adjusted != 0)
            {
                if (Adjusted > 0)
                    Row["DEBIT"] = Adjusted;
                else
                {
                    Adjusted = -1 * Adjusted;
                    Row["CREDIT"] = Adjusted;
                }
            }

            if (Expand == 1)
            {
               
                // Level is raised only after this group's own prefix has been computed, so its
                // children are indented 5 spaces further than the group.
                Level++;
                foreach (DataRow R in Params.Groups.Rows)
                {
                    if ((int)R["PARENT"] == FinGroup)
                        ExpandGroup(R, Level);
                }
                Prefix = GetPrefix(Level);
                foreach (DataRow R in Params.Accounts.Rows)
                {
                    if ((int)R["FINGROUP"] == FinGroup)
                        AddAccountRow(R, Prefix);
                }
            }
        }

        public void StartGrid()
        {
            DGridColumn Col = new DGridColumn(DGridColumnType.IconBox, TrialBalanceGrid);
            Col.Header = "";
            Col.FieldName = "EXPAND";
            Col.HorizontalContentAlignment = HorizontalAlignment.Center;
            Col.VerticalContentAlignment = VerticalAlignment.Center;
            TrialBalanceGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, TrialBalanceGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Name";
            Col.Footer = "";
            Col.FieldName = "NAME";
            Col.FillGrid = true;
            TrialBalanceGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, TrialBalanceGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Code";
            Col.Footer = "";
            Col.FieldName = "CODE";
           
            TrialBalanceGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.CheckBox, TrialBalanceGrid);
            Col.Header = "A";
            Col.Footer = "";
            Col.ToolTip = "Account";
            Col.FieldName = "TYPE";
            Col.HorizontalContentAlignment = HorizontalAlignment.Center;
            // The box is ticked for account rows and left clear for group rows.
            Col.GetBool = (t) => { return t == "A" ? true : false; };
            TrialBalanceGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, TrialBalanceGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Debit";
            Col.Footer = "";
            Col.FieldName = "DEBIT";
            Col.Width = 108;
            Col.FormatString = Settings.Global.NumberFormat;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            TrialBalanceGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, TrialBalanceGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Credit";
            Col.Footer = "";
            Col.FieldName = "CREDIT";
            Col.Width = 108;
            Col.FormatString = Settings.Global.NumberFormat;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            TrialBalanceGrid.Columns.Add(Col);

            // The grid reads rows from T through this BrowseTable, and the callbacks assigned next
            // hook styling, keys and icon clicks back into this window.
            TrialBalanceGrid.BrowseData = new BrowseTable(TrialBalanceGrid, T);
            TrialBalanceGrid.GetRowColor = RowColor;
            TrialBalanceGrid.ProcessKey = ProcessKey;
            TrialBalanceGrid.ProcessIconData = ProcessIconData;
      
            TrialBalanceGrid.Start();
        }

        /// <summary>
        /// F7 opens a ledger only on an account row with a positive ACCOUNT number whose
        /// ACCOUNTTYPE is not "A", "I" or an empty string ("AI".IndexOf("") returns 0). F7 counts
        /// as handled even when no ledger opens. Every other key returns false.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Processed = false;
            if (Key == Key.F7)
            {
                if (TrialBalanceGrid.HasRows())
                {
                    DataRow R = TrialBalanceGrid.GetCurrentDataRow();
                    if ((string)R["TYPE"] == "A" && R["ACCOUNT"] != DBNull.Value && (int)R["ACCOUNT"] > 0 && "AI".IndexOf((string)R["ACCOUNTTYPE"]) < 0)
                        Transactions((int)R["ACCOUNT"], ((string)R["NAME"]).Trim());
                }
                Processed = true;
            }
            return Processed;
        }

        /// <summary>
        /// In the tree view, the NAME and CODE cells of account rows get the shared italic style so
        /// they stand apart from group rows. Returning null leaves a cell's default colouring.
        /// </summary>
        public DGridRowColor RowColor(object o, DGridColumn column)
        {
            DataRow Row = (System.Data.DataRow)o;
            if (Group.IsChecked == true && (string)Row["TYPE"] == "A")
            {
                if (column.FieldName == "NAME" || column.FieldName == "CODE")
                    return GridRowColor;
            }
            return null;
        }

        /// <summary>
        /// Flips EXPAND between 1 and 0 on the first group in Params.Groups with the clicked row's
        /// FINGROUP. The expand state lives in Params.Groups, so it survives every later rebuild.
        /// The method returns true even when nothing changed.
        /// </summary>
        public bool ProcessIconData(DGridColumn column)
        {
            bool Accepted = false;
            if(column.FieldName == "EXPAND" && (string)column.DataRow["EXPAND"] != "None")
            {
                int FinGroup = (int)column.DataRow["FINGROUP"];
                for(int i = 0; i < Params.Groups.Rows.Count; i++)
                {
                    DataRow R = Params.Groups.Rows[i];
                    if((int)R["FINGROUP"] == FinGroup)
                    {
                        R["EXPAND"] = (int)R["EXPAND"] == 1 ? 0 : 1;
                        Accepted = true;
                        break;
                    }
                }
            }
            if(Accepted)
            {
                BuildTreeTable();
                TrialBalanceGrid.RefreshGrid();
            }
            return true;
        }
        /// <summary>
        /// Each switch rebuilds T from Params for the chosen view, then resets the grid.
        /// </summary>
        private void Group_Check(object sender, RoutedEventArgs e)
        {
            if (Group.IsChecked == true)
                BuildTreeTable();
            else
                BuildAccountsTable();
            TrialBalanceGrid.Reset();
            PushFocus();
        }

       
        /// <summary>
        /// Opens the account's ledger as a read-only modal window covering StartDate to Date. The
        /// local Params hides the field here, so this.Params supplies the dates.
        /// </summary>
        private void Transactions( int Account, string AccountName)
        {
            Ledger W;
            LedgerParams Params;
            try
            {
                Params = new LedgerParams();
                Params.Ledger = false;
                Params.Editable = false;
                Params.Account = Account;
                Params.AccountName = AccountName;
                Params.Start = this.Params.StartDate;
                Params.End = this.Params.Date;
                W = new Ledger();
                W.Params = Params;
                W.Owner = this; 
                W.ShowDialog();
            }
            catch (Exception ex) { ExceptionMessage.ShowError(ex, Title); }
            PushFocus();
        }
    }
}
