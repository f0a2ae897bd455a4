/*
 * Edits a rectangle GraphicalField in place. Load converts its stored corner points into a width
 * and height, and Save writes them back as end points offset from the start point. The start
 * point, "H" or otherwise, decides which coordinate set is used. BR, shown only for an "H" start,
 * chooses whether the end point is stored as "H" or "F". Cancel leaves the field unchanged.
 */
using System.Windows;

namespace Dorleno.Designers
{
	/// <summary>
	///  A Window.
	/// </summary>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	public partial class RectangleBox : System.Windows.Window
	{
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:Do not declare visible instance fields")]
		public GraphicalField GraphicalField;

		/// <summary>
		/// Set at the end of Window_Loaded so that checking BR during load does not run SetControls
		/// early; load calls it once itself.
		/// </summary>
		private bool Started;

		/// <summary>
		/// <see cref="RectangleBox" /> is a Window
		/// </summary>
		public RectangleBox()
		{
			InitializeComponent();

			// Set common Behavior
			CommonProperties.SetWindowProperties(this);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			Caption.Text = GraphicalField.Description;

			if (GraphicalField.StartPoint == "H")
			{
				BR.Visibility = Visibility.Visible;

				if (GraphicalField.EndPoint == "H")
				{
					// Sizes are coordinate differences. For example, HXA 10 and HXB 60 give a
					// width of 50.
					RectWidth.OriginalAmount = (decimal)(GraphicalField.HXB - GraphicalField.HXA);
					RectHeight.OriginalAmount = (decimal)(GraphicalField.HYB - GraphicalField.HYA);
				}
				else
				{
					BR.IsChecked = true;
					RectWidth.OriginalAmount = (decimal)(GraphicalField.FXB - GraphicalField.HXA);
					// Here the height is FYB itself rather than a difference, matching how Save
					// writes it.
					RectHeight.OriginalAmount = (decimal)GraphicalField.FYB;
				}
			}
			else
			{
				RectWidth.OriginalAmount = (decimal)(GraphicalField.FXB - GraphicalField.FXA);
				RectHeight.OriginalAmount = (decimal)(GraphicalField.FYB - GraphicalField.FYA);
			}

			TSlider.Value = GraphicalField.Thickness;

			SetControls();

			Started = true;
		}

		/// <summary>
		/// Enable/disable Controls.
		/// </summary>
		public void SetControls()
		{
			// Only an explicit false shows "Height"; an indeterminate (null) state falls to the
			// else branch, just as it does in Save_Click.
			if (BR.IsChecked == false)
			{
				HCaption.Text = "Height";
			}
			else
			{
				HCaption.Text = "Height in Footer";
			}
		}

		private void Footer_Checked(object sender, RoutedEventArgs e)
		{
			if (Started)
			{
				SetControls();
			}
		}

		private void ColorBox_Loaded(object sender, RoutedEventArgs e)
		{
			ColorBox.Color = GraphicalField.Foreground;
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void Save_Click(object sender, RoutedEventArgs e)
		{
			if (GraphicalField.StartPoint == "H")
			{
				if (BR.IsChecked == false)
				{
					GraphicalField.EndPoint = "H";
					// Width is added to the start. For example, HXA 10 plus width 50 stores HXB
					// 60.
					GraphicalField.HXB = GraphicalField.HXA + (double)RectWidth.Amount;
					GraphicalField.HYB = GraphicalField.HYA + (double)RectHeight.Amount;
				}
				else
				{
					GraphicalField.EndPoint = "F";
					// The "F" end x is measured from HXA, while FYB takes the entered height
					// unchanged.
					GraphicalField.FXB = GraphicalField.HXA + (double)RectWidth.Amount;
					GraphicalField.FYB = (double)RectHeight.Amount;
				}
			}
			else
			{
				// A start other than "H" always ends in "F" coordinates, whatever BR shows.
				GraphicalField.EndPoint = "F";
				GraphicalField.FXB = GraphicalField.FXA + (double)RectWidth.Amount;
				GraphicalField.FYB = GraphicalField.FYA + (double)RectHeight.Amount;
			}

			GraphicalField.Thickness = TSlider.Value;
			GraphicalField.Foreground = this.ColorBox.Color;

			Close();
		}
	}
}
