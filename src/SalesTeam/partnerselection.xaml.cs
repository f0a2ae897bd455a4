/*
 * Lets the user pick a partner from a browse grid over ONEX.S_PARTNER and returns the choice
 * through RetParams. The caller must set RetParams before showing the window, because
 * Window_Loaded reads its ID to position the grid. Return or the Select button copies the current
 * row's ID and NAME into RetParams, clears Cancelled and closes. Escape or the Cancel button
 * closes without changing RetParams.
 */
namespace Dorleno.SalesTeam
{
    using System;
    using System.Windows;
    using System.Windows.Input;

    public partial class PartnerSelection : Window
    {
        /// <summary>
        /// Serves as both input and output: ID on entry chooses the row to show, and a successful
        /// Select writes ID, Name and Cancelled back.
        /// </summary>
        public ReturnValue RetParams { get; set; }

        public PartnerSelection()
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
                    PartnerGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, Title);
            }
            // Focus goes to the grid even after a load error, because this call sits outside the
            // try.
            PushFocus();
        }

        public void StartGrid()
        {
            // NAME is the visible, sortable column that fills the grid width; ID is hidden but
            // marked as the primary key and is the value Select reads back.
            DGridColumn ColName = new DGridColumn(DGridColumnType.TextBox, PartnerGrid);
            ColName.DataType = DGridDataType.String;
            ColName.Header = "Name";
            ColName.Footer = "";
            ColName.FieldName = "NAME";
            ColName.IsSortColumn = true;
            ColName.Width = 400;
            ColName.FillGrid = true;
            PartnerGrid.Columns.Add(ColName);
            DGridColumn ColID = new DGridColumn(DGridColumnType.TextBox, PartnerGrid);
            ColID.DataType = DGridDataType.Integer;
            ColID.Header = "ID";
            ColID.Footer = "";
            ColID.FieldName = "ID";
            ColID.IsPrimaryKey = true;
            ColID.Hidden = true;
            ColID.HorizontalContentAlignment = HorizontalAlignment.Right;
            PartnerGrid.Columns.Add(ColID);
            // Key presses in the grid are routed to ProcessKey.
            PartnerGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            PartnerGrid.BrowseData = new SQLBrowse(PartnerGrid, ConnectionString.Database, "ONEX.S_PARTNER", null, null);
            PartnerGrid.Start();
        }

        public bool ProcessKey(DGrid Grid, Key Key)
        {
            // True is returned only for the two keys handled here, Return and Escape; any other
            // key gives false.
            bool PK = false;
            switch (Key)
            {
                case Key.Return:
                    Select();
                    PK = true;
                    break;
                case Key.Escape:
                    Cancel();
                    PK = true;
                    break;
            }
            return PK;
        }
        
        private void Select()
        {
            // Nothing happens when the grid is empty or IsValid is false.
            if (this.IsValid() && PartnerGrid.HasRows())
            {
                try
                {
                    FieldValue Val = PartnerGrid.GetCurrentFieldValue("ID");
                    if (Val.Present)
                    {
                        RetParams.ID = (int)Val.Value;
                    }
                    else
                    {
                        // A missing ID or NAME throws before Cancelled is cleared, so the window
                        // stays open; if only NAME is missing, ID has already been written.
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    Val = PartnerGrid.GetCurrentFieldValue("NAME");
                    if (Val.Present)
                    {
                        RetParams.Name = (string)Val.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    RetParams.Cancelled = false;
                    Close();
                }
                catch (Exception Ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
        }

        /// <summary>
        /// Closing this way leaves RetParams.Cancelled as the caller set it.
        /// </summary>
        private void Cancel()
        {
            Close();
        }
        public void PushFocus()
        {
            PartnerGrid.Focus();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            // Focus returns to the grid so keyboard selection can continue after a Select that did
            // not close the window.
            Select();
            PushFocus();
        }
    }
}
