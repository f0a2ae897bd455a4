/*
 * Shows manufacturer rows in a browse grid and hands the chosen row's ID and name back to the
 * caller through RetParams. On load it builds the grid's columns and data source, then moves the
 * cursor to RetParams.ID when that is positive. Enter or the Select button copies the current row
 * into RetParams and closes the window. Escape, Cancel and the close button close it without
 * touching RetParams. The New button opens the Manufacturers dialog, moves to the record it
 * reports and may select it at once.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Goods
{
    public partial class ManufacturerSelection : Window
    {
        /// <summary>
        /// Must be assigned before the window loads, since Window_Loaded reads RetParams.ID.
        /// Cancelled is cleared only by a successful Select, so other ways of closing leave it as
        /// the caller set it.
        /// </summary>
        public ReturnValue RetParams { get; set; }
        public ManufacturerSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            NewMan.Content = "_New " + Settings.Global.Manufacturer;
            try
            {
                StartGrid();
                // Columns and data source must exist before repositioning. An ID of 0 or less
                // leaves the grid at its start row, while ID 17 becomes the key string "17".
                if (RetParams.ID > 0) ManufacturerGrid.RepositionNew(RetParams.ID.ToString());
            }
            catch (Exception x)
            {
                // Invalidate pairs with the IsValid checks that gate Select and TrySelect.
                this.Invalidate();
                ExceptionMessage.ShowError(x, Title);
            }
            PushFocus();
        }
        public void StartGrid()
        {
            DGridColumn Col;
            //----
            Col = new DGridColumn(DGridColumnType.TextBox, ManufacturerGrid);
            Col.DataType = DGridDataType.String; Col.Header = "Name"; Col.Footer = ""; Col.FieldName = "NAME"; Col.IsSortColumn = true; Col.Width = 300;
            ManufacturerGrid.Columns.Add(Col);
            //-----
            Col = new DGridColumn(DGridColumnType.TextBox, ManufacturerGrid);
            // Hidden primary key: RepositionNew matches against it, and Select and TrySelect read
            // it.
            Col.DataType = DGridDataType.Integer; Col.Header = "ID"; Col.Footer = ""; Col.FieldName = "ID"; Col.IsPrimaryKey = true; Col.Hidden = true; Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            ManufacturerGrid.Columns.Add(Col);
            //-----
            ManufacturerGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            ManufacturerGrid.BrowseData = new SQLBrowse(ManufacturerGrid, ConnectionString.Database, "ONEX.GOODSCOMPANY", null, null);
            // Start runs last, after the columns, key handler and data source are in place.
            ManufacturerGrid.Start();
        }
        /// <summary>
        /// Returns true only for Enter and Escape, which tells the grid those keys were handled.
        /// Every other key returns false.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Done = false;
            switch (Key)
            {
                case Key.Enter: Select(); Done = true; break;
                case Key.Escape: Cancel(); Done = true; break;
            }
            return Done;
        }
        private void Select()
        {
            // Does nothing when the window is invalid or the grid has no rows.
            if (this.IsValid() && ManufacturerGrid.HasRows())
            {
                try
                {
                    FieldValue v = ManufacturerGrid.GetCurrentFieldValue("ID");
                    // ID is written before NAME is checked, so a missing NAME leaves RetParams.ID
                    // changed while Cancelled stays set and the window stays open.
                    if (v.Present) RetParams.ID = (int)v.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);
                    //-----
                    v = ManufacturerGrid.GetCurrentFieldValue("NAME");
                    if (v.Present) RetParams.Name = (string)v.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);
                    //-----
                    RetParams.Cancelled = false;
                    // Closes only after both values are stored and Cancelled is cleared.
                    Close();
                }
                catch (Exception x)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(x, Title);
                }
            }
        }
        /// <summary>
        /// Leaves RetParams unchanged.
        /// </summary>
        private void Cancel() { Close(); }
        public void PushFocus() { ManufacturerGrid.Focus(); }
        private void Close_Click(object sender, MouseButtonEventArgs e) { Cancel(); }
        private void Cancel_Click(object sender, RoutedEventArgs e) { Cancel(); }
        /// <summary>
        /// Focus returns to the grid when Select fails and the window stays open.
        /// </summary>
        private void Select_Click(object sender, RoutedEventArgs e) { Select(); PushFocus(); }
        private void New_GSG_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Manufacturers RetWin = new Manufacturers();
                RetWin.AutoSelect = Settings.AutoSelect;
                RetWin.Owner = this;
                RetWin.ShowDialog();
                // A positive LastID means the dialog reported a record. Otherwise the grid is
                // refreshed so it shows any edits made there.
                if (RetWin.LastID > 0)
                {
                    ManufacturerGrid.RepositionNew(RetWin.LastID.ToString());
                    TrySelect(RetWin.LastID);
                }
                else ManufacturerGrid.RepositionRefresh();
            }
            catch (Exception x)
            {
                // Unlike the other handlers, this one does not invalidate the window.
                ExceptionMessage.ShowError(x, "Error");
            }
            PushFocus();
        }
        /// <summary>
        /// Acts only when AutoSelect is on, and selects only if the grid actually landed on ID. For
        /// example, with LastID 42 and current row ID 42, Select closes this window. If the row was
        /// not found, nothing happens.
        /// </summary>
        public void TrySelect(int ID)
        {
            if (Settings.AutoSelect && this.IsValid() && ManufacturerGrid.HasRows())
            {
                try
                {
                    FieldValue v = ManufacturerGrid.GetCurrentFieldValue("ID");
                    if (v.Present && ((int)v.Value == ID)) Select();
                }
                catch (Exception x) { ExceptionMessage.ShowError(x, Title); }
            }
        }
    }
}
