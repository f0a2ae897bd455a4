/*
 * Collects an activity, a sequence text and a whole number of minutes, and on Save builds a
 * Machine object from them without touching the database. NewMachine is only assigned once both
 * checks pass, and IsCancelled turns false at the same moment.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for AddMachine.xaml
    /// </summary>
    public partial class AddMachine : Window
    {
        public Machine NewMachine;
        /// <summary>
        /// Starts true and is only cleared by a Save that passes both checks, so closing any other
        /// way leaves NewMachine unassigned.
        /// </summary>
        public bool IsCancelled = true;

        public AddMachine()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An ID of 0 means no activity has been picked in the selection box.
                if (Machine.ID == 0)
                    throw new DorlenoException("Activity is not selected !");

                if (Minutes.Amount <= 0)
                    throw new DorlenoException("Invalid Duration !");

                // The cast to int drops any fraction, so an amount of 12.7 is stored as 12
                // minutes.
                NewMachine = new Machine
                {
                    Id = Machine.ID,
                    Sequence = Sequence.Text.Trim(),
                    Name = Machine.EntityName,
                    Minutes = (int)Minutes.Amount,
                };

                IsCancelled = false;
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }

            // Closing happens outside the try, so a failed check shows its message and keeps the
            // dialog open for correction.
            if (!IsCancelled)
                Close();
        }
    }
}
