/*
 * Shows a dialog that asks for a reason from GeneralLists.Reasons and an optional second text.
 * Captions and the starting text come from the caller's IOParams, and the answers are written back
 * into the same object. The second field is hidden and not required when CaptionTwo is empty.
 * Params.IsCancelled is set to false only when validation passes.
 */
using System;
using System.Windows;

namespace Dorleno
{
    public partial class UserInput
    {
        /// <summary>
        /// Must be assigned before the window loads, because Window_Loaded reads its captions
        /// straight away.
        /// </summary>
        public IOParams Params;

        public UserInput()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            CaptionOne.Text = Params.CaptionOne;
            CaptionTwo.Text = Params.CaptionTwo;

            InputOne.ItemsSource = GeneralLists.Reasons;

            // A non-empty list starts with its first reason selected, so Save can succeed without
            // the user touching the list.
            if (GeneralLists.Reasons.Count > 0)
            {
                InputOne.SelectedIndex = 0;
            }

            InputTwo.Text = Params.InputTwo;
            if (string.IsNullOrEmpty(Params.CaptionTwo))
            {
                CaptionTwo.Visibility = Visibility.Collapsed;
                InputTwo.Visibility = Visibility.Collapsed;
            }

            InputOne.Focus();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            var isOk = true;
            // With an empty list or no selection, Params.InputOne keeps whatever value the caller
            // set, and the empty check below judges that value.
            if (GeneralLists.Reasons.Count > 0 && InputOne.SelectedIndex >= 0)
            {
                // The selected item is cast to CancelReason, and its Name is stored as the answer.
                Params.InputOne = ((CancelReason)InputOne.SelectedValue).Name;
            }
            
            Params.InputTwo = InputTwo.Text.Trim();

            if (string.IsNullOrEmpty(Params.InputOne))
            {
                MessageBox.Show("No input !", Params.CaptionOne, MessageBoxButton.OK, MessageBoxImage.Warning);
                InputOne.Focus();
                isOk = false;
            }

            // isOk keeps this to one message per click, and the second field is checked only when
            // its caption is set.
            if (isOk && !string.IsNullOrEmpty(Params.CaptionTwo) && string.IsNullOrEmpty(Params.InputTwo))
            {
                MessageBox.Show("No input !", Params.CaptionTwo, MessageBoxButton.OK, MessageBoxImage.Warning);
                InputTwo.Focus();
                isOk = false;
            }

            if (isOk)
            {
                Params.IsCancelled = false;
                Close();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
