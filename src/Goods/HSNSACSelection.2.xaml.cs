/*
 * A picker window over ONEX.HSNSAC that lists either goods or services, chosen by the SAC
 * checkbox. The caller supplies RetParams. Select writes the chosen code and sets Cancelled to
 * false before closing, while Cancel closes without touching RetParams. Filtering works through
 * named where clauses: TYPE is set by SetType, and NOTES is set or removed by Search; each change
 * resets the grid. Enter and Escape in the grid are routed through ProcessKey to Select and
 * Cancel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Goods
{
    public partial class HSNSACSelection : Window
    {
        /// <summary>
        /// Supplied by the caller before the window is shown; Select writes into it, so it must not
        /// be null when a row is chosen.
        /// </summary>
        public ReturnValue RetParams { get; set; }

        /// <summary>
        /// SetType does nothing until the grid is built in Window_Loaded, so Type_Checked events
        /// raised before then are ignored.
        /// </summary>
        private bool Started = false;

        public HSNSACSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();

                // Set only once the grid is built, so a failed setup leaves the type filter
                // unapplied and an invalid window still ignores Select.
                Started = true;
                SetType();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
        }

        public void StartGrid()
        {
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, HSNGrid)
            {
                DataType = DGridDataType.String,
                Header = "HSN/SAC",
                Footer = "",
                FieldName = "CODE",
                IsSortColumn = true
            };
            HSNGrid.Columns.Add(Column);

            // Maps TYPE to the icon names Goods or Service, and any other value to None.
            Column = new DGridColumn(DGridColumnType.IconBox, HSNGrid)
            {
                Header = "T",                                    
                Footer = "",
                ToolTip = "HSN Code or SAC",
                FieldName = "ICON",
                Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON",
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            HSNGrid.Columns.Add(Column);

            // Descriptions longer than 50 characters are cut to 47 characters plus "...". A
            // 60-character description shows as 50 characters, while one of 50 or fewer is shown
            // unchanged.
            Column = new DGridColumn(DGridColumnType.TextBox, HSNGrid)
            {
                DataType = DGridDataType.String,
                Header = "Description",
                Footer = "",
                FieldName = "DESCRIBED",
                Function = "CASE WHEN LEN(DESCRIPTION) > 50 THEN SUBSTRING(DESCRIPTION,1,47) + '...' ELSE DESCRIPTION END AS DESCRIBED",
                FillGrid = true
            };
            HSNGrid.Columns.Add(Column);

            // The full description under another name; GridAfterPaint reads it for the Description
            // box.
            Column = new DGridColumn(DGridColumnType.TextBox, HSNGrid)
            {
                DataType = DGridDataType.String,
                Header = "D",
                Footer = "",
                FieldName = "NOTES",
                Function = "DESCRIPTION AS NOTES",
                Hidden = true
            };
            HSNGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, HSNGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            HSNGrid.Columns.Add(Column);

            HSNGrid.BrowseData = new SQLBrowse(HSNGrid, ConnectionString.Database, "ONEX.HSNSAC");
            HSNGrid.AfterPaintAction = new DGridAfterPaintAction(GridAfterPaint);
            HSNGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            HSNGrid.Start();
        }
               
        private void SetType()
        {
            if (Started == true)
            {
                String Name = "TYPE";

                // The value is chosen from two fixed letters, so the SQL text is built only from
                // constants.
                String TypeWhere = "TYPE = '" + (SAC.IsChecked == true ? "S" : "G") + "'";
                HSNGrid.AddWhere(Name, TypeWhere);
                HSNGrid.Reset();

                PushFocus();
            }
        }

        public void GridAfterPaint(DGrid Grid)
        {
            try
            {
                String Text = "";
                FieldValue V = HSNGrid.GetCurrentFieldValue("NOTES");
                if (V.Present == true)
                {
                    Text = (String)V.Value;
                }
                Description.Text = Text;
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, this.Title);
            }
        }

        /// <summary>
        /// Returns true only for Enter and Escape, which tells the grid those keys were handled;
        /// every other key is left to the grid.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Processed = false;
            switch (Key)
            {
                case Key.Enter:
                    Select();
                    Processed = true;
                    break;

                case Key.Escape:
                    Cancel();
                    Processed = true;
                    break;
            }

            return (Processed);
        }

        private void Select()
        {
            // An invalidated window or an empty grid ignores Select, leaving RetParams unchanged.
            if (this.IsValid() == true && HSNGrid.HasRows())
            {
                try
                {
                    FieldValue CODE = HSNGrid.GetCurrentFieldValue("CODE");
                    if (CODE.Present == true)
                    {
                        RetParams.Code = (string)CODE.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    RetParams.Cancelled = false;

                    this.Close();
                }
                catch (Exception Ex)
                {
                    // A failed read marks the window invalid, so later Select calls do nothing and
                    // RetParams is not filled.
                    this.Invalidate();
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
        }

        /// <summary>
        /// Closes without setting RetParams.Cancelled, so it keeps the value the caller gave it.
        /// </summary>
        private void Cancel()
        {
            this.Close();
        }

        public void PushFocus()
        {
            HSNGrid.Focus();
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

        private void Search_Click(object sender, RoutedEventArgs e)
        {
            string Name = "NOTES";

            String WH = Notes.Text.Trim();
            if (WH.Length > 0)
            {
                // Single quotes are doubled before the text is embedded. An input of O'Neil gives
                // DESCRIPTION LIKE '%O''Neil%', matching the text anywhere in the description.
                String Where = "DESCRIPTION LIKE '%" + WH.Replace("'", "''") + "%'";
                HSNGrid.AddWhere(Name, Where);
            }
            else
            {
                // An empty or all-space search box drops the NOTES filter, so the list returns to
                // just the type filter.
                HSNGrid.RemoveWhere(Name, true);
            }
            HSNGrid.Reset();
            PushFocus();
        }

        private void Type_Checked(object sender, RoutedEventArgs e)
        {
            SetType();
        }
    }
}
