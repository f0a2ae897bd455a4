/*
 * Builds the main window's tab pane and opens browse grids in new tabs on demand. The constructor
 * adds three fixed tabs. MClick copies names from PATIENT into a global temporary table on a
 * connection kept in CN and browses them in a grid. CClick browses ONEX.COUNTRY in a tab whose own
 * Close button closes that grid's SQL connection and removes the tab. CN is shared between MClick
 * and Window_Unloaded, which closes it; LMD toggles a side pane.
 */
using System;
using System.Windows;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    /// <summary>
    /// Interaction logic for MW.xaml
    /// </summary>
    public partial class MW : Window
    {
        /// <summary>
        /// Opened by MClick and closed in Window_Unloaded. An Accounts click that fails closes
        /// its own connection and puts the earlier one back into this field.
        /// </summary>
        SqlConnection CN;

        public MW()
        {
            InitializeComponent();

            // Three placeholder tabs, each holding an empty Border; the last two have a white
            // background.
            DB.MainPane.Items.Add(new System.Windows.Controls.TabItem() { Header = "Supplies Inwards", Content = new System.Windows.Controls.Border() });
            DB.MainPane.Items.Add(new System.Windows.Controls.TabItem() { Header = "Receipt", Content = new System.Windows.Controls.Border() { Background = System.Windows.Media.Brushes.White } });
            // The tab disabled next is whatever sits at index 1 of the pane, which is Receipt when
            // the pane held nothing before these three adds.
            DB.MainPane.Items.Add(new System.Windows.Controls.TabItem() { Header = "Goods Received Note", Content = new System.Windows.Controls.Border() { Background = System.Windows.Media.Brushes.White } });
            ((System.Windows.Controls.TabItem)DB.MainPane.Items[1]).IsEnabled = false;

            CommonProperties.SetWindowProperties(this);
        }

        private void MClick(object sender, RoutedEventArgs e)
        {
            // Prev keeps the connection from an earlier successful click, so the catch block can
            // tell whether this click made a new connection and can put the old one back.
            SqlConnection Prev = CN;
            try
            {
                // If GetConnectionString or the constructor throws, CN still equals Prev and the
                // catch block closes nothing.
                CN = new SqlConnection(ConnectionString.GetConnectionString());
                CN.Open();
                SqlCommand Com;
                // ##T is a SQL Server global temporary table, dropped once the creating session
                // ends and no other session uses it. That is why CN stays open in a field until
                // Window_Unloaded. Because the name is global, creating it again while it still
                // exists fails, which lands in the catch path. The identity ID numbers the copied
                // names from 1.
                Com = new SqlCommand("USE HMS1;" +
                    "CREATE TABLE ##T (ID INT IDENTITY PRIMARY KEY, NAME VARCHAR(100));" +
                    "INSERT INTO ##T SELECT NAME FROM PATIENT;", CN);
                Com.ExecuteNonQuery();
                // Five visible rows and search with sound-alike matching; Soundex is on only in
                // this grid, while CClick turns it off.
                DGrid G = new DGrid
                {
                    HighlightCurrentRow = false,
                    AlternateRows = true,
                    ContentMargin = new Thickness(2),
                    Rows = 5,
                    ShowFooter = true,
                    ShowHeader = true,
                    GridName = "Dynamic",
                    ParentWindow = this,
                    AllowDynamicSearch = true,
                    AllowSearch = true,
                    Soundex = true
                };

                System.Windows.Controls.TabItem T = new System.Windows.Controls.TabItem();
                T.Header = "List of Accounts";
                T.Content = G;

                // Items.Add returns the new tab's index, so the tab is selected as soon as it is
                // added.
                DB.MainPane.SelectedIndex = DB.MainPane.Items.Add(T);

                // FieldName values Name and ID match the two columns of ##T; ID is the primary key
                // and Name the sort column.
                DGridColumn C = new DGridColumn(DGridColumnType.TextBox, G)
                {
                    Header = "Name",
                    Footer = "Ram",
                    FieldName = "Name",
                    FillGrid = true,
                    ColumnID = "A",
                    IsSortColumn = true
                };
                G.Columns.Add(C);

                C = new DGridColumn(DGridColumnType.TextBox, G)
                {
                    DataType = DGridDataType.Integer,
                    Header = "ID",
                    Footer = "Vishnu",
                    FieldName = "ID",
                    FormatString = "",
                    ColumnID = "D",
                    IsPrimaryKey = true,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right
                };
                G.Columns.Add(C);

                // CN is passed so the browse reads ##T through the same session that created it;
                // HMS1 matches the USE at the top of the batch.
                G.BrowseData = new SQLBrowse(G, "HMS1", "##T", CN);
                G.Start();
            }
            catch (Exception S)
            {
                // Only a connection opened by this click is closed; restoring Prev keeps the
                // earlier open connection for Window_Unloaded.
                if (CN != Prev)
                {
                    CN.Close();
                    CN = Prev;
                }
                MessageBox.Show(S.Message + "\n" + S.StackTrace);
            }
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // CN stays null unless some MClick succeeded, since a failed click restores the
            // earlier value.
            if (CN != null)
                CN.Close();
        }

        private void CClick(object sender, RoutedEventArgs e)
        {
            // Twenty rows, current-row highlight and no sound-alike matching, unlike the grid
            // built in MClick.
            DGrid G = new DGrid
            {
                HighlightCurrentRow = true,
                AlternateRows = true,
                ContentMargin = new Thickness(2),
                Rows = 20,
                ShowFooter = true,
                ShowHeader = true,
                GridName = "Country",
                ParentWindow = this,
                AllowDynamicSearch = true,
                AllowSearch = true,
                Soundex = false
            };

            System.Windows.Controls.TabItem T = new System.Windows.Controls.TabItem();
            T.Header = "List of Countries";

            // Three rows: the first two size to their content, and the third, left at the default
            // star height, takes the remaining space.
            System.Windows.Controls.Grid GR = new System.Windows.Controls.Grid();
            GR.RowDefinitions.Add(new System.Windows.Controls.RowDefinition());
            GR.RowDefinitions.Add(new System.Windows.Controls.RowDefinition());
            GR.RowDefinitions.Add(new System.Windows.Controls.RowDefinition());
            GR.RowDefinitions[0].Height = GridLength.Auto;
            GR.RowDefinitions[1].Height = GridLength.Auto;

            System.Windows.Controls.Button Btn = new System.Windows.Controls.Button();
            Btn.Content = "Close";
            System.Windows.Controls.Grid.SetRow(Btn, 1);
            // The button is added before the grid, so it is Children[0] and the grid is
            // Children[1]; B_Click relies on that index.
            GR.Children.Add(Btn);
            // The tab rides in Tag so B_Click knows which tab to remove; every tab made here gets
            // its own button.
            Btn.Tag = T;
            Btn.Click += B_Click;

            // No row is set, so the grid sits in row 0, above the Close button in row 1.
            GR.Children.Add(G);
            T.Content = GR;

            DB.MainPane.SelectedIndex = DB.MainPane.Items.Add(T);

            // Column IDs run A to K across the eleven columns, and each FieldName names a column
            // read from ONEX.COUNTRY.
            DGridColumn C = new DGridColumn(DGridColumnType.TextBox, G)
            {
                Header = "Name",
                Footer = "Ram",
                FieldName = "Name",
                FillGrid = true,
                ColumnID = "A",
                IsSortColumn = true
            };
            G.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, G)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "Vishnu",
                FieldName = "ID",
                FormatString = "",
                ColumnID = "B",
                IsPrimaryKey = true,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right
            };
            G.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, G)
            {
                Header = "ISO",
                Footer = "3",
                FieldName = "ISOTHREECODE",
                ColumnID = "C"
            };
            G.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, G)
            {
                Header = "ISO",
                Footer = "2",
                FieldName = "ISOTWOCODE",
                ColumnID = "D"
            };

            G.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, G)
            {
                Header = "Code",
                Footer = "",
                FieldName = "CURRENCYSYMBOL",
                ColumnID = "E"
            };
            G.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, G)
            {
                Header = "TIN",
                Footer = "",
                FieldName = "TINNAME",
                ColumnID = "F"
            };
            G.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, G)
            {
                Header = "Currency",
                Footer = "",
                FieldName = "CURRENCYNAME",
                ColumnID = "G"
            };
            G.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, G)
            {
                Header = "IC",
                Footer = "",
                FieldName = "ISOCURRENCYSYMBOL",
                ColumnID = "H"
            };
            G.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, G)
            {
                Header = "Den",
                Footer = "",
                FieldName = "DENOMINATION",
                ColumnID = "I"
            };
            G.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, G)
            {
                Header = "LC",
                Footer = "9",
                FieldName = "LCID",
                ColumnID = "J"
            };
            G.Columns.Add(C);

            // DECIMALS and ID are the only columns given the Integer data type; the others set no
            // DataType.
            C = new DGridColumn(DGridColumnType.TextBox, G)
            {
                DataType = DGridDataType.Integer,
                Header = "D",
                Footer = "8",
                FieldName = "DECIMALS",
                ColumnID = "K"
            };
            G.Columns.Add(C);

            // Unlike MClick, no connection is passed. ManualSQLConnectionClose is set, and B_Click
            // calls CloseSQLConnection on this grid before its tab is removed.
            G.BrowseData = new SQLBrowse(G, "TEST", "ONEX.COUNTRY");
            G.ManualSQLConnectionClose = true;
            G.Start();
        }

        private void B_Click(object sender, RoutedEventArgs e)
        {
            // The casts expect a Close button made in CClick: its Tag is the tab, the tab's
            // content is the Grid, and Children[1] of that Grid is the DGrid.
            System.Windows.Controls.TabItem T = (System.Windows.Controls.TabItem)((System.Windows.Controls.Button)sender).Tag;
            ((DGrid)(((System.Windows.Controls.Grid)T.Content).Children[1])).CloseSQLConnection();
            // The grid's connection is closed before its tab leaves the pane.
            DB.MainPane.Items.Remove(T);
        }

        private void LMD(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Collapsed becomes Visible; Visible or Hidden becomes Collapsed.
            if (DB.RightPaneTwo.Visibility == System.Windows.Visibility.Collapsed)
                DB.RightPaneTwo.Visibility = System.Windows.Visibility.Visible;
            else
                DB.RightPaneTwo.Visibility = System.Windows.Visibility.Collapsed;
        }
    }
}
