/*
 * Browses goods from ONEX.GOODS with each item's sales scheme start and end dates for the chosen
 * state, and lets the user add or cancel a scheme for the selected item. Window_Loaded sets State
 * from Settings.StateId and then builds the grid, whose date columns are SQL expressions embedding
 * State.ID through GetBegin and GetEnd. Group, scheme-only and free-form filters are kept as WHERE
 * clauses on the grid under the keys GG, SCHEME and GF, and each change resets the grid. The
 * Started flag keeps the group, state and sort handlers idle until loading is over.
 */
using Microsoft.Data.SqlClient;

using Dorleno.Goods;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Miscellaneous {
    /// <summary>
    /// Interaction logic for Schemes.xaml
    /// </summary>
    public partial class Schemes: Window {
        /// <summary>
        /// Set at the end of Window_Loaded even when StartGrid threw; until then SetFilter,
        /// State_Changed and Sort_Changed do nothing.
        /// </summary>
        public bool Started = false;
        public Schemes() {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // Index 0 means sort by name and 1 by code, matching the N and C values of
            // Settings.GoodsSort; Started is still false here, so Sort_Changed ignores this
            // change.
            SortOrder.SelectedIndex = Settings.GoodsSort == "N" ? 0 : 1;
            try {
                // State must be set before StartGrid, since GetBegin and GetEnd read State.ID
                // while the date columns are built.
                State.ID = Settings.StateId;
                State.ReadMemoryData(true);
                StartGrid();
            } catch(Exception Ex) {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(Ex, Title);
            }
            Started = true;
            PushFocus();
        }
        public void StartGrid() {
            //Columns
            DGridColumn DC = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            DC.DataType = DGridDataType.String;
            DC.Header = "Name"; DC.Footer = ""; DC.FieldName = "NAME";
            if(Settings.GoodsSort == "N") {
                DC.IsSortColumn = true;
            }
            DC.FillGrid = true;
            GoodsGrid.Columns.Add(DC);
            DC = new DGridColumn(DGridColumnType.CheckBox, GoodsGrid);
            // The stored text flag shows ticked only when it is exactly "Y"; any other value shows
            // unticked.
            DC.Header = "B"; DC.ToolTip = "Use Batches"; DC.Footer = ""; DC.FieldName = "BATCH"; DC.GetBool = (string S) => { return S == "Y" ? true : false; };
            DC.HorizontalContentAlignment = HorizontalAlignment.Center;
            GoodsGrid.Columns.Add(DC);
            DC = new DGridColumn(DGridColumnType.CheckBox, GoodsGrid);
            DC.Header = "S"; DC.ToolTip = "Serial Numbered"; DC.Footer = ""; DC.FieldName = "ITEM"; DC.GetBool = (string S) => { return S == "Y" ? true : false; };
            DC.HorizontalContentAlignment = HorizontalAlignment.Center;
            GoodsGrid.Columns.Add(DC);
            DC = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            DC.DataType = DGridDataType.String;
            DC.Header = "Code"; DC.Footer = ""; DC.FieldName = "CODE";
            if(Settings.GoodsSort == "C") {
                DC.IsSortColumn = true;
            }
            GoodsGrid.Columns.Add(DC);
            DC = new DGridColumn(DGridColumnType.IconBox, GoodsGrid);
            // Function columns are computed in the SQL select rather than read from a stored
            // field; here a TYPE of G or S becomes the icon name Goods or Service, and anything
            // else becomes None.
            DC.Header = "T"; DC.Footer = ""; DC.ToolTip = "Goods or Service"; DC.FieldName = "ICON"; DC.Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";
            DC.HorizontalContentAlignment = HorizontalAlignment.Center;
            GoodsGrid.Columns.Add(DC);
            DC = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            DC.DataType = DGridDataType.String;
            DC.Header = Settings.Global.TaxSystem; DC.Footer = ""; DC.FieldName = "TNAME"; DC.HorizontalContentAlignment = HorizontalAlignment.Right; DC.Function = "ONEX.GETGOODSMAINTAX (MAINTAX)";
            GoodsGrid.Columns.Add(DC);
            DC = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            DC.DataType = DGridDataType.DateTime;
            // Function holds the expression for the first query, while FunctionDelegate lets it be
            // regenerated with the current State.ID when State_Changed calls ResetColumnFields.
            DC.Header = "From"; DC.Footer = ""; DC.FieldName = "BDATE"; DC.Function = GetBegin(); DC.FunctionDelegate = () => { return GetBegin(); }; DC.FormatString = Settings.Country.DateFormat;
            GoodsGrid.Columns.Add(DC);
            DC = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            DC.DataType = DGridDataType.DateTime;
            DC.Header = "To"; DC.Footer = ""; DC.FieldName = "EDATE"; DC.Function = GetEnd(); DC.FunctionDelegate = () => { return GetEnd(); }; DC.FormatString = Settings.Country.DateFormat;
            GoodsGrid.Columns.Add(DC);
            DC = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            DC.DataType = DGridDataType.Integer;
            // The hidden primary key that New_Click and Cancel_Scheme_Click read from the current
            // row.
            DC.Header = "ID"; DC.Footer = ""; DC.FieldName = "ID"; DC.IsPrimaryKey = true; DC.Hidden = true;
            DC.HorizontalContentAlignment = HorizontalAlignment.Right;
            GoodsGrid.Columns.Add(DC);
            DC = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            DC.DataType = DGridDataType.Integer;
            DC.Header = "GID"; DC.Footer = ""; DC.FieldName = "GOODSGROUP"; DC.Hidden = true;
            DC.HorizontalContentAlignment = HorizontalAlignment.Right;
            GoodsGrid.Columns.Add(DC);
            DC = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            DC.DataType = DGridDataType.Integer;
            DC.Header = "UNIT"; DC.Footer = ""; DC.FieldName = "UNIT"; DC.Hidden = true;
            DC.HorizontalContentAlignment = HorizontalAlignment.Right;
            GoodsGrid.Columns.Add(DC);
            //Browse Data
            GoodsGrid.BrowseData = new SQLBrowse(GoodsGrid, ConnectionString.Database, "ONEX.GOODS");
            GoodsGrid.ProcessKey = ProcessKey;
            //Start
            GoodsGrid.Start();
        }
        /// <summary>
        /// Builds SQL text, not a value: with State.ID 7 it returns ONEX.GETSCHEMEBEGIN(ID, 0, 7),
        /// evaluated for each row with that row's ID.
        /// </summary>
        public string GetBegin() {
            return "ONEX.GETSCHEMEBEGIN(ID, 0, " + State.ID.ToString() + ")";
        }
        public string GetEnd() {
            return "ONEX.GETSCHEMEEND(ID, 0, " + State.ID.ToString() + ")";
        }
        /// <summary>
        /// Rebuilds the function columns so From and To reflect the new state; the filters are left
        /// as they are.
        /// </summary>
        private void State_Changed(object sender, RoutedEventArgs e) {
            if(Started) {
                GoodsGrid.ResetColumnFields();
                PushFocus();
            }
        }
        /// <summary>
        /// F2 flips the sort selection between name and code and returns true; any other key
        /// returns false.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key) {
            bool HandledKey = false;
            if(Key == Key.F2) {
                SortOrder.SelectedIndex = SortOrder.SelectedIndex == 0 ? 1 : 0;
                HandledKey = true;
            }
            return HandledKey;
        }
        private void Window_Close(object sender, MouseButtonEventArgs e) {
            Close();
        }
        private void Group_Changed(object sender, RoutedEventArgs e) {
            SetFilter();
        }
        /// <summary>
        /// With group 12 and subgroups ticked the clause is (GOODSGROUP = 12 OR GOODSGROUP IN
        /// (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(12))), and without subgroups it is GOODSGROUP =
        /// 12; a group ID of 0 or less removes the GG clause instead.
        /// </summary>
        public void SetFilter() {
            if(Started) {
                if(Groups.ID > 0) {
                    string Where;
                    Where = "GOODSGROUP = " + Groups.ID.ToString();
                    if(SubGroup.IsChecked == true) {
                        Where = "(GOODSGROUP = " + Groups.ID.ToString() + " OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID.ToString() + ")))";
                    }
                    GoodsGrid.AddWhere("GG", Where);
                } else {
                    GoodsGrid.RemoveWhere("GG", true);
                }
                GoodsGrid.Reset();
                PushFocus();
            }
        }
        private void Scheme_Checked(object sender, RoutedEventArgs e) {
            // Kept under its own SCHEME key, so it combines with the group and free-form clauses
            // rather than replacing them.
            string Where = "SCHEME = 'Y'";
            if(SchemeOnly.IsChecked == true) {
                GoodsGrid.AddWhere("SCHEME", Where);
            } else {
                GoodsGrid.RemoveWhere("SCHEME", true);
            }
            GoodsGrid.Reset();
            PushFocus();
        }
        private void Subgroup_Checked(object sender, RoutedEventArgs e) {
            SetFilter();
        }
        private void Subgroup_Unchecked(object sender, RoutedEventArgs e) {
            SetFilter();
        }
        private void Filter_Click(object sender, MouseButtonEventArgs e) {
            Filter.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Empty filter text removes the GF clause rather than adding an empty condition.
        /// </summary>
        private void SetFilter_SetFilter(object sender, RoutedEventArgs e) {
            string FilterSQL = Filter.GetFilter();
            if(string.IsNullOrEmpty(FilterSQL)) {
                GoodsGrid.RemoveWhere("GF", true);
            } else {
                GoodsGrid.AddWhere("GF", FilterSQL);
            }
            GoodsGrid.Reset();
            PushFocus();
        }
        private void Sort_Changed(object sender, SelectionChangedEventArgs e) {
            if(Started) {
                if(SortOrder.SelectedIndex == 0) {
                    GoodsGrid.SetSortColumn("NAME");
                } else {
                    GoodsGrid.SetSortColumn("CODE");
                }
                GoodsGrid.Reset();
                PushFocus();
            }
        }
        private void New_Click(object sender, RoutedEventArgs e) {
            // Needs a valid window and a current row; otherwise only focus is restored.
            if(this.IsValid() && GoodsGrid.HasRows()) {
                try {
                    IOParams Params = new IOParams();
                    FieldValue FV = GoodsGrid.GetCurrentFieldValue("ID");
                    // A missing ID or NAME on the current row is treated as a read failure and
                    // reported through the catch below.
                    if(FV.Present) {
                        Params.Goods = (int)FV.Value;
                    } else {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    FV = GoodsGrid.GetCurrentFieldValue("NAME");
                    if(FV.Present) {
                        Params.Name = (string)FV.Value;
                    } else {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    Params.State = State.ID;
                    // The dialog runs modally and signals success through Params.Done, and only
                    // then is the grid refreshed.
                    new NewScheme() { Params = Params, Owner = this }.ShowDialog();
                    if(Params.Done) {
                        GoodsGrid.RepositionRefresh();
                    }
                } catch(Exception Ex) {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
            PushFocus();
        }
        private void Close_Click(object sender, RoutedEventArgs e) {
            Close();
        }
        public void PushFocus() {
            GoodsGrid.Focus();
        }
        private void Cancel_Scheme_Click(object sender, RoutedEventArgs e) {
            if(this.IsValid() && GoodsGrid.HasRows()) {
                FieldValue FV = GoodsGrid.GetCurrentFieldValue("ID");
                FieldValue FV1 = GoodsGrid.GetCurrentFieldValue("NAME");
                if(FV.Present && FV1.Present) {
                    // The prompt names the item and the state so the user confirms which scheme is
                    // cancelled; answering No leaves everything unchanged.
                    if(AlertBox.MessageBoxEx((string)FV1.Value + "\nState : " + State.EntityName + "\n\nCancel Sales Scheme for this " + Settings.Global.StateType + " ?",
                        Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
                        ErrorReturnResult ERR = ErrorReturnResult.NoError;
                        int ID = (int)FV.Value;
                        SqlConnection Connection = null;
                        try {
                            Connection = ConnectionString.GetConnection();
                            // Deletes the scheme for this single item with goods group 0 and the
                            // current state, passing operator and session as parameters.
                            SqlCommand CMD = new SqlCommand("EXEC ONEX.DELETESCHEME @OPERATOR, @SESSION, @GOODS, @GOODSGROUP, @STATE; ", Connection);
                            CMD.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                            CMD.Parameters.AddWithValue("@SESSION", Settings.Session);
                            CMD.Parameters.AddWithValue("@GOODS", ID);
                            CMD.Parameters.AddWithValue("@GOODSGROUP", 0);
                            CMD.Parameters.AddWithValue("@STATE", State.ID);
                            CMD.ExecuteNonQuery();
                        } catch(Exception Ex) {
                            // ShowError both displays the failure and returns the result kept in
                            // ERR, and the finally block closes the connection whether or not the
                            // command succeeded.
                            ERR = ExceptionMessage.ShowError(Ex, "Delete Sales Scheme");
                        } finally {
                            ConnectionString.CloseConnection(Connection);
                        }
                        // The grid is refreshed only when the delete raised no error.
                        if(ERR == ErrorReturnResult.NoError) {
                            GoodsGrid.RepositionRefresh();
                        }
                    }
                }
            }
            PushFocus();
        }
    } //Class
} //Namespace
