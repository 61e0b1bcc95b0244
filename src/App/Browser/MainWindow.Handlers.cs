/*
 * Backs a WPF file browser tree and a repository info panel. Folder nodes hold
 * Owner.PlaceholderItem as their only child until expanded; ExpandHandler then swaps it for the
 * folder's files and subfolders, and each subfolder gets a placeholder of its own, so the tree
 * loads one level per expansion. Each file node carries a FileItemHandler that remembers its path
 * for click handling. LoadRepositoryInfoAsync downloads repository JSON off the UI thread and
 * shows the owner's avatar, while DownloadProgressUpdater maps download progress onto the stop
 * button.
 */
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace App.Browser {
    public sealed partial class MainWindow : Window, IComponentConnector, IStyleConnector {
        private sealed class FileItemHandler {
            public string FilePath;
            public MainWindow Owner;
            /// <summary>
            /// Awaiting Task.Delay(1) lets this handler return first; the rest then resumes on the
            /// UI thread in a later turn.
            /// </summary>
            internal async void OnItemClick(object sender, MouseButtonEventArgs e) {
                await Task.Delay(1);
                Owner.ShowFileViewer(e, FilePath);
            }
            internal async void OnItemDoubleClick(object sender, MouseButtonEventArgs e) {
                await Task.Delay(1);
                // Reads the whole file as text and opens a tab named by the file name without its
                // extension, e.g. C:\a\notes.txt gives the tab "notes".
                MainWindow.Instance.AddTab(Path.GetFileNameWithoutExtension(FilePath), File.ReadAllText(FilePath));
            }
        }
        private sealed class ExpandHandler {
            public object Source;
            public MainWindow Owner;
            internal async void Populate() {
                TreeViewItem parentItem = (TreeViewItem)Source;
                // Loading only happens while the placeholder is the sole child, so a folder that
                // was already filled is not loaded twice.
                if (parentItem.Items.Count == 1 && parentItem.Items[0] == Owner.PlaceholderItem) {
                    parentItem.Items.Clear();
                    // Any exception, such as denied access, stops the loop and keeps the items
                    // added so far. Because the placeholder is already gone, that folder is not
                    // loaded again.
                    try {
                        // The parent's Tag holds its directory path.
                        var files = Directory.GetFiles(parentItem.Tag.ToString());
                        for (int i = 0; i < files.Length; i++) {
                            var handler = new FileItemHandler();
                            handler.Owner = Owner;
                            handler.FilePath = files[i];
                            TreeViewItem item = new TreeViewItem();

                            // All three branches below clear this placeholder again, so file nodes
                            // end with no children.
                            item.Items.Add(Owner.PlaceholderItem);

                            // Takes the text after the last backslash, e.g. "C:\docs\logo.png"
                            // gives "logo.png". With no backslash, LastIndexOf returns -1 and the
                            // whole path is kept.
                            string fileName = handler.FilePath.Substring(handler.FilePath.LastIndexOf("\\") + 1);
                            // Matches ".png" anywhere in the name, not only at the end.
                            bool isImage = fileName.Contains(".png");
                            if (isImage) {
                                item.Header = Owner.CreateDocumentHeader(fileName);
                                item.Items.Clear();
                            } else {
                                bool isIcon = fileName.Contains(".ico");
                                if (isIcon) {
                                    item.Header = Owner.CreateShortcutHeader(fileName);
                                    item.Items.Clear();
                                } else {
                                    item.Header = fileName;
                                    item.Items.Clear();
                                }
                            }
                            item.Tag = handler.FilePath;
                            item.MouseDown += new MouseButtonEventHandler(handler.OnItemClick);
                            item.MouseDoubleClick += new MouseButtonEventHandler(handler.OnItemDoubleClick);
                            item.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Owner.ItemForeground));
                            item.Expanded += new RoutedEventHandler(Owner.OnItemExpanded);
                            parentItem.Items.Add(item);
                        }
                        // Files are added before folders, so they are listed first.
                        var directories = Directory.GetDirectories(parentItem.Tag.ToString());
                        foreach (var directoryPath in directories) {
                            var dir = new TreeViewItem();
                            var directoryName = directoryPath.Substring(directoryPath.LastIndexOf("\\") + 1);
                            dir.Header = Owner.CreateFolderHeader(directoryName);
                            dir.Tag = directoryPath;
                            // The placeholder makes the folder expandable and marks it as not yet
                            // loaded.
                            dir.Items.Add(Owner.PlaceholderItem);
                            dir.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Owner.ItemForeground));
                            dir.Expanded += Owner.OnItemExpanded;
                            parentItem.Items.Add(dir);
                        }
                    } catch (Exception) {
                    }
                }
            }
        }
        private sealed class DownloadProgressUpdater {
            public MainWindow Owner;
            public DownloadProgressChangedEventArgs ProgressArgs;
            internal async Task UpdateProgressAsync() {
                // The stop button's progress is made visible before the size check.
                ButtonProgressAssist.SetOpacity(Owner.StopButton, 1);
                long bytes = ProgressArgs.BytesReceived;
                double received = double.Parse(bytes.ToString());
                bytes = ProgressArgs.TotalBytesToReceive;
                double total = double.Parse(bytes.ToString());
                // An unknown or zero total returns early and leaves the previous value in place.
                if (total <= 0) {
                    return;
                }
                // E.g. 512 of 2048 bytes gives 25; 99.9 is truncated to 99.
                double percent = received / total * 100;

                ButtonProgressAssist.SetValue(Owner.StopButton, int.Parse(Math.Truncate(percent).ToString()));
            }
        }
        private sealed class StringDownloader {
            public string url;
            internal string DownloadText() {
                var c = new WebClient();
                // This download blocks, so it is run through Task.Run.
                return c.DownloadString(url);
            }
        }
        private async Task LoadRepositoryInfoAsync() {
            StringDownloader fetcher = new StringDownloader();
            // The buttons are enabled only when InputText is non-empty, and this happens before
            // the fetch.
            if (InputText == string.Empty) {
                PrimaryButton.IsEnabled = false;
                SecondaryButton.IsEnabled = false;
            } else {
                PrimaryButton.IsEnabled = true;
                SecondaryButton.IsEnabled = true;
            }
            fetcher.url = "https://api.github.com/repos/" + RepositoryPath;
            // The await resumes on the UI thread, so the UI properties below can be set safely.
            Task<string> fetchTask = Task.Run<string>(fetcher.DownloadText);
            string json = await fetchTask;
            JToken token = JToken.Parse(json);
            // Parsing the text as a JObject throws if the response is not a JSON object.
            JObject root = JObject.Parse(token.ToString());
            string title = Convert.ToString(root["full_name"]);
            string author = Convert.ToString(root["description"]);
            string imageUrl = Convert.ToString(root["owner"]["avatar_url"]);
            BitmapImage image = new BitmapImage();
            // BitmapImage needs UriSource set between BeginInit and EndInit.
            image.BeginInit();
            image.UriSource = new Uri(imageUrl, UriKind.RelativeOrAbsolute);
            image.EndInit();
            AvatarBrush.ImageSource = image;
        }
    }
}
