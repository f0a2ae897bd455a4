/*
 * Lets the user pick one country type from a browse grid over ONEX.COUNTRYTYPE and returns it
 * through RetParams. The caller supplies RetParams before the window loads; a positive ID there
 * moves the grid to that row. Enter or Select copies the row's ID and name, sets Cancelled to
 * false and closes; Escape or either cancel control closes with RetParams left unchanged.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.CountryState
{
    public partial class CountryTypeSelection : Window
    {
        /// <summary>
        /// Read on load for preselection and filled with ID, Name and Cancelled = false on a
        /// successful pick, so it must not be null.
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
                // Zero or a negative ID skips repositioning.
                if (RetParams.ID > 0)
                {
                    CountryTypeGrid.RepositionNew(RetParams.ID.ToString());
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
            DGridColumn Col = new DGridColumn(DGridColumnType.TextBox, this.CountryTypeGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Name";
            Col.Footer = "";
            Col.FieldName = "NAME";
            Col.IsSortColumn = true;
            Col.Width = 300;
            Col.FillGrid = true;
            // NAME is the only visible column; it sets the order and fills the width.
            CountryTypeGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, this.CountryTypeGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            // Hidden key used for repositioning and returned as the selected ID.
            Col.IsPrimaryKey = true;
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            CountryTypeGrid.Columns.Add(Col);

            // Enter and Escape go to ProcessKey instead of the grid's default handling.
            CountryTypeGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            
            this.CountryTypeGrid.BrowseData = new SQLBrowse(this.CountryTypeGrid, ConnectionString.Database, "ONEX.COUNTRYTYPE");
            CountryTypeGrid.Start();
        }

        /// <summary>
        /// Returns true for Enter and Escape to report the key as handled; other keys return false.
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
        /// Fails with a read error when ID or NAME is missing, leaving the window open and invalid;
        /// ID may already be written when only NAME fails.
        /// </summary>
        private void Select()
        {
            if (this.IsValid())
            {
                if (CountryTypeGrid.HasRows())
                {
                    try
                    {
                        FieldValue Value = CountryTypeGrid.GetCurrentFieldValue("ID");
                        if (Value.Present)
                        {
                            RetParams.ID = (int)Value.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        Value = CountryTypeGrid.GetCurrentFieldValue("NAME");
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
        /// Leaves RetParams untouched, so the caller sees its own Cancelled value.
        /// </summary>
        private void Cancel()
        {
            this.Close();
        }

        public void PushFocus()
        {
            CountryTypeGrid.Focus();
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
            // Focus matters only when Select left the window open, such as on an empty grid.
            PushFocus();
        }
    }
}
