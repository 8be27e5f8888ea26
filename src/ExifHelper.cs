/*
 * Reads and rewrites the EXIF capture time of JPEG files. IsJpegWithExif gates every operation:
 * the file must exist, end in .jpg or .jpeg, and contain an Exif SubIFD found by
 * MetadataExtractor. GetDateTimeOriginal parses DateTimeOriginal. UpdateDateTimeOriginal passes
 * through a wrapper to a System.Drawing routine, which rewrites the dates, saves to a ".tmp"
 * sibling, swaps that into place, restores the access time and reads the value back to confirm. A
 * ".bak" copy is taken first and copied back if the rewrite throws. Failures come back as false or
 * null rather than exceptions.
 */
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace FileTimeChanger
{
    /// <summary>
    /// Exif情報を扱うヘルパークラス
    /// </summary>
    public static class ExifHelper
    {
        /// <summary>
        /// 指定したファイルがExif情報を持つJPEGファイルかどうかを判定
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <returns>Exif情報を持つJPEGファイルの場合はtrue</returns>
        public static bool IsJpegWithExif(string filePath)
        {
            // Any exception, such as an unreadable file or damaged metadata, is reported as false.
            try
            {
                if (!File.Exists(filePath))
                    return false;

                // Lowercasing makes the check case-insensitive: "PHOTO.JPG" passes, while ".png"
                // or ".jpe" are rejected before the file is parsed.
                var extension = Path.GetExtension(filePath).ToLowerInvariant();
                if (extension != ".jpg" && extension != ".jpeg")
                    return false;

                // Exif情報があるかチェック
                var directories = ImageMetadataReader.ReadMetadata(filePath);
                // Only the Exif SubIFD counts, so a JPEG whose metadata lacks that directory
                // returns false even if it has other EXIF data.
                var exifDirectory = directories.OfType<ExifSubIfdDirectory>().FirstOrDefault();
                
                return exifDirectory != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Exif情報から撮影日時（DateTimeOriginal）を取得
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <returns>撮影日時、取得できない場合はnull</returns>
        public static DateTime? GetDateTimeOriginal(string filePath)
        {
            try
            {
                if (!IsJpegWithExif(filePath))
                    return null;

                // The metadata is parsed again here, so each call reads the file twice, once in
                // IsJpegWithExif and once now.
                var directories = ImageMetadataReader.ReadMetadata(filePath);
                var exifDirectory = directories.OfType<ExifSubIfdDirectory>().FirstOrDefault();
                
                if (exifDirectory?.HasTagName(ExifDirectoryBase.TagDateTimeOriginal) == true)
                {
                    var dateTimeString = exifDirectory.GetString(ExifDirectoryBase.TagDateTimeOriginal);
                    // The format matches the EXIF layout with colons in the date. Any value that
                    // differs, including blank or partial fields, gives null, and a parsed result
                    // has DateTimeKind.Unspecified.
                    if (DateTime.TryParseExact(dateTimeString, "yyyy:MM:dd HH:mm:ss", 
                        System.Globalization.CultureInfo.InvariantCulture, 
                        System.Globalization.DateTimeStyles.None, out DateTime result))
                    {
                        return result;
                    }
                }

                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Exif情報の撮影日時を更新
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <param name="newDateTime">新しい撮影日時</param>
        /// <param name="preserveAccessTime">アクセス日時を保持するかどうか（デフォルト：true）</param>
        /// <param name="customAccessTime">保持時に設定するアクセス日時（省略時は元のアクセス日時）</param>
        /// <returns>成功時はtrue、失敗時はfalse</returns>
        public static bool UpdateDateTimeOriginal(string filePath, DateTime newDateTime, bool preserveAccessTime = true, DateTime? customAccessTime = null)
        {
            try
            {
                // Files rejected here are never copied or opened for writing.
                if (!IsJpegWithExif(filePath))
                    return false;

                return UpdateExifDateTimeUsingSystemDrawing(filePath, newDateTime, preserveAccessTime, customAccessTime);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Exif撮影日時を変更する
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <param name="newDateTime">新しい時刻</param>
        /// <param name="preserveAccessTime">アクセス日時を保持するかどうか</param>
        /// <param name="customAccessTime">保持時に設定するアクセス日時</param>
        /// <returns>成功時はtrue</returns>
        private static bool UpdateExifDateTimeUsingSystemDrawing(string filePath, DateTime newDateTime, bool preserveAccessTime = true, DateTime? customAccessTime = null)
        {
            try
            {
                return UpdateExifUsingSystemDrawing(filePath, newDateTime, preserveAccessTime, customAccessTime);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// System.Drawingを使用してExif情報を変更
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <param name="newDateTime">新しい時刻</param>
        /// <param name="preserveAccessTime">アクセス日時を保持するかどうか</param>
        /// <param name="customAccessTime">保持時に設定するアクセス日時</param>
        /// <returns>成功時はtrue</returns>
        private static bool UpdateExifUsingSystemDrawing(string filePath, DateTime newDateTime, bool preserveAccessTime = true, DateTime? customAccessTime = null)
        {
            // ファイルアクセス時刻を記憶（置換前に）
            var originalAccessTime = File.GetLastAccessTime(filePath);
            
            // The access time was read before this point because the backup copy and the image
            // load both read the file and can change it.
            try
            {
                // 置換前にバックアップを作成
                var backupPath = filePath + ".bak";
                // Overwrites any existing ".bak" left beside the file.
                File.Copy(filePath, backupPath, true);
                
                // System.Drawingを使用してExif情報を変更（置換前）
                try
                {
                    // Exif形式の日時文字列を生成
                    var exifDateTime = newDateTime.ToString("yyyy:MM:dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    
                    System.Drawing.Image? image = null;
                    try
                    {
                        // GDI+ keeps the source file locked until the Image is disposed. That is
                        // why the result is saved to a temp path and the finally block disposes
                        // before File.Replace.
                        image = System.Drawing.Image.FromFile(filePath);
                        
                        // DateTimeOriginalプロパティを探して更新
                        var dateTimeOriginalProp = image.PropertyItems.FirstOrDefault(p => p.Id == ExifDirectoryBase.TagDateTimeOriginal);
                        // An existing tag is edited in place. Otherwise a new PropertyItem is
                        // built through Activator with nonPublic true, because the type has no
                        // public constructor.
                        if (dateTimeOriginalProp != null)
                        {
                            // 既存のプロパティを更新
                            var dateTimeValue = System.Text.Encoding.ASCII.GetBytes(exifDateTime + "\0");
                            // The 19-character EXIF string plus a NUL terminator makes 20 bytes,
                            // and Len must equal the Value length. PropertyItems hands out items
                            // that take effect only through SetPropertyItem.
                            dateTimeOriginalProp.Value = dateTimeValue;
                            dateTimeOriginalProp.Len = dateTimeValue.Length;
                            image.SetPropertyItem(dateTimeOriginalProp);
                        }
                        else
                        {
                            // 新しいプロパティを追加
                            var newProp = (System.Drawing.Imaging.PropertyItem)Activator.CreateInstance(typeof(System.Drawing.Imaging.PropertyItem), true);
                            newProp.Id = ExifDirectoryBase.TagDateTimeOriginal;
                            newProp.Type = 2; // ASCII string
                            var dateTimeValue = System.Text.Encoding.ASCII.GetBytes(exifDateTime + "\0");
                            newProp.Value = dateTimeValue;
                            newProp.Len = dateTimeValue.Length;
                            image.SetPropertyItem(newProp);
                        }
                        
                        // DateTimeDigitized プロパティも更新
                        var dateTimeDigitizedProp = image.PropertyItems.FirstOrDefault(p => p.Id == ExifDirectoryBase.TagDateTimeDigitized);
                        // DateTimeDigitized is changed only when the tag already exists; it is
                        // never added.
                        if (dateTimeDigitizedProp != null)
                        {
                            var dateTimeValue = System.Text.Encoding.ASCII.GetBytes(exifDateTime + "\0");
                            dateTimeDigitizedProp.Value = dateTimeValue;
                            dateTimeDigitizedProp.Len = dateTimeValue.Length;
                            image.SetPropertyItem(dateTimeDigitizedProp);
                        }
                        
                        // 変更を一時ファイルにコミット
                        var tempPath = filePath + ".tmp";
                        // Saving with ImageFormat.Jpeg re-encodes the image data into the temp
                        // file.
                        image.Save(tempPath, System.Drawing.Imaging.ImageFormat.Jpeg);
                    }
                    finally
                    {
                        image?.Dispose();
                    }
                    
                    // 一時ファイルで元のファイルを置換
                    var tempFilePath = filePath + ".tmp";
                    // If the save left no temp file, this returns false and the original stays
                    // untouched.
                    if (File.Exists(tempFilePath))
                    {
                        // Moves the temp file's contents over the original; passing null means
                        // File.Replace keeps no extra backup copy.
                        File.Replace(tempFilePath, filePath, null);
                    }
                    else
                    {
                        return false;
                    }
                    
                    // バックアップを削除
                    File.Delete(backupPath);
                    
                    // アクセス日時を設定（必要な場合）
                    if (preserveAccessTime && customAccessTime.HasValue)
                    {
                        // A supplied customAccessTime takes precedence over the time captured at
                        // the start. With preserveAccessTime false, the access time is left as the
                        // replace left it.
                        Win32FileTimeHelper.SetAccessTimeWithFallback(filePath, customAccessTime.Value);
                    }
                    else if (preserveAccessTime)
                    {
                        Win32FileTimeHelper.SetAccessTimeWithFallback(filePath, originalAccessTime);
                    }
                    
                    // 変更確認
                    var readBack = GetDateTimeOriginal(filePath);
                    
                    // The saved string has no fractional seconds, so up to 1 second of difference
                    // is accepted. For example, a newDateTime ending in .7 seconds reads back 0.7
                    // s earlier and passes. A missing or further-off value returns false even
                    // though the file was already replaced.
                    if (readBack.HasValue)
                    {
                        // 公差（1秒）
                        if (Math.Abs((readBack.Value - newDateTime).TotalSeconds) <= 1)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception)
                {
                    // エラー時にバックアップから復元
                    if (File.Exists(backupPath))
                    {
                        // Reached when the load, save, replace or read-back throws. The pre-edit
                        // copy is put back and the ".bak" removed.
                        File.Copy(backupPath, filePath, true);
                        File.Delete(backupPath);
                    }
                    return false;
                }
            }
            catch (Exception)
            {
                // Reached when the backup copy itself fails; in that case the file was never
                // changed.
                return false;
            }
        }

        /// <summary>
        /// 代替手段：ファイルの時刻属性のみを変更
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <param name="newDateTime">新しい時刻</param>
        /// <param name="preserveAccessTime">アクセス日時を保持するかどうか</param>
        /// <param name="customAccessTime">保持時に設定するアクセス日時</param>
        /// <returns>成功時はtrue</returns>
        private static bool UpdateExifDateTimeUsingFileTimes(string filePath, DateTime newDateTime, bool preserveAccessTime = true, DateTime? customAccessTime = null)
        {
            // ファイルアクセス時刻を記憶
            var originalAccessTime = File.GetLastAccessTime(filePath);
            // A supplied customAccessTime wins; otherwise the access time read just before is
            // restored.
            var accessTimeToRestore = customAccessTime.GetValueOrDefault(originalAccessTime);
            
            try
            {
                var backupPath = filePath + ".bak";
                File.Copy(filePath, backupPath, true);
                
                try
                {
                    // Exif日時フォーマットを生成
                    var exifDateTime = newDateTime.ToString("yyyy:MM:dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            
                    // ファイルの時刻属性を直接変更
                    var attributes = File.GetAttributes(filePath);
                    File.SetAttributes(filePath, FileAttributes.Normal);
                    
                    // Only the file system's creation and last-write times change here; the EXIF
                    // bytes inside the file are not written by this routine.
                    File.SetCreationTime(filePath, newDateTime);
                    File.SetLastWriteTime(filePath, newDateTime);
                    
                    File.SetAttributes(filePath, attributes);
                    
                    // 変更が成功した場合、バックアップを削除
                    File.Delete(backupPath);
                    return true;
                }
                catch
                {
                    // In this routine the access time is restored only on this failure path, after
                    // the contents are copied back from the backup.
                    if (File.Exists(backupPath))
                    {
                        File.Copy(backupPath, filePath, true);
                        File.Delete(backupPath);
                        
                        // アクセス日時を復元
                        if (preserveAccessTime)
                        {
                            Win32FileTimeHelper.SetAccessTimeWithFallback(filePath, accessTimeToRestore);
                        }
                    }
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
