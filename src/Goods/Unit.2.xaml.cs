/*
 * Maintenance window for ONEX.UNIT. It shows the unit, division, conversion factor and a hidden ID
 * in a grid. New and Edit open NewEditUnit with a shared IOParams object and then reposition or
 * refresh the grid. Delete runs ONEX.DELETEUNIT inline in a single attempt, with no forcing step.
 * AutoSelect and LastID let the window close itself as soon as a new unit has been created and the
 * grid is sitting on it. UnitSelection relies on this: it sets AutoSelect from Settings.AutoSelect
 * and reads LastID after the dialog closes.
 */
using System;
using Microsoft.Data.SqlClient;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Goods
{
    public partial class Unit : Window
    {
        public Unit()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        // Local Data

        public bool AutoSelect;
        /// <summary>
        /// ID of the last unit created here, or 0 if none was created. Both TrySelect and
        /// UnitSelection depend on it.
        /// </summary>
        public int LastID;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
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
                // F3 is the .NET fixed-point format with three decimal places, so a factor of 2.5
                // shows as 2.500.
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
                // The primary key is hidden, yet its value is what RepositionNew receives as a
                // string.
                Col.IsPrimaryKey = true;
                Col.Hidden = true;
                Col.HorizontalContentAlignment = HorizontalAlignment.Center;

                UnitGrid.Columns.Add(Col);
            }

            // Details Grid Properties
            UnitGrid.BrowseData = new SQLBrowse(UnitGrid, ConnectionString.Database, "ONEX.UNIT");

            // Start runs only after all four columns and BrowseData have been configured.
            UnitGrid.Start();
        }

        // Focus
        private void PushFocus()
        {
            UnitGrid.Focus();
        }

        // New
        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    IOParams IPOPs = new();
                    NewEditUnit NewEditU = new() { Params = IPOPs, Owner = this };
                    NewEditU.ShowDialog();
                    if (IPOPs.Done)
                    {
                        // LastID must be set before TrySelect, because TrySelect compares it with
                        // the current row.
                        LastID = IPOPs.ID;
                        // Moves the grid to the new row, which is the row TrySelect expects to
                        // find current.
                        UnitGrid.RepositionNew(IPOPs.ID.ToString());
                        TrySelect();
                    }
                }
                catch (Exception Excep)
                {
                    ExceptionMessage.ShowError(Excep, this.Title);
                }
            }

            PushFocus();
        }

        //TrySelect
        public void TrySelect()
        {
            // Does nothing unless AutoSelect is on, the window is valid and the grid has rows.
            if (AutoSelect && this.IsValid() && UnitGrid.HasRows())
            {
                try
                {
                    FieldValue FldVlu = UnitGrid.GetCurrentFieldValue("ID");
                    if (FldVlu.Present)
                    {
                        // Example: with LastID 42, the window closes only if the current row's ID
                        // is 42. If RepositionNew did not land there, the window stays open.
                        if ((int)FldVlu.Value == LastID)
                            this.Close();
                    }
                }
                catch (Exception Excep)
                {
                    ExceptionMessage.ShowError(Excep, this.Title);
                }
            }
        }

        // Edit
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && UnitGrid.HasRows())
            {
                try
                {
                    // Create Data

                    IOParams IPOPs = new();

                    FieldValue FldVlu = UnitGrid.GetCurrentFieldValue("ID");

                    // The cast relies on the Integer column type. A missing ID raises
                    // DataReadError, which the catch below shows.
                    if (FldVlu.Present)
                        IPOPs.ID = (int)FldVlu.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    // Create Dialog

                    NewEditUnit NewEditU = new() { Params = IPOPs, Owner = this };
                    NewEditU.ShowDialog();

                    // Check

                    if (IPOPs.Done)
                    {
                        // A refresh rather than RepositionNew, since the ID of an edited row is
                        // unchanged.
                        UnitGrid.RepositionRefresh();
                    }
                }
                catch (Exception Excep)
                {
                    ExceptionMessage.ShowError(Excep, this.Title);
                }
            }

            PushFocus();
        }

        // Close
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        // Delete
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && UnitGrid.HasRows())
            {
                FieldValue idField = UnitGrid.GetCurrentFieldValue("ID");
                FieldValue unitField = UnitGrid.GetCurrentFieldValue("UNIT");

                if (idField.Present && unitField.Present)
                {
                    // The prompt starts with the unit's code so the user can see which row would
                    // be deleted.
                    if (MessageBox.Show((string)unitField.Value + "\nDelete this Unit of Measurement ?", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // Stays NoError only if ExecuteNonQuery completes without throwing.
                        ErrorReturnResult Result = ErrorReturnResult.NoError;

                        int ID = (int)idField.Value;

                        SqlConnection? SQLConn = null;

                        try
                        {
                            SQLConn = ConnectionString.GetConnection();

                            // Takes no @FORCED parameter, so a rejected delete is simply reported
                            // and not retried.
                            SqlCommand SQLC = new("EXEC ONEX.DELETEUNIT @OPERATOR, @SESSION, @ID; ", SQLConn);

                            SQLC.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                            SQLC.Parameters.AddWithValue("@SESSION", Settings.Session);

                            SQLC.Parameters.AddWithValue("@ID", ID);

                            SQLC.ExecuteNonQuery();
                        }
                        catch (Exception Excep)
                        {
                            // The value ShowError returns decides below whether the grid row goes.
                            Result = ExceptionMessage.ShowError(Excep, "Delete Unit");
                        }
                        finally
                        {
                            // Closes the connection whether or not the command succeeded. SQLConn
                            // is null if GetConnection threw.
                            ConnectionString.CloseConnection(SQLConn);
                        }

                        // The grid row is removed only after a successful delete.
                        if (Result == ErrorReturnResult.NoError)
                            UnitGrid.RepositionDelete();
                    }
                }
            }

            PushFocus();
        }

    }
}
