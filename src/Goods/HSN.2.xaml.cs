/*
 * A browse window for HSN codes. StartGrid defines the grid columns, several of them computed by
 * SQL functions, and binds the grid to ONEX.HSN. After each paint, the hidden NOTES value of the
 * current row fills the Description box. New and Edit open NewEditHSN with an IOParams that the
 * dialog fills in, and a Done result moves the grid to the changed row. Delete goes through
 * DeleteHSN, which reads the Forced field and reports back through ErrorResult, so the caller sets
 * one before each call and reads the other after it. With AutoSelect on, the window closes once
 * the grid lands on a newly created row.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.Data.SqlClient;

namespace Dorleno.Goods
{
    public partial class HSN : Window
    {
        /// <summary>
        /// When true, TrySelect closes the window after New lands on the newly created row, so a
        /// caller can read LastID afterwards.
        /// </summary>
        public bool AutoSelect = false;
        /// <summary>
        /// ID of the record most recently created through New, or 0 if none has been created;
        /// TrySelect compares the current row against it.
        /// </summary>
        public int LastID = 0;

        private string Forced = "N";
        /// <summary>
        /// Outcome of the last DeleteHSN call: NoError on success, otherwise whatever
        /// ExceptionMessage.ShowError returned for the failure.
        /// </summary>
        public ErrorReturnResult ErrorResult = ErrorReturnResult.NoError;

        public HSN()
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
                // Marks the window invalid, so the handlers guarded by IsValid do nothing when the
                // grid could not be set up; focus is still pushed afterwards.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }

            PushFocus();
        }

        public void StartGrid()
        {
            // FieldName is the key that GetCurrentFieldValue reads back later; where Function is
            // set, its SQL expression is aliased to that same name.
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, HSNGrid)
            {
                DataType = DGridDataType.String,
                Header = "HSN Code",
                Footer = "",
                FieldName = "HSN",
                IsSortColumn = true,
                Width = 108
            };
            HSNGrid.Columns.Add(Column);

            // Computed by ONEX.VALIDHSN: GetBool checks the box only for "Y", and any other value
            // leaves it unchecked.
            Column = new DGridColumn(DGridColumnType.CheckBox, HSNGrid)
            {
                Header = "P",
                ToolTip = "Present in HSN/SAC List",
                Footer = "",
                FieldName = "VHSN",
                Function = "ONEX.VALIDHSN(HSN) AS VHSN",
                GetBool = (x) => { return (x == "Y" ? true : false); },
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            HSNGrid.Columns.Add(Column);

            // The header text comes from the configured tax system, while the cell shows
            // ONEX.GETGOODSMAINTAX applied to MAINTAX.
            Column = new DGridColumn(DGridColumnType.TextBox, HSNGrid)
            {
                DataType = DGridDataType.String,
                Header = Settings.Global.TaxSystem,
                Footer = "",
                FieldName = "TNAME",
                HorizontalContentAlignment = HorizontalAlignment.Right,
                Function = "ONEX.GETGOODSMAINTAX (MAINTAX) AS TNAME"
            };
            HSNGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, HSNGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "HSNNAME",
                Width = 360
            };
            HSNGrid.Columns.Add(Column);

            // This column is hidden and is read only by GridAfterPaint, which shows it in the
            // Description box.
            Column = new DGridColumn(DGridColumnType.TextBox, HSNGrid)
            {
                DataType = DGridDataType.String,
                Header = "Notes",
                Footer = "",
                FieldName = "NOTES",
                Width = 360,
                Function = "ONEX.GETHSNDESCRIPTION(HSN) AS NOTES",
                Hidden = true
            };
            HSNGrid.Columns.Add(Column);

            // Hidden primary key. Edit, Delete and TrySelect read it, and RepositionNew locates a
            // row by its string form.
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

            // The data source and the paint hook are assigned before Start so that the first load
            // already uses them.
            HSNGrid.BrowseData = new SQLBrowse(HSNGrid, ConnectionString.Database, "ONEX.HSN");
            HSNGrid.AfterPaintAction = new DGridAfterPaintAction(GridAfterPaint);
            HSNGrid.Start();
        }

        /// <summary>
        /// Falls back to an empty string when NOTES is not present, for example when the grid has
        /// no rows, so an old description is not left on screen.
        /// </summary>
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

        private void PushFocus()
        {
            HSNGrid.Focus();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    IOParams Params = new IOParams();
                    NewEditHSN win = new NewEditHSN()
                    {
                        Params = Params,
                        Owner = this
                    };
                    win.ShowDialog();

                    // Done is set only when the dialog saved a record. The grid then moves to the
                    // new ID before TrySelect checks whether to close.
                    if (Params.Done == true)
                    {
                        LastID = Params.ID;
                        HSNGrid.RepositionNew(Params.ID.ToString());
                        TrySelect();
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }

            PushFocus();
        }

        /// <summary>
        /// Closes only when all three conditions hold and the current ID equals LastID. For
        /// example, with LastID 42 and the grid on row 42 the window closes; if repositioning left
        /// it on another row, the window stays open.
        /// </summary>
        public void TrySelect()
        {
            if (this.AutoSelect == true && this.IsValid() == true && HSNGrid.HasRows() == true)
            {
                try
                {
                    FieldValue ID = HSNGrid.GetCurrentFieldValue("ID");
                    if (ID.Present == true && (int)ID.Value == LastID)
                    {
                        this.Close();
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (HSNGrid.HasRows())
                {
                    try
                    {
                        IOParams Params = new IOParams();
                        FieldValue ID = HSNGrid.GetCurrentFieldValue("ID");
                        // A missing ID throws DataReadError, which the catch below shows instead
                        // of opening the dialog.
                        if (ID.Present == true)
                        {
                            Params.ID = (int)ID.Value;

                            NewEditHSN win = new NewEditHSN()
                            {
                                Params = Params,
                                Owner = this
                            };
                            win.ShowDialog();

                            if (Params.Done == true)
                            {
                                // RepositionRefresh reloads the grid after the edit; it is skipped
                                // when the dialog was not completed.
                                HSNGrid.RepositionRefresh();
                            }
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                    }
                    catch (Exception Ex)
                    {
                        ExceptionMessage.ShowError(Ex, this.Title);
                    }
                }
            }

            PushFocus();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() == true)
            {
                if (HSNGrid.HasRows())
                {
                    FieldValue ID = HSNGrid.GetCurrentFieldValue("ID");
                    FieldValue CODE = HSNGrid.GetCurrentFieldValue("HSN");
                    // The code is needed as well as the ID, because it is shown in the
                    // confirmation prompt.
                    if (ID.Present == true && CODE.Present == true)
                    {
                        if (MessageBox.Show((string)CODE.Value + "\nDelete this HSN Code ?", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            // The first attempt is always unforced. A failure whose error result
                            // is Force triggers a second attempt with "Y". The row is dropped from
                            // the grid only if the final result is NoError. For example, a Force
                            // result followed by a successful retry removes the row, while any
                            // other failure keeps it.
                            Forced = "N";
                            int ItemID = (int)ID.Value;
                            DeleteHSN(ItemID);
                            if (ErrorResult == ErrorReturnResult.Force)
                            {
                                Forced = "Y";
                                DeleteHSN(ItemID);
                            }
                            if (ErrorResult == ErrorReturnResult.NoError)
                            {
                                HSNGrid.RepositionDelete();
                            }
                        }
                    }
                }
            }

            PushFocus();
        }

        public void DeleteHSN(int ID)
        {
            // Reset at entry so that a result left over from an earlier call cannot be read as
            // this call's outcome.
            ErrorResult = ErrorReturnResult.NoError;
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                // Runs ONEX.DELETEHSN with the operator, the session, the record ID and the
                // current Forced flag.
                SqlCommand Command = new SqlCommand("EXEC ONEX.DELETEHSN @OPERATOR, @SESSION, @ID, @FORCED; ", Connection);
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@ID", ID);
                Command.Parameters.AddWithValue("@FORCED", Forced);
                Command.ExecuteNonQuery();
            }
            catch (Exception Ex)
            {
                ErrorResult = ExceptionMessage.ShowError(Ex, "Delete HSN");
            }
            finally
            {
                // Runs in every case; when GetConnection itself threw, Connection is still null
                // here.
                ConnectionString.CloseConnection(Connection);
            }
        }
        
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Import_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                HSNSACImport win = new HSNSACImport() { Owner = this };
                win.ShowDialog();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, this.Title);
            }

            // The grid is reset whether or not the import dialog succeeded, so any rows it saved
            // become visible.
            HSNGrid.Reset();
            PushFocus();
        }
    }
}
