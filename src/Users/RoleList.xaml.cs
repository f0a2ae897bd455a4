/*
 * Lists roles in a grid browsed from ONEX.ROLE, with a visible Name column and a hidden ID
 * primary-key column. New and Edit open NewEditRole as a modal dialog and pass it an IOParams
 * object. When the dialog sets Done, the grid moves to the new ID or refreshes in place. Focus
 * goes back to the grid after each action.
 */
using System;
using System.Windows;

namespace Dorleno.Users
{
    public partial class RoleList : Window
    {
        public RoleList()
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
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }

            PushFocus();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The hidden ID column is marked as the primary key; Edit_Click reads it from the current
        /// row, and New_Click moves to the ID the dialog returns.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column = new(DGridColumnType.TextBox, RolesGrid);

            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.FillGrid = true;
            // FillGrid lets Name take the spare width, since it is the only visible column.
            Column.Width = 600;

            RolesGrid.Columns.Add(Column);

            Column = new(DGridColumnType.TextBox, RolesGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;

            RolesGrid.Columns.Add(Column);

            RolesGrid.BrowseData = new SQLBrowse(RolesGrid, ConnectionString.Database, "ONEX.ROLE");
            RolesGrid.Start();
        }

        private void PushFocus()
        {
            RolesGrid.Focus();
        }

        /// <summary>
        /// Params.ID keeps its default, so NewEditRole runs in new mode. If it reports Done,
        /// RepositionNew moves to the ID it wrote back.
        /// </summary>
        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    IOParams Params = new();

                    NewEditRole SystemTools = new()
                    {
                        Params = Params,
                        Owner = this
                    };

                    SystemTools.ShowDialog();

                    if (Params.Done)
                    {
                        RolesGrid.RepositionNew(Params.ID.ToString());
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }

            PushFocus();
        }

        /// <summary>
        /// Does nothing on an empty grid. If the current row has no ID value, a data-read error is
        /// thrown and shown. After a save, RepositionRefresh reloads the grid at the current
        /// position.
        /// </summary>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (RolesGrid.HasRows())
                {
                    try
                    {
                        IOParams Params = new();

                        FieldValue field = RolesGrid.GetCurrentFieldValue("ID");

                        if (field.Present)
                        {
                            Params.ID = (int)field.Value;

                            NewEditRole SystemTools = new()
                            {
                                Params = Params,
                                Owner = this
                            };

                            SystemTools.ShowDialog();

                            if (Params.Done)
                            {
                                RolesGrid.RepositionRefresh();
                            }
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, Title);
                    }
                }
            }

            PushFocus();
        }
    }
}
