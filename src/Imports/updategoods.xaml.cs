/*
 * Imports a CSV of item property changes and applies them. GoodsUpdate owns an in-memory table:
 * BuildTable creates it, ReadData fills and checks it from a file, and Update applies it, setting
 * per-row flags and messages that the grid shows. The grid is bound directly to that table and
 * reset after each read or update to show the new contents. The Update button is enabled only when
 * the last read left GUpdate valid, and it is disabled again after any update attempt. StartWait
 * and StopWait bracket each long step, disabling the window and showing a wait indicator.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Imports
{
    public partial class UpdateGoods : Window
    {
        /// <summary>
        /// Created on load. Its table T is the grid's data source, so ReadData and Update change
        /// the rows the grid shows once it is reset.
        /// </summary>
        public GoodsUpdate GUpdate;

        public UpdateGoods()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Shows which CSV column names the import accepts.
                Help.Text = GoodsUpdate.ValidColumnNames;
                GUpdate = new GoodsUpdate();
                // The table must exist before StartGrid, which binds the grid to GUpdate.T.
                GUpdate.BuildTable();
                StartGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
        }

        public void PushFocus()
        {
            UGGrid.Focus();
        }

        private void CloseWindow()
        {
            // The window closes only after the user confirms.
            if (AlertBox.MessageBoxEx("Are you sure\nyou want to exit this window ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                Close();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }

        /// <summary>
        /// Disabling the whole window blocks input while an async step is awaited. Callers pair
        /// this with StopWait in a finally block so the window is re-enabled even after a failure.
        /// </summary>
        public void StartWait()
        {
            Message.Visibility = Visibility.Visible;
            Wait.StartWait();
            Cursor = Cursors.Wait;
            IsEnabled = false;
        }

        public void StopWait()
        {
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;
            Cursor = Cursors.Arrow;
            IsEnabled = true;
        }

        /// <summary>
        /// Hides the message panel and shows the button that reopens it; M_Show reverses this.
        /// </summary>
        private void M_Down(Object sender, MouseButtonEventArgs e)
        {
            MessageBorder.Visibility = Visibility.Hidden;
            MButton.Visibility = Visibility.Visible;
        }

        private void M_Show(object sender, RoutedEventArgs e)
        {
            MessageBorder.Visibility = Visibility.Visible;
            MButton.Visibility = Visibility.Hidden;
        }

        public void StartGrid()
        {
            var Col = new DGridColumn(DGridColumnType.TextBox, UGGrid);

            Col.DataType = DGridDataType.String;
            Col.Header = "Name";
            Col.ToolTip = "Item Name";
            Col.Footer = "";
            Col.FieldName = "NAME";
            UGGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, UGGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Code";
            Col.ToolTip = "Item Code";
            Col.Footer = "";
            Col.FieldName = "CODE";
            UGGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.CheckBox, UGGrid);
            Col.Header = "U";
            Col.ToolTip = "Updated";
            Col.Footer = "";
            Col.FieldName = "UPDATED";
            // "Y" shows as checked; any other value, including empty, shows unchecked.
            Col.GetBool = delegate (string S) { return S == "Y" ? true : false; };
            Col.HorizontalContentAlignment = HorizontalAlignment.Center;
            UGGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.CheckBox, UGGrid);
            Col.Header = "E";
            Col.ToolTip = "Error";
            Col.Footer = "";
            Col.FieldName = "ERROR";
            Col.GetBool = delegate (string S) { return S == "Y" ? true : false; };
            Col.HorizontalContentAlignment = HorizontalAlignment.Center;
            UGGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, UGGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Error";
            Col.Footer = "";
            // The error message column takes the spare grid width.
            Col.FillGrid = true;
            Col.FieldName = "MESSAGE";
            UGGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, UGGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Vendor Code";
            Col.Footer = "";
            Col.FieldName = "VENDORCODE";
            UGGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, UGGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Vendor Name";
            Col.Footer = "";
            Col.FieldName = "VENDORNAME";
            UGGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, UGGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Long Name";
            Col.Footer = "";
            Col.FieldName = "LONGNAME";
            UGGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, UGGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Label Name";
            Col.ToolTip = "Barcode Label Name";
            Col.Footer = "";
            Col.FieldName = "LABELNAME";
            UGGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, UGGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "Days";
            Col.ToolTip = "# of Days to Expire";
            Col.Footer = "";
            Col.FieldName = "EXPIREDAYS";
            // Values in the days column go through Utility.CoerceInteger.
            Col.CoerceInteger = Utility.CoerceInteger;
            Col.HorizontalContentAlignment = HorizontalAlignment.Left;
            UGGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, UGGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Url";
            Col.Footer = "";
            Col.ToolTip = "Item Image Url";
            Col.FieldName = "URL";
            UGGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, UGGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Header";
            Col.Footer = "";
            Col.ToolTip = "Description Header";
            Col.FieldName = "HEADER";
            UGGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, UGGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Caption";
            Col.Footer = "";
            Col.ToolTip = "Image Caption";
            Col.FieldName = "CAPTION";
            UGGrid.Columns.Add(Col);

            // Binds the grid to the in-memory table rather than a database source, and hooks
            // GridAfterPaint to run after each paint.
            UGGrid.BrowseData = new BrowseTable(UGGrid, GUpdate.T);
            UGGrid.AfterPaintAction = new DGridAfterPaintAction(GridAfterPaint);
            UGGrid.Start();
        }

        public void GridAfterPaint(DGrid Grid)
        {
            // The message box is cleared first, so an empty grid or a row without text shows
            // nothing.
            TMessage.Text = "";
            if (UGGrid.HasRows())
            {
                try
                {
                    DataRow R = UGGrid.BrowseData.CurrentDataRow;
                    // A DESCRIPTION value that is not a string, such as DBNull, makes the cast
                    // throw; the catch then marks the window with Invalidate and shows the error.
                    if (R != null) TMessage.Text = (string)R["DESCRIPTION"];
                }
                catch (Exception ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
        }

        private async void Select_File(object sender, RoutedEventArgs e)
        {
            try
            {
                StartWait();
                // StartWait runs before the file dialog; if it is cancelled, the name is empty,
                // nothing changes, and the finally block still calls StopWait.
                string FileName = Utility.FileExplorer(this, true, "CSV");
                if (!String.IsNullOrEmpty(FileName))
                {
                    FBox.Text = FileName;
                    // Update stays disabled while the file is read and is re-enabled only if
                    // GUpdate reports the new data valid.
                    UpdateButton.IsEnabled = false;
                    await GUpdate.ReadData(FileName);
                    // Reset makes the grid show the rows and flags that ReadData wrote into the
                    // table.
                    UGGrid.Reset();
                    UpdateButton.IsEnabled = GUpdate.IsValid;
                    if (GUpdate.Errors > 0)
                    {
                        // Shows the error count first; for example, 3 gives "3 error(s) found !".
                        AlertBox.MessageBoxEx(GUpdate.Errors.ToString() + " error(s) found !\n"
                                              + "Please rectify them\n"
                                              + "before trying to update again.",
                                              "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
            finally
            {
                StopWait();
            }
            PushFocus();
        }

        private async void Update_Click(object sender, RoutedEventArgs e)
        {
            bool Updated = false;
            if (AlertBox.MessageBoxEx("Update item properties\n"
                                    + "with values in the corresponding columns.\n\n"
                                    + "Are you sure you want to continue ?",
                                    "Update Items", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                try
                {
                    StartWait();
                    // The result of Update decides which message is shown; any exception counts as
                    // failure.
                    Updated = await GUpdate.Update();
                }
                catch (Exception ex)
                {
                    Updated = false;
                    ExceptionMessage.ShowError(ex, "Error");
                }
                finally
                {
                    // The button is disabled whatever the outcome, so another file must be read
                    // before updating again. Resetting the grid shows the per-row Updated and
                    // Error flags.
                    UpdateButton.IsEnabled = false;
                    StopWait();
                    UGGrid.Reset();
                }
                // The outcome is reported only when the user confirmed and the wait state has
                // already ended.
                AlertBox.MessageBoxEx("Update " + (Updated ? "succeeded" : "failed") + " !", "Update", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            PushFocus();
        }
        private void Help_Close(object sender, RoutedEventArgs e)
        {
            // Returns focus to the grid when the help panel closes.
            PushFocus();
        }
    }
}
