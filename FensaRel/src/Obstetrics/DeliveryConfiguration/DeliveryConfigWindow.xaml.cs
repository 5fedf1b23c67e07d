/*
 * Hosts the delivery configuration dialog over a DeliveryConfigWindowViewModel and reports how it
 * closed through the callback it is given. The result defaults to Cancel. Only the OK button
 * changes it to Activate, after refreshing the shoulder-dystocia flag. Height is capped to the
 * screen, and the window can be dragged by its background.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lleap.EventHub.Handler.Services.LleapEventHubHandler;
using Lleap.Ui.Base.Bases.Windows;

namespace FensaRel.Obstetrics.DeliveryConfiguration
{
	public partial class DeliveryConfigWindow : LleapBaseWindow
	{
		//  ENUMERATIONS
		public enum DeliveryConfigWindowResult
		{
			Activate,
			Save,
			Cancel,
		}

		DeliveryConfigWindowResult result = DeliveryConfigWindowResult.Cancel;

		// CONSTRUCTORS

		internal DeliveryConfigWindow(DeliveryConfigWindowViewModel model, Action<DeliveryConfigWindowResult> closeCallback, LleapEventHubHandlerService lleapEventHubHandlerService) : base(lleapEventHubHandlerService)
		{
			InitializeComponent();
			//  Make sure we are owned by the current application
			Owner = Application.Current.MainWindow;

			// Set up model
			DataContext = model;

			result = DeliveryConfigWindowResult.Cancel;

			// Fires on every close, including the title bar. It reports Cancel unless OK set
			// Activate first.
			Closed += delegate { closeCallback?.Invoke(result); };
		}

		//  EVENTHANDLERS

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			LocalClickEventHandler(sender, e);

			result = DeliveryConfigWindowResult.Cancel;
			Close();
		}

		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			LocalClickEventHandler(sender, e);

			(DataContext as DeliveryConfigWindowViewModel)?.DeliveryConfigViewModel?.UpdateCanReenableShoulderDystocia();
			result = DeliveryConfigWindowResult.Activate;
			FensaRel.Obstetrics.ClampServices.ClampFlag.Set(true);
			Close();
		}

		private void EditWindow_Activated(object sender, EventArgs e)
		{
			try
			{
				//limit height to screen height
				if (Height > System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height - 100)
				{
					Height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height - 100;
				}
			}
			catch (Exception exc)
			{
				ElteNoPublic.Tools.Log.Info(exc.ToString());
			}
		}

		private void StartDragMove(object sender, MouseButtonEventArgs e)
		{
			var target = e.MouseDevice.Target;
			// Only presses on a Border, Grid or TextBlock start a drag; presses on other elements
			// are left alone.
			if (target is System.Windows.Controls.Border || target is System.Windows.Controls.Grid || target is System.Windows.Controls.TextBlock)
			{
				DragMove();
			}
		}
	}
}
