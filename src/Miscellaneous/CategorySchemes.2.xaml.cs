/*
 * Browses goods groups in a grid for one state, with From and To columns computed on the server by
 * ONEX.GETSCHEMEBEGIN and ONEX.GETSCHEMEEND for State.ID. Window_Loaded sets State from
 * Settings.StateId, builds the grid and then sets Started, so later state changes reset the grid's
 * column fields. The SchemeOnly check box adds or removes a SCHEME filter. New opens NewScheme for
 * the selected group and Cancel Scheme runs ONEX.DELETESCHEME for it. Each of these refreshes the
 * grid only when its change went through.
 */
using System;
using System.Collections.Generic;
using System.Media;
using Microsoft.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Dorleno.Miscellaneous
{
    public partial class CategorySchemes : Window
    {
        #region Fields

        /// <summary>
        /// Stays false until Window_Loaded has run, so State_Changed ignores state changes made
        /// while the grid may not yet have its columns; it is set even when loading failed.
        /// </summary>
        bool Started = false;
        #endregion
        
        #region Constructor
        public CategorySchemes()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        #endregion

        #region Control Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                State.ID = Settings.StateId;
                // The ID is set before StartGrid so the date expressions built there use it.
                State.ReadMemoryData(true);

                StartGrid();
            }
            catch (Exception ex)
            {
                this.Invalidate();

                ExceptionMessage.ShowError(ex, Title);
            }

            Started = true;
            
            PushFocus();

        }

        public void StartGrid()
        {
            DGridColumn Column = new(DGridColumnType.TextBox, GoodsCatGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                FillGrid = true,
                Width = 440
            };
            GoodsCatGrid.Columns.Add(Column);

            // Function gets the expression text built now from State.ID; the delegate is passed as
            // well, giving the grid a way to rebuild that text after State_Changed calls
            // ResetColumnFields.
            Column = new DGridColumn(DGridColumnType.TextBox, GoodsCatGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "From",
                Footer = "",
                FieldName = "BDATE",
                Function = GetBegin(),
                FunctionDelegate = GetBegin,
                FormatString = Settings.Country.DateFormat
            };
            GoodsCatGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GoodsCatGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "To",
                Footer = "",
                FieldName = "EDATE",
                Function = GetEnd(),
                FunctionDelegate = GetEnd,
                FormatString = Settings.Country.DateFormat
            };
            GoodsCatGrid.Columns.Add(Column);

            // Hidden primary key column; New and Cancel Scheme read the selected group's ID from
            // it.
            Column = new DGridColumn(DGridColumnType.TextBox, GoodsCatGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            GoodsCatGrid.Columns.Add(Column);

            GoodsCatGrid.BrowseData = new(GoodsCatGrid, ConnectionString.Database, "ONEX.GOODSGROUP", null, null);

            GoodsCatGrid.Start();
        }

        /// <summary>
        /// Returns SQL text, not a value: with State.ID 7 it gives "ONEX.GETSCHEMEBEGIN(0, ID, 7)",
        /// where ID is the ID column of the row being read.
        /// </summary>
        public string GetBegin()
        {
            return "ONEX.GETSCHEMEBEGIN(0, ID, " + State.ID.ToString() + ")";
        }

        /// <summary>
        /// Same pattern as GetBegin for the end date; with State.ID 7 it gives
        /// "ONEX.GETSCHEMEEND(0, ID, 7)".
        /// </summary>
        public string GetEnd()
        {
            return "ONEX.GETSCHEMEEND(0, ID, " + State.ID.ToString() + ")";
        }

        private void State_Changed(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                // Resets the column fields so the date expressions built from State.ID can follow
                // the newly chosen state.
                GoodsCatGrid.ResetColumnFields();

                PushFocus();
            }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Scheme_Checked(object sender, RoutedEventArgs e)
        {
            // The filter is registered under the key "SCHEME", the same key RemoveWhere uses to
            // take it off again.
            string s = "SCHEME = 'Y'";

            if (SchemeOnly.IsChecked.GetValueOrDefault())
            {
                GoodsCatGrid.AddWhere("SCHEME", s);
            }
            else
            {
                GoodsCatGrid.RemoveWhere("SCHEME", true);
            }

            // Reset runs in both branches, so the grid is re-read with the filter just added or
            // removed.
            GoodsCatGrid.Reset();

            PushFocus();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            // Needs a selected row; without rows nothing opens, though focus still returns to the
            // grid.
            if (this.IsValid() && GoodsCatGrid.HasRows())
            {
                try
                {
                    IOParams Params = new();

                    FieldValue V = GoodsCatGrid.GetCurrentFieldValue("ID");
                    if (V.Present)
                    {
                        Params.GoodsGroup = (int)V.Value;
                    }
                    else
                    {
                        // A missing value stops before the dialog opens; the exception is caught
                        // below and shown as an error.
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    V = GoodsCatGrid.GetCurrentFieldValue("NAME");
                    if (V.Present)
                    {
                        Params.Name = (string)V.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // The dialog gets the group's ID, its name and the current state; it reports a
                    // save back through Params.Done.
                    Params.State = State.ID;

                    NewScheme Scheme = new()
                    {
                        Params = Params,
                        Owner = this
                    };

                    Scheme.ShowDialog();

                    if (Params.Done)
                    {
                        GoodsCatGrid.RepositionRefresh();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }

            PushFocus();

        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void PushFocus()
        {
            GoodsCatGrid.Focus();
        }

        private void Cancel_Scheme_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && GoodsCatGrid.HasRows())
            {
                FieldValue IDField = GoodsCatGrid.GetCurrentFieldValue("ID");
                FieldValue NameField = GoodsCatGrid.GetCurrentFieldValue("NAME");

                // Nothing is deleted unless both fields are present and the user answers Yes; the
                // message names the group and the state.
                if (IDField.Present && NameField.Present && AlertBox.MessageBoxEx((string)NameField.Value + "\nState : " + State.EntityName + "\n\nCancel Sales Scheme for this " + Settings.Global.StateType + " ?", Title, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    ErrorReturnResult Result = ErrorReturnResult.NoError;

                    int SelectedID = (int)IDField.Value;

                    SqlConnection Connection = null;

                    try
                    {
                        Connection = ConnectionString.GetConnection();

                        SqlCommand Command = new("EXEC ONEX.DELETESCHEME @OPERATOR, @SESSION, @GOODS, @GOODSGROUP, @STATE; ", Connection);

                        Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                        // @GOODS is fixed at 0 and the selected row's ID goes in as @GOODSGROUP,
                        // together with the current state.
                        Command.Parameters.AddWithValue("@GOODS", 0);
                        Command.Parameters.AddWithValue("@GOODSGROUP", SelectedID);
                        Command.Parameters.AddWithValue("@STATE", State.ID);

                        Command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        // ShowError's result replaces NoError, so the refresh below is skipped
                        // after a failure.
                        Result = ExceptionMessage.ShowError(ex, "Delete Sales Scheme");
                    }
                    finally
                    {
                        ConnectionString.CloseConnection(Connection);
                    }

                    // The refresh runs only after a successful call, and only once finally has
                    // closed the connection.
                    if (Result == ErrorReturnResult.NoError)
                    {
                        GoodsCatGrid.RepositionRefresh();
                    }
                }
            }

            PushFocus();

        }
        #endregion
    }
}
