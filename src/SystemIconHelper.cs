/*
 * Looks up the shell's small icon for a file or folder path and turns it into a WPF image,
 * returning null on any failure. Both public methods share one private routine. It asks
 * SHGetFileInfo for a native icon handle, copies that into a frozen BitmapSource, and then always
 * destroys the native handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace FileTimeChanger
{
    /// <summary>
    /// シェルの小さいアイコンを取得するヘルパークラス
    /// </summary>
    public static class SystemIconHelper
    {
        // PInvoke宣言
        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// Combined, these flags ask for the small icon itself rather than the large one.
        /// </summary>
        private const uint SHGFI_ICON = 0x000000100;
        private const uint SHGFI_SMALLICON = 0x000000001;

        /// <summary>
        /// フォルダのアイコンを取得
        /// </summary>
        public static ImageSource? GetDirectoryIcon(string path) => GetSmallIcon(path);

        /// <summary>
        /// ファイルのアイコンを取得
        /// </summary>
        public static ImageSource? GetFileIcon(string path) => GetSmallIcon(path);

        private static ImageSource? GetSmallIcon(string path)
        {
            try
            {
                var info = new PropertyDialogHelper.SHFILEINFO();
                // The return value is ignored; success is judged only by whether an icon handle
                // was filled in.
                PropertyDialogHelper.SHGetFileInfo(path, 0, ref info, (uint)Marshal.SizeOf(info), SHGFI_ICON | SHGFI_SMALLICON);
                if (info.hIcon == IntPtr.Zero)
                {
                    return null;
                }

                try
                {
                    var source = Imaging.CreateBitmapSourceFromHIcon(info.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    // Freezing makes the bitmap immutable, so it can be used from threads other
                    // than the one that made it.
                    source.Freeze();
                    return source;
                }
                finally
                {
                    // The native icon is released whether the conversion succeeded or threw.
                    DestroyIcon(info.hIcon);
                }
            }
            catch (Exception)
            {
                // Any failure, including the conversion throwing, is reported to the caller as a
                // missing icon rather than an exception.
                return null;
            }
        }
    }
}
