/*
 * Edits a line's DeltaValue as a positive amount plus an Increase or Decrease choice, and writes
 * the signed value back on Save.
 */
using System;
using System.Windows;

namespace Dorleno.Documents
{
   public partial class ValueAdjustment : Window
   {
      public InvetoryObject I;

      public ValueAdjustment()
      {
         InitializeComponent();
         CommonProperties.SetWindowProperties(this);
      }

      private void Window_Loaded(object sender, RoutedEventArgs e)
      {
         Goods.Text = I.Name;

         Amount.OriginalAmount = Math.Abs(I.DeltaValue);
         // For example, DeltaValue -15 shows 15 with Decrease, and saving turns it back into -15.
         // Zero counts as Increase.
         Effect.SelectedIndex = (I.DeltaValue >= 0 ? 0 : 1);
      }

      private void Save_Click(object sender, RoutedEventArgs e)
      {
         I.DeltaValue = Amount.Amount;
         if (Effect.SelectedIndex == 1) I.DeltaValue *= -1;

         Close();
      }

      private void Cancel_Click(object sender, RoutedEventArgs e)
      {
         Close();
      }
   }
}
