/*
 * Main navigation window: it loads the theme colors that the dialogs use, and it loads the saved
 * file-dialog state on creation and saves it on closing. It also lets the user drag the window by
 * pressing the left button anywhere on it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Navigation;
using System.Threading.Tasks;
using System.ComponentModel;

namespace RalraRel
{
	public partial class MainWindow : NavigationWindow
	{
		public static Color color1 = Colors.White, color2 = Colors.Black;

		public MainWindow()
		{
			InitializeComponent();
			this.MouseLeftButtonDown += (sender, e) => SafeDragMoveCall(e);
			// Empty handlers swallow refresh, back and forward, so these commands never navigate
			// the hosted pages.
			CommandBindings.Add(new CommandBinding(NavigationCommands.Refresh, DoNothing));
			CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseBack, DoNothing));
			CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseForward, DoNothing));

			// Both resources must be SolidColorBrush; otherwise the cast yields null and this line
			// throws.
			color1 = (Application.Current.Resources["Brush1"] as SolidColorBrush).Color;
			color2 = (Application.Current.Resources["Brush2"] as SolidColorBrush).Color;

			FileDialogController.ReadData();
		}

		void SafeDragMoveCall(MouseEventArgs e)
		{
			// There is no dragging while MyTop has the window filling the work area.
			if (MyTop.MaxWindow)
				return;

			// クリック直後のスレッドではDragMoveが処理しません。少し待たせます。
			Task.Delay(100).ContinueWith(_ =>
			{
				// The delayed continuation runs off the UI thread, so the drag is marshalled back
				// through the Dispatcher.
				this.Dispatcher.BeginInvoke(() =>
				{
					// DragMove throws if the left button is no longer down, so a click that is
					// released within the delay does nothing.
					if (Mouse.LeftButton == MouseButtonState.Pressed)
					{
						DragMove();
						var newEvent = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left);
						newEvent.RoutedEvent = MouseLeftButtonUpEvent;
						RaiseEvent(newEvent);
					}
				});
			});
		}

		void DoNothing(object sender, ExecutedRoutedEventArgs e) { }

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			FileDialogController.SaveData();
		}
	}
}
