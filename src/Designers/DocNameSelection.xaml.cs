/*
 * A picker that lists document names from ONEX.DOCNAME in a DGrid and hands the chosen row back
 * through RetParams. The caller supplies RetParams before showing the window. On load the grid
 * gets a sortable NAME column and a hidden ID key, then moves to RetParams.ID when that is above
 * zero. Enter or the Select button copy the current row's ID and NAME into RetParams, clear
 * Cancelled and close. Escape, Cancel and the close control just close. The New button opens the
 * DocumentNames editor and then jumps to the ID it reports, or refreshes the grid.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;
using Dorleno.Miscellaneous;

namespace Dorleno.Designers
{
    public partial class DocNameSelection : Window
    {
        /// <summary>
        /// Window_Loaded reads ID, and Select writes ID, Name and Cancelled. Cancelled is only ever
        /// set to false here, so closing any other way leaves whatever value the caller put in it.
        /// </summary>
        public ReturnValue RetParams;

        public DocNameSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);            
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
                if (RetParams.ID > 0)
                {
                    DocNameGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception exp)
            {
                // Select only proceeds when IsValid() holds. This handler calls Invalidate before
                // showing the load error.
                this.Invalidate();
                ExceptionMessage.ShowError(exp, Title);
            }
            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn Column;

            // NAME is the sort column and fills the width. ID below is the hidden primary key,
            // which RepositionNew matches against the ID passed as a string.
            Column = new DGridColumn(DGridColumnType.TextBox, DocNameGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.FillGrid = true;
            DocNameGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, DocNameGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            DocNameGrid.Columns.Add(Column);

            DocNameGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            DocNameGrid.BrowseData = new SQLBrowse(DocNameGrid, ConnectionString.Database, "ONEX.DOCNAME", null, null);
            DocNameGrid.Start();
        }

        /// <summary>
        /// Returns true only for Enter and Escape, after running Select or Cancel. Every other key
        /// returns false and is left to the grid.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Cancel = false;
            switch (Key)
            {
                case Key.Enter:
                    Select();
                    Cancel = true;
                    break;
                case Key.Escape:
                    this.Cancel();
                    Cancel = true;
                    break;
            }
            return (Cancel);
        }

        private void Select()
        {
            if (this.IsValid())
            {
                if (DocNameGrid.HasRows())
                {
                    try 
                    {
                        // ID and NAME must both be present in the current row. A missing one
                        // throws DataReadError, which the catch below shows while the window stays
                        // open.
                        FieldValue FV = DocNameGrid.GetCurrentFieldValue("ID");
                        if (FV.Present)
                        {
                            RetParams.ID = (int)FV.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        FV = DocNameGrid.GetCurrentFieldValue("NAME");
                        if (FV.Present)
                        {
                            RetParams.Name = (string)FV.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        RetParams.Cancelled = false;
                        Close();
                    }
                    catch(Exception exp)
                    {
                        this.Invalidate();
                        ExceptionMessage.ShowError(exp, Title);
                    }
                }
            }
        }

        private void Cancel()
        {
            Close();
        }

        public void PushFocus()
        {
            DocNameGrid.Focus();
        }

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
            // Focus returns to the grid whether or not Select closed the window.
            PushFocus();
        }

        private void New_DocName_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Miscellaneous.DocumentNames FF = new Dorleno.Miscellaneous.DocumentNames();
                FF.Owner = this;
                FF.ShowDialog();
                // A LastID above zero makes the grid move to that document name. Otherwise it only
                // refreshes, so edits made in the editor still appear.
                if (FF.LastID > 0)
                {
                    DocNameGrid.RepositionNew(FF.LastID.ToString());
                }
                else
                {
                    DocNameGrid.RepositionRefresh();
                }
            }
            catch (Exception exp)
            {
                ExceptionMessage.ShowError(exp, "Error");
            }
            PushFocus();
        }
    }
}
