/*
 * Dialog that checks row heights and margins against a page size before closing. The caller sets
 * PageSize before showing it and reads Cancelled afterward: only the Cancel button sets it, and a
 * successful save closes with it still false.
 */
using System.Windows;

namespace Dorleno.Designers
{
	public partial class PagePart : System.Windows.Window
	{
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:Do not declare visible instance fields")]
		public Size PageSize;
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:Do not declare visible instance fields")]
		public bool Cancelled;

		/// <summary>
		///   PagePart is a Window
		/// </summary>
		public PagePart()
		{
			InitializeComponent();

			// Set common Behavior
			CommonProperties.SetWindowProperties(this);
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			Cancelled = true;
			Close();
		}

		private void Save_Click(object sender, RoutedEventArgs e)
		{
			var IsValid = false;

			try
			{
				// A body height of 1 to 15 is rejected, while 0 or anything above 15 passes. For
				// example, 10 fails and 0 is accepted.
				if (Body.Amount > 0
					&& Body.Amount <= 15)
				{
					throw new DorlenoException("Height of a Body Row\nmust be greater than 15 or 0 !");
				}

				// The five amounts together may equal the page height but not exceed it. For
				// example, a height of 1000 against a sum of 1010 fails.
				if (PageSize.Height < (double)(Header.Amount + Body.Amount + Footer.Amount + TM.Amount + BM.Amount))
				{
					throw new DorlenoException("Margings or Heights are too big !");
				}

				if (PageSize.Width < (double)(LM.Amount + RM.Amount))
				{
					throw new DorlenoException("Margings are too big !");
				}

				IsValid = true;
			}
			catch (System.Exception err)
			{
				IsValid = false;
				ExceptionMessage.ShowError(err, Title);
			}

			// A failed check leaves the window open after the error is shown.
			if (IsValid)
			{
				Close();
			}
		}
	}
}
