/*
 * Lets the operator choose which document types are selected, stored as a bit mask in
 * Settings.DocSelBits. Check boxes in DocPanel are matched to Settings.Documents by name, "D"
 * followed by the document ID, and each document's DocumentType value is its bit. Loading checks
 * the boxes whose bits are set. Saving rebuilds the mask from the boxes, sends it with the
 * operator and session to ONEX.SETDOCBITS, then updates the shared setting and notifies listeners.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;

namespace Dorleno.Users
{
    public partial class DocBits : Window
    {
        // Ctor
        public DocBits()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        #region EVENT METHODS

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Boxes with no matching document ID keep their XAML content and state, and a document
            // with no box is skipped.
            for (int I = 0; I < Settings.Documents.Count; I++)
            {
                string Name = "D" + Settings.Documents[I].ID.ToString();

                foreach (FrameworkElement C in DocPanel.Children)
                {
                    if (C.GetType() == typeof(CheckBox))
                    {
                        CheckBox P = (CheckBox)C;

                        if (P.Name == Name)
                        {
                            P.Content = Settings.Documents[I].Name;
                            // A box is checked when its DocumentType bits overlap DocSelBits; for
                            // example, type 4 with mask 6 gives 4, which is greater than 0.
                            P.IsChecked = (Settings.DocSelBits & (int)Settings.Documents[I].DocumentType) > 0;
                        }
                    }
                }
            }
        }
        #endregion

        #region BUTTON CLICKS

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Sets or clears the token's bits in Entity. With Entity 5 and token 4, setting leaves 5
        /// and clearing gives 5 &amp; ~4 = 1.
        /// </summary>
        public void SetBit(ref int Entity, AccessToken Token, bool IsSet)
        {
            // Set
            if (IsSet)
            {
                Entity |= (int)Token;
                return;
            }

            // Reset
            int Mask = ~(int)Token;
            Entity &= Mask;            
        }

        // SAVE
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            bool Done = false;
            // The mask starts at 0, so the bits of documents without a matching box end up
            // cleared.
            int Bits = 0;
            SqlConnection Connection = null;

            try
            {
                for (int I = 0; I < Settings.Documents.Count; I++)
                {
                    string Name = "D" + Settings.Documents[I].ID.ToString();

                    foreach (FrameworkElement C in DocPanel.Children)
                    {
                        if (C.GetType() == typeof(CheckBox))
                        {
                            CheckBox D = (CheckBox)C;

                            if (D.Name == Name)
                            {
                                SetBit(ref Bits, (AccessToken)Settings.Documents[I].DocumentType, (bool)D.IsChecked);
                            }
                        }
                    }
                }
               
                Connection = ConnectionString.GetConnection();
                SqlCommand Command = new SqlCommand("EXEC ONEX.SETDOCBITS @OPERATOR, @SESSION, @DOCBITS; ", Connection);
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@DOCBITS", Bits);
                Command.ExecuteNonQuery();

                Done = true;
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                // Runs whether or not the stored procedure succeeded, so the in-memory setting
                // takes the mask as built up to that point.
                Settings.DocSelBits = Bits;
                Settings.Global.NotifyChange();
            }

            // After a failure the window stays open.
            if (Done)
            {
                Close();
            }
        }
        #endregion
    }
}
