/*
 * Wraps a DialogForWPF file dialog so that the last directory and the favorite paths carry over
 * between dialogs and between runs. All instances share static state: ReadData loads it from
 * settings, each constructor seeds a new dialog from it, SelectPath copies the dialog's state
 * back, and SaveData writes it out.
 */
using DialogForWPF;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using RalraRel.Properties;
using static DialogForWPF.FileDialog;

namespace RalraRel
{
	class FileDialogController
	{
		static string current_directory = "";
		static List<string> favorite_paths = new List<string>();
		static FileDialog fd = new FileDialog();

		public List<string> SelectedPaths => fd.SelectedPaths;

		public FileDialogController(FileDialogMode mode, string title)
		{
			// This replaces the shared static dialog, so SelectedPaths on any instance reads the
			// dialog that was constructed most recently.
			fd = new FileDialog(mode,MainWindow.color2,MainWindow.color1,255);
			fd.OwnerWindow = Application.Current.MainWindow;
			fd.WindowTitle = title;
			fd.SafeMode = true;

			if (!string.IsNullOrEmpty(current_directory))
				fd.CurrentDirectory = current_directory;

			foreach (var path in favorite_paths)
				fd.AddFavoritePath(path);
		}

		public static void SaveData()
		{
			Settings.Default.CurrentDirectory = current_directory;
			// Favorites are stored as one "|"-joined string, and ReadData splits it on the same
			// separator.
			Settings.Default.FavoritePaths = String.Join("|", favorite_paths);
			Settings.Default.Save();
		}

		public static void ReadData()
		{
			current_directory = Settings.Default.CurrentDirectory;
			// Skipping an empty setting avoids a list that holds a single empty path.
			if(!String.IsNullOrEmpty(Settings.Default.FavoritePaths))
				favorite_paths = new List<string>(Settings.Default.FavoritePaths.Split("|"));
		}

		public void AddExtensions(params (string, string)[] extensions) => fd.AddExtensions(extensions);

		public void AddUsualPath(params string[] path) => fd.AddUsualPath(path);

		public bool SelectPath()
		{
			bool selected = false;
			if (fd.ShowDialog() == true && fd.SelectedPaths.Count > 0)
				selected = true;
			// This runs even when the dialog is cancelled, so directory changes and favorite edits
			// are kept either way.
			current_directory = fd.CurrentDirectory;
			favorite_paths = fd.FavoritePaths;
			return selected;
		}

	}
}
