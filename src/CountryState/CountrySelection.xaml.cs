/*
 * Lets the user pick one country from a browse grid and hands the choice back through RetParams.
 * The caller sets RetParams before showing the window; Window_Loaded builds the grid and, for a
 * positive ID, moves to that row. Enter or the Select button copies the current row's ID and name
 * into RetParams, clears Cancelled and closes, while Escape or either cancel control closes
 * without touching RetParams.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.CountryState
{
    public partial class CountrySelection : Window
    {
        /// <summary>
        /// Must be set before the window loads, since Window_Loaded reads its ID; a successful pick
        /// fills ID and Name and sets Cancelled to false.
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
                // An ID of zero or less means no preselection, so the grid keeps its starting
                // position.
                if (RetParams.ID > 0)
                {
                    CountryGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception excep)
            {
                // Marks the window invalid so Select does nothing; cancelling still works.
                this.Invalidate();
                ExceptionMessage.ShowError(excep, this.Title);
            }
            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn Col = new DGridColumn(DGridColumnType.TextBox, this.CountryGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Name";
            Col.Footer = "";
            Col.FieldName = "NAME";
            Col.IsSortColumn = true;
            Col.Width = 300;
            Col.FillGrid = true;
            CountryGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, this.CountryGrid);
            Col.Header = "Currency";
            Col.Footer = "";
            Col.FieldName = "CURRENCYSYMBOL";
            CountryGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, this.CountryGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            Col.IsPrimaryKey = true;
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            CountryGrid.Columns.Add(Col);

            // Routes keys to ProcessKey so Enter selects and Escape cancels.
            CountryGrid.ProcessKey = new DGridProcessKey(ProcessKey);

            this.CountryGrid.BrowseData = new SQLBrowse(this.CountryGrid, ConnectionString.Database, "ONEX.COUNTRY");
            CountryGrid.Start();
        }

        /// <summary>
        /// Returns true for Enter and Escape to report the key as handled; any other key returns
        /// false.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Result = false;
            switch (Key)
            {
                case Key.Enter:
                    Select();
                    Result = true;
                    break;
                case Key.Escape:
                    Cancel();
                    Result = true;
                    break;
            }
            return Result;
        }

        /// <summary>
        /// Both ID and NAME must be present; if either is missing, a read error is shown, the
        /// window is marked invalid and stays open. RetParams.ID may already be overwritten when
        /// NAME fails.
        /// </summary>
        private void Select()
        {
            if (this.IsValid())
            {
                if (CountryGrid.HasRows())
                {
                    try
                    {
                        FieldValue Value = CountryGrid.GetCurrentFieldValue("ID");
                        if (Value.Present)
                        {
                            RetParams.ID = (int)Value.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        Value = CountryGrid.GetCurrentFieldValue("NAME");
                        if (Value.Present)
                        {
                            RetParams.Name = (string)Value.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        RetParams.Cancelled = false;
                        this.Close();
                    }
                    catch (Exception excep)
                    {
                        this.Invalidate();
                        ExceptionMessage.ShowError(excep, this.Title);
                    }
                }
            }
        }

        /// <summary>
        /// Closes without changing RetParams, so Cancelled keeps whatever value the caller set.
        /// </summary>
        private void Cancel()
        {
            this.Close();
        }

        public void PushFocus()
        {
            CountryGrid.Focus();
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
            // Focus matters only when Select left the window open, for example on an empty grid.
            PushFocus();
        }
    }
}
