/*
 * Represents one node of a WPF folder tree that loads its subfolders lazily. The first read of
 * Children creates the collection and, for a directory that has at least one subdirectory, adds a
 * single placeholder item so the tree can show an expander. Setting IsExpanded to true then calls
 * LoadChildren, which clears that placeholder and fills in the real non-system subfolders. Nodes
 * named as Quick access, and the node whose FullPath is "PC", get an empty collection and are
 * never listed from disk. Bound views are told about changes through PropertyChanged, but
 * DisplayName and TextOpacity are worked out on every read and raise no notifications of their
 * own.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Media;

namespace FileTimeChanger
{
    /// <summary>
    /// ファイルブラウザのツリーアイテム（編集モード対応）
    /// </summary>
    public class FileSystemItem : INotifyPropertyChanged
    {
        private bool _isExpanded;
        private bool _isSelected;
        private bool _isInEditMode;
        private ObservableCollection<FileSystemItem>? _children;
        /// <summary>
        /// Set once a listing has finished or was deliberately skipped, so later expansions do not
        /// list the folder again; it stays false after a failed listing.
        /// </summary>
        private bool _childrenLoaded = false;

        public string Name { get; set; }
        public string FullPath { get; set; }
        public bool IsDirectory { get; set; }
        public ImageSource? Icon { get; set; }
        public bool IsHidden { get; set; }
        public bool IsQuickAccessItem { get; set; }

        // 編集モード関連
        public bool IsInEditMode
        {
            get => _isInEditMode;
            set
            {
                if (_isInEditMode != value)
                {
                    _isInEditMode = value;
                    OnPropertyChanged(nameof(IsInEditMode));
                    // IsNotInEditMode is derived from this value, so it has to be announced here
                    // as well, or bindings to it would keep the old value.
                    OnPropertyChanged(nameof(IsNotInEditMode));
                }
            }
        }
        public bool IsNotInEditMode => !IsInEditMode;

        // 表示名を判定するプロパティ
        public string DisplayName
        {
            get
            {
                return GetDisplayName();
            }
        }

        // 表示エリアの文字のみの暗さ
        public double TextOpacity
        {
            get
            {
                // Hidden folders keep full-size text but are drawn at 60% opacity.
                return IsHidden ? 0.6 : 1.0;
            }
        }

        /// <summary>
        /// Checks run in order: the fixed Quick access and PC names, then a case-insensitive
        /// full-path match against the user's special folders, then LocalizationHelper's
        /// common-folder names, and finally the raw Name. For example, a directory whose FullPath
        /// equals the Desktop path in any letter case shows the special-folder name instead of its
        /// own Name.
        /// </summary>
        private string GetDisplayName()
        {
            // クイックアクセスの特別処理
            if (Name == "クイックアクセス" || Name == "Quick access")
            {
                return LocalizationHelper.UI.QuickAccess;
            }

            // PCの特別処理
            if (Name == "PC" || Name == "This PC")
            {
                return LocalizationHelper.UI.PC;
            }

            // 特殊フォルダ（デスクトップなど）の名前をチェック
            if (IsDirectory && !string.IsNullOrEmpty(FullPath))
            {
                try
                {
                    // 特殊フォルダをチェック
                    var specialFolders = new[]
                    {
                        (Environment.SpecialFolder.Desktop, Environment.GetFolderPath(Environment.SpecialFolder.Desktop)),
                        (Environment.SpecialFolder.MyDocuments, Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)),
                        (Environment.SpecialFolder.MyPictures, Environment.GetFolderPath(Environment.SpecialFolder.MyPictures)),
                        (Environment.SpecialFolder.MyMusic, Environment.GetFolderPath(Environment.SpecialFolder.MyMusic)),
                        (Environment.SpecialFolder.MyVideos, Environment.GetFolderPath(Environment.SpecialFolder.MyVideos)),
                        (Environment.SpecialFolder.Favorites, Environment.GetFolderPath(Environment.SpecialFolder.Favorites)),
                    };

                    foreach (var (folder, path) in specialFolders)
                    {
                        // GetFolderPath can return an empty string for a folder this system does
                        // not define; skipping empty paths keeps them from matching anything.
                        if (!string.IsNullOrEmpty(path) &&
                            string.Equals(FullPath, path, StringComparison.OrdinalIgnoreCase))
                        {
                            return LocalizationHelper.GetSpecialFolderDisplayName(folder);
                        }
                    }

                    // 一般的なフォルダ名のローカライゼーション
                    var localizedName = LocalizationHelper.GetCommonFolderDisplayName(Name);
                    // A result equal to Name is taken to mean there is no translation, so the code
                    // falls through to Name.
                    if (localizedName != Name)
                    {
                        return localizedName;
                    }
                }
                catch
                {
                    // エラーが発生した場合は元の名前を使用
                }
            }

            return Name;
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                // This setter notifies even when the value is unchanged, unlike IsInEditMode.
                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));

                // Only the first expansion that reaches a successful listing loads children;
                // collapsing and expanding again reuses them.
                if (value && !_childrenLoaded)
                {
                    LoadChildren();
                }
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public ObservableCollection<FileSystemItem> Children
        {
            get
            {
                // The Quick access check also compares against the localized label, because such a
                // node may already carry that label as its Name.
                if (_children == null)
                {
                    _children = new ObservableCollection<FileSystemItem>();

                    // クイックアクセスの場合は子アイテムの読み込みをスキップ
                    if (Name == LocalizationHelper.UI.QuickAccess || Name == "クイックアクセス" || Name == "Quick access")
                    {
                        return _children;
                    }

                    // PCの場合は子アイテムの読み込みをスキップ
                    if (FullPath == "PC")
                    {
                        // PC is marked as loaded so that expanding it later does nothing. The
                        // Quick access branch above leaves the flag for LoadChildren to set.
                        _childrenLoaded = true;
                        return _children;
                    }

                    if (IsDirectory && !string.IsNullOrEmpty(FullPath))
                    {
                        try
                        {
                            // This only tests whether any subdirectory exists; the placeholder's
                            // sole job is the expand arrow. Any exception, such as denied access,
                            // leaves the collection empty, so no arrow appears.
                            if (Directory.GetDirectories(FullPath).Any())
                            {
                                _children.Add(new FileSystemItem { Name = LocalizationHelper.UI.Loading });
                            }
                        }
                        catch { }
                    }
                }
                return _children;
            }
        }

        private void LoadChildren()
        {
            // A node with no path, the PC node, or an already listed node needs no disk access.
            if (_childrenLoaded || string.IsNullOrEmpty(FullPath) || FullPath == "PC")
                return;

            // クイックアクセスの場合はスキップ
            if (Name == LocalizationHelper.UI.QuickAccess || Name == "クイックアクセス" || Name == "Quick access")
            {
                _childrenLoaded = true;
                return;
            }

            // Setting IsExpanded before Children was ever read reaches this point with _children
            // still null.
            _children ??= new ObservableCollection<FileSystemItem>();

            try
            {
                // Clearing first removes the placeholder, or the error marker left by an earlier
                // failed attempt.
                _children!.Clear();
                var dirInfo = new DirectoryInfo(FullPath);

                // システムフォルダ以外をフィルタリングして表示
                var directories = dirInfo.GetDirectories()
                    .Where(d => !d.Attributes.HasFlag(FileAttributes.System))
                    .OrderBy(d => d.Name);

                foreach (var dir in directories)
                {
                    var isHidden = dir.Attributes.HasFlag(FileAttributes.Hidden);
                    var item = new FileSystemItem
                    {
                        Name = dir.Name,
                        FullPath = dir.FullName,
                        IsDirectory = true,
                        IsHidden = isHidden,
                        Icon = SystemIconHelper.GetDirectoryIcon(dir.FullName)
                    };
                    _children.Add(item);
                }

                _childrenLoaded = true;
            }
            catch (UnauthorizedAccessException)
            {
                // On failure a single non-directory marker item is shown. _childrenLoaded stays
                // false, so the next expansion clears the marker and tries again.
                _children!.Add(new FileSystemItem { Name = LocalizationHelper.UI.AccessDenied, IsDirectory = false });
            }
            catch (Exception)
            {
                _children!.Add(new FileSystemItem { Name = LocalizationHelper.UI.ErrorLoading, IsDirectory = false });
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
