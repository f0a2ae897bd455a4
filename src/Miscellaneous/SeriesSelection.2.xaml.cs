/*
 * Lets the user pick a series from a grid over ONEX.SERIES and hands the choice back through
 * RetParams, which the caller must set before the window loads. On load the grid is built and,
 * when RetParams.ID is positive, placed on that series. Enter or the Select button copies the
 * current row's ID and name into RetParams, clears Cancelled and closes. Escape, Cancel and the
 * close control close without touching RetParams. A nested Series window lets the user maintain
 * series, after which the grid is repositioned or refreshed.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Data.SqlClient;

namespace Dorleno.Miscellaneous
{
    public partial class SeriesSelection : Window
    {
        public ReturnValue              RetParams { get; set; }
        
        public SeriesSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) 
        {
            try
            {
                StartGrid();
                // A preset ID above 0 preselects that series; 0 or less leaves the grid at its
                // default position.
                if(RetParams.ID > 0)
                  SeriesGrid.RepositionNew(RetParams.ID.ToString());
            }
            catch(Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            PushFocus();
        }

        public void StartGrid()
        {
          DGridColumn Col;
          Col = new DGridColumn(DGridColumnType.TextBox, SeriesGrid);
          Col.DataType = DGridDataType.String;
          Col.Header = "Name";
          Col.Footer = "";
          Col.FieldName = "LEGALNAME";
          Col.IsSortColumn = true;
          Col.Width = 360; 
          SeriesGrid.Columns.Add(Col);
          
          Col = new DGridColumn(DGridColumnType.TextBox, SeriesGrid);
          Col.DataType = DGridDataType.Integer;
          Col.Header = "ID";
          Col.Footer = "";
          Col.FieldName = "ID";
          Col.IsPrimaryKey = true;
          Col.Hidden = true; 
          Col.HorizontalContentAlignment = HorizontalAlignment.Right;
          SeriesGrid.Columns.Add(Col);

          // The grid calls this on key presses; Enter and Escape are consumed, and every other key
          // returns false so the grid handles it.
          SeriesGrid.ProcessKey = ProcessKey; 

          SeriesGrid.BrowseData = new SQLBrowse(SeriesGrid, ConnectionString.Database,
            "ONEX.SERIES"); 

          SeriesGrid.Start();
        }

        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Handled = false;
            switch(Key)
            {
                case Key.Enter:
                    Select();
                    Handled = true;
                break;
                case Key.Escape:
                    Cancel();
                    Handled = true;
                break;
            }
            return Handled;
        }

        private void Select()
        {
            if(this.IsValid() && SeriesGrid.HasRows())
            {
                try
                {
                    FieldValue ID = SeriesGrid.GetCurrentFieldValue("ID");
                    if(ID.Present)
                      RetParams.ID = (int)ID.Value;
                    else
                      throw new DorlenoException(ErrorStrings.DataReadError);

                    // The ID variable is reused to read the name column. Both reads must succeed,
                    // or DataReadError is shown and the window stays open.
                    ID = SeriesGrid.GetCurrentFieldValue("LEGALNAME");
                    if(ID.Present)
                      RetParams.Name = (string)ID.Value;
                    else
                      throw new DorlenoException(ErrorStrings.DataReadError);

                    // Cancelled is set to false only here, so a caller sees Cancelled unchanged
                    // when the window is closed any other way.
                    RetParams.Cancelled = false;
                    this.Close();
                }
                catch(Exception Ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }

        }

        private void Cancel()
        {
            this.Close();
        }

        public void PushFocus()
        {
            SeriesGrid.Focus();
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

        private void New_Series_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Series NewSeries = new Series();
                NewSeries.Owner = this;
                NewSeries.ShowDialog();
                // LastID is above 0 only when a series was added in that window; otherwise a
                // refresh picks up any edits or deletions made there.
                if(NewSeries.LastID > 0)
                {//  Update Grid accordingly
                  SeriesGrid.RepositionNew(NewSeries.LastID.ToString()); 
                }
                else
                {//  Update Grid accordingly
                  SeriesGrid.RepositionRefresh(); 
                }
            }
            catch(Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            PushFocus();
        }
    }
}
