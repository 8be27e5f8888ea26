using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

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

        public MainWindow()
        {
            InitializeComponent();
            Title = aplTitle;
            SetupLocalization();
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
            }
            catch (Exception)
            {
            }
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
