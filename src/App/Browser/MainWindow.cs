/*
 * Shows a themed file tree, handles licence activation against a remote service and reports which
 * of three configured paths exists. PopulateTree fills FileTree with top-level folders, each
 * holding PlaceholderItem until OnItemExpanded hands it to an ExpandHandler, and with files whose
 * mouse events go to a per-file FileItemHandler. The public colour strings are shared state: tree
 * items and header icons read them, and ShowFileViewer applies them to open FileViewerWindow
 * instances. ActivateLicense trims ProfileLink, builds a request URL and CheckUrl, calls
 * FetchRemoteText and saves the key under the startup path when the reply matches. Static helpers
 * search the visual tree and copy objects through XAML serialization.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Net;
using System.Text;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using MaterialDesignThemes.Wpf;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;

namespace App.Browser
{
	public sealed partial class MainWindow : Window
	{
		/// <summary>
		/// Static handle to the most recently constructed window; it stays null until a constructor
		/// has finished InitializeComponent.
		/// </summary>
		public static MainWindow Instance;

		/// <summary>
		/// Colours are #AARRGGBB strings, parsed again each time an item, icon or viewer is built,
		/// so changing one affects only elements created afterwards.
		/// </summary>
		public string ItemForeground = "#FFDDDDDD";
		public string FolderIconColor = "#FFE8B84A";
		public string DocumentIconColor = "#FF6FA8DC";
		public string ShortcutIconColor = "#FF93C47D";
		public string PanelBackground = "#FF2D2D30";
		public string ButtonBackground = "#FF3E3E42";
		public string HeaderBackground = "#FF252526";
		public string TextForeground = "#FFDDDDDD";
		public string IconForeground = "#FF6FA8DC";
		public string CloseForeground = "#FFE06666";
		public string MinimizeForeground = "#FFB7B7B7";
		private string accentColor = "#FF7B68EE";

		// The lazy-load placeholder that every unread folder holds until it is first expanded.
		public readonly object PlaceholderItem = new object();

		/// <summary>
		/// Set by ActivateLicense from the same key and link as the request URL, but with a
		/// different prefix.
		/// </summary>
		public string CheckUrl;
		/// <summary>
		/// RefreshStatusLabel checks these three paths in this order of priority.
		/// </summary>
		public string GamePath;
		public string ModPath;
		public string TertiaryPath;
		public string InputText;
		public string RepositoryPath;

		public MainWindow()
		{
			InitializeComponent();
			// Assigned after InitializeComponent, so Instance never points at a window whose named
			// controls are not yet created.
			Instance = this;
		}

		/// <summary>
		/// Reads and writes ProfileLinkBox directly, so the trimming in ActivateLicense is visible
		/// in the box.
		/// </summary>
		public string ProfileLink
		{
			get { return ProfileLinkBox.Text; }
			set { ProfileLinkBox.Text = value; }
		}

		/// <summary>
		/// File.Exists and Directory.Exists return false for null or empty input, so an unset path
		/// counts as missing.
		/// </summary>
		public static bool PathExists(string path)
		{
			return File.Exists(path) || Directory.Exists(path);
		}

		/// <summary>
		/// Each call adds another merged dictionary and keeps the earlier ones; WPF searches merged
		/// dictionaries from the last added, so the newest theme's keys win. An unmatched name
		/// falls through to the final else.
		/// </summary>
		private void ApplyThemeDictionary(string theme)
		{
			ResourceDictionary dictionary = new ResourceDictionary();
			string source;
			if (theme == StringTable.Lookup(2050090086))
			{
				source = StringTable.Lookup(2050090142);
			}
			else if (theme == StringTable.Lookup(2050090090))
			{
				source = StringTable.Lookup(2050090229);
			}
			else if (theme == StringTable.Lookup(2050090110))
			{
				source = StringTable.Lookup(2050090188);
			}
			else if (theme == StringTable.Lookup(2050090050))
			{
				source = StringTable.Lookup(2050091811);
			}
			else if (theme == StringTable.Lookup(2050090070))
			{
				source = StringTable.Lookup(2050091834);
			}
			else if (theme == StringTable.Lookup(2050090074))
			{
				source = StringTable.Lookup(2050091793);
			}
			else if (theme == StringTable.Lookup(2050090158))
			{
				source = StringTable.Lookup(2050091880);
			}
			else if (theme == StringTable.Lookup(2050090162))
			{
				source = StringTable.Lookup(2050091855);
			}
			else if (theme == StringTable.Lookup(2050090118))
			{
				source = StringTable.Lookup(2050091942);
			}
			else if (theme == StringTable.Lookup(2050090122))
			{
				source = StringTable.Lookup(2050091965);
			}
			else
			{
				source = StringTable.Lookup(2050091924);
			}
			// A relative Uri is resolved against the application's resources; a string that is not
			// a valid relative URI throws here.
			dictionary.Source = new Uri(source, UriKind.Relative);
			Application.Current.Resources.MergedDictionaries.Add(dictionary);
		}

		/// <summary>
		/// Base64 of the UTF-8 bytes, with each '=' pad turned into '1'. Example: "ab" gives
		/// "YWI=", which becomes "YWI1". Because '1' is also a Base64 digit, the result cannot be
		/// reliably decoded.
		/// </summary>
		public static string EncodeBase64Key(string value)
		{
			string text = Convert.ToBase64String(Encoding.UTF8.GetBytes(value)).Replace('=', '1');
			return text;
		}

		public string FetchRemoteText(string url)
		{
			// SecurityProtocol is process-wide, so this affects every later ServicePointManager
			// connection, not only this download.
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
			StatusLabel.Content = FindResource(StringTable.Lookup(2050092011));
			WebClient client = new WebClient();
			// Blocks until the whole response is read. Exceptions propagate to the caller, so the
			// second status is set only after a successful download.
			string result = client.DownloadString(url);
			client.Dispose();
			StatusLabel.Content = FindResource(StringTable.Lookup(2050092028));
			return result;
		}

		public bool ActivateLicense(string key)
		{
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
			StatusLabel.Content = FindResource(StringTable.Lookup(2050091980));
			// Each Replace removes every occurrence of its substring. The removals run in a fixed
			// order, so an earlier removal can create or break a match for a later one.
			if (ProfileLink.Contains(StringTable.Lookup(2050085106)))
			{
				ProfileLink = ProfileLink.Replace(StringTable.Lookup(2050085106), string.Empty);
			}
			if (ProfileLink.Contains(StringTable.Lookup(2050088142)))
			{
				ProfileLink = ProfileLink.Replace(StringTable.Lookup(2050088142), string.Empty);
			}
			if (ProfileLink.Contains(StringTable.Lookup(2050085098)))
			{
				ProfileLink = ProfileLink.Replace(StringTable.Lookup(2050085098), string.Empty);
			}
			if (ProfileLink.Contains(StringTable.Lookup(2050088150)))
			{
				ProfileLink = ProfileLink.Replace(StringTable.Lookup(2050088150), string.Empty);
			}
			if (ProfileLink.Contains(StringTable.Lookup(2050086512)))
			{
				ProfileLink = ProfileLink.Replace(StringTable.Lookup(2050086512), string.Empty);
			}
			// The key and the trimmed link are concatenated without URL encoding.
			string requestUrl = StringTable.Lookup(2050091992) + key + StringTable.Lookup(2050091550) + ProfileLink;
			CheckUrl = StringTable.Lookup(2050091617) + key + StringTable.Lookup(2050091550) + ProfileLink;
			// Succeeds only if the reply equals the trimmed link exactly, using an ordinal,
			// case-sensitive comparison; a trailing newline in the reply makes it fail.
			bool valid = FetchRemoteText(requestUrl) == ProfileLink;
			if (valid)
			{
				// append: false overwrites the file, so it ends up holding only the last accepted
				// key plus a line break.
				using (StreamWriter writer = new StreamWriter(System.Windows.Forms.Application.StartupPath + StringTable.Lookup(2050090359), append: false))
				{
					writer.WriteLine(key);
					writer.Close();
				}
			}
			// Set whether activation succeeded or not; callers learn the outcome only from the
			// return value.
			StatusLabel.Content = FindResource(StringTable.Lookup(2050091686));
			return valid;
		}

		/// <summary>
		/// The (object, EventArgs) signature lets this be attached to an event handler. Example: if
		/// both GamePath and ModPath exist, only the GamePath status is shown.
		/// </summary>
		private void RefreshStatusLabel(object sender, EventArgs e)
		{
			if (PathExists(GamePath))
			{
				StatusLabel.Content = FindResource(StringTable.Lookup(2050091701));
				return;
			}
			if (PathExists(ModPath))
			{
				StatusLabel.Content = FindResource(StringTable.Lookup(2050091651));
				return;
			}
			if (PathExists(TertiaryPath))
			{
				StatusLabel.Content = FindResource(StringTable.Lookup(2050091667));
				return;
			}
			StatusLabel.Content = FindResource(StringTable.Lookup(2050091747));
		}

		public void PopulateTree()
		{
			try
			{
				// Cleared first so that repeated calls rebuild the tree instead of appending
				// duplicates.
				FileTree.Items.Clear();
				string[] directories = Directory.GetDirectories(StringTable.Lookup(2050090894));
				foreach (string directory in directories)
				{
					// Takes the text after the last separator. With no separator, LastIndexOf
					// gives -1 and +1 gives 0, so the whole string is used.
					string folderName = directory.Substring(directory.LastIndexOf(StringTable.Lookup(2050088355)) + 1);
					TreeViewItem folderItem = new TreeViewItem();
					folderItem.Header = CreateFolderHeader(folderName);
					folderItem.Tag = directory;
					folderItem.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ItemForeground));
					// The placeholder child makes the expander arrow appear; the folder's real
					// contents are read only on first expansion.
					folderItem.Items.Add(PlaceholderItem);
					folderItem.Expanded += OnItemExpanded;
					FileTree.Items.Add(folderItem);
				}
				string[] files = Directory.GetFiles(StringTable.Lookup(2050090894));
				for (int j = 0; j < files.Length; j++)
				{
					// A new handler per file keeps each click bound to its own FilePath.
					FileItemHandler handler = new FileItemHandler();
					handler.Owner = this;
					handler.FilePath = files[j];
					TreeViewItem fileItem = new TreeViewItem();
					// The placeholder is added and then cleared in every branch, so file items end
					// up with no children and no expander.
					fileItem.Items.Add(PlaceholderItem);
					string fileName = handler.FilePath.Substring(handler.FilePath.LastIndexOf(StringTable.Lookup(2050088355)) + 1);
					// Contains matches the text anywhere in the name, not only at the end, and the
					// document test is checked before the shortcut test.
					if (fileName.Contains(StringTable.Lookup(2050088363)))
					{
						fileItem.Header = CreateDocumentHeader(fileName);
						fileItem.Items.Clear();
					}
					else if (fileName.Contains(StringTable.Lookup(2050088368)))
					{
						fileItem.Header = CreateShortcutHeader(fileName);
						fileItem.Items.Clear();
					}
					else
					{
						// Any other file gets a plain string header with no icon.
						fileItem.Header = fileName;
						fileItem.Items.Clear();
					}
					fileItem.Tag = handler.FilePath;
					fileItem.MouseDown += handler.OnItemClick;
					fileItem.MouseDoubleClick += handler.OnItemDoubleClick;
					fileItem.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ItemForeground));
					fileItem.Expanded += OnItemExpanded;
					FileTree.Items.Add(fileItem);
				}
			}
			catch (Exception ex)
			{
				// The message contains ex.Message and the full exception text; answering Yes
				// copies it to the clipboard.
				string message = StringTable.Lookup(2050089832) + ex.Message + StringTable.Lookup(2050089889) + ex;
				if (MessageBox.Show(message, StringTable.Lookup(2050091775), MessageBoxButton.YesNo, MessageBoxImage.Hand) == MessageBoxResult.Yes)
				{
					Clipboard.SetText(message);
				}
			}
		}

		private void ShowFileViewer(MouseButtonEventArgs e, string filePath)
		{
			try
			{
				FileViewerWindow viewer = new FileViewerWindow();
				Point position = e.GetPosition(null);
				// GetPosition(null) is relative to the window's root, so adding Left and Top gives
				// an approximate screen position 10 px up and left of the cursor.
				viewer.Left = position.X - 10.0 + Left;
				viewer.Top = position.Y - 10.0 + Top;
				viewer.Owner = this;
				viewer.ShowFile(filePath);
				// Themes every FileViewerWindow in Application.Current.Windows, so earlier viewers
				// are restyled along with the new one.
				foreach (Window window in Application.Current.Windows)
				{
					if (window.GetType() == typeof(FileViewerWindow))
					{
						FileViewerWindow themed = (FileViewerWindow)window;
						themed.HeaderBorder.Background = (Brush)new BrushConverter().ConvertFrom(PanelBackground);
						themed.OpenButton.Background = (Brush)new BrushConverter().ConvertFrom(ButtonBackground);
						themed.ImportButton.Background = (Brush)new BrushConverter().ConvertFrom(ButtonBackground);
						themed.DeleteButton.Background = (Brush)new BrushConverter().ConvertFrom(ButtonBackground);
						themed.ClearButton.Background = (Brush)new BrushConverter().ConvertFrom(ButtonBackground);
						themed.ContentBorder.Background = (Brush)new BrushConverter().ConvertFrom(HeaderBackground);
						themed.OpenIcon.Foreground = (Brush)new BrushConverter().ConvertFrom(TextForeground);
						themed.ImportIcon.Foreground = (Brush)new BrushConverter().ConvertFrom(IconForeground);
						themed.DeleteIcon.Foreground = (Brush)new BrushConverter().ConvertFrom(CloseForeground);
						themed.ClearIcon.Foreground = (Brush)new BrushConverter().ConvertFrom(MinimizeForeground);
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// A 24×24 icon on a canvas is scaled by the Viewbox to 16×16, with the name label 5 px to
		/// its right. The document and shortcut builders below follow the same layout and differ
		/// only in colour and icon kind.
		/// </summary>
		public StackPanel CreateFolderHeader(string path)
		{
			StackPanel panel = new StackPanel();
			panel.Orientation = Orientation.Horizontal;
			Viewbox viewbox = new Viewbox();
			viewbox.Height = 16.0;
			viewbox.Width = 16.0;
			Canvas canvas = new Canvas();
			canvas.Width = 24.0;
			canvas.Height = 24.0;
			PackIcon icon = new PackIcon();
			icon.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(FolderIconColor));
			icon.Width = 24.0;
			icon.Height = 24.0;
			icon.Kind = (PackIconKind)2081;
			canvas.Children.Add(icon);
			TextBlock label = new TextBlock();
			label.Text = path.Substring(path.LastIndexOf(StringTable.Lookup(2050088355)) + 1);
			label.Margin = new Thickness(5.0, 0.0, 0.0, 0.0);
			viewbox.Child = canvas;
			panel.Children.Add(viewbox);
			panel.Children.Add(label);
			return panel;
		}

		public StackPanel CreateDocumentHeader(string path)
		{
			StackPanel panel = new StackPanel();
			panel.Orientation = Orientation.Horizontal;
			Viewbox viewbox = new Viewbox();
			viewbox.Height = 16.0;
			viewbox.Width = 16.0;
			Canvas canvas = new Canvas();
			canvas.Width = 24.0;
			canvas.Height = 24.0;
			PackIcon icon = new PackIcon();
			icon.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(DocumentIconColor));
			icon.Width = 24.0;
			icon.Height = 24.0;
			icon.Kind = (PackIconKind)2767;
			canvas.Children.Add(icon);
			TextBlock label = new TextBlock();
			label.Text = path.Substring(path.LastIndexOf(StringTable.Lookup(2050088355)) + 1);
			label.Margin = new Thickness(5.0, 0.0, 0.0, 0.0);
			viewbox.Child = canvas;
			panel.Children.Add(viewbox);
			panel.Children.Add(label);
			return panel;
		}

		public StackPanel CreateShortcutHeader(string path)
		{
			StackPanel panel = new StackPanel();
			panel.Orientation = Orientation.Horizontal;
			Viewbox viewbox = new Viewbox();
			viewbox.Height = 16.0;
			viewbox.Width = 16.0;
			Canvas canvas = new Canvas();
			canvas.Width = 24.0;
			canvas.Height = 24.0;
			PackIcon icon = new PackIcon();
			icon.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ShortcutIconColor));
			icon.Width = 24.0;
			icon.Height = 24.0;
			icon.Kind = (PackIconKind)3825;
			canvas.Children.Add(icon);
			TextBlock label = new TextBlock();
			label.Text = path.Substring(path.LastIndexOf(StringTable.Lookup(2050088355)) + 1);
			label.Margin = new Thickness(5.0, 0.0, 0.0, 0.0);
			viewbox.Child = canvas;
			panel.Children.Add(viewbox);
			panel.Children.Add(label);
			return panel;
		}

		/// <summary>
		/// Makes a new element tree through XAML text. XamlWriter does not save event handlers, and
		/// it writes bindings out as their current values. Null input returns null; serialization
		/// errors propagate.
		/// </summary>
		public UIElement CloneElement(UIElement element)
		{
			UIElement clone = null;
			if (element == null)
			{
				clone = null;
			}
			else
			{
				string text = XamlWriter.Save(element);
				StringReader input = new StringReader(text);
				XmlReader reader = XmlReader.Create(input, new XmlReaderSettings());
				clone = (UIElement)XamlReader.Load(reader);
			}
			return clone;
		}

		/// <summary>
		/// Depth-first search: each child is tested, then its whole subtree, before the next
		/// sibling; returns the first match or null.
		/// </summary>
		private T FindVisualChild<T>(Visual visual) where T : Visual
		{
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
			{
				Visual child = (Visual)VisualTreeHelper.GetChild(visual, i);
				if (child != null)
				{
					T match = child as T;
					if (match != null)
					{
						return match;
					}
					match = FindVisualChild<T>(child);
					if (match != null)
					{
						return match;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Same depth-first order as FindVisualChild, but it accepts any DependencyObject and
		/// returns null for null input.
		/// </summary>
		public static T FindFirstDescendant<T>(DependencyObject depObj) where T : DependencyObject
		{
			if (depObj == null)
			{
				return null;
			}
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
				T match = (child as T) ?? FindFirstDescendant<T>(child);
				if (match != null)
				{
					return match;
				}
			}
			return null;
		}

		/// <summary>
		/// Dispatcher.Invoke runs Populate synchronously, inline when already on the UI thread.
		/// Expanded bubbles, so sender is the item whose handler is running; that can be an
		/// ancestor of the item actually expanded, and e is not passed on.
		/// </summary>
		public void OnItemExpanded(object sender, RoutedEventArgs e)
		{
			ExpandHandler helper = new ExpandHandler();
			helper.Source = sender;
			helper.Owner = this;
			try
			{
				Application.Current.Dispatcher.Invoke(new Action(helper.Populate));
			}
			catch (Exception ex)
			{
				string message = StringTable.Lookup(2050089832) + ex.Message + StringTable.Lookup(2050089889) + ex;
				if (MessageBox.Show(message, StringTable.Lookup(2050091724), MessageBoxButton.YesNo, MessageBoxImage.Hand) == MessageBoxResult.Yes)
				{
					Clipboard.SetText(message);
				}
			}
		}

		private void OnTitleBarMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
			{
				try
				{
					// DragMove throws unless the left button is still pressed; the catch then
					// returns without checking for a double click.
					DragMove();
				}
				catch
				{
					return;
				}
			}
			// The first branch tests ChangedButton, the second tests LeftButton state; a left
			// double-click toggles between maximized and normal.
			if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2 && WindowState != WindowState.Maximized)
			{
				WindowState = WindowState.Maximized;
			}
			else if (e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 2 && WindowState == WindowState.Maximized)
			{
				WindowState = WindowState.Normal;
			}
		}

		private void OnExitClick(object sender, RoutedEventArgs e)
		{
			// Kill ends the process at once, so Closing handlers and pending finally blocks do not
			// run.
			Process.GetCurrentProcess().Kill();
		}

		private void OnMinimizeClick(object sender, RoutedEventArgs e)
		{
			WindowState = WindowState.Minimized;
		}

		/// <summary>
		/// Unlike CloneElement, any failure returns default(T), which is null for reference types.
		/// </summary>
		public static T CloneObject<T>(T obj)
		{
			try
			{
				string text = XamlWriter.Save(obj);
				StringReader input = new StringReader(text);
				XmlReader reader = XmlReader.Create(input, new XmlReaderSettings());
				object loaded = XamlReader.Load(reader);
				return (T)loaded;
			}
			catch
			{
				return default(T);
			}
		}

		/// <summary>
		/// With an empty name, returns the first T found depth-first. With a name, a T whose Name
		/// differs is skipped together with its children; only non-T children are searched further.
		/// </summary>
		public static T FindNamedVisual<T>(DependencyObject parent, string name) where T : DependencyObject
		{
			if (parent == null)
			{
				return null;
			}
			T result = null;
			int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
			for (int i = 0; i < childrenCount; i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(parent, i);
				T match = child as T;
				if (match == null)
				{
					result = FindNamedVisual<T>(child, name);
					if (result != null)
					{
						break;
					}
				}
				else if (!string.IsNullOrEmpty(name))
				{
					FrameworkElement element = child as FrameworkElement;
					if (element != null && element.Name == name)
					{
						result = (T)child;
						break;
					}
				}
				else
				{
					result = (T)child;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Searches the tree in the same way as FindFirstDescendant and gives the same result.
		/// </summary>
		public static T FindFirstDescendantAlt<T>(DependencyObject depObj) where T : DependencyObject
		{
			if (depObj == null)
			{
				return null;
			}
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
				T match = (child as T) ?? FindFirstDescendantAlt<T>(child);
				if (match != null)
				{
					return match;
				}
			}
			return null;
		}
	}
}
