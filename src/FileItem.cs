/*
 * Holds one file or folder row for display. The plain properties are set by whoever creates the
 * item, and computed properties derive the localized name, type, date strings and a dimmed opacity
 * for hidden items. Only IsInEditMode raises PropertyChanged, and it also announces
 * IsNotInEditMode because that value derives from it. Changes to the other properties after
 * binding are not announced.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace FileTimeChanger
{
    /// <summary>
    /// ファイルまたはディレクトリのアイテムを表す
    /// </summary>
    public class FileItem : INotifyPropertyChanged
    {
        public string Name { get; set; }
        public string FullPath { get; set; }
        public string Type { get; set; }
        public string Size { get; set; }
        public DateTime Modified { get; set; }
        public ImageSource? Icon { get; set; }
        public bool IsDirectory { get; set; }
        public bool IsHidden { get; set; }
        public System.IO.FileAttributes Attributes { get; set; }
        
        private bool _isInEditMode;
        public bool IsInEditMode
        {
            get => _isInEditMode;
            set
            {
                // Assigning the current value again raises no events.
                if (_isInEditMode != value)
                {
                    _isInEditMode = value;
                    OnPropertyChanged(nameof(IsInEditMode));
                    OnPropertyChanged(nameof(IsNotInEditMode));
                }
            }
        }
        public bool IsNotInEditMode => !IsInEditMode;
        
        // ローカライズされた表示用プロパティ
        public string LocalizedName => GetLocalizedName();
        public string LocalizedType => GetLocalizedType();
        public string LocalizedModifiedString => LocalizationHelper.FormatDateTime(Modified);
        /// <summary>
        /// Invariant culture keeps "/" as the separator and a 24-hour clock whatever the user's
        /// locale, so 2:05 PM shows as 14:05.
        /// </summary>
        public string ModifiedString => Modified.ToString("yyyy/MM/dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
        
        // 隠しファイルは半透明で表示
        public double TextOpacity => IsHidden ? 0.6 : 1.0;

        public event PropertyChangedEventHandler? PropertyChanged;
        
        protected virtual void OnPropertyChanged(string propertyName) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// デスクトップ、ドキュメントフォルダなど特殊なフォルダのローカライズ名を取得
        /// </summary>
        private string GetLocalizedName()
        {
            // Only folders get special names; files fall straight through to Name.
            if (IsDirectory)
            {
                try
                {
                    // 特殊フォルダのチェック
                    foreach (var (specialFolder, folderPath) in new[]
                    {
                        (Environment.SpecialFolder.Desktop, Environment.GetFolderPath(Environment.SpecialFolder.Desktop)),
                        (Environment.SpecialFolder.MyDocuments, Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)),
                        (Environment.SpecialFolder.MyPictures, Environment.GetFolderPath(Environment.SpecialFolder.MyPictures)),
                        (Environment.SpecialFolder.MyMusic, Environment.GetFolderPath(Environment.SpecialFolder.MyMusic)),
                        (Environment.SpecialFolder.MyVideos, Environment.GetFolderPath(Environment.SpecialFolder.MyVideos)),
                        (Environment.SpecialFolder.Favorites, Environment.GetFolderPath(Environment.SpecialFolder.Favorites))
                    })
                    {
                        // The comparison is case-insensitive on full paths. Folders with no path
                        // on this machine return an empty string and are skipped, so they can
                        // never match.
                        if (!string.IsNullOrEmpty(folderPath) && string.Equals(FullPath, folderPath, StringComparison.OrdinalIgnoreCase))
                        {
                            return LocalizationHelper.GetSpecialFolderDisplayName(specialFolder);
                        }
                    }
                    
                    // 一般的なフォルダ名のローカライズ
                    var localizedName = LocalizationHelper.GetCommonFolderDisplayName(Name);
                    // The helper returns the input unchanged when it knows no translation, so a
                    // differing result means a translation was found.
                    if (localizedName != Name)
                    {
                        return localizedName;
                    }
                }
                catch { }
            }
            
            // Files, unmatched folders and any exception from the lookups all end up showing the
            // raw Name.
            return Name;
        }
        
        /// <summary>
        /// タイプ表示のローカライズ
        /// </summary>
        private string GetLocalizedType()
        {
            if (IsDirectory)
            {
                return LocalizationHelper.UI.Folder;
            }
            
            // The extension is taken from Name and passed on as-is, so "report.PDF" gives ".PDF"
            // with its case unchanged.
            return LocalizationHelper.GetFileTypeDisplayName(System.IO.Path.GetExtension(Name));
        }
    }
}
