/*
 * Shows the stored narration templates in a grid and hands the chosen one back to the caller
 * through RetParams. On load it builds the columns, starts browsing ONEX.NARRATION, and moves to
 * the row whose ID matches RetParams.ID when one was passed in. Each repaint copies the current
 * row's hidden TEMPLATE text into the Narration block under the grid. Enter or the Select button
 * copies ID, NAME and TEMPLATE into RetParams, clears Cancelled and closes. Escape, Cancel or the
 * close mark close without touching RetParams, so the caller reads Cancelled to learn whether a
 * choice was made.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Miscellaneous
{
    public partial class NarrationSelection : Window
    {
        /// <summary>
        /// Read in Window_Loaded for the starting row and written only by a successful Select, so
        /// the caller assigns it before the window loads.
        /// </summary>
        public ReturnValue RetParams;

        public NarrationSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Any failure while building or positioning the grid marks the window invalid, which stops
        /// Select from returning a row. Focus is pushed to the grid either way.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();

                // An ID of zero or less leaves the grid on its default row.
                if (RetParams.ID > 0)
                {
                    NarrationGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception Ex)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(Ex, this.Title);
            }

            PushFocus();
        }

        /// <summary>
        /// Only NAME is visible and sortable. TEMPLATE and ID are hidden but are still read by
        /// field name in NarrationAfterPaint and Select, and ID is the key that RepositionNew
        /// matches.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Col;

            Col = new DGridColumn(DGridColumnType.TextBox, NarrationGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Name";
            Col.Footer = "";
            Col.FieldName = "NAME";
            Col.IsSortColumn = true;
            Col.FillGrid = true;
            NarrationGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, NarrationGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Narration";
            Col.Footer = "";
            Col.FieldName = "TEMPLATE";
            Col.Hidden = true;
            NarrationGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, NarrationGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            Col.IsPrimaryKey = true;
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            NarrationGrid.Columns.Add(Col);

            NarrationGrid.ProcessKey = ProcessKey;
            NarrationGrid.AfterPaintAction = NarrationAfterPaint;
            NarrationGrid.BrowseData = new SQLBrowse(NarrationGrid, ConnectionString.Database, "ONEX.NARRATION");
            NarrationGrid.Start();
        }

        /// <summary>
        /// Keeps the preview in step with the current row. An empty grid clears it, and a row with
        /// no TEMPLATE value raises a read error that invalidates the window.
        /// </summary>
        public void NarrationAfterPaint(DGrid Grid)
        {
            if (NarrationGrid.HasRows())
            {
                try
                {
                    FieldValue Fv = NarrationGrid.GetCurrentFieldValue("TEMPLATE");
                    if (Fv.Present)
                    {
                        Narration.Text = (string)Fv.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception Ex)
                {
                    WinExtension.Invalidate(this);
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            else
            {
                Narration.Text = "";
            }
        }

        /// <summary>
        /// Returns true only for Enter and Escape, and every other key is reported as unprocessed.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Processed = false;

            switch (Key)
            {
                case Key.Enter:
                    Select();
                    Processed = true;
                    break;
                case Key.Escape:
                    Cancel();
                    Processed = true;
                    break;
            }
            return Processed;
        }

        /// <summary>
        /// Does nothing on an invalidated window or an empty grid. Each field is written as soon as
        /// it is read, so a missing later field throws after ID or Name has already changed, while
        /// Cancelled keeps its earlier value.
        /// </summary>
        private void Select()
        {
            if (WinExtension.IsValid(this) && NarrationGrid.HasRows())
            {
                try
                {
                    FieldValue Fv;

                    Fv = NarrationGrid.GetCurrentFieldValue("ID");
                    if (Fv.Present)
                    {
                        RetParams.ID = (int)Fv.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Fv = NarrationGrid.GetCurrentFieldValue("NAME");
                    if (Fv.Present)
                    {
                        RetParams.Name = (string)Fv.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Fv = NarrationGrid.GetCurrentFieldValue("TEMPLATE");
                    if (Fv.Present)
                    {
                        RetParams.Narration = (string)Fv.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    RetParams.Cancelled = false;
                    this.Close();
                }
                catch (Exception Ex)
                {
                    WinExtension.Invalidate(this);
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
        }

        /// <summary>
        /// Closes without changing RetParams, so Cancelled stays as the caller set it.
        /// </summary>
        private void Cancel()
        {
            this.Close();
        }

        public void PushFocus()
        {
            NarrationGrid.Focus();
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
            // Focus returns to the grid afterwards, which matters only when Select left the window
            // open.
            Select();
            PushFocus();
        }
    }
}
