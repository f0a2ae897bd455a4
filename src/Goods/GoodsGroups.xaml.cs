/*
 * Runs a window that lists goods groups in a browse grid and also shows them as a tree built from
 * their parent links. StartGrid sets up the grid over ONEX.GOODSGROUP, and BuildGroupTree reads
 * all groups once and nests them through Traverse. New and Edit open NewEditGoodsGroup with an
 * IOParams and refresh or reposition the grid when it reports Done. Delete calls a stored
 * procedure through DeleteGroup, which shares its outcome with Delete_Click through the
 * ErrorResult and Forced fields, so a first refused attempt can be retried in forced mode. With
 * AutoSelect set, adding a group closes the window once the grid lands on the new row, leaving its
 * ID in LastID.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Goods
{
    public partial class GoodsGroups : Window
    {
        /// <summary>
        /// Outcome of the latest DeleteGroup call; Delete_Click reads it right after each call to
        /// choose whether to retry or reposition.
        /// </summary>
        public ErrorReturnResult ErrorResult = ErrorReturnResult.NoError;
        private string Forced = "N";
        /// <summary>
        /// When true, adding a group closes the window once the new row is current; see TrySelect.
        /// </summary>
        public bool AutoSelect;
        /// <summary>
        /// ID of the most recently added group, set by New_Click and compared by TrySelect.
        /// </summary>
        public int LastID;
        public GoodsGroups()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The grid is started first so its ActualHeight is available for sizing the tree
                // panel on the next line.
                StartGrid();
                TreeGrid.Height = GoodsGroupGrid.ActualHeight;
                BuildGroupTree();
            }
            catch (Exception Ex)
            {
                // The click handlers test IsValid before acting, and Invalidate runs here before
                // the error is shown.
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, Title);
            }
            PushFocus();
        }
        public void StartGrid()
        {
            // Three columns: the visible, sorted NAME column that fills the width, and hidden ID
            // and PARENT columns, where ID is the primary key used for repositioning and
            // GetCurrentFieldValue("ID").
            DGridColumn C = new(DGridColumnType.TextBox, GoodsGroupGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                FillGrid = true,
                Width = 440
            };
            GoodsGroupGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, GoodsGroupGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            GoodsGroupGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, GoodsGroupGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "PARENT",
                Footer = "",
                FieldName = "PARENT",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            GoodsGroupGrid.Columns.Add(C);
            // BrowseData has to be set before Start so the grid has a data source when it starts.
            GoodsGroupGrid.BrowseData = new SQLBrowse(GoodsGroupGrid, ConnectionString.Database, "ONEX.GOODSGROUP", null, null);
            GoodsGroupGrid.Start();
        }
        private void Window_Close(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void PushFocus()
        {
            GoodsGroupGrid.Focus();
        }
        private void Close_Click(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Reads every group in a single query, then builds the tree from rows whose PARENT is 0.
        /// If the read fails, the error is shown and the existing tree is left as it was, since the
        /// rebuild is skipped.
        /// </summary>
        private void BuildGroupTree()
        {
            DataTable Tbl = null;
            ErrorReturnResult RetVal = ErrorReturnResult.NoError;
            SqlConnection cn = null;
            try
            {
                cn = ConnectionString.GetConnection();
                SqlCommand cmd = new("SELECT ID, NAME, PARENT FROM ONEX.GOODSGROUP; ", cn);
                DataSet ds = new();
                SqlDataAdapter da = new(cmd);
                da.Fill(ds, "T");
                Tbl = ds.Tables["T"];
            }
            catch (Exception Ex)
            {
                RetVal = ExceptionMessage.ShowError(Ex, "Group Tree Read Error");
            }
            finally
            {
                // Runs whether or not the read succeeded, so the connection is released on both
                // paths.
                ConnectionString.CloseConnection(cn);
            }
            if (RetVal == ErrorReturnResult.NoError)
            {
                GroupTree.Items.Clear();
                foreach (DataRow Row in Tbl.Rows)
                {
                    if ((int)Row["PARENT"] == 0)
                    {
                        int ID = (int)Row["ID"];
                        // Top-level groups use the global highlight colour, while nested ones get
                        // LabelBrush in Traverse.
                        TreeViewItem TV = new()
                        {
                            Header = (string)Row["NAME"],
                            IsExpanded = true,
                            Foreground = Settings.Global.GeneralHighlight
                        };
                        GroupTree.Items.Add(TV);
                        Traverse(TV, Tbl, ID);
                    }
                }
            }
        }
        /// <summary>
        /// Scans the whole table at each level and attaches each row whose PARENT equals ParentID,
        /// then recurses on that row's ID; for rows (1,A,0), (2,B,1) and (3,C,2), BuildGroupTree
        /// roots A and this nests B under A and C under B.
        /// </summary>
        private void Traverse(TreeViewItem TV, DataTable T, int ParentID)
        {
            foreach (DataRow Row in T.Rows)
            {
                if ((int)Row["PARENT"] == ParentID)
                {
                    TreeViewItem TVChild = new()
                    {
                        Header = (string)Row["NAME"],
                        IsExpanded = true,
                        Foreground = AllColors.LabelBrush
                    };
                    TV.Items.Add(TVChild);
                    int ID = (int)Row["ID"];
                    Traverse(TVChild, T, ID);
                }
            }
        }
        /// <summary>
        /// Rebuilds the tree from the database, so groups added or deleted through the grid appear
        /// after a refresh.
        /// </summary>
        private void RefreshTree(object sender, RoutedEventArgs e)
        {
            BuildGroupTree();
            PushFocus();
        }
        private void GoodsTree(object sender, RoutedEventArgs e)
        {
            try
            {
                new GoodsTree
                {
                    Owner = this
                }.ShowDialog();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }
            PushFocus();
        }
        /// <summary>
        /// On Done, the grid moves to the new ID, and TrySelect may then close the window when
        /// AutoSelect is on.
        /// </summary>
        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    IOParams P = new();
                    new NewEditGoodsGroup
                    {
                        Params = P,
                        Owner = this
                    }.ShowDialog();
                    if (P.Done)
                    {
                        LastID = P.ID;
                        GoodsGroupGrid.RepositionNew(P.ID.ToString());
                        TrySelect();
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
            PushFocus();
        }
        public void TrySelect()
        {
            if (AutoSelect && this.IsValid() && GoodsGroupGrid.HasRows())
            {
                try
                {
                    FieldValue FV = GoodsGroupGrid.GetCurrentFieldValue("ID");
                    if (FV.Present && (int)FV.Value == LastID)
                    {
                        Close();
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
        }
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (GoodsGroupGrid.HasRows())
                {
                    try
                    {
                        IOParams P = new();
                        // The ID comes from the current grid row; if it cannot be read, the thrown
                        // DorlenoException is caught below and shown as an error.
                        FieldValue FV = GoodsGroupGrid.GetCurrentFieldValue("ID");
                        if (FV.Present)
                        {
                            P.ID = (int)FV.Value;
                            new NewEditGoodsGroup
                            {
                                Params = P,
                                Owner = this
                            }.ShowDialog();
                            if (P.Done)
                            {
                                // Refreshes the grid and keeps it positioned after the edited
                                // group is saved.
                                GoodsGroupGrid.RepositionRefresh();
                            }
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                    }
                    catch (Exception Ex)
                    {
                        ExceptionMessage.ShowError(Ex, Title);
                    }
                }
            }
            PushFocus();
        }
        /// <summary>
        /// Resets ErrorResult before the call, so afterwards it holds only this attempt's outcome:
        /// NoError on success, otherwise whatever ShowError returns.
        /// </summary>
        public void DeleteGroup(int ID)
        {
            ErrorResult = ErrorReturnResult.NoError;
            SqlConnection cn = null;
            try
            {
                cn = ConnectionString.GetConnection();
                SqlCommand cmd = new("EXEC ONEX.DELETEGOODSGROUP @OPERATOR, @SESSION, @ID, @FORCED; ", cn);
                cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                cmd.Parameters.AddWithValue("@ID", ID);
                cmd.Parameters.AddWithValue("@FORCED", Forced);
                cmd.ExecuteNonQuery();
            }
            catch (Exception Ex)
            {
                ErrorResult = ExceptionMessage.ShowError(Ex, "Delete Group");
            }
            finally
            {
                ConnectionString.CloseConnection(cn);
            }
        }
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && GoodsGroupGrid.HasRows())
            {
                FieldValue FVID = GoodsGroupGrid.GetCurrentFieldValue("ID");
                FieldValue FVNAME = GoodsGroupGrid.GetCurrentFieldValue("NAME");
                if (FVID.Present && FVNAME.Present)
                {
                    MessageBoxResult R = AlertBox.MessageBoxEx((string)FVNAME.Value + "\nDelete this category ?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (R == MessageBoxResult.Yes)
                    {
                        Forced = "N";
                        int ID = (int)FVID.Value;
                        DeleteGroup(ID);
                        // A Force result from the first, unforced attempt leads to exactly one
                        // retry with Forced set to "Y"; the grid is repositioned only if the last
                        // attempt ends with NoError.
                        if (ErrorResult == ErrorReturnResult.Force)
                        {
                            Forced = "Y";
                            DeleteGroup(ID);
                        }
                        if (ErrorResult == ErrorReturnResult.NoError)
                        {
                            GoodsGroupGrid.RepositionDelete();
                        }
                    }
                }
            }
            // Every action ends by returning keyboard focus to the grid.
            PushFocus();
        }
    }
}
