/*
 * Shows a browse grid of HSN records in a selection dialog and returns the chosen record to the
 * caller through RetParams. Window_Loaded builds the grid columns, binds the grid to the ONEX.HSN
 * table and moves to the record whose ID the caller passed in. After each repaint, the hidden
 * NOTES value of the current row is shown in Description. Enter, the Select button, or an
 * automatic pick after creating a record in the HSN editor copies ID, HSN and MAINTAX into
 * RetParams, clears Cancelled and closes the window. Escape and the close and cancel buttons close
 * the window without writing to RetParams.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.Data.SqlClient;

namespace Dorleno.Goods
{
    public partial class HSNSelection : Window
    {
        /// <summary>
        /// The caller must assign this before the window loads, because Window_Loaded reads its ID.
        /// On a successful selection, Select writes ID, Name (set from the HSN code, not HSNNAME)
        /// and MainTax into it and sets Cancelled to false.
        /// </summary>
        public ReturnValue RetParams { get; set; }

        public HSNSelection()
        {
            this.InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        #region Start_Methods

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();

                // Only a positive ID moves the grid, so zero or a negative ID leaves it at its
                // starting row. The key is passed as text and matched against the primary key
                // column ID.
                if(RetParams.ID > 0)
                {
                    this.HSNGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception Ex)
            {
                // A load failure calls Invalidate before the error is shown, and Select and
                // TrySelect act only while IsValid returns true.
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            // Focus is given to the grid whether or not loading failed, so the keyboard handling
            // in ProcessKey stays reachable.
            this.PushFocus();
        }

        public void StartGrid()
        {
            // Every column must be added before Start is called. A column with a Function gets its
            // value from that SQL expression, whose alias matches its FieldName, so the grid can
            // read the computed value under that name.
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, this.HSNGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "HSN Code";
            Column.Footer = "";
            Column.FieldName = "HSN";
            Column.IsSortColumn = true;
            Column.Width = 120;
            this.HSNGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, this.HSNGrid);
            Column.Header = "P";
            Column.ToolTip = "Present in HSN/SAC List";
            Column.Footer = "";
            Column.FieldName = "VHSN";
            Column.Function = "ONEX.VALIDHSN(HSN) AS VHSN";
            // Only the exact text "Y" shows as checked. Any other returned value, including an
            // empty one, shows unchecked.
            Column.GetBool = delegate (string DataValue)
            {
                return DataValue == "Y" ? true : false;
            };
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            this.HSNGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.HSNGrid);
            Column.DataType = DGridDataType.String;
            // The header text comes from the configured tax system, while the value is computed
            // from the hidden MAINTAX column.
            Column.Header = Settings.Global.TaxSystem;
            Column.Footer = "";
            Column.FieldName = "TNAME";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Column.Function = "ONEX.GETGOODSMAINTAX (MAINTAX) AS TNAME";
            this.HSNGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.HSNGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "HSNNAME";
            Column.Width = 300;
            this.HSNGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.HSNGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Notes";
            Column.Footer = "";
            Column.FieldName = "NOTES";
            Column.Width = 360;
            Column.Function = "ONEX.GETHSNDESCRIPTION(HSN) AS NOTES";
            // The column is hidden but still fetched, so GridAfterPaint can read NOTES for the
            // current row.
            Column.Hidden = true;
            this.HSNGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.HSNGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            // ID is the key that RepositionNew and TrySelect match against, and that Select
            // returns.
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.HSNGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.HSNGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "GST";
            Column.Footer = "";
            Column.FieldName = "MAINTAX";
            // The column is hidden but still fetched, because Select copies its integer value into
            // RetParams.MainTax.
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.HSNGrid.Columns.Add(Column);

            this.HSNGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            this.HSNGrid.AfterPaintAction = new DGridAfterPaintAction(GridAfterPaint);
            this.HSNGrid.BrowseData = new SQLBrowse(HSNGrid, ConnectionString.Database, "ONEX.HSN", null, null);
            this.HSNGrid.Start();
        }

        /// <summary>
        /// The return value reports whether the key was consumed. Enter and Escape return true, and
        /// every other key returns false.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool DoneKey = false;
            switch (Key)
            {
                case Key.Enter:
                    this.Select();
                    DoneKey = true;
                    break;
                case Key.Escape:
                    this.Cancel();
                    DoneKey = true;
                    break;
            }
            return DoneKey;
        }

        /// <summary>
        /// If NOTES is not present for the current row, Description is cleared to an empty string
        /// rather than keeping the text from the previous row.
        /// </summary>
        public void GridAfterPaint(DGrid Grid)
        {
            try
            {
                string NotesValue = "";
                FieldValue Value = this.HSNGrid.GetCurrentFieldValue("NOTES");
                if (Value.Present)
                {
                    NotesValue = (string)Value.Value;
                }
                this.Description.Text = NotesValue;
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, this.Title);
            }
        }

        #endregion

        #region Utility_Methods

        /// <summary>
        /// The fields are read in order: ID, then HSN, then MAINTAX. A missing field throws
        /// DataReadError, so fields copied before the failure stay in RetParams while Cancelled is
        /// left unchanged and the window stays open.
        /// </summary>
        private void Select()
        {
            if (this.IsValid() && this.HSNGrid.HasRows())
            {
                try
                {
                    FieldValue Value = this.HSNGrid.GetCurrentFieldValue("ID");
                    if (Value.Present)
                    {
                        this.RetParams.ID = (int)Value.Value;
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Value = this.HSNGrid.GetCurrentFieldValue("HSN");
                    if (Value.Present)
                    {
                        this.RetParams.Name = (string)Value.Value;
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Value = this.HSNGrid.GetCurrentFieldValue("MAINTAX");
                    if (Value.Present)
                    {
                        this.RetParams.MainTax = (int)Value.Value;
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    // Select is the only place that clears Cancelled, so this marks a completed
                    // choice for the caller.
                    this.RetParams.Cancelled = false;
                    Close();
                }
                catch (Exception Ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
        }

        /// <summary>
        /// RetParams is not touched here, so Cancelled keeps whatever value the caller set.
        /// </summary>
        private void Cancel()
        {
            Close();
        }

        #endregion

        #region Methods

        public void PushFocus()
        {
            this.HSNGrid.Focus();
        }

        #endregion

        #region Event_Methods

        private void Close_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Cancel();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        private void Select_Click(Object sender, RoutedEventArgs e)
        {
            this.Select();
            // On success Select has already closed the window. Focus is pushed back so that a
            // failed selection leaves the grid active.
            this.PushFocus();
        }

        /// <summary>
        /// Opens the HSN editor modally. A positive LastID moves the grid to that record and offers
        /// it to TrySelect. Otherwise the grid refreshes at its current position so edits made in
        /// the editor appear.
        /// </summary>
        private void New_HSN_Click(Object sender, RoutedEventArgs e)
        {
            try
            {
                HSN Item = new HSN();
                Item.AutoSelect = Settings.AutoSelect;
                Item.Owner = this;
                Item.ShowDialog();
                if (Item.LastID > 0)
                {
                    this.HSNGrid.RepositionNew(Item.LastID.ToString());
                    this.TrySelect(Item.LastID);
                }
                else
                    this.HSNGrid.RepositionRefresh();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            this.PushFocus();
        }

        /// <summary>
        /// The record is chosen automatically only when AutoSelect is on, the window is valid, the
        /// grid has rows and the current row's ID equals the requested ID. This confirms that
        /// repositioning actually landed on the new record before Select closes the window.
        /// </summary>
        public void TrySelect(int ID)
        {
            if (Settings.AutoSelect && this.IsValid() && this.HSNGrid.HasRows())
            {
                try
                {
                    FieldValue Value = this.HSNGrid.GetCurrentFieldValue("ID");
                    if (Value.Present && ((int)Value.Value == ID))
                        Select();
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
        }

        #endregion
    }
}
