/*
 * Lists active consultants in a grid sorted by name and hands the chosen row's id and name back
 * through RetParams. On load it builds the columns and the SQL browse, then moves to RetParams.ID
 * when that is positive, so the caller fills RetParams before showing the window and reads it
 * after it closes. Enter, Escape and the buttons all end in Select or Cancel, and only a
 * successful Select writes RetParams.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PdfSharpCore.Pdf;
using PdfSharpCore.Drawing;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for ConsultantSelection.xaml
    /// </summary>
    public partial class ConsultantSelection : Window
    {
        /// <summary>
        /// Used both ways: ID picks the starting row on load, and Select overwrites ID, Name and
        /// Cancelled. Cancel leaves it as the caller set it.
        /// </summary>
        public ReturnValue RetParams;
        public ConsultantSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Title and button text take the configured delivery term, so if Delivery were
                // "Consultant" the title would read "Select Consultant".
                Title = "Select " + Settings.Global.Delivery;
                NewCon.Content = "New " + Settings.Global.Delivery;
                StartGrid();

                //Load Consultant.
                if (RetParams.ID > 0)
                {
                    // Only a positive ID moves the grid, and it is passed as text, so 42 becomes
                    // "42". Zero or a negative ID leaves the grid at its starting row.
                    ConsultantGrid.RepositionNew(RetParams.ID.ToString());
                }

            }
            catch (Exception ex)
            {
                // Invalidate runs before the message, and Select only proceeds while IsValid
                // holds.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            
            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn Col;

            //Set the Name Column
            Col = new DGridColumn(DGridColumnType.TextBox, ConsultantGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Name";
            Col.Footer = "";
            Col.FieldName = "NAME";
            Col.FillGrid = true;
            Col.IsSortColumn = true;
            ConsultantGrid.Columns.Add(Col);

            //Set the Profession Column
            Col = new DGridColumn(DGridColumnType.TextBox, ConsultantGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Profession";
            Col.Footer = "";
            Col.FieldName = "PROFESSION";
            ConsultantGrid.Columns.Add(Col);

            //Set the Id Column.
            Col = new DGridColumn(DGridColumnType.TextBox, ConsultantGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            // Hidden from view but still the primary key, and Select reads it through
            // GetCurrentFieldValue.
            Col.IsPrimaryKey = true;
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            ConsultantGrid.Columns.Add(Col);

            // Routes grid keystrokes here. ProcessKey returns true when it handled the key.
            ConsultantGrid.ProcessKey = new DGridProcessKey(ProcessKey);


            // The browse is limited to rows with ACTIVE = 'Y', and the filter is passed under the
            // CFILTER key.
            string Filter = "ACTIVE = 'Y'";

            Dictionary<string, string> Params = new Dictionary<string, string>();
            Params.Add("CFILTER", Filter);

            ConsultantGrid.BrowseData = new SQLBrowse(ConsultantGrid, ConnectionString.Database, "ONEX.CONSULTANT", null, Params);
            ConsultantGrid.Start();
        }

        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool KeyProcessed = false;

            switch (Key)
            {
                case Key.Enter:
                    Select();
                    KeyProcessed = true;
                    break;

                case Key.Escape:
                    Cancel();
                    KeyProcessed = true;
                    break;
            }

            // Keys other than Enter and Escape return false and are left to the grid.
            return KeyProcessed;
        }

        private void Select()
        {
            if (this.IsValid())
            {
                // On an empty grid Select does nothing and the window stays open.
                if (ConsultantGrid.HasRows())
                {
                    try
                    {
                        // ID is read and stored before NAME, so if NAME is missing the exception
                        // leaves RetParams with the new ID and the old name.
                        FieldValue Field = ConsultantGrid.GetCurrentFieldValue("ID");

                        if (Field.Present)
                            RetParams.ID = (int)Field.Value;
                        else
                            throw (new DorlenoException(ErrorStrings.DataReadError));

                        Field = ConsultantGrid.GetCurrentFieldValue("NAME");

                        if (Field.Present)
                            RetParams.Name = (string)Field.Value;
                        else
                            throw (new DorlenoException(ErrorStrings.DataReadError));

                        // Cancelled is cleared only after both values are stored, just before
                        // closing.
                        RetParams.Cancelled = false;
                        this.Close();
                    }
                    catch (Exception ex)
                    {
                        this.Invalidate();
                        ExceptionMessage.ShowError(ex, Title);
                    }
                }
            }
        }

        private void Cancel()
        {
            this.Close();
        }

        public void PushFocus()
        {
            //Set focus
            ConsultantGrid.Focus();
        }

        #region Button Clicks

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
            // Focus returns to the grid, which matters when Select did not close the window.
            PushFocus();
        }

        private void New_Consultant_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //Popup new consultant window.
                var Win = new Consultants();
                Win.Owner = this;
                Win.ShowDialog();

                // A positive LastID is selected in the grid. Otherwise the grid is only refreshed
                // at its current position.
                if (Win.LastID > 0)
                {
                    ConsultantGrid.RepositionNew(Win.LastID.ToString());
                }
                else
                {
                    ConsultantGrid.RepositionRefresh();
                }

            }
            catch (Exception ex)
            {
                // Unlike the load and select handlers, this one does not call Invalidate, so
                // Select stays available after this error.
                ExceptionMessage.ShowError(ex, "Error");
            }

            PushFocus();
        }


        #endregion Button Clicks
    }
}
