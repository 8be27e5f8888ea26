/*
 * Holds an in-process copy of a list of file and folder items together with a cut-or-copy flag,
 * and mirrors their paths onto the Windows clipboard as a file drop list. SetData stores a copy of
 * the list first and then writes the system clipboard. If that write throws, Clear wipes the
 * stored state and the exception reaches the caller. GetData, HasData and HasValidData read only
 * the stored copy and never the system clipboard, and HasValidData also drops entries whose paths
 * no longer exist on disk.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;

namespace FileTimeChanger
{
    /// <summary>
    /// システムクリップボードの実装
    /// システムクリップボードの仕組みを使って実装
    /// </summary>
    public class ClipboardData
    {
        private List<FileItem> _items;
        private bool _isCut;
        private DateTime _lastSetTime;

        // IsCut プロパティを公開
        public bool IsCut => _isCut;

        /// <summary>
        /// クリップボード監視を開始
        /// </summary>
        public void StartMonitoring()
        {
            // 固有クリップボード監視は不要
            // Windows標準のクリップボード機能を使用するため
        }

        /// <summary>
        /// クリップボード監視を停止
        /// </summary>
        public void StopMonitoring()
        {
            // 固有クリップボード監視は不要
            // Windows標準のクリップボード機能を使用するため
        }

        /// <summary>
        /// システムクリップボードにデータを設定
        /// </summary>
        /// <param name="items">ファイル・フォルダリスト</param>
        /// <param name="isCut">切り取りかどうか</param>
        public void SetData(List<FileItem> items, bool isCut)
        {
            // The list itself is copied, so later adds or removes in the caller's list do not
            // change what is stored; a null argument leaves nothing stored.
            _items = items != null ? new List<FileItem>(items) : null;
            _isCut = isCut;

            // クリップボード設定時刻を記録
            _lastSetTime = DateTime.Now;

            // システムクリップボードにファイル・フォルダリストを設定
            SetSystemClipboard(items, isCut);
        }

        /// <summary>
        /// クリップボードからデータを取得
        /// </summary>
        /// <returns>ファイル・フォルダリスト</returns>
        public List<FileItem> GetData()
        {
            // A null store yields a fresh empty list so callers can iterate without a null check;
            // otherwise the stored list instance itself is returned, so changes the caller makes
            // to it alter the stored data.
            return _items ?? new List<FileItem>();
        }

        /// <summary>
        /// クリップボードにデータがあるかどうか
        /// </summary>
        /// <returns>データがあるかどうか</returns>
        public bool HasData()
        {
            // A null list, after Clear or a null SetData, and an empty list both count as no data.
            return _items != null && _items.Any();
        }

        /// <summary>
        /// クリップボードにデータがあるか（存在チェック付き）
        /// </summary>
        /// <returns>データがあるかどうか</returns>
        public bool HasValidData()
        {
            if (!HasData())
                return false;

            // Any exception during the existence checks returns false and leaves the stored list
            // as it was, because the replacement below is never reached.
            try
            {
                // クリップボードに保存されているパスが今も存在するか確認
                var validItems = new List<FileItem>();

                foreach (var item in _items)
                {
                    // Items with an empty path count as invalid and are dropped along with missing
                    // ones.
                    if (!string.IsNullOrEmpty(item.FullPath))
                    {
                        // The check follows the item's own folder flag, so a folder entry whose
                        // path now names a file counts as missing.
                        bool exists = item.IsDirectory ?
                            System.IO.Directory.Exists(item.FullPath) :
                            System.IO.File.Exists(item.FullPath);

                        if (exists)
                        {
                            validItems.Add(item);
                        }
                    }
                }

                // 無効なエントリがあった場合は更新
                if (validItems.Count != _items.Count)
                {
                    // Pruning persists: with three stored items of which one was deleted, the
                    // stored list becomes the two survivors, and later GetData calls return only
                    // those.
                    _items = validItems;
                }

                return validItems.Any();
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// クリップボードをクリア
        /// </summary>
        public void Clear()
        {
            _items = null;
            _isCut = false;
            _lastSetTime = DateTime.MinValue;
        }

        /// <summary>
        /// システムクリップボードにファイル・フォルダリストを設定（システムクリップボード使用）
        /// </summary>
        /// <param name="items">ファイル・フォルダリスト</param>
        /// <param name="isCut">切り取りかどうか</param>
        private void SetSystemClipboard(List<FileItem> items, bool isCut)
        {
            try
            {
                // Nothing is written for a null or empty list, so the system clipboard keeps
                // whatever it held before while the stored copy is empty.
                if (items == null || !items.Any())
                {
                    return;
                }

                // システムクリップボードにファイル・フォルダリストを設定
                var fileList = new StringCollection();
                foreach (var item in items)
                {
                    if (!string.IsNullOrEmpty(item.FullPath))
                    {
                        fileList.Add(item.FullPath);
                    }
                }

                // If every item had an empty path, the system clipboard is likewise left
                // untouched.
                if (fileList.Count > 0)
                {
                    // 切り取りの場合はDragEffectsを設定するためDataObjectを使用
                    var dataObject = new System.Windows.DataObject();
                    // SetFileDropList writes the standard file drop format, which a shell paste
                    // reads to get the paths.
                    dataObject.SetFileDropList(fileList);

                    // 切り取りの場合はMove効果を設定
                    if (isCut)
                    {
                        var moveEffect = new byte[] { 0x02, 0x00, 0x00, 0x00 }; // DragDropEffects.Move
                        // Explorer reads the "Preferred DropEffect" format to decide whether
                        // pasting moves or copies. Without it, a cut is pasted as a copy.
                        // シェルは生のDWORDを読むためストリームで渡す
                        dataObject.SetData("Preferred DropEffect", new System.IO.MemoryStream(moveEffect));
                    }

                    // The second argument true keeps the data on the clipboard after this
                    // application exits.
                    System.Windows.Clipboard.SetDataObject(dataObject, true);
                }
            }
            catch (Exception)
            {
                // 設定できなかった場合は保持内容も消して呼び出し元に知らせる
                Clear();
                throw;
            }
        }
    }
}
