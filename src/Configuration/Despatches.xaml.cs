/*
 * Lists despatch methods in a grid read from ONEX.DESPATCH and opens the NewEditDespatch dialog to
 * add or change one. When the window loads, StartGrid defines a visible, sorted name column and a
 * hidden integer ID key, binds the browse source and starts the grid. New and Edit share an
 * IOParams object with the dialog: Edit fills its ID beforehand. After the dialog closes, both
 * read Done, and New also reads ID, to move the grid to the affected row. Every path ends by
 * returning focus to the grid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
namespace Dorleno.Configuration
{
    public partial class Despatches : Window
    {
        public Despatches()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.StartGrid();
            }
            catch (Exception exception)
            {
                // If the grid fails to start, the window is passed to Invalidate before the error
                // is shown. New_Click and Edit_Click check IsValid first and only refocus the grid
                // when it is false.
                this.Invalidate();
                ExceptionMessage.ShowError(exception, Title);
            }
            this.PushFocus();
        }
        public void StartGrid()
        {
            DGridColumn Column = new(DGridColumnType.TextBox, this.DespatchGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.FillGrid = true;
            Column.IsSortColumn = true;
            this.DespatchGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.DespatchGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            // This hidden ID column is the key that Edit_Click reads through GetCurrentFieldValue
            // and that RepositionNew receives after an insert.
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.DespatchGrid.Columns.Add(Column);

            this.DespatchGrid.BrowseData = new SQLBrowse(this.DespatchGrid, ConnectionString.Database, "ONEX.DESPATCH");

            // Start is called last, after both columns and the browse source are in place.
            this.DespatchGrid.Start();
        }
        private void PushFocus()
        {
            this.DespatchGrid.Focus();
        }
        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (!this.IsValid())
            {
                this.PushFocus();
                return;
            }
            try
            {
                IOParams Params = new();
                Dorleno.Miscellaneous.NewEditDespatch NewDespatchWindow = new();
                NewDespatchWindow.Params = Params;
                NewDespatchWindow.Owner = this;
                NewDespatchWindow.ShowDialog();
                // Done and ID are read from the same Params object the dialog received, so they
                // hold whatever the dialog set before closing. The new ID is passed as a string;
                // for example, ID 7 becomes "7".
                if (Params.Done)
                {
                    this.DespatchGrid.RepositionNew(Params.ID.ToString());
                }
            }
            catch (Exception exception)
            {
                ExceptionMessage.ShowError(exception, Title);
            }
            this.PushFocus();
        }
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (!this.IsValid())
            {
                this.PushFocus();
                return;
            }
            // An empty grid has no current row to edit, so the click only refocuses.
            if (!this.DespatchGrid.HasRows())
            {
                this.PushFocus();
                return;
            }
            try
            {
                IOParams Params = new();
                FieldValue Value = this.DespatchGrid.GetCurrentFieldValue("ID");
                if (Value.Present)
                {
                    // The cast unboxes the stored value, so it must be a boxed int, matching the
                    // column's Integer data type. A missing value is reported as a read error
                    // instead.
                    Params.ID = (int)Value.Value;
                    _ = new Dorleno.Miscellaneous.NewEditDespatch
                    {
                        Params = Params,
                        Owner = this
                    }.ShowDialog();
                    if (Params.Done)
                    {
                        // After an edit only RepositionRefresh is called, with no key passed,
                        // unlike the RepositionNew call after New.
                        this.DespatchGrid.RepositionRefresh();
                    }
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }
            }
            catch (Exception exception)
            {
                ExceptionMessage.ShowError(exception, Title);
            }
            this.PushFocus();
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
