/*
 * Shows one file's name in a header and offers four actions: open it through the shell, import its
 * text as a new main-window tab named after the file, delete it and refresh the main window's
 * tree, or just close. The open, import and delete handlers read the path ShowFile stores, so
 * ShowFile must run first.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace App.Browser
{
	public partial class FileViewerWindow : Window
	{
		private string filePath;

		public FileViewerWindow()
		{
			InitializeComponent();
		}

		public void ShowFile(string path)
		{
			filePath = path;
			HeaderBorder.Child = new TextBlock { Text = Path.GetFileName(path) };
			Show();
		}

		private void OnOpenClick(object sender, RoutedEventArgs e)
		{
			Process.Start(filePath);
			Close();
		}

		private void OnImportClick(object sender, RoutedEventArgs e)
		{
			MainWindow.Instance.AddTab(Path.GetFileNameWithoutExtension(filePath), File.ReadAllText(filePath));
			Close();
		}

		private void OnDeleteClick(object sender, RoutedEventArgs e)
		{
			File.Delete(filePath);
			MainWindow.Instance.PopulateTree();
			Close();
		}

		private void OnClearClick(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
