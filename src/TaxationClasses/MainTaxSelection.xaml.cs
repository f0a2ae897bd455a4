/*
 * Lets the user pick one main tax from a grid and hands back its ID, name, rate and account set.
 * The caller fills RetParams first. Window_Loaded builds the grid with StartGrid and, when
 * RetParams.ID is positive, moves to that row. Enter or the Select button runs Select, which
 * copies the current row into RetParams, clears Cancelled and closes. Escape, Cancel or the close
 * handler just close. The caller reads RetParams once the window has closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace Dorleno.TaxationClasses
{
    /// <summary>
    /// Interaction logic for MainTaxSelection.xaml
    /// </summary>
    public partial class MainTaxSelection : Window
    {
        /// <summary>
        /// Both input and output: ID names the row to preselect, and the four values plus Cancelled
        /// carry the choice back.
        /// </summary>
        public ReturnValue RetParams { get; set; }

        #region Constructor

        public MainTaxSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        #endregion

        #region Event Handlers

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The grid must be built and started before it can be repositioned.
                StartGrid();

                // Select current values in grids
                if (RetParams.ID > 0)
                {
                    // The key is passed as text, so ID 42 becomes "42"; zero or negative IDs skip
                    // repositioning.
                    MainTaxGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            // Runs even after an error, so the grid still gets keyboard focus.
            PushFocus();
        }

        #endregion

        #region DataGrid

        /// <summary>
        /// Defines four columns and then starts the grid. Only NAME is visible; RATE, ACCOUNTSET
        /// and ID are hidden but still defined, so Select can ask for them by field name from the
        /// current row.
        /// </summary>
        public void StartGrid()
        {
            // Columns list
            DGridColumn Col;

            // Name - text box 300
            Col = new DGridColumn(DGridColumnType.TextBox, MainTaxGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Name";
            Col.Footer = "";
            Col.FieldName = "NAME";
            Col.IsSortColumn = true;
            Col.Width = 300;
            Col.FillGrid = true;
            MainTaxGrid.Columns.Add(Col);

            // Rate
            Col = new DGridColumn(DGridColumnType.TextBox, MainTaxGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Rate";
            Col.Footer = "";
            Col.FieldName = "RATE";
            // F3 gives three decimal places, so 0.125 shows as 0.125 and 5 as 5.000, although the
            // column is hidden.
            Col.FormatString = "F3";
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            Col.Hidden = true;
            MainTaxGrid.Columns.Add(Col);

            // ACCOUNTSET
            Col = new DGridColumn(DGridColumnType.TextBox, MainTaxGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "AC";
            Col.Footer = "";
            Col.FieldName = "ACCOUNTSET";
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            MainTaxGrid.Columns.Add(Col);

            // ID
            Col = new DGridColumn(DGridColumnType.TextBox, MainTaxGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            // ID is marked as the key column; Window_Loaded repositions by an ID value, and Select
            // returns this column as RetParams.ID.
            Col.IsPrimaryKey = true;
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            MainTaxGrid.Columns.Add(Col);

            // Keys are routed to ProcessKey, which lets Enter and Escape select or cancel from
            // inside the grid.
            MainTaxGrid.ProcessKey = ProcessKey;
            MainTaxGrid.BrowseData = new SQLBrowse(MainTaxGrid, ConnectionString.Database, "ONEX.MAINTAX", null, null);
            // Columns, key handler and data source are all set before Start, which runs last.
            MainTaxGrid.Start();
        }

        /// <summary>
        /// Returns true only for Enter and Escape, the two keys it acts on; every other key returns
        /// false.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool result = false;
            switch (Key)
            {
                case Key.Enter:
                    Select();
                    result = true;
                    break;
                case Key.Escape:
                    Cancel();
                    result = true;
                    break;
            }
            return result;
        }

        #endregion

        #region Selection Methods

        /// <summary>
        /// Copies the current row into RetParams field by field, in the order ID, NAME, RATE,
        /// ACCOUNTSET. Nothing happens when validation fails or the grid has no rows. If a field is
        /// missing, the exception stops the copy partway, so earlier RetParams fields may already
        /// hold the new row while Cancelled is unchanged and the window stays open.
        /// </summary>
        private void Select()
        {
            if (this.IsValid())
            {
                if (MainTaxGrid.HasRows())
                {
                    try
                    {
                        // Identity column
                        FieldValue fValue = MainTaxGrid.GetCurrentFieldValue("ID");
                        if (fValue.Present)
                        {
                            // These casts unbox, so the stored value must be exactly int here and
                            // decimal for RATE; any other boxed type throws InvalidCastException,
                            // which the catch below shows.
                            RetParams.ID = (int)fValue.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        fValue = MainTaxGrid.GetCurrentFieldValue("NAME");
                        if (fValue.Present)
                        {
                            RetParams.Name = (string)fValue.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        fValue = MainTaxGrid.GetCurrentFieldValue("RATE");
                        if (fValue.Present)
                        {
                            RetParams.Rate = (decimal)fValue.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        fValue = MainTaxGrid.GetCurrentFieldValue("ACCOUNTSET");
                        if (fValue.Present)
                        {
                            RetParams.AccountSet = (int)fValue.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        // Cancelled is cleared only here, after all four values have been read.
                        RetParams.Cancelled = false;
                        Close();
                    }
                    catch (Exception ex)
                    {
                        this.Invalidate();
                        ExceptionMessage.ShowError(ex, Title);
                    }
                }
            }
        }

        /// <summary>
        /// Closes without touching RetParams, so Cancelled and the other values keep what the
        /// caller set.
        /// </summary>
        private void Cancel()
        {
            Close();
        }

        public void PushFocus()
        {
            MainTaxGrid.Focus();
        }
        #endregion

        #region Buttons

        private void Close_Click(object sender, MouseButtonEventArgs e)
        {
            Cancel();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        /// <summary>
        /// Focus goes back to the grid when Select did not close the window, for example when the
        /// grid is empty.
        /// </summary>
        private void Select_Click(object sender, RoutedEventArgs e)
        {
            Select();
            PushFocus();
        }
        #endregion
    }
}
