/*
 * Opens the Windows shell's Properties sheet for a file or folder by calling ShellExecuteEx with
 * the properties verb. ShowPropertiesDialog checks that the path exists, fills the native
 * structure and reports success as a boolean instead of throwing. ShowMultiplePropertiesDialog
 * passes a single path straight through; for several paths it shows an information message and
 * then opens only the first path's sheet. IsPropertiesDialogAvailable repeats the same existence
 * test so callers can check before offering the command.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace FileTimeChanger
{
    /// <summary>
    /// Windowsのネイティブプロパティダイアログを表示するヘルパークラス
    /// </summary>
    public static class PropertyDialogHelper
    {
        // ShellExecute構造体
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct SHELLEXECUTEINFO
        {
            /// <summary>
            /// Fields follow the native SHELLEXECUTEINFO order because sequential layout marshals
            /// them by position, so reordering or removing one would misalign every later field.
            /// cbSize must hold the marshaled size of this struct.
            /// </summary>
            public uint cbSize;
            public uint fMask;
            public IntPtr hwnd;

            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpVerb;

            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpFile;

            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpParameters;

            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpDirectory;

            public int nShow;
            public IntPtr hInstApp;
            public IntPtr lpIDList;

            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpClass;

            public IntPtr hkeyClass;
            public uint dwHotKey;
            public IntPtr hIcon;
            public IntPtr hProcess;
        }

        // SHGetFileInfo用の構造体
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            /// <summary>
            /// ByValTStr embeds fixed-length character arrays inline, so the marshaled size of the
            /// struct matches the buffer that the native call fills.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        // PInvoke宣言
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern bool ShellExecuteEx(ref SHELLEXECUTEINFO lpExecInfo);

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbSizeFileInfo, uint uFlags);

        /// <summary>
        /// INVOKEIDLIST makes the shell run the verb through the item's context menu handlers,
        /// which is how the properties verb is reached.
        /// </summary>
        private const uint SEE_MASK_INVOKEIDLIST = 0x0000000C;
        /// <summary>
        /// With FLAG_NO_UI the shell shows no error dialog of its own, so a failure shows up only
        /// as a false return.
        /// </summary>
        private const uint SEE_MASK_FLAG_NO_UI = 0x00000400;
        private const uint SEE_MASK_UNICODE = 0x00004000;
        private const uint SW_SHOW = 5;

        /// <summary>
        /// ファイルプロパティダイアログを表示
        /// </summary>
        /// <param name="filePath">対象ファイルパス</param>
        /// <param name="parentWindow">親ウィンドウ</param>
        /// <returns>成功時True、失敗時False</returns>
        public static bool ShowPropertiesDialog(string filePath, Window parentWindow = null)
        {
            // Null and empty paths return false without touching the shell.
            if (string.IsNullOrEmpty(filePath))
            {
                return false;
            }

            // ファイルまたはフォルダの存在確認
            if (!System.IO.File.Exists(filePath) && !System.IO.Directory.Exists(filePath))
            {
                // A path that names neither an existing file nor an existing folder stops here,
                // before the native call.
                return false;
            }

            try
            {
                // cbSize is taken from the marshaled layout. With no parent window, hwnd is zero
                // and the sheet has no owner window.
                var sei = new SHELLEXECUTEINFO
                {
                    cbSize = (uint)Marshal.SizeOf(typeof(SHELLEXECUTEINFO)),
                    fMask = SEE_MASK_INVOKEIDLIST | SEE_MASK_FLAG_NO_UI | SEE_MASK_UNICODE,
                    hwnd = parentWindow != null ? new WindowInteropHelper(parentWindow).Handle : IntPtr.Zero,
                    lpVerb = "properties",
                    lpFile = filePath,
                    lpParameters = null,
                    lpDirectory = null,
                    nShow = (int)SW_SHOW,
                    hInstApp = IntPtr.Zero,
                    lpIDList = IntPtr.Zero,
                    lpClass = null,
                    hkeyClass = IntPtr.Zero,
                    dwHotKey = 0,
                    hIcon = IntPtr.Zero,
                    hProcess = IntPtr.Zero
                };

                bool result = ShellExecuteEx(ref sei);

                if (!result)
                {
                    int errorCode = Marshal.GetLastWin32Error();
                }

                // True means the shell accepted the request; false comes straight from
                // ShellExecuteEx.
                return result;
            }
            catch (Exception)
            {

                // Exceptions from marshaling or from the window handle lookup also end up as
                // false.
                return false;
            }
        }

        /// <summary>
        /// 複数ファイルのプロパティダイアログを表示（最初のファイルを代表として）
        /// </summary>
        /// <param name="filePaths">ファイルパスリスト</param>
        /// <param name="parentWindow">親ウィンドウ</param>
        /// <returns>成功時True、失敗時False</returns>
        public static bool ShowMultiplePropertiesDialog(System.Collections.Generic.List<string> filePaths, Window parentWindow = null)
        {
            if (filePaths == null || filePaths.Count == 0)
            {
                return false;
            }

            if (filePaths.Count == 1)
            {
                return ShowPropertiesDialog(filePaths[0], parentWindow);
            }
            else
            {
                // 複数ファイルの場合は最初のを表示し、用途をメッセージで通知
                try
                {
                    // With three paths the English text reads "3 items are selected. Showing
                    // properties for the first item.", and LocalizationHelper.IsJapanese picks the
                    // language.
                    var message = LocalizationHelper.IsJapanese ? 
                        $"{filePaths.Count}個のアイテムが選択されています。最初のアイテムのプロパティを表示します。" :
                        $"{filePaths.Count} items are selected. Showing properties for the first item.";
                    // MessageBox.Show is modal, so the sheet opens only after the user dismisses
                    // the message.
                    MessageBox.Show(message, LocalizationHelper.UI.Properties, MessageBoxButton.OK, MessageBoxImage.Information);
                    // Paths after the first are ignored; if the first one no longer exists, the
                    // result is false even when the others exist.
                    return ShowPropertiesDialog(filePaths[0], parentWindow);
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// ファイルが存在するか確認（プロパティダイアログ表示前の検証）
        /// </summary>
        /// <param name="filePath">確認対象パス</param>
        /// <returns>存在する場合はTrue</returns>
        public static bool IsPropertiesDialogAvailable(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return false;
            }

            try
            {
                // This is the same test that ShowPropertiesDialog uses, so true here means that
                // method would pass its existence check at this moment. An exception while
                // checking counts as unavailable.
                return System.IO.File.Exists(filePath) || System.IO.Directory.Exists(filePath);
            }
            catch
            {
                return false;
            }
        }
    }
}
