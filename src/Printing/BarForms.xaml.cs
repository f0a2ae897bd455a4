/*
 * Shows the barcode label print layouts in a browse grid read from ONEX.PRINTFORM. Staff can add
 * or edit a layout through the NewEditBarForm dialog, or delete one through a stored procedure.
 * Each button handler reads the current row's ID from the grid and passes it in an IOParams object
 * that the dialog fills in. The grid is repositioned only when the dialog sets Done or the delete
 * succeeded. Every handler ends by returning focus to the grid so keyboard use can continue.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Printing
{
    public partial class BarForms : Window 
    {
        public BarForms()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);   
        }
        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
            }
            catch (Exception ex)
            {
                // If grid setup fails, the error is shown and the window is invalidated; the New,
                // Edit and Delete handlers all test IsValid before they act.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            PushFocus();
        }    
        
        public void StartGrid()
        {
            DGridColumn Col;

            // NAME is the visible column and is used for sorting and filling the width. ID is
            // hidden but marked as primary key, so the grid can read it for the current row and
            // reposition by it.
            Col = new DGridColumn(DGridColumnType.TextBox, BarcodeGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Name";
            Col.Footer = "";
            Col.FieldName = "NAME";
            Col.IsSortColumn = true;
            Col.FillGrid = true;
            BarcodeGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, BarcodeGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            Col.IsPrimaryKey = true;
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            BarcodeGrid.Columns.Add(Col);

            // Under the key "BF" the browse receives a filter fragment that limits the rows to
            // those whose REPORT is 'R'.
            Dictionary<string, string> P = new()
            {
                { "BF", "REPORT = 'R'" }
            };

            BarcodeGrid.BrowseData = new SQLBrowse(BarcodeGrid, ConnectionString.Database, "ONEX.PRINTFORM", null, P);

            BarcodeGrid.Start();
        }
        
        private void PushFocus()
        {
            BarcodeGrid.Focus();
        }
        
        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    // The dialog gets an empty IOParams. When it sets Done, the new record's ID
                    // left in P.ID is turned into a string and used to move the grid onto the new
                    // row.
                    IOParams P = new();

                    NewEditBarForm Form = new()
                    {
                        Params = P,
                        Owner = this
                    };

                    Form.ShowDialog();

                    if (P.Done)
                    {
                        BarcodeGrid.RepositionNew(P.ID.ToString());
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            PushFocus();
        }
        
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if(BarcodeGrid.HasRows())
                {
                    try
                    {
                        IOParams P = new();

                        // Present tells whether the ID could be read. A missing value is raised as
                        // a read error and shown by the catch below, instead of opening the dialog
                        // with no ID.
                        var V = BarcodeGrid.GetCurrentFieldValue("ID");

                        if (V.Present)
                        {
                            // The dialog receives the existing ID so that it edits that layout
                            // rather than creating one; on Done the grid is refreshed in place.
                            P.ID = (int)V.Value;

                            NewEditBarForm Form = new()
                            {
                                Params = P,
                                Owner = this
                            };

                            Form.ShowDialog();

                            if (P.Done)
                            {
                                BarcodeGrid.RepositionRefresh();
                            }
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, this.Title);
                    }
                }
            }
            PushFocus();
        }    
        
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
        
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (BarcodeGrid.HasRows())
                {
                    var V = BarcodeGrid.GetCurrentFieldValue("ID");
                    var N = BarcodeGrid.GetCurrentFieldValue("NAME");

                    // The ID is needed for the call and NAME for the confirmation text, so both
                    // must be present; otherwise the click does nothing.
                    if (V.Present && N.Present)
                    {
                        if (MessageBox.Show((string)N.Value + "\nAre you sure you want to delete this ?", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            // ER stays NoError unless the catch stores the result of showing the
                            // error, and the grid drops the row only while it is still NoError.
                            var ER = ErrorReturnResult.NoError;

                            int BID = (int)V.Value;
                            
                            SqlConnection Connection = null;

                            try
                            {
                                Connection = ConnectionString.GetConnection();

                                // CommandTimeout 0 lets the delete wait with no time limit; the
                                // operator and session are passed to the procedure along with the
                                // layout ID.
                                SqlCommand Command = new("EXEC ONEX.DELETELABEL @OPERATOR, @SESSION, @ID; ", Connection)
                                {
                                    CommandTimeout = 0
                                };
                                
                                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                                Command.Parameters.AddWithValue("@ID", BID);
                                Command.ExecuteNonQuery();
                            }
                            catch (Exception Ex)
                            {
                                ER = ExceptionMessage.ShowError(Ex, "Delete Barcode Label Form");
                            }
                            finally
                            {
                                // Closing in finally releases the connection whether the delete
                                // succeeded or threw.
                                ConnectionString.CloseConnection(Connection);
                            }

                            if (ER == ErrorReturnResult.NoError)
                            {
                                BarcodeGrid.RepositionDelete();
                            }
                        }
                    }
                }
            }
            PushFocus();
        }
    }
}
