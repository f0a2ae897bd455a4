/*
 * Shows two pickers for horizontal and vertical alignment and exposes each choice as a one-letter
 * code, mapped to and from the picker's selected index. The pickers are filled in the Loaded
 * handler. That handler then raises the bubbling AlignBoxLoaded event, so an ancestor can set
 * HAlign or VAlign once the items exist.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dorleno
{
    /// <summary>
    /// Interaction logic for AlignBox.xaml
    /// </summary>
    public partial class AlignBox : UserControl
    {
        /// <summary>
        /// Registered once in the static constructor. The Bubble strategy lets any ancestor element
        /// handle it without holding a reference to this control.
        /// </summary>
        public static readonly RoutedEvent AlignBoxLoadedEvent;

        public event RoutedEventHandler AlignBoxLoaded
        {
            add { AddHandler(AlignBoxLoadedEvent, value); }
            remove { RemoveHandler(AlignBoxLoadedEvent, value); }
        }

        static AlignBox()
        {
            AlignBoxLoadedEvent = EventManager.RegisterRoutedEvent("AlignBoxLoaded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AlignBox));
        }

        /// <summary>
        /// Index 1 reads as C and index 2 as R, while index 0, or -1 when nothing is selected,
        /// reads as L. Writing any string other than C or R, null included, selects Left.
        /// </summary>
        public string HAlign
        {
            get
            {
                switch (HBox.SelectedIndex)
                {
                    case 1: return "C";
                    case 2: return "R";
                    default: return "L";
                }
            }
            set
            {
                switch (value)
                {
                    case "C": HBox.SelectedIndex = 1; break;
                    case "R": HBox.SelectedIndex = 2; break;
                    default: HBox.SelectedIndex = 0; break;
                }
            }
        }

        /// <summary>
        /// Uses the same mapping with T and B, so setting VAlign to "B" selects index 2, and a VBox
        /// at -1 reads back as T.
        /// </summary>
        public string VAlign
        {
            get
            {
                switch (VBox.SelectedIndex)
                {
                    case 1: return "C";
                    case 2: return "B";
                    default: return "T";
                }
            }
            set
            {
                switch (value)
                {
                    case "C": VBox.SelectedIndex = 1; break;
                    case "B": VBox.SelectedIndex = 2; break;
                    default: VBox.SelectedIndex = 0; break;
                }
            }
        }

        public AlignBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Items are added only on the first Loaded, since Loaded can fire again if the control is
        /// re-parented, which would otherwise append the options a second time.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (HBox.Items.Count == 0)
            {
                HBox.Items.Add("Left");
                HBox.Items.Add("Centre");
                HBox.Items.Add("Right");
            }

            if (VBox.Items.Count == 0)
            {
                VBox.Items.Add("Top");
                VBox.Items.Add("Centre");
                VBox.Items.Add("Bottom");
            }

            // Raised only after both lists are filled, so handlers can select an index that
            // already exists.
            var newEventArgs = new RoutedEventArgs(AlignBoxLoadedEvent, this);
            RaiseEvent(newEventArgs);
        }
    }
}
