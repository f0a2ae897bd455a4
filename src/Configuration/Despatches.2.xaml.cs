/*
 * Lists despatch entries in a grid browsed from ONEX.DESPATCH and opens a NewEditDespatch dialog
 * to add or edit one. The grid is built with a visible, sortable name column and a hidden integer
 * ID key, then started. Each dialog shares an IOParams object with this window, which reads Done
 * and ID back after the dialog closes to reposition or refresh the grid. Focus returns to the grid
 * after every action, including failures.
 */
using System.Windows;

namespace Dorleno.Configuration
{
    public partial class Despatches : Window
    {
        public Despatches()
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
            catch (System.Exception exception)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(exception, Title);
            }

            PushFocus();
        }

        public void StartGrid()
        {
            // The columns and the browse source are all configured before Start, which comes last.
            DGridColumn Col = new DGridColumn(DGridColumnType.TextBox, DespatchGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Name";
            Col.Footer = "";
            Col.FieldName = "NAME";
            Col.FillGrid = true;
            Col.IsSortColumn = true;
            DespatchGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, DespatchGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            // This hidden column is the primary key; Edit_Click reads it from the current row.
            Col.IsPrimaryKey = true;
            Col.Hidden = true;
            Col.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            DespatchGrid.Columns.Add(Col);

            DespatchGrid.BrowseData = new SQLBrowse(DespatchGrid, ConnectionString.Database, "ONEX.DESPATCH", null, null);

            DespatchGrid.Start();
        }

        private void PushFocus()
        {
            DespatchGrid.Focus();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    IOParams Params = new IOParams();
                    Miscellaneous.NewEditDespatch R = new Miscellaneous.NewEditDespatch();
                    R.Params = Params;
                    R.Owner = this;
                    R.ShowDialog();

                    if (Params.Done)
                    {
                        // The dialog writes the new record's ID into Params. It is passed as a
                        // string for repositioning, e.g. ID 42 becomes "42".
                        DespatchGrid.RepositionNew(Params.ID.ToString());
                    }
                }
                catch (System.Exception exception)
                {
                    ExceptionMessage.ShowError(exception, Title);
                }
            }

            PushFocus();
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            // Edit needs a current row; with an empty grid the click only returns focus.
            if (this.IsValid() && DespatchGrid.HasRows())
            {
                try
                {
                    IOParams Params = new IOParams();
                    FieldValue Value = DespatchGrid.GetCurrentFieldValue("ID");

                    // A missing ID is treated as a read error: the exception is caught just below
                    // and shown, and no dialog opens.
                    if (Value.Present)
                    {
                        // The unboxing cast relies on the ID column being declared as Integer.
                        Params.ID = (int)Value.Value;
                        Miscellaneous.NewEditDespatch R = new Miscellaneous.NewEditDespatch();
                        R.Params = Params;
                        R.Owner = this;
                        R.ShowDialog();

                        if (Params.Done)
                        {
                            DespatchGrid.RepositionRefresh();
                        }
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (System.Exception exception)
                {
                    ExceptionMessage.ShowError(exception, Title);
                }
            }

            PushFocus();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
