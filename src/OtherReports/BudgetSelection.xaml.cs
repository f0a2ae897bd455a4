/*
 * Shows the budgets from ONEX.BUDGETS in a grid and passes the user's choice back through
 * RetParams, which the caller must set before the window loads. On load the grid is built and, if
 * RetParams already holds a positive ID, the grid is repositioned to that budget. Enter or the
 * Select button copies the current row's ID and Name into RetParams, marks it not cancelled and
 * closes the window. Escape or Cancel closes the window without touching RetParams.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace Dorleno.OtherReports
{
    public partial class BudgetSelection : Window
    {
        public BudgetSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// This object is shared with the caller and nothing here creates it; the load handler
        /// reads its ID and Select writes to it.
        /// </summary>
        public ReturnValue RetParams { get; set; }
        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
                // An ID of zero or less means there was no previous choice, so the grid keeps its
                // default position.
                if (RetParams.ID > 0) BGrid.RepositionNew(RetParams.ID.ToString());
            }
            catch (Exception ex)
            {
                // After a failed start the window is invalidated, and Select and TrySelect then do
                // nothing because both check WinExtension.IsValid.
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(ex, Title);
            }
            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn C = new DGridColumn(DGridColumnType.TextBox, BGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Name";
            C.Footer = "";
            C.FieldName = "NAME";
            C.IsSortColumn = true;
            C.Width = 300.0;
            BGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, BGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "ID";
            C.Footer = "";
            C.FieldName = "ID";
            // This hidden column is the primary key that Select and TrySelect read back from the
            // current row.
            C.IsPrimaryKey = true;
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            BGrid.Columns.Add(C);

            BGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            BGrid.BrowseData = new SQLBrowse(BGrid, ConnectionString.Database, "ONEX.BUDGETS", null, null);
            BGrid.Start();
        }
        
        /// <summary>
        /// Returns true only for Enter and Escape, so the grid treats those keys as handled and
        /// deals with every other key itself.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Handled = false;
            switch (Key)
            {
                case Key.Enter:
                    Select();
                Handled = true;
                break;

                case Key.Escape:
                    Cancel();
                    Handled = true;
                    break;
            }
            return Handled;
        }
        
        private void Select()
        {
            if (WinExtension.IsValid(this) && BGrid.HasRows())
            {
                try
                {
                    // Both fields must be present. If Name is missing, RetParams may already hold
                    // the new ID, but Cancelled stays unchanged and the window stays open.
                    FieldValue F = BGrid.GetCurrentFieldValue("ID");
                    if (F.Present) RetParams.ID = (int)F.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    F = BGrid.GetCurrentFieldValue("NAME");
                    if (F.Present) RetParams.Name = (string)F.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    RetParams.Cancelled = false;
                    Close();
                }
                catch (Exception ex)
                {
                    WinExtension.Invalidate(this);
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
        }
        
        private void Cancel() { Close(); }
        
        public void PushFocus() { BGrid.Focus(); }
        
        private void Close_Click(object sender, MouseButtonEventArgs e) { Cancel(); }
        
        private void Cancel_Click(object sender, RoutedEventArgs e) { Cancel(); }
        
        private void Select_Click(object sender, RoutedEventArgs e)
        {
            Select();
            PushFocus();
        }
        
        /// <summary>
        /// Selects only when auto-select is on and the grid's current row already has the given ID.
        /// For example, TrySelect(5) closes the window only if the highlighted budget's ID is 5.
        /// </summary>
        public void TrySelect(int ID)
        {
            if (Settings.AutoSelect && WinExtension.IsValid(this) && BGrid.HasRows())
            {
                try
                {
                    FieldValue F = BGrid.GetCurrentFieldValue("ID");
                    if (F.Present && (int)F.Value == ID) Select();
                }
                catch (Exception ex) { ExceptionMessage.ShowError(ex, Title); }
            }
        }
    }
}
