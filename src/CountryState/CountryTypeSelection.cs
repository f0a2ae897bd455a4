/*
 * Modal picker over country types that returns the chosen type's ID and name in RetParams. The
 * caller must supply RetParams before the window loads; a positive ID there preselects the
 * matching row. Select copies the current row into it and sets Cancelled to false before closing.
 * Cancel, Escape and the mouse handler close without writing anything.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.CountryState
{
    public partial class CountryTypeSelection : Window
    {
        /// <summary>
        /// Carries the preselected ID in and the chosen ID and Name out. Window_Loaded reads it
        /// directly, so it cannot be left unset.
        /// </summary>
        public ReturnValue RetParams { get; set; }

        public CountryTypeSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();

                // A zero or negative ID skips positioning.
                if (RetParams.ID > 0)
                {
                    CountryTypeGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception Ex)
            {
                // An invalid window blocks Select from then on, so only cancelling remains.
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, Title);
            }
            PushFocus();
        }

        public void StartGrid()
        {
            //Add Columns;
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, CountryTypeGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.Width = 300;
            Column.FillGrid = true;
            CountryTypeGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, CountryTypeGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            CountryTypeGrid.Columns.Add(Column);
            //End of Add Columns;

            //Grid Events;
            CountryTypeGrid.ProcessKey = ProcessKey;
            //Brsow Data;
            CountryTypeGrid.BrowseData = new SQLBrowse(CountryTypeGrid,
                ConnectionString.Database,
                "ONEX.COUNTRYTYPE",
                null,
                null);
            //End Of Browse Data;

            CountryTypeGrid.Start();
        }

        /// <summary>
        /// Enter and Escape are reported as handled by returning true; other keys return false.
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

        private void Select()
        {
            // Does nothing without a valid window and a current row. A failed NAME read throws
            // after RetParams.ID was already overwritten, and Cancelled keeps its earlier value.
            if (this.IsValid() && CountryTypeGrid.HasRows())
            {
                try
                {
                    FieldValue Current = CountryTypeGrid.GetCurrentFieldValue("ID");
                    if (Current.Present)
                    {
                        RetParams.ID = (int)Current.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Current = CountryTypeGrid.GetCurrentFieldValue("NAME");
                    if (Current.Present)
                    {
                        RetParams.Name = (string)Current.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // Cancelled is never set anywhere else, so a cancelled dialog leaves the
                    // caller's value as it was.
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

        private void Cancel()
        {
            Close();
        }

        public void PushFocus()
        {
            CountryTypeGrid.Focus();
        }

        /// <summary>
        /// Handles a mouse-button event and cancels the same way as the Cancel button.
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
