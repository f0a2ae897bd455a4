/*
 * Browses goods from ONEX.GOODS for one state and creates or cancels a sales scheme for the
 * selected item. Window_Loaded takes the state from settings and builds the grid columns, whose
 * From and To dates come from database functions called with that state's ID. Only then does it
 * set Started, which the group, sort and state handlers check so that events raised during setup
 * are ignored. The group, scheme-only and free filters are each kept in the grid under their own
 * key, and every filter or sort change ends with Reset and a return of focus to the grid. New
 * opens a NewScheme dialog for the current item, Cancel Scheme runs ONEX.DELETESCHEME after
 * confirmation, and both refresh the grid on success.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Miscellaneous
{
    public partial class Schemes : Window
    {
        /// <summary>
        /// Stays false until Window_Loaded ends. While it is false, SetFilter, Sort_Changed and
        /// State_Changed do nothing, so events raised during setup cannot reset a grid that has not
        /// been started.
        /// </summary>
        public bool Started;

        public Schemes()
        {
            InitializeComponent();
            
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Setting the index here raises Sort_Changed, which is ignored because Started is
            // still false. The initial sort comes from IsSortColumn in StartGrid instead. A
            // GoodsSort of N selects Name, and any other value selects Code.
            SortOrder.SelectedIndex = (Settings.GoodsSort == "N") ? 0 : 1;

            try
            {
                // The state must be set before StartGrid, because the From and To column
                // expressions embed State.ID as text.
                State.ID = Settings.StateId;
                State.ReadMemoryData(true);
                StartGrid();
            }
            catch (Exception exc)
            {
                // After a failed setup the window is marked with Invalidate. New and Cancel Scheme
                // act only when IsValid() holds, and Started is still set below.
                this.Invalidate();
                ExceptionMessage.ShowError(exc, Title);
            }

            Started = true;
            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn dcolumn = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            dcolumn.DataType = DGridDataType.String;
            dcolumn.Header = "Name";
            dcolumn.Footer = "";
            dcolumn.FieldName = "NAME";
            // Only N marks Name as the sort column, and only C marks Code.
            if (Settings.GoodsSort == "N") dcolumn.IsSortColumn = true;
            dcolumn.FillGrid = true;
            GoodsGrid.Columns.Add(dcolumn);

            dcolumn = new DGridColumn(DGridColumnType.CheckBox, GoodsGrid);
            dcolumn.Header = "B";
            dcolumn.ToolTip = "Use Batches";
            dcolumn.Footer = "";
            dcolumn.FieldName = "BATCH";
            // Only the exact string Y shows as checked; any other value, including null, shows
            // unchecked.
            dcolumn.GetBool = delegate(string v)
            {
                if (v == "Y") return true; else return false;
            };
            dcolumn.HorizontalContentAlignment = HorizontalAlignment.Center;
            GoodsGrid.Columns.Add(dcolumn);

            dcolumn = new DGridColumn(DGridColumnType.CheckBox, GoodsGrid);
            dcolumn.Header = "S";
            dcolumn.ToolTip = "Serial Numbered";
            dcolumn.Footer = "";
            dcolumn.FieldName = "ITEM";
            dcolumn.GetBool = delegate(string v)
            {
                if (v == "Y") return true; else return false;
            };
            dcolumn.HorizontalContentAlignment = HorizontalAlignment.Center;
            GoodsGrid.Columns.Add(dcolumn);

            dcolumn = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            dcolumn.DataType = DGridDataType.String;
            dcolumn.Header = "Code";
            dcolumn.Footer = "";
            dcolumn.FieldName = "CODE";
            if (Settings.GoodsSort == "C") dcolumn.IsSortColumn = true;
            GoodsGrid.Columns.Add(dcolumn);
            
            dcolumn = new DGridColumn(DGridColumnType.IconBox, GoodsGrid);
            dcolumn.Header = "T";
            dcolumn.Footer = "";
            dcolumn.ToolTip = "Goods or Service";
            dcolumn.FieldName = "ICON";
            // Computed in SQL from TYPE: G gives Goods, S gives Service, and anything else gives
            // None.
            dcolumn.Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";
            dcolumn.HorizontalContentAlignment = HorizontalAlignment.Center;
            GoodsGrid.Columns.Add(dcolumn);

            dcolumn = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            dcolumn.DataType = DGridDataType.String;
            dcolumn.Header = Settings.Global.TaxSystem;
            dcolumn.Footer = "";
            dcolumn.FieldName = "TNAME";
            dcolumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            dcolumn.Function = "ONEX.GETGOODSMAINTAX (MAINTAX)";
            GoodsGrid.Columns.Add(dcolumn);

            dcolumn = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            dcolumn.DataType = DGridDataType.DateTime;
            dcolumn.Header = "From";
            dcolumn.Footer = "";
            dcolumn.FieldName = "BDATE";
            // Evaluated per row by the database with the item's ID, a 0 and the state. With
            // State.ID 7 the text is ONEX.GETSCHEMEBEGIN(ID, 0, 7).
            dcolumn.Function = "ONEX.GETSCHEMEBEGIN(ID, 0, " + State.ID.ToString() + ")";
            dcolumn.FunctionDelegate = GetBegin;
            dcolumn.FormatString = Settings.Country.DateFormat;
            GoodsGrid.Columns.Add(dcolumn);

            dcolumn = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            dcolumn.DataType = DGridDataType.DateTime;
            dcolumn.Header = "To";
            dcolumn.Footer = "";
            dcolumn.FieldName = "EDATE";
            dcolumn.Function = "ONEX.GETSCHEMEEND(ID, 0, " + State.ID.ToString() + ")";
            dcolumn.FunctionDelegate = GetEnd;
            dcolumn.FormatString = Settings.Country.DateFormat;
            GoodsGrid.Columns.Add(dcolumn);

            dcolumn = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            dcolumn.DataType = DGridDataType.Integer;
            dcolumn.Header = "ID";
            dcolumn.Footer = "";
            dcolumn.FieldName = "ID";
            // Hidden key column; New and Cancel Scheme read the selected item through
            // GetCurrentFieldValue("ID").
            dcolumn.IsPrimaryKey = true;
            dcolumn.Hidden = true;
            dcolumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            GoodsGrid.Columns.Add(dcolumn);

            dcolumn = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            dcolumn.DataType = DGridDataType.Integer;
            dcolumn.Header = "GID";
            dcolumn.Footer = "";
            dcolumn.FieldName = "GOODSGROUP";
            dcolumn.Hidden = true;
            dcolumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            GoodsGrid.Columns.Add(dcolumn);

            dcolumn = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            dcolumn.DataType = DGridDataType.Integer;
            dcolumn.Header = "UNIT";
            dcolumn.Footer = "";
            dcolumn.FieldName = "UNIT";
            dcolumn.Hidden = true;
            dcolumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            GoodsGrid.Columns.Add(dcolumn);

            GoodsGrid.BrowseData = new SQLBrowse(GoodsGrid, ConnectionString.Database, "ONEX.GOODS");
            GoodsGrid.ProcessKey = ProcessKey;
            GoodsGrid.Start();
        }

        /// <summary>
        /// Rebuilds the From expression from State.ID at the moment it is called, so it follows the
        /// state selected then rather than the one captured when the column was created.
        /// </summary>
        public string GetBegin ()
        {
            return "ONEX.GETSCHEMEBEGIN(ID, 0, " + State.ID.ToString() + ")";
        }

        public string GetEnd ()
        {
            return "ONEX.GETSCHEMEEND(ID, 0, " + State.ID.ToString() + ")";
        }

        /// <summary>
        /// Once the window has started, a change of state makes the grid reset its column fields so
        /// that the scheme dates can be fetched again for that state.
        /// </summary>
        private void State_Changed (object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                GoodsGrid.ResetColumnFields();
                PushFocus();
            }
        }

        /// <summary>
        /// F2 flips the sort box between Name and Code, which raises Sort_Changed to re-sort.
        /// Returning true marks F2 as handled; every other key returns false and the grid handles
        /// it as usual.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool handled = false;

            if ((Key == Key.F2))
            {
                SortOrder.SelectedIndex = ((SortOrder.SelectedIndex == 0) ? 1 : 0);
                handled = true;
            }

            return handled;
        }

        private void Window_Close(object sender, MouseButtonEventArgs e) { Close(); }

        private void Group_Changed(object sender, RoutedEventArgs e) { SetFilter(); }

        /// <summary>
        /// Keeps the group clause under the key GG. A group ID of zero or less means no group and
        /// removes the clause. For group 12 the clause is GOODSGROUP = 12; with Sub Groups checked
        /// it becomes (GOODSGROUP = 12 OR GOODSGROUP IN (SELECT ID FROM
        /// ONEX.GOODSGROUPCHILDREN(12))).
        /// </summary>
        public void SetFilter()
        {
            if (Started)
            {
                if (Groups.ID > 0)
                {
                    string Where = "GOODSGROUP = " + Groups.ID.ToString();

                    if (SubGroup.IsChecked.GetValueOrDefault())
                    {
                        Where = "(GOODSGROUP = " + Groups.ID.ToString() +
                        " OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID.ToString() + ")))";
                    }

                    GoodsGrid.AddWhere("GG", Where);
                }
                else
                {
                    GoodsGrid.RemoveWhere("GG", true);
                }

                GoodsGrid.Reset();
                PushFocus();
            }
        }

        /// <summary>
        /// Handles both Checked and Unchecked. Checked adds SCHEME = 'Y' under its own key, and
        /// unchecked removes that key. Unlike the other filter handlers, it does not check Started.
        /// </summary>
        private void Scheme_Checked(object sender, RoutedEventArgs e)
        {
            string Where = "SCHEME = 'Y'";

            if (SchemeOnly.IsChecked.GetValueOrDefault())
            {
                GoodsGrid.AddWhere("SCHEME", Where);
            }
            else
            {
                GoodsGrid.RemoveWhere("SCHEME", true);
            }

            GoodsGrid.Reset();
            PushFocus();

        }

        private void Subgroup_Checked(object sender, RoutedEventArgs e) { SetFilter(); }

        private void Subgroup_Unchecked(object sender, RoutedEventArgs e) { SetFilter(); }

        private void Filter_Click(object sender, MouseButtonEventArgs e) { Filter.Visibility = Visibility.Visible; }

        /// <summary>
        /// An empty or null filter from the filter panel removes the GF clause; any other text is
        /// added under GF.
        /// </summary>
        private void SetFilter_SetFilter(object sender, RoutedEventArgs e)
        {
            string NewFilter = Filter.GetFilter();

            if (string.IsNullOrEmpty(NewFilter))
            {
                GoodsGrid.RemoveWhere("GF", true);
            }
            else
            {
                GoodsGrid.AddWhere("GF", NewFilter);
            }

            GoodsGrid.Reset();
            PushFocus();
        }

        /// <summary>
        /// Index 0 sorts by NAME and index 1 by CODE, and the grid is then reloaded in the new
        /// order.
        /// </summary>
        private void Sort_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                if (SortOrder.SelectedIndex == 0)
                {
                    GoodsGrid.SetSortColumn("NAME");
                }
                else
                {
                    GoodsGrid.SetSortColumn("CODE");
                }

                GoodsGrid.Reset();
                PushFocus();
            }
        }

        /// <summary>
        /// Collects the current item's ID and name and the state into IOParams. A missing value
        /// throws DataReadError, which is caught below and shown with the window title. The dialog
        /// is modal, so P.Done is read only after it closes, and the grid is refreshed with
        /// RepositionRefresh only when Done is set.
        /// </summary>
        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && GoodsGrid.HasRows())
            {
                try
                {
                    IOParams P = new IOParams();
                    FieldValue FV = GoodsGrid.GetCurrentFieldValue("ID");

                    if (FV.Present)
                    {
                        P.Goods = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FV = GoodsGrid.GetCurrentFieldValue("NAME");

                    if (FV.Present)
                    {
                        P.Name = (string)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    P.State = State.ID;

                    NewScheme NS = new NewScheme();
                    NS.Params = P;
                    NS.Owner = this;
                    NS.ShowDialog();

                    if (P.Done) GoodsGrid.RepositionRefresh();
                }
                catch (Exception exc)
                {
                    ExceptionMessage.ShowError(exc, Title);
                }
            }

            PushFocus();
        }

        private void Close_Click(object sender, RoutedEventArgs e) { Close(); }

        public void PushFocus() { GoodsGrid.Focus(); }

        /// <summary>
        /// Asks for confirmation, showing the item name, the state's name and
        /// Settings.Global.StateType. Any answer but Yes changes nothing, and a row without ID or
        /// NAME does nothing at all.
        /// </summary>
        private void Cancel_Scheme_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && GoodsGrid.HasRows())
            {
                FieldValue FV = GoodsGrid.GetCurrentFieldValue("ID");
                FieldValue NM = GoodsGrid.GetCurrentFieldValue("NAME");

                if ((FV.Present) && (NM.Present))
                {
                    if (AlertBox.MessageBoxEx((string)NM.Value + "\n" +
                        "State : " + State.EntityName + "\n\n" +
                        "Cancel Sales Scheme for this " + Settings.Global.StateType + " ?",
                        Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        ErrorReturnResult Result = ErrorReturnResult.NoError;
                        int Goods = (int)FV.Value;
                        SqlConnection CN = null;

                        try
                        {
                            CN = ConnectionString.GetConnection();

                            // Deletes the scheme for this item and state. The operator and session
                            // come from settings, and the goods group is passed as 0.
                            SqlCommand Command = new SqlCommand("EXEC ONEX.DELETESCHEME @OPERATOR, @SESSION, @GOODS, @GOODSGROUP, @STATE; ", CN);
                            Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                            Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                            Command.Parameters.AddWithValue("@GOODS", Goods);
                            Command.Parameters.AddWithValue("@GOODSGROUP", 0);
                            Command.Parameters.AddWithValue("@STATE", State.ID);
                            Command.ExecuteNonQuery();
                        }
                        catch (Exception E)
                        {
                            // Result takes whatever ShowError returns, so the refresh below runs
                            // only when the command ended without an exception.
                            Result = ExceptionMessage.ShowError(E, "Delete Sales Scheme");
                        }
                        finally
                        {
                            // Runs on success and on failure, so the connection is closed either
                            // way.
                            ConnectionString.CloseConnection(CN);
                        }

                        if (Result == ErrorReturnResult.NoError)
                        {
                            GoodsGrid.RepositionRefresh();
                        }
                    }
                }
            }

            PushFocus();
        }
    }
}
