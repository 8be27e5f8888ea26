using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;

namespace FileTimeChanger
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        // ストア版（WindowsAppsフォルダ配下から実行）かどうか
        public static bool isStoreAplFlg = AppContext.BaseDirectory
            .Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
            .Contains("WindowsApps", StringComparer.OrdinalIgnoreCase);
        public static string? licenseKey;
        public static string computerName = Environment.MachineName;
        public static string userName = Environment.UserName;
        public static string aplTitle = Assembly.GetExecutingAssembly().GetName().Name!;

        public ObservableCollection<FileSystemItem> RootItems { get; } = new ObservableCollection<FileSystemItem>();
        public ObservableCollection<FileItem> FileItems { get; } = new ObservableCollection<FileItem>();

        // 切断中のネットワークドライブのツリーアイテム
        private readonly HashSet<FileSystemItem> _disconnectedDrives = new HashSet<FileSystemItem>();
        private string? _currentPath;

        // 日時の表示形式
        private const string DateFormat = "yyyy/MM/dd HH:mm:ss";
        // 選択中の先頭アイテムがExif付きJPEGかどうかと、表示中の撮影日時
        private bool _hasDateTaken;
        private DateTime? _shownDateTaken;
        private bool _isTrialExpired;

        // ライセンス情報を保存するレジストリキー
        private static string RegistryKeyPath => $@"Software\{aplTitle}";

        public MainWindow()
        {
            InitializeComponent();
            Title = aplTitle;
            SetupLocalization();
            LoadLicenseState();
            ApplyTrialState();
            DataContext = this;
            LoadRootItems();
        }

        private void SetupLocalization()
        {
            try
            {
                AddressLabel.Text = LocalizationHelper.UI.Address;
                RefreshButton.Content = LocalizationHelper.UI.Refresh;
                NameColumn.Header = LocalizationHelper.UI.Name;
                DateModifiedColumn.Header = LocalizationHelper.UI.DateModified;
                TypeColumn.Header = LocalizationHelper.UI.Type;
                SizeColumn.Header = LocalizationHelper.UI.Size;
                CreatedLabel.Text = LocalizationHelper.UI.Created;
                ModifiedLabel.Text = LocalizationHelper.UI.Modified;
                AccessedLabel.Text = LocalizationHelper.UI.Accessed;
                DateTakenLabel.Text = LocalizationHelper.UI.DateTaken;
                UpdateButton.Content = LocalizationHelper.UI.Update;
                MoreOptionsButton.Content = LocalizationHelper.UI.MoreOptions;
                LicenseRegistrationMenuItem.Header = LocalizationHelper.UI.LicenseRegistration;
                AboutMenuItem.Header = LocalizationHelper.UI.About;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 保存されたライセンスキーと初回起動日を読み込む
        /// </summary>
        private void LoadLicenseState()
        {
            DateTime? firstRunDate = null;
            try
            {
                using var key = Registry.CurrentUser.CreateSubKey(RegistryKeyPath);
                var storedKey = key.GetValue("LicenseKey") as string;
                if (!string.IsNullOrEmpty(storedKey) && LicenseRegistrationWindow.ValidateLicenseKey(storedKey))
                {
                    licenseKey = storedKey;
                }

                // 初回起動時は起動日を記録
                var storedDate = key.GetValue("FirstRunDate");
                if (storedDate == null)
                {
                    storedDate = DateTime.Now.ToString("o", CultureInfo.InvariantCulture);
                    key.SetValue("FirstRunDate", storedDate);
                }
                if (storedDate is string text && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var date))
                {
                    firstRunDate = date;
                }
            }
            catch (Exception)
            {
            }

            // 初回起動日が読めない、または未来の日付の場合も期限切れとする
            var now = DateTime.Now;
            _isTrialExpired = firstRunDate == null || firstRunDate > now || now > firstRunDate.Value.AddDays(30);
        }

        /// <summary>
        /// 未登録で試用期間切れの場合は更新日時以外を編集不可にする
        /// </summary>
        private void ApplyTrialState()
        {
            var restricted = string.IsNullOrEmpty(licenseKey) && _isTrialExpired;
            CreatedTextBox.IsEnabled = !restricted;
            AccessedTextBox.IsEnabled = !restricted;
            DateTakenTextBox.IsEnabled = !restricted && _hasDateTaken;
        }

        private void LoadRootItems()
        {
            try
            {
                // クイックアクセス
                var quickAccess = new FileSystemItem { Name = LocalizationHelper.UI.QuickAccess, IsQuickAccessItem = true, IsExpanded = true };
                var userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                foreach (var path in new[]
                {
                    Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    string.IsNullOrEmpty(userProfile) ? string.Empty : Path.Combine(userProfile, "Downloads"),
                    Environment.GetFolderPath(Environment.SpecialFolder.MyPictures),
                    Environment.GetFolderPath(Environment.SpecialFolder.MyMusic),
                    Environment.GetFolderPath(Environment.SpecialFolder.MyVideos)
                })
                {
                    if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
                    {
                        quickAccess.Children.Add(new FileSystemItem
                        {
                            Name = Path.GetFileName(path),
                            FullPath = path,
                            IsDirectory = true,
                            Icon = SystemIconHelper.GetDirectoryIcon(path)
                        });
                    }
                }
                RootItems.Add(quickAccess);

                // PC（ローカルドライブとネットワークドライブ）
                var pc = new FileSystemItem { Name = LocalizationHelper.UI.PC, FullPath = "PC", IsExpanded = true };
                foreach (var drive in DriveInfo.GetDrives().Where(d => d.IsReady && d.DriveType != DriveType.Network))
                {
                    var label = string.IsNullOrEmpty(drive.VolumeLabel) ? GetDriveTypeName(drive.DriveType) : drive.VolumeLabel;
                    pc.Children.Add(new FileSystemItem
                    {
                        Name = $"{label} ({drive.Name.TrimEnd('\\')})",
                        FullPath = drive.RootDirectory.FullName,
                        IsDirectory = true,
                        Icon = SystemIconHelper.GetDirectoryIcon(drive.RootDirectory.FullName)
                    });
                }
                foreach (var networkDrive in NetworkDriveHelper.GetAllNetworkDrives())
                {
                    var item = new FileSystemItem
                    {
                        Name = networkDrive.DisplayName,
                        FullPath = networkDrive.DriveLetter + "\\",
                        IsDirectory = true,
                        Icon = SystemIconHelper.GetDirectoryIcon(networkDrive.DriveLetter + "\\")
                    };
                    if (!networkDrive.IsConnected)
                    {
                        _disconnectedDrives.Add(item);
                    }
                    pc.Children.Add(item);
                }
                RootItems.Add(pc);
            }
            catch (Exception ex)
            {
                StatusTextBlock.Text = LocalizationHelper.ErrorMessages.InfoRetrievalError(ex.Message);
            }
        }

        private static string GetDriveTypeName(DriveType driveType)
        {
            return driveType switch
            {
                DriveType.Fixed => LocalizationHelper.DriveTypes.LocalDisk,
                DriveType.Removable => LocalizationHelper.DriveTypes.RemovableDisk,
                DriveType.CDRom => LocalizationHelper.DriveTypes.DVDDrive,
                DriveType.Network => LocalizationHelper.DriveTypes.NetworkDrive,
                DriveType.Ram => LocalizationHelper.DriveTypes.RAMDisk,
                _ => LocalizationHelper.DriveTypes.Disk
            };
        }

        /// <summary>
        /// フォルダの内容を一覧に表示（フォルダ、ファイルの順に名前順）
        /// </summary>
        private void LoadDirectory(string path)
        {
            _currentPath = path;
            AddressTextBox.Text = path;
            FileItems.Clear();
            StatusTextBlock.Text = string.Empty;

            try
            {
                var dirInfo = new DirectoryInfo(path);
                var directories = dirInfo.GetDirectories()
                    .Where(d => !d.Attributes.HasFlag(FileAttributes.System))
                    .OrderBy(d => d.Name);
                var files = dirInfo.GetFiles()
                    .Where(f => !f.Attributes.HasFlag(FileAttributes.System))
                    .OrderBy(f => f.Name);

                foreach (var info in directories.Cast<FileSystemInfo>().Concat(files))
                {
                    var isDirectory = info is DirectoryInfo;
                    FileItems.Add(new FileItem
                    {
                        Name = info.Name,
                        FullPath = info.FullName,
                        IsDirectory = isDirectory,
                        IsHidden = info.Attributes.HasFlag(FileAttributes.Hidden),
                        Attributes = info.Attributes,
                        Modified = info.LastWriteTime,
                        Size = info is FileInfo file ? LocalizationHelper.FormatFileSize(file.Length) : string.Empty,
                        Icon = isDirectory ? SystemIconHelper.GetDirectoryIcon(info.FullName) : SystemIconHelper.GetFileIcon(info.FullName)
                    });
                }
            }
            catch (Exception ex)
            {
                StatusTextBlock.Text = LocalizationHelper.ErrorMessages.InfoRetrievalError(ex.Message);
            }
        }

        private void FileListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowSelectedItemDates();
        }

        /// <summary>
        /// 選択中の先頭アイテムの日時を表示
        /// </summary>
        private void ShowSelectedItemDates()
        {
            var selectedItems = FileListView.SelectedItems.Cast<FileItem>().ToList();
            CreatedTextBox.Text = ModifiedTextBox.Text = AccessedTextBox.Text = DateTakenTextBox.Text = string.Empty;
            StatusTextBlock.Text = string.Empty;
            _hasDateTaken = false;
            _shownDateTaken = null;

            try
            {
                if (selectedItems.Count > 0)
                {
                    var item = selectedItems[0];
                    FileSystemInfo info = item.IsDirectory ? new DirectoryInfo(item.FullPath) : new FileInfo(item.FullPath);
                    if (!info.Exists)
                    {
                        StatusTextBlock.Text = LocalizationHelper.ErrorMessages.FileOrFolderNotFound;
                    }
                    else
                    {
                        CreatedTextBox.Text = info.CreationTime.ToString(DateFormat, CultureInfo.InvariantCulture);
                        ModifiedTextBox.Text = info.LastWriteTime.ToString(DateFormat, CultureInfo.InvariantCulture);
                        AccessedTextBox.Text = info.LastAccessTime.ToString(DateFormat, CultureInfo.InvariantCulture);

                        if (!item.IsDirectory && ExifHelper.IsJpegWithExif(item.FullPath))
                        {
                            _hasDateTaken = true;
                            _shownDateTaken = ExifHelper.GetDateTimeOriginal(item.FullPath);
                            DateTakenTextBox.Text = _shownDateTaken?.ToString(DateFormat, CultureInfo.InvariantCulture) ?? string.Empty;
                        }

                        if (selectedItems.Count > 1)
                        {
                            StatusTextBlock.Text = LocalizationHelper.ErrorMessages.MultipleItemsSelected(selectedItems.Count);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                StatusTextBlock.Text = LocalizationHelper.ErrorMessages.InfoRetrievalError(ex.Message);
            }

            ApplyTrialState();
        }

        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            var selectedItems = FileListView.SelectedItems.Cast<FileItem>().ToList();
            if (selectedItems.Count == 0)
            {
                MessageBox.Show(LocalizationHelper.ErrorMessages.NoFileSelected, aplTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            try
            {
                // 無効な入力欄は適用しない
                DateTime? created = CreatedTextBox.IsEnabled ? ParseDate(CreatedTextBox.Text) : null;
                DateTime modified = ParseDate(ModifiedTextBox.Text);
                DateTime? accessed = AccessedTextBox.IsEnabled ? ParseDate(AccessedTextBox.Text) : null;
                DateTime? dateTaken = DateTakenTextBox.IsEnabled && !string.IsNullOrWhiteSpace(DateTakenTextBox.Text) ? ParseDate(DateTakenTextBox.Text) : null;
                string? exifError = null;

                foreach (var item in selectedItems)
                {
                    // Exifの撮影日時（ファイルを書き換えるため最初に行う）
                    if (dateTaken.HasValue && dateTaken != _shownDateTaken && ExifHelper.IsJpegWithExif(item.FullPath)
                        && !ExifHelper.UpdateDateTimeOriginal(item.FullPath, dateTaken.Value))
                    {
                        exifError = LocalizationHelper.ErrorMessages.DateUpdateError(item.Name);
                    }

                    if (item.IsDirectory)
                    {
                        if (created.HasValue)
                        {
                            Directory.SetCreationTime(item.FullPath, created.Value);
                        }
                        Directory.SetLastWriteTime(item.FullPath, modified);
                    }
                    else
                    {
                        if (created.HasValue)
                        {
                            File.SetCreationTime(item.FullPath, created.Value);
                        }
                        File.SetLastWriteTime(item.FullPath, modified);
                    }

                    // アクセス日時は最後に設定
                    if (accessed.HasValue)
                    {
                        Win32FileTimeHelper.SetAccessTimeWithFallback(item.FullPath, accessed.Value);
                    }
                }

                // 選択を保ったまま一覧を更新
                var selectedPaths = selectedItems.Select(i => i.FullPath).ToList();
                if (_currentPath != null)
                {
                    LoadDirectory(_currentPath);
                }
                foreach (var item in FileItems.Where(i => selectedPaths.Contains(i.FullPath)).ToList())
                {
                    FileListView.SelectedItems.Add(item);
                }
                StatusTextBlock.Text = exifError ?? LocalizationHelper.ErrorMessages.DateUpdateSuccess;
            }
            catch (Exception ex)
            {
                MessageBox.Show(LocalizationHelper.ErrorMessages.DateTimeUpdateError(ex.Message),
                                LocalizationHelper.ErrorMessages.DateTimeUpdateErrorTitle,
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
            }
        }

        private static DateTime ParseDate(string text)
        {
            return DateTime.Parse(text, CultureInfo.InvariantCulture);
        }

        private void MoreOptionsButton_Click(object sender, RoutedEventArgs e)
        {
            MoreOptionsButton.ContextMenu.PlacementTarget = MoreOptionsButton;
            MoreOptionsButton.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            MoreOptionsButton.ContextMenu.IsOpen = true;
        }

        private void LicenseRegistrationMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var window = new LicenseRegistrationWindow { Owner = this };
                if (window.ShowDialog() == true && window.IsRegistered)
                {
                    // 登録されたライセンスキーを保存
                    using var key = Registry.CurrentUser.CreateSubKey(RegistryKeyPath);
                    key.SetValue("LicenseKey", licenseKey ?? string.Empty);
                    ApplyTrialState();
                }
            }
            catch (Exception)
            {
            }
        }

        private void AboutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                new AboutWindow { Owner = this }.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        private void FolderTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                if (e.NewValue is not FileSystemItem item || !item.IsDirectory || string.IsNullOrEmpty(item.FullPath))
                {
                    return;
                }

                if (_disconnectedDrives.Contains(item))
                {
                    MessageBox.Show(LocalizationHelper.ErrorMessages.NetworkDriveDisconnected(item.Name),
                                    LocalizationHelper.ErrorMessages.NetworkDrive,
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Warning);
                    return;
                }

                LoadDirectory(item.FullPath);
            }
            catch (Exception)
            {
            }
        }

        private void AddressTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
            {
                return;
            }

            try
            {
                var path = AddressTextBox.Text.Trim();
                if (Directory.Exists(path))
                {
                    LoadDirectory(path);
                }
                else
                {
                    MessageBox.Show(LocalizationHelper.ErrorMessages.PathNotFound(path),
                                    LocalizationHelper.ErrorMessages.PathError,
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Warning);
                }
                e.Handled = true;
            }
            catch (Exception)
            {
            }
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            if (_currentPath != null)
            {
                LoadDirectory(_currentPath);
            }
        }

        private void FileListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if ((sender as ListViewItem)?.DataContext is not FileItem item)
            {
                return;
            }

            if (item.IsDirectory)
            {
                LoadDirectory(item.FullPath);
                return;
            }

            try
            {
                // 関連付けられたプログラムで開く
                Process.Start(new ProcessStartInfo { FileName = item.FullPath, UseShellExecute = true });
            }
            catch (Exception ex)
            {
                MessageBox.Show(LocalizationHelper.ErrorMessages.CannotOpenFile(ex.Message),
                                LocalizationHelper.ErrorMessages.Error,
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
            }
        }
    }
}
