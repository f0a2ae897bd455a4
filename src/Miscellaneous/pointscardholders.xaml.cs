/*
 * Lists every card holder in a DGrid and lets staff add, edit, delete or view the short address of
 * the highlighted row. Window_Loaded builds the columns over ONEX.CARDHOLDER through SQLBrowse.
 * Each button handler reads the current row through GetCurrentFieldValue, opens a dialog or runs a
 * stored procedure, and then repositions the grid. New and Edit share NewEditPointsCardHolder and
 * an IOParams object, whose Done flag decides whether the grid moves. LastID carries the newest
 * card back to whichever window opened this one.
 */
using Microsoft.Data.SqlClient;
using System;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for PointsCardHolders.xaml
    /// </summary>
    /// 
    public partial class PointsCardHolders : System.Windows.Window
    {
        public PointsCardHolders()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Set only by New_Click after a completed save, so it stays 0 when nothing was added;
        /// edits and deletes never change it. PointsCardHolderSelection reads it after this window
        /// closes to choose between RepositionNew and a refresh.
        /// </summary>
        public int LastID = 0;

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // If building the grid throws, Invalidate runs before the error is shown, and every
            // button handler below is gated on IsValid; focus goes to the grid either way.
            try
            {
                StartGrid();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            PushFocus();
        }

        /// <summary>
        /// SHORTADDRESS and ID are hidden but still present in each row, because Address_Click,
        /// Edit_Click and Delete_Click read them with GetCurrentFieldValue.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column = new(DGridColumnType.TextBox, CardGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
            };

            // Settings.CardSort picks the sort column: "N" marks Name and "C" marks Code, and any
            // other value marks neither.
            if (Settings.CardSort == "N")
                Column.IsSortColumn = true;

            Column.FillGrid = true;
            CardGrid.Columns.Add(Column);

            Column = new(DGridColumnType.TextBox, CardGrid)
            {
                DataType = DGridDataType.String,
                Header = "Code",
                Footer = "",
                FieldName = "CODE"
            };

            if (Settings.CardSort == "C")
                Column.IsSortColumn = true;

            CardGrid.Columns.Add(Column);

            // GetBool turns the stored text into the check state, so only "Y" shows ticked; "N",
            // an empty value or anything else shows clear.
            Column = new(DGridColumnType.CheckBox, CardGrid)
            {
                Header = "U",
                ToolTip = "In Use",
                Footer = "",
                FieldName = "ACTIVE",
                GetBool = (string s) => { return (s == "Y" ? true : false); },
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center
            };

            CardGrid.Columns.Add(Column);

            // The phone is computed in SQL: IIF keeps MOBILE when LEN(MOBILE) > 0, otherwise it
            // uses ONEX.CARDMOBILE(0, PEOPLE). A MOBILE of '' falls back, and so does a NULL,
            // since LEN(NULL) > 0 is not true. The alias PHONE matches FieldName.
            Column = new(DGridColumnType.TextBox, CardGrid)
            {
                DataType = DGridDataType.String,
                Header = "Mobile",
                Footer = "",
                FieldName = "PHONE",
                Function = "IIF(LEN(MOBILE) > 0, MOBILE, ONEX.CARDMOBILE(0, PEOPLE)) AS PHONE"
            };

            CardGrid.Columns.Add(Column);

            Column = new(DGridColumnType.TextBox, CardGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "AD",
                Footer = "",
                FieldName = "SHORTADDRESS",
                Hidden = true,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right
            };

            CardGrid.Columns.Add(Column);

            Column = new(DGridColumnType.TextBox, CardGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right
            };

            CardGrid.Columns.Add(Column);

            // No variable dictionary is passed here, unlike the selection window, so no CFILTER
            // condition on ACTIVE is supplied.
            CardGrid.BrowseData = new SQLBrowse(CardGrid, ConnectionString.Database, "ONEX.CARDHOLDER", null, null);

            CardGrid.Start();
        }

        private void PushFocus()
        {
            CardGrid.Focus();
        }

        private void Window_Close(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Close();
        }

        private void New_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    // The dialog reports back through this same object: after ShowDialog returns,
                    // Done and ID are read from it.
                    IOParams Params = new()
                    {
                    };

                    NewEditPointsCardHolder NewEdit = new()
                    {
                        Params = Params,
                        Owner = this
                    };

                    NewEdit.ShowDialog();

                    // When Done is false, LastID keeps its previous value and the grid is left
                    // where it was.
                    if (Params.Done)
                    {
                        LastID = Params.ID;
                        CardGrid.RepositionNew(Params.ID.ToString());
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            PushFocus();
        }

        private void Edit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (CardGrid.HasRows())
                {
                    try
                    {
                        // Edit differs from New only in presetting Params.ID from the current row.
                        // A missing ID throws DataReadError, which the catch below shows. The
                        // (int) cast is an unboxing, so it throws unless the value is boxed as
                        // int.
                        IOParams Params = new();
                        FieldValue Field = CardGrid.GetCurrentFieldValue("ID");
                        if (Field.Present)
                        {
                            Params.ID = (int)Field.Value;

                            NewEditPointsCardHolder NewEdit = new()
                            {
                                Params = Params,
                                Owner = this
                            };

                            NewEdit.ShowDialog();

                            // Only a completed edit calls RepositionRefresh; a dialog closed with
                            // Done false leaves the grid untouched.
                            if (Params.Done)
                            {
                                CardGrid.RepositionRefresh();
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

        private void Delete_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (CardGrid.HasRows())
                {

                    FieldValue Id = CardGrid.GetCurrentFieldValue("ID");
                    FieldValue Name = CardGrid.GetCurrentFieldValue("NAME");

                    // Both ID and NAME must be present; if either is missing the method does
                    // nothing and shows no error, unlike Edit and Address.
                    if (Id.Present && Name.Present)
                    {
                        if (AlertBox.MessageBoxEx((string)Name.Value + "\n\nThis card might have been used in transactions.\nPlease delete it\nonly when it is no longer needed in any manner.\n\nDelete it anyway ?", this.Title, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, false) == System.Windows.MessageBoxResult.Yes)
                        {
                            // Err starts as NoError and is replaced by ShowError's result only if
                            // the EXEC throws; RepositionDelete runs only when Err is still NoError
                            // afterwards.
                            ErrorReturnResult Err = ErrorReturnResult.NoError;
                            int ID = (int)Id.Value;
                            SqlConnection Con = null;
                            try
                            {
                                Con = ConnectionString.GetConnection();
                                string commandText = "EXEC ONEX.DELETECARDHOLDER @OPERATOR, @SESSION, @ID; ";
                                // A CommandTimeout of 0 makes SqlCommand wait without limit for
                                // ONEX.DELETECARDHOLDER, which receives the operator and session
                                // along with the card ID.
                                SqlCommand command = new(commandText, Con)
                                {
                                    CommandTimeout = 0
                                };
                                command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                                command.Parameters.AddWithValue("@SESSION", Settings.Session);
                                command.Parameters.AddWithValue("@ID", ID);

                                command.ExecuteNonQuery();
                            } 
                            catch (Exception ex)
                            {
                                Err = ExceptionMessage.ShowError(ex, "Delete Points Card");
                            }
                            finally
                            {
                                // Sits in finally so CloseConnection runs whether the EXEC
                                // succeeds or throws; Con is still null here if GetConnection
                                // itself failed.
                                ConnectionString.CloseConnection(Con);
                            }

                            if (Err == ErrorReturnResult.NoError)
                            {
                                CardGrid.RepositionDelete();
                            }
                        }
                    }
                }
            }

            PushFocus();
        }

        private void Close_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        private void Address_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (CardGrid.HasRows())
                {
                    try
                    {
                        IOParams Params = new();
                        // The ShortAddress dialog gets the row's SHORTADDRESS value in Params.ID,
                        // not the card ID, and nothing is read back from it afterwards.
                        FieldValue Field = CardGrid.GetCurrentFieldValue("SHORTADDRESS");
                        if (Field.Present)
                        {
                            Params.ID = (int)Field.Value;

                            ShortAddress CashReason = new ()
                            {
                                Params = Params,
                                Owner = this
                            };

                            CashReason.ShowDialog();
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
    }
}
