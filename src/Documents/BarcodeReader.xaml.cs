/*
 * Provides a barcode toolbar for a GenBox: two buttons toggle barcode scanning and all-column
 * scanning on the bound GenBox and then hand focus back to it. Clicking a button does not change
 * ScanEnabled or AllScanEnabled directly; those properties only store a flag and swap a button
 * icon. A bubbling BarcodeRead routed event is declared so that containers can handle it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Dorleno.Documents
{
	public partial class BarcodeReader : UserControl
	{
		/// <summary>
		/// Text and Code are string dependency properties that default to the empty string, so
		/// bindings can target them.
		/// </summary>
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(BarcodeReader), new FrameworkPropertyMetadata(""));
		public static readonly DependencyProperty CodeProperty = DependencyProperty.Register("Code", typeof(string), typeof(BarcodeReader), new FrameworkPropertyMetadata(""));
		public static readonly DependencyProperty GenBoxProperty = DependencyProperty.Register("GenBox", typeof(GenBox), typeof(BarcodeReader), new FrameworkPropertyMetadata(null));

		public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
		public string Code { get => (string)GetValue(CodeProperty); set => SetValue(CodeProperty, value); }
		public GenBox GenBox { get => (GenBox)GetValue(GenBoxProperty); set => SetValue(GenBoxProperty, value); }


		/// <summary>
		/// Bubble routing lets an ancestor element handle BarcodeRead without holding a reference
		/// to this control.
		/// </summary>
		public static readonly RoutedEvent BarcodeReadEvent = EventManager.RegisterRoutedEvent("BarcodeRead", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BarcodeReader));
		public event RoutedEventHandler BarcodeRead { add { AddHandler(BarcodeReadEvent, value); } remove { RemoveHandler(BarcodeReadEvent, value); } }

		bool scanEnabled = false;
		/// <summary>
		/// Setting the flag also switches the Pass button icon: a tick when on, no icon when off.
		/// </summary>
		public bool ScanEnabled { get { return scanEnabled; } set { scanEnabled = value; Pass.IconType = scanEnabled ? IconType.Tick : IconType.None; } }

		bool allScanEnabled = false;
		/// <summary>
		/// SelectAll marks all-column scan as on, SelectNone as off.
		/// </summary>
		public bool AllScanEnabled { get { return allScanEnabled; } set { allScanEnabled = value; AllScan.IconType = allScanEnabled ? IconType.SelectAll : IconType.SelectNone; } }

		DispatcherTimer Timer;
		public bool StartedReading = false;
		public BarcodeReader()
		{
			InitializeComponent();
		}
		private void Timer_Tick(object sender, EventArgs e)
		{

		}
		private void Text_Changed(object sender, TextChangedEventArgs e)
		{

		}
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
		}
		private void Barcode_Click(object sender, RoutedEventArgs e)
		{
			// With no GenBox set, the click does nothing.
			if (GenBox != null)
			{
				GenBox.ToggleBarcodeScan();
				GenBox.PushFocus();
			}
		}
		private void All_Click(object sender, RoutedEventArgs e)
		{
			// Mirrors Barcode_Click, but toggles all-column scanning instead.
			if (GenBox != null)
			{
				GenBox.ToggleAllColumnScan();
				GenBox.PushFocus();
			}
		}
	}
}
