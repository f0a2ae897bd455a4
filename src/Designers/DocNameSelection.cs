/*
 * Lets the user pick a document name from the ONEX.DOCNAME table and returns it through RetParams.
 * The grid shows NAME sorted, with ID hidden as the primary key used for repositioning. Enter and
 * Escape go through ProcessKey to the same Select and Cancel paths the buttons use. A successful
 * pick writes ID and Name into RetParams and clears Cancelled; closing any other way leaves
 * RetParams as the caller passed it. New opens the document-name editor and then moves to or
 * refreshes the list.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Dorleno.Presentation.Controls;

namespace Dorleno.Designers
{
    /// <summary>
    /// Interaction logic for DocNameSelection.xaml
    /// </summary>
    public partial class DocNameSelection : Window
    {
        /// <summary>
        /// Supplied by the caller; an ID above zero on entry preselects that record when the window
        /// opens.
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
                this.StartGrid();
                if (this.RetParams.ID > 0)
                {
                    // RepositionNew takes the key as text and matches it against the ID
                    // primary-key column.
                    this.DocNameGrid.RepositionNew(this.RetParams.ID.ToString());
                }
            }
            catch (Exception e1)
            {
                // Marks the window invalid after a load failure; Select checks that mark before it
                // acts.
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(e1, this.Title);
            }
            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn c1 = new DGridColumn(DGridColumnType.TextBox, this.DocNameGrid);
            c1.DataType = DGridDataType.String;

            c1.Header = "Name";
            c1.Footer = "";
            c1.FieldName = "NAME";

            c1.IsSortColumn = true;
            c1.FillGrid = true;
            this.DocNameGrid.Columns.Add(c1);

            c1 = new DGridColumn(DGridColumnType.TextBox, this.DocNameGrid);
            c1.DataType = DGridDataType.Integer;

            c1.Header = "ID";
            c1.Footer = "";
            c1.FieldName = "ID";

            c1.IsPrimaryKey = true;

            c1.Hidden = true;
            c1.HorizontalContentAlignment = HorizontalAlignment.Right;

            this.DocNameGrid.Columns.Add(c1);

            this.DocNameGrid.ProcessKey = new DGridProcessKey(this.ProcessKey);
            this.DocNameGrid.BrowseData = new SQLBrowse(this.DocNameGrid, ConnectionString.Database, "ONEX.DOCNAME");
            this.DocNameGrid.Start();
        }

        /// <summary>
        /// Returns true for Enter and Escape after handling them here; every other key returns
        /// false.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool ret = false;
            switch (Key)
            {
                case Key.Enter:
                    this.Select();
                    ret = true;
                    break;
                case Key.Escape:
                    this.Cancel();
                    ret = true;
                    break;
            }
            return ret;
        }

        private void Select()
        {
            // Skipped when an earlier error has marked the window invalid.
            if (WinExtension.IsValid(this))
            {
                if (this.DocNameGrid.HasRows())
                {
                    try
                    {
                        // Both ID and NAME must be present in the current row. A missing one
                        // raises DataReadError, and the catch invalidates the window and shows the
                        // error, leaving Cancelled untouched.
                        FieldValue F = this.DocNameGrid.GetCurrentFieldValue("ID");

                        if (F.Present)
                            this.RetParams.ID = (int)F.Value;
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        F = this.DocNameGrid.GetCurrentFieldValue("NAME");

                        if (F.Present)
                            this.RetParams.Name = (string)F.Value;
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        // Cancelled becomes false only here, after both values have been read.
                        this.RetParams.Cancelled = false;
                        this.Close();
                    }
                    catch (Exception e1)
                    {
                        WinExtension.Invalidate(this);
                        ExceptionMessage.ShowError(e1, this.Title);
                    }
                }
            }
        }

        /// <summary>
        /// Does not touch RetParams, so Cancelled keeps the value the caller gave it.
        /// </summary>
        private void Cancel()
        {
            this.Close();
        }

        public void PushFocus()
        {
            this.DocNameGrid.Focus();
        }

        private void Close_Click(object sender, MouseButtonEventArgs e)
        {
            this.Cancel();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Cancel();
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            this.Select();
            this.PushFocus();
        }

        private void New_DocName_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Miscellaneous.DocumentNames D = new Miscellaneous.DocumentNames();

                D.Owner = this;
                D.ShowDialog();

                // When the editor reports a LastID above zero, the grid jumps to that record;
                // otherwise it refreshes in place.
                if (D.LastID > 0)
                {
                    this.DocNameGrid.RepositionNew(D.LastID.ToString());
                }
                else
                {
                    this.DocNameGrid.RepositionRefresh();
                }
            }
            catch (Exception ex) { ExceptionMessage.ShowError(ex, "Error"); }

            PushFocus();
        }
    }
}
