/*
 * A modal picker that lists the active tills at the location held in Settings and returns the
 * chosen till's ID, name and location through RetParams. When the window loads, StartGrid defines
 * the columns and the SQL browse source, starts the grid, and then SetFilter limits and reloads
 * the rows. If the caller passed a positive ID, the grid moves to that row. Enter or the Select
 * button copy the current row into RetParams and close the window, while Escape or either close
 * button only close it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
 
namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for TillSelection.xaml
    /// </summary>
    public partial class TillSelection : Window
    {
        /// <summary>
        /// Caller-supplied object that carries both the input (the ID of the till to preselect) and
        /// the output (ID, Name, Location, Cancelled). It must be assigned before the window loads,
        /// because Window_Loaded reads its ID.
        /// </summary>
        public ReturnValue RetParams;

        public TillSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();

                // Only a positive ID moves the grid. Zero or a negative value leaves the grid on
                // whatever row it shows after the reset.
                if (RetParams.ID > 0)
                {
                    TillSelGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception Ex)
            {
                // Marks the window invalid so that later Select calls fail their
                // WinExtension.IsValid check and do nothing after a failed start.
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(Ex, this.Title);
            }

            // Runs even after an error, so keys reach the grid and Enter and Escape still pass
            // through ProcessKey.
            PushFocus();
        }

        public void StartGrid()
        {
            // Columns are added in display order before Start. Only NAME is visible and sorted,
            // while LOCATION and ID stay hidden but are still read by Select, and ID is the key
            // that RepositionNew matches.
            DGridColumn Col;

            Col = new DGridColumn(DGridColumnType.TextBox, TillSelGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Name";
            Col.Footer = "";
            Col.FieldName = "NAME";
            Col.FillGrid = true;
            Col.IsSortColumn = true;
            TillSelGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, TillSelGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "L";
            Col.Footer = "";
            Col.FieldName = "LOCATION";
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            TillSelGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, TillSelGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            Col.IsPrimaryKey = true;
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            TillSelGrid.Columns.Add(Col);

            // Routes the grid's key handling to this window so that Enter selects and Escape
            // cancels.
            TillSelGrid.ProcessKey = ProcessKey;

            TillSelGrid.BrowseData = new SQLBrowse(TillSelGrid, ConnectionString.Database, "ONEX.TILL", null, null);

            TillSelGrid.Start();

            // The filter is applied after Start, and SetFilter resets the grid so the rows reload
            // with the where clause.
            SetFilter();
        }

        public void SetFilter()
        {
            string F;

            // Only tills flagged 'Y' at the settings location are listed. For example, location 3
            // gives "ACTIVE = 'Y' AND LOCATION = 3".
            F = "ACTIVE = 'Y' AND LOCATION = " + Settings.Location.ToString();

            TillSelGrid.AddWhere("FILTER", F);
            TillSelGrid.Reset();

            PushFocus();
        }

        /// <summary>
        /// Returns true for Enter and Escape to mark them as handled, and false for any other key.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Retv = false;

            switch (Key)
            {
                case Key.Enter:
                    Select();
                    Retv = true;
                    break;
                case Key.Escape:
                    Cancel();
                    Retv = true;
                    break;
            }

            return Retv;
        }

        /// <summary>
        /// Reads ID, NAME and LOCATION in that order and throws DataReadError at the first missing
        /// one. Fields read before the failure are already written to RetParams, the window is
        /// invalidated and stays open, and Cancelled is cleared only when all three fields are
        /// read.
        /// </summary>
        private void Select()
        {
            if (WinExtension.IsValid(this) && TillSelGrid.HasRows())
            {
                try
                {
                    FieldValue FV = TillSelGrid.GetCurrentFieldValue("ID");

                    if (FV.Present)
                    {
                        RetParams.ID = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FV = TillSelGrid.GetCurrentFieldValue("NAME");

                    if (FV.Present)
                    {
                        RetParams.Name = (string)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FV = TillSelGrid.GetCurrentFieldValue("LOCATION");

                    if (FV.Present)
                    {
                        RetParams.Location = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    RetParams.Cancelled = false;
                    Close();
                }
                catch (Exception Ex)
                {
                    WinExtension.Invalidate(this);
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
        }

        /// <summary>
        /// Closes without writing RetParams, so the caller sees whatever Cancelled value the object
        /// already held.
        /// </summary>
        private void Cancel()
        {
            Close();
        }

        public void PushFocus()
        {
            TillSelGrid.Focus();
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
            // Returns focus to the grid when Select did not close the window, for example after an
            // error.
            PushFocus();
        }
    }
}
