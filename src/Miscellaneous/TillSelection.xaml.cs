/*
 * Lets the user pick an active till of the settings location and hands the choice back through
 * RetParams, a ReturnValue the caller supplies and reads after the dialog closes. The grid lists
 * till names with hidden location and ID columns and opens on the till whose ID was passed in.
 * Enter and Escape go through ProcessKey to the same select and cancel paths as the buttons.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Data.SqlTypes;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;
using System.Timers;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for TillSelection.xaml
    /// </summary>
    public partial class TillSelection : Window
    {
        /// <summary>
        /// Shared with the caller and must be set before the window loads; Window_Loaded reads its
        /// ID, and Select writes ID, Name and Location into it.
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
                // An ID of 0 or less means no earlier choice, so the grid keeps its first row.
                if (RetParams.ID > 0)
                {
                    TillSelGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            PushFocus();
        }

        public void StartGrid()
        {

            DGridColumn DGC = new DGridColumn(DGridColumnType.TextBox, TillSelGrid);
            DGC.DataType = DGridDataType.String;
            DGC.Header = "Name";
            DGC.Footer = "";
            DGC.FieldName = "NAME";
            DGC.FillGrid = true;
            DGC.IsSortColumn = true;
            TillSelGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.TextBox, TillSelGrid);
            DGC.DataType = DGridDataType.Integer;
            DGC.Header = "L";
            DGC.Footer = "";
            DGC.FieldName = "LOCATION";
            DGC.Hidden = true;
            DGC.HorizontalContentAlignment = HorizontalAlignment.Right;
            TillSelGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.TextBox, TillSelGrid);
            DGC.DataType = DGridDataType.Integer;
            DGC.Header = "ID";
            DGC.Footer = "";
            DGC.FieldName = "ID";
            DGC.IsPrimaryKey = true;
            DGC.Hidden = true;
            DGC.HorizontalContentAlignment = HorizontalAlignment.Right;
            TillSelGrid.Columns.Add(DGC);

            TillSelGrid.ProcessKey = delegate(DGrid Grid, Key Key)
            {
                return ProcessKey(Grid, Key);
            };
            
            TillSelGrid.BrowseData = new SQLBrowse(TillSelGrid, ConnectionString.Database, "ONEX.TILL", null, null);
            TillSelGrid.Start();
            SetFilter();
        }

        public void SetFilter()
        {
            // The list uses the global Settings.Location, not any location from RetParams, and
            // shows only tills marked "Y", e.g. location 2 gives "ACTIVE = 'Y' AND LOCATION = 2".
            string Where = "ACTIVE = 'Y' AND LOCATION = " + Settings.Location.ToString();
            TillSelGrid.AddWhere("FILTER", Where);
            TillSelGrid.Reset();
            PushFocus();
        }

        /// <summary>
        /// Returns true for Enter and Escape to mark the key as handled by the dialog; other keys
        /// return false.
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
                default:
                    break;
            }
            return Processed;
        }

        /// <summary>
        /// Copies ID, NAME and LOCATION of the highlighted row into RetParams and closes; Cancelled
        /// is cleared only after all three are read, so a missing value shows an error and leaves
        /// the dialog open. Closing through Cancel never touches RetParams.
        /// </summary>
        private void Select()
        {
            if (this.IsValid() && TillSelGrid.HasRows())
            {
                try
                {
                    FieldValue F = TillSelGrid.GetCurrentFieldValue("ID");
                    if(F.Present)
                    {
                        RetParams.ID = (int)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    F = TillSelGrid.GetCurrentFieldValue("NAME");
                    if (F.Present)
                    {
                        RetParams.Name = (string)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    F = TillSelGrid.GetCurrentFieldValue("LOCATION");
                    if (F.Present)
                    {
                        RetParams.Location = (int)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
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

        private void Cancel()
        {
            this.Close();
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
            // Select may have closed the window; focus goes back to the grid for the case where
            // nothing was selected.
            Select();
            PushFocus();
        }
    }
}
