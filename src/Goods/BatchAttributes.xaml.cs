/*
 * Shows a panel of five free-text batch fields (length, width, height, weight, volume), with
 * labels taken from Settings. The panel works in two ways: with a data row it edits one batch, and
 * without one it builds a filter. AttributeInit fills the fields, and SaveValues or GetFilter then
 * reads them. Close_Click raises the bubbling Attribute event and then hides the panel, so a
 * containing element can react without holding a reference to it.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Windows;

namespace Dorleno.Goods
{
    ///
    /// Interaction logic for BatchAttributes.xaml
    ///
    public partial class BatchAttributes
    {
        /// <summary>
        /// The event bubbles, so any ancestor element can attach a handler for it. Close_Click is
        /// the only code shown that raises it.
        /// </summary>
        public static readonly RoutedEvent AttributeEvent = EventManager.RegisterRoutedEvent("Attribute", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BatchAttributes));

        /// <summary>
        /// The default is "S". Any other value makes UserControl_Loaded label the close button "Set
        /// Filter " instead of "Close".
        /// </summary>
        public static DependencyProperty ModeProperty = DependencyProperty.Register("Mode", typeof(string), typeof(BatchAttributes), new FrameworkPropertyMetadata("S"));

        public bool IsCancelled { set; get; }

        public BatchAttributes()
        {
            InitializeComponent();
        }

        public event RoutedEventHandler Attribute
        {
            add { AddHandler(AttributeEvent, value); }
            remove { RemoveHandler(AttributeEvent, value); }
        }

        public string Mode
        {
            set { SetValue(ModeProperty, value); }
            get { return (string)GetValue(ModeProperty); }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            BCLength.Text = Settings.BLength;
            BCWidth.Text = Settings.BWidth;
            BCHeight.Text = Settings.BHeight;
            BCWeight.Text = Settings.BWeight;
            BCVolume.Text = Settings.BVolume;
            CloseButton.Content = Mode == "S" ? "Close" : "Set Filter ";
        }

        public void AttributeInit(DataRow R = null)
        {
            IsCancelled = false;
            // With a row, the fields take that batch's stored values. With null, only the caption
            // changes and the field contents are left as they were, which suits filter entry.
            if (R != null)
            {
                Caption.Text = (string)R["NAME"];
                BLength.Text = (string)R["BLENGTH"];
                BWidth.Text = (string)R["BWIDTH"];
                BHeight.Text = (string)R["BHEIGHT"];
                BWeight.Text = (string)R["BWEIGHT"];
                BVolume.Text = (string)R["BVOLUME"];
            }
            else
            {
                Caption.Text = Settings.BatchCaption + " Filter";
            }
        }

        public void SaveValues(SqlCommand Command)
        {
            // Each value is trimmed, so an empty field is sent as an empty string. The caller's
            // command text must use these five parameter names.
            Command.Parameters.AddWithValue("@BLENGTH", BLength.Text.Trim());
            Command.Parameters.AddWithValue("@BWIDTH", BWidth.Text.Trim());
            Command.Parameters.AddWithValue("@BHEIGHT", BHeight.Text.Trim());
            Command.Parameters.AddWithValue("@BWEIGHT", BWeight.Text.Trim());
            Command.Parameters.AddWithValue("@BVOLUME", BVolume.Text.Trim());
        }

        /// <summary>
        /// Joins an equality test with " AND " for each non-empty field, in the fixed order length,
        /// width, height, weight, volume. For example, width "5" and volume "2" give "BWIDTH = '5'
        /// AND BVOLUME = '2'". All fields empty gives "".
        /// </summary>
        public string GetFilter()
        {
            string Condition = "";

            if (BLength.Text.Trim().Length > 0)
            {
                // Each single quote is doubled so the value stays inside the quoted T-SQL literal:
                // 3'6 becomes '3''6'.
                Condition = "BLENGTH = '" + BLength.Text.Trim().Replace("'", "''") + "'";
            }
            if (BWidth.Text.Trim().Length > 0)
            {
                if (!string.IsNullOrEmpty(Condition))
                {
                    Condition += " AND ";
                }
                Condition += "BWIDTH = '" + BWidth.Text.Trim().Replace("'", "''") + "'";
            }
            if (BHeight.Text.Trim().Length > 0)
            {
                if (!string.IsNullOrEmpty(Condition))
                {
                    Condition += " AND ";
                }
                Condition += "BHEIGHT = '" + BHeight.Text.Trim().Replace("'", "''") + "'";
            }
            if (BWeight.Text.Trim().Length > 0)
            {
                if (!string.IsNullOrEmpty(Condition))
                {
                    Condition += " AND ";
                }
                Condition += "BWEIGHT = '" + BWeight.Text.Trim().Replace("'", "''") + "'";
            }
            if (BVolume.Text.Trim().Length > 0)
            {
                if (!string.IsNullOrEmpty(Condition))
                {
                    Condition += " AND ";
                }
                Condition += "BVOLUME = '" + BVolume.Text.Trim().Replace("'", "''") + "'";
            }
            return Condition;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Handlers of the Attribute event run inside RaiseEvent, before the panel is hidden.
            IsCancelled = false;
            RoutedEventArgs R = new RoutedEventArgs(AttributeEvent, this);
            RaiseEvent(R);
            this.Visibility = Visibility.Hidden;
        }
    }
}
