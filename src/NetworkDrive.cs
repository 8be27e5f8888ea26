/*
 * Lists mapped network drives by merging two sources. Persistent mappings are read from the
 * current user's registry and first marked as disconnected. Network drives that Windows reports as
 * ready then either mark a matching registry entry as connected or are added as new connected
 * entries. After the merge, each entry's display name is rebuilt from the host and share parsed
 * out of its UNC path, and the list is sorted by drive letter. Failures are swallowed, so callers
 * get partial or empty lists rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace FileTimeChanger
{
    /// <summary>
    /// Plain data holder for one drive; DriveLetter has the letter-and-colon form, such as "Z:".
    /// </summary>
    public class NetworkDriveInfo
    {
        public string DriveLetter { get; set; }
        public string NetworkPath { get; set; }
        public bool IsConnected { get; set; }
        public string DisplayName { get; set; }
    }

    public static class NetworkDriveHelper
    {
        /// <summary>
        /// Native lookup that writes the remote UNC name of a local device such as "Z:" into the
        /// buffer and returns 0 on success.
        /// </summary>
        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetGetConnection(string localName, StringBuilder remoteName, ref int length);

        public static List<NetworkDriveInfo> GetAllNetworkDrives()
        {
            var networkDrives = new List<NetworkDriveInfo>();

            // An exception anywhere in the merge stops it, and the entries collected up to that
            // point are still sorted and returned.
            try
            {
                // レジストリから未接続のネットワークドライブ情報を取得
                var registryDrives = GetNetworkDrivesFromRegistry();
                // Registry entries go in first so that a ready drive with the same letter updates
                // the existing entry instead of creating a duplicate.
                networkDrives.AddRange(registryDrives);

                // 現在接続中のネットワークドライブを処理
                var connectedDrives = DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Network && d.IsReady).ToList();

                foreach (var connectedDrive in connectedDrives)
                {
                    // DriveInfo names look like "Z:\", so trimming the backslash gives "Z:", the
                    // same form that the registry reader builds.
                    var driveLetter = connectedDrive.Name.TrimEnd('\\');
                    var existingDrive = networkDrives.FirstOrDefault(nd => 
                        string.Equals(nd.DriveLetter, driveLetter, StringComparison.OrdinalIgnoreCase));

                    if (existingDrive != null)
                    {
                        existingDrive.IsConnected = true;
                        // A UNC path already taken from the registry is kept rather than replaced
                        // by the native lookup.
                        if (string.IsNullOrEmpty(existingDrive.NetworkPath))
                        {
                            existingDrive.NetworkPath = GetNetworkPath(connectedDrive.Name);
                        }
                    }
                    else
                    {
                        // A ready network drive with no registry mapping is added as connected,
                        // and its path is empty if the native lookup fails.
                        var networkDrive = new NetworkDriveInfo
                        {
                            DriveLetter = driveLetter,
                            NetworkPath = GetNetworkPath(connectedDrive.Name),
                            IsConnected = true,
                            DisplayName = ""
                        };
                        networkDrives.Add(networkDrive);
                    }
                }

                // 表示名を設定（UNC HOST名Fullパスのみで表示）
                foreach (var drive in networkDrives)
                {
                    // Names are built after merging so that entries from both sources get the same
                    // format.
                    drive.DisplayName = GetNetworkDriveDisplayName(drive);
                }
            }
            catch (Exception)
            {
            }

            // For example, entries for Z:, M: and W: come back in the order M:, W:, Z:.
            return networkDrives.OrderBy(d => d.DriveLetter).ToList();
        }

        private static List<NetworkDriveInfo> GetNetworkDrivesFromRegistry()
        {
            var networkDrives = new List<NetworkDriveInfo>();

            try
            {
                // HKCU\Network holds one subkey per persistent drive mapping, named by its letter;
                // if the key is missing, the empty list is returned.
                using var networkKey = Registry.CurrentUser.OpenSubKey("Network");
                if (networkKey == null)
                    return networkDrives;

                var driveNames = networkKey.GetSubKeyNames();

                foreach (var driveName in driveNames)
                {
                    // Each subkey is read in its own try block so that one unreadable mapping does
                    // not drop the others.
                    try
                    {
                        using var driveKey = networkKey.OpenSubKey(driveName);
                        if (driveKey == null) continue;

                        var remotePath = driveKey.GetValue("RemotePath") as string;
                        var connectionType = driveKey.GetValue("ConnectionType") as int?;

                        // Only values starting with two backslashes, that is UNC paths, become
                        // entries; all others are skipped.
                        if (!string.IsNullOrEmpty(remotePath) && remotePath.StartsWith(@"\\"))
                        {
                            // A subkey named "z" becomes the drive letter "Z:".
                            var driveLetter = $"{driveName.ToUpper()}:";

                            var networkDrive = new NetworkDriveInfo
                            {
                                DriveLetter = driveLetter,
                                NetworkPath = remotePath,
                                IsConnected = false,
                                DisplayName = ""
                            };

                            networkDrives.Add(networkDrive);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }

            return networkDrives;
        }

        /// <summary>
        /// ネットワークドライブのネットワークパスを取得
        /// </summary>
        private static string GetNetworkPath(string drivePath)
        {
            try
            {
                // The buffer holds 260 characters and size tells the native call that capacity.
                // Any non-zero result, such as a drive that is not networked or a name that does
                // not fit, gives an empty string.
                var sb = new StringBuilder(260);
                int size = 260;

                // The trailing backslash is removed because the call takes the bare device name,
                // for example "Z:".
                int result = WNetGetConnection(drivePath.TrimEnd('\\'), sb, ref size);

                if (result == 0) // NO_ERROR
                {
                    return sb.ToString();
                }
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// ネットワークドライブの表示名を生成
        /// 例: "共有名 (\\ホスト名) (W:)" 形式
        /// </summary>
        private static string GetNetworkDriveDisplayName(NetworkDriveInfo driveInfo)
        {
            try
            {
                // ネットワークパスからホスト名と共有名を抽出して、より読みやすい形式で返す
                if (!string.IsNullOrEmpty(driveInfo.NetworkPath))
                {
                    // For \\srv\pub\docs on W: this yields "pub (\\srv) (W:)", and for \\srv alone
                    // it yields "srv (\\srv) (W:)". A non-UNC path parses to nothing and falls
                    // through to the generic label with the raw path.
                    var parsedParts = ParseNetworkPath(driveInfo.NetworkPath);
                    if (parsedParts.host != null && parsedParts.share != null)
                    {
                        return $"{parsedParts.share} (\\\\{parsedParts.host}) ({driveInfo.DriveLetter})";
                    }
                    else if (!string.IsNullOrEmpty(parsedParts.host))
                    {
                        return $"{parsedParts.host} (\\\\{parsedParts.host}) ({driveInfo.DriveLetter})";
                    }
                    else
                    {
                        return $"ネットワーク ドライブ ({driveInfo.NetworkPath}) ({driveInfo.DriveLetter})";
                    }
                }
                else
                {
                    return $"ネットワーク ドライブ ({driveInfo.DriveLetter})";
                }
            }
            catch (Exception)
            {
                return $"ネットワーク ドライブ ({driveInfo.DriveLetter})";
            }
        }

        /// <summary>
        /// UNC文字列をホスト名と共有名でパースする
        /// 戻り: (host, share)
        /// </summary>
        private static (string host, string share) ParseNetworkPath(string networkPath)
        {
            try
            {
                if (string.IsNullOrEmpty(networkPath) || !networkPath.StartsWith(@"\\"))
                    return (null, null);

                // 先頭の '\' を除去して分割
                var parts = networkPath.TrimStart('\\').Split('\\', StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length >= 2)
                {
                    return (parts[0], parts[1]);
                }
                else if (parts.Length == 1)
                {
                    return (parts[0], null);
                }
                else
                {
                    return (null, null);
                }
            }
            catch
            {
                return (null, null);
            }
        }

        /// <summary>
        /// DriveInfoからネットワークドライブの表示名を生成（\\ホスト名\Fullパス形式）
        /// </summary>
        private static string GetNetworkDriveDisplayName(DriveInfo drive, string networkPath)
        {
            try
            {
                var driveLetter = drive.Name.TrimEnd('\\');
                
                // ボリュームラベルがあれば考慮（ただし直接使用はしない）
                try
                {
                    if (!string.IsNullOrEmpty(drive.VolumeLabel))
                    {
                        var volumeLabel = drive.VolumeLabel;
                        // 表示名には使用しない
                    }
                }
                catch
                {
                    // ボリュームラベル取得エラーは無視
                }

                // ネットワークパスがあれば、それを使って表示名を生成
                return GetNetworkDriveDisplayName(new NetworkDriveInfo
                {
                    DriveLetter = driveLetter,
                    NetworkPath = networkPath,
                    IsConnected = true
                });
            }
            catch (Exception)
            {
                return $"ネットワーク ドライブ ({drive.Name.TrimEnd('\\')})";
            }
        }

        private static string GetDisconnectedDriveDisplayName(NetworkDriveInfo driveInfo)
        {
            return GetNetworkDriveDisplayName(driveInfo);
        }

        private static string ExtractServerName(string uncPath)
        {
            return ParseNetworkPath(uncPath).host ?? uncPath;
        }
    }
}
