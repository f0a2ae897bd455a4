/*
 * Lets the user pick one city from a grid of cities and hands the choice back through RetParams. A
 * state picker and a region picker can narrow the grid. The caller fills RetParams before the
 * window loads. Window_Loaded presets the region from it, builds the grid, and moves to the
 * caller's current city. The two pickers exclude each other: changing one clears the other and
 * rebuilds the grid's filter. Enter or the Select button writes the current row's ID and name into
 * RetParams and clears Cancelled, while Escape or Cancel closes without touching RetParams.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.SalesTeam
{
    /// <summary>
    /// Interaction logic for CitySelection.xaml
    /// </summary>
    public partial class CitySelection : Window
    {
        /// <summary>
        /// Shared with the caller, so the caller must set it before the window loads. Region and ID
        /// are read on load, and ID, Name and Cancelled are written on a successful selection.
        /// </summary>
        public ReturnValue RetParams { get; set; }
        //-----------------------------------------------------------------------
        private bool Started = false;
        //-----------------------------------------------------------------------
        public CitySelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        //-----------------------------------------------------------------------
        //-----------------------------------------------------------------------
        // Windows Functions
        //-----------------------------------------------------------------------
        //-----------------------------------------------------------------------
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A region of 0 or less means none was requested, and the region picker stays
                // unset.
                if (RetParams.Region > 0)
                {
                    CityRegion.ID = RetParams.Region;
                    CityRegion.ReadData();
                }
                // The grid is built after the region is loaded, so the CityFilter call at the end
                // of StartGrid already includes that region in its first condition.
                StartGrid();
                if (RetParams.ID > 0)
                {
                    // Done only after StartGrid, so the grid has its columns, data source and
                    // filter before it is asked to reposition on the caller's ID.
                    CitySGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception ex)
            {
                // On failure the window is invalidated before the error is shown, and Select
                // checks IsValid() before acting.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            PushFocus();
            // Set last so that change events raised while the region was loaded did nothing.
            Started = true;
        }
        //-----------------------------------------------------------------------
        public void StartGrid()
        {
            DGridColumn Column;
            //---------------------------------------------------
            Column = new DGridColumn(DGridColumnType.TextBox, CitySGrid);

            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.Width = 300;
            Column.FillGrid = true;
            CitySGrid.Columns.Add(Column);
            //---------------------------------------------------
            Column = new DGridColumn(DGridColumnType.TextBox, CitySGrid);

            Column.DataType = DGridDataType.String;
            Column.Header = "Region";
            Column.Footer = "";
            Column.FieldName = "RGNAME";
            // The alias after AS equals FieldName, so the computed region name is listed as
            // RGNAME; keep the two in step when editing either.
            Column.Function = "ONEX.S_GETREGION(REGION) AS RGNAME";
            CitySGrid.Columns.Add(Column);
            //---------------------------------------------------
            Column = new DGridColumn(DGridColumnType.TextBox, CitySGrid);

            Column.DataType = DGridDataType.String;
            Column.Header = "State";
            Column.ToolTip = "State or Province";
            Column.Footer = "";
            Column.FieldName = "SNAME";
            Column.Function = "ONEX.GETSTATE(STATE) AS SNAME";
            CitySGrid.Columns.Add(Column);
            //----------------------------------------------------
            Column = new DGridColumn(DGridColumnType.TextBox, CitySGrid);

            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            // Hidden key column. Select reads its value by the name "ID", so the field name must
            // stay as it is.
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            CitySGrid.Columns.Add(Column);
            //---------------------------------------------------
            CitySGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            CitySGrid.BrowseData = new SQLBrowse(CitySGrid, ConnectionString.Database,
                "ONEX.S_CITY", null, null);
            CitySGrid.Start();
            // Applies the initial state and region filter right after Start.
            CityFilter();
        }
        //-----------------------------------------------------------------------
        public void CityFilter()
        {
            // Builds a condition from whichever pickers have a positive ID. For example, state 3
            // and region 7 give "STATE = 3 AND REGION = 7", and state 3 alone gives "STATE = 3".
            string Condition = "";
            if (State.ID > 0)
            {
                Condition = "STATE = " + State.ID.ToString();
            }
            if (CityRegion.ID > 0)
            {
                if (!string.IsNullOrEmpty(Condition))
                {
                    Condition += " AND ";
                }
                Condition += "REGION = " + CityRegion.ID.ToString();
            }
            if (!string.IsNullOrEmpty(Condition))
            {
                // Both branches use the same "CT" key. With no picker set, that key is removed and
                // no state or region condition remains.
                CitySGrid.AddWhere("CT", Condition);
            }
            else
            {
                CitySGrid.RemoveWhere("CT", true);
            }
            // Reset follows every filter change, whether the condition was added or removed.
            CitySGrid.Reset();
            PushFocus();
        }
        //-----------------------------------------------------------------------
        private void State_Changed(object sender, RoutedEventArgs e)
        {
            if (Started == true)
            {
                // Started is cleared while the region picker is reset, so the change this causes
                // is ignored instead of re-entering here. The filter is then rebuilt once with the
                // state alone.
                Started = false;
                CityRegion.ResetData();
                Started = true;
                CityFilter();
            }
        }
        //-----------------------------------------------------------------------
        private void Region_Changed(object sender, RoutedEventArgs e)
        {
            if (Started == true)
            {
                // Mirror of State_Changed: the state is cleared, so only the region filters.
                Started = false;
                State.ResetData();
                Started = true;
                CityFilter();
            }
        }
        //-----------------------------------------------------------------------
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Return = false;
            // Only Enter and Escape are acted on and return true; every other key returns false.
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
        //-----------------------------------------------------------------------
        private void Select()
        {
            // Nothing happens unless the window is valid and the grid has at least one row.
            if (this.IsValid() && CitySGrid.HasRows())
            {
                try
                {
                    FieldValue IDValue = CitySGrid.GetCurrentFieldValue("ID");
                    // A missing ID or name throws DataReadError before Cancelled is cleared. The
                    // error is shown and the window stays open.
                    if (IDValue.Present == true)
                    {
                        RetParams.ID = (System.Int32)IDValue.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    IDValue = CitySGrid.GetCurrentFieldValue("NAME");
                    if (IDValue.Present == true)
                    {
                        RetParams.Name = (string)IDValue.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    // Cleared only after both values are read. Cancel never sets it, so on Escape
                    // the caller sees whatever value it stored there.
                    RetParams.Cancelled = false;
                    this.Close();
                }
                catch (Exception ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
        }
        //-----------------------------------------------------------------------
        private void Cancel()
        {
            this.Close();
        }
        //-----------------------------------------------------------------------
        public void PushFocus()
        {
            CitySGrid.Focus();
        }
        //-----------------------------------------------------------------------
        // Button Events
        //-----------------------------------------------------------------------
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }
        //-----------------------------------------------------------------------
        private void Select_Click(object sender, RoutedEventArgs e)
        {
            Select();
            // Focus returns to the grid when Select did not close the window, for example with no
            // rows or after a read error.
            PushFocus();
        }
        //-----------------------------------------------------------------------
    }
    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
}
