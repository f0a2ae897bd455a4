/*
 * Lists the supply types from the ONEX.SUPPLYTYPE table in a grid and returns the user's choice
 * through RetParams. On load, the grid columns are built, the data source is attached and started,
 * and the grid moves to the row whose ID the caller passed in. Enter and the Select button both go
 * through Select, which copies the current row's ID and NAME into RetParams, clears Cancelled and
 * closes the window. Escape and the Cancel paths close the window without writing to RetParams.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

using Dorleno;

namespace Dorleno.TaxationClasses
{
    public partial class SupplyTypeSelection : Window
    {
        /// <summary>
        /// The caller must assign this before the window loads, because Window_Loaded reads its ID.
        /// Select writes into this same object, so the caller reads the result from it after the
        /// window closes. Cancelled is only ever set to false here, so on cancel it keeps whatever
        /// value the caller gave it.
        /// </summary>
        public ReturnValue RetParams { get; set; }

        public SupplyTypeSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
                // An ID of zero or less means there was no earlier choice, so the grid keeps its
                // starting row; an ID of 12 is passed as the string "12".
                if (RetParams.ID > 0)
                {
                    this.SupplyTypeGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception E)
            {
                // A failure while building or positioning the grid is shown to the user, and the
                // window stays open; focus still goes to the grid below.
                this.Invalidate(); ExceptionMessage.ShowError(E, Title);
            }
            PushFocus();
        }

        public void StartGrid()
        {
            #region Grid Defn
            // The columns are added in display order. The hidden ID column is flagged as the
            // primary key, and Select reads it back together with NAME.
            DGridColumn Col = new DGridColumn(DGridColumnType.TextBox, this.SupplyTypeGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Legal Name";
            Col.Footer = "";
            Col.FieldName = "NAME";
            Col.IsSortColumn = true;
            this.SupplyTypeGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, this.SupplyTypeGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Description";
            Col.Footer = "";
            Col.FieldName = "DESCRIPTION";
            Col.FillGrid = true;
            this.SupplyTypeGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, this.SupplyTypeGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            Col.IsPrimaryKey = true;
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.SupplyTypeGrid.Columns.Add(Col);

            // Routing grid keys to ProcessKey is what makes Enter and Escape act as Select and
            // Cancel.
            this.SupplyTypeGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            this.SupplyTypeGrid.BrowseData = new SQLBrowse(this.SupplyTypeGrid, ConnectionString.Database, "ONEX.SUPPLYTYPE", null, null);
            this.SupplyTypeGrid.Start();
            #endregion
        }

        /// <summary>
        /// Returns true only for Enter and Escape, telling the grid the key was used; every other
        /// key returns false.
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
            // If the window is not valid or the grid has no rows, nothing happens and the window
            // stays open.
            if (this.IsValid() && this.SupplyTypeGrid.HasRows())
            {
                try
                {
                    FieldValue Value;
                    Value = SupplyTypeGrid.GetCurrentFieldValue("ID");
                    // A missing ID or NAME throws DataReadError, which the catch below shows. The
                    // window stays open and Cancelled is not cleared, but an ID read before a
                    // missing NAME has already been written.
                    if (Value.Present)
                    {
                        // The unboxing cast needs the stored value to be exactly an int; any other
                        // numeric type throws InvalidCastException, which is also caught below.
                        RetParams.ID = (int)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Value = SupplyTypeGrid.GetCurrentFieldValue("NAME");
                    if (Value.Present)
                    {
                        RetParams.Name = (string)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // Cancelled is cleared only here, after both values are stored, so the caller
                    // can tell a confirmed choice from a closed window.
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
            // Closes the window without writing anything to RetParams.
            this.Close();
        }

        public void PushFocus()
        {
            this.SupplyTypeGrid.Focus();
        }

        /// <summary>
        /// Takes the same route as the Cancel button.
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
            // If Select did not close the window, focus returns to the grid so Enter and Escape
            // keep working.
            Select();
            PushFocus();
        }
    }
}
