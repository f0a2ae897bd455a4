/*
 * Shows a browsable grid of either salesmen or routes/areas, chosen by the public AreaSalesman
 * field, and lets the user add, edit and delete entries. The field has to be set before the window
 * loads, because Window_Loaded and StartGrid read it to pick the title, icon and source table, and
 * Delete later reads it for the record-type flag. New and Edit pass a fresh IOParams to the
 * NewEditSalesmanArea dialog and check its Done flag afterwards to decide whether to reposition or
 * refresh the grid. Delete runs a stored procedure directly. Every button handler ends by
 * returning focus to the grid.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Data.SqlClient;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using ComboBox = System.Windows.Controls.ComboBox;
using DataFormats = System.Windows.DataFormats;
using DataGrid = System.Windows.Controls.DataGrid;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;
using Image = System.Windows.Controls.Image;
using Keyboard = System.Windows.Input.Keyboard;
using MenuItem = System.Windows.Controls.MenuItem;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using TextBox = System.Windows.Controls.TextBox;
using ToolTip = System.Windows.Controls.ToolTip;

namespace Dorleno.Salesman
{
    public partial class SalesmanArea : Window
    {
        /// <summary>
        /// Defaults to Salesman; a caller that wants the route/area list sets Area after
        /// construction and before the window is shown, since the constructor does not read it.
        /// </summary>
        public AreaSalesman AreaSalesman = AreaSalesman.Salesman;
        public SalesmanArea()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Title is also used as the noun in the delete prompt and as the caption of error
            // boxes, e.g. "Delete this Route or Area ?".
            Title = AreaSalesman == AreaSalesman.Area ? "Route or Area" : "Salesman";
            WindowIcon.SettingsIconType = (AreaSalesman == AreaSalesman.Area ? SettingsIconType.Area : SettingsIconType.Salesman);
            try
            {
                StartGrid();
            }
            catch (Exception ex)
            {
                // If the grid cannot be built, the window is invalidated before the error is
                // shown; each handler below checks IsValid before touching the grid.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            PushFocus();
        }
        /// <summary>
        /// The ID column is read back by name in Edit and Delete, so its FieldName must stay "ID";
        /// NAME is the only visible column and fills the grid width.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn C = new DGridColumn(DGridColumnType.TextBox, AreaSalesmanGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Name";
            C.Footer = "";
            C.FieldName = "NAME";
            C.IsSortColumn = true;
            C.FillGrid = true;
            AreaSalesmanGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, AreaSalesmanGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "ID";
            C.Footer = "";
            C.FieldName = "ID";
            C.IsPrimaryKey = true;
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            AreaSalesmanGrid.Columns.Add(C);
            // The test is against Salesman, so any other value, including Area, selects the ROUTE
            // table.
            AreaSalesmanGrid.BrowseData = new SQLBrowse(AreaSalesmanGrid, ConnectionString.Database, "ONEX." + (AreaSalesman == AreaSalesman.Salesman ? "SALESMAN" : "ROUTE"), null, null);
            AreaSalesmanGrid.Start();
        }
        private void PushFocus()
        {
            AreaSalesmanGrid.Focus();
        }
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    IOParams I = new IOParams();
                    NewEditSalesmanArea N = new NewEditSalesmanArea();
                    N.AreaSalesman = AreaSalesman;
                    N.Params = I;
                    N.Owner = this;
                    N.ShowDialog();
                    if (I.Done)
                    {
                        // The grid moves to the new record only when the dialog reports Done, and
                        // it is located by its ID passed as text. A cancelled dialog leaves the
                        // grid as it was.
                        AreaSalesmanGrid.RepositionNew(I.ID.ToString());
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            PushFocus();
        }
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            // HasRows keeps Edit from running on an empty grid, where there is no current ID to
            // read.
            if (this.IsValid() && AreaSalesmanGrid.HasRows())
            {
                try
                {
                    IOParams I = new IOParams();
                    FieldValue F = AreaSalesmanGrid.GetCurrentFieldValue("ID");
                    if (F.Present)
                    {
                        // The cast requires the field value to be a boxed int. Any other type
                        // throws InvalidCastException, which the catch below reports like any
                        // other error.
                        I.ID = (int)F.Value;
                        NewEditSalesmanArea N = new NewEditSalesmanArea();
                        N.AreaSalesman = AreaSalesman;
                        N.Params = I;
                        N.Owner = this;
                        N.ShowDialog();
                        if (I.Done)
                        {
                            AreaSalesmanGrid.RepositionRefresh();
                        }
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            PushFocus();
        }
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && AreaSalesmanGrid.HasRows())
            {
                FieldValue FID = AreaSalesmanGrid.GetCurrentFieldValue("ID");
                FieldValue FName = AreaSalesmanGrid.GetCurrentFieldValue("NAME");
                // Both the ID and the name must be readable; otherwise the handler does nothing
                // except restore focus.
                if (FID.Present && FName.Present)
                {
                    if (AlertBox.MessageBoxEx((string)FName.Value + "\nDelete this " + Title + " ?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // ERR starts as NoError and is replaced only by ShowError's result in the
                        // catch, so the grid is updated only when the procedure ran without
                        // throwing.
                        ErrorReturnResult ERR = ErrorReturnResult.NoError;
                        SqlConnection C = null;
                        try
                        {
                            C = ConnectionString.GetConnection();
                            SqlCommand D = new SqlCommand("EXEC ONEX.DELETEAREASALESMAN @OPERATOR, @SESSION, @ID, @SA; ", C);
                            // A CommandTimeout of 0 lets the procedure run with no time limit.
                            D.CommandTimeout = 0;
                            D.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                            D.Parameters.AddWithValue("@SESSION", Settings.Session);
                            D.Parameters.AddWithValue("@ID", (int)FID.Value);
                            // Tells the procedure which kind of record to delete: "A" for Area,
                            // "S" for Salesman.
                            D.Parameters.AddWithValue("@SA", AreaSalesman == AreaSalesman.Area ? "A" : "S");
                            D.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            ERR = ExceptionMessage.ShowError(ex, "Delete " + Title);
                        }
                        finally
                        {
                            // Runs whether or not the command threw; C is still null if
                            // GetConnection itself failed.
                            ConnectionString.CloseConnection(C);
                        }
                        if (ERR == ErrorReturnResult.NoError)
                        {
                            AreaSalesmanGrid.RepositionDelete();
                        }
                    }
                }
            }
            // Reached on every path, including a No answer and a failed delete.
            PushFocus();
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
