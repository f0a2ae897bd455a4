/*
 * Shows the ONEX.HSN rows in a DGrid and hands one row's ID, code and main tax back to the caller
 * through RetParams. The caller must assign RetParams before the window loads. Window_Loaded
 * builds the columns, starts the browse and jumps to RetParams.ID when it is positive. Enter, the
 * Select button and auto-selection after a new entry all end in Select, which fills RetParams,
 * sets Cancelled to false and closes. Escape and Cancel only close. GridAfterPaint shows the
 * current row's hidden NOTES value below the grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Goods
{
    public partial class HSNSelection : Window
    {
        /// <summary>
        /// Shared with the caller and both read and written here. If it is null, Window_Loaded
        /// throws and the error is shown.
        /// </summary>
        public ReturnValue RetParams { get; set; }

        public HSNSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
                // Zero or a negative ID means nothing was chosen before, so the grid stays on its
                // first position.
                if (RetParams.ID > 0)
                {
                    // The key goes in as text because ID is the grid's primary-key column.
                    HSNGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception Ex)
            {
                // Marks the window so that later Select calls see IsValid() as false and do
                // nothing.
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, HSNGrid);

            Column.DataType = DGridDataType.String;
            Column.Header = "HSN Code";
            Column.Footer = "";
            // Each FieldName must match the alias in any Function expression, because
            // GetCurrentFieldValue reads values by that name.
            Column.FieldName = "HSN";
            Column.IsSortColumn = true;
            Column.Width = 120;
            HSNGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, HSNGrid);
            Column.Header = "P";
            Column.ToolTip = "Present in HSN/SAC List";
            Column.Footer = "";
            Column.FieldName = "VHSN";
            Column.Function = "ONEX.VALIDHSN(HSN) AS VHSN";
            Column.GetBool = delegate (string Value)
            {
                // Only the exact text "Y" gives a ticked box. "N", any other text and null all
                // give an unticked box.
                return Value == "Y" ? true : false;
            };
            Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            HSNGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, HSNGrid);
            Column.DataType = DGridDataType.String;
            // The header text comes from settings, so the caption depends on the configured tax
            // system.
            Column.Header = Settings.Global.TaxSystem;
            Column.Footer = "";
            Column.FieldName = "TNAME";
            Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            Column.Function = "ONEX.GETGOODSMAINTAX (MAINTAX) AS TNAME";
            HSNGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, HSNGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "HSNNAME";
            Column.Width = 300;
            HSNGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, HSNGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Notes";
            Column.Footer = "";
            Column.FieldName = "NOTES";
            Column.Width = 360;
            Column.Function = "ONEX.GETHSNDESCRIPTION(HSN) AS NOTES";
            // NOTES, ID and MAINTAX are hidden but still fetched. GridAfterPaint and Select read
            // them from the current row.
            Column.Hidden = true;
            HSNGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, HSNGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            HSNGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, HSNGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "GST";
            Column.Footer = "";
            Column.FieldName = "MAINTAX";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            HSNGrid.Columns.Add(Column);

            // The key handler and the paint callback are attached before Start, so they are in
            // place from the first load.
            HSNGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            HSNGrid.AfterPaintAction = new DGridAfterPaintAction(GridAfterPaint);
            HSNGrid.BrowseData = new SQLBrowse(HSNGrid, ConnectionString.Database, "ONEX.HSN", null, null);

            HSNGrid.Start();
        }

        public bool ProcessKey(DGrid Grid, System.Windows.Input.Key Key)
        {
            bool Processed = false;

            switch (Key)
            {
                // Returning true for Enter and Escape marks the key as handled. Every other key
                // returns false and keeps the grid's own behaviour.
                case Key.Enter:
                    Select();
                    Processed = true;
                    break;
                case Key.Escape:
                    Cancel();
                    Processed = true;
                    break;
            }

            return Processed;
        }

        public void GridAfterPaint(DGrid Grid)
        {
            try
            {
                string Text = "";
                // If NOTES is not present, the Description is cleared and does not keep the
                // previous row's text.
                FieldValue FieldValue = HSNGrid.GetCurrentFieldValue("NOTES");
                if (FieldValue.Present)
                {
                    Text = (string)FieldValue.Value;
                }
                Description.Text = Text;
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, this.Title);
            }
        }

        private void Select()
        {
            // Does nothing when loading failed or when the grid is empty.
            if (this.IsValid())
            {
                if (HSNGrid.HasRows())
                {
                    try
                    {
                        FieldValue FieldValue = HSNGrid.GetCurrentFieldValue("ID");
                        if (FieldValue.Present)
                        {
                            // ID, Name and MainTax are written one by one. If the HSN or MAINTAX
                            // read fails, RetParams already holds the new ID while Cancelled keeps
                            // its earlier value.
                            RetParams.ID = (int)FieldValue.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        FieldValue = HSNGrid.GetCurrentFieldValue("HSN");
                        if (FieldValue.Present)
                        {
                            // Name gets the HSN code column, not the HSNNAME text.
                            RetParams.Name = (string)FieldValue.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        FieldValue = HSNGrid.GetCurrentFieldValue("MAINTAX");
                        if (FieldValue.Present)
                        {
                            RetParams.MainTax = (int)FieldValue.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                       
                        // Cancelled is cleared only after all three values were read. This is the
                        // caller's sign that a row was chosen.
                        RetParams.Cancelled = false;
                        Close();
                    }
                    catch (Exception Ex)
                    {
                        this.Invalidate();
                        ExceptionMessage.ShowError(Ex, this.Title);
                    }
                }
            }
        }

        private void Cancel()
        {
            // RetParams is not touched, so Cancelled stays at whatever value the caller set.
            Close();
        }

        public void PushFocus()
        {
            HSNGrid.Focus();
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
            PushFocus();
        }

        private void New_HSN_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                HSN Window = new HSN();

                Window.AutoSelect = Settings.AutoSelect;
                Window.Owner = this;
                Window.ShowDialog();

                // A positive LastID is taken to mean the HSN dialog saved a new row. Otherwise the
                // grid is only refreshed in place.
                if (Window.LastID > 0)
                {
                    this.HSNGrid.RepositionNew(Window.LastID.ToString());
                    // Auto-selection runs only after the repositioning, so it checks the row the
                    // grid actually landed on.
                    TrySelect(Window.LastID);
                }
                else
                {
                    this.HSNGrid.RepositionRefresh();
                }

            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }

            PushFocus();
        }

        public void TrySelect(int ID)
        {
            // Example: the new entry has LastID 57 and AutoSelect is on. If the current row's ID
            // reads 57, Select closes the window with that row. If the grid did not land on 57,
            // the window stays open.
            if (Settings.AutoSelect)
            {
                if (this.IsValid())
                {
                    if (HSNGrid.HasRows())
                        try
                        {
                            FieldValue V = HSNGrid.GetCurrentFieldValue("ID");
                            if (V.Present && ((int)V.Value == ID))
                            {
                                Select();
                            }
                        }
                        catch (Exception Ex)
                        {
                            ExceptionMessage.ShowError(Ex, this.Title);
                        }
                }
            }
        }
    }
}
