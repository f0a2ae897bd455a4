/*
 * A filter panel that turns the chosen account, customer account or customer name into an SQL
 * condition fragment. SetFilter is wired to GoodsFilter.SetFilterEvent, so it shares that routed
 * event with GoodsFilter. Filter_Click raises the event and hides the panel, and the listener then
 * calls GetFilter.
 */
using System.Text;
using System.Windows;
using Dorleno.Goods;

namespace Dorleno.Documents
{
    /// <summary>
    /// Interaction logic for TransactionFilter.xaml
    /// </summary>
    public partial class TransactionFilter
    {
        public event RoutedEventHandler SetFilter
        {
            add { AddHandler(GoodsFilter.SetFilterEvent, value); }
            remove { RemoveHandler(GoodsFilter.SetFilterEvent, value); }
        }

        public TransactionFilter()
        {
            InitializeComponent();
        }

       /// <summary>
       /// Choosing a customer account clears the typed name, so only one of the two applies.
       /// </summary>
       private void Customer_Changed(object sender, RoutedEventArgs e)
        {
            if (CustomerAccount.ID > 0)
            {
                CustomerName.Text = "";
            }
        }

        private void CustomerName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Typing a name resets the account. Empty text, including the clear done by
            // Customer_Changed, does not, so the two handlers do not undo each other.
            if ((string.IsNullOrEmpty(CustomerName.Text) == false))
            {
                CustomerAccount.ResetData();
            }
        }

        private void Filter_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs Event = new RoutedEventArgs(GoodsFilter.SetFilterEvent, this);
            RaiseEvent(Event);
            Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Example: Account 5, no customer account and name "abc" give " AND ACCOUNT = 5 AND NAME
        /// LIKE '%abc%'". With nothing chosen the result is "". The leading " AND " lets the caller
        /// append the fragment to an existing condition.
        /// </summary>
        public string GetFilter()
        {
            string LFilter;

            StringBuilder Warehouse = new StringBuilder("");

            if (Account.ID > 0)
            {
                AddSuffix(Warehouse);
                Warehouse.Append("ACCOUNT = " + Account.ID.ToString());
            }
            if (CustomerAccount.ID > 0)
            {
                AddSuffix(Warehouse);
                Warehouse.Append("PEOPLE = " + CustomerAccount.ID.ToString());
            }
            else
            {
                // The name is used only when no customer account is chosen, and it is passed
                // through Utility.GetValidatedSQLText and trimmed first.
                string LName = Utility.GetValidatedSQLText(CustomerName.Text).Trim();
                if (string.IsNullOrEmpty(LName) == false)
                {
                    AddSuffix(Warehouse);
                    Warehouse.Append("NAME LIKE '%" + LName + "%'");
                }
            }
           
            LFilter = (Warehouse.Length > 0) ? " AND " + Warehouse.ToString() : "";
            return LFilter;
        }

        /// <summary>
        /// Adds " AND " only when a term is already present, so terms are joined without a leading
        /// separator.
        /// </summary>
        public void AddSuffix(StringBuilder SB)
        {
            if (SB.Length > 0)
            {
                SB.Append(" AND ");
            }
        }
    }
}
