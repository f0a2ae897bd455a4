/*
 * Shows printer control codes in a grid and opens the NewEditPrintCode dialog to add or edit one.
 * On load the grid gets its four columns and is bound to a SQL browse over the printer code table.
 * New and Edit pass an IOParams object to the dialog, then read its Done flag to decide whether to
 * move the grid to the added row or refresh it in place. Focus goes back to the grid after each
 * action.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Printing
{
    /// <summary>
    /// Interaction logic for PrintCodes.xaml
    /// </summary>
    public partial class PrintCodes : Window
    {
        /// <summary>
        /// Holds the ID of the code added most recently; only New_Click sets it, and only when the
        /// dialog reports Done.
        /// </summary>
        public int LastID;

        public PrintCodes()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                StartGrid();
            }
            catch (Exception ex)
            {
                // Invalidate is called before the error is shown; New and Edit act only when
                // IsValid returns true.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            // Runs even when grid setup failed, outside the try.
            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn O;

            O = new DGridColumn(DGridColumnType.TextBox, PrintGrid);
            O.DataType = DGridDataType.String;
            O.Header = "Name";
            O.Footer = "";
            O.FieldName = "NAME";
            // Name is the column the grid sorts by.
            O.IsSortColumn = true;
            PrintGrid.Columns.Add(O);

            O = new DGridColumn(DGridColumnType.TextBox, PrintGrid);
            O.DataType = DGridDataType.String;
            O.Header = "Print Control Code";
            O.Footer = "";
            O.FieldName = "CONTROLCODE";
            PrintGrid.Columns.Add(O);

            O = new DGridColumn(DGridColumnType.TextBox, PrintGrid);
            O.DataType = DGridDataType.String;
            O.Header = "Description";
            O.Footer = "";
            O.FieldName = "DESCRIPTION";
            // Description is the column marked to fill the remaining grid width.
            O.FillGrid = true;
            PrintGrid.Columns.Add(O);

            O = new DGridColumn(DGridColumnType.TextBox, PrintGrid);
            O.DataType = DGridDataType.Integer;
            O.Header = "ID";
            O.Footer = "";
            O.FieldName = "ID";
            // ID is hidden yet serves as the primary key, which Edit reads through
            // GetCurrentFieldValue("ID").
            O.IsPrimaryKey = true;
            O.Hidden = true;
            O.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            PrintGrid.Columns.Add(O);

            PrintGrid.BrowseData = new SQLBrowse(PrintGrid, ConnectionString.Database, "ONEX.PRINTERCODE", null, null);
            // Start is called only after every column and the browse source are set.
            PrintGrid.Start();
        }

        private void PushFocus()
        {
            PrintGrid.Focus();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    IOParams parameters = new IOParams();
                    NewEditPrintCode O = new NewEditPrintCode();
                    O.Params = parameters;
                    O.Owner = this;
                    O.ShowDialog();
                    // When Done is false, the grid and LastID stay unchanged.
                    if (parameters.Done)
                    {
                        this.LastID = parameters.ID;
                        // The key is passed as text, so ID 42 becomes "42" to find the new row.
                        PrintGrid.RepositionNew(parameters.ID.ToString());
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            PushFocus();
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                // With an empty grid, Edit does nothing except return focus.
                if (PrintGrid.HasRows())
                {
                    try
                    {
                        IOParams parameters = new IOParams();
                        FieldValue Value = PrintGrid.GetCurrentFieldValue("ID");
                        if (Value.Present)
                        {
                            // The cast assumes the field holds a boxed int, matching the Integer
                            // column type.
                            parameters.ID = (int)Value.Value;
                            NewEditPrintCode O = new NewEditPrintCode();
                            O.Params = parameters;
                            O.Owner = this;
                            O.ShowDialog();
                            if (parameters.Done)
                            {
                                // Edit refreshes the grid in place rather than moving to another
                                // row.
                                PrintGrid.RepositionRefresh();
                            }
                        }
                        else
                        {
                            // A missing ID is raised as an error so the catch below reports it.
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, this.Title);
                    }
                }
            }
            PushFocus();
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
