/*
 * Picker window over ONEX.UNIT, with the same columns as the Unit window. RetParams brings in an
 * ID to start on and carries back the chosen ID and UNIT text. Enter or Select fills RetParams,
 * clears Cancelled and closes the window. Escape and Cancel just close it. New Unit opens the Unit
 * window with AutoSelect taken from Settings.AutoSelect, calls MeasurementUnit.RebuildUnits and
 * moves the grid to any newly created unit. If auto-select is on, it then selects that unit, so
 * one new-unit action can close both windows.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Goods
{
    public partial class UnitSelection : Window
    {
        public ReturnValue RetParams { get; set; }

        public UnitSelection()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The New Unit button is shown only when Settings.Global.NoOpenDocuments is true. This
            // runs before the try block, so it applies even if the grid fails to start.
            if (!Settings.Global.NoOpenDocuments)
                NewUnit.Visibility = Visibility.Collapsed;

            try
            {
                StartGrid();

                // Only an ID > 0 moves the grid. Otherwise the grid keeps the position Start gave
                // it.
                if (RetParams.ID > 0)
                    UnitGrid.RepositionNew(RetParams.ID.ToString());
            }
            catch (Exception Excep)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Excep, this.Title);
            }

            PushFocus();
        }

        public void StartGrid()
        {
            // Add columns

            DGridColumn Col = new(DGridColumnType.TextBox, UnitGrid);
            {
                Col.DataType = DGridDataType.String;
                Col.Header = "Unit";
                Col.Footer = "";
                Col.FieldName = "UNIT";
                Col.FillGrid = true;
                Col.IsSortColumn = true;

                UnitGrid.Columns.Add(Col);
            }

            Col = new DGridColumn(DGridColumnType.TextBox, UnitGrid);
            {
                Col.DataType = DGridDataType.String;
                Col.Header = "Division";
                Col.Footer = "";
                Col.FieldName = "DIVISION";

                UnitGrid.Columns.Add(Col);
            }

            Col = new DGridColumn(DGridColumnType.TextBox, UnitGrid);
            {
                Col.DataType = DGridDataType.Decimal;
                Col.Header = "Conversion";
                Col.Footer = "";
                Col.ToolTip = "Conversion Factor";
                Col.FieldName = "CONVERSION";
                Col.FormatString = "F3";
                Col.HorizontalContentAlignment = HorizontalAlignment.Center;

                UnitGrid.Columns.Add(Col);
            }

            Col = new(DGridColumnType.TextBox, UnitGrid);
            {
                Col.DataType = DGridDataType.Integer;
                Col.Header = "ID";
                Col.Footer = "";
                Col.FieldName = "ID";
                Col.IsPrimaryKey = true;
                Col.Hidden = true;
                Col.HorizontalContentAlignment = HorizontalAlignment.Center;

                UnitGrid.Columns.Add(Col);
            }

            // Details Grid Properties

            UnitGrid.ProcessKey = new DGridProcessKey(ProcessKey);

            UnitGrid.BrowseData = new SQLBrowse(UnitGrid, ConnectionString.Database, "ONEX.UNIT");

            UnitGrid.Start();
        }

        // Key

        public bool ProcessKey(DGrid Grid, Key Key)
        {
            // Returns true only for Enter and Escape, and false for every other key.
            bool Done = false;
            switch (Key)
            {
                case Key.Enter:
                    Select();
                    Done = true;
                    break;
                case Key.Escape:
                    Cancel();
                    Done = true;
                    break;
            }
            return Done;
        }

        // Select
        private void Select()
        {
            // On an invalid window or an empty grid nothing happens, and the window stays open.
            if (this.IsValid() && UnitGrid.HasRows())
            {
                try
                {
                    FieldValue FldVlu = UnitGrid.GetCurrentFieldValue("ID");

                    // The ID is stored before UNIT is read. A missing UNIT therefore leaves a
                    // changed ID with Cancelled not cleared.
                    if (FldVlu.Present)
                        RetParams.ID = (int)FldVlu.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

					FldVlu = UnitGrid.GetCurrentFieldValue("UNIT");

					if (FldVlu.Present)
						RetParams.Name = (string)FldVlu.Value;
					else
						throw new DorlenoException(ErrorStrings.DataReadError);

                    // Cleared only once both values are in RetParams.
                    RetParams.Cancelled = false;

                    this.Close();
                }
                catch (Exception Excep)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(Excep, this.Title);
                }
            }
        }

        // Cancel
        private void Cancel()
        {
            // Leaves RetParams untouched, so Cancelled keeps the value the caller set.
            this.Close();
        }

        // PushFocus
        public void PushFocus()
        {
            UnitGrid.Focus();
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
            PushFocus();
        }

        private void New_Unit_Click(object sender, RoutedEventArgs e)
        {
            try 
            {
                Unit UN = new()
                {
                    AutoSelect = Settings.AutoSelect,
                    Owner = this
                };
                
                UN.ShowDialog();

                // Called after the dialog closes in every case, including when no unit was
                // created.
                MeasurementUnit.RebuildUnits();

                // Example: if the Unit window created ID 42, the grid moves to "42" and
                // TrySelect(42) may pick it. With LastID 0, the grid is only refreshed.
                if (UN.LastID > 0)
                {
                    UnitGrid.RepositionNew(UN.LastID.ToString());
                    TrySelect(UN.LastID);
                }
                else 
                    UnitGrid.RepositionRefresh();
            }
            catch (Exception Excep)
            {
                ExceptionMessage.ShowError(Excep, "Error");
            }

            PushFocus();
        }

        //TrySelect
        public void TrySelect(int ID)
        {
            // Checks Settings.AutoSelect, the same flag that was passed to the Unit window, so
            // both windows act on one setting.
            if (Settings.AutoSelect && this.IsValid() && UnitGrid.HasRows())
            {
                try
                {
                    FieldValue FldVlu = UnitGrid.GetCurrentFieldValue("ID");
                    if (FldVlu.Present)
                    {
                        // Select runs only when the repositioned grid really is on the new unit.
                        // It then fills RetParams and closes this window as well.
                        if ((int)FldVlu.Value == ID)
                            Select();
                    }
                }
                catch (Exception Excep)
                {
                    ExceptionMessage.ShowError(Excep, this.Title);
                }
            }
        }
    }
}
