/*
 * Top page that acts as the window's own title bar: it hosts a PrintPage in an inner frame and
 * handles the close, minimize, fill-work-area and reset buttons for the application's main window.
 * The static MaxWindow flag records the fill-work-area state, and MainWindow also reads it to
 * block dragging. The Current* fields hold the bounds that the toggle restores.
 */
using DialogForWPF;
using System.Windows;
using System.Windows.Controls;

namespace RalraRel
{
	public partial class MyTop : Page
	{
		public static bool MaxWindow = false;

		double CurrentLeft;
		double CurrentTop;
		double CurrentWidth;
		double CurrentHeight;

		public MyTop() // コンストラクタ
		{
			InitializeComponent();
			inlineFrame.Navigate(new PrintPage());

			// The starting bounds are captured so that ReturnOriginalWindow has a position even if
			// the toggle was never used.
			CurrentLeft = Application.Current.MainWindow.Left;
			CurrentTop = Application.Current.MainWindow.Top;
			CurrentWidth = Application.Current.MainWindow.Width;
			CurrentHeight = Application.Current.MainWindow.Height;
		}

		void CloseWindow(object sender, RoutedEventArgs e)
		{
			var md = new MessageDialog(ButtonType.OKCancel, MainWindow.color2, MainWindow.color1, 255);
			md.WindowTitle = "確認";
			md.ContentText = "アプリケーションを終了しますか？";
			md.OwnerWindow = Application.Current.MainWindow;
			md.Relative = true;
			// The window closes only when the dialog returns true with OK; Cancel or dismissing
			// the dialog leaves it open.
			if (md.ShowDialog() == true && md.Result == WindowResult.OK)
				Application.Current.MainWindow.Close();
		}

		void BeMaxWindow(object sender, RoutedEventArgs e)
		{
			// Example: a 900x600 window at (100,50) becomes work-area sized at the work area's
			// origin, and the next click puts it back at 900x600 at (100,50).
			if (MaxWindow)
			{
				Application.Current.MainWindow.Width = CurrentWidth;
				Application.Current.MainWindow.Height = CurrentHeight;
				Application.Current.MainWindow.Left = CurrentLeft;
				Application.Current.MainWindow.Top = CurrentTop;
				Application.Current.MainWindow.ResizeMode = ResizeMode.CanResizeWithGrip;
				MaxWindow = false;
			}
			else
			{
				CurrentLeft = Application.Current.MainWindow.Left;
				CurrentTop = Application.Current.MainWindow.Top;
				CurrentWidth = Application.Current.MainWindow.Width;
				CurrentHeight = Application.Current.MainWindow.Height;

				Application.Current.MainWindow.Width = SystemParameters.WorkArea.Width;
				Application.Current.MainWindow.Height = SystemParameters.WorkArea.Height;
				// The work area may start away from the screen origin when the taskbar sits at the
				// top or left edge.
				Application.Current.MainWindow.Left = SystemParameters.WorkArea.Left;
				Application.Current.MainWindow.Top = SystemParameters.WorkArea.Top;
				// NoResize removes the grip, so the filled window can't be resized away from the
				// work area.
				Application.Current.MainWindow.ResizeMode = ResizeMode.NoResize;
				MaxWindow = true;
			}
		}

		void HideWindow(object sender, RoutedEventArgs e)
		{
			Application.Current.MainWindow.WindowState = WindowState.Minimized;
		}

		void ReturnOriginalWindow(object sender, RoutedEventArgs e)
		{
			Application.Current.MainWindow.Width = 900;
			Application.Current.MainWindow.Height = 600;
			// Left and Top are restored only after a system maximize. BeMaxWindow leaves
			// WindowState at Normal, so after it the window keeps its work-area origin and just
			// shrinks to 900x600.
			if (Application.Current.MainWindow.WindowState == WindowState.Maximized)
			{
				Application.Current.MainWindow.Left = CurrentLeft;
				Application.Current.MainWindow.Top = CurrentTop;
				Application.Current.MainWindow.WindowState = WindowState.Normal;
			}
			Application.Current.MainWindow.ResizeMode = ResizeMode.CanResizeWithGrip;
			MaxWindow = false;
		}
	}
}
