/*
 * Searchable picker over a caller-supplied PrintFields list. The caller may preset Field to
 * preselect it, and afterward reads Field and Cancelled. On load, a fresh TargetFields collection
 * is bound to the list and filled by FillList, which runs again on every search edit. Cancelled
 * starts true and is cleared only by a successful Select, so any other way of closing reports a
 * cancel.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Designers
{
	/// <summary>
	///  A Window
	/// </summary>
	public partial class PrintFieldSelection : System.Windows.Window
	{
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:Do not declare visible instance fields")]
		public PrintField Field;
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:Do not declare visible instance fields")]
		public List<PrintField> PrintFields;
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:Do not declare visible instance fields")]
		public ObservableCollection<PrintField> TargetFields;

		/// <summary>   
		///  Could be <c>true</c> or <c>false</c>
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:Do not declare visible instance fields")]
		public bool Cancelled = true;

		/// <summary>
		///  PrintFieldSelection is a Window
		/// </summary>
		public PrintFieldSelection()
		{
			InitializeComponent();

			// Set common Behavior
			CommonProperties.SetWindowProperties(this);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// The collection is created and bound once here; FillList clears and refills this same
			// instance, so the bound list updates in place.
			TargetFields = [];
			FieldList.ItemsSource = TargetFields;
			FillList();

			if (Field != null)
			{
				// Runs after FillList, so a preset Field replaces the default first-row selection.
				FieldList.SelectedValue = Field;
			}

			Search.Focus();
		}

		/// <summary>
		/// Fill list according to search criteria
		/// </summary>
		public void FillList()
		{
			TargetFields.Clear();

			// Both the phrase and each description are upper-cased, so matching ignores case.
			var SearchPhrase = Search.Text.Trim().ToUpper();
			var SearchList = new List<string>();

			if (!string.IsNullOrEmpty(SearchPhrase))
			{
				// Splitting on spaces and dropping empty pieces turns "  ab   cd " into "AB" and
				// "CD".
				foreach (var item in SearchPhrase.Split(' ').Where(s => !string.IsNullOrEmpty(s.Trim())))
				{
					SearchList.Add(item);
				}
			}

			foreach (var PrintField in PrintFields)
			{
				if (SearchList.Count > 0)
				{
					var ContainsAll = true;
					var DescriptionUpper = PrintField.Description.Trim().ToUpper();

					foreach (var s in SearchList)
					{
						// Every word must appear somewhere in the description, in any order. For
						// example, "NAM CUST" matches "CUSTOMER NAME", but "NAME X" does not.
						if (DescriptionUpper.IndexOf(s) < 0)
						{
							ContainsAll = false;
							break;
						}
					}

					if (ContainsAll)
					{
						TargetFields.Add(PrintField);
					}
				}
				else
				{
					TargetFields.Add(PrintField);
				}
			}

			// The first match is preselected; with no matches, Select stays disabled.
			if (TargetFields.Count > 0)
			{
				FieldList.SelectedIndex = 0;
				SelectButton.IsEnabled = true;
			}
			else
			{
				SelectButton.IsEnabled = false;
			}
		}

		private void Text_Changed(object sender, TextChangedEventArgs e)
		{
			FillList();
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void Select_Click(object sender, RoutedEventArgs e)
		{
			// Pressing Select with an empty list or no selection does nothing and leaves the
			// window open.
			if (TargetFields.Count > 0
				&& FieldList.SelectedIndex >= 0)
			{
				Field = (PrintField)FieldList.SelectedValue;

				Cancelled = false;

				Close();
			}
		}
	}
}
