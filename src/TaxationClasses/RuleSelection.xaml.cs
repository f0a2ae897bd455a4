/*
 * Lists tax sections and rules from the ONEX.TAXRULE table and hands the chosen one back through
 * RetParams. Window_Loaded builds the columns, attaches the table and starts the grid, then moves
 * it to the caller's earlier ID. Enter and the Select button copy the current row's ID and its
 * RULENUMBER (not its description) into RetParams, clear Cancelled and close the window. Escape
 * and the Cancel paths close the window and leave RetParams as it was.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

using Dorleno;

namespace Dorleno.TaxationClasses
{
    public partial class RuleSelection : Window
    {
        /// <summary>
        /// This is a public field rather than a property. It must be set before the window loads,
        /// since its ID is read there. The caller keeps the same object and reads ID, Name and
        /// Cancelled from it once the window closes.
        /// </summary>
        public ReturnValue RetParams;

        public RuleSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
                // Only a positive ID repositions the grid; for example, ID 3 is looked up as the
                // string "3". Zero leaves the grid at its start.
                if (RetParams.ID > 0)
                {
                    this.RuleGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception E)
            {
                // Errors from building or positioning the grid are reported, and the window stays
                // open with focus on the grid.
                this.Invalidate(); ExceptionMessage.ShowError(E, Title);
            }
            PushFocus();
        }

        public void StartGrid()
        {
            #region Grid Defn
            // RULENUMBER is the sort column and the value later returned as Name. The hidden ID
            // column is the primary key that is returned as ID.
            DGridColumn Col = new DGridColumn(DGridColumnType.TextBox, this.RuleGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Section or Rule";
            Col.Footer = "";
            Col.FieldName = "RULENUMBER";
            Col.IsSortColumn = true;
            this.RuleGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, this.RuleGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Description";
            Col.Footer = "";
            Col.FieldName = "DESCRIPTION";
            Col.FillGrid = true;
            this.RuleGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, this.RuleGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            Col.IsPrimaryKey = true;
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.RuleGrid.Columns.Add(Col);

            // Without this handler, Enter and Escape in the grid would not select or cancel.
            this.RuleGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            this.RuleGrid.BrowseData = new SQLBrowse(this.RuleGrid, ConnectionString.Database, "ONEX.TAXRULE", null, null);
            this.RuleGrid.Start();
            #endregion
        }

        /// <summary>
        /// Enter and Escape return true to mark the key as handled; all other keys return false.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool ActionComplete = false;
            switch (Key)
            {
                case Key.Enter:
                    Select();
                    ActionComplete = true;
                    break;
                case Key.Escape:
                    Cancel();
                    ActionComplete = true;
                    break;
            }

            return ActionComplete;
        }

        private void Select()
        {
            // Without a valid window and at least one row, Select does nothing and the window
            // remains open.
            if (this.IsValid() && this.RuleGrid.HasRows())
            {
                try
                {
                    FieldValue Value;
                    Value = RuleGrid.GetCurrentFieldValue("ID");
                    // If either field is absent, DataReadError is thrown and shown, and Cancelled
                    // stays unchanged. The ID is already stored if only RULENUMBER is missing.
                    if (Value.Present)
                    {
                        // Unboxing succeeds only when the value is exactly an int; otherwise
                        // InvalidCastException reaches the catch below.
                        RetParams.ID = (int)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Value = RuleGrid.GetCurrentFieldValue("RULENUMBER");
                    if (Value.Present)
                    {
                        RetParams.Name = (string)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // This is reached only after both values are stored, so Cancelled being false
                    // marks a confirmed choice.
                    RetParams.Cancelled = false;
                    this.Close();
                }
                catch (Exception Ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
        }

        private void Cancel()
        {
            // Closes the window without writing to RetParams.
            this.Close();
        }

        public void PushFocus()
        {
            this.RuleGrid.Focus();
        }

        /// <summary>
        /// Behaves the same as the Cancel button.
        /// </summary>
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
            // When Select leaves the window open, focus goes back to the grid so keyboard
            // selection still works.
            Select();
            PushFocus();
        }
    }
}
