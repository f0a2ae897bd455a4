/*
 * Shows the production jobs at the current location in a sortable grid and hands the chosen job's
 * details back to the caller through RetParams. Window_Loaded builds the columns and data source
 * in StartGrid. SetFilter then adds the location, finished-state and item conditions and reloads
 * the rows. Enter, Escape and the buttons all end in Select or Cancel. Select copies the current
 * row into RetParams and clears Cancelled only when every field was read. The Started flag keeps
 * the radio buttons from refiltering before the grid is ready.
 */
using System;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;


namespace Dorleno.Miscellaneous
{
    public partial class ProductionSelection : Window
    {
        /// <summary>
        /// Supplied by the caller before the window is shown. Window_Loaded reads its ID to
        /// preselect a row, and Select writes the chosen job into it for the caller to read after
        /// the window closes.
        /// </summary>
        public ReturnValue RetParams;
        /// <summary>
        /// Stays false until Window_Loaded has run, so Radio_Checked skips Checked events raised
        /// before StartGrid has given the grid columns and a data source.
        /// </summary>
        private bool Started = false;

        public ProductionSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();

                // A positive ID from the caller moves the cursor to that job's row, matched
                // through the hidden ID primary-key column; zero or less leaves the grid at its
                // default row.
                if (this.RetParams.ID > 0)
                {
                    this.ProdSelGrid.RepositionNew(this.RetParams.ID.ToString());
                }
            }
            catch (Exception Exc)
            {
                // On failure the window is invalidated and the error is shown; Select checks
                // IsValid before doing anything.
                WinExtension.Invalidate(this);

                ExceptionMessage.ShowError(Exc, this.Title);
            }

            // Set even when StartGrid failed, so later radio changes still call SetFilter.
            this.Started = true;

            this.PushFocus();
        }

        /// <summary>
        /// Columns must all be added before BrowseData is assigned and Start is called, and
        /// SetFilter runs last so the first load already has the location condition. FieldName is
        /// the column read back by GetCurrentFieldValue in Select and Properties_Click.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column;

            Column = new DGridColumn(DGridColumnType.TextBox, this.ProdSelGrid);

            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.FillGrid = true;

            this.ProdSelGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.ProdSelGrid);

            Column.DataType = DGridDataType.String;
            Column.Header = "Short";
            Column.Footer = "";
            Column.ToolTip = "Short Name";
            Column.FieldName = "SHORTNAME";

            this.ProdSelGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, this.ProdSelGrid);

            Column.Header = "A";
            Column.ToolTip = "Approved";
            Column.Footer = "";
            Column.FieldName = "APPROVED";
            // Only the exact string "Y" shows as checked; any other value shows as unchecked.
            Column.GetBool = Approved => Approved == "Y" ? true : false;
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;

            this.ProdSelGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.ProdSelGrid);

            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Started";
            Column.ToolTip = "Date Started";
            Column.Footer = "";
            Column.FieldName = "STARTED";
            Column.FormatString = Settings.Global.DateFormatString;

            this.ProdSelGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.ProdSelGrid);

            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Projected";
            Column.ToolTip = "Date Expected to Complete";
            Column.Footer = "";
            Column.FieldName = "PROJECTED";
            Column.FormatString = Settings.Global.DateFormatString;

            this.ProdSelGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.ProdSelGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Completed";
            Column.ToolTip = "Date Completed";
            Column.Footer = "";
            Column.FieldName = "ENDED";
            Column.FormatString = Settings.Global.DateFormatString;

            this.ProdSelGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.ProdSelGrid);

            Column.DataType = DGridDataType.String;
            Column.Header = "Item";
            Column.Footer = "";
            Column.FieldName = "GNAME";
            // Function gives the SQL expression that produces GNAME, since GNAME is not a stored
            // column; the AS alias must match FieldName.
            Column.Function = "ONEX.GETGOODSNAME(GOODS) AS GNAME";
            Column.FillGrid = true;

            this.ProdSelGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.ProdSelGrid);

            Column.DataType = DGridDataType.String;
            Column.Header = Settings.BatchCaption;
            Column.ToolTip = "";
            Column.Footer = "";
            Column.FieldName = "BNAME";
            Column.Function = "ONEX.GETBATCHNAME(BATCH) AS BNAME";

            this.ProdSelGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.ProdSelGrid);

            // GOODS, BATCH and ID are hidden but still loaded, because Select reads all three from
            // the current row.
            Column.DataType = DGridDataType.Integer;
            Column.Header = "GD";
            Column.Footer = "";
            Column.FieldName = "GOODS";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;

            this.ProdSelGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.ProdSelGrid);

            Column.DataType = DGridDataType.Integer;
            Column.Header = "BT";
            Column.Footer = "";
            Column.FieldName = "BATCH";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;

            this.ProdSelGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.ProdSelGrid);

            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            // The primary key is what RepositionNew matches when Window_Loaded preselects the
            // caller's job.
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;

            this.ProdSelGrid.Columns.Add(Column);

            this.ProdSelGrid.ProcessKey = ProcessKey;
            this.ProdSelGrid.BrowseData = new SQLBrowse(this.ProdSelGrid, ConnectionString.Database, "ONEX.PRODUCTION", null, null);
            this.ProdSelGrid.Start();
            this.SetFilter();
        }

        /// <summary>
        /// Builds the whole condition from scratch on each call. For example, with location 3, "Not
        /// Finished" checked and item 17 chosen, it becomes "LOCATION = 3 AND ENDED IS NULL AND
        /// GOODS = 17". With "All" checked no ENDED test is added, and Goods.ID of 0 or less adds
        /// no item test.
        /// </summary>
        public void SetFilter()
        {
            string Where = "LOCATION = " + Settings.Location.ToString();

            if (this.NotFinished.IsChecked == true)
            {
                Where += " AND ENDED IS NULL";
            }

            if (this.Finished.IsChecked == true)
            {
                Where += " AND ENDED IS NOT NULL";
            }

            if (this.Goods.ID > 0)
            {
                Where += " AND GOODS = " + this.Goods.ID.ToString();
            }

            // The condition is registered under the key "FILTER", then the grid is reset and focus
            // returned to it.
            this.ProdSelGrid.AddWhere("FILTER", Where);
            this.ProdSelGrid.Reset();
            this.PushFocus();
        }

        private void Goods_Selected(object sender, RoutedEventArgs e)
        {
            this.SetFilter();
        }

        private void Radio_Checked(object sender, RoutedEventArgs e)
        {
            if (this.Started)
            {
                this.SetFilter();
            }
        }

        /// <summary>
        /// Handed to the grid as its key handler. Returning true for Enter and Escape reports them
        /// as handled; every other key returns false.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Processed = false;

            switch (Key)
            {
                case Key.Enter:
                    this.Select();

                    Processed = true;
                    break;

                case Key.Escape:
                    this.Cancel();

                    Processed = true;
                    break;
            }

            return Processed;
        }

        /// <summary>
        /// Does nothing when the window was invalidated or the grid has no rows. Each field must be
        /// present in the current row, or DataReadError is thrown. Fields assigned before the
        /// failing read stay in RetParams, Cancelled is not cleared, and the window stays open with
        /// the error shown.
        /// </summary>
        private void Select()
        {
            if (WinExtension.IsValid(this) && this.ProdSelGrid.HasRows())
            {
                try
                {
                    FieldValue FV;

                    FV = this.ProdSelGrid.GetCurrentFieldValue("ID");

                    if (FV.Present)
                    {
                        this.RetParams.ID = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FV = this.ProdSelGrid.GetCurrentFieldValue("NAME");

                    if (FV.Present)
                    {
                        this.RetParams.Name = (string)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FV = this.ProdSelGrid.GetCurrentFieldValue("GOODS");

                    if (FV.Present)
                    {
                        this.RetParams.Goods = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FV = this.ProdSelGrid.GetCurrentFieldValue("BATCH");

                    if (FV.Present)
                    {
                        this.RetParams.Batch = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FV = this.ProdSelGrid.GetCurrentFieldValue("STARTED");

                    if (FV.Present)
                    {
                        this.RetParams.Started = (DateTime?)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FV = this.ProdSelGrid.GetCurrentFieldValue("ENDED");

                    if (FV.Present)
                    {
                        // A finished job has a date and an open one has DBNull, which is returned
                        // as null.
                        if (FV.Value != DBNull.Value)
                        {
                            this.RetParams.Ended = (DateTime?)FV.Value;
                        }
                        else
                        {
                            this.RetParams.Ended = null;
                        }
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FV = this.ProdSelGrid.GetCurrentFieldValue("APPROVED");

                    if (FV.Present)
                    {
                        // IsApproved is true only when the row holds "Y", and false otherwise.
                        this.RetParams.IsApproved = (string)FV.Value == "Y";
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // Uses the same Settings.Location as the filter, so the returned location is
                    // the one the job was listed under.
                    this.RetParams.Location = Settings.Location;
                    this.RetParams.Cancelled = false;

                    this.Close();
                }
                catch (Exception Exc)
                {
                    WinExtension.Invalidate(this);

                    ExceptionMessage.ShowError(Exc, this.Title);
                }
            }
        }

        /// <summary>
        /// Leaves RetParams untouched, so the caller sees whatever Cancelled value it set before
        /// showing the window.
        /// </summary>
        private void Cancel()
        {
            this.Close();
        }

        public void PushFocus()
        {
            this.ProdSelGrid.Focus();
        }

        /// <summary>
        /// Mouse-button handler that closes without a selection, like Cancel.
        /// </summary>
        private void Close_Click(object sender, MouseButtonEventArgs e)
        {
            this.Cancel();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Cancel();
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            // When Select fails, the window stays open and focus goes back to the grid.
            this.Select();
            this.PushFocus();
        }

        /// <summary>
        /// Reads ID and NAME from the current row and opens the properties for that job through
        /// PropertyParams with kind "J". Errors are shown under the title "Error" without
        /// invalidating the window, so Select still works afterwards. Focus returns to the grid
        /// either way.
        /// </summary>
        private void Properties_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int Id = 0;
                string Name = "";
                FieldValue FV;
                PropertyParams Properties;

                FV = this.ProdSelGrid.GetCurrentFieldValue("ID");

                if (FV.Present)
                {
                    Id = (int)FV.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                FV = this.ProdSelGrid.GetCurrentFieldValue("NAME");

                if (FV.Present)
                {
                    Name = (string)FV.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                Properties = new PropertyParams("J", Id)
                {
                    Name = Name
                };

                Properties.ReadProperties();
            }
            catch (Exception Exc)
            {
                ExceptionMessage.ShowError(Exc, "Error");
            }

            this.PushFocus();
        }

    } // End of ProductionSelection Class
} 
