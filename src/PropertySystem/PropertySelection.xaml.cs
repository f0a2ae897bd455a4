/*
 * Browses the ONEX.PROPERTY table in a grid so the user can pick one property, returning its ID
 * and name in RetParams. Window_Loaded defines the columns and starts the grid through StartGrid,
 * then moves to RetParams.ID when one was passed in. Enter and the Select button go through
 * Select; Escape, the close and Cancel buttons go through Cancel. RetParams.Cancelled is set false
 * only by a successful Select, so a cancel leaves the caller's value in place. NewProperty_Click
 * opens PropertySet and then repositions or refreshes the grid.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;

namespace Dorleno.PropertySystem
{
    public partial class PropertySelection : Window
    {
        // ********** Properties ********** //

        public ReturnValue RetParams { get; set; }
        
        // ********** Class Constructor ********** //

        public PropertySelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        // ********** Private Methods ********** //

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();

                // An ID of 0 or less means no preselection; otherwise the grid finds the row by
                // the ID column value as text.
                if (RetParams.ID > 0 )
                {
                    PropertyGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }

            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn C;

            // Columns are added in display order; NAME is the sort column and takes the spare
            // width.
            C = new DGridColumn(DGridColumnType.TextBox, PropertyGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Property";
            C.Footer = "";
            C.FieldName = "NAME";
            C.IsSortColumn = true;
            C.FillGrid = true;
            PropertyGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, PropertyGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Type";
            C.Footer = "";
            C.FieldName = "TYPE";
            // TYPE values are passed through Lists.GetPropertyType before they are shown.
            C.CoerceString = Lists.GetPropertyType;
            PropertyGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, PropertyGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Description";
            C.Footer = "";
            C.FieldName = "DESCRIPTION";
            PropertyGrid.Columns.Add(C);

            // ID is hidden but marked as primary key; Select reads it, and RepositionNew locates
            // rows by it.
            C = new DGridColumn(DGridColumnType.TextBox, PropertyGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "ID";
            C.Footer = "";
            C.FieldName = "ID";
            C.IsPrimaryKey = true;
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            PropertyGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, PropertyGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "D";
            C.Footer = "";
            C.FieldName = "DECIMALS";
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            PropertyGrid.Columns.Add(C);

            // Start is called last, once the columns, the key handler and the data source are in
            // place.
            PropertyGrid.ProcessKey = ProcessKey;
            PropertyGrid.BrowseData = new SQLBrowse(PropertyGrid, ConnectionString.Database, "ONEX.PROPERTY");

            PropertyGrid.Start();
        }

        /// <summary>
        /// Returns true only for Enter and Escape, which it handles itself; every other key is
        /// reported as unprocessed and left to the grid.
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

            return Processed;
        }

        private void Select()
        {
            // Does nothing when the window is invalid or the grid has no rows.
            if (this.IsValid() && PropertyGrid.HasRows() == true)
            {
                try
                {
                    FieldValue fieldvalue;

                    fieldvalue = PropertyGrid.GetCurrentFieldValue("ID");

                    if (fieldvalue.Present)
                    {
                        RetParams.ID = (int)fieldvalue.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // If NAME turns out to be missing, RetParams.ID has already been overwritten
                    // with the current row's ID.
                    fieldvalue = PropertyGrid.GetCurrentFieldValue("NAME");

                    if (fieldvalue.Present)
                    {
                        RetParams.Name = (string)fieldvalue.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // The window closes only on this path, after both values have been read.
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
            PropertyGrid.Focus();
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

        private void NewProperty_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PropertySet PSet = new PropertySet();

                PSet.Owner = this;
                PSet.ShowDialog();

                // A positive LastID means a property was added, and the grid moves to it;
                // otherwise RepositionRefresh is called.
                if (PSet.LastID > 0)
                {
                    PropertyGrid.RepositionNew(PSet.LastID.ToString());
                }
                else
                {
                    PropertyGrid.RepositionRefresh();
                }
           }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }

            PushFocus();
        }
    }
}
