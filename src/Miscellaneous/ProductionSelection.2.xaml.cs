/*
 * Shows the current location's production records in a grid and hands the chosen row back to the
 * caller through RetParams. On load, StartGrid defines the columns and wires up key handling and
 * the data source. SetFilter then narrows the rows by location, finished state and goods, and the
 * goods picker and the radio buttons call SetFilter again. Enter or the Select button copies the
 * current row's fields into RetParams, marks it not cancelled and closes the window. Escape or
 * either cancel control closes the window without touching RetParams.
 */
using System.Windows;
using System.Windows.Input;
using System;

namespace Dorleno.Miscellaneous
{
    public partial class ProductionSelection : Window
    {
        /// <summary>
        /// The caller must assign this before the window loads. Window_Loaded reads it for a row to
        /// reposition on, and Select fills it in.
        /// </summary>
        public ReturnValue RetParams;
        /// <summary>
        /// This stays false until Window_Loaded has run, so Radio_Checked ignores Checked events
        /// raised before StartGrid has configured the grid. It is set even when loading failed.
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

                // A positive ID from the caller moves the grid to that production once the filter
                // is in place. Zero or a negative ID leaves the grid at its default position.
                if (RetParams.ID > 0)
                {
                    ProdSelGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception xe)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(xe, this.Title);
            }

            Started = true;
            PushFocus();
        }

        /// <summary>
        /// Columns are added in display order. The hidden GOODS, BATCH and ID columns are still
        /// read back by Select, and ID is the primary key whose value Window_Loaded passes to
        /// RepositionNew.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn col;

            col = new DGridColumn(DGridColumnType.TextBox, ProdSelGrid);
            col.DataType = DGridDataType.String;
            col.Header = "Name"; col.Footer = "";
            col.FieldName = "NAME"; col.IsSortColumn = true; col.FillGrid = true;
            ProdSelGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, ProdSelGrid);
            col.DataType = DGridDataType.String;
            col.Header = "Short"; col.Footer = ""; col.ToolTip = "Short Name";
            col.FieldName = "SHORTNAME";
            ProdSelGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.CheckBox, ProdSelGrid);
            col.Header = "A"; col.ToolTip = "Approved"; col.Footer = "";
            col.FieldName = "APPROVED";
            // Only the exact string "Y" shows as ticked. "N", any other text or an empty value
            // shows as unticked.
            col.GetBool = (Value) => { return (Value == "Y" ? true : false); };
            col.HorizontalContentAlignment = HorizontalAlignment.Center;
            ProdSelGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, ProdSelGrid);
            col.DataType = DGridDataType.DateTime;
            col.Header = "Started"; col.ToolTip = "Date Started"; col.Footer = "";
            col.FieldName = "STARTED";
            col.FormatString = Settings.Global.DateFormatString;
            ProdSelGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, ProdSelGrid);
            col.DataType = DGridDataType.DateTime;
            col.Header = "Projected"; col.ToolTip = "Date Expected to Complete"; col.Footer = "";
            col.FieldName = "PROJECTED";
            col.FormatString = Settings.Global.DateFormatString;
            ProdSelGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, ProdSelGrid);
            col.DataType = DGridDataType.DateTime;
            col.Header = "Completed"; col.ToolTip = "Date Completed"; col.Footer = "";
            col.FieldName = "ENDED";
            col.FormatString = Settings.Global.DateFormatString;
            ProdSelGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, ProdSelGrid);
            col.DataType = DGridDataType.String;
            col.Header = "Item"; col.Footer = "";
            col.FieldName = "GNAME";
            // GNAME is not a table field. Its value comes from this SQL expression, whose alias
            // matches FieldName, and BNAME below works the same way.
            col.Function = "ONEX.GETGOODSNAME(GOODS) AS GNAME";
            col.FillGrid = true;
            ProdSelGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, ProdSelGrid);
            col.DataType = DGridDataType.String;
            col.Header = Settings.BatchCaption; col.ToolTip = ""; col.Footer = "";
            col.FieldName = "BNAME";
            col.Function = "ONEX.GETBATCHNAME(BATCH) AS BNAME";
            ProdSelGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, ProdSelGrid);
            col.DataType = DGridDataType.Integer;
            col.Header = "GD"; col.Footer = "";
            col.FieldName = "GOODS"; col.Hidden = true;
            col.HorizontalContentAlignment = HorizontalAlignment.Right;
            ProdSelGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, ProdSelGrid);
            col.DataType = DGridDataType.Integer;
            col.Header = "BT"; col.Footer = "";
            col.FieldName = "BATCH"; col.Hidden = true;
            col.HorizontalContentAlignment = HorizontalAlignment.Right;
            ProdSelGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, ProdSelGrid);
            col.DataType = DGridDataType.Integer;
            col.Header = "ID"; col.Footer = "";
            col.FieldName = "ID"; col.IsPrimaryKey = true; col.Hidden = true;
            col.HorizontalContentAlignment = HorizontalAlignment.Right;
            ProdSelGrid.Columns.Add(col);

            // Grid keystrokes are routed to ProcessKey, which acts on Enter and Escape.
            ProdSelGrid.ProcessKey = new DGridProcessKey(ProcessKey);

            ProdSelGrid.BrowseData = new SQLBrowse(ProdSelGrid, ConnectionString.Database, "ONEX.PRODUCTION", null, null);
            // The filter is applied after Start, once the columns, the key handler and the data
            // source are all in place.
            ProdSelGrid.Start();
            SetFilter();
        }

        public void SetFilter()
        {
            // Each clause is ANDed onto the location test. Example: Location 3, NotFinished
            // checked and Goods.ID 12 give "LOCATION = 3 AND ENDED IS NULL AND GOODS = 12". With
            // Goods.ID 0 the goods clause is left out.
            string Filter = "LOCATION = " + Settings.Location.ToString();

            // IsChecked is a bool?, so comparing it with true treats null the same as unchecked.
            if (NotFinished.IsChecked == true)
                Filter += " AND ENDED IS NULL";

            if (Finished.IsChecked == true)
                Filter += " AND ENDED IS NOT NULL";

            if(Goods.ID > 0)
            {
                Filter += " AND GOODS = " + Goods.ID.ToString();
            }    

            // The whole condition is rebuilt on each call and stored under the key FILTER,
            // followed by Reset so the grid takes up the new condition.
            ProdSelGrid.AddWhere("FILTER", Filter);
            ProdSelGrid.Reset();
            PushFocus();
        }

        private void Goods_Selected(object sender, RoutedEventArgs e)
        {
            SetFilter();
        }

        private void Radio_Checked(object sender, RoutedEventArgs e)
        {
            if (Started)
                SetFilter();
        }

        /// <summary>
        /// Returns true for Enter and Escape after acting on them, and false for any other key.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Return = false;

            switch (Key)
            {
                case Key.Enter:
                    Select();
                    Return = true;
                    break;

                case Key.Escape:
                    Cancel();
                    Return = true;
                    break;
            }

            return Return;
        }

        private void Select()
        {
            // Nothing happens when IsValid is false or the grid has no rows.
            if (this.IsValid() && ProdSelGrid.HasRows())
            {
                try
                {
                    FieldValue Temp;

                    // Each field is copied into RetParams as soon as it is read. A missing field
                    // throws DataReadError, leaving the fields already copied changed and
                    // Cancelled not reset.
                    Temp = ProdSelGrid.GetCurrentFieldValue("ID");
                    if (Temp.Present)
                        RetParams.ID = (int)Temp.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    Temp = ProdSelGrid.GetCurrentFieldValue("NAME");
                    if (Temp.Present)
                        RetParams.Name = (string)Temp.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    Temp = ProdSelGrid.GetCurrentFieldValue("GOODS");
                    if (Temp.Present)
                        RetParams.Goods = (int)Temp.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    Temp = ProdSelGrid.GetCurrentFieldValue("BATCH");
                    if (Temp.Present)
                        RetParams.Batch = (int)Temp.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    Temp = ProdSelGrid.GetCurrentFieldValue("STARTED");
                    if (Temp.Present)
                        RetParams.Started = (DateTime?)Temp.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    // ENDED is null for unfinished productions, so DBNull becomes a null DateTime?
                    // rather than being cast.
                    Temp = ProdSelGrid.GetCurrentFieldValue("ENDED");
                    if (Temp.Present)
                    {
                        if (Temp.Value != DBNull.Value)
                        {
                            RetParams.Ended = (DateTime?)Temp.Value;
                        }
                        else
                        {
                            RetParams.Ended = null;
                        }
                    }
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    Temp = ProdSelGrid.GetCurrentFieldValue("APPROVED");
                    if (Temp.Present)
                    {
                        // IsApproved is set from the current row on every selection.
                        RetParams.IsApproved = ((string)Temp.Value == "Y");
                    }
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    // This is the same location SetFilter restricts the grid to, so it matches the
                    // selected row.
                    RetParams.Location = Settings.Location;
                    // Cancelled is set to false only here. Cancel leaves it at whatever value the
                    // caller gave it.
                    RetParams.Cancelled = false;
                    this.Close();
                }
                catch (Exception xe)
                {
                    // On failure the window stays open so the user can pick again.
                    this.Invalidate();
                    ExceptionMessage.ShowError(xe, this.Title);
                }
            }
        }

        private void Cancel()
        {
            this.Close();
        }

        public void PushFocus()
        {
            ProdSelGrid.Focus();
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
            // Focus returns to the grid when Select kept the window open, for example on an empty
            // grid or a failed read.
            Select();
            PushFocus();
        }

        /// <summary>
        /// Reads the current row's ID and NAME and passes them to PropertyParams to read the row's
        /// properties. Errors are shown under the title "Error", and focus returns to the grid
        /// either way.
        /// </summary>
        private void Properties_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int ID = 0;
                string Name = "";
                FieldValue Temp;

                Temp = ProdSelGrid.GetCurrentFieldValue("ID");
                if (Temp.Present)
                    ID = (int)Temp.Value;
                else throw new DorlenoException(ErrorStrings.DataReadError);

                Temp = ProdSelGrid.GetCurrentFieldValue("NAME");
                if (Temp.Present)
                    Name = (string)Temp.Value;
                else throw new DorlenoException(ErrorStrings.DataReadError);

                PropertyParams Params = new PropertyParams("J", ID) { Name = Name };

                Params.ReadProperties();
            }
            catch (Exception xe)
            {
                ExceptionMessage.ShowError(xe, "Error");
            }
            PushFocus();
        }
    }
}
