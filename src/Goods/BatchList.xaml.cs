/*
 * Lists the batches of one goods item in a DGrid that is backed by ONEX.BATCH and filtered by the
 * goods ID. The caller must set Params before the window loads, because Window_Loaded reads its
 * name and ID. StartGrid defines the columns and the data source before the filter is added and
 * the grid is reset. Sorting switches between name and expiry through the SortOrder combo or F2.
 * Add and edit open NewEditBatch with a copy of the goods parameters, delete runs a stored
 * procedure, and with AutoSelect the window closes once a newly added batch is selected.
 */
using Microsoft.Data.SqlClient;
using Dorleno.Printing;
using Dorleno.PropertySystem;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Goods
{
    ///
    /// Interaction logic for BatchList.xaml
    ///
    public partial class BatchList
    {
        /// <summary>
        /// When true, the window closes after a new batch is saved and TrySelect finds it as the
        /// current row, or when the add dialog is left with Escape.
        /// </summary>
        public bool AutoSelect;
        public IOParams Params;
        /// <summary>
        /// ID of the batch most recently added in this window. TrySelect compares it with the
        /// current row, and the caller can read it after the window closes.
        /// </summary>
        public int LastID;
        /// <summary>
        /// Setting SortOrder.SelectedIndex during loading fires SortChanged before the grid has
        /// columns. This flag makes that early call do nothing.
        /// </summary>
        private bool Started = false;

        public BatchList()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Goods.Text = Params.Name;
            SortCaption.Text = "Sort " + Settings.BatchesCaption + " by";
            // "N" selects index 0, which means name order. Any other BatchSort value selects index
            // 1, which means expiry order. This matches the sort column that StartGrid marks.
            SortOrder.SelectedIndex = Settings.BatchSort == "N" ? 0 : 1;

            if (Settings.BFields)
            {
                CloseButton.Margin = new Thickness(300, 0, 0, 0);
            }

            try
            {
                // StartGrid must run first because it creates the columns and BrowseData that
                // AddWhere and Reset work on. For goods 42 the condition is "GOODS  = 42".
                StartGrid();
                string Condition = "GOODS  = " + Params.Goods.ToString();
                BatchGrid.AddWhere("GD", Condition);
                BatchGrid.Reset();
            }
            catch(Exception E)
            {
                // Marks the window invalid, so handlers guarded by IsValid skip their work after a
                // failed load.
                this.Invalidate();
                ExceptionMessage.ShowError(E, Title);
            }
            // Set even when loading fails; SortChanged then skips the invalidated window.
            Started = true;
            // Focus goes to the grid so keyboard navigation and F2 work at once.
            PushFocus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void PushFocus()
        {
            BatchGrid.Focus();
        }

        public void StartGrid()
        {
            // Columns are added in display order. Each column's FieldName must match a column or
            // alias returned by ONEX.BATCH, because other code reads values back by these names.
            DGridColumn Col = new DGridColumn(DGridColumnType.TextBox, BatchGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Name";
            Col.Footer = "";
            Col.FieldName = "NAME";
            // Exactly one column becomes the initial sort: NAME when BatchSort is "N", otherwise
            // the hidden DATESORT column added further down.
            if (Settings.BatchSort == "N")
            {
                Col.IsSortColumn = true;
            }
            Col.FillGrid = true;
            BatchGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, BatchGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Code";
            Col.Footer = "";
            Col.FieldName = "CODE";
            BatchGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, BatchGrid);
            Col.DataType = DGridDataType.DateTime;
            Col.Header = "M. Date";
            Col.ToolTip = "Date of Manufacture";
            Col.Footer = "";
            Col.FieldName = "MAN";
            // The column shows the expression MANDATE under the alias MAN, which is why FieldName
            // is "MAN".
            Col.Function = "MANDATE AS MAN";
            // MonthYear and YearMonth show only the month and four-digit year. Other settings use
            // the country's full date format.
            switch(Settings.Global.DateFormat)
            {
                case DateFormat.MonthYear: Col.FormatString = "MM-yyyy"; break;
                case DateFormat.YearMonth: Col.FormatString = "yyyy-MM"; break;
                default: Col.FormatString = Settings.Country.DateFormat; break;
            }
            // A hidden column is still added, so the grid keeps the field and only hides it from
            // view.
            if (!Settings.UseManDate)
            {
                Col.Hidden = true;
            }
            BatchGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, BatchGrid);
            Col.DataType = DGridDataType.DateTime;
            Col.Header = "Expiry";
            Col.ToolTip = "Date of Expiry";
            Col.Footer = "";
            Col.FieldName = "EXP";
            Col.Function = "EXPDATE AS EXP";
            switch (Settings.Global.DateFormat)
            {
                case DateFormat.MonthYear: Col.FormatString = "MM-yyyy"; break;
                case DateFormat.YearMonth: Col.FormatString = "yyyy-MM"; break;
                default: Col.FormatString = Settings.Country.DateFormat; break;
            }
            if (!Settings.UseExpiry)
            {
                Col.Hidden = true;
            }
            BatchGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, BatchGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Conversion";
            Col.Footer = "";
            Col.ToolTip = "Conversion Factor";
            Col.FieldName = "CONVERSION";
            // "F3" shows three decimal places, so a factor of 12 appears as 12.000.
            Col.FormatString = "F3";
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            if (!Settings.VarCon)
            {
                Col.Hidden = true;
            }
            BatchGrid.Columns.Add(Col);

            // The five batch fields appear only when enabled, with headers from the same Settings
            // labels that BatchAttributes uses.
            if (Settings.BFields)
            {
                Col = new DGridColumn(DGridColumnType.TextBox, BatchGrid);
                Col.DataType = DGridDataType.String;
                Col.Header = Settings.BLength;
                Col.Footer = "";
                Col.FieldName = "BLENGTH";
                BatchGrid.Columns.Add(Col);

                Col = new DGridColumn(DGridColumnType.TextBox, BatchGrid);
                Col.DataType = DGridDataType.String;
                Col.Header = Settings.BWidth;
                Col.Footer = "";
                Col.FieldName = "BWIDTH";
                BatchGrid.Columns.Add(Col);

                Col = new DGridColumn(DGridColumnType.TextBox, BatchGrid);
                Col.DataType = DGridDataType.String;
                Col.Header = Settings.BHeight;
                Col.Footer = "";
                Col.FieldName = "BHEIGHT";
                BatchGrid.Columns.Add(Col);

                Col = new DGridColumn(DGridColumnType.TextBox, BatchGrid);
                Col.DataType = DGridDataType.String;
                Col.Header = Settings.BWeight;
                Col.Footer = "";
                Col.FieldName = "BWEIGHT";
                BatchGrid.Columns.Add(Col);

                Col = new DGridColumn(DGridColumnType.TextBox, BatchGrid);
                Col.DataType = DGridDataType.String;
                Col.Header = Settings.BVolume;
                Col.Footer = "";
                Col.FieldName = "BVOLUME";
                BatchGrid.Columns.Add(Col);
            }
            // A hidden DATESORT column gives the grid a key to sort by expiry, chosen here when
            // BatchSort is not "N" and later by SortChanged.
            Col = new DGridColumn(DGridColumnType.TextBox, BatchGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "ED";
            Col.Footer = "";
            Col.FieldName = "DATESORT";
            if (Settings.BatchSort != "N")
            {
                Col.IsSortColumn = true;
            }
            Col.Hidden = true;
            BatchGrid.Columns.Add(Col);

            // ID is the hidden primary key. RepositionNew, RepositionRefresh, TrySelect and the
            // button handlers locate or read the current batch through it.
            Col = new DGridColumn(DGridColumnType.TextBox, BatchGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            Col.IsPrimaryKey = true;
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            BatchGrid.Columns.Add(Col);

            // BrowseData, the key hook and Start come after every column is defined, so the grid
            // starts with its full layout.
            BatchGrid.BrowseData = new SQLBrowse(BatchGrid, ConnectionString.Database, "ONEX.BATCH");
            BatchGrid.ProcessKey = ProcessKey;
            BatchGrid.Start();
        }

        /// <summary>
        /// Returning true marks the key as handled. Any key other than F2 returns false and keeps
        /// the grid's default handling.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool IsOperated = false;

            if (Key == Key.F2)
            {
                // Flipping the index fires SortChanged, which applies the new sort and reloads the
                // grid.
                SortOrder.SelectedIndex = SortOrder.SelectedIndex == 0 ? 1 : 0;
                IsOperated = true;
            }
            return IsOperated;
        }

        private void SortChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Started && this.IsValid())
            {
                // Index 0 sorts by NAME and index 1 by the hidden DATESORT key. Reset then reloads
                // the rows in the new order.
                if(SortOrder.SelectedIndex == 0)
                {
                    BatchGrid.SetSortColumn("NAME");
                }
                else
                {
                    BatchGrid.SetSortColumn("DATESORT");
                }
                BatchGrid.Reset();
                // Focus returns to the grid, because choosing from the combo moves it away.
                PushFocus();
            }
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            AddNew();
        }

        public void AddNew()
        {
            if (this.IsValid())
            {
                try
                {
                    // A fresh IOParams carries only the goods details. Done and ID come back in P,
                    // so the window's own Params is left untouched.
                    IOParams P = new IOParams();
                    P.Goods = Params.Goods;
                    P.Name = Params.Name;
                    P.Type = Params.Type;
                    P.Unit = Params.Unit;
                    P.PCT = Params.PCT;
                    P.Expdays = Params.Expdays;
                    P.MainTax = Params.MainTax;
                    P.Cess = Params.Cess;
                    P.SpecialCess = Params.SpecialCess;
                    P.TaxIncluded = Params.TaxIncluded;

                    NewEditBatch B = new NewEditBatch();
                    B.Params = P;
                    B.Owner = this;
                    B.ShowDialog();
                    // On success the grid moves to the new row by its primary key, and TrySelect
                    // may then close the window.
                    if (P.Done)
                    {
                        LastID = P.ID;
                        BatchGrid.RepositionNew(P.ID.ToString());
                        TrySelect();
                    }
                    else
                    {
                        // In auto-select use, leaving the add dialog with Escape closes this list
                        // as well.
                        if(AutoSelect && B.Escaped())
                        {
                            Close();
                        }
                    }
                }
                catch(Exception E)
                {
                    ExceptionMessage.ShowError(E, Title);
                }
            }
            PushFocus();
        }

        public void TrySelect()
        {
            // The window closes only when the current row's ID equals LastID, meaning the
            // repositioning landed on the new batch. For example, LastID 57 with current ID 57
            // closes the window, and any other current ID keeps it open.
            if (AutoSelect && this.IsValid() && BatchGrid.HasRows())
            {
                try
                {
                    FieldValue F = BatchGrid.GetCurrentFieldValue("ID");
                    if(F.Present && (int)F.Value == LastID)
                    {
                        Close();
                    }
                }
                catch (Exception E)
                {
                    ExceptionMessage.ShowError(E, Title);
                }
            }
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && BatchGrid.HasRows())
            {
                try
                {
                    IOParams P = new IOParams();
                    P.Goods = Params.Goods;
                    P.Name = Params.Name;
                    P.Type = Params.Type;
                    P.Unit = Params.Unit;
                    P.PCT = Params.PCT;
                    P.Expdays = Params.Expdays;
                    P.MainTax = Params.MainTax;
                    P.Cess = Params.Cess;
                    P.SpecialCess = Params.SpecialCess;
                    P.TaxIncluded = Params.TaxIncluded;
                    // The current row's ID tells the dialog which batch to edit. If the value is
                    // missing, the code throws, and the catch below shows the error.
                    FieldValue F = BatchGrid.GetCurrentFieldValue("ID");
                    if (F.Present)
                    {
                        P.ID = (int)F.Value;

                        NewEditBatch B = new NewEditBatch();
                        B.Params = P;
                        B.Owner = this;
                        B.ShowDialog();
                        if (P.Done)
                        {
                            // Reloads the grid and keeps the position on the edited batch.
                            BatchGrid.RepositionRefresh();
                        }
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception E)
                {
                    ExceptionMessage.ShowError(E, Title);
                }
            }
            PushFocus();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && BatchGrid.HasRows())
            {
                FieldValue F = BatchGrid.GetCurrentFieldValue("ID");
                FieldValue N = BatchGrid.GetCurrentFieldValue("NAME");
                if (F.Present && N.Present)
                {
                    // The batch name is shown in the confirmation, so the user sees which row will
                    // be deleted.
                    if (AlertBox.MessageBoxEx(((string)N.Value) + "\nAre you sure you want to delete this Batch ?",
                        Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        ErrorReturnResult Error = ErrorReturnResult.NoError;
                        int ID = (int)F.Value;
                        SqlConnection Connection = null;
                        try
                        {
                            Connection = ConnectionString.GetConnection();
                            // A CommandTimeout of 0 makes SqlCommand wait without any time limit.
                            // The procedure also receives the operator, the session and the goods
                            // name.
                            SqlCommand Command = new SqlCommand("EXEC ONEX.DELETEBATCH @OPERATOR, @SESSION, @GOODSNAME, @BATCH; ", Connection) { CommandTimeout = 0 };
                            Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                            Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                            Command.Parameters.AddWithValue("@GOODSNAME", Params.Name);
                            Command.Parameters.AddWithValue("@BATCH", ID);
                            Command.ExecuteNonQuery();
                        }
                        catch (Exception E)
                        {
                            // ShowError's return value decides whether the grid is updated. The
                            // finally block closes the connection on both paths.
                            Error = ExceptionMessage.ShowError(E, "Delete Batch");
                        }
                        finally
                        {
                            ConnectionString.CloseConnection(Connection);
                        }
                        // The row is dropped from the grid only when the procedure ran without an
                        // error.
                        if (Error == ErrorReturnResult.NoError)
                        {
                            BatchGrid.RepositionDelete();
                        }
                    }
                }
            }
            PushFocus();
        }

        private void PropertySet_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    BuildEntityPropertySet M = new BuildEntityPropertySet();
                    // The goods ID is passed with entity "B", not the selected batch's ID. For
                    // that reason this button needs no current row.
                    M.ID = Params.Goods;
                    M.Entity = "B";
                    M.EntityName = Params.Name;
                    M.Owner = this;
                    M.ShowDialog();
                }
                catch (Exception E)
                {
                    ExceptionMessage.ShowError(E, Title);
                }
            }
            PushFocus();
        }

        private void Properties_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && BatchGrid.HasRows())
            {
                try
                {
                    int ID = 0;
                    string Name = "";
                    FieldValue F = BatchGrid.GetCurrentFieldValue("ID");
                    // Both the ID and the name of the current row must be present. Either one
                    // missing throws, and the catch shows the error.
                    if (F.Present)
                    {
                        ID = (int)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    F = BatchGrid.GetCurrentFieldValue("NAME");
                    if (F.Present)
                    {
                        Name = (string)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    PropertyParams P = new PropertyParams(Name, "B", ID, Params.Goods, 0);
                    GetProperty M = new GetProperty();
                    M.IOParams = P;
                    M.Owner = this;
                    M.ShowDialog();
                }
                catch (Exception E)
                {
                    ExceptionMessage.ShowError(E, Title);
                }
            }
            PushFocus();
        }

        private void Content_Rendered(object sender, EventArgs e)
        {
            // IsNew is cleared before AddNew, so the add dialog opens only once for this Params
            // even if the event fires again.
            if (Params.IsNew)
            {
                Params.IsNew = false;
                AddNew();
            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // PreviewKeyDown tunnels from the window first, so Escape closes it whichever control
            // has focus.
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        private void Print_Labels(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && BatchGrid.HasRows())
            {
                try
                {
                    int ID = 0;
                    FieldValue F = BatchGrid.GetCurrentFieldValue("ID");
                    if (F.Present)
                    {
                        ID = (int)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // Builds a single-row table holding the goods and the selected batch, in the
                    // column layout that is passed to PrintBarcode through P.
                    DataTable T = new DataTable();

                    DataColumn C = new DataColumn("INVTRANS", typeof(int));
                    T.Columns.Add(C);

                    C = new DataColumn("GOODS", typeof(int));
                    T.Columns.Add(C);

                    C = new DataColumn("BATCH", typeof(int));
                    T.Columns.Add(C);

                    C = new DataColumn("COUNT", typeof(int));
                    T.Columns.Add(C);

                    DataRow R = T.NewRow();
                    R["INVTRANS"] = 1;
                    R["GOODS"] = Params.Goods;
                    R["BATCH"] = ID;
                    R["COUNT"] = 0;
                    T.Rows.Add(R);

                    PrintBarcode PB = new PrintBarcode();
                    PB.P = T;
                    PB.Owner = this;
                    PB.ShowDialog();                    
                }
                catch (Exception E)
                {
                    ExceptionMessage.ShowError(E, Title);
                }
            }
            PushFocus();            
        }
    }
}
