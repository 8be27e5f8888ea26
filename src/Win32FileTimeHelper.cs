/*
 * Changes only the last access time of a file or folder, leaving creation and write times as they
 * are. It first opens the path with attribute-write access and calls SetFileTime, passing null for
 * the two other times. If the open fails, SetFileTime returns false or anything throws, it falls
 * back to the .NET setter for a directory or a file. That fallback is chosen by Directory.Exists,
 * and its exceptions reach the caller.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace FileTimeChanger
{
    /// <summary>
    /// Win32 APIでファイル・フォルダのアクセス日時だけを設定するヘルパークラス
    /// </summary>
    public static class Win32FileTimeHelper
    {
        // PInvoke宣言
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        /// <summary>
        /// Only the access-time argument is a real pointer; the other two take IntPtr.Zero so the
        /// API leaves those times unchanged.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetFileTime(IntPtr hFile, IntPtr lpCreationTime, ref long lpLastAccessTime, IntPtr lpLastWriteTime);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        private const uint FILE_WRITE_ATTRIBUTES = 0x0100;
        private const uint FILE_SHARE_ALL = 0x00000007; // READ | WRITE | DELETE
        private const uint OPEN_EXISTING = 3;
        private const uint FILE_FLAG_BACKUP_SEMANTICS = 0x02000000; // フォルダを開くために必要
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        /// <summary>
        /// アクセス日時のみを設定（失敗時は.NETのAPIで設定）
        /// </summary>
        /// <param name="path">ファイルまたはフォルダのパス</param>
        /// <param name="accessTime">新しいアクセス日時</param>
        public static void SetAccessTimeWithFallback(string path, DateTime accessTime)
        {
            try
            {
                // OPEN_EXISTING never creates a missing path, and full sharing lets the open
                // succeed while other processes hold the file.
                var handle = CreateFile(path, FILE_WRITE_ATTRIBUTES, FILE_SHARE_ALL, IntPtr.Zero, OPEN_EXISTING, FILE_FLAG_BACKUP_SEMANTICS, IntPtr.Zero);
                if (handle != INVALID_HANDLE_VALUE)
                {
                    try
                    {
                        // 作成日時と更新日時はnullで渡して変更しない
                        long fileTime = accessTime.ToFileTime();
                        // When this returns false, control falls through the finally to the .NET
                        // fallback below.
                        if (SetFileTime(handle, IntPtr.Zero, ref fileTime, IntPtr.Zero))
                        {
                            return;
                        }
                    }
                    finally
                    {
                        // Runs on both the early return and the failure path, so the handle is
                        // never leaked.
                        CloseHandle(handle);
                    }
                }
            }
            catch (Exception)
            {
                // kernel32が無い環境ではフォールバック
            }

            // フォールバック
            if (Directory.Exists(path))
            {
                // A path that is neither an existing folder nor an existing file goes to
                // File.SetLastAccessTime, whose exception is not caught here.
                Directory.SetLastAccessTime(path, accessTime);
            }
            else
            {
                File.SetLastAccessTime(path, accessTime);
            }
        }
    }
}
