/*
 * A Label that stands for one element of a graphical print form (text, data field, image, line or
 * rectangle) and lets the user select, resize and move it with the mouse. Every dependency
 * property change goes through OnPropertyChanged, which copies Text into the TextBlock content,
 * loads the picture into the Image content and repaints the selection highlight. The mouse
 * handlers capture the mouse only when this control is already selected and no group is selected.
 * While the mouse is captured, MouseMove passes positions to ResizeReposition, which edits the
 * owning GraphicalField for the ControlPart that ChangeCursor chose before capture and then asks
 * the GraphicalDocument to redraw. Mouse-up releases capture and hands selection back to the
 * document.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;


namespace Dorleno
{
    public class PrintFormControl : Label
    {

        /// <summary>
        /// Registers every property with AffectsRender and the same OnPropertyChanged callback, so
        /// a change to type, text, picture, selection or line brush re-runs the whole content and
        /// highlight update.
        /// </summary>
        static PrintFormControl()
        {            
            var metadata = new FrameworkPropertyMetadata(PrintControlType.Text, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnPropertyChanged));
            PrintControlTypeProperty = DependencyProperty.Register("Type", typeof(PrintControlType), typeof(PrintFormControl), metadata);

            metadata = new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnPropertyChanged));
            TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(PrintFormControl), metadata);

            metadata = new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnPropertyChanged));
            PictureProperty = DependencyProperty.Register("Picture", typeof(string), typeof(PrintFormControl), metadata);
           
            metadata = new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnPropertyChanged));
            IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(PrintFormControl), metadata);

            metadata = new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnPropertyChanged));
            LineBackgroundProperty = DependencyProperty.Register("LineBackground", typeof(Brush), typeof(PrintFormControl), metadata);           

            // One shared converter, used by AddContextMenu to turn CommonProperties.FontFamily
            // into a FontFamily for each menu item.
            FontFamilyConverter = new FontFamilyConverter();
        }

        #region DependencyProperties
        /// <summary>
        /// Registered under the name "Type"; the value chosen here decides which Content the
        /// constructor creates and which branches the callback, cursor, resize and menu code take.
        /// </summary>
        public static DependencyProperty PrintControlTypeProperty;        
        public PrintControlType Type
        {
            get { return (PrintControlType)GetValue(PrintControlTypeProperty); }
            set { SetValue(PrintControlTypeProperty, value); }
        }

        public static DependencyProperty TextProperty;
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        public static DependencyProperty PictureProperty;
        public string Picture
        {
            get { return (string)GetValue(PictureProperty); }
            set { SetValue(PictureProperty, value); }
        }
        /// <summary>
        /// Drives the highlight in OnPropertyChanged, and also gates mouse capture, the edge
        /// cursors and the context menu.
        /// </summary>
        public static DependencyProperty IsSelectedProperty;
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
        /// <summary>
        /// Colour of an unselected line; a selected line is painted DodgerBlue instead.
        /// </summary>
        public static DependencyProperty LineBackgroundProperty;
        public Brush LineBackground
        {
            get { return (Brush)GetValue(LineBackgroundProperty); }
            set { SetValue(LineBackgroundProperty, value); }
        }
       
        /// <summary>
        /// Ignores which property changed and re-derives content and colours from all current
        /// values, so any one change refreshes everything.
        /// </summary>
        private static void OnPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            PrintFormControl PFC = obj as PrintFormControl;
            // Relies on the constructor having put a TextBlock in Content for these two types
            // before Type was set.
            if (PFC.Type == PrintControlType.Text || PFC.Type == PrintControlType.Field)
            {
                ((TextBlock)PFC.Content).Text = PFC.Text;
            }
            // The type check on Content skips the image update when no Image is present.
            if(PFC.Type== PrintControlType.Image && PFC.Content!=null && PFC.Content.GetType()==typeof(Image))
            {
                bool LogoSet = false;
                if (!string.IsNullOrEmpty(PFC.Picture))
                {
                    BitmapImage Logo = null;

                    // URLs load through Utility.GetImage. Any other value is taken as a file name
                    // under Settings.Global.DataPath and lowercased, e.g. "Logo.PNG" becomes
                    // DataPath\logo.png.
                    if (Utility.IsUrl(PFC.Picture))
                    {
                        Logo = Utility.GetImage(PFC.Picture);
                    }
                    else
                    {
                        string imagePath = Settings.Global.DataPath + "\\" + PFC.Picture.ToLower();
                        // If the file is absent, ImageData.DownloadImage is asked for it and
                        // existence is checked again, so a download that produces no file leaves
                        // Logo null.
                        if (!File.Exists(imagePath))
                        {
                            ImageData.DownloadImage(PFC.Picture);
                        }
                        if (File.Exists(imagePath))
                        {
                            Logo = new BitmapImage();
                            Logo.BeginInit();
                            Logo.UriSource = new System.Uri(imagePath, System.UriKind.RelativeOrAbsolute);
                            Logo.EndInit();
                        }
                    }
                    if (Logo != null)
                    {
                        ((Image)PFC.Content).Source = Logo;
                        LogoSet = true;
                    }
                }
                // An empty picture name, a URL that yields no image, or a missing file all fall
                // back to IconBox.GetIcon().
                if (!LogoSet)
                {
                    ((Image)PFC.Content).Source = IconBox.GetIcon();
                }
            }
            // Lines and rectangles show selection through Background; text, field and image
            // controls show it through BorderBrush.
            if (PFC.Type == PrintControlType.Line ||  PFC.Type == PrintControlType.Rectangle)
            {
                if (PFC.IsSelected)
                {
                    // A rectangle is filled LightCyan when selected and White otherwise, so its
                    // black border stays visible. A line turns DodgerBlue when selected and goes
                    // back to LineBackground otherwise.
                    if(PFC.Type == PrintControlType.Rectangle)
                    {
                        PFC.Background = Brushes.LightCyan;
                    }
                    else
                    {
                        PFC.Background = Brushes.DodgerBlue;
                    }
                }
                else
                {
                    if (PFC.Type == PrintControlType.Rectangle)
                    {
                        PFC.Background = Brushes.White;
                    }
                    else
                    {
                        PFC.Background = PFC.LineBackground;
                    }
                }
            }
            else
            {                               
                if (PFC.IsSelected)
                {
                    PFC.BorderBrush = Brushes.Black;
                }
                else
                {
                    PFC.BorderBrush = PassiveBorderBrush;
                }
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Ends a drag or resize by clearing capture, move state and part, then asks the document
        /// to select this field. Holding either Ctrl key passes true for OnlyGroupedFields.
        /// </summary>
        private void PrintFormControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            bool OnlyGroupedFields = false;

            // Releasing an active capture also raises LostMouseCapture, which resets the same
            // state.
            ReleaseMouseCapture();
            MoveStarted = false;            
            ControlPart = ControlPart.None;
            Cursor = Cursors.Arrow;

            if (((Keyboard.GetKeyStates(Key.LeftCtrl) & KeyStates.Down) == KeyStates.Down) || ((Keyboard.GetKeyStates(Key.RightCtrl) & KeyStates.Down) == KeyStates.Down))
            {
                OnlyGroupedFields = true;
            }            
            GraphicalField.GraphicalDocument.SelectControl(GraphicalField, OnlyGroupedFields);            
        }

        /// <summary>
        /// A first click on an unselected control does not capture; it only leads to selection on
        /// mouse-up, so a control must be selected before it can be dragged.
        /// </summary>
        private void PrintFormControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsMouseCaptured && IsSelected && !GraphicalField.GraphicalDocument.GroupSelected())
            {
                CaptureMouse();
            }
        }

        /// <summary>
        /// Resets on any loss of capture, so the next capture starts a body move afresh with
        /// MoveStarted false.
        /// </summary>
        private void PrintFormControl_LostMouseCapture(object sender, MouseEventArgs e)
        {
            MoveStarted = false;            
            ControlPart = ControlPart.None;
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Positions are relative to this control. ChangeCursor runs only while not captured, so
        /// ControlPart stays fixed for the whole drag once capture begins.
        /// </summary>
        private void PrintFormControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (IsMouseCaptured)
            {
                ResizeReposition(e.GetPosition(this));
            }
            else
            {
                ChangeCursor(e);
            }
        }
        #endregion

        #region public objects
        /// <summary>
        /// Border of unselected text, field and image controls; Black replaces it on selection.
        /// </summary>
        public static SolidColorBrush PassiveBorderBrush = Brushes.Gainsboro;
        public static FontFamilyConverter FontFamilyConverter;

        /// <summary>
        /// Owning field. Resizing edits its coordinates, and its GraphicalDocument handles
        /// selection, group state, redrawing and menu actions.
        /// </summary>
        public GraphicalField GraphicalField;
        /// <summary>
        /// Edge or body picked by ChangeCursor; it selects the branch taken in ResizeReposition.
        /// </summary>
        public ControlPart ControlPart = ControlPart.None;

        /// <summary>
        /// Pointer position, relative to this control, recorded at the first move event of a body
        /// drag.
        /// </summary>
        public double CurrentX;
        public double CurrentY;
        public bool MoveStarted = false;
        /// <summary>
        /// Milliseconds passed to Task.Delay after each edge resize step.
        /// </summary>
        public static int Delay=50;       

        #endregion


        #region Constructors
        /// <summary>
        /// Content is created before Type is assigned, because assigning a non-default Type fires
        /// OnPropertyChanged, which casts Content. Lines and rectangles get no content. The z-index
        /// keeps text, fields and images (3) above lines (2) and lines above rectangles (1).
        /// </summary>
        public PrintFormControl(GraphicalField graphicalField, PrintControlType printControlType = PrintControlType.Text)
        {
            if (printControlType == PrintControlType.Text || printControlType == PrintControlType.Field)
            {
                Content = new TextBlock();
            }
            if (printControlType == PrintControlType.Image)
            {
                Content = new System.Windows.Controls.Image();
            }
            GraphicalField = graphicalField;
            Type = printControlType;
            Padding = new Thickness(0);
            switch (Type)
            {
                case PrintControlType.Text:
                    BorderThickness = new Thickness(1);
                    BorderBrush = PassiveBorderBrush;
                    VerticalContentAlignment = VerticalAlignment.Top;
                    Panel.SetZIndex(this, 3);
                    break;
                case PrintControlType.Field:
                    BorderThickness = new Thickness(1);
                    BorderBrush = PassiveBorderBrush;
                    VerticalContentAlignment = VerticalAlignment.Top;
                    Panel.SetZIndex(this, 3);
                    break;
                case PrintControlType.Image:
                    BorderThickness = new Thickness(1);
                    BorderBrush = PassiveBorderBrush;
                    HorizontalContentAlignment = HorizontalAlignment.Center;
                    VerticalContentAlignment = VerticalAlignment.Center;
                    Panel.SetZIndex(this, 3);
                    break;
                case PrintControlType.Line:
                    BorderThickness = new Thickness(0);
                    BorderBrush = Brushes.Transparent;
                    // A line is drawn as a one-unit-high strip whose Background is its colour.
                    Height = 1;
                    Background = Brushes.Black;
                    Panel.SetZIndex(this, 2);
                    break;
                case PrintControlType.Rectangle:
                    BorderThickness = new Thickness(1);
                    BorderBrush = Brushes.Black;                    
                    Panel.SetZIndex(this, 1);
                    break;
            }
            MouseLeftButtonUp += new MouseButtonEventHandler(PrintFormControl_MouseLeftButtonUp);
            MouseLeftButtonDown += new MouseButtonEventHandler(PrintFormControl_MouseLeftButtonDown);
            LostMouseCapture += new MouseEventHandler(PrintFormControl_LostMouseCapture);
            MouseMove += new MouseEventHandler(PrintFormControl_MouseMove);
            // Called once GraphicalField is set, because each menu item binds to its document's
            // MenuAction.
            AddContextMenu(this);
        }
        #endregion
       
        /// <summary>
        /// Chooses the edge under the pointer for a selected, ungrouped, uncaptured control. For
        /// text, field and image, X or Y of 2 or less hits left or top, and within 3 of Width or
        /// Height hits right or bottom; anything else is the body. Checks run in the order left,
        /// top, right, bottom, so a corner resolves to the first match. Example: Width 100, Height
        /// 40, pointer (98, 20) gives Right, and (50, 20) gives Body.
        /// </summary>
        public void ChangeCursor(MouseEventArgs e)
        {            
            if (!IsMouseCaptured && IsSelected && !GraphicalField.GraphicalDocument.GroupSelected())
            {
                double W = 0;
                double H = 0;

                ControlPart = ControlPart.None;
                switch (Type)
                {
                    case PrintControlType.Text:
                    case PrintControlType.Field:
                    case PrintControlType.Image:
                        if (e.GetPosition(this).X <= 2)
                        {
                            Cursor = Cursors.ScrollWE;
                            ControlPart = ControlPart.Left;
                        }
                        else if (e.GetPosition(this).Y <= 2)
                        {
                            Cursor = Cursors.ScrollNS;
                            ControlPart = ControlPart.Top;
                        }
                        else if ((e.GetPosition(this).X) >= Width - 3)
                        {
                            Cursor = Cursors.ScrollWE;
                            ControlPart = ControlPart.Right;
                        }
                        else if (e.GetPosition(this).Y >= Height - 3)
                        {
                            Cursor = Cursors.ScrollNS;
                            ControlPart = ControlPart.Bottom;
                        }
                        else
                        {
                            Cursor = Cursors.Cross;
                            ControlPart = ControlPart.Body;
                        }
                        break;
                    // Lines and rectangles measure against the field's coordinate pairs, and only
                    // when both points use the same reference ("H" or "F"); mixed references leave
                    // ControlPart None. A rectangle gets all four edges, a line gets left/right
                    // only if horizontal (equal Y values) and top/bottom only if vertical. There
                    // is no body part, so these shapes are not moved whole. Later checks overwrite
                    // earlier ones, e.g. HXA 10, HXB 12 gives W 2, and X 1 matches Left and then
                    // Right, ending as Right.
                    case PrintControlType.Line:
                    case PrintControlType.Rectangle:
                        if (GraphicalField.StartPoint == "H" && GraphicalField.EndPoint == "H")
                        {
                            if (Type == PrintControlType.Rectangle || GraphicalField.HYA == GraphicalField.HYB)
                            {
                                W = GraphicalField.HXB - GraphicalField.HXA;
                                if (e.GetPosition(this).X <= 2)
                                {
                                    Cursor = Cursors.ScrollWE;
                                    ControlPart = ControlPart.Left;
                                }
                                if ((e.GetPosition(this).X) >= W - 3)
                                {
                                    Cursor = Cursors.ScrollWE;
                                    ControlPart = ControlPart.Right;
                                }
                            }
                            if (Type == PrintControlType.Rectangle || GraphicalField.HXA == GraphicalField.HXB)
                            {
                                H = GraphicalField.HYB - GraphicalField.HYA;
                                if (e.GetPosition(this).Y <= 2)
                                {
                                    Cursor = Cursors.ScrollNS;
                                    ControlPart = ControlPart.Top;
                                }
                                if (e.GetPosition(this).Y >= H - 3)
                                {
                                    Cursor = Cursors.ScrollNS;
                                    ControlPart = ControlPart.Bottom;
                                }
                            }
                        }
                        if (GraphicalField.StartPoint == "F" && GraphicalField.EndPoint == "F")
                        {
                            if (Type == PrintControlType.Rectangle || GraphicalField.FYA == GraphicalField.FYB)
                            {
                                W = GraphicalField.FXB - GraphicalField.FXA;
                                if (e.GetPosition(this).X <= 2)
                                {
                                    Cursor = Cursors.ScrollWE;
                                    ControlPart = ControlPart.Left;
                                }
                                if ((e.GetPosition(this).X) >= W - 3)
                                {
                                    Cursor = Cursors.ScrollWE;
                                    ControlPart = ControlPart.Right;
                                }
                            }
                            if (Type == PrintControlType.Rectangle || GraphicalField.FXA == GraphicalField.FXB)
                            {
                                H = GraphicalField.FYB - GraphicalField.FYA;
                                if (e.GetPosition(this).Y <= 2)
                                {
                                    Cursor = Cursors.ScrollNS;
                                    ControlPart = ControlPart.Top;
                                }
                                if (e.GetPosition(this).Y >= H - 3)
                                {
                                    Cursor = Cursors.ScrollNS;
                                    ControlPart = ControlPart.Bottom;
                                }
                            }
                        }
                        break;
                }
                // No hit gives the arrow cursor and ControlPart None, so a capture that starts
                // here changes no coordinates.
                if (ControlPart == ControlPart.None)
                {
                    Cursor = Cursors.Arrow;
                    return;
                }
            }
            else
            {
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Applies one pointer position, relative to this control, to GraphicalField according to
        /// ControlPart, then redraws the whole document.
        /// </summary>
        public void ResizeReposition(Point NewPosition)
        {
            double W, H, X, Y;
            W = H = X = Y = 0;
            switch (ControlPart)
            {
                // Moves the left edge while keeping the right edge fixed: Left shifts by the
                // pointer X and Width grows by the amount Left actually moved. Example: Left 100,
                // Width 80, pointer -10 gives Left 90, Width 90. With Left 5 and pointer -10, Left
                // clamps to 0 and Width grows by 5. A pointer at or beyond Width is ignored.
                case ControlPart.Left:

                    if (Type != PrintControlType.Line && Type != PrintControlType.Rectangle)
                    {
                        X = GraphicalField.Left;
                        if (NewPosition.X < GraphicalField.Width)
                        {
                            GraphicalField.Left += NewPosition.X;
                            if (GraphicalField.Left < 0)
                            {
                                GraphicalField.Left = 0;
                            }
                            X -= GraphicalField.Left;
                            GraphicalField.Width += X;
                        }
                    }
                    else
                    {
                        // For lines and rectangles only the start X moves, in the pair chosen by
                        // StartPoint; the end X stays, so the shape grows or shrinks from the
                        // left. A new start below 0 is clamped to 0.
                        if (GraphicalField.StartPoint == "H")
                        {
                            X = GraphicalField.HXA;
                            W = GraphicalField.HXB - GraphicalField.HXA;
                            if (NewPosition.X < W)
                            {
                                GraphicalField.HXA += NewPosition.X;
                                if (GraphicalField.HXA < 0)
                                {
                                    GraphicalField.HXA = 0;
                                }
                            }
                        }
                        else
                        {
                            X = GraphicalField.FXA;
                            W = GraphicalField.FXB - GraphicalField.FXA;
                            if (NewPosition.X < W)
                            {
                                GraphicalField.FXA += NewPosition.X;
                                if (GraphicalField.FXA < 0)
                                {
                                    GraphicalField.FXA = 0;
                                }
                            }
                        }
                    }
                    System.Threading.Tasks.Task.Delay(Delay);
                    break;
                    
                // The right edge follows the pointer: Width becomes the pointer X when positive.
                // For lines and rectangles the end X becomes start X plus the pointer X, at least
                // 1 apart, in the pair chosen by EndPoint.
                case ControlPart.Right:
                    if (Type != PrintControlType.Line && Type != PrintControlType.Rectangle)
                    {
                        if (NewPosition.X > 0)
                        {
                            GraphicalField.Width = NewPosition.X;
                        }
                    }
                    else
                    {
                        if (NewPosition.X >= 1)
                        {
                            if (GraphicalField.EndPoint == "H")
                            {
                                GraphicalField.HXB = GraphicalField.HXA + NewPosition.X;
                            }
                            else
                            {
                                GraphicalField.FXB = GraphicalField.FXA + NewPosition.X;
                            }
                        }
                    }
                    System.Threading.Tasks.Task.Delay(Delay);
                    break;

                // Same as the left edge, on the vertical axis: Top shifts by the pointer Y and
                // Height grows by the amount Top actually moved, clamped at 0.
                case ControlPart.Top:
                    if (Type != PrintControlType.Line && Type != PrintControlType.Rectangle)
                    {
                        Y = GraphicalField.Top;
                        if (NewPosition.Y < GraphicalField.Height)
                        {
                            GraphicalField.Top += NewPosition.Y;
                            if (GraphicalField.Top < 0)
                            {
                                GraphicalField.Top = 0;
                            }
                            Y -= GraphicalField.Top;
                            GraphicalField.Height += Y;
                        }
                    }
                    else
                    {
                        if (GraphicalField.StartPoint == "H")
                        {
                            Y = GraphicalField.HYA;
                            H = GraphicalField.HYB - GraphicalField.HYA;
                            if (NewPosition.Y < H)
                            {
                                GraphicalField.HYA += NewPosition.Y;
                                if (GraphicalField.HYA < 0)
                                {
                                    GraphicalField.HYA = 0;
                                }
                            }
                        }
                        else
                        {
                            Y = GraphicalField.FYA;
                            H = GraphicalField.FYB - GraphicalField.FYA;
                            if (NewPosition.Y < H)
                            {
                                GraphicalField.FYA += NewPosition.Y;
                                if (GraphicalField.FYA < 0)
                                {
                                    GraphicalField.FYA = 0;
                                }
                            }
                        }
                    }
                    System.Threading.Tasks.Task.Delay(Delay);
                    break;

                // Height becomes the pointer Y when positive; for lines and rectangles the end Y
                // becomes start Y plus the pointer Y when at least 1.
                case ControlPart.Bottom:
                    if (Type != PrintControlType.Line && Type != PrintControlType.Rectangle)
                    {
                        if (NewPosition.Y > 0)
                        {
                            GraphicalField.Height = NewPosition.Y;
                        }
                    }
                    else
                    {
                        if (NewPosition.Y >= 1)
                        {
                            if (GraphicalField.EndPoint == "H")
                            {
                                GraphicalField.HYB = GraphicalField.HYA + NewPosition.Y;
                            }
                            else
                            {
                                GraphicalField.FYB = GraphicalField.FYA + NewPosition.Y;
                            }
                        }
                    }
                    System.Threading.Tasks.Task.Delay(Delay);
                    break;

                // The first event records the grab point. Later events shift Left and Top by the
                // pointer's offset from it, each clamped at 0. Lines and rectangles ignore body
                // moves.
                case ControlPart.Body:
                    if (Type != PrintControlType.Line && Type != PrintControlType.Rectangle)
                    {
                        
                        if (!MoveStarted)
                        {
                            CurrentX = NewPosition.X;
                            CurrentY = NewPosition.Y;
                            MoveStarted = true;
                        }
                        else
                        {
                            GraphicalField.Left += NewPosition.X - CurrentX;
                            if (GraphicalField.Left < 0)
                            {
                                GraphicalField.Left = 0;
                            }
                            GraphicalField.Top += NewPosition.Y - CurrentY;
                            if (GraphicalField.Top < 0)
                            {
                                GraphicalField.Top = 0;
                            }                           
                        }
                    }
                    break;
            }
            // Runs for every captured move, including when ControlPart is None.
            GraphicalField.GraphicalDocument.DrawControls();
        }

        /// <summary>
        /// Builds the menu only once; the null check stops repeat calls from adding items and
        /// handlers again. Every item goes to GraphicalDocument.MenuAction with a Tag pairing this
        /// control and an action key. "Edit Text", "Select Field" and "Select Picture" all use key
        /// "Field", "Font" covers text and fields, "Opacity" covers text, fields and images, and
        /// "Line" covers lines and rectangles. Every type gets "Description" last.
        /// </summary>
        public static void AddContextMenu(PrintFormControl PFC)
        {
            if (PFC.ContextMenu == null)
            {
                System.Windows.Controls.MenuItem menuItem=null;
                PFC.ContextMenu = new ContextMenu();
                switch (PFC.Type)
                {
                    case PrintControlType.Text:
                    case PrintControlType.Field:
                    case PrintControlType.Image:

                        if (PFC.Type == PrintControlType.Text)
                        {
                            menuItem = new MenuItem();
                            menuItem.FontFamily = (FontFamily)FontFamilyConverter.ConvertFromString(CommonProperties.FontFamily);
                            menuItem.Header = "Edit Text";
                            menuItem.Click += new RoutedEventHandler(PFC.GraphicalField.GraphicalDocument.MenuAction);
                            menuItem.Tag = new System.Collections.Generic.KeyValuePair<PrintFormControl, string>(PFC, "Field");
                            PFC.ContextMenu.Items.Add(menuItem);
                        }
                        if (PFC.Type == PrintControlType.Field)
                        {
                            menuItem = new MenuItem();
                            menuItem.FontFamily = (FontFamily)FontFamilyConverter.ConvertFromString(CommonProperties.FontFamily);
                            menuItem.Header = "Select Field";
                            menuItem.Click += new RoutedEventHandler(PFC.GraphicalField.GraphicalDocument.MenuAction);
                            menuItem.Tag = new System.Collections.Generic.KeyValuePair<PrintFormControl, string>(PFC, "Field");
                            PFC.ContextMenu.Items.Add(menuItem);
                        }
                        if (PFC.Type != PrintControlType.Image)
                        {
                            menuItem = new MenuItem();
                            menuItem.FontFamily = (FontFamily)FontFamilyConverter.ConvertFromString(CommonProperties.FontFamily);
                            menuItem.Header = "Font, Color, Lines and Alignment";
                            menuItem.Click += new RoutedEventHandler(PFC.GraphicalField.GraphicalDocument.MenuAction);
                            menuItem.Tag = new System.Collections.Generic.KeyValuePair<PrintFormControl, string>(PFC, "Font");
                            PFC.ContextMenu.Items.Add(menuItem);
                        }
                        menuItem = new MenuItem();
                        menuItem.FontFamily = (FontFamily)FontFamilyConverter.ConvertFromString(CommonProperties.FontFamily);
                        menuItem.Header = "Size of Control, Opacity and Rotation";
                        menuItem.Click += new RoutedEventHandler(PFC.GraphicalField.GraphicalDocument.MenuAction);
                        menuItem.Tag = new System.Collections.Generic.KeyValuePair<PrintFormControl, string>(PFC, "Opacity");
                        PFC.ContextMenu.Items.Add(menuItem);
                      
                        if (PFC.Type == PrintControlType.Image)
                        {
                            menuItem = new MenuItem();
                            menuItem.FontFamily = (FontFamily)FontFamilyConverter.ConvertFromString(CommonProperties.FontFamily);
                            menuItem.Header = "Select Picture";
                            menuItem.Click += new RoutedEventHandler(PFC.GraphicalField.GraphicalDocument.MenuAction);
                            menuItem.Tag = new System.Collections.Generic.KeyValuePair<PrintFormControl, string>(PFC, "Field");
                            PFC.ContextMenu.Items.Add(menuItem);
                        }
                        break;

                    case PrintControlType.Line:
                    case PrintControlType.Rectangle:

                        menuItem = new MenuItem();
                        menuItem.FontFamily = (FontFamily)FontFamilyConverter.ConvertFromString(CommonProperties.FontFamily);
                        menuItem.Header = "Size and Color";
                        menuItem.Click += new RoutedEventHandler(PFC.GraphicalField.GraphicalDocument.MenuAction);
                        menuItem.Tag = new System.Collections.Generic.KeyValuePair<PrintFormControl, string>(PFC, "Line");
                        PFC.ContextMenu.Items.Add(menuItem);
                       
                        break;
                }
                menuItem = new MenuItem();
                menuItem.FontFamily = (FontFamily)FontFamilyConverter.ConvertFromString(CommonProperties.FontFamily);
                menuItem.Header = "Edit Description";
                menuItem.Click += new RoutedEventHandler(PFC.GraphicalField.GraphicalDocument.MenuAction);
                menuItem.Tag = new System.Collections.Generic.KeyValuePair<PrintFormControl, string>(PFC, "Description");
                PFC.ContextMenu.Items.Add(menuItem);

                PFC.ContextMenuOpening += PFC_ContextMenuOpening;
            }
        }

        /// <summary>
        /// Cancels opening, by marking the event handled, unless this control is selected and no
        /// group is selected.
        /// </summary>
        private static void PFC_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            PrintFormControl PFC = (PrintFormControl)sender;
            if (!PFC.IsSelected || PFC.GraphicalField.GraphicalDocument.GroupSelected())
            {
                e.Handled = true;
            }

        }

       
    }
}
