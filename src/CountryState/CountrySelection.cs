/*
 * Modal picker that lists countries and hands the chosen one back through RetParams. The caller
 * sets RetParams before showing the window, and Window_Loaded reads its ID to preselect a row.
 * Select writes the current row's ID and NAME into it and clears Cancelled before closing. Enter
 * and Escape, routed through ProcessKey, do the same as the Select and Cancel buttons.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.CountryState
{
    public partial class CountrySelection : Window
    {
        /// <summary>
        /// Serves as both input and output: ID is read on load, and ID and Name are overwritten on
        /// selection. It must be set before the window loads, because Window_Loaded reads it
        /// directly.
        /// </summary>
        public ReturnValue RetParams { get; set; }

        public CountrySelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();

                // Only a positive ID triggers positioning, so zero means no preselection.
                if (RetParams.ID > 0)
                {
                    CountryGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception Ex)
            {
                // Once the window is invalid, Select does nothing, which leaves cancelling as the
                // only way out.
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, Title);
            }
            PushFocus();
        }

        public void StartGrid()
        {
            //Add Columns;
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, CountryGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.Width = 300;
            Column.FillGrid = true;
            CountryGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, CountryGrid);
            Column.Header = "Currency";
            Column.Footer = "";
            Column.FieldName = "CURRENCYSYMBOL";
            CountryGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, CountryGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            CountryGrid.Columns.Add(Column);
            //End of Add Columns;

            //Grid Events;
            CountryGrid.ProcessKey = ProcessKey;
            //Brsow Data;
            CountryGrid.BrowseData = new SQLBrowse(CountryGrid,
                ConnectionString.Database,
                "ONEX.COUNTRY",
                null,
                null);
            //End Of Browse Data;

            CountryGrid.Start();
        }

        /// <summary>
        /// Returns true for Enter and Escape to report the key as handled; every other key returns
        /// false.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Returned = false;
            switch (Key)
            {
                case Key.Enter:
                    Select();
                    Returned = true;
                    break;
                case Key.Escape:
                    Cancel();
                    Returned = true;
                    break;
            }
            return Returned;
        }

        /// <summary>
        /// Needs a valid window and at least one row. ID is written before NAME is read, so a
        /// missing NAME throws after RetParams.ID has already changed, while Cancelled keeps its
        /// earlier value.
        /// </summary>
        private void Select()
        {
            if (this.IsValid() && CountryGrid.HasRows())
            {
                try
                {
                    FieldValue Current = CountryGrid.GetCurrentFieldValue("ID");
                    if (Current.Present)
                    {
                        RetParams.ID = (int)Current.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Current = CountryGrid.GetCurrentFieldValue("NAME");
                    if (Current.Present)
                    {
                        RetParams.Name = (string)Current.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // This is the only place Cancelled is set, so on cancel the caller's value
                    // stays.
                    RetParams.Cancelled = false;
                    Close();
                }
                catch (Exception Ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
        }

        /// <summary>
        /// Closing without writing to RetParams is what makes this a cancel.
        /// </summary>
        private void Cancel()
        {
            Close();
        }

        public void PushFocus()
        {
            CountryGrid.Focus();
        }

        /// <summary>
        /// Mouse-button variant of cancel, for an element wired to a mouse event rather than a
        /// click.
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
            Select();
            PushFocus();
        }
    }
}
