/*
 * Generic picker dialog whose title and source table both come from RetParams.NameTable through
 * NameTableProperties. It shows NAME and a hidden primary-key ID, and it starts on RetParams.ID
 * when that value is positive. Enter or the Select button write ID and NAME back into RetParams
 * and clear Cancelled. Escape and the close controls close without changing RetParams. RetParams
 * must be set by the caller before loading.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    public partial class NameTableSelection : Window
    {
        public ReturnValue RetParams;

        public NameTableSelection()
        {
            InitializeComponent();
			CommonProperties.SetWindowProperties(this);
        }
		
		private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Set before the try block, so the title names the table even when the grid fails to
            // start.
            Title = "Select " + NameTableProperties.GetTitle(RetParams.NameTable);

			try
            {
                StartGrid();

                if (RetParams.ID > 0)
                {
                    NameGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception ex)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(ex, Title);
            }

            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, NameGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.FillGrid = true;
            Column.IsSortColumn = true;
            NameGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, NameGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            NameGrid.Columns.Add(Column);
            
            NameGrid.ProcessKey = ProcessKey;
            // The table is "ONEX." followed by whatever name NameTableProperties returns for the
            // requested NameTable.
            NameGrid.BrowseData = new SQLBrowse(NameGrid, ConnectionString.Database, "ONEX." + NameTableProperties.GetTableName(RetParams.NameTable), null, null);
            NameGrid.Start();
        }
		
		/// <summary>
		/// Enter selects and Escape cancels; both return true. All other keys return false.
		/// </summary>
		public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Processed = false;

            switch (Key)
            {
                case Key.Enter: Select(); Processed = true; break;
                case Key.Escape: Cancel(); Processed = true; break;
            }

            return Processed;
        }

        private void Select()
        {
            // IsValid becomes false after a load or selection failure, and HasRows stops a
            // selection from an empty grid.
            if (WinExtension.IsValid(this) && NameGrid.HasRows())
            {
                try
                {
                    FieldValue F;

                    F = NameGrid.GetCurrentFieldValue("ID");
                    if (F.Present)
                        RetParams.ID = (int)F.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    // ID was already written to RetParams above, so a failure here leaves the new
                    // ID with the old Name and Cancelled unchanged.
                    F = NameGrid.GetCurrentFieldValue("NAME");
                    if (F.Present)
                        RetParams.Name = (string)F.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    // Cleared only on a full read, so a caller can treat an unchanged Cancelled as
                    // no selection.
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

        private void Cancel()
        {
            Close();
        }

        public void PushFocus()
        {
            NameGrid.Focus();
        }
		
		private void Close_Click(object sender, MouseButtonEventArgs e)
        {
            Cancel();
        }
		
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            Select();
            // Refocuses the grid when Select failed and the window stayed open.
            PushFocus();
        }
    }
}
