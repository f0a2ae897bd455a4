/*
 * Lets the user pick one invoice type from a grid that browses the ONEX.INVOICETYPE table, and
 * hands the choice back through RetParams. The opener supplies RetParams before the window loads,
 * and a positive RetParams.ID moves the grid to that row at start. Enter or the Select button
 * writes the current row's ID and Name and sets Cancelled to false before closing. Escape, Cancel
 * and the close button close the window without writing to RetParams, so Cancelled keeps whatever
 * value the opener gave it.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    public partial class InvoiceTypeSelection : Window
    {
        public InvoiceTypeSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        // Window Loaded
        // =============
        public ReturnValue RetParams;
        /// <summary>
        /// RetParams must be assigned before loading because its ID is read here; a null value ends
        /// in the catch, which invalidates the window and shows the error.
        /// </summary>
        private void Window_Loaded(object sender,RoutedEventArgs e)
        {
            try
            {
                StartGrid();
                if (RetParams.ID > 0)
                    ITSelectGrid.RepositionNew(RetParams.ID.ToString());                    
            }
            catch(Exception X)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(X,this.Title);
            }
            PushFocus();
        }
        // Show Grid and Buttons
        // =====================
        public void StartGrid()
        {            
            DGridColumn TColumn = new DGridColumn(DGridColumnType.TextBox,ITSelectGrid);
            TColumn.DataType = DGridDataType.String;
            TColumn.Header = "Name";
            TColumn.Footer = "";
            TColumn.FieldName = "NAME";
            TColumn.FillGrid = true;
            TColumn.IsSortColumn = true;
            ITSelectGrid.Columns.Add(TColumn);
            
            TColumn = new DGridColumn(DGridColumnType.TextBox,ITSelectGrid);
            TColumn.DataType = DGridDataType.Integer;
            TColumn.Header = "ID";
            TColumn.Footer = "";
            TColumn.FieldName = "ID";
            TColumn.IsPrimaryKey = true;
            // The ID column is hidden but still read by Select to return the chosen row.
            TColumn.Hidden = true;
            TColumn.HorizontalContentAlignment = HorizontalAlignment.Center;
            ITSelectGrid.Columns.Add(TColumn);
            
            ITSelectGrid.ProcessKey = ProcessKey;
            ITSelectGrid.BrowseData = new SQLBrowse(ITSelectGrid, ConnectionString.Database, "ONEX.INVOICETYPE");
            ITSelectGrid.Start();
        }

        /// <summary>
        /// Returns true for Enter and Escape to mark them handled; any other key returns false and
        /// is left to the grid.
        /// </summary>
        public bool ProcessKey(DGrid Grid,Key Key) 
        {
            bool RetVal = false;
            switch (Key)
            {
                case Key.Enter :
                    Select();
                    RetVal = true;
                    break;
                case Key.Escape :
                    Cancel();
                    RetVal = true;
                    break;
            }
            return RetVal;
        }
        // Perform Select
        // ==============
        private void Select()
        {
            if (this.IsValid() && ITSelectGrid.HasRows())
            {
                try
                {
                    // ID is stored before Name is read, so if Name is missing, RetParams.ID has
                    // already changed while Cancelled keeps its previous value.
                    FieldValue V = ITSelectGrid.GetCurrentFieldValue("ID");
                    if (V.Present)
                        RetParams.ID = (int)V.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    
                    V = ITSelectGrid.GetCurrentFieldValue("NAME");
                    if (V.Present)
                        RetParams.Name = (string)V.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    
                    RetParams.Cancelled = false;
                    this.Close();
                }
                catch(Exception X)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(X,this.Title);
                }
            }
        }
        // Perform Cancel
        // ==============
        private void Cancel()
        {
            this.Close();
        }
        // Set Focus
        // =========
        public void PushFocus()
        {
            ITSelectGrid.Focus();
        }
        // Window Close
        // ============
        private void Close_Click(object sender,MouseButtonEventArgs e)
        {
            Cancel();
        }
        // Cancel Clicked
        // ==============
        private void Cancel_Click(object sender,RoutedEventArgs e)
        {
            Cancel();
        }
        // Select Clicked
        // ==============
        private void Select_Click(object sender,RoutedEventArgs e)
        {
            Select();
            // Returns focus to the grid when Select did not close the window, for example when the
            // grid had no rows or a field read failed.
            PushFocus();
        }
    }
}
