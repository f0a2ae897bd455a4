/*
 * Lets the caller pick one brand or document type from a grid and returns the choice through
 * RetParams. Before showing the window, the caller fills in Type and Document, and optionally ID.
 * The list comes from ONEX.BRAND for Type "B", and otherwise from ONEX.SALETYPE filtered by
 * Document, starting on the row with the given ID. Enter or the Select button copies the current
 * row's ID and Name back and clears Cancelled. Escape, Cancel or the close control just close the
 * window, leaving Cancelled as the caller set it.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Goods
{
    public partial class BrandSelection : Window
    {
        /// <summary>
        /// The return parameters in or out 
        /// </summary>
        public ReturnValue RetParams;

        /// <summary>
        /// The title of this window which changes with the type of call
        /// </summary>
        private string EntityName = "";

        public BrandSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// RepositionNew runs after the filter is set, on the filtered grid; an ID of 0 or less
        /// skips it and leaves the grid where Start put it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (RetParams.Type == "B")
            {
                EntityName = "Brand";
            }
            else
            {
                EntityName = "Document Type";
            }
            Title = "Select " + EntityName;
            try
            {
                StartGrid();
                if (RetParams.Type != "B") SetFilter();
                if (RetParams.ID > 0  ) BSGrid.RepositionNew(RetParams.ID.ToString());
            }
            catch (Exception Ex)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(Ex, Title);
            }
            PushFocus();
        }

        private void SetFilter()
        {
            // With Document 5 the where text is "DOCUMENT  = 5". Unlike Brand, the document comes
            // fixed from the caller, so this runs once at load.
            string FilterCaption = "DOCUMENT  = " + RetParams.Document.ToString();
            BSGrid.AddWhere("DOC", FilterCaption);
            BSGrid.Reset();
        }

        public void StartGrid()
        {
            DGridColumn dgridColumn = new DGridColumn(DGridColumnType.TextBox, BSGrid);
            dgridColumn.DataType = DGridDataType.String;
            dgridColumn.Header = "Name";
            dgridColumn.Footer = "";
            dgridColumn.FieldName = "NAME";
            dgridColumn.IsSortColumn = true;
            dgridColumn.Width = 300;
            BSGrid.Columns.Add(dgridColumn);

            dgridColumn = new DGridColumn(DGridColumnType.TextBox, BSGrid);
            dgridColumn.DataType = DGridDataType.Integer;
            dgridColumn.Header = "ID";
            dgridColumn.Footer = "";
            dgridColumn.FieldName = "ID";
            dgridColumn.IsPrimaryKey = true;
            dgridColumn.Hidden = true;
            dgridColumn.HorizontalContentAlignment = HorizontalAlignment.Center;
            BSGrid.Columns.Add(dgridColumn);

            // Routes grid key presses to ProcessKey so Enter and Escape act on the window.
            BSGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            BSGrid.BrowseData = new SQLBrowse(BSGrid, ConnectionString.Database, RetParams.Type == "B" ? "ONEX.BRAND" : "ONEX.SALETYPE", null, null);

            BSGrid.Start();
        }

        /// <summary>
        /// Process basic grid keys
        /// </summary>
        /// <param name="Key">Key being processed</param>
        /// <returns>True if the keys has been handled</returns>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            // Keys other than Enter and Escape return false, reporting them as not handled.
            bool Handled = false;

            switch (Key)
            {
                case Key.Enter:
                    Select();
                    Handled = true;
                    break;
                case Key.Escape:
                    Cancel();
                    Handled = true;
                    break;
            }
            return Handled;
        }

        /// <summary>
        /// Both ID and NAME must be readable. If either is absent, a DataReadError is thrown, the
        /// window is invalidated so further Select calls do nothing, and it stays open with
        /// Cancelled unchanged. ID may already have been written to RetParams when NAME fails.
        /// </summary>
        private void Select()
        {
            if (WinExtension.IsValid(this) && BSGrid.HasRows())
            {
                try
                {
                    var currentValue = BSGrid.GetCurrentFieldValue("ID");
                    if (currentValue.Present)
                    {
                        RetParams.ID = (int)currentValue.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    currentValue = BSGrid.GetCurrentFieldValue("NAME");
                    if (currentValue.Present)
                    {
                        RetParams.Name = (string)currentValue.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // Cleared only here, after both values are stored, so the caller sees a
                    // successful pick only when ID and Name were both read.
                    RetParams.Cancelled = false;
                    Close();
                }
                catch (Exception Ex)
                {
                    WinExtension.Invalidate(this);
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
        }

        private void Cancel()
        {
            Close();
        }

        public void PushFocus()
        {
            BSGrid.Focus();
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
            PushFocus();
        }

        /// <summary>
        /// Uses the global Settings.AutoSelect flag rather than a field of this window. It selects
        /// and closes only when the current row's ID equals the given ID; reading errors are shown
        /// without closing.
        /// </summary>
        public void TrySelect(int ID)
        {
            if (Settings.AutoSelect && WinExtension.IsValid(this) && BSGrid.HasRows())
            {
                try
                {
                    var currentValue = BSGrid.GetCurrentFieldValue("ID");
                    if (currentValue.Present)
                    {
                        if ((int)currentValue.Value == ID)
                        {
                            Select();
                        }
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
        }
    }
}
