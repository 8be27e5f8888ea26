/*
 * Picks display text between Japanese and English by checking, on every access, whether the
 * current UI culture's two-letter language code is "ja"; nothing is cached, so a culture change on
 * the thread shows up on the next call. Special-folder names for non-Japanese cultures come first
 * from the last segment of the real folder path, then from a fixed table, and finally from the
 * path or the enum name. Folder names and file extensions are matched case-insensitively against
 * fixed tables, and dates and byte counts are formatted per language. The nested classes group
 * fixed UI labels, drive-type names and error texts that all follow the same switch.
 */
namespace FileTimeChanger;

/// <summary>
/// アプリケーションの言語判定と表示テキスト取得ヘルパークラス
/// </summary>
public static class LocalizationHelper
{
    /// <summary>
    /// 現在の言語が日本語かどうかを判定
    /// </summary>
    public static bool IsJapanese => System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.Equals("ja", StringComparison.OrdinalIgnoreCase);
    
    /// <summary>
    /// 現在の言語コードを取得
    /// </summary>
    public static string CurrentLanguageCode => System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
    
    /// <summary>
    /// 現在のUIカルチャ名を取得
    /// </summary>
    public static string CurrentUICultureName => System.Globalization.CultureInfo.CurrentUICulture.Name;
    
    /// <summary>
    /// システムの特殊フォルダの表示名を言語に応じて取得
    /// </summary>
    public static string GetSpecialFolderDisplayName(Environment.SpecialFolder folder)
    {
        // 英語の場合はシステムの実際の表示名を取得を試す
        if (!IsJapanese)
        {
            // Any exception from the lookup is swallowed, and control falls through to the fixed
            // table below.
            try
            {
                // For a folder that does not exist on this system, GetFolderPath returns an empty
                // string, which skips straight to the table.
                string systemPath = Environment.GetFolderPath(folder);
                if (!string.IsNullOrEmpty(systemPath))
                {
                    // システムパスから表示名を抽出
                    string systemName = System.IO.Path.GetFileName(systemPath);
                    // GetFileName returns an empty string for a path ending in a separator, such
                    // as a drive root, so such paths also use the table; a path ending in
                    // "Desktop" yields "Desktop".
                    if (!string.IsNullOrEmpty(systemName))
                    {
                        // This is the folder's name on disk, not the shell's localized display
                        // name, so English users see exactly what the file system holds.
                        return systemName;
                    }
                }
            }
            catch
            {
                // エラーの場合はフォールバックを使用
            }
        }
        
        // 日本語または取得失敗時のフォールバック
        return folder switch
        {
            Environment.SpecialFolder.Desktop => IsJapanese ? "デスクトップ" : "Desktop",
            Environment.SpecialFolder.MyDocuments => IsJapanese ? "ドキュメント" : "Documents",
            Environment.SpecialFolder.MyPictures => IsJapanese ? "ピクチャ" : "Pictures",
            Environment.SpecialFolder.MyMusic => IsJapanese ? "ミュージック" : "Music",
            Environment.SpecialFolder.MyVideos => IsJapanese ? "ビデオ" : "Videos",
            Environment.SpecialFolder.Favorites => IsJapanese ? "お気に入り" : "Favorites",
            Environment.SpecialFolder.Recent => IsJapanese ? "最近使ったファイル" : "Recent",
            Environment.SpecialFolder.SendTo => IsJapanese ? "送る" : "Send To",
            Environment.SpecialFolder.StartMenu => IsJapanese ? "スタート メニュー" : "Start Menu",
            Environment.SpecialFolder.Programs => IsJapanese ? "プログラム" : "Programs",
            Environment.SpecialFolder.Startup => IsJapanese ? "スタートアップ" : "Startup",
            Environment.SpecialFolder.Templates => IsJapanese ? "テンプレート" : "Templates",
            Environment.SpecialFolder.ApplicationData => IsJapanese ? "アプリケーション データ" : "Application Data",
            Environment.SpecialFolder.LocalApplicationData => IsJapanese ? "ローカル アプリケーション データ" : "Local Application Data",
            Environment.SpecialFolder.ProgramFiles => IsJapanese ? "Program Files" : "Program Files",
            Environment.SpecialFolder.ProgramFilesX86 => IsJapanese ? "Program Files (x86)" : "Program Files (x86)",
            Environment.SpecialFolder.CommonApplicationData => IsJapanese ? "共通アプリケーション データ" : "Common Application Data",
            Environment.SpecialFolder.System => IsJapanese ? "システム" : "System",
            Environment.SpecialFolder.Windows => IsJapanese ? "Windows" : "Windows",
            _ => GetFallbackFolderName(folder)
        };
    }
    
    /// <summary>
    /// システムパスからフォールバック名を取得
    /// </summary>
    private static string GetFallbackFolderName(Environment.SpecialFolder folder)
    {
        // Same path-based lookup as the non-Japanese branch above, but reached for any language
        // when the folder is not in the table, so Japanese users can get an on-disk English name
        // here.
        try
        {
            string systemPath = Environment.GetFolderPath(folder);
            if (!string.IsNullOrEmpty(systemPath))
            {
                string systemName = System.IO.Path.GetFileName(systemPath);
                if (!string.IsNullOrEmpty(systemName))
                {
                    return systemName;
                }
            }
        }
        catch
        {
            // 取得失敗時はフォルダ種別名を返す
        }
        
        // Last resort is the enum member's own name, for example "CommonDesktopDirectory".
        return folder.ToString();
    }
    
    /// <summary>
    /// よく使われるフォルダの表示名を言語に応じて取得
    /// </summary>
    public static string GetCommonFolderDisplayName(string folderName)
    {
        // Null and empty input are returned unchanged rather than mapped.
        if (string.IsNullOrEmpty(folderName))
            return folderName;
            
        // Lower-casing with the invariant culture lets "Downloads" and "DOWNLOADS" hit the same
        // case; names that match nothing are returned with their original casing.
        return folderName.ToLowerInvariant() switch
        {
            "downloads" => IsJapanese ? "ダウンロード" : "Downloads",
            "onedrive" => "OneDrive", // 変更なし
            "3d objects" => IsJapanese ? "3D オブジェクト" : "3D Objects",
            "contacts" => IsJapanese ? "連絡先" : "Contacts",
            "links" => IsJapanese ? "リンク" : "Links",
            "saved games" => IsJapanese ? "保存されたゲーム" : "Saved Games",
            "searches" => IsJapanese ? "検索" : "Searches",
            _ => folderName // その他は元の名前を返す
        };
    }
    
    /// <summary>
    /// ファイル拡張子に基づく種類の表示名を言語に応じて取得
    /// </summary>
    public static string GetFileTypeDisplayName(string extension)
    {
        // A missing extension, as for a file with no dot, gets the generic "File" label.
        if (string.IsNullOrEmpty(extension))
            return IsJapanese ? "ファイル" : "File";
            
        // Keys include the leading dot, as Path.GetExtension returns it, and ".Txt" matches
        // ".TXT"; an unlisted extension such as ".md" falls to the last arm and becomes ".MD
        // File", dot included.
        return extension.ToUpperInvariant() switch
        {
            ".TXT" => IsJapanese ? "テキスト ドキュメント" : "Text Document",
            ".PDF" => IsJapanese ? "PDF ドキュメント" : "PDF Document",
            ".DOC" or ".DOCX" => IsJapanese ? "Microsoft Word ドキュメント" : "Microsoft Word Document",
            ".XLS" or ".XLSX" => IsJapanese ? "Microsoft Excel ワークシート" : "Microsoft Excel Worksheet",
            ".PPT" or ".PPTX" => IsJapanese ? "Microsoft PowerPoint プレゼンテーション" : "Microsoft PowerPoint Presentation",
            ".GIF" or ".JPG" or ".PNG" or ".BMP" or ".JPEG" or ".WEBP" => IsJapanese ? "画像" : "Image",
            ".AAC" or ".MP3" or ".WAV" or ".WMA" or ".FLAC" => IsJapanese ? "オーディオ ファイル" : "Audio File",
            ".MOV" or ".WMV" or ".MKV" or ".MP4" or ".AVI" => IsJapanese ? "ビデオ ファイル" : "Video File",
            ".ZIP" or ".RAR" or ".7Z" => IsJapanese ? "圧縮ファイル" : "Compressed Archive",
            ".EXE" => IsJapanese ? "アプリケーション" : "Application",
            ".CS" => IsJapanese ? "C# ソース ファイル" : "C# Source File",
            ".HTM" or ".HTML" => IsJapanese ? "HTML ドキュメント" : "HTML Document",
            ".CSS" => IsJapanese ? "CSS ドキュメント" : "CSS Document",
            ".JS" => IsJapanese ? "JavaScript ファイル" : "JavaScript File",
            ".XML" => IsJapanese ? "XML ドキュメント" : "XML Document",
            ".JSON" => IsJapanese ? "JSON ファイル" : "JSON File",
            ".PY" => IsJapanese ? "Python ファイル" : "Python File",
            ".JAVA" => IsJapanese ? "Java ソース ファイル" : "Java Source File",
            ".CPP" or ".CXX" or ".CC" => IsJapanese ? "C++ ソース ファイル" : "C++ Source File",
            ".C" => IsJapanese ? "C ソース ファイル" : "C Source File",
            ".HPP" or ".H" => IsJapanese ? "ヘッダー ファイル" : "Header File",
            _ => IsJapanese ? $"{extension.ToUpperInvariant()} ファイル" : $"{extension.ToUpperInvariant()} File"
        };
    }
    
    /// <summary>
    /// 日付形式の言語対応
    /// </summary>
    public static string FormatDateTime(DateTime dateTime)
    {
        // The Japanese format has no provider, so the current culture's date separator replaces
        // "/"; the English format passes CurrentUICulture, so "tt" uses that culture's AM/PM
        // designator, turning 14:05 into "2:05 PM" under en-US.
        return IsJapanese 
            ? dateTime.ToString("yyyy/MM/dd HH:mm")
            : dateTime.ToString("M/d/yyyy h:mm tt", System.Globalization.CultureInfo.CurrentUICulture);
    }
    
    /// <summary>
    /// ファイルサイズの言語対応表示
    /// </summary>
    public static string FormatFileSize(long bytes)
    {
        // Every value below 1024, including zero and negative counts, shows as "1 KB".
        if (bytes < 1024)
            return IsJapanese ? "1 KB" : "1 KB";
        
        // Integer division truncates, so 1536 bytes gives "1 KB" and 1,048,575 bytes gives "1,023
        // KB", with N0 adding the culture's group separator.
        if (bytes < 1024 * 1024)
            return IsJapanese ? $"{bytes / 1024:N0} KB" : $"{bytes / 1024:N0} KB";
            
        // The limit 1024*1024*1024 is computed as an int (1,073,741,824), which still fits before
        // it is widened for the long comparison; 1,572,864 bytes gives "1.5 MB".
        if (bytes < 1024 * 1024 * 1024)
            return IsJapanese ? $"{bytes / (1024.0 * 1024.0):N1} MB" : $"{bytes / (1024.0 * 1024.0):N1} MB";
            
        // Everything from 1 GiB up is shown in GB with one rounded decimal, so 3,221,225,472 bytes
        // gives "3.0 GB"; there is no TB step.
        return IsJapanese ? $"{bytes / (1024.0 * 1024.0 * 1024.0):N1} GB" : $"{bytes / (1024.0 * 1024.0 * 1024.0):N1} GB";
    }
    
    /// <summary>
    /// 区切り線
    /// </summary>
    public static string Separator => "─────────────────";
    
    /// <summary>
    /// デバッグメッセージの言語対応
    /// </summary>
    public static string GetDebugMessage(string key, params object[] args)
    {
        // An unknown key becomes its own template, so a key containing braces would still be
        // parsed as a format string when args are given.
        string template = key switch
        {
            "DataContextSet" => IsJapanese ? "DataContext が設定されました: {0}" : "DataContext set: {0}",
            "RootItemsCount" => IsJapanese ? "RootItems の数: {0}" : "RootItems count: {0}",
            "LoadingRootItems" => IsJapanese ? "ルートアイテムを読み込み中..." : "Loading root items...",
            "PCIconObtained" => IsJapanese ? "PC アイコンを取得しました: {0}" : "PC icon obtained: {0}",
            "PCItemCreated" => IsJapanese ? "PC アイテムを作成しました（アイコン付き: {0}）" : "PC item created with icon: {0}",
            "PCItemAdded" => IsJapanese ? "PC アイテムを RootItems に追加しました" : "PC item added to RootItems",
            _ => key
        };
        
        // With no args the template is returned as-is, so its "{0}" placeholder appears literally
        // instead of going through string.Format.
        return args.Length > 0 ? string.Format(template, args) : template;
    }
    
    /// <summary>
    /// 言語情報の診断用文字列
    /// </summary>
    public static string GetLanguageInfo()
    {
        // Combines the culture name, its two-letter code and the derived flag, so a mismatch
        // between the code and IsJapanese can be seen in one line.
        return $"CurrentUICulture: {System.Globalization.CultureInfo.CurrentUICulture.Name}, " +
               $"Language: {System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName}, " +
               $"IsJapanese: {IsJapanese}";
    }
    
    /// <summary>
    /// UI テキストの言語切り替え
    /// </summary>
    public static class UI
    {
        /// <summary>
        /// Each label is a computed property, so bindings that read it once keep the language in
        /// effect at that moment.
        /// </summary>
        public static string About => IsJapanese ? "バージョン情報" : "About";
        public static string MoreOptions => IsJapanese ? "その他のオプション" : "More options";
        /// <summary>
        /// Only the English text differs here: Japanese shows "PC" while English shows "This PC".
        /// </summary>
        public static string PC => IsJapanese ? "PC" : "This PC";
        public static string Refresh => IsJapanese ? "更新" : "Refresh";
        public static string Name => IsJapanese ? "名前" : "Name";
        public static string DateModified => IsJapanese ? "更新日時" : "Date modified";
        public static string Type => IsJapanese ? "種類" : "Type";
        public static string Size => IsJapanese ? "サイズ" : "Size";
        public static string Folder => IsJapanese ? "フォルダー" : "Folder";
        public static string File => IsJapanese ? "ファイル" : "File";
        public static string Loading => IsJapanese ? "読み込み中..." : "Loading...";
        public static string AccessDenied => IsJapanese ? "アクセスが拒否されました" : "Access Denied";
        public static string ErrorLoading => IsJapanese ? "読み込みエラー" : "Error loading";
        public static string QuickAccess => IsJapanese ? "クイックアクセス" : "Quick access";
        public static string Address => IsJapanese ? "アドレス:" : "Address:";
        public static string Copy => IsJapanese ? "コピー" : "Copy";
        public static string Cut => IsJapanese ? "切り取り" : "Cut";
        public static string Paste => IsJapanese ? "貼り付け" : "Paste";
        public static string Delete => IsJapanese ? "削除" : "Delete";
        public static string Rename => IsJapanese ? "名前の変更" : "Rename";
        public static string Properties => IsJapanese ? "プロパティ" : "Properties";
        public static string Created => IsJapanese ? "作成日時:" : "Created:";
        public static string Modified => IsJapanese ? "更新日時:" : "Modified:";
        public static string Accessed => IsJapanese ? "アクセス日時:" : "Accessed:";
        /// <summary>
        /// In Japanese this shares its text with Refresh, so the two labels cannot be told apart by
        /// wording alone.
        /// </summary>
        public static string Update => IsJapanese ? "更新" : "Update";
        public static string DateTaken => IsJapanese ? "撮影日時:" : "Date taken:";
        public static string LicenseRegistration => IsJapanese ? "ライセンス登録" : "License Registration";
    }
    
    /// <summary>
    /// ドライブの種類の言語対応
    /// </summary>
    public static class DriveTypes
    {
        /// <summary>
        /// Plain labels with no argument; the caller chooses which one fits a drive.
        /// </summary>
        public static string LocalDisk => IsJapanese ? "ローカル ディスク" : "Local Disk";
        public static string RemovableDisk => IsJapanese ? "リムーバブル ディスク" : "Removable Disk";
        public static string DVDDrive => IsJapanese ? "DVD ドライブ" : "DVD Drive";
        public static string NetworkDrive => IsJapanese ? "ネットワーク ドライブ" : "Network Drive";
        public static string RAMDisk => IsJapanese ? "RAM ディスク" : "RAM Disk";
        public static string Disk => IsJapanese ? "ディスク" : "Disk";
    }
    
    /// <summary>
    /// エラーメッセージの言語対応
    /// </summary>
    public static class ErrorMessages
    {
        /// <summary>
        /// Argument-taking members interpolate their input verbatim, and a null argument prints as
        /// empty text.
        /// </summary>
        public static string PathNotFound(string path) => 
            IsJapanese ? $"指定されたパスが見つかりません: {path}" : $"The specified path was not found: {path}";
        public static string PathError => IsJapanese ? "パスエラー" : "Path Error";
        public static string CannotOpenFile(string error) => 
            IsJapanese ? $"ファイルを開けませんでした: {error}" : $"Cannot open file: {error}";
        public static string Error => IsJapanese ? "エラー" : "Error";
        public static string NetworkDriveDisconnected(string name) => 
            IsJapanese ? $"ネットワークドライブ '{name}' は現在切断されています。" : $"Network drive '{name}' is currently disconnected.";
        public static string NetworkDrive => IsJapanese ? "ネットワークドライブ" : "Network Drive";
        /// <summary>
        /// The count is inserted as-is; the English text covers one and many with "item(s)".
        /// </summary>
        public static string DeleteConfirmation(int count) => 
            IsJapanese ? $"{count} 個の項目をごみ箱に移動しますか？" : $"Are you sure you want to move {count} item(s) to the Recycle Bin?";
        public static string DeleteConfirmationTitle => IsJapanese ? "削除の確認" : "Confirm Delete";
        public static string CopyError(string error) => 
            IsJapanese ? $"コピー中にエラーが発生しました: {error}" : $"Error occurred during copy: {error}";
        public static string MoveError(string error) => 
            IsJapanese ? $"移動中にエラーが発生しました: {error}" : $"Error occurred during move: {error}";
        public static string DeleteError(string error) => 
            IsJapanese ? $"削除中にエラーが発生しました: {error}" : $"Error occurred during delete: {error}";
        public static string PasteError(string error) => 
            IsJapanese ? $"貼り付け中にエラーが発生しました: {error}" : $"Error occurred during paste: {error}";
        /// <summary>
        /// The quoted file name is inserted unchanged, so the caller decides whether it is a bare
        /// name or a full path.
        /// </summary>
        public static string FileExists(string fileName) => 
            IsJapanese ? $"'{fileName}' は既に存在します。置き換えますか？" : $"'{fileName}' already exists. Do you want to replace it?";
        public static string FileExistsTitle => IsJapanese ? "ファイルの置き換えの確認" : "Confirm File Replace";
        public static string DateUpdateSuccess => IsJapanese ? "日時が正常に更新されました。" : "Date and time updated successfully.";
        public static string DateUpdateError(string error) => 
            IsJapanese ? $"更新エラー: {error}" : $"Update error: {error}";
        public static string FileOrFolderNotFound => IsJapanese ? "ファイルまたはフォルダが見つかりません" : "File or folder not found";
        public static string InfoRetrievalError(string error) => 
            IsJapanese ? $"情報の取得エラー: {error}" : $"Info retrieval error: {error}";
        public static string NoFileSelected => IsJapanese ? "更新するファイルが選択されていません。" : "No file selected for update.";
        public static string DateTimeUpdateError(string error) => 
            IsJapanese ? $"日時の更新中にエラーが発生しました: {error}" : $"An error occurred while updating date and time: {error}";
        public static string DateTimeUpdateErrorTitle => IsJapanese ? "更新エラー" : "Update Error";
        /// <summary>
        /// The English text uses "items" for every count, including 1.
        /// </summary>
        public static string MultipleItemsSelected(int count) => 
            IsJapanese ? $"{count}個のアイテムが選択されています" : $"{count} items selected";
    }
}
