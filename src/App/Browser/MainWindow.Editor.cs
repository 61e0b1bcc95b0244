/*
 * Builds the file browser tree and the text editor pieces of the main window. LoadFolderTree fills
 * FileTree from a resolved root folder. Folder nodes get a placeholder child and
 * OnTreeItemExpanded, which passes the node to an ExpandHandler on the dispatcher. File nodes each
 * get their own FileItemHandler for clicks. CreateEditor and AddTab build AvalonEdit editors and
 * tabs, and EditorContext keeps each editor for its focus and drop handlers. The static Find
 * helpers search the visual tree depth first and return the first match, or default if there is
 * none.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Rendering;
using MaterialDesignThemes.Wpf;

namespace App.Browser
{
	public sealed partial class MainWindow : Window, IComponentConnector, IStyleConnector
	{
		/// <summary>
		/// Clearing FileTree first means a second call rebuilds the tree instead of appending to
		/// it. Folders are added before files, each group in the order Directory returns them. Any
		/// exception, including a missing root folder, stops the build where it is and shows a
		/// Yes/No message; Yes copies the text to the clipboard.
		/// </summary>
		public void LoadFolderTree()
		{
			try
			{
				this.FileTree.Items.Clear();
				string[] directories;
				directories = Directory.GetDirectories(StringResolver.Resolve(-208056095));
				string[] array = directories;
				for (int i = 0; i < array.Length; i++)
				{
					string text2 = array[i];
					TreeViewItem treeViewItem = new TreeViewItem();
					// The name is the text after the last separator. If there is no separator,
					// LastIndexOf gives -1 and the +1 makes the whole path the name.
					string text3 = text2.Substring(text2.LastIndexOf(StringResolver.Resolve(-208049097)) + 1);
					treeViewItem.Header = this.CreateFolderHeader(text3);
					treeViewItem.Tag = text2;
					treeViewItem.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(StringResolver.Resolve(-208049071)));
					// The placeholder child makes the folder node show an expander before its
					// contents are loaded; expanding it runs OnTreeItemExpanded.
					treeViewItem.Items.Add(this.PlaceholderItem);
					treeViewItem.Expanded += this.OnTreeItemExpanded;
					this.FileTree.Items.Add(treeViewItem);
				}
				string[] files;
				files = Directory.GetFiles(StringResolver.Resolve(-208056095));
				for (int i = 0; i < files.Length; i++)
				{
					MainWindow.FileItemHandler fileEntry = new MainWindow.FileItemHandler();
					fileEntry.Owner = this;
					fileEntry.FilePath = files[i];
					TreeViewItem treeViewItem2 = new TreeViewItem();
					// File nodes also start with the placeholder, but every branch below clears
					// it, so they end up with no children and no expander.
					treeViewItem2.Items.Add(this.PlaceholderItem);
					string text4 = fileEntry.FilePath.Substring(fileEntry.FilePath.LastIndexOf(StringResolver.Resolve(-208049097)) + 1);
					// The first test wins. A name containing both substrings gets the
					// CreateFileHeader icon, and a name matching neither is shown as plain text.
					bool flag = text4.Contains(StringResolver.Resolve(-208049073));
					if (flag)
					{
						treeViewItem2.Header = this.CreateFileHeader(text4);
						treeViewItem2.Items.Clear();
					}
					else
					{
						bool flag2 = text4.Contains(StringResolver.Resolve(-208049084));
						if (flag2)
						{
							treeViewItem2.Header = this.CreateSpecialFileHeader(text4);
							treeViewItem2.Items.Clear();
						}
						else
						{
							treeViewItem2.Header = text4;
							treeViewItem2.Items.Clear();
						}
					}
					treeViewItem2.Tag = fileEntry.FilePath;
					// Each file node has its own FileItemHandler holding its path, so the click
					// handlers do not depend on Tag.
					treeViewItem2.MouseDown += fileEntry.OnItemClick;
					treeViewItem2.MouseDoubleClick += fileEntry.OnItemDoubleClick;
					treeViewItem2.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(StringResolver.Resolve(-208049071)));
					treeViewItem2.Expanded += this.OnTreeItemExpanded;
					this.FileTree.Items.Add(treeViewItem2);
				}
			}
			catch (Exception ex)
			{
				string message = StringResolver.Resolve(-208048580) + ex.Message + StringResolver.Resolve(-208048539) + ex;
				if (MessageBox.Show(message, StringResolver.Resolve(-208055037), MessageBoxButton.YesNo, MessageBoxImage.Hand) == MessageBoxResult.Yes)
				{
					Clipboard.SetText(message);
				}
			}
		}

		/// <summary>
		/// Places the viewer 10 units up and left of the pointer. GetPosition(null) is relative to
		/// the window content, so this.Left and this.Top are added. For example, a click at
		/// (200,150) in a window at (100,50) gives (290,190). An exception ends the method without
		/// a message.
		/// </summary>
		private void PositionDetailDialog(MouseButtonEventArgs e, string path)
		{
			try
			{
				FileViewerWindow popupWindow = new FileViewerWindow();
				Point position = e.GetPosition(null);
				popupWindow.Left = position.X - 10.0 + this.Left;
				popupWindow.Top = position.Y - 10.0 + this.Top;
				popupWindow.Owner = this;
				popupWindow.ShowFile(path);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Returns a horizontal panel: a 24x24 icon scaled into a 16x16 Viewbox, then the text
		/// after the last separator, 5 units to the right.
		/// </summary>
		public StackPanel CreateFileHeader(string text)
		{
			StackPanel stackPanel = new StackPanel();
			stackPanel.Orientation = Orientation.Horizontal;
			Viewbox viewbox = new Viewbox();
			viewbox.Height = 16.0;
			viewbox.Width = 16.0;
			Canvas canvas = new Canvas();
			canvas.Width = 24.0;
			canvas.Height = 24.0;
			PackIcon packIcon = new PackIcon();
			packIcon.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(StringResolver.Resolve(-208049071)));
			packIcon.Width = 24.0;
			packIcon.Height = 24.0;
			packIcon.Kind = (PackIconKind)2767;
			canvas.Children.Add(packIcon);
			TextBlock textBlock = new TextBlock();
			textBlock.Text = text.Substring(text.LastIndexOf(StringResolver.Resolve(-208049097)) + 1);
			textBlock.Margin = new Thickness(5.0, 0.0, 0.0, 0.0);
			viewbox.Child = canvas;
			stackPanel.Children.Add(viewbox);
			stackPanel.Children.Add(textBlock);
			return stackPanel;
		}

		/// <summary>
		/// Same layout as CreateFileHeader; only the icon kind differs.
		/// </summary>
		public StackPanel CreateSpecialFileHeader(string text)
		{
			StackPanel stackPanel = new StackPanel();
			stackPanel.Orientation = Orientation.Horizontal;
			Viewbox viewbox = new Viewbox();
			viewbox.Height = 16.0;
			viewbox.Width = 16.0;
			Canvas canvas = new Canvas();
			canvas.Width = 24.0;
			canvas.Height = 24.0;
			PackIcon packIcon = new PackIcon();
			packIcon.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(StringResolver.Resolve(-208049071)));
			packIcon.Width = 24.0;
			packIcon.Height = 24.0;
			packIcon.Kind = (PackIconKind)3825;
			canvas.Children.Add(packIcon);
			TextBlock textBlock = new TextBlock();
			textBlock.Text = text.Substring(text.LastIndexOf(StringResolver.Resolve(-208049097)) + 1);
			textBlock.Margin = new Thickness(5.0, 0.0, 0.0, 0.0);
			viewbox.Child = canvas;
			stackPanel.Children.Add(viewbox);
			stackPanel.Children.Add(textBlock);
			return stackPanel;
		}

		/// <summary>
		/// Pre-order depth-first search. Each child is tested before its subtree, and the first
		/// match ends the search; default is returned if nothing matches. parent is passed straight
		/// to VisualTreeHelper, so it must not be null.
		/// </summary>
		private T FindChildOfType<T>(Visual parent) where T : Visual
		{
			T result;
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
			{
				Visual visual = (Visual)VisualTreeHelper.GetChild(parent, i);
				bool flag = visual != null;
				if (flag)
				{
					T t = visual as T;
					bool flag2 = t != null;
					if (flag2)
					{
						result = t;
						return result;
					}
					T t2 = this.FindChildOfType<T>(visual);
					bool flag3 = t2 != null;
					if (flag3)
					{
						result = t2;
						return result;
					}
				}
			}
			T t3;
			t3 = default(T);
			result = t3;
			return result;
		}

		/// <summary>
		/// Returns default for a null start node. Otherwise each child is tested, then its subtree
		/// is searched, and the first hit is returned.
		/// </summary>
		public static T FindVisualChild<T>(DependencyObject dep) where T : DependencyObject
		{
			bool flag = dep == null;
			T result;
			if (flag)
			{
				T t;
				t = default(T);
				result = t;
			}
			else
			{
				for (int i = 0; i < VisualTreeHelper.GetChildrenCount(dep); i++)
				{
					DependencyObject child = VisualTreeHelper.GetChild(dep, i);
					T t2 = child as T;
					bool flag2 = t2 == null;
					if (flag2)
					{
						t2 = MainWindow.FindVisualChild<T>(child);
					}
					T t3 = t2;
					bool flag3 = t3 != null;
					if (flag3)
					{
						result = t3;
						return result;
					}
				}
				T t4;
				t4 = default(T);
				result = t4;
			}
			return result;
		}

		/// <summary>
		/// Returns a ChildEnumerable with Root set to depObj; that type performs the walk when the
		/// result is enumerated.
		/// </summary>
		public static IEnumerable<T> EnumerateDescendants<T>(DependencyObject depObj) where T : DependencyObject
		{
			return new MainWindow.ChildEnumerable<T>(-2)
			{
				Root = depObj
			};
		}

		/// <summary>
		/// A new ExpandHandler is made for each Expanded event. Expanded is a bubbling routed
		/// event, so expanding a nested node can also run this handler for its ancestor nodes, with
		/// the ancestor as sender.
		/// </summary>
		public void OnTreeItemExpanded(object sender, RoutedEventArgs e)
		{
			MainWindow.ExpandHandler handler = new MainWindow.ExpandHandler();
			handler.Source = sender;
			handler.Owner = this;
			try
			{
				// Invoke runs Populate to completion before returning. Populate is async void, so
				// an exception it lets out goes to the dispatcher, not to the catch below.
				Application.Current.Dispatcher.Invoke(new Action(handler.Populate));
			}
			catch (Exception ex2)
			{
				string message = StringResolver.Resolve(-208048580) + ex2.Message + StringResolver.Resolve(-208048539) + ex2;
				if (MessageBox.Show(message, StringResolver.Resolve(-208055024), MessageBoxButton.YesNo, MessageBoxImage.Hand) == MessageBoxResult.Yes)
				{
					Clipboard.SetText(message);
				}
			}
		}

		private void OnCloseClick(object sender, RoutedEventArgs e)
		{
			// Kill ends the process at once, so Closing handlers and normal application shutdown
			// do not run.
			Process.GetCurrentProcess().Kill();
		}

		/// <summary>
		/// Copies an object by saving it to XAML text with XamlWriter and loading that text back
		/// with XamlReader. Any failure while saving, parsing or casting leads to the null return
		/// below.
		/// </summary>
		public static T CloneViaXaml<T>(T source)
		{
			try
			{
				string text = XamlWriter.Save(source);
				StringReader input = new StringReader(text);
				XmlReader reader = XmlReader.Create(input, new XmlReaderSettings());
				object obj = XamlReader.Load(reader);
				return (T)obj;
			}
			catch
			{
			}
			return (T)((object)null);
		}

		/// <summary>
		/// Searches depth first for a T whose Name equals childName, or for any T when childName is
		/// null or empty. A T child with a different name is not searched into, so a match nested
		/// inside it is not found.
		/// </summary>
		public static T FindNamedChild<T>(DependencyObject parent, string childName) where T : DependencyObject
		{
			bool flag = parent == null;
			T result;
			if (flag)
			{
				result = default(T);
			}
			else
			{
				T t = default(T);
				int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
				for (int i = 0; i < childrenCount; i++)
				{
					DependencyObject child = VisualTreeHelper.GetChild(parent, i);
					bool flag2 = !(child is T);
					if (flag2)
					{
						t = MainWindow.FindNamedChild<T>(child, childName);
						bool flag3 = t != null;
						if (flag3)
						{
							break;
						}
					}
					else
					{
						bool flag4 = !string.IsNullOrEmpty(childName);
						if (flag4)
						{
							FrameworkElement frameworkElement = child as FrameworkElement;
							bool flag5 = frameworkElement != null && frameworkElement.Name == childName;
							if (flag5)
							{
								t = (T)child;
								break;
							}
						}
						else
						{
							t = (T)child;
							break;
						}
					}
				}
				result = t;
			}
			return result;
		}

		/// <summary>
		/// Same search as FindVisualChild: null gives default, otherwise the first T found depth
		/// first is returned.
		/// </summary>
		public static T FindFirstChild<T>(DependencyObject parent) where T : DependencyObject
		{
			bool flag = parent == null;
			T result;
			if (flag)
			{
				T t;
				t = default(T);
				result = t;
			}
			else
			{
				for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
				{
					DependencyObject child = VisualTreeHelper.GetChild(parent, i);
					T t2 = child as T;
					bool flag2 = t2 == null;
					if (flag2)
					{
						t2 = MainWindow.FindFirstChild<T>(child);
					}
					T t3 = t2;
					bool flag3 = t3 != null;
					if (flag3)
					{
						result = t3;
						return result;
					}
				}
				T t4;
				t4 = default(T);
				result = t4;
			}
			return result;
		}

		/// <summary>
		/// Builds an AvalonEdit editor with line numbers, a transparent background, and no wrapping
		/// or hyperlinks. The context object keeps the editor reachable from its focus and drop
		/// handlers.
		/// </summary>
		public TextEditor CreateEditor()
		{
			MainWindow.EditorContext context = new MainWindow.EditorContext();
			context.editor = new TextEditor();
			context.editor.WordWrap = false;
			context.editor.AllowDrop = true;
			context.editor.ShowLineNumbers = true;
			context.editor.Background = new SolidColorBrush(Colors.Transparent);
			context.editor.Foreground = new SolidColorBrush(Colors.WhiteSmoke);
			context.editor.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
			context.editor.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
			context.editor.LineNumbersForeground = new SolidColorBrush(Colors.LightGray);
			context.editor.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);
			context.editor.FontFamily = new FontFamily(StringResolver.Resolve(-208055003));
			context.editor.Options.EnableEmailHyperlinks = false;
			context.editor.Options.EnableHyperlinks = false;
			context.editor.Options.AllowScrollBelowDocument = true;
			Line line = new Line();
			line.Stretch = Stretch.Fill;
			line.Margin = new Thickness(2.0, 0.0, 6.0, 0.0);
			line.StrokeThickness = 1.0;
			line.SetBinding(Shape.StrokeProperty, new Binding(StringResolver.Resolve(-208054986))
			{
				Source = context.editor
			});
			// With ShowLineNumbers set, AvalonEdit places the line-number margin at index 0 and a
			// separator line at index 1. That separator is swapped for this 1-unit Line, whose
			// stroke is bound to a property on the editor. The swap relies on ShowLineNumbers
			// being set above.
			context.editor.TextArea.LeftMargins.RemoveAt(1);
			context.editor.TextArea.LeftMargins.Insert(1, line);
			try
			{
				// Invoke returns once InitializeAsync reaches its first await. Focus therefore
				// runs in a later dispatcher pass, after the editor has been returned.
				this.Dispatcher.Invoke<Task>(new Func<Task>(context.InitializeAsync));
			}
			catch (Exception ex)
			{
				string message = StringResolver.Resolve(-208048580) + ex.Message + StringResolver.Resolve(-208048539) + ex;
				if (MessageBox.Show(message, StringResolver.Resolve(-208054958), MessageBoxButton.YesNo, MessageBoxImage.Hand) == MessageBoxResult.Yes)
				{
					Clipboard.SetText(message);
				}
			}
			try
			{
				// The try covers only the subscription; exceptions thrown inside OnDrop when a
				// drop happens are not caught here.
				context.editor.Drop += context.OnDrop;
			}
			catch (Exception ex2)
			{
				string message = StringResolver.Resolve(-208048580) + ex2.Message + StringResolver.Resolve(-208048539) + ex2;
				if (MessageBox.Show(message, StringResolver.Resolve(-208054937), MessageBoxButton.YesNo, MessageBoxImage.Hand) == MessageBoxResult.Yes)
				{
					Clipboard.SetText(message);
				}
			}
			context.editor.TextArea.TextView.ElementGenerators.Add(new CustomLineElementGenerator());
			return context.editor;
		}

		/// <summary>
		/// Loads owner, text and header into an EditorState and runs its CreateTabItem on the UI
		/// thread. The method then returns the window's editorTab field.
		/// </summary>
		public TabItem AddTab(string header, string content)
		{
			MainWindow.EditorState context = new MainWindow.EditorState();
			context.Owner = this;
			context.Text = content;
			context.Header = header;
			// Invoke is synchronous, so editorTab is read after CreateTabItem has finished.
			Application.Current.Dispatcher.Invoke(new Action(context.CreateTabItem));
			return this.editorTab;
		}

		public static string BuildFillString(int length)
		{
			// Each of the length characters is picked independently at random from the resolved
			// pool, so repeats are possible. A length of 0 gives an empty string, and a negative
			// length makes Enumerable.Repeat throw.
			return new string(Enumerable.Repeat(StringResolver.Resolve(-208054924), length).Select(MainWindow.CharSelectorCache.Instance.SelectChar).ToArray());
		}

		private void OnNewTabClick(object sender, RoutedEventArgs e)
		{
			// The number is the current tab count plus one; with 2 tabs open the header starts
			// with 3. The random 4-character suffix means two tabs with the same number still
			// usually get different headers.
			string text = (this.DocumentTabs.Items.Count + 1).ToString() + StringResolver.Resolve(-208054623) + MainWindow.BuildFillString(4);
			string prefix = StringResolver.Resolve(-208054593);
			int num = this.DocumentTabs.Items.Count + 1;
			this.AddTab(text, prefix + num.ToString() + StringResolver.Resolve(-208054577));
		}

		private void OnButtonMouseEnter(object sender, MouseEventArgs e)
		{
			// On hover, ActionButton goes from 0.5 to 0.7 opacity and StatusIcon gets a resolved
			// colour. The leave handler restores 0.5 and the accentColor field.
			this.ActionButton.Opacity = 0.7;
			this.StatusIcon.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(StringResolver.Resolve(-208054550)));
		}

		private void OnButtonMouseLeave(object sender, MouseEventArgs e)
		{
			this.StatusIcon.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(this.accentColor));
			this.ActionButton.Opacity = 0.5;
		}

		private void OnRefreshClick(object sender, RoutedEventArgs e)
		{
			this.PopulateTree();
		}

		/// <summary>
		/// One instance per CreateEditor call, so its Focus and Drop handlers act on that call's
		/// editor only.
		/// </summary>
		private sealed class EditorContext
		{
			public TextEditor editor;

			internal async Task InitializeAsync()
			{
				// Yield moves Focus to a later dispatcher pass, by which time the editor can have
				// been placed in the visual tree.
				await Task.Yield();
				this.editor.Focus();
			}

			internal void OnDrop(object sender, DragEventArgs e)
			{
				// Other drop formats are ignored. For a file drop, only the first file is read,
				// and it replaces the whole editor text.
				if (e.Data.GetDataPresent(DataFormats.FileDrop))
				{
					string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
					this.editor.Text = File.ReadAllText(files[0]);
				}
			}
		}

		private sealed class CharSelectorCache
		{
			/// <summary>
			/// One shared Random serves every BuildFillString call, so calls made in quick
			/// succession do not start from the same seed.
			/// </summary>
			public static readonly MainWindow.CharSelectorCache Instance = new MainWindow.CharSelectorCache();

			private readonly Random random = new Random();

			internal char SelectChar(string characters)
			{
				// Next(Length) gives an index from 0 to Length-1. An empty pool makes Next(0)
				// return 0, and the indexer then throws.
				return characters[this.random.Next(characters.Length)];
			}
		}
	}

	public class CustomLineElementGenerator : VisualLineElementGenerator
	{
	}
}
