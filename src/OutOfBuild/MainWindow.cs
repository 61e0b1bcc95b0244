// Not compiled: App.csproj leaves this folder out. These nested classes of MainWindow come from
// other versions of the program; nothing in the build creates them, and they call members that no
// version here holds. Kept verbatim (see README.md).
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

namespace App.Browser
{
    public sealed partial class MainWindow
    {
        /// <summary>
        /// Adds a tab through the Model.Store.Host chain, with Header as title and Tag's text as
        /// content; a null Tag throws at ToString.
        /// </summary>
        private sealed class TabItemBuilder {
            public string Header;
            public object Tag;
            public RegistryValueProvider Model;
            internal TabItem Build() {
                return Model.Store.Host.AddTab(Header, Tag.ToString());
            }
        }
        private sealed class ItemActions {
            public string Url;
            public JObject Metadata;
            public TextBlock TitleText;
            public Downloader Owner;
            /// <summary>
            /// Blocks the calling thread until the whole body of Url arrives as a string; a failed
            /// request throws out of this method.
            /// </summary>
            internal string DownloadText() {
                var c = new WebClient();
                var latestVersion = c.DownloadString(Url);
                return latestVersion;
            }
            internal void OpenLink(object sender, RoutedEventArgs e) {
                // The shell opens the looked-up prefix joined directly with Metadata's
                // Release_Page field.
                string url = Strings.Lookup(2050087201);
                Process.Start(url + Convert.ToString(Metadata["Release_Page"]));
            }
            internal void Submit(object sender, RoutedEventArgs e) {
                try {
                    // The tab title is a looked-up prefix plus a four-character suffix from
                    // GenerateRandomString; the content is three folder lines, then the title text
                    // and Metadata's Version field.
                    Owner.Owner.AddTab(Strings.Lookup(2050087061) + MainWindow.GenerateRandomString(4), "/deps\n/releases\n/source\n" + TitleText.Text + " Stable v" + Convert.ToString(Metadata["Version"]) + "\nDownloaded from Github Releases.");
                    // Index 0 is selected whatever position AddTab gave the new tab.
                    Owner.Owner.MainTabs.SelectedIndex = 0;
                } catch (Exception ex) {
                    // A failure while adding the tab or selecting it ends up here and is reported,
                    // not rethrown.
                    MessageBox.Show("Unable to update file explorer to show the updated version\n" + ex.ToString() + Strings.Lookup(2050087120) + ex?.ToString(), "Error");
                }
            }
            internal void RunSelected(object sender, RoutedEventArgs e) {
                // Each installer below is handed Metadata's Version field.
                var fullDownloadPath = Convert.ToString(Metadata["Version"]);
                // GamePath, ModPath and TertiaryPath are checked in that order and the first that
                // exists picks the installer, so when several exist only the first is used; when
                // none exists an error box is shown.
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
        private sealed partial class ClickHandlerState : IAsyncStateMachine {
            /// <summary>
            /// State is this IAsyncStateMachine's resume point; Awaiter holds the pending task's
            /// awaiter between steps.
            /// </summary>
            public int State;
            public AsyncVoidMethodBuilder Builder;
            public object Sender;
            public RoutedEventArgs EventArgs;
            public MainWindow Owner;
            private TaskAwaiter Awaiter;
        }

        private sealed class FileDownloader
        {
            public MainWindow Owner;
            public string Address;

            internal void DownloadFile()
            {
                WebClient client = new WebClient();
                Uri uri = new Uri(Address);
                // The saved name is the last segment of the address path, e.g. "/files/pack.zip"
                // gives "pack.zip"; a path ending in a slash gives an empty name, and a malformed
                // Address throws in the Uri constructor.
                string fileName = Path.GetFileName(uri.AbsolutePath);
                // Both handlers are attached before the download starts, so no progress or
                // completion event fires unheard.
                client.DownloadProgressChanged += Owner.OnDownloadProgressChanged;
                client.DownloadFileCompleted += Owner.OnDownloadFileCompleted;
                // Returns at once; the file is written to the looked-up prefix joined directly
                // with the name, and Owner's handlers report the outcome.
                client.DownloadFileAsync(uri, ResourceStrings.Get(-272297418) + fileName);
            }
        }
        private sealed class TabFactory
        {
            public string TabName;
            public object Header;
            public RegistryValueReader Context;

            internal TabItem CreateTab()
            {
                // Walks Context.Source.Entry.Owner to reach the window; a null link anywhere in
                // that chain throws.
                return Context.Source.Entry.Owner.AddTab(TabName, Header.ToString());
            }
        }
        #region GetRegistryItem
        private sealed class RegistryValueReader
        {
            public string ValueName;
            public RegistryHolder Source;

            internal object ReadRegistryValue()
            {
                RegistryKey key = Source.Key;
                // Yields null when Source.Key holds no value called ValueName.
                return key.GetValue(ValueName);
            }

            internal string GetValueName()
            {
                return ValueName;
            }
        }
        #endregion
        private sealed partial class AsyncHandlers
        {
            public string Key;
            public InvokeState Handler;

            [AsyncStateMachine(typeof(ItemClickStateMachine))]
            internal void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
            {
                ItemClickStateMachine stateMachine = default;
                stateMachine.owner = this;
                stateMachine.args = e;
                stateMachine.builder = AsyncVoidMethodBuilder.Create();
                // -1 marks the machine as not yet started; every field is set first because Start
                // runs its body synchronously up to the first incomplete await.
                stateMachine.state = -1;
                AsyncVoidMethodBuilder builder = stateMachine.builder;
                builder.Start(ref stateMachine);
            }
        }
    }
}
