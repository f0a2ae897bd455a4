/*
 * A dialog that collects an activity, a sequence text and a positive number of minutes, and
 * returns them to its caller through public fields without saving anything. The caller should
 * check IsCancelled before reading NewMachine, because NewMachine is only assigned when a save
 * succeeds.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    public partial class AddMachine : Window
    {
        /// <summary>
        /// Starts as true so that closing from the title bar or with Cancel reports a cancellation.
        /// Only a successful Save_Click sets it to false.
        /// </summary>
        public bool IsCancelled = true;
        public Machine NewMachine;
        public AddMachine()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Failed checks throw, so the catch below shows the message and the window stays
                // open for correction.
                if (Machine.ID == 0) { throw new DorlenoException("Activity is not selected !"); }
                
                if (this.Minutes.Amount <= 0) { throw new DorlenoException("Invalid Duration !"); }

                // The cast on Minutes drops any fraction, so 2.9 is stored as 2.
                this.NewMachine = new Machine()
                {
                    Id = Machine.ID,
                    Sequence = this.Sequence.Text.Trim(),
                    Name = Machine.EntityName,
                    Minutes = (int)this.Minutes.Amount,
                };

                this.IsCancelled = false;
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }

            // The window closes only when no check failed, so the user's entries survive an error.
            if (!IsCancelled)
            {
                this.Close();
            }

        }

    }
}
