// Stand-in for the DialogForWPF library, which no package registry serves. It holds only the
// members that RalraRel calls and hands the work on to WPF's own file dialogs and message box.
// The system dialogs take no colours, so the colour arguments are accepted and not applied.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using Color = System.Windows.Media.Color;

namespace DialogForWPF
{
	public enum FileDialogMode { Open, Save }

	/// <summary>Void is a notice that only has OK.</summary>
	public enum ButtonType { Void, OKCancel }

	public enum WindowResult { OK, Cancel }

	public static class SpecialFolder
	{
		public static string DesktopPath => Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
		public static string DocmentsPath => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
		public static string PicturesPath => Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
	}

	public class FileDialog
	{
		readonly FileDialogMode mode;
		readonly List<(string, string)> extensions = new List<(string, string)>();
		readonly List<string> usual_paths = new List<string>();

		public Window OwnerWindow { get; set; }
		public string WindowTitle { get; set; }
		/// <summary>The system dialogs already refuse a missing file and ask before overwriting.</summary>
		public bool SafeMode { get; set; }
		public string CurrentDirectory { get; set; } = "";
		public List<string> FavoritePaths { get; } = new List<string>();
		public List<string> SelectedPaths { get; private set; } = new List<string>();

		public FileDialog() : this(FileDialogMode.Open, default, default, 255) { }

		public FileDialog(FileDialogMode mode, Color foreground, Color background, int alpha)
		{
			this.mode = mode;
		}

		public void AddFavoritePath(string path) => FavoritePaths.Add(path);

		public void AddUsualPath(params string[] path) => usual_paths.AddRange(path);

		/// <summary>Each pair is a name and an extension, such as ("png", ".png").</summary>
		public void AddExtensions(params (string, string)[] extensions) => this.extensions.AddRange(extensions);

		public bool? ShowDialog()
		{
			Microsoft.Win32.FileDialog dialog = mode == FileDialogMode.Open ? new OpenFileDialog() : new SaveFileDialog();
			dialog.Title = WindowTitle;
			dialog.InitialDirectory = CurrentDirectory;
			dialog.Filter = String.Join("|", extensions.Select(ext => ext.Item1 + "|*" + ext.Item2));
			foreach (var path in FavoritePaths.Concat(usual_paths))
				dialog.CustomPlaces.Add(new FileDialogCustomPlace(path));

			SelectedPaths = new List<string>();
			bool? result = dialog.ShowDialog(OwnerWindow);
			if (result == true)
			{
				SelectedPaths = dialog.FileNames.ToList();
				CurrentDirectory = Path.GetDirectoryName(dialog.FileName);
			}
			return result;
		}
	}

	public class MessageDialog
	{
		readonly ButtonType button_type;

		public string WindowTitle { get; set; }
		public string ContentText { get; set; }
		public Window OwnerWindow { get; set; }
		/// <summary>True shows the dialog over OwnerWindow.</summary>
		public bool Relative { get; set; }
		public WindowResult Result { get; private set; } = WindowResult.Cancel;

		public MessageDialog(ButtonType button_type, Color foreground, Color background, int alpha)
		{
			this.button_type = button_type;
		}

		public bool? ShowDialog()
		{
			var buttons = button_type == ButtonType.OKCancel ? MessageBoxButton.OKCancel : MessageBoxButton.OK;
			var answer = Relative && OwnerWindow != null
				? MessageBox.Show(OwnerWindow, ContentText, WindowTitle, buttons)
				: MessageBox.Show(ContentText, WindowTitle, buttons);
			Result = answer == MessageBoxResult.OK ? WindowResult.OK : WindowResult.Cancel;
			return Result == WindowResult.OK;
		}
	}
}
