using System;
using System.Windows;
using System.Windows.Media;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Input;

namespace FileTimeChanger
{
    /// <summary>
    /// AboutWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            InitializeAboutInfo();
            // Runs after the icon step, so its version text overwrites the fallback version text
            // that InitializeAboutInfo may set.
            SetupLocalization();
        }

        private void InitializeAboutInfo()
        {
            try
            {
                // アプリケーションアイコンを設定
                SetApplicationIcon();
            }
            catch (Exception)
            {
                // バージョン表示を既定値に設定
                VersionTextBlock.Text = LocalizationHelper.IsJapanese ? "バージョン 1.0.0" : "Version 1.0.0";
            }
        }

        private void SetupLocalization()
        {
            try
            {
                // If any call below throws, the fields already assigned keep their new values and
                // the rest keep their XAML values.
                if (LocalizationHelper.IsJapanese)
                {
                    Title = "バージョン情報";
                    // The name is read from the resource assembly, and the Store flag only appends
                    // a suffix to it. For example, with the flag true the result is
                    // "<name>（Microsoft Store版）".
                    AppNameTextBlock.Text = $"{(MainWindow.isStoreAplFlg == true ? $"{Application.ResourceAssembly.GetName().Name}（Microsoft Store版）" : $"{Application.ResourceAssembly.GetName().Name}")}";
                    VersionTextBlock.Text = $"バージョン {Assembly.GetExecutingAssembly().GetName().Version}";
                    CopyrightTextBlock.Text = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).LegalCopyright;
                    OkButton.Content = "OK";
                }
                else
                {
                    Title = "About";
                    AppNameTextBlock.Text = $"{(MainWindow.isStoreAplFlg == true ? $"{Application.ResourceAssembly.GetName().Name} (Microsoft Store Version)" : $"{Application.ResourceAssembly.GetName().Name}")}";
                    VersionTextBlock.Text = $"Version {Assembly.GetExecutingAssembly().GetName().Version}";
                    CopyrightTextBlock.Text = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).LegalCopyright;
                    OkButton.Content = "OK";
                }
            }
            catch (Exception)
            {
                // ローカライズに失敗した場合はそのまま
            }
        }

        /// <summary>
        /// Tries the sources in a fixed order and stops at the first one that assigns
        /// AppIcon.Source. Any exception jumps straight to the drawn default.
        /// </summary>
        private void SetApplicationIcon()
        {
            try
            {
                // プロジェクトファイルで組み込まれたアイコンを使用
                if (TryLoadIconFromResource())
                {
                    return;
                }

                // メインウィンドウのアイコンを使用（フォールバック）
                var mainWindow = Owner ?? Application.Current.MainWindow;
                // Owner is used when the caller set it before showing the dialog; otherwise the
                // application's main window is used.
                if (mainWindow?.Icon != null)
                {
                    // 48x48ピクセルにリサイズして使用
                    SetIconFromSource(mainWindow.Icon);
                    return;
                }

                // デフォルトアイコンを作成（最終フォールバック）
                SetDefaultIcon();
            }
            catch (Exception)
            {
                SetDefaultIcon();
            }
        }

        private bool TryLoadIconFromResource()
        {
            // プロジェクトファイルで組み込まれたicon.icoを直接読み込み
            var iconUris = new[]
            {
                "pack://application:,,,/icon.ico",
                "pack://application:,,,/FileTimeChanger;component/icon.ico",
                "pack://application:,,,/Resources/icon.ico"
            };

            // Returns true for the first URI whose decode yields a frame. A URI that throws, or
            // that yields nothing, moves on to the next one, and false is returned only after all
            // three fail.
            foreach (var iconUri in iconUris)
            {
                try
                {
                    var uri = new Uri(iconUri, UriKind.Absolute);
                    var iconSource = Create48x48IconFromResource(uri);
                    if (iconSource != null)
                    {
                        AppIcon.Source = iconSource;
                        return true;
                    }
                }
                catch (Exception)
                {
                    // 次のURIを試行
                    continue;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns a frozen 48x48 bitmap from the icon file's frames, or null when there are no
        /// frames or decoding fails.
        /// </summary>
        private BitmapSource Create48x48IconFromResource(Uri iconUri)
        {
            try
            {
                // 組み込みリソースのicon.icoを直接読み込み
                var bitmapDecoder = BitmapDecoder.Create(iconUri, BitmapCreateOptions.DelayCreation, BitmapCacheOption.Default);
                
                // 最適なサイズのフレームを検索（優先順位：48x48 → 最大の利用可能フレーム）
                BitmapFrame bestFrame = null;
                // An exact 48x48 frame ends the search. Otherwise the first frame is kept, and it
                // is replaced by any wider frame up to 256 pixels. For example, frames of 16, 32
                // and 256 pixels end on 256, which is then scaled by 48/256 = 0.1875. Frames of 16
                // and 48 pixels stop at 48 with no scaling.
                foreach (var frame in bitmapDecoder.Frames)
                {
                    if (frame.PixelWidth == 48 && frame.PixelHeight == 48)
                    {
                        bestFrame = frame;
                        break;
                    }
                    else if (bestFrame == null || (frame.PixelWidth > bestFrame.PixelWidth && frame.PixelWidth <= 256))
                    {
                        bestFrame = frame;
                    }
                }

                if (bestFrame != null)
                {
                    // 48x48でない場合はリサイズ
                    if (bestFrame.PixelWidth != 48 || bestFrame.PixelHeight != 48)
                    {
                        // Each axis gets its own factor, so a non-square frame is stretched to
                        // exactly 48x48 rather than keeping its aspect ratio.
                        var resizedBitmap = new TransformedBitmap(
                            bestFrame,
                            new ScaleTransform(
                                48.0 / bestFrame.PixelWidth,
                                48.0 / bestFrame.PixelHeight));
                        // Freezing makes the bitmap immutable, which lets WPF skip change tracking
                        // and share it across threads.
                        resizedBitmap.Freeze();
                        return resizedBitmap;
                    }
                    else
                    {
                        bestFrame.Freeze();
                        return bestFrame;
                    }
                }
            }
            catch (Exception)
            {
                // エラー時はnullを返す
            }

            return null;
        }

        /// <summary>
        /// Only a BitmapSource has pixel sizes to scale. Any other ImageSource is assigned
        /// unchanged, and on error AppIcon keeps whatever it had.
        /// </summary>
        private void SetIconFromSource(ImageSource source)
        {
            try
            {
                if (source is BitmapSource bitmapSource)
                {
                    // 48x48にリサイズ
                    if (bitmapSource.PixelWidth != 48 || bitmapSource.PixelHeight != 48)
                    {
                        var resizedBitmap = new TransformedBitmap(
                            bitmapSource,
                            new ScaleTransform(
                                48.0 / bitmapSource.PixelWidth,
                                48.0 / bitmapSource.PixelHeight));
                        resizedBitmap.Freeze(); // パフォーマンス向上
                        AppIcon.Source = resizedBitmap;
                    }
                    else
                    {
                        AppIcon.Source = bitmapSource;
                    }
                }
                else
                {
                    AppIcon.Source = source;
                }
            }
            catch (Exception)
            {
                // エラー時はそのまま使用
            }
        }

        /// <summary>
        /// Draws a clock in a 48-unit square: a face of radius 10 centred at (24,27), a hand up to
        /// (24,20) and a hand right to (30,27). It renders this to a bitmap and hides the image if
        /// drawing fails.
        /// </summary>
        private void SetDefaultIcon()
        {
            try
            {
                // カスタムアイコンを作成（青い背景 + 時計のアイコン）
                var drawingVisual = new DrawingVisual();
                using (var drawingContext = drawingVisual.RenderOpen())
                {
                    // 背景の青い四角
                    var brush = new SolidColorBrush(Color.FromRgb(0, 120, 212));
                    var pen = new Pen(new SolidColorBrush(Color.FromRgb(16, 110, 190)), 1.5);
                    
                    // 背景
                    drawingContext.DrawRectangle(brush, pen, new Rect(6, 12, 36, 30));
                    
                    // 中央の白い領域（時計の文字盤用）
                    drawingContext.DrawRectangle(Brushes.White, null, new Rect(9, 15, 30, 24));
                    
                    // 時計の文字盤
                    var clockCenter = new Point(24, 27);
                    drawingContext.DrawEllipse(Brushes.White, new Pen(brush, 2), clockCenter, 10, 10);
                    
                    // 時計の針（時刻を変更するため）
                    var handPen = new Pen(brush, 2.5);
                    var minutePen = new Pen(brush, 2);
                    
                    // 時針（12時の位置に見えるように調整）
                    drawingContext.DrawLine(handPen, clockCenter, new Point(24, 20));
                    
                    // 分針（3時の位置を指すように設定）
                    drawingContext.DrawLine(minutePen, clockCenter, new Point(30, 27));
                    
                    // 中心点
                    drawingContext.DrawEllipse(brush, null, clockCenter, 1.5, 1.5);
                    
                    // 時刻の目盛り（12時と3時のマーキング）
                    drawingContext.DrawLine(new Pen(brush, 2), new Point(24, 18), new Point(24, 20));
                    drawingContext.DrawLine(new Pen(brush, 2), new Point(32, 27), new Point(30, 27));
                }

                // At 96 DPI one drawing unit equals one pixel, so the 48-unit drawing fills the
                // 48x48 pixel target exactly.
                var renderTargetBitmap = new RenderTargetBitmap(48, 48, 96, 96, PixelFormats.Pbgra32);
                renderTargetBitmap.Render(drawingVisual);
                
                // パフォーマンス向上のため凍結
                renderTargetBitmap.Freeze();
                AppIcon.Source = renderTargetBitmap;
            }
            catch (Exception)
            {
                // 描画も失敗した場合は非表示
                AppIcon.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns the assembly file's creation time on disk when the file-version attribute exists
        /// and Location names an existing file. In every other case, including errors, it returns
        /// the current time.
        /// </summary>
        private DateTime GetBuildDate(System.Reflection.Assembly assembly)
        {
            try
            {
                var version = assembly.GetCustomAttribute<System.Reflection.AssemblyFileVersionAttribute>();
                if (version != null)
                {
                    var buildDate = assembly.Location;
                    if (!string.IsNullOrEmpty(buildDate) && File.Exists(buildDate))
                    {
                        return File.GetCreationTime(buildDate);
                    }
                }
                return DateTime.Now;
            }
            catch
            {
                return DateTime.Now;
            }
        }

        /// <summary>
        /// Setting DialogResult requires the window to have been opened with ShowDialog; otherwise
        /// WPF throws InvalidOperationException.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Escape sets DialogResult to false, so the caller of ShowDialog can tell it apart from
        /// OK. The key is still passed to the base handler.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                DialogResult = false;
                Close();
            }
            base.OnKeyDown(e);
        }

        private void hpHyperlink_Click(object sender, RoutedEventArgs e)
        {
            // UseShellExecute must be true on .NET (Core), where it defaults to false, for a URL
            // to open in the default browser.
            Process.Start(new ProcessStartInfo{UseShellExecute = true, FileName = hpHyperlink.NavigateUri.AbsoluteUri});
        }
    }
}
