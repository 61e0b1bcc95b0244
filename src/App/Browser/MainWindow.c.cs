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
            internal async void OnItemClick(object sender, MouseButtonEventArgs e) {
                // Yields first, so the mouse event finishes its routing before the work runs.
                await Task.Delay(1);
                Owner.ApplyThemeToWindows(e, FilePath);
            }
            internal async void OnItemDoubleClick(object sender, MouseButtonEventArgs e) {
                await Task.Delay(1);
                // The tab is named after the file without its extension and holds the whole file
                // text.
                MainWindow.Instance.AddTab(Path.GetFileNameWithoutExtension(FilePath), File.ReadAllText(FilePath));
            }
        }
        private sealed class TabItemBuilder {
            public string Header;
            public object Tag;
            public RegistryValueProvider Model;
            internal TabItem Build() {
                return Model.Store.Host.AddTab(Header, Tag.ToString());
            }
        }
        private sealed class DispatchHelper {
            public object Source;
            public MainWindow Owner;
            internal async void Populate() {
                TreeViewItem parentItem = (TreeViewItem)Source;
                // Loads children only on the first expand: the node must hold just the shared
                // placeholder. Once it is cleared and refilled, later expands change nothing.
                if (parentItem.Items.Count == 1 && parentItem.Items[0] == Owner.PlaceholderItem) {
                    parentItem.Items.Clear();
                    try {
                        var parentDirectory = Path.GetDirectoryName(parentItem.Tag.ToString());
                        var files = Directory.GetFiles(parentItem.Tag.ToString());
                        for (int i = 0; i < files.Length; i++) {
                            var handler = new MouseClickHandler();
                            handler.Page = this;
                            handler.Label = files[i];
                            TreeViewItem item = new TreeViewItem();

                            // Every branch below clears this again, so file nodes always end up
                            // with no children and show no expand arrow.
                            item.Items.Add(Owner.PlaceholderItem);

                            // With no backslash, LastIndexOf gives -1, so the whole path is kept
                            // as the name.
                            string fileName = handler.Label.Substring(handler.Label.LastIndexOf("\\") + 1);
                            // Matches ".png" anywhere in the name, so "a.png.txt" also gets the
                            // document header.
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
                            item.Tag = handler.Label;
                            item.MouseDown += new MouseButtonEventHandler(handler.HandleMouseDown);
                            item.MouseDoubleClick += new MouseButtonEventHandler(handler.HandleDoubleClick);
                            item.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Owner.ItemForeground));
                            item.Expanded += new RoutedEventHandler(Owner.OnItemExpanded);
                            parentItem.Items.Add(item);
                        }
                        // Files are added before subfolders, so subfolders always come last under
                        // their parent.
                        var directories = Directory.GetDirectories(parentItem.Tag.ToString());
                        foreach (var directoryPath in directories) {
                            var dir = new TreeViewItem();
                            var directoryName = directoryPath.Substring(directoryPath.LastIndexOf("\\") + 1);
                            dir.Header = Owner.CreateFolderHeader(directoryName);
                            dir.Tag = directoryPath;
                            // Each folder gets the placeholder so it shows an expand arrow and
                            // loads on its own first expand.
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
        private sealed class ItemActions {
            public string Url;
            public JObject Metadata;
            public TextBlock TitleText;
            public Downloader Owner;
            internal string DownloadText() {
                var c = new WebClient();
                var latestVersion = c.DownloadString(Url);
                return latestVersion;
            }
            internal void OpenLink(object sender, RoutedEventArgs e) {
                string url = Strings.Lookup(2050087201);
                Process.Start(url + Convert.ToString(Metadata["Release_Page"]));
            }
            internal void Submit(object sender, RoutedEventArgs e) {
                try {
                    // The random four-character suffix keeps repeated tabs from sharing a name.
                    Owner.Owner.AddTab(Strings.Lookup(2050087061) + MainWindow.GenerateRandomString(4), "/deps\n/releases\n/source\n" + TitleText.Text + " Stable v" + Convert.ToString(Metadata["Version"]) + "\nDownloaded from Github Releases.");
                    // Switches to the first tab after the new one is added.
                    Owner.Owner.MainTabs.SelectedIndex = 0;
                } catch (Exception ex) {
                    MessageBox.Show("Unable to update file explorer to show the updated version\n" + ex.ToString() + Strings.Lookup(2050087120) + ex?.ToString(), "Error");
                }
            }
            internal void RunSelected(object sender, RoutedEventArgs e) {
                var fullDownloadPath = Convert.ToString(Metadata["Version"]);
                // Paths are tried in order, and only the first one that exists gets the install.
                if (MainWindow.PathExists(Owner.Owner.GamePath)) {
                    ConfigWriter.Install(fullDownloadPath);
                } else if (MainWindow.PathExists(Owner.Owner.ModPath)) {
                    ArchiveExtractor.Install(fullDownloadPath);
                } else if (MainWindow.PathExists(Owner.Owner.TertiaryPath)) {
                    PackageInstaller.Install(fullDownloadPath);
                } else {
                    MessageBox.Show("Couldn't Dowload The Update", Strings.Lookup(2050087081), MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }
        private sealed class DownloadProgressUpdater {
            public MainWindow Owner;
            public DownloadProgressChangedEventArgs ProgressArgs;
            internal async Task UpdateProgressAsync() {
                // Makes the progress indicator visible on the button before the value is set.
                ButtonProgressAssist.SetOpacity(Owner.StopButton, 1);
                long bytes = ProgressArgs.BytesReceived;
                double received = double.Parse(bytes.ToString());
                bytes = ProgressArgs.TotalBytesToReceive;
                double total = double.Parse(bytes.ToString());
                // For example, 512 of 2048 bytes gives 25.
                double percent = received / total * 100;

                // Truncation means 99.9 shows as 99, so the bar reaches 100 only when every byte
                // has arrived.
                ButtonProgressAssist.SetValue(Owner.StopButton, int.Parse(Math.Truncate(percent).ToString()));
            }
        }
        private async Task LoadRepositoryInfoAsync() {
            StringDownloader fetcher = new StringDownloader();
            // Buttons are enabled only for non-empty input, but the lookup below runs either way.
            if (InputText == string.Empty) {
                PrimaryButton.IsEnabled = false;
                SecondaryButton.IsEnabled = false;
            } else {
                PrimaryButton.IsEnabled = true;
                SecondaryButton.IsEnabled = true;
            }
            fetcher.url = "https://api.github.com/repos/" + RepositoryPath;
            // The request runs on the thread pool so the window stays responsive. The await
            // resumes on the UI thread, which the brush update needs.
            Task<string> fetchTask = Task.Run<string>(fetcher.DownloadText);
            string json = await fetchTask;
            JToken token = JToken.Parse(json);
            JObject root = JObject.Parse(token.ToString());
            string title = Convert.ToString(root["full_name"]);
            string author = Convert.ToString(root["description"]);
            string imageUrl = Convert.ToString(root["owner"]["avatar_url"]);
            string imageLink = imageUrl;
            BitmapImage image = new BitmapImage();
            // UriSource must be set between BeginInit and EndInit, or the image is not loaded from
            // it.
            image.BeginInit();
            image.UriSource = new Uri(imageLink, UriKind.RelativeOrAbsolute);
            image.EndInit();
            AvatarBrush.ImageSource = image;
        }
        private sealed partial class ClickHandlerState : IAsyncStateMachine {
            public int State;
            public AsyncVoidMethodBuilder Builder;
            public object Sender;
            public RoutedEventArgs EventArgs;
            public MainWindow Owner;
            private TaskAwaiter Awaiter;
        }
    }
}
