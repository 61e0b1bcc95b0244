using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Windows;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Media;//for Color
using System.Windows.Media.Imaging;//for bitmapimage
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Controls;//user controls
using Microsoft.Win32;//Registry
using Newtonsoft.Json.Linq;
using MaterialDesignThemes.Wpf;

namespace Updater
{
    public sealed partial class MainWindow : Window
    {
        private sealed partial class ChildEnumerable<T> : IEnumerable<T>, IEnumerable, IEnumerator<T>, IDisposable, IEnumerator where T : DependencyObject
        {
            IEnumerator<T> IEnumerable<T>.GetEnumerator()
            {
                ChildEnumerable<T> enumerator;
                if (state == -2 && threadId == Environment.CurrentManagedThreadId)
                {
                    state = 0;
                    enumerator = this;
                }
                else
                {
                    enumerator = new ChildEnumerable<T>(0);
                }
                enumerator.current2 = Root;
                return enumerator;
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return ((IEnumerable<T>)this).GetEnumerator();
            }
        }

        private sealed class FileDownloader
        {
            public MainWindow Owner;
            public string Address;

            internal void DownloadFile()
            {
                WebClient client = new WebClient();
                Uri uri = new Uri(Address);
                string fileName = Path.GetFileName(uri.AbsolutePath);
                client.DownloadProgressChanged += Owner.OnDownloadProgressChanged;
                client.DownloadFileCompleted += Owner.OnDownloadFileCompleted;
                client.DownloadFileAsync(uri, ResourceStrings.Get(-272297418) + fileName);
            }
        }

        private async void AnimateResetAsync()
        {
            foreach (FrameworkElement element in overlayPanel.Children)
            {
                fadeController.FadeOut(element);
            }
            await Task.Delay(300);
            fadeController.AnimateTo(overlayPanel, 0, 0);
            await Task.Delay(600);
            TabHost.IsHitTestVisible = true;
            TabBlur.Radius = 0;
            Panel.SetZIndex(overlayPanel, -9);
        }

        private async void LoadStartupInfoAsync(object sender, RoutedEventArgs e)
        {
            MainContent.Opacity = 0;
            await Task.Delay(100);
            fadeController.FadeIn(MainContent);
            RootGrid.IsHitTestVisible = false;
            BlurEffect.Radius = 5;
            SelectFifthTab();
            #region try catch
            try
            {
                Application.Current.Dispatcher.Invoke(new Action(InitializeAsync));
                UserNameLabel.Content = Environment.UserName;
                string savedVersion = new WebClient().DownloadString(ResourceStrings.Get(-272296995));
                string currentVersion = new WebClient().DownloadString(ResourceStrings.Get(-272297971));
                SavedText = savedVersion;
                CurrentText = currentVersion;
                if (CurrentText != SavedText)
                {
                    UpdateStatusLabel.Content = ResourceStrings.Get(-272297833);
                    FirstStatusLabel.Content = FindResource(ResourceStrings.Get(-272297729));
                    FirstStatusLabel.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ResourceStrings.Get(-272297784)));
                    SecondStatusLabel.Content = FindResource(ResourceStrings.Get(-272297729));
                    SecondStatusLabel.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ResourceStrings.Get(-272297784)));
                    ThirdStatusLabel.Content = FindResource(ResourceStrings.Get(-272297729));
                    ThirdStatusLabel.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ResourceStrings.Get(-272297784)));
                }
            }
            catch (Exception E2)
            {
                string E2S = ResourceStrings.Get(-272297768) + E2.Message.ToString() + ResourceStrings.Get(-272297725) + E2?.ToString();

                if (MessageBox.Show(E2S, ResourceStrings.Get(-272297622), MessageBoxButton.YesNo, MessageBoxImage.Error) == MessageBoxResult.Yes)
                {
                    Clipboard.SetText(E2S);
                }
            }
            #endregion

            if (File.Exists(System.Windows.Forms.Application.StartupPath + ResourceStrings.Get(-272297607)))
            {
                string ss;
                using (StreamReader sr = new StreamReader(System.Windows.Forms.Application.StartupPath + ResourceStrings.Get(-272297607)))
                {
                    ss = sr.ReadToEnd();
                }
                PasswordBox.Password = ss;
            }
            CompleteStartup();
        }

        private sealed class ProgressHandler
        {
            public MainWindow Owner;
            public DownloadProgressChangedEventArgs ProgressArgs;

            internal async Task OnDownloadProgress()
            {
                ButtonProgressAssist.SetOpacity(Owner.DownloadButton, 1);
                double received = double.Parse(ProgressArgs.BytesReceived.ToString());
                double total = double.Parse(ProgressArgs.TotalBytesToReceive.ToString());
                double percent = received / total * 100;
                ButtonProgressAssist.SetValue(Owner.DownloadButton, int.Parse(Math.Truncate(percent).ToString()));
            }
        }

        private async void OpenProcessAsync(object sender, RoutedEventArgs e)
        {
            Process.Start(launchTarget);
            await Task.Delay(300);
            ReloadAsync();
        }

        private async Task LoadAvatarAsync()
        {
            if (currentFilePath == string.Empty)
            {
                Psave.IsEnabled = false;
                Tsave.IsEnabled = false;
            }
            else
            {
                Psave.IsEnabled = true;
                Tsave.IsEnabled = true;
            }

            string content = ResourceStrings.Get(-272296541) + userId;
            var resultImg2 = await Task.Run(() => new WebClient().DownloadString(content));
            var img_array = JObject.Parse(JToken.Parse(resultImg2).ToString());
            string img_url = Convert.ToString(img_array[ResourceStrings.Get(-272296739)][ResourceStrings.Get(-272296666)]);

            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri(img_url, UriKind.RelativeOrAbsolute);
            image.EndInit();
            PFP.ImageSource = image;
        }

        private sealed class TabFactory
        {
            public string TabName;
            public object Header;
            public RegistryValueReader Context;

            internal TabItem CreateTab()
            {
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
                return key.GetValue(ValueName);
            }

            internal string GetValueName()
            {
                return ValueName;
            }
        }
        #endregion

        private sealed class EditorState
        {
            public MainWindow Owner;
            public string Title;
            public string Header;

            internal void CreateTabItem()
            {
                EditorHandlers handlers = new EditorHandlers();
                handlers.State = this;
                handlers.IsPolling = false;
                #region code
                Grid Frame;
                TextBlock Content;

                Frame = new Grid()
                {
                    Name = ResourceStrings.Get(-272297339),
                };

                #region Text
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
                handlers.Editor.Loaded += handlers.OnRefreshRequested;

                Frame.Children.Add(Content);
                Frame.Children.Add(handlers.Editor);

                handlers.Tab = new TabItem()
                {
                    Height = 22,
                };
                Owner.editorTab = handlers.Tab;
                handlers.Tab.Content = Frame;
                handlers.Tab.Name = ResourceStrings.Get(-272297238);
                handlers.Tab.Style = Owner.TryFindResource(ResourceStrings.Get(-272297248)) as Style;
                handlers.Tab.Header = Header;
                handlers.Tab.Loaded += handlers.BindSaveButton;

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

                Owner.profileTabs.SelectedIndex = Owner.profileTabs.Items.Add(handlers.Tab);
                Owner.profileTabs.SelectionChanged += handlers.OnTabSelected;
                #endregion
                #endregion
            }
        }

        private async void FadeTabsAsync()
        {
            TabHost.IsHitTestVisible = false;
            TabBlur.Radius = 6;
            await Task.Delay(200);
            Panel.SetZIndex(overlayPanel, 9);
            fadeController.FadeIn(overlayPanel);
            fadeController.AnimateTo(overlayPanel, 250, 534);
            await Task.Delay(350);
            foreach (FrameworkElement element in overlayPanel.Children)
            {
                fadeController.FadeIn(element);
            }
        }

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
                stateMachine.state = -1;
                AsyncVoidMethodBuilder builder = stateMachine.builder;
                builder.Start(ref stateMachine);
            }
        }
    }
}
