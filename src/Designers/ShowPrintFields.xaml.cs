/*
 * Read-only table describing the field numbers used on one row. The caller sets Row, FieldNumbers,
 * TextFields and PrintFields before showing it. Each number is matched against TextFields. Its
 * name is then looked up in PrintFields when the print code is "N", and otherwise in
 * Settings.PrintCodes, to find a description.
 */
using System.Collections.Generic;
using System.Windows;

namespace Dorleno.Designers
{
	/// <summary>
	/// Interaction logic for ShowPrintFields.xaml
	/// </summary>
	public partial class ShowPrintFields : System.Windows.Window
	{
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:Do not declare visible instance fields")]
		public int Row;
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:Do not declare visible instance fields")]
		public List<string> FieldNumbers;
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:Do not declare visible instance fields")]
		public List<object> TextFields;
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:Do not declare visible instance fields")]
		public List<PrintField> PrintFields;
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:Do not declare visible instance fields")]
		public List<PrintFieldItem> Fields;

		/// <summary>
		/// ShowPrintFields is a Window
		/// </summary>
		public ShowPrintFields()
		{
			InitializeComponent();

			// Set common Behavior
			CommonProperties.SetWindowProperties(this);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				Caption.Text = "Row Number - " + Row;

				Fields = [];

				// The first item holds the column captions and is displayed as an ordinary row.
				Fields.Add(new PrintFieldItem()
				{
					Field = "Field",
					Description = "Description"
				});

				foreach (var s in FieldNumbers)
				{
					var Item = new PrintFieldItem()
					{
						Field = "#" + s
					};

					// Empty, non-numeric, zero or negative entries still produce a "#" row, but
					// with no description.
					if (s.Length > 0)
					{
						int Number = 0;
						// Every matching TextField and print entry is visited, so the last match
						// found supplies the description. Each TextFields item is cast to
						// TextField, and a wrong type throws into the catch below.
						if (int.TryParse(s, out Number) && Number > 0)
						{
							// Field
							foreach (TextField TextField in TextFields)
							{
								if (TextField.Number == Number)
								{
									// Find Description
									string PrintFieldName = TextField.Name;

									if (TextField.PrintCode == "N")
									{
										// Find in Fields
										foreach (PrintField PrintField in PrintFields)
										{
											if (PrintField.Name == PrintFieldName)
											{
												Item.Description = PrintField.Description;
											}
										}
									}
									else
									{
										// Find in PrintCodes
										foreach (PrintCode PrintCode in Settings.PrintCodes)
										{
											if (PrintCode.Name == PrintFieldName)
											{
												Item.Description = PrintCode.Description;
											}
										}
									}
								}
							}
						}
					}

					Fields.Add(Item);
				}

				// Bound only on success; after an exception the list stays empty.
				FieldsList.ItemsSource = Fields;
			}
			catch (System.Exception err)
			{
				ExceptionMessage.ShowError(err, Title);
			}
		}

		private void OK_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
