/*
 * Edits the card benefit plan, which chooses a points, discount or price-category base and stores
 * the amounts belonging to it. Window_Loaded copies the current Settings values into the controls,
 * shows only the controls for the checked base through EnableControls, and then sets Started.
 * Save_Click sends every value to ONEX.UPDATECARDSETTING, including values in hidden controls, and
 * closes the window only when the call succeeds.
 */
namespace Dorleno.Configuration {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;

    using Microsoft.Data.SqlClient;


    public partial class PointsCardSettings : Window {

        public PointsCardSettings() {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Until this is true, Benefit_Checked ignores check changes, so setting IsChecked while
        /// loading does not run EnableControls; Window_Loaded calls it once itself.
        /// </summary>
        public bool Started;

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            SetHelp();
            try {
                // "D" maps to Discount and "R" maps to Price. Any other value, including null,
                // falls through to Points.
                switch(Settings.CardBase) {
                case "D":
                    Discount.IsChecked = true;
                    break;
                case "R":
                    Price.IsChecked = true;
                    break;
                default:
                    Points.IsChecked = true;
                    break;
                }
                Factor.OriginalAmount = Settings.CardFactor;
                CardDiscount.OriginalAmount = Settings.CardDiscount;
                AddDiscount.IsChecked = Settings.AddDiscount;
                PriceCategory.ID = Settings.CardPrice;
                PriceCategory.ReadData();
                RPoints.OriginalAmount = Settings.CardPoints;
                RAmount.OriginalAmount = Settings.CardAmount;
            }
            catch(System.Exception exception) {
                this.Invalidate();
                ExceptionMessage.ShowError(exception, this.Title);
            }
            // This runs even after a load error, so visibility follows whichever radio button
            // ended up checked.
            EnableControls();
            Started = true;
        }

        /// <summary>
        /// Hides all ten controls, then reveals each group whose box is checked. Points shows the
        /// multiplier and the redeem panel, Discount shows the discount and add-discount controls,
        /// and Price shows the price category. The checks are independent, so if none is checked,
        /// everything stays hidden.
        /// </summary>
        public void EnableControls() {
            MCaption.Visibility = Visibility.Collapsed;
            Factor.Visibility = Visibility.Collapsed;
            DCaption.Visibility = Visibility.Collapsed;
            CardDiscount.Visibility = Visibility.Collapsed;
            ACaption.Visibility = Visibility.Collapsed;
            AddDiscount.Visibility = Visibility.Collapsed;
            PCaption.Visibility = Visibility.Collapsed;
            PriceCategory.Visibility = Visibility.Collapsed;
            RCaption.Visibility = Visibility.Collapsed;
            RPanel.Visibility = Visibility.Collapsed;
            if(Points.IsChecked.GetValueOrDefault()) {
                MCaption.Visibility = Visibility.Visible;
                Factor.Visibility = Visibility.Visible;
                RCaption.Visibility = Visibility.Visible;
                RPanel.Visibility = Visibility.Visible;
            }
            if(Discount.IsChecked.GetValueOrDefault()) {
                DCaption.Visibility = Visibility.Visible;
                CardDiscount.Visibility = Visibility.Visible;
                ACaption.Visibility = Visibility.Visible;
                AddDiscount.Visibility = Visibility.Visible;
            }
            if(Price.IsChecked.GetValueOrDefault()) {
                PCaption.Visibility = Visibility.Visible;
                PriceCategory.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Appends three help sections to Help through chained calls. Each section has a bold
        /// DodgerBlue heading and body text in LabelBrush, all at size 11.
        /// </summary>
        private void SetHelp() {
            Help
                .AddLineBreak()
                .AddText("Please Note", FontStyles.Normal, FontWeights.Bold, Brushes.DodgerBlue, 11)
                .AddLineBreak()
                .AddText("You can exclude any Goods or Service from the Benefit Plan.",
                         FontStyles.Normal, FontWeights.Normal, Settings.Global.LabelBrush, 11)
                .AddLineBreak()
                .AddText("Discount or Points Multiplier can be overridden for any Goods or Service.",
                         FontStyles.Normal, FontWeights.Normal, Settings.Global.LabelBrush, 11)
                .AddLineBreak()
                .AddLineBreak()
                .AddText("Add to Normal Discount", FontStyles.Normal, FontWeights.Bold, Brushes.DodgerBlue, 11)
                .AddLineBreak()
                .AddText("If checked, normal discount availble for a Goods or Service is added to",
                         FontStyles.Normal, FontWeights.Normal, Settings.Global.LabelBrush, 11)
                .AddLineBreak()
                .AddText("the discount of Card Benefit Plan.",
                         FontStyles.Normal, FontWeights.Normal, Settings.Global.LabelBrush, 11)
                .AddLineBreak()
                .AddLineBreak()
                .AddText("Redeem Points", FontStyles.Normal, FontWeights.Bold, Brushes.DodgerBlue, 11)
                .AddLineBreak()
                .AddText("Enter the amount of Discount upon redeeming a certain number of points.",
                         FontStyles.Normal, FontWeights.Normal, Settings.Global.LabelBrush, 11)
                .AddLineBreak();
        }

        private void Save_Click(object sender, RoutedEventArgs e) {
            bool success = false;
            SqlConnection connection = null;
            try {
                connection = ConnectionString.GetConnection();
                SqlCommand command =
                    new SqlCommand(
                        "EXEC ONEX.UPDATECARDSETTING @OPERATOR, @SESSION, " +
                        "@CARDBASE, @DISCOUNT, @ADDDISCOUNT, @CARDFACTOR, @CARDPRICE, @CARDPOINTS, @CARDAMOUNT;",
                        connection);
                command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                command.Parameters.AddWithValue("@SESSION", Settings.Session);
                // Mirrors the codes read in Window_Loaded. The value starts as "P", Discount
                // overrides it with "D", and Price overrides it with "R", so Price wins if both
                // were checked.
                string cardbase = "P";
                if(Discount.IsChecked.GetValueOrDefault())
                    cardbase = "D";
                if(Price.IsChecked.GetValueOrDefault())
                    cardbase = "R";
                command.Parameters.AddWithValue("@CARDBASE", cardbase);
                command.Parameters.AddWithValue("@DISCOUNT", CardDiscount.Amount);
                // The check box state is stored as "Y" or "N"; an unset state counts as "N".
                command.Parameters.AddWithValue("@ADDDISCOUNT", AddDiscount.IsChecked.GetValueOrDefault() ? "Y" : "N");
                command.Parameters.AddWithValue("@CARDFACTOR", Factor.Amount);
                command.Parameters.AddWithValue("@CARDPRICE", PriceCategory.ID);
                command.Parameters.AddWithValue("@CARDPOINTS", RPoints.Amount);
                command.Parameters.AddWithValue("@CARDAMOUNT", RAmount.Amount);
                command.ExecuteNonQuery();
                success = true;
            }
            catch(System.Exception exception) {
                ExceptionMessage.ShowError(exception, this.Title);
            }
            finally {
                ConnectionString.CloseConnection(connection);
            }
            // On failure the window stays open with the entered values so the save can be retried.
            if(success)
                this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        /// <summary>
        /// Re-applies visibility when a benefit option is checked, but only after loading has
        /// finished.
        /// </summary>
        private void Benefit_Checked(object sender, RoutedEventArgs e) {
            if(Started)
                EnableControls();
        }
    }
}
