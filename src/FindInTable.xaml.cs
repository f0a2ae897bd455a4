using System;
using System.Data;
using System.Windows;

namespace Dorleno
{
    /// <summary>
    /// Finds text in a grid that shows a DataTable: each Find Next moves the grid to the next row,
    /// after the current one, in which any shown column contains the text (case is ignored).
    /// </summary>
    public partial class FindInTable : Window
    {
        public DGrid TGrid;

        public FindInTable()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            FindText.Focus();
        }

        private void FindNext_Click(object sender, RoutedEventArgs e)
        {
            string Text = FindText.Text;
            if (string.IsNullOrEmpty(Text))
            {
                MessageBox.Show("No value to find !", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            BrowseTable Browse = (BrowseTable)TGrid.BrowseData;
            int Row = FindRow(Browse.Table, TGrid.ActiveColumns.ConvertAll(C => C.FieldName), Text, Browse.CurrentRow + 1);
            if (Row >= 0)
            {
                TGrid.RepositionTableRow(Row);
            }
            else
            {
                TGrid.WriteMessageOne("Reached end of list!");
                Utility.Beep();
            }
        }

        /// <summary>
        /// The first row from start on in which one of the named columns holds the text, or -1.
        /// Names that are not columns of the table are passed over.
        /// </summary>
        public static int FindRow(DataTable Table, System.Collections.Generic.List<string> FieldNames, string Text, int Start)
        {
            for (int i = Math.Max(Start, 0); i < Table.Rows.Count; i++)
            {
                foreach (string Name in FieldNames)
                {
                    if (string.IsNullOrEmpty(Name) || !Table.Columns.Contains(Name)) continue;
                    object Value = Table.Rows[i][Name];
                    if (Value != DBNull.Value && Value.ToString().Contains(Text, StringComparison.OrdinalIgnoreCase))
                        return i;
                }
            }
            return -1;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
