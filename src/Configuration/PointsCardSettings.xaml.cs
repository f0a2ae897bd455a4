/*
 * Edits the loyalty card benefit settings held in Settings and saves them through
 * ONEX.UPDATECARDSETTING. Window_Loaded copies the stored values into the controls, then
 * EnableControls shows only the fields that belong to the chosen basis. Once Started is set, the
 * radio buttons call EnableControls again on each change. The basis is stored as a one-letter
 * code: P for points, D for discount, R for special price. The window closes only after a
 * successful save.
 */
using System;
using System.Linq;

using Microsoft.Data.SqlClient;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;


namespace Dorleno.Configuration
{
    public partial class PointsCardSettings : Window
    {
        /// <summary>
        /// Stays false while Window_Loaded sets the radio buttons, so the Checked events raised
        /// then skip EnableControls. It becomes true only after loading has made its own
        /// EnableControls call.
        /// </summary>
        public bool Started;

        public PointsCardSettings()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetHelp();

            try
            {
                //Card Benefit Basis
                switch (Settings.CardBase)
                {
                    // Any code other than D or R, including P or an unknown value, falls to
                    // Points, which matches the P default used when saving.
                    case "D": Discount.IsChecked = true; break;
                    case "R": Price.IsChecked = true; break;
                    default: Points.IsChecked = true; break;
                }

                Factor.OriginalAmount = Settings.CardFactor;
                CardDiscount.OriginalAmount = Settings.CardDiscount;
                AddDiscount.IsChecked = Settings.AddDiscount;

                PriceCategory.ID = Settings.CardPrice;
                PriceCategory.ReadData();

                RPoints.OriginalAmount = Settings.CardPoints;
                RAmount.OriginalAmount = Settings.CardAmount;
            }
            catch (Exception ex)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(ex, this.Title);
            }

            // Runs even if loading failed, so the visible fields match whichever radio button
            // ended up checked.
            EnableControls();
            Started = true;
        }
    
        /// <summary>
        /// Everything is collapsed first, then the checked option reveals its own rows. Example:
        /// with Discount checked, only the card discount and add-to-normal-discount rows show,
        /// while the multiplier and redeem-points rows stay hidden. With nothing checked, every
        /// optional row stays hidden.
        /// </summary>
        public void EnableControls()
        {
            //Hide all controls initially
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
           
            //Default
            if (Points.IsChecked == true) 
            {
                MCaption.Visibility = Visibility.Visible;
                Factor.Visibility = Visibility.Visible;

                // The redeem-points rows appear only with the Points basis.
                RCaption.Visibility = Visibility.Visible;
                RPanel.Visibility = Visibility.Visible;
            }
            //Discount
            if (Discount.IsChecked == true)
            {
                DCaption.Visibility = Visibility.Visible;
                CardDiscount.Visibility = Visibility.Visible;
                ACaption.Visibility = Visibility.Visible;
                AddDiscount.Visibility = Visibility.Visible;
            }
            //Price
            if (Price.IsChecked == true)
            {
                PCaption.Visibility = Visibility.Visible;
                PriceCategory.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Each InlinesBuilder call takes the previous result and returns the one to extend, so the
        /// calls must stay in this order to keep each bold heading above its lines.
        /// </summary>
        private void SetHelp()
        {
            var Text = InlinesBuilder.AddLineBreak(Help);

            Text = InlinesBuilder.AddText(Text, "Please Note", FontStyles.Normal, FontWeights.Bold, System.Windows.Media.Brushes.DodgerBlue, 11.0, "Arial", null);
            Text = InlinesBuilder.AddLineBreak(Text);
            Text = InlinesBuilder.AddText(Text, "You can exclude any Goods or Service from the Benefit Plan.", FontStyles.Normal, FontWeights.Normal, Settings.Global.LabelBrush, 11.0, "Arial", null);
            Text = InlinesBuilder.AddLineBreak(Text);
            Text = InlinesBuilder.AddText(Text, "Discount or Points Multiplier can be overridden for any Goods or Service.", FontStyles.Normal, FontWeights.Normal, Settings.Global.LabelBrush, 11.0, "Arial", null);
            Text = InlinesBuilder.AddLineBreak(Text);
            Text = InlinesBuilder.AddLineBreak(Text);

            Text = InlinesBuilder.AddText(Text, "Add to Normal Discount", FontStyles.Normal, FontWeights.Bold, System.Windows.Media.Brushes.DodgerBlue, 11.0, "Arial", null);
            Text = InlinesBuilder.AddLineBreak(Text);
            Text = InlinesBuilder.AddText(Text, "If checked, normal discount availble for a Goods or Service is added to", FontStyles.Normal, FontWeights.Normal, Settings.Global.LabelBrush, 11.0, "Arial", null);
            Text = InlinesBuilder.AddLineBreak(Text);
            Text = InlinesBuilder.AddText(Text, "the discount of Card Benefit Plan.", FontStyles.Normal, FontWeights.Normal, Settings.Global.LabelBrush, 11.0, "Arial", null);
            Text = InlinesBuilder.AddLineBreak(Text);
            Text = InlinesBuilder.AddLineBreak(Text);

            Text = InlinesBuilder.AddText(Text, "Redeem Points", FontStyles.Normal, FontWeights.Bold, System.Windows.Media.Brushes.DodgerBlue, 11.0, "Arial", null);
            Text = InlinesBuilder.AddLineBreak(Text);
            Text = InlinesBuilder.AddText(Text, "Enter the amount of Discount upon redeeming a certain number of points.", FontStyles.Normal, FontWeights.Normal, Settings.Global.LabelBrush, 11.0, "Arial", null);
            InlinesBuilder.AddLineBreak(Text);
        }

        /// <summary>
        /// Every field is sent whatever the basis, including hidden ones, so the values of the
        /// other bases are kept as they were loaded or edited.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            bool Result = false;
            SqlConnection conn = null;

            try
            {
                conn = ConnectionString.GetConnection();

                SqlCommand cmd = new SqlCommand("EXEC ONEX.UPDATECARDSETTING @OPERATOR, @SESSION, @CARDBASE, @DISCOUNT, @ADDDISCOUNT, @CARDFACTOR, @CARDPRICE, @CARDPOINTS, @CARDAMOUNT;", conn);
                cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                cmd.Parameters.AddWithValue("@SESSION", Settings.Session);

                // Starts at P and is replaced by D, then by R. Because the buttons share one
                // group, only one is checked, and the code sent is the one Window_Loaded maps back
                // to that button.
                string Basis = "P";
                if (Discount.IsChecked == true) { Basis = "D"; } 
                if (Price.IsChecked == true) { Basis = "R"; } 

                cmd.Parameters.AddWithValue("@CARDBASE", Basis);
                cmd.Parameters.AddWithValue("@DISCOUNT", CardDiscount.Amount);
                // Stored as Y or N; an unset checkbox (null) counts as N.
                cmd.Parameters.AddWithValue("@ADDDISCOUNT", (AddDiscount.IsChecked == true)?"Y":"N");
                cmd.Parameters.AddWithValue("@CARDFACTOR", Factor.Amount);
                
                cmd.Parameters.AddWithValue("@CARDPRICE", PriceCategory.ID);

                cmd.Parameters.AddWithValue("@CARDPOINTS", RPoints.Amount);
                cmd.Parameters.AddWithValue("@CARDAMOUNT", RAmount.Amount);

                cmd.ExecuteNonQuery();
                Result = true;
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(conn);
            }

            // On failure the window stays open with the entered values, so the operator can retry
            // or cancel.
            if (Result) {this.Close();}
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Ignored until Started, because setting IsChecked during loading also raises Checked.
        /// </summary>
        private void Benefit_Checked(object sender, RoutedEventArgs e)
        {
            if (Started) {EnableControls();}
        }
    }
}
