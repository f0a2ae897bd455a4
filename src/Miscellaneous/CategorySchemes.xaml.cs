/*
 * Lists goods categories with the start and end of their sales scheme for one selected state, and
 * lets the user create or cancel a scheme for the highlighted category. Window_Loaded sets the
 * state from Settings, builds the grid columns and starts browsing. The date columns are SQL
 * expressions built from the current state, so a state change rebuilds them through
 * ResetColumnFields. The Started flag keeps state changes from touching the grid before it is
 * built. New Scheme hands the category and state to the NewScheme dialog, Cancel Scheme runs
 * ONEX.DELETESCHEME, and both refresh the grid afterwards.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Miscellaneous
{
    public partial class CategorySchemes : Window
    {
        /// <summary>
        /// Stays false until Window_Loaded has finished, so a State_Changed raised while the state
        /// is being set up does not reset a grid that has no columns yet; it is set even when
        /// loading failed.
        /// </summary>
        private bool Started;

        public CategorySchemes()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The state must be set before StartGrid, since GetBegin and GetEnd put State.ID
                // into the column expressions.
                State.ID = Settings.StateId;
                State.ReadMemoryData(true);

                StartGrid();
            }
            catch (Exception error)
            {
                this.Invalidate();

                ExceptionMessage.ShowError(error, Title);
            }

            Started = true;

            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn Col1 = new DGridColumn(DGridColumnType.TextBox, GoodsCatGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                FillGrid = true,
                Width = 440,
            };
            GoodsCatGrid.Columns.Add(Col1);

            // Function gives the expression for the first load, and FunctionDelegate lets the grid
            // call GetBegin again after ResetColumnFields, so the dates follow the selected state.
            DGridColumn Col3 = new DGridColumn(DGridColumnType.TextBox, GoodsCatGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "From",
                Footer = "",
                FieldName = "BDATE",
                Function = GetBegin(),
                FunctionDelegate = GetBegin,
                FormatString = Settings.Country.DateFormat
            };
            GoodsCatGrid.Columns.Add(Col3);

            DGridColumn Col4 = new DGridColumn(DGridColumnType.TextBox, GoodsCatGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "To",
                Footer = "",
                FieldName = "EDATE",
                Function = GetEnd(),
                FunctionDelegate = GetEnd,
                FormatString = Settings.Country.DateFormat
            };
            GoodsCatGrid.Columns.Add(Col4);

            // Hidden primary key; New_Click and Cancel_Scheme_Click read the current category's ID
            // from it.
            DGridColumn Col2 = new DGridColumn(DGridColumnType.TextBox, GoodsCatGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            GoodsCatGrid.Columns.Add(Col2);

            GoodsCatGrid.BrowseData = new SQLBrowse(
                GoodsCatGrid,
                ConnectionString.Database,
                "ONEX.GOODSGROUP",
                null,
                null
            );

            GoodsCatGrid.Start();
        }

        /// <summary>
        /// Returns SQL text rather than a value: with state 7 it gives "ONEX.GETSCHEMEBEGIN(0, ID,
        /// 7)", where ID is the row's own category column.
        /// </summary>
        public string GetBegin()
        {
            return "ONEX.GETSCHEMEBEGIN(0, ID, " + State.ID.ToString() + ")";
        }

        /// <summary>
        /// Same pattern as GetBegin for the end date, e.g. "ONEX.GETSCHEMEEND(0, ID, 7)" for state
        /// 7.
        /// </summary>
        public string GetEnd()
        {
            return "ONEX.GETSCHEMEEND(0, ID, " + State.ID.ToString() + ")";
        }

        private void State_Changed(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                // Rebuilds the column expressions so the From and To dates are computed for the
                // newly selected state.
                GoodsCatGrid.ResetColumnFields();

                PushFocus();
            }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Wired to both Checked and Unchecked. The filter is registered under the key "SCHEME" so
        /// the same key removes it, and Reset then reloads the grid with or without it.
        /// </summary>
        private void Scheme_Checked(object sender, RoutedEventArgs e)
        {
            string where = "SCHEME = 'Y'";

            if (SchemeOnly.IsChecked == true)
            {
                GoodsCatGrid.AddWhere("SCHEME", where);
            }
            else
            {
                GoodsCatGrid.RemoveWhere("SCHEME", true);
            }

            GoodsCatGrid.Reset();

            PushFocus();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && GoodsCatGrid.HasRows())
            {
                try
                {
                    IOParams Params = new IOParams();

                    FieldValue F1 = GoodsCatGrid.GetCurrentFieldValue("ID");

                    // Both the ID and the NAME of the highlighted row are required; a missing
                    // value throws, and the catch below shows it as an error without opening the
                    // dialog.
                    if (F1.Present)
                    {
                        Params.GoodsGroup = (int)F1.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FieldValue F2 = GoodsCatGrid.GetCurrentFieldValue("NAME");

                    if (F2.Present)
                    {
                        Params.Name = (string)F2.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // The scheme is created for the state chosen in this window, which the user
                    // may have changed from the one in Settings.
                    Params.State = State.ID;

                    NewScheme B = new NewScheme
                    {
                        Params = Params,
                        Owner = this
                    };
                    B.ShowDialog();

                    // Params is shared with the dialog, so Done is read after it closes; the grid
                    // is refreshed only when Done is true.
                    if (Params.Done)
                    {
                        GoodsCatGrid.RepositionRefresh();
                    }
                }
                catch (Exception error)
                {
                    ExceptionMessage.ShowError(error, Title);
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
                FieldValue F1 = GoodsCatGrid.GetCurrentFieldValue("ID");
                FieldValue F2 = GoodsCatGrid.GetCurrentFieldValue("NAME");

                // Nothing is deleted unless both fields were read and the user answers Yes; the
                // prompt names the category and the state.
                if (
                    F1.Present
                    && F2.Present
                    && (AlertBox.MessageBoxEx(
                            (string)F2.Value
                                + "\nState : "
                                + State.EntityName
                                + "\n\nCancel Sales Scheme for this "
                                + Settings.Global.StateType
                                + " ?",
                            Title,
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Question,
                            false
                        )
                        == MessageBoxResult.Yes)
                )
                {
                    ErrorReturnResult result = ErrorReturnResult.NoError;

                    int GoodsGroup = (int)F1.Value;

                    SqlConnection SqlCon = null;

                    try
                    {
                        SqlCon = ConnectionString.GetConnection();

                        SqlCommand cmd = new SqlCommand("EXEC ONEX.DELETESCHEME @OPERATOR, @SESSION, @GOODS, @GOODSGROUP, @STATE; ", SqlCon);

                        cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                        // 0 goes as @GOODS, while the highlighted category's ID goes as
                        // @GOODSGROUP, together with the selected state.
                        cmd.Parameters.AddWithValue("@GOODS", 0);
                        cmd.Parameters.AddWithValue("@GOODSGROUP", GoodsGroup);
                        cmd.Parameters.AddWithValue("@STATE", State.ID);

                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception error)
                    {
                        result = ExceptionMessage.ShowError(error, "Delete Sales Scheme");
                    }
                    finally
                    {
                        ConnectionString.CloseConnection(SqlCon);
                    }

                    // result stays NoError when the procedure ran without an exception; otherwise
                    // it holds whatever ShowError returned, and the grid is refreshed only for
                    // NoError.
                    if (result == ErrorReturnResult.NoError)
                    {
                        GoodsCatGrid.RepositionRefresh();
                    }
                }
            }

            // Focus returns to the grid whether or not anything was cancelled.
            PushFocus();
        }
    }
}
