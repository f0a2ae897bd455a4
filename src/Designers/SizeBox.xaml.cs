/*
 * Edits a GraphicalField's width, height, opacity and rotation angle: values are loaded on open
 * and written back only by Save, while Cancel leaves the field unchanged.
 */
using System.Windows;

namespace Dorleno.Designers
{
	/// <summary>
	/// SizeBox is a Window
	/// </summary>
	public partial class SizeBox : System.Windows.Window
	{
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:Do not declare visible instance fields")]
		public GraphicalField GraphicalField;

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:Do not declare visible instance fields")]
		public bool Started;

		public SizeBox()
		{
			InitializeComponent();
			// Set common Behavior
			CommonProperties.SetWindowProperties(this);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				Caption.Text = GraphicalField.Description;
				// Converting a double to decimal throws on NaN or values out of decimal range; the
				// catch shows the error, and the remaining controls keep their defaults.
				ControlWidth.OriginalAmount = (decimal)GraphicalField.Width;
				ControlHeight.OriginalAmount = (decimal)GraphicalField.Height;
				OPSlider.Value = GraphicalField.Opacity;
				Rotation.OriginalAmount = (decimal)GraphicalField.Angle;

			}
			catch (System.Exception err)
			{
				ExceptionMessage.ShowError(err, "Error");
			}

			SetToolTip();

			// Set last so that slider changes raised during load skip SetToolTip; the call above
			// sets the tooltip once instead.
			Started = true;
		}

		private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (Started)
			{
				SetToolTip();
			}
		}

		private void SetToolTip()
		{
			// For example, a value of 0.5 reads "Change Opacity (0.5)".
			OPSlider.ToolTip = "Change Opacity (" + OPSlider.Value + ")";
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void Save_Click(object sender, RoutedEventArgs e)
		{
			GraphicalField.Width = (double)ControlWidth.Amount;
			GraphicalField.Height = (double)ControlHeight.Amount;
			GraphicalField.Opacity = OPSlider.Value;
			GraphicalField.Angle = (double)Rotation.Amount;

			Close();
		}
	}
}
