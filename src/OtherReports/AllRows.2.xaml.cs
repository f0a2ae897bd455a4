/*
 * Displays a prepared two-column table of names and amounts in a grid. T, SubCaption and
 * FormatString are public fields that must be set before the window loads, because StartGrid reads
 * them in the Loaded handler.
 */
using System.Data;
using System.Windows;

namespace Dorleno.OtherReports
{
    /// <summary>
    /// Interaction logic for AllRows.xaml
    /// </summary>
    public partial class AllRows : Window
    {
        /// <summary>
        /// Must contain a NAME column and an AMOUNT column, matching the FieldName of the two grid
        /// columns.
        /// </summary>
        public DataTable T;

        public string SubCaption = "";
        public string FormatString = "";

        public AllRows()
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
            catch (Exception EX)
            {
                ExceptionMessage.ShowError(EX, "Error");
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Adds a name column and an amount column. The amount column uses FormatString for display
        /// and SubCaption as its tooltip. It then binds T through BrowseTable and starts the grid.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn DC_XAXIX = new(DGridColumnType.TextBox, AllDataGrid)
            {
                DataType = DGridDataType.String,
                Header = "X-Axis",
                Footer = "",
                FieldName = "NAME",
                FillGrid = true
            };
            AllDataGrid.Columns.Add(DC_XAXIX);

            DGridColumn DC_YAXIX = new(DGridColumnType.TextBox, AllDataGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Y-Axis",
                ToolTip = SubCaption,
                Footer = "",
                FieldName = "AMOUNT",
                FormatString = FormatString,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            AllDataGrid.Columns.Add(DC_YAXIX);

            AllDataGrid.BrowseData = new BrowseTable(AllDataGrid, T);
            AllDataGrid.Start();
        }
    }
}
