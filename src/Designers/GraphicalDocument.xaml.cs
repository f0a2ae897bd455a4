/*
 * Implements a WPF designer for a graphical print form. It lays out header, body-row and footer
 * bands against the printer's printable area, and lets the user add, select, nudge, align and
 * resize GraphicalField controls. On load it reads the page size from a default PrintDialog, then
 * the image names, then the stored form text for Params.ID; GraphicalField.StringToTables turns
 * that text into a DataTable, and BuildFromTables turns the table into fields. Saving runs the
 * other way: BuildFields stamps the page settings on every field into a fresh control table, and
 * TablesToString serialises it to a .GPF file or to the ONEX.SAVEPRINTFORMTEXT procedure. Started
 * holds back handlers that fire while the window is still being built, and SuppressSelection stops
 * the list's selection event from undoing selections the code sets itself.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace Dorleno.Designers
{
    /// <summary>
    /// Interaction logic for GraphicalDocument.xaml
    /// </summary>
    public partial class GraphicalDocument : Window
    {
        /// <summary>
        /// Read for Name on load and for ID by GetData and Save_Click; Save_Click sets Done to true
        /// after a successful database write. Window_Loaded reads Params.Name before its try block,
        /// so it must be assigned before the window is shown.
        /// </summary>
        public IOParams Params;
        /// <summary>
        /// Page geometry in WPF device-independent units. The three band heights are the header, a
        /// single body row and the footer. ArrangePageParts adds the top and bottom margins to the
        /// header and footer bands. A loaded form replaces these defaults with the values stored on
        /// its first field.
        /// </summary>
        public double HeaderHeight = 100,BodyHeight = 20,FooterHeight = 100,LeftMargin = 30,TopMargin = 30,RightMargin = 30,BottomMargin = 30;
        /// <summary>
        /// Offsets copied from the first loaded field and shown in the HStart and FEnd boxes.
        /// SetCommonFields reads those boxes when saving, not these fields.
        /// </summary>
        public double HeaderStart,FooterEnd;
        /// <summary>
        /// Printable area of the chosen printer. It stays at the struct default of zero until
        /// SetPageSize accepts a PrintDialog.
        /// </summary>
        public Size PageSize;
        /// <summary>
        /// Handed unchanged to FieldBox when the "Field" menu action runs.
        /// </summary>
        public List<PrintField> PrintFields;
        /// <summary>
        /// Image names from ONEX.IMAGE followed by the three PrintHelper entries for barcode, QR
        /// code and image. It is offered to FieldBox.
        /// </summary>
        public List<string> Pictures;
        /// <summary>
        /// Bound as the ItemsSource of the Controls list, so fields added or removed here appear in
        /// the list. Every selection, alignment and drawing loop in this class walks it.
        /// </summary>
        public ObservableCollection<GraphicalField> GraphicalFields;
        /// <summary>
        /// Control table, reassigned each time. It holds either the table just parsed from stored
        /// text or the one BuildFields makes for saving.
        /// </summary>
        public DataTable T;
        /// <summary>
        /// "Y" or "N" flag, mirrored in the FullPage checkbox.
        /// </summary>
        public string FullFirstPage = "Y";
        /// <summary>
        /// ExitCalled lets a deliberate Close skip the confirmation in Window_Closing.
        /// SuppressSelection mutes Control_Selected. Started becomes true at the end of
        /// Window_Loaded.
        /// </summary>
        public bool ExitCalled,SuppressSelection,Started;
        //-----------------------------------------
        public GraphicalDocument()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the named XAML elements already exist when the
            // shared window settings are applied.
            CommonProperties.SetWindowProperties(this);
        }
        //------------------------------------------
        private void Window_Loaded(object sender,RoutedEventArgs e)
        {
            FormName.Text = Params.Name;
            //-------------------------------------
            try
            {
                Window_NoBorder.Background = Settings.Global.FullDark;
                // The collection is created and bound before GetData, because BuildFromTables
                // clears it and then reads GraphicalFields[0].
                GraphicalFields = [];
                Controls.ItemsSource = GraphicalFields;
                PrintDialog PD = new();
                // Order matters. The page size comes first so ArrangePageParts works with real
                // printer dimensions. Images come before data so the Watermark combo already holds
                // the stored picture name when BuildFromTables selects it.
                SetPageSize(PD);
                GetImages();
                GetData();
            }
            catch(Exception ex)
            {
                // Save_Click later checks this.IsValid() before writing, so a failed load blocks
                // saving.
                this.Invalidate();
                ExceptionMessage.ShowError(ex,Title);
            }
            // Set even when loading failed. From here on the slider, checkbox and list handlers
            // take effect instead of ignoring events raised during start-up.
            Started = true;
            SetHelp();
            // Gives FormViewer the keyboard focus so arrow keys arrive in Window_KeyDown with
            // FormViewer as their source.
            PushFocus();
        }
        //-----------------------------------
        private void SetHelp()
        {
            // Builds the help tooltip as one TextBlock by chaining AddText and AddLineBreak.
            // Orange-red runs name the buttons the text refers to.
            HelpBox.ToolTip = new TextBlock().AddLineBreak()
                                              .AddText("To add Text, Field or Image to the document click on ")
                                              .AddText("Add Control",FontStyles.Normal,FontWeights.Normal,Brushes.OrangeRed)
                                              .AddText(".")
                                              .AddLineBreak()
                                              .AddText("To set the properties of a control, select it first and then click on it")
                                              .AddLineBreak()
                                              .AddText("with the right mouse button.")
                                              .AddLineBreak()
                                              .AddLineBreak()
                                              .AddText("To set the size or alignment property to a group of controls together, ")
                                              .AddLineBreak()
                                              .AddText("select them one after the other while the ").AddText("Ctrl",FontStyles.Normal,FontWeights.Normal,Brushes.OrangeRed).AddText(" key is down.")
                                              .AddLineBreak()
                                              .AddText("Once a group of controls is selected click on the appropriate button below")
                                              .AddLineBreak()
                                              .AddText("Control Group Size",FontStyles.Normal,FontWeights.Normal,Brushes.OrangeRed).AddText(" or ").AddText("Control Group Alignment",FontStyles.Normal,FontWeights.Normal,Brushes.OrangeRed).AddText(".")
                                              .AddLineBreak()
                                              .AddLineBreak().AddText("Compact Printing",FontStyles.Normal,FontWeights.Bold)
                                              .AddLineBreak()
                                              .AddLineBreak()
                                              .AddText("To use the Header and Footer spaces for the body in a muti-page document enter ")
                                              .AddLineBreak()
                                              .AddText("Header Offset",FontStyles.Normal,FontWeights.Normal,Brushes.OrangeRed).AddText(" and ").AddText("Footer Offset",FontStyles.Normal,FontWeights.Normal,Brushes.OrangeRed)
                                              .AddLineBreak()
                                              .AddText("so that the remaining spaces in them are used for the body to print more item rows in a page.")
                                              .AddLineBreak()
                                              .AddLineBreak()
                                              .AddText("Check ").AddText("Print Full Page",FontStyles.Normal,FontWeights.Normal,Brushes.OrangeRed).AddText(" when the document contains only one page and you want the footer")
                                              .AddLineBreak()
                                              .AddText("to be printed at the bottom of the page always even if there is only one row.")
                                              .AddLineBreak();
        }
        //-------------------------------------------
        public void GetData()
        {
            // Starts as null so the finally block has a value to pass even when GetConnection
            // itself throws.
            SqlConnection Conn = null;
            try
            {
                Conn = ConnectionString.GetConnection();
                // The form ID goes in as a parameter rather than being concatenated into the SQL
                // text.
                var Cmd = new SqlCommand("SELECT FORMTEXT FROM ONEX.PRINTFORM WHERE ID = @ID;",Conn);
                Cmd.Parameters.AddWithValue("@ID",Params.ID);
                // ExecuteScalar gives null when no row matches and DBNull for a NULL column. The
                // as-cast maps both to null, so a form with no stored text opens empty with the
                // default bands.
                string S = Cmd.ExecuteScalar() as string;
                if(!string.IsNullOrEmpty(S))
                {
                    // Item1 is the success flag and Item2 the parsed table. When Item1 is false, T
                    // and the design are left untouched.
                    var R = GraphicalField.StringToTables(S);
                    if(R.Item1)
                    { T = R.Item2; BuildFromTables(); }
                }
            }
            catch(Exception ex)
            {
                // Marks the window so the IsValid check in Save_Click refuses to save over a form
                // that failed to load.
                this.Invalidate();
                ExceptionMessage.ShowError(ex,Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Conn);
            }
        }
        //---------------------------------------------
        public void GetImages(int ID = 0) 
        {
            // Pictures is rebuilt here. "(None)" goes in as Watermark item 0, which BuildFields
            // and BuildFromTables treat as "no watermark".
            Pictures = [];
            Watermark.Items.Add("(None)");
            SqlConnection Conn = null;
            try
            {
                Conn = ConnectionString.GetConnection();
                var Cmd = new SqlCommand("SELECT NAME FROM ONEX.IMAGE ORDER BY NAME;" , Conn);
                // Fills a DataSet table named "T" with one row per image, already sorted by name.
                var DS = new DataSet(); SqlDataAdapter DA = new(Cmd); DA.Fill(DS,"T");
                var Table = DS.Tables["T"];
                for (int i = 0; i < Table.Rows.Count; i++)
                {
                    // Each name goes to both lists. A NULL NAME fails the string cast and lands in
                    // the catch, keeping the names read before it.
                    Pictures.Add((string)Table.Rows[i]["NAME"]);
                    Watermark.Items.Add((string)Table.Rows[i]["NAME"]);
                }
                // These three entries are added only to Pictures and only after a successful read,
                // so a watermark can only be a stored image.
                Pictures.Add(PrintHelper.Barcode); Pictures.Add(PrintHelper.QRCode); Pictures.Add(PrintHelper.Image);
            }
            catch(Exception ex)
            {
                ExceptionMessage.ShowError(ex,Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Conn);
            }
        }
        //------------------------------------------
        public void PushFocus()
        {
            // Guarded by Started so handlers fired during construction do not move the focus.
            if (Started) FormViewer.Focus();
        }
        //------------------------------------------
        public void SetPageSize(PrintDialog PD)
        {
            // Accepts the printer only if its printable height holds the three bands; margins are
            // not part of this test. With the defaults, 100 + 20 + 100 = 220 is the minimum.
            // Otherwise PageSize stays as it was and an alert is shown.
            if (PD.PrintableAreaHeight >= HeaderHeight + BodyHeight + FooterHeight)
            {
                PageSize.Width = PD.PrintableAreaWidth;
                PageSize.Height = PD.PrintableAreaHeight;
                // Reports the paper name, the width and height to three decimals, and the
                // orientation from the dialog's PrintTicket.
                PageReport.Text = "Paper : " + PD.PrintTicket.PageMediaSize.PageMediaSizeName.ToString() + " (W: " + PageSize.Width.ToString("F3") + " H: " + PageSize.Height.ToString("F3") + ") Orientation : " + PD.PrintTicket.PageOrientation.ToString();
                // Re-lays out the bands and redraws every control for the new size.
                ArrangePageParts();
            }
            else
            { AlertBox.MessageBoxEx("Paper size is too small !","Error",MessageBoxButton.OK,MessageBoxImage.Information); }
        }
        //--------------------------------------------
        public void ArrangePageParts()
        {
            int N = 0;
            // Counts the body rows that fit between header and footer. Example: height 1056,
            // header and footer 100 each, margins 30 each gives (1056 - 260) / 20 = 39.8, floored
            // to 39. With BodyHeight 0 the division is skipped and N stays 0.
            if (BodyHeight > 0) N = (int)Math.Floor((PageSize.Height - (HeaderHeight + FooterHeight + TopMargin + BottomMargin)) / BodyHeight);
            PageBoard.Width = PageSize.Width;
            // The board shows only one body row, so its height is the bands plus the margins, not
            // the full page height.
            PageBoard.Height = HeaderHeight + BodyHeight + FooterHeight + TopMargin + BottomMargin;
            ///-----------------------
            Header.Width = PageBoard.Width;
            // The top margin is folded into the header band, and below the bottom margin into the
            // footer band, so controls in those bands are positioned including the margin.
            Header.Height = HeaderHeight + TopMargin;
            Body.Width = PageBoard.Width;
            Body.Height = BodyHeight;
            Footer.Width = PageBoard.Width;
            Footer.Height = FooterHeight + BottomMargin;
            Board.Width = PageBoard.Width;
            Board.Height = PageBoard.Height;
            // Gives FooterCanvas the footer's starting Y on the real page, for example 1056 - 130
            // = 926, even though the footer is drawn directly under the single body row.
            FooterCanvas.YStart = PageSize.Height - (FooterHeight + BottomMargin);
            //--------- Text ---------
            HeaderText.Text = "Header";
            BodyText.Text = "Body Row (" + N.ToString() + " Rows)";
            FooterText.Text = "Footer";
            // Draws the margin outline inside the page board from the four margin values.
            MarginRect.Margin = new Thickness(LeftMargin,TopMargin,RightMargin,BottomMargin);
            ///----------------------
            DrawControls();
        }
        //------------------------------------------------------
        private void Ruler_Checked(object sender,RoutedEventArgs e)
        {
            // Ignored until loading is done. It branches on IsChecked, so the same handler works
            // for both checking and unchecking.
            if (Started)
            {
                if (ShowRulers.IsChecked == true)
                {
                    // Shows the band canvases, band captions and margin outline together; the else
                    // branch collapses the same set.
                    HeaderCanvas.Visibility = Visibility.Visible; FooterCanvas.Visibility = Visibility.Visible;
                    HeaderText.Visibility = Visibility.Visible; BodyText.Visibility = Visibility.Visible; FooterText.Visibility = Visibility.Visible;
                    MarginRect.Visibility = Visibility.Visible;
                }
                else
                {
                    HeaderCanvas.Visibility = Visibility.Collapsed; FooterCanvas.Visibility = Visibility.Collapsed;
                    HeaderText.Visibility = Visibility.Collapsed; BodyText.Visibility = Visibility.Collapsed; FooterText.Visibility = Visibility.Collapsed;
                    MarginRect.Visibility = Visibility.Collapsed;
                }
            }
            PushFocus();
        }
        //------------------------------------------------
        public void DrawControls()
        {
            // Each field repositions itself on the board from its own properties and the current
            // bands.
            foreach(GraphicalField G in GraphicalFields) G.Draw();
        }
        //--------------------------------------------
        private void PageSize_Click(object sender,RoutedEventArgs e)
        {
            PrintDialog PD = new();
            // A cancelled dialog leaves the page size and the layout unchanged.
            if (PD.ShowDialog() == true)
            {
                SetPageSize(PD);
            }
            PushFocus();
        }
        //-------------------------------------------------
        private void PagePart_Click(object sender,RoutedEventArgs e)
        {
            // Each amount box gets the current value as a decimal. PagePart also receives PageSize
            // and this window as its owner.
            PagePart P = new()
            { PageSize = PageSize,
              Header = {OriginalAmount = (decimal)HeaderHeight} ,
              Body = {OriginalAmount = (decimal)BodyHeight} ,
              Footer = {OriginalAmount = (decimal)FooterHeight},
              LM = {OriginalAmount = (decimal)LeftMargin},
              TM = {OriginalAmount = (decimal)TopMargin},
              RM = {OriginalAmount = (decimal)RightMargin},
              BM = {OriginalAmount = (decimal)BottomMargin},
              Owner = this
            };
            P.ShowDialog();
            // Values are copied back only when the dialog was not cancelled, then converted to
            // double. ArrangePageParts then recomputes the bands and the row count.
            if (!P.Cancelled)
            {
                HeaderHeight = (double)P.Header.Amount; BodyHeight = (double)P.Body.Amount; FooterHeight = (double)P.Footer.Amount;
                LeftMargin = (double)P.LM.Amount; TopMargin = (double)P.TM.Amount; RightMargin = (double)P.RM.Amount; BottomMargin = (double)P.BM.Amount;
                ArrangePageParts();
            }
            PushFocus();
        }
        //----------------------------------------
        private void OPSlider_ValueChanged(object sender,RoutedPropertyChangedEventArgs<double> e)
        {
            if (Started)
            {
                // Changes only the on-screen opacity of every control. BuildFields does not read
                // OPSlider, so the saved form is unaffected.
                foreach (GraphicalField G in GraphicalFields)
                { G.PrintFormControl.Opacity = OPSlider.Value; }
            }
            PushFocus();
        }
        //----------------------------------------
        public bool GroupSelected()
        {
            // Counts selected fields; two or more make a group. The alignment and size buttons act
            // only on a group.
            int N = 0;
            foreach (GraphicalField G in GraphicalFields)
            {
                if (G.PrintFormControl.IsSelected) N++;
            }
            return N > 1;
        }
        //----------------------------------------
        public GraphicalField CurrentSelection()
        {
            // Returns the first selected field in list order, or null when none is selected.
            foreach (GraphicalField G in GraphicalFields)
            {
                if (G.PrintFormControl.IsSelected) return G;
            }
            return null;
        }
        //--------------------------------------------------------
        public void SelectControl(GraphicalField G,bool IsGroup)
        {
            // Mutes Control_Selected while the list selection is set from here. Otherwise that
            // handler would clear every selection and keep only the list item, breaking a Ctrl
            // group.
            SuppressSelection = true;
            if (!IsGroup)
            {
                // Plain click: only G stays selected and the list follows it.
                foreach (GraphicalField C in GraphicalFields) C.PrintFormControl.IsSelected = false;
                G.PrintFormControl.IsSelected = true;
                Controls.SelectedItem = G;
            }
            else
            {
                // Ctrl click toggles G. The list is synced only when at most one field remains
                // selected; with none, C is null and the list is left alone.
                G.PrintFormControl.IsSelected = !G.PrintFormControl.IsSelected;
                if (!GroupSelected())
                {
                    var C = CurrentSelection(); if (C != null) Controls.SelectedItem = C;
                }
            }
            SuppressSelection = false;
        }
        //--------------------------------------------
        private void Control_Selected(object sender,SelectionChangedEventArgs e)
        {
            // A user pick in the list selects that single field on the board. Picks made by code
            // are skipped through SuppressSelection.
            if(Started && !SuppressSelection)
            {
                foreach(GraphicalField G in GraphicalFields)
                    G.PrintFormControl.IsSelected = false;
                ((GraphicalField)Controls.SelectedItem).PrintFormControl.IsSelected = true;
            }
            PushFocus();
        }
        //-------------------------------------------------
        private void Window_KeyDown(object sender,KeyEventArgs e)
        {
            // Handled only when FormViewer has the focus, so arrow keys in other input controls
            // keep their normal behaviour.
            if(e.OriginalSource == FormViewer)
            {
                switch (e.Key)
                {
                    // Moves every selected field 1 unit right. Other controls use Left. Lines and
                    // rectangles are stored as two points, each in header (H) or footer (F)
                    // coordinates as StartPoint and EndPoint say, so both points shift together.
                    case Key.Right: { foreach(GraphicalField G in GraphicalFields)
                        {
                            if (G.PrintFormControl.IsSelected) {
                                if (G.PrintFormControl.Type != PrintControlType.Line && G.PrintFormControl.Type != PrintControlType.Rectangle)
                                    G.Left += 1;
                                else
                                {
                                    //-------------------------------
                                    if (G.StartPoint == "H") G.HXA += 1; else G.FXA += 1;
                                    if (G.EndPoint == "H") G.HXB += 1; else G.FXB += 1;
                                }
                            }
                        }
                        e.Handled = true;
                        break; }
                    //-------------------------------------------------------------------------
                    case Key.Left: { foreach (GraphicalField G in GraphicalFields)
                        {
                            if (G.PrintFormControl.IsSelected) {
                                // Left stops at 0. For lines and rectangles only the start X is
                                // checked before both X values drop by 1.
                                if (G.PrintFormControl.Type != PrintControlType.Line && G.PrintFormControl.Type != PrintControlType.Rectangle)
                                { if (G.Left > 0) G.Left -= 1; }
                                else
                                {
                                    //-------------------------------
                                    if (G.StartPoint == "H")
                                    { if (G.HXA > 0) { G.HXA -= 1; if (G.EndPoint == "H") G.HXB -= 1; else G.FXB -= 1; } }
                                    else
                                    { if (G.FXA > 0) { G.FXA -= 1; if (G.EndPoint == "H") G.HXB -= 1; else G.FXB -= 1; } }
                                }
                            }
                        }
                        e.Handled = true;
                        break; }
                    //------------------------------------------------------------------------
                    case Key.Up: { foreach (GraphicalField G in GraphicalFields)
                        {
                            if (G.PrintFormControl.IsSelected) {
                                // Up stops at 0. For lines and rectangles both Y values must be
                                // above 0, so HYA = 5 with HYB = 0 does not move at all.
                                if (G.PrintFormControl.Type != PrintControlType.Line && G.PrintFormControl.Type != PrintControlType.Rectangle)
                                { if (G.Top > 0) G.Top -= 1; }
                                else
                                {
                                    if (G.StartPoint == "H")
                                    {
                                        if (G.HYA > 0)
                                        {
                                            if (G.EndPoint == "H")
                                            { if (G.HYB > 0) { G.HYA -= 1; G.HYB -= 1; } }
                                            else { if (G.FYB > 0) { G.HYA -= 1; G.FYB -= 1; } }
                                        }
                                    }
                                    else
                                    {
                                        if (G.FYA > 0)
                                        {
                                            if (G.EndPoint == "H")
                                            { if (G.HYB > 0) { G.FYA -= 1; G.HYB -= 1; } }
                                            else { if (G.FYB > 0) { G.FYA -= 1; G.FYB -= 1; } }
                                        }
                                    }
                                }
                            }
                        }
                        e.Handled = true;
                        break; }
                    //-------------------------------
                    case Key.Down: {foreach (GraphicalField G in GraphicalFields)
                        {
                            if (G.PrintFormControl.IsSelected) {
                                // Down has no upper limit here; both points of a line or rectangle
                                // move down by 1.
                                if (G.PrintFormControl.Type != PrintControlType.Line && G.PrintFormControl.Type != PrintControlType.Rectangle)
                                    G.Top += 1;
                                else
                                {
                                    if (G.StartPoint == "H") G.HYA += 1; else G.FYA += 1;
                                    if (G.EndPoint == "H") G.HYB += 1; else G.FYB += 1;
                                }
                            }
                        }
                        e.Handled = true; break; }
                }
            }
            // Redraws after every key, including keys that were not handled.
            DrawControls();
        }
        //---------------------------------------------------
        private void Align_Left(object sender,RoutedEventArgs e)
        {
            if (GroupSelected())
            {
                // Lines and rectangles are left out of every group alignment and size operation.
                // Left edges 40, 25 and 60 all become 25.
                double Min = double.MaxValue;
                foreach (GraphicalField G in GraphicalFields)
		        {
                    if (G.PrintFormControl.Type != PrintControlType.Line && G.PrintFormControl.Type != PrintControlType.Rectangle && G.PrintFormControl.IsSelected) Min = Math.Min(Min,G.Left);
		        }
                foreach (GraphicalField G in GraphicalFields)
		        {
                    if (G.PrintFormControl.Type != PrintControlType.Line && G.PrintFormControl.Type != PrintControlType.Rectangle && G.PrintFormControl.IsSelected) G.Left = Min;
		        }
                DrawControls();
            }
            PushFocus();
        }
        //-------------------------------------------
        private void Align_Right(object sender,RoutedEventArgs e)
        {
            if (GroupSelected())
            {
                // Aligns the right edges to the rightmost one. Left 10 width 50 (edge 60) and left
                // 30 width 40 (edge 70) end with lefts 20 and 30.
                double Max = 0;
                foreach (GraphicalField G in GraphicalFields)
		        {
                    if (G.PrintFormControl.Type != PrintControlType.Line && G.PrintFormControl.Type != PrintControlType.Rectangle && G.PrintFormControl.IsSelected) Max = Math.Max(Max,G.Left + G.Width);
		        }
                foreach (GraphicalField G in GraphicalFields)
		        {
                    if (G.PrintFormControl.Type != PrintControlType.Line && G.PrintFormControl.Type != PrintControlType.Rectangle && G.PrintFormControl.IsSelected) G.Left = Max - G.Width;
		        }
                DrawControls();
            }
            PushFocus();
        }
        //-----------------------------
        private void Align_Top(object sender,RoutedEventArgs e)
        {
            if (GroupSelected())
            {
                // This local T is a flag and hides the table field of the same name. It turns
                // false when the selected controls sit in different page parts; Top is only
                // aligned when all share one part.
                bool T = true;
                string PPart = ""; double Min = double.MaxValue;
                foreach (GraphicalField G in GraphicalFields)
		        {
                    if (G.PrintFormControl.Type != PrintControlType.Line && G.PrintFormControl.Type != PrintControlType.Rectangle && G.PrintFormControl.IsSelected)
                    {
                        Min = Math.Min(Min,G.Top);
                        // The first control's PagePart becomes the reference that every later
                        // control is compared with.
                        if (string.IsNullOrEmpty(PPart)) PPart = G.PagePart;
                        else { if (PPart != G.PagePart) T = false; } 
                    }
		        }
                if (T)
                {
                    foreach (GraphicalField G in GraphicalFields)
		            {
                        if (G.PrintFormControl.Type != PrintControlType.Line && G.PrintFormControl.Type != PrintControlType.Rectangle && G.PrintFormControl.IsSelected) G.Top = Min;
		            }
                    DrawControls();
                }
                else AlertBox.MessageBoxEx("Selected controls do not belong to the same Page Part !","Align Top Edges",MessageBoxButton.OK,MessageBoxImage.Information);
            }
            PushFocus();
        }
        //------------------------------------------------
        private void Align_Bottom(object sender,RoutedEventArgs e)
        {
            if (GroupSelected())
            {
                // Same page-part check as Align_Top, aligning bottom edges instead. Top 10 height
                // 20 and top 5 height 40 give a bottom of 45, so the tops become 25 and 5.
                bool T = true;
                string PPart = ""; double Max = 0;
                foreach (GraphicalField G in GraphicalFields)
		        {
                    if (G.PrintFormControl.Type != PrintControlType.Line && G.PrintFormControl.Type != PrintControlType.Rectangle && G.PrintFormControl.IsSelected)
                    {
                        Max = Math.Max(Max,G.Top + G.Height);
                        if (string.IsNullOrEmpty(PPart)) PPart = G.PagePart;
                        else { if (PPart != G.PagePart) T = false; }
                    }
		        }
                if (T)
                {
                    foreach (GraphicalField G in GraphicalFields)
		            {
                        if (G.PrintFormControl.Type != PrintControlType.Line && G.PrintFormControl.Type != PrintControlType.Rectangle && G.PrintFormControl.IsSelected) G.Top = Max - G.Height;
		            }
                    DrawControls();
                }
                else AlertBox.MessageBoxEx("Selected controls do not belong to the same Page Part !","Align Bottom Edges",MessageBoxButton.OK,MessageBoxImage.Information);
            }
            PushFocus();
        }
        //------------------------------------------------
        private void Wide_Click(object sender,RoutedEventArgs e)
        {
            if (GroupSelected())
            {
                // Sets every selected width to the widest; Narrow_Click does the same with the
                // narrowest.
                double Max = 0;
                foreach (GraphicalField G in GraphicalFields)
		        {
                    if (G.PrintFormControl.Type != PrintControlType.Line && G.PrintFormControl.Type != PrintControlType.Rectangle && G.PrintFormControl.IsSelected) Max = Math.Max(Max,G.Width);
		        }
                foreach (GraphicalField G in GraphicalFields)
		        {
                    if (G.PrintFormControl.Type != PrintControlType.Line && G.PrintFormControl.Type != PrintControlType.Rectangle && G.PrintFormControl.IsSelected) G.Width = Max;
		        }
                DrawControls();
            }
            PushFocus();
        }
        //--------------------------------------------------
        private void Narrow_Click(object sender,RoutedEventArgs e)
        {
            if (GroupSelected())
            {
                double Min = double.MaxValue;
                foreach (GraphicalField G in GraphicalFields)
		        {
                    if (G.PrintFormControl.Type != PrintControlType.Line && G.PrintFormControl.Type != PrintControlType.Rectangle && G.PrintFormControl.IsSelected) Min = Math.Min(Min,G.Width);
		        }
                foreach (GraphicalField G in GraphicalFields)
		        {
                    if (G.PrintFormControl.Type != PrintControlType.Line && G.PrintFormControl.Type != PrintControlType.Rectangle && G.PrintFormControl.IsSelected) G.Width = Min;
		        }
                DrawControls();
            }
            PushFocus();
        }
        //----------------------------------------------------
        private void Tall_Click(object sender,RoutedEventArgs e)
        {
            if (GroupSelected())
            {
                // Sets every selected height to the tallest; Short_Click does the same with the
                // shortest.
                double Max = 0;
                foreach (GraphicalField G in GraphicalFields)
		        {
                    if (G.PrintFormControl.Type != PrintControlType.Line && G.PrintFormControl.Type != PrintControlType.Rectangle && G.PrintFormControl.IsSelected) Max = Math.Max(Max,G.Height);
		        }
                foreach (GraphicalField G in GraphicalFields)
		        {
                    if (G.PrintFormControl.Type != PrintControlType.Line && G.PrintFormControl.Type != PrintControlType.Rectangle && G.PrintFormControl.IsSelected) G.Height = Max;
		        }
                DrawControls();
            }
            PushFocus();
        }
        //---------------------------------------------------
        private void Short_Click(object sender,RoutedEventArgs e)
        {
            if (GroupSelected())
            {
                double Min = double.MaxValue;
                foreach (GraphicalField G in GraphicalFields)
		        {
                    if (G.PrintFormControl.Type != PrintControlType.Line && G.PrintFormControl.Type != PrintControlType.Rectangle && G.PrintFormControl.IsSelected) Min = Math.Min(Min,G.Height);
		        }
                foreach (GraphicalField G in GraphicalFields)
		        {
                    if (G.PrintFormControl.Type != PrintControlType.Line && G.PrintFormControl.Type != PrintControlType.Rectangle && G.PrintFormControl.IsSelected) G.Height = Min;
		        }
                DrawControls();
            }
            PushFocus();
        }
        //--------------------------------------------------
        public void MenuAction(object sender,RoutedEventArgs e)
        {
            // Each context-menu item's Tag pairs the owning PrintFormControl with an action name.
            // The field is reached through the control's GraphicalField link.
            var Item = (KeyValuePair<PrintFormControl,string>)((MenuItem)e.Source).Tag;
            GraphicalField G = Item.Key.GraphicalField;
            // Each dialog is modal and edits G directly. An action name that matches no case opens
            // nothing but still redraws.
            switch(Item.Value)
            {
                case "Font":
                    { new FontAlign() { GraphicalField = G, Owner = this }.ShowDialog();
                      break; }
                case "Opacity":
                    { new SizeBox() { GraphicalField = G, Owner = this }.ShowDialog();
                      break; }
                case "Description":
                    { new DescriptionBox { GraphicalField = G, Owner = this }.ShowDialog();
                      break; }
                case "Field":
                    { new FieldBox() { GraphicalField = G, PrintFields = PrintFields, Pictures = Pictures, Owner = this }.ShowDialog();
                      break; }
                case "Line":
                    {
                        // "Line" opens LineBox for lines and RectangleBox for every other type.
                        if (G.PrintFormControl.Type == PrintControlType.Line)
                            new LineBox() { GraphicalField = G, Owner = this }.ShowDialog();
                        else new RectangleBox() { GraphicalField = G, Owner = this }.ShowDialog();
                    break; }
            }
            DrawControls();
            PushFocus();
        }
        //---------------------------------------
        private void Add_Click(object sender,RoutedEventArgs e)
        {
            // AddControl receives this window so it can place new fields in it; the board is
            // redrawn after it closes.
            new AddControl() { GraphicalDocument = this,Owner = this }.ShowDialog();
            DrawControls();
            PushFocus();
        }
        //-----------------------------------------------
        private void Properties_Click(object sender,RoutedEventArgs e)
        {
            // Opens the selected field's own context menu, giving the same actions as a right
            // click.
            if (Controls.Items.Count > 0 && Controls.SelectedIndex >= 0)
            {
                ((GraphicalField)Controls.SelectedItem).PrintFormControl.ContextMenu.IsOpen = true;
            }
        }
        //------------------------------------------------
        private void Delete_Click(object sender,RoutedEventArgs e)
        {
            if (Controls.Items.Count > 0 && Controls.SelectedIndex >= 0)
            {
                GraphicalField V = (GraphicalField)Controls.SelectedItem;
                if (AlertBox.MessageBoxEx(V.Description + "\nAre you sure you want to delete this control ?","Delete Control",MessageBoxButton.YesNo,MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // Removing a bound item shifts the list selection. SuppressSelection stops
                    // Control_Selected from acting on that intermediate state.
                    SuppressSelection = true;
                    V.Remove();
                    SuppressSelection = false;
                    // Selecting the first remaining item runs Control_Selected normally, which
                    // selects that field on the board too.
                    if (Controls.Items.Count > 0) Controls.SelectedIndex = 0;
                }
            }
            DrawControls();
            PushFocus();
        }
        //--------------------------------------------
        public void BuildFields()
        {
            // Starts from a fresh control table each time, so repeated saves do not add rows
            // twice.
            T = PrintData.GetControlTable();
            foreach (GraphicalField G in GraphicalFields) { SetCommonFields(G); G.WriteData(T); }
            // A watermark is written as one more field, made from the chosen image name with
            // WSlider's opacity. It is written only when something other than "(None)" is chosen.
            if (Watermark.SelectedIndex > 0)
            {
                GraphicalField G = new((string)Watermark.SelectedItem);
                G.Opacity = WSlider.Value;
                SetCommonFields(G); G.WriteData(T);
            }
        }
        //-------------------------------------------
        public void SetCommonFields(GraphicalField G)
        {
            G.Header = HeaderHeight;
            G.RowHeight = BodyHeight;
            G.Footer = FooterHeight;
            G.LeftMargin = LeftMargin;
            G.TopMargin = TopMargin;
            G.RightMargin = RightMargin;
            G.BottomMargin = BottomMargin;
            // The offsets apply only when either one is above 0. When both are 0, FullFirstPage is
            // forced to "Y" whatever the checkbox shows.
            if (HStart.Amount > 0 || FEnd.Amount > 0)
            {
                G.HeaderStart = (double)HStart.Amount;
                G.FooterEnd = (double)FEnd.Amount;
                G.FullFirstPage = FullPage.IsChecked == true ? "Y" : "N";
            }
            else { G.HeaderStart = 0; G.FooterEnd = 0; G.FullFirstPage = "Y"; }
            // Delta values are reset to 0 on every field before it is written.
            G.DeltaX = 0; G.DeltaY = 0;
            /// ------------------------
            if (G.HeaderStart > 0 && G.HeaderStart >= G.Header) throw new DorlenoException("Header Offset\nmust be less than the Header height !");
            if (G.FooterEnd > 0 && G.FooterEnd >= G.Footer) throw new DorlenoException("Footer Offset\nmust be less than the Footer height !");
        }
        //------------------------------------------
        public bool IsEmptyForm()
        {
            // Only real fields count; a chosen watermark alone still counts as an empty form.
            if (GraphicalFields.Count == 0)
            {
                AlertBox.MessageBoxEx("Print Form is empty !",Title,MessageBoxButton.OK,MessageBoxImage.Information);
                return true;
            }
            else return false;
        }
        //-------------------------------------------
        private void Write_Click(object sender,RoutedEventArgs e)
        {
            if (!IsEmptyForm())
            {
                bool B = false;
                string FileName = Settings.Global.DataPath + "\\GraphicalPrintForm.GPF";
                try
                {
                    // The data path is checked before the folder and file dialog is shown.
                    Printer.CheckDataPath();
                    Miscellaneous.FileFolder x = new();
                    x.FileName = FormName.Text;
                    x.Owner = this;
                    x.ShowDialog();
                    if (!x.IsCancelled)
                    {
                        // The name from the dialog gets the .GPF extension added.
                        FileName = x.FolderName + "\\" + x.FileName + ".GPF";
                        // The file is replaced, not appended to. BuildFields runs before the
                        // delete, so if it throws the existing file is kept, B stays false and no
                        // success message appears.
                        BuildFields();
                        if (File.Exists(FileName)) File.Delete(FileName);
                        File.WriteAllText(FileName,GraphicalField.TablesToString(T));
                        B = true;
                    }
                }
                catch(Exception ex)
                {
                    // B is reset so any failure, including one from BuildFields, shows the error
                    // instead of the success message.
                    B = false;
                    ExceptionMessage.ShowError(ex,"Error");
                }
                //------------------------------
                if (B) AlertBox.MessageBoxEx("Print Form (Graphical) is saved to file\n" + FileName,"Save to File",MessageBoxButton.OK,MessageBoxImage.Information);
            }
            PushFocus();
        }
        //-------------------------------------------------------
        private void Read_Click(object sender,RoutedEventArgs e)
        {
            try
            {
                // Empty when the file dialog is cancelled; nothing is changed then.
                string S = Utility.FileExplorer(this,true,"GPF");
                if(!string.IsNullOrEmpty(S))
                {
                    // The file goes through the same parser as database text. Params.ID is kept,
                    // so a later Save writes the loaded design to the current record.
                    var R = GraphicalField.StringToTables(File.ReadAllText(S));
                    if(R.Item1)
                    { T = R.Item2; BuildFromTables(); }
                }
            }
            catch(Exception ex)
            {
                ExceptionMessage.ShowError(ex,"Error");
            }
            PushFocus();
        }
        //-------------------------------------------
        public void BuildFromTables()
        {
            // Suppression covers the rebuild. The board and list are cleared and the watermark is
            // reset to "(None)" before rows are read.
            SuppressSelection = true;
            Board.Children.Clear();
            GraphicalFields.Clear();
            Watermark.SelectedIndex = 0;
            if (T.Rows.Count > 0)
            {
                foreach (DataRow R in T.Rows)
                {
                    // The TYPE column picks the control type. Every row except a watermark becomes
                    // a new field that reads its own values from the row.
                    PrintControlType Ctype = GraphicalField.GetPrintControlType((string)R["TYPE"]);
                    if (Ctype != PrintControlType.Watermark)
                    { GraphicalField G = new(this,Ctype); G.ReadData(R); }
                    else
                    {
                        // A watermark row does not become a field; it only restores the combo
                        // selection and the slider opacity.
                        Watermark.SelectedItem = (string)R["PICTURE"];
                        WSlider.Value = (double)R["OPACITY"];
                    }
                }
                // Page settings are taken from the first field, because SetCommonFields stamped
                // the same values on every field when saving.
                HeaderHeight = GraphicalFields[0].Header; BodyHeight = GraphicalFields[0].RowHeight; FooterHeight = GraphicalFields[0].Footer;
                LeftMargin = GraphicalFields[0].LeftMargin; TopMargin = GraphicalFields[0].TopMargin; RightMargin = GraphicalFields[0].RightMargin; BottomMargin = GraphicalFields[0].BottomMargin;
                HeaderStart = GraphicalFields[0].HeaderStart;
                FooterEnd = GraphicalFields[0].FooterEnd;
                FullFirstPage = GraphicalFields[0].FullFirstPage;
                HStart.OriginalAmount = (decimal)HeaderStart;
                FEnd.OriginalAmount = (decimal)FooterEnd;
                // Syncs the FullPage checkbox with the loaded "Y" or "N" flag.
                FullPage.IsChecked = FullFirstPage == "Y" ? true : false;
            }
            SuppressSelection = false;
            // Runs even for an empty table, so the bands are redrawn with the current sizes.
            ArrangePageParts();
        }
        //-------------------------------------------
        private void Save_Click(object sender,RoutedEventArgs e)
        {
            // Saving needs a window whose load did not fail and at least one field.
            if (this.IsValid() && !IsEmptyForm())
            {
                SqlConnection Conn = null;
                try
                {
                    // The name is validated and trimmed; an empty result aborts the save before
                    // any connection is opened.
                    string Name = Utility.GetValidatedSQLText(FormName.Text).Trim();
                    if (string.IsNullOrEmpty(Name)) throw new DorlenoException("Name is empty !");
                    //----------------------------------
                    Conn = ConnectionString.GetConnection();
                    var Cmd = new SqlCommand("EXEC ONEX.SAVEPRINTFORMTEXT @OPERATOR, @SESSION, @ID, @NAME, @FORMTEXT; ",Conn);
                    Cmd.Parameters.AddWithValue("@OPERATOR",Settings.Operator);
                    Cmd.Parameters.AddWithValue("@SESSION",Settings.Session);
                    Cmd.Parameters.AddWithValue("@ID",Params.ID);
                    Cmd.Parameters.AddWithValue("@NAME",Name);
                    // BuildFields runs before the form text parameter is added. If an offset check
                    // throws, no command is executed.
                    BuildFields();
                    Cmd.Parameters.AddWithValue("@FORMTEXT",GraphicalField.TablesToString(T));
                    Cmd.ExecuteNonQuery();
                    // Set only after ExecuteNonQuery returns, so a failed save leaves the window
                    // open.
                    Params.Done = true;
                }
                catch(Exception ex)
                {
                    ExceptionMessage.ShowError(ex,Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Conn);
                }
                // ExitCalled lets this Close pass Window_Closing without the exit prompt.
                if (Params.Done)
                { ExitCalled = true; Close(); }
            }
            PushFocus();
        }
        //---------------------------------------------
        private void Cancel_Click(object sender,RoutedEventArgs e)
        {
            // Closes only after the user confirms leaving without saving.
            if(ExitEdit()) { ExitCalled = true; Close(); }
            PushFocus();
        }
        //-----------------------------------------------
        public bool ExitEdit()
        { return AlertBox.MessageBoxEx("Are you sure you want to exit without saving ?","Cancel",MessageBoxButton.YesNo,MessageBoxImage.Question) == MessageBoxResult.Yes; }
        //-----------------------------------------------
        private void Window_Closing(object sender,CancelEventArgs e)
        {
            // Covers closing by other means, such as the title bar. An unconfirmed close is
            // cancelled unless Save or Cancel already set ExitCalled.
            if (!ExitCalled && !ExitEdit()) e.Cancel = true;
        }
        //----------------------------------------
        private void Canvas_MouseUp(object sender,MouseButtonEventArgs e)
        {
            if (e.OriginalSource != null)
            {
                // Only a click whose source is the canvas itself, not a control on it, clears the
                // selection; the list selection is not changed.
                if (e.OriginalSource is Canvas) UnSelectAll();
            }
        }
        //--------------------------------------------
        public void UnSelectAll()
        {
            // Clears the board selection on every field without touching Controls.SelectedItem.
            foreach (GraphicalField G in GraphicalFields) G.PrintFormControl.IsSelected = false;
        }
        //---------------------------------------------
    }
}
