/*
 * Main window of a file-timestamp editor. It fills a folder tree (quick-access folders, local and
 * network drives), lists the chosen folder's contents, and shows the first selected item's
 * creation, modification and access times plus the Exif date taken for JPEGs. Edited values are
 * written back to every selected item. The window also copies, moves, deletes to the recycle bin
 * and renames items. A license key and first-run date kept under the current user's registry key
 * decide whether trial limits disable some date fields. The current folder path, the selection and
 * the trial flags are shared state that most handlers read and then refresh through LoadDirectory
 * and ApplyTrialState.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;

namespace FileTimeChanger
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        // SHFileOperation用の構造体
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct SHFILEOPSTRUCT
        {
            /// <summary>
            /// The fields must stay in this order and with these types, because the struct is
            /// passed by reference to SHFileOperation and sequential layout maps each field onto
            /// the native structure.
            /// </summary>
            public IntPtr hwnd;
            public uint wFunc;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pFrom;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string? pTo;
            public ushort fFlags;
            /// <summary>
            /// A C# bool field is marshalled as a four-byte Win32 BOOL by default, which matches
            /// the native field width.
            /// </summary>
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string? lpszProgressTitle;
        }

        // PInvoke宣言
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);

        /// <summary>
        /// Together with FOF_ALLOWUNDO, this delete operation sends items to the recycle bin rather
        /// than erasing them.
        /// </summary>
        private const uint FO_DELETE = 0x0003;
        /// <summary>
        /// Suppresses the shell's own confirmation prompt, because DeleteMenuItem_Click has already
        /// asked the user.
        /// </summary>
        private const ushort FOF_NOCONFIRMATION = 0x0010;
        private const ushort FOF_ALLOWUNDO = 0x0040; // ごみ箱へ移動

        // ストア版（WindowsAppsフォルダ配下から実行）かどうか
        public static bool isStoreAplFlg = AppContext.BaseDirectory
            .Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
            .Contains("WindowsApps", StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds a key only after it has passed LicenseRegistrationWindow.ValidateLicenseKey at
        /// startup. ApplyTrialState treats null or empty as unregistered.
        /// </summary>
        public static string? licenseKey;
        public static string computerName = Environment.MachineName;
        public static string userName = Environment.UserName;
        /// <summary>
        /// The assembly name serves as the window title, the message box caption and the registry
        /// subkey name.
        /// </summary>
        public static string aplTitle = Assembly.GetExecutingAssembly().GetName().Name!;

        /// <summary>
        /// RootItems feeds the folder tree and FileItems feeds the file list, both through the
        /// DataContext set in the constructor.
        /// </summary>
        public ObservableCollection<FileSystemItem> RootItems { get; } = new ObservableCollection<FileSystemItem>();
        public ObservableCollection<FileItem> FileItems { get; } = new ObservableCollection<FileItem>();

        // 切断中のネットワークドライブのツリーアイテム
        private readonly HashSet<FileSystemItem> _disconnectedDrives = new HashSet<FileSystemItem>();
        /// <summary>
        /// The folder shown in the list. It is set before loading, so it keeps the path even when
        /// loading fails, and refresh, paste, delete and rename reload from it.
        /// </summary>
        private string? _currentPath;

        // 日時の表示形式
        private const string DateFormat = "yyyy/MM/dd HH:mm:ss";
        // 選択中の先頭アイテムがExif付きJPEGかどうかと、表示中の撮影日時
        private bool _hasDateTaken;
        /// <summary>
        /// The date taken displayed for the first selected item. UpdateButton_Click compares
        /// against it so that unchanged Exif dates are not rewritten.
        /// </summary>
        private DateTime? _shownDateTaken;
        /// <summary>
        /// True when the first-run date is missing, unreadable, in the future or more than 30 days
        /// old.
        /// </summary>
        private bool _isTrialExpired;

        /// <summary>
        /// Holds the copied or cut items between the Copy/Cut and Paste menu actions, together with
        /// the cut flag.
        /// </summary>
        private readonly ClipboardData _clipboard = new ClipboardData();
        // コンテキストメニューを開いたツリーアイテム
        private FileSystemItem? _contextTreeItem;

        // 一覧で選択中のアイテム
        private List<FileItem> SelectedFileItems => FileListView.SelectedItems.Cast<FileItem>().ToList();

        // ライセンス情報を保存するレジストリキー
        private static string RegistryKeyPath => $@"Software\{aplTitle}";

        /// <summary>
        /// The calls run in this order: labels are localized, then the license state sets
        /// _isTrialExpired before ApplyTrialState reads it, and finally the tree is filled.
        /// </summary>
        public MainWindow()
        {
            // Must run first, because every later step touches named XAML controls.
            InitializeComponent();
            Title = aplTitle;
            SetupLocalization();
            LoadLicenseState();
            ApplyTrialState();
            DataContext = this;
            LoadRootItems();
        }

        /// <summary>
        /// Assigns localized text to each labelled control. If one assignment throws, the remaining
        /// ones are skipped and keep their XAML text, but the window still opens.
        /// </summary>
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
                CopyMenuItem.Header = LocalizationHelper.UI.Copy;
                CutMenuItem.Header = LocalizationHelper.UI.Cut;
                PasteMenuItem.Header = LocalizationHelper.UI.Paste;
                DeleteMenuItem.Header = LocalizationHelper.UI.Delete;
                RenameMenuItem.Header = TreeRenameMenuItem.Header = LocalizationHelper.UI.Rename;
                PropertiesMenuItem.Header = TreePropertiesMenuItem.Header = LocalizationHelper.UI.Properties;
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
                // CreateSubKey opens the key, or creates it on first run, so the reads below do
                // not need a null check.
                using var key = Registry.CurrentUser.CreateSubKey(RegistryKeyPath);
                var storedKey = key.GetValue("LicenseKey") as string;
                // A stored key is checked again on every start and is ignored when it no longer
                // validates.
                if (!string.IsNullOrEmpty(storedKey) && LicenseRegistrationWindow.ValidateLicenseKey(storedKey))
                {
                    licenseKey = storedKey;
                }

                // 初回起動時は起動日を記録
                var storedDate = key.GetValue("FirstRunDate");
                if (storedDate == null)
                {
                    // The round-trip "o" format keeps the date's kind and full precision so that
                    // TryParse with RoundtripKind reads back the same value.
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
            // Any registry or parse failure leaves firstRunDate null, which counts as expired. For
            // example, a first run on the 1st stays in trial through the 31st at the same time of
            // day, and a first-run date later than now (a clock set back) also expires.
            _isTrialExpired = firstRunDate == null || firstRunDate > now || now > firstRunDate.Value.AddDays(30);
        }

        /// <summary>
        /// 未登録で試用期間切れの場合は更新日時以外を編集不可にする
        /// </summary>
        private void ApplyTrialState()
        {
            // Restriction applies only when no license key is held and the trial has expired. The
            // modified-time box is never disabled here.
            var restricted = string.IsNullOrEmpty(licenseKey) && _isTrialExpired;
            CreatedTextBox.IsEnabled = !restricted;
            AccessedTextBox.IsEnabled = !restricted;
            // The date-taken box also needs the first selected item to be a JPEG with Exif, so it
            // stays disabled for folders and other files even when licensed.
            DateTakenTextBox.IsEnabled = !restricted && _hasDateTaken;
        }

        /// <summary>
        /// Builds two root nodes: Quick Access, holding the user's standard folders that exist, and
        /// PC, holding ready local drives followed by every mapped network drive. If an exception
        /// occurs after Quick Access is added, PC is left out and the error appears in the status
        /// bar.
        /// </summary>
        private void LoadRootItems()
        {
            try
            {
                // クイックアクセス
                var quickAccess = new FileSystemItem { Name = LocalizationHelper.UI.QuickAccess, IsQuickAccessItem = true, IsExpanded = true };
                // Downloads has no SpecialFolder value, so its path is built from the user
                // profile. An empty profile yields an empty string, which the existence check
                // below skips.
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
                // IsReady skips drives such as empty optical drives. Network drives are excluded
                // here because NetworkDriveHelper lists them below, including disconnected ones.
                foreach (var drive in DriveInfo.GetDrives().Where(d => d.IsReady && d.DriveType != DriveType.Network))
                {
                    // A drive without a volume label is named by its type. For a fixed drive "C:\"
                    // with no label the node reads as the localized local-disk name followed by "
                    // (C:)".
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
                    var root = networkDrive.DriveLetter + "\\";
                    var item = new FileSystemItem
                    {
                        Name = networkDrive.DisplayName,
                        FullPath = root,
                        IsDirectory = true,
                        Icon = SystemIconHelper.GetDirectoryIcon(root)
                    };
                    // Disconnected drives stay visible in the tree but are remembered, so that
                    // selecting one shows a warning instead of trying to list it.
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

        /// <summary>
        /// Maps a drive type to its localized name, with a generic disk name for types not listed,
        /// such as Unknown or NoRootDirectory.
        /// </summary>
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
            // The list is cleared before reading, so a failure such as access denied leaves an
            // empty list with the error in the status bar.
            _currentPath = path;
            AddressTextBox.Text = path;
            FileItems.Clear();
            StatusTextBlock.Text = string.Empty;

            try
            {
                var dirInfo = new DirectoryInfo(path);
                // Entries with the System attribute are hidden from the list. Hidden entries are
                // kept but flagged through IsHidden.
                var directories = dirInfo.GetDirectories()
                    .Where(d => !d.Attributes.HasFlag(FileAttributes.System))
                    .OrderBy(d => d.Name);
                var files = dirInfo.GetFiles()
                    .Where(f => !f.Attributes.HasFlag(FileAttributes.System))
                    .OrderBy(f => f.Name);

                // Folders come first and files after them, each group sorted by name with the
                // default string comparison.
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
            // Each call takes a fresh snapshot of the selection, so later changes to the ListView
            // do not affect this list.
            var selectedItems = SelectedFileItems;
            // Every field and flag is cleared first, so nothing from the previous selection stays
            // on screen when the new item fails or has no date taken.
            CreatedTextBox.Text = ModifiedTextBox.Text = AccessedTextBox.Text = DateTakenTextBox.Text = string.Empty;
            StatusTextBlock.Text = string.Empty;
            _hasDateTaken = false;
            _shownDateTaken = null;

            try
            {
                if (selectedItems.Count > 0)
                {
                    // Only the first selected item's dates are shown. With several items selected,
                    // the status bar reports the count, and an update applies these values to all
                    // of them.
                    var item = selectedItems[0];
                    FileSystemInfo info = item.IsDirectory ? new DirectoryInfo(item.FullPath) : new FileInfo(item.FullPath);
                    // The entry may have been removed since the list was loaded, so its existence
                    // is checked again before reading its times.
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
                            // The result can be null when the Exif block has no original date. The
                            // box is then empty but still enabled, because _hasDateTaken is true.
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

            // Runs after _hasDateTaken is set, so the date-taken box follows the new selection
            // together with the trial restriction.
            ApplyTrialState();
        }

        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            var selectedItems = SelectedFileItems;
            if (selectedItems.Count == 0)
            {
                MessageBox.Show(LocalizationHelper.ErrorMessages.NoFileSelected, aplTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // All text is parsed before any file is touched. A bad date throws FormatException,
            // which the catch below shows, and nothing is written.
            try
            {
                // 無効な入力欄は適用しない
                DateTime? created = CreatedTextBox.IsEnabled ? ParseDate(CreatedTextBox.Text) : null;
                DateTime modified = ParseDate(ModifiedTextBox.Text);
                DateTime? accessed = AccessedTextBox.IsEnabled ? ParseDate(AccessedTextBox.Text) : null;
                // An empty date-taken box means no change. A non-empty box is applied only when
                // its value differs from the one shown for the first item.
                DateTime? dateTaken = DateTakenTextBox.IsEnabled && !string.IsNullOrWhiteSpace(DateTakenTextBox.Text) ? ParseDate(DateTakenTextBox.Text) : null;
                string? exifError = null;

                // Each item gets the same values. An Exif failure is recorded and the loop goes
                // on, so only the last failing item's name reaches the status bar.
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
                        // Setting the other times, or rewriting Exif, can update the access time,
                        // so it is set last to keep the user's value.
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
                    // Adding to SelectedItems raises SelectionChanged, so the date boxes are
                    // refilled from the freshly written values.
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

        /// <summary>
        /// Uses the invariant culture so that the "yyyy/MM/dd HH:mm:ss" text written by
        /// ShowSelectedItemDates parses back the same way on any locale. Invalid text throws.
        /// </summary>
        private static DateTime ParseDate(string text)
        {
            return DateTime.Parse(text, CultureInfo.InvariantCulture);
        }

        private void MoreOptionsButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the button's own context menu below it on a normal click.
            MoreOptionsButton.ContextMenu.PlacementTarget = MoreOptionsButton;
            MoreOptionsButton.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            MoreOptionsButton.ContextMenu.IsOpen = true;
        }

        private void LicenseRegistrationMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var window = new LicenseRegistrationWindow { Owner = this };
                // The key is saved only when the dialog returns true and reports a registration.
                if (window.ShowDialog() == true && window.IsRegistered)
                {
                    // 登録されたライセンスキーを保存
                    using var key = Registry.CurrentUser.CreateSubKey(RegistryKeyPath);
                    // Saves whatever the static licenseKey holds at this point, or an empty string
                    // when it is null. ApplyTrialState then re-enables fields if a key is present.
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

        private void CopyMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SetClipboard(false);
        }

        private void CutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SetClipboard(true);
        }

        /// <summary>
        /// Stores a snapshot of the current selection with the cut flag. A failure is reported as a
        /// move or copy error to match the action.
        /// </summary>
        private void SetClipboard(bool isCut)
        {
            try
            {
                _clipboard.SetData(SelectedFileItems, isCut);
            }
            catch (Exception ex)
            {
                ShowErrorMessage(isCut ? LocalizationHelper.ErrorMessages.MoveError(ex.Message) : LocalizationHelper.ErrorMessages.CopyError(ex.Message));
            }
        }

        private void PasteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens without a current folder or valid clipboard data.
            if (_currentPath == null || !_clipboard.HasValidData())
            {
                return;
            }

            // The flag is read once before the loop so that every item is handled the same way.
            var isCut = _clipboard.IsCut;
            try
            {
                foreach (var item in _clipboard.GetData())
                {
                    // Items keep their own names in the current folder. For example, "D:\a\x.txt"
                    // pasted into "E:\b" goes to "E:\b\x.txt".
                    var destination = Path.Combine(_currentPath, item.Name);
                    // 同じ場所への貼り付けは何もしない
                    if (string.Equals(item.FullPath, destination, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    var exists = item.IsDirectory ? Directory.Exists(destination) : File.Exists(destination);
                    // An existing target is replaced only after the user answers Yes. Otherwise
                    // that item is skipped.
                    if (exists && MessageBox.Show(LocalizationHelper.ErrorMessages.FileExists(item.Name),
                                                  LocalizationHelper.ErrorMessages.FileExistsTitle,
                                                  MessageBoxButton.YesNo,
                                                  MessageBoxImage.Question) != MessageBoxResult.Yes)
                    {
                        continue;
                    }

                    try
                    {
                        if (!item.IsDirectory)
                        {
                            if (isCut)
                            {
                                // Overwrite is true because an existing target has already been
                                // confirmed above.
                                File.Move(item.FullPath, destination, true);
                            }
                            else
                            {
                                File.Copy(item.FullPath, destination, true);
                            }
                        }
                        else if (isCut && !exists && string.Equals(Path.GetPathRoot(item.FullPath), Path.GetPathRoot(destination), StringComparison.OrdinalIgnoreCase))
                        {
                            Directory.Move(item.FullPath, destination);
                        }
                        else
                        {
                            // 別ドライブへの移動や上書きはコピーしてから元を削除
                            CopyDirectory(item.FullPath, destination);
                            if (isCut)
                            {
                                // The source is deleted only after CopyDirectory returned without
                                // throwing, so a failed copy leaves the source in place.
                                Directory.Delete(item.FullPath, true);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ShowErrorMessage(isCut ? LocalizationHelper.ErrorMessages.MoveError(ex.Message) : LocalizationHelper.ErrorMessages.CopyError(ex.Message));
                    }
                }

                if (isCut)
                {
                    // After a cut the clipboard is cleared even if some items failed, so the same
                    // sources cannot be pasted again.
                    _clipboard.Clear();
                }
            }
            catch (Exception ex)
            {
                ShowErrorMessage(LocalizationHelper.ErrorMessages.PasteError(ex.Message));
            }

            // The list is always reloaded, after success or failure, to show the folder's real
            // contents.
            LoadDirectory(_currentPath);
        }

        /// <summary>
        /// フォルダを中身ごとコピー（既存のファイルは上書き）
        /// </summary>
        private static void CopyDirectory(string source, string destination)
        {
            // Files and subfolders are merged into an existing destination. Same-named files are
            // overwritten, and other files already there are kept.
            Directory.CreateDirectory(destination);
            foreach (var file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(destination, Path.GetFileName(file)), true);
            }
            foreach (var directory in Directory.GetDirectories(source))
            {
                // Recurses into each subfolder, recreating the tree under the destination.
                CopyDirectory(directory, Path.Combine(destination, Path.GetFileName(directory)));
            }
        }

        private void DeleteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var selectedItems = SelectedFileItems;
            // Deleting needs a selection, a current folder and a Yes to the app's own
            // confirmation.
            if (selectedItems.Count == 0 || _currentPath == null
                || MessageBox.Show(LocalizationHelper.ErrorMessages.DeleteConfirmation(selectedItems.Count),
                                   LocalizationHelper.ErrorMessages.DeleteConfirmationTitle,
                                   MessageBoxButton.YesNo,
                                   MessageBoxImage.Warning) != MessageBoxResult.Yes)
            {
                return;
            }

            try
            {
                // ごみ箱へ移動（パスはnull区切り、末尾は二重のnull）
                var fileOp = new SHFILEOPSTRUCT
                {
                    hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle,
                    wFunc = FO_DELETE,
                    pFrom = string.Join("\0", selectedItems.Select(i => i.FullPath)) + "\0",
                    fFlags = FOF_ALLOWUNDO | FOF_NOCONFIRMATION
                };
                var result = SHFileOperation(ref fileOp);
                // A non-zero result from SHFileOperation is turned into an exception so it goes
                // through the same error message as other failures, with the code in hex.
                if (result != 0)
                {
                    throw new IOException($"SHFileOperation: 0x{result:X}");
                }
            }
            catch (Exception ex)
            {
                ShowErrorMessage(LocalizationHelper.ErrorMessages.DeleteError(ex.Message));
            }

            LoadDirectory(_currentPath);
        }

        private void RenameMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (FileListView.SelectedItem is FileItem item)
            {
                // Switches the selected item's name into an editable text box.
                // RenameTextBox_IsVisibleChanged then focuses it, and EndRename applies the
                // change.
                item.IsInEditMode = true;
            }
        }

        private void PropertiesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            PropertyDialogHelper.ShowMultiplePropertiesDialog(SelectedFileItems.Select(i => i.FullPath).ToList(), this);
        }

        private void FolderTreeView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Records the node under the mouse for the tree menu items. Clicks on areas without a
            // FileSystemItem, or on nodes without a path such as Quick Access, suppress the menu.
            _contextTreeItem = (e.OriginalSource as FrameworkElement)?.DataContext as FileSystemItem;
            if (_contextTreeItem == null || string.IsNullOrEmpty(_contextTreeItem.FullPath))
            {
                // ツリーアイテム以外ではメニューを表示しない
                e.Handled = true;
                return;
            }

            // Rename is offered only for directory nodes, and Properties only where
            // PropertyDialogHelper says a dialog is available for that path.
            TreeRenameMenuItem.IsEnabled = _contextTreeItem.IsDirectory;
            TreePropertiesMenuItem.IsEnabled = PropertyDialogHelper.IsPropertiesDialogAvailable(_contextTreeItem.FullPath);
        }

        private void TreeRenameMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (_contextTreeItem != null)
            {
                _contextTreeItem.IsInEditMode = true;
            }
        }

        private void TreePropertiesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (_contextTreeItem != null)
            {
                PropertyDialogHelper.ShowPropertiesDialog(_contextTreeItem.FullPath, this);
            }
        }

        private void RenameTextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is TextBox textBox && textBox.IsVisible)
            {
                // 編集開始時は現在の名前を全選択
                textBox.Text = textBox.DataContext is FileItem fileItem ? fileItem.Name : (textBox.DataContext as FileSystemItem)?.Name;
                // Focus and select-all are queued at Input priority so they run after the
                // visibility change has been processed and the box can take focus.
                textBox.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                {
                    textBox.Focus();
                    textBox.SelectAll();
                }));
            }
        }

        private void RenameTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter commits the new name and Escape cancels it. Both end editing, and other keys
            // go to the text box.
            if (e.Key == Key.Enter || e.Key == Key.Escape)
            {
                EndRename((TextBox)sender, e.Key == Key.Enter);
                e.Handled = true;
            }
        }

        private void RenameTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the box commits as well. After Enter, the edit flag is already off, so this
            // second call returns without doing anything.
            EndRename((TextBox)sender, true);
        }

        /// <summary>
        /// 名前の編集を終了し、確定時はディスク上で名前を変更
        /// </summary>
        private void EndRename(TextBox textBox, bool commit)
        {
            var fileItem = textBox.DataContext as FileItem;
            var treeItem = textBox.DataContext as FileSystemItem;
            // Returns unless the list item or tree node is still editing. This guard stops a
            // second commit after EndRename has already run once.
            if (fileItem?.IsInEditMode != true && treeItem?.IsInEditMode != true)
            {
                return;
            }

            // 先に編集モードを終了（LostFocusでの再実行を防ぐ）
            if (fileItem != null)
            {
                fileItem.IsInEditMode = false;
            }
            if (treeItem != null)
            {
                treeItem.IsInEditMode = false;
            }

            // The guard above ensures at least one of the two is non-null, so the fallback to
            // treeItem is reached only when treeItem is set.
            var oldName = fileItem?.Name ?? treeItem!.Name;
            var oldPath = fileItem?.FullPath ?? treeItem!.FullPath;
            var newName = textBox.Text.Trim();
            // Cancel, an empty name after trimming, or an unchanged name leave the disk alone.
            if (!commit || newName.Length == 0 || newName == oldName)
            {
                return;
            }

            try
            {
                // The new name goes in the same parent folder. For example, "C:\a\old.txt" renamed
                // to "new.txt" becomes "C:\a\new.txt".
                var newPath = Path.Combine(Path.GetDirectoryName(oldPath)!, newName);
                if (fileItem?.IsDirectory ?? treeItem!.IsDirectory)
                {
                    Directory.Move(oldPath, newPath);
                }
                else
                {
                    File.Move(oldPath, newPath);
                }

                if (treeItem != null)
                {
                    // 新しい名前とパスでツリーのノードを作り直す
                    ReplaceTreeItem(RootItems, treeItem, new FileSystemItem { Name = newName, FullPath = newPath, IsDirectory = true, IsHidden = treeItem.IsHidden, Icon = treeItem.Icon });
                    // If the renamed folder is the one listed, the current path follows it so the
                    // reload below finds it.
                    if (_currentPath == oldPath)
                    {
                        _currentPath = newPath;
                    }
                }
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ex.Message);
            }

            // The list is reloaded whether or not the rename succeeded, so the displayed name
            // matches the disk.
            if (_currentPath != null)
            {
                LoadDirectory(_currentPath);
            }
        }

        private static void ShowErrorMessage(string message)
        {
            MessageBox.Show(message, LocalizationHelper.ErrorMessages.Error, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Replaces oldItem by reference in the collection, or recursively in its children. Only
        /// expanded nodes are searched, so a node under a collapsed parent is not found and false
        /// is returned.
        /// </summary>
        private static bool ReplaceTreeItem(ObservableCollection<FileSystemItem> items, FileSystemItem oldItem, FileSystemItem newItem)
        {
            var index = items.IndexOf(oldItem);
            if (index >= 0)
            {
                items[index] = newItem;
                return true;
            }
            // 展開済みのノードだけを探す
            return items.Where(i => i.IsExpanded).Any(i => ReplaceTreeItem(i.Children, oldItem, newItem));
        }

        private void FolderTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // Nodes without a path, such as Quick Access, and non-directory nodes leave the
                // list unchanged.
                if (e.NewValue is not FileSystemItem item || !item.IsDirectory || string.IsNullOrEmpty(item.FullPath))
                {
                    return;
                }

                // A drive recorded as disconnected at startup only shows a warning and is never
                // listed, even if it has connected since.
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
                // Trimmed text that names an existing folder is listed. Anything else shows a
                // path-not-found warning, and the current folder stays as it was.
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
                // Marks Enter as handled only after it has been processed here.
                e.Handled = true;
            }
            catch (Exception)
            {
            }
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            // Reloads the current folder, which picks up outside changes and retries a folder that
            // failed to load earlier.
            if (_currentPath != null)
            {
                LoadDirectory(_currentPath);
            }
        }

        private void FileListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only double-clicks on rows bound to a FileItem are handled.
            if ((sender as ListViewItem)?.DataContext is not FileItem item)
            {
                return;
            }

            if (item.IsDirectory)
            {
                // A folder is opened in the list itself rather than in the shell.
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
                ShowErrorMessage(LocalizationHelper.ErrorMessages.CannotOpenFile(ex.Message));
            }
        }
    }
}
