/*
 * Drives the window's startup and its editor tabs. LoadStartupInfoAsync, a routed-event handler,
 * blurs and locks the root grid and fills the tree. It then compares two downloaded strings to
 * mark the status labels and preloads a saved key into the password box. It hands off to
 * CompleteStartup, which raises the overlay through FadeTabsAsync when ActivateLicense returns
 * false; a later accepted key in OnActivateClick takes the overlay down with AnimateResetAsync.
 * Both sequences use the shared FadeController, and their waits outlast its 250 and 300 ms
 * animations. EditorState builds each editor tab and gives per-tab state to an EditorHandlers
 * instance, which also keeps editorTab on the selected tab.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Windows;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Media;//for Color
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;//for bitmapimage
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Controls;//user controls
using Microsoft.Win32;//Registry
using Newtonsoft.Json.Linq;
using MaterialDesignThemes.Wpf;
using ICSharpCode.AvalonEdit;

namespace App.Browser
{
    public sealed partial class MainWindow : Window
    {
        /// <summary>
        /// One instance runs every fade and resize in this window. Its animations hold their end
        /// values, so later local Opacity, Width or Height settings on these elements stay hidden
        /// until another animation replaces them.
        /// </summary>
        private readonly FadeController fadeController = new FadeController();
        /// <summary>
        /// SavedText and CurrentText hold the two strings fetched at startup. Only exact equality
        /// is tested, so a trailing space or newline in one counts as a difference.
        /// </summary>
        private string SavedText;
        private string CurrentText;
        /// <summary>
        /// The editor tab most recently created or selected in DocumentTabs. CreateTabItem and
        /// OnTabSelected keep it current.
        /// </summary>
        private TabItem editorTab;
        private string launchTarget;

        private void SelectFifthTab()
        {
            // Indexes are zero-based, so 4 picks the fifth tab of TabHost.
            TabHost.SelectedIndex = 4;
        }

        private void Initialize()
        {
            PopulateTree();
        }

        private void Reload()
        {
            PopulateTree();
            // Passes this window as sender with empty args, the same shape of call the handler
            // would get from an event.
            RefreshStatusLabel(this, EventArgs.Empty);
        }

        // Ends the startup lock; the licence prompt then stays over the tabs until a key is accepted.
        private void CompleteStartup()
        {
            RootGrid.IsHitTestVisible = true;
            BlurEffect.Radius = 0;
            // When the pre-filled key is accepted, the overlay is never shown.
            if (!ActivateLicense(PasswordBox.Password))
            {
                FadeTabsAsync();
            }
        }

        private void OnActivateClick(object sender, RoutedEventArgs e)
        {
            // A rejected key leaves the overlay up for another try.
            if (ActivateLicense(PasswordBox.Password))
            {
                AnimateResetAsync();
            }
        }

        private sealed partial class ChildEnumerable<T> : IEnumerable<T>, IEnumerable, IEnumerator<T>, IDisposable, IEnumerator where T : DependencyObject
        {
            /// <summary>
            /// Starting element for enumerations from GetEnumerator. It is not itself yielded; only
            /// its visual descendants are.
            /// </summary>
            public DependencyObject Root;
            /// <summary>
            /// -2 means not yet enumerated, 0 ready to start, 1 suspended after a yield, and -1
            /// finished or disposed.
            /// </summary>
            private int state;
            /// <summary>
            /// Records the creating thread, so GetEnumerator reuses this object only on that
            /// thread.
            /// </summary>
            private readonly int threadId;
            private T current;
            /// <summary>
            /// Element whose children this enumerator walks. Nested enumerators get a child
            /// assigned here directly.
            /// </summary>
            private DependencyObject parent;
            /// <summary>
            /// Position among parent's children. It starts at -1 so the first increment reaches 0.
            /// </summary>
            private int index;
            /// <summary>
            /// Enumerator over the descendants of the child at index. It is drained before the walk
            /// moves to the next child.
            /// </summary>
            private IEnumerator<T> below;

            public ChildEnumerable(int state)
            {
                this.state = state;
                threadId = Environment.CurrentManagedThreadId;
            }

            T IEnumerator<T>.Current
            {
                get { return current; }
            }

            object IEnumerator.Current
            {
                get { return current; }
            }

            // Yields each child that is a T, then every T below that child, child by child.
            bool IEnumerator.MoveNext()
            {
                if (state == 0)
                {
                    index = -1;
                }
                else if (state != 1)
                {
                    return false;
                }
                // Marks the enumerator finished while it runs. Every yielding path sets state back
                // to 1, so any false return leaves it at -1.
                state = -1;
                if (parent == null)
                {
                    return false;
                }
                while (true)
                {
                    // For a parent whose child Border A holds TextBlock B, with T as
                    // FrameworkElement: A is yielded first, and on the next call below yields B.
                    // With T as TextBlock, A is skipped and the loop goes on to yield B through
                    // below.
                    if (below != null && below.MoveNext())
                    {
                        current = below.Current;
                        state = 1;
                        return true;
                    }
                    index++;
                    // The child count is read on every step, so the bound follows the tree's
                    // current state.
                    if (index >= VisualTreeHelper.GetChildrenCount(parent))
                    {
                        below = null;
                        return false;
                    }
                    DependencyObject child = VisualTreeHelper.GetChild(parent, index);
                    // The nested enumerator is created before the type check, so descendants of a
                    // non-T child are still searched.
                    below = new ChildEnumerable<T>(0) { parent = child };
                    if (child is T)
                    {
                        current = (T)child;
                        state = 1;
                        return true;
                    }
                }
            }

            void IEnumerator.Reset()
            {
                throw new NotSupportedException();
            }

            void IDisposable.Dispose()
            {
                // Drops the nested enumerator and marks this one finished, so further MoveNext
                // calls return false.
                below = null;
                state = -1;
            }

            IEnumerator<T> IEnumerable<T>.GetEnumerator()
            {
                ChildEnumerable<T> enumerator;
                // The first call on the creating thread reuses this object. Later or cross-thread
                // calls get a fresh enumerator, so separate walks never share index or state.
                if (state == -2 && threadId == Environment.CurrentManagedThreadId)
                {
                    state = 0;
                    enumerator = this;
                }
                else
                {
                    enumerator = new ChildEnumerable<T>(0);
                }
                // Root is read at this call, so changing Root afterwards does not affect an
                // enumerator already handed out.
                enumerator.parent = Root;
                return enumerator;
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return ((IEnumerable<T>)this).GetEnumerator();
            }
        }

        private async void AnimateResetAsync()
        {
            // Children fade over 250 ms, and the 300 ms wait lets them finish before the panel
            // shrinks.
            foreach (FrameworkElement element in overlayPanel.Children)
            {
                fadeController.FadeOut(element);
            }
            await Task.Delay(300);
            // Shrinks the overlay to zero size over 300 ms. Its own opacity is left as it is.
            fadeController.AnimateTo(overlayPanel, 0, 0);
            // The 600 ms wait covers the shrink before the tabs are unlocked and the panel is sent
            // behind them at z-index -9.
            await Task.Delay(600);
            TabHost.IsHitTestVisible = true;
            TabBlur.Radius = 0;
            Panel.SetZIndex(overlayPanel, -9);
        }

        private async void LoadStartupInfoAsync(object sender, RoutedEventArgs e)
        {
            // Starts at 0 so FadeIn, whose animation has no From value, runs from 0 to 1.
            MainContent.Opacity = 0;
            await Task.Delay(100);
            fadeController.FadeIn(MainContent);
            // Blocks input on the root grid behind a blur until CompleteStartup lifts both.
            RootGrid.IsHitTestVisible = false;
            BlurEffect.Radius = 5;
            SelectFifthTab();
            #region try catch
            try
            {
                // Invoke runs Initialize synchronously on the dispatcher thread, so the tree is
                // filled before the downloads begin.
                Application.Current.Dispatcher.Invoke(new Action(Initialize));
                UserNameLabel.Content = Environment.UserName;
                // Each download runs on a thread-pool thread and is awaited. The two requests
                // therefore go one after the other, and the UI stays responsive.
                string savedVersion = await Task.Run(() => new WebClient().DownloadString(ResourceStrings.Get(-272296995)));
                string currentVersion = await Task.Run(() => new WebClient().DownloadString(ResourceStrings.Get(-272297971)));
                SavedText = savedVersion;
                CurrentText = currentVersion;
                // Only a mismatch changes the labels; with equal strings they keep their existing
                // content.
                if (CurrentText != SavedText)
                {
                    UpdateStatusLabel.Content = ResourceStrings.Get(-272297833);
                    // All three labels get the same resource looked up by key and the same colour
                    // parsed by ColorConverter. A key that is not found makes FindResource throw,
                    // which lands in the catch below.
                    FirstStatusLabel.Content = FindResource(ResourceStrings.Get(-272297729));
                    FirstStatusLabel.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ResourceStrings.Get(-272297784)));
                    SecondStatusLabel.Content = FindResource(ResourceStrings.Get(-272297729));
                    SecondStatusLabel.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ResourceStrings.Get(-272297784)));
                    ThirdStatusLabel.Content = FindResource(ResourceStrings.Get(-272297729));
                    ThirdStatusLabel.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ResourceStrings.Get(-272297784)));
                }
            }
            catch (Exception ex)
            {
                // The message holds the short text and the full exception with its stack trace, so
                // a clipboard copy carries every detail.
                string message = ResourceStrings.Get(-272297768) + ex.Message + ResourceStrings.Get(-272297725) + ex;

                // Choosing Yes copies the message. Either way, startup continues below.
                if (MessageBox.Show(message, ResourceStrings.Get(-272297622), MessageBoxButton.YesNo, MessageBoxImage.Error) == MessageBoxResult.Yes)
                {
                    Clipboard.SetText(message);
                }
            }
            #endregion

            // The path is a plain concatenation onto the executable's folder, which has no
            // trailing separator.
            if (File.Exists(System.Windows.Forms.Application.StartupPath + ResourceStrings.Get(-272297607)))
            {
                string ss;
                using (StreamReader sr = new StreamReader(System.Windows.Forms.Application.StartupPath + ResourceStrings.Get(-272297607)))
                {
                    ss = sr.ReadToEnd();
                }
                // The whole file, including any trailing newline, becomes the password that
                // CompleteStartup tries.
                PasswordBox.Password = ss;
            }
            // Runs even after a failed download, because the catch does not return.
            CompleteStartup();
        }

        private sealed class ProgressHandler
        {
            public MainWindow Owner;
            public DownloadProgressChangedEventArgs ProgressArgs;

            /// <summary>
            /// Shows download progress on StopButton. For example, 512 of 2048 bytes gives 25,
            /// truncated to a whole percent.
            /// </summary>
            internal async Task OnDownloadProgress()
            {
                ButtonProgressAssist.SetOpacity(Owner.StopButton, 1);
                double received = double.Parse(ProgressArgs.BytesReceived.ToString());
                double total = double.Parse(ProgressArgs.TotalBytesToReceive.ToString());
                // A total of zero or less, as with an unknown length, leaves the value as it was.
                // The opacity set above stays.
                if (total <= 0)
                {
                    return;
                }
                double percent = received / total * 100;
                ButtonProgressAssist.SetValue(Owner.StopButton, int.Parse(Math.Truncate(percent).ToString()));
            }
        }

        private async void OpenProcessAsync(object sender, RoutedEventArgs e)
        {
            // Starts the target, then waits 300 ms before refreshing the tree and status label.
            Process.Start(launchTarget);
            await Task.Delay(300);
            Reload();
        }

        private async Task LoadAvatarAsync()
        {
            // The buttons follow InputText. An empty string disables both, and any other value,
            // null included, enables them.
            if (InputText == string.Empty)
            {
                PrimaryButton.IsEnabled = false;
                SecondaryButton.IsEnabled = false;
            }
            else
            {
                PrimaryButton.IsEnabled = true;
                SecondaryButton.IsEnabled = true;
            }

            // The request URL is the resource prefix joined directly to RepositoryPath, with no
            // separator added.
            string content = ResourceStrings.Get(-272296541) + RepositoryPath;
            var resultImg2 = await Task.Run(() => new WebClient().DownloadString(content));
            // The response is parsed twice, first as a token and then as an object. JObject.Parse
            // throws if the root is not a JSON object.
            var img_array = JObject.Parse(JToken.Parse(resultImg2).ToString());
            // Reads a property nested one level down. A missing outer property yields null, and
            // the second lookup then throws, which faults the task.
            string img_url = Convert.ToString(img_array[ResourceStrings.Get(-272296739)][ResourceStrings.Get(-272296666)]);

            BitmapImage image = new BitmapImage();
            // UriSource must be set between BeginInit and EndInit. The image then loads from that
            // address and shows through AvatarBrush.
            image.BeginInit();
            image.UriSource = new Uri(img_url, UriKind.RelativeOrAbsolute);
            image.EndInit();
            AvatarBrush.ImageSource = image;
        }

        /// <summary>
        /// Carries the text and header for one new editor tab. CreateTabItem builds the tab and
        /// wires an EditorHandlers instance to it.
        /// </summary>
        private sealed class EditorState
        {
            public MainWindow Owner;
            public string Text;
            public string Header;

            internal void CreateTabItem()
            {
                EditorHandlers handlers = new EditorHandlers();
                handlers.State = this;
                handlers.TextLoaded = false;
                #region code
                Grid Frame;
                TextBlock Content;

                Frame = new Grid()
                {
                    Name = ResourceStrings.Get(-272297339),
                };

                #region Text
                // Label placed under the editor in the same grid cell, since the editor is added
                // after it. Hit testing is off, so clicks reach the editor.
                Content = new TextBlock()
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Foreground = new SolidColorBrush(Colors.White),
                    VerticalAlignment = VerticalAlignment.Center,
                    TextAlignment = TextAlignment.Center,
                    TextWrapping = TextWrapping.Wrap,
                    FontWeight = FontWeights.Bold,
                    IsHitTestVisible = false,
                    FontSize = 16
                };
                #endregion
                #region Buttons
                handlers.Editor = Owner.CreateEditor();
                handlers.Editor.Name = ResourceStrings.Get(-272297324);
                handlers.Editor.Loaded += handlers.OnEditorLoaded;

                Frame.Children.Add(Content);
                Frame.Children.Add(handlers.Editor);

                handlers.Tab = new TabItem()
                {
                    Height = 22,
                };
                // The new tab becomes editorTab at once, before any selection event fires.
                Owner.editorTab = handlers.Tab;
                handlers.Tab.Content = Frame;
                handlers.Tab.Name = ResourceStrings.Get(-272297238);
                // TryFindResource returns null for a missing key, and the as cast keeps it null,
                // so the tab falls back to its default style.
                handlers.Tab.Style = Owner.TryFindResource(ResourceStrings.Get(-272297248)) as Style;
                handlers.Tab.Header = Header;
                handlers.Tab.Loaded += handlers.BindSaveCommand;

                ContextMenu cm = new ContextMenu();
                handlers.Tab.ContextMenu = cm;
                MenuItem renameButton = new MenuItem()
                {
                    Header = ResourceStrings.Get(-272297226)
                };

                StackPanel sp = new StackPanel()
                {
                    Orientation = Orientation.Horizontal
                };
                // Text box inside the rename submenu, where the user types a new title that
                // OnRenameClicked reads.
                handlers.TitleBox = new TextBox()
                {
                    Width = 100,
                    Margin = new Thickness(2, 0, 2, 0),
                    CaretBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ResourceStrings.Get(-272297269)))
                };
                sp.Children.Add(handlers.TitleBox);

                MenuItem ti = new MenuItem()
                {
                    Header = sp,
                    Foreground = new SolidColorBrush(Colors.White)
                };
                renameButton.Items.Add(ti);
                MenuItem closeButton = new MenuItem()
                {
                    Header = ResourceStrings.Get(-272297253)
                };
                closeButton.Click += handlers.OnRenameClicked;
                cm.Items.Add(renameButton);
                cm.Items.Add(closeButton);

                // Items.Add returns the new index, so the tab is selected as soon as it is added.
                Owner.DocumentTabs.SelectedIndex = Owner.DocumentTabs.Items.Add(handlers.Tab);
                // Each tab adds its own handler to DocumentTabs. Every created tab's handler runs
                // on each selection change, and only the one whose tab is selected updates
                // editorTab.
                Owner.DocumentTabs.SelectionChanged += handlers.OnTabSelected;
                #endregion
                #endregion
            }
        }

        private sealed class EditorHandlers
        {
            public EditorState State;
            /// <summary>
            /// Guards against later Loaded events, which WPF raises again when tab content is
            /// reloaded. Without it, the user's edits would be replaced by the original text.
            /// </summary>
            public bool TextLoaded;
            public TextEditor Editor;
            public TabItem Tab;
            public TextBox TitleBox;

            // The tab's content goes into the editor on its first load only.
            internal void OnEditorLoaded(object sender, RoutedEventArgs e)
            {
                if (!TextLoaded)
                {
                    TextLoaded = true;
                    Editor.Text = State.Text;
                }
            }

            // Binds the Save command (Ctrl+S) in this tab's editor: it writes the editor's text to a file the user picks.
            internal void BindSaveCommand(object sender, RoutedEventArgs e)
            {
                // Unsubscribes first, so later Loaded events on the tab add no further bindings.
                Tab.Loaded -= BindSaveCommand;
                Editor.CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, OnSave));
            }

            private void OnSave(object sender, ExecutedRoutedEventArgs e)
            {
                // The header's text is the suggested file name. Cancelling writes nothing, and a
                // chosen existing file is overwritten.
                SaveFileDialog dialog = new SaveFileDialog() { FileName = Tab.Header.ToString() };
                if (dialog.ShowDialog() == true)
                {
                    File.WriteAllText(dialog.FileName, Editor.Text);
                }
            }

            internal void OnRenameClicked(object sender, RoutedEventArgs e)
            {
                // Any text, empty included, becomes the new header and the later default save
                // name.
                Tab.Header = TitleBox.Text;
            }

            internal void OnTabSelected(object sender, SelectionChangedEventArgs e)
            {
                if (State.Owner.DocumentTabs.SelectedItem == Tab)
                {
                    State.Owner.editorTab = Tab;
                }
            }
        }

        private async void FadeTabsAsync()
        {
            // Locks and blurs the tabs before the overlay appears; AnimateResetAsync undoes both.
            TabHost.IsHitTestVisible = false;
            TabBlur.Radius = 6;
            await Task.Delay(200);
            // Raises the overlay above the tabs, then fades it in while it grows to 250 by 534
            // over 300 ms.
            Panel.SetZIndex(overlayPanel, 9);
            fadeController.FadeIn(overlayPanel);
            fadeController.AnimateTo(overlayPanel, 250, 534);
            // The 350 ms wait outlasts the resize, so the children fade in only once the panel has
            // its full size.
            await Task.Delay(350);
            foreach (FrameworkElement element in overlayPanel.Children)
            {
                fadeController.FadeIn(element);
            }
        }
    }

    public sealed class FadeController
    {
        /// <summary>
        /// Fades take 250 ms and resizes 300 ms. The waits in AnimateResetAsync and FadeTabsAsync
        /// exceed these.
        /// </summary>
        private static readonly Duration FadeDuration = TimeSpan.FromMilliseconds(250);
        private static readonly Duration SizeDuration = TimeSpan.FromMilliseconds(300);

        public void FadeIn(UIElement element)
        {
            // Only a To value is given, so the animation starts from the current opacity and holds
            // its end value once finished.
            element.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(1, FadeDuration));
        }

        public void FadeOut(UIElement element)
        {
            element.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0, FadeDuration));
        }

        public void AnimateTo(FrameworkElement element, double width, double height)
        {
            // Width and height animate together, each from its current value, over the same
            // duration.
            element.BeginAnimation(FrameworkElement.WidthProperty, new DoubleAnimation(width, SizeDuration));
            element.BeginAnimation(FrameworkElement.HeightProperty, new DoubleAnimation(height, SizeDuration));
        }
    }
}
