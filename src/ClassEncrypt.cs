/*
 * Turns strings into Base64 ciphertext with DES and back again. The DES key and IV are both
 * derived from the same key string, fitted to DES sizes by ResizeBytesArray. The text is UTF-8
 * encoded and encrypted with the DES.Create defaults, CBC mode and PKCS7 padding, then Base64
 * encoded. DecryptString reverses these steps, so a string only decrypts with the same key string
 * it was encrypted with. Neither method catches exceptions: malformed Base64 or a mismatched key
 * surface to the caller.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace FileTimeChanger
{
    class ClassEncrypt
    {

        /// <summary>文字列を暗号化する</summary>
        /// <param name="str">
        /// 暗号化する文字列</param>
        /// <param name="key">
        /// 暗号化に使用する鍵の文字列(任意)</param>
        /// <returns>暗号化された文字列</returns>
        public static string EncryptString(string str, string key)
        {
            //文字列をバイト型配列に変換する
            byte[] strBytes = System.Text.Encoding.UTF8.GetBytes(str);

            //DESオブジェクトの作成
            DES des = DES.Create();

            //共有キーとして使用する文字列をバイト型配列にして、
            //長さをKeyプロパティと同じ大きさにして、Keyプロパティにセットする
            byte[] keyBytes = System.Text.Encoding.UTF8.GetBytes(key);
            // des.Key.Length is 8 for DES. A 3-byte key string gives those 3 bytes followed by 5
            // zero bytes, and the IV on the next line is built from the same bytes.
            des.Key = ResizeBytesArray(keyBytes, des.Key.Length);
            //同様に初期化ベクタもセットする
            des.IV = ResizeBytesArray(keyBytes, des.IV.Length);
            //暗号化するためのICryptoTransformを取得する
            System.Security.Cryptography.ICryptoTransform encryptor = des.CreateEncryptor();

            //暗号化データの出力先となるストリーム
            System.IO.MemoryStream msEncrypt = new System.IO.MemoryStream();
            //書き込むのに使用するCryptoStreamを作成する
            System.Security.Cryptography.CryptoStream csEncrypt =
                new System.Security.Cryptography.CryptoStream(
                    msEncrypt, encryptor,
                    System.Security.Cryptography.CryptoStreamMode.Write);

            //暗号化するデータを書き込む
            csEncrypt.Write(strBytes, 0, strBytes.Length);
            //最後の部分を書き込み、strBytes内のすべてのデータを
            //暗号化されたストリームに書き込むようにする
            csEncrypt.FlushFinalBlock();

            //暗号化されたデータを取得する
            byte[] encStrBytes = msEncrypt.ToArray();

            //閉じる
            csEncrypt.Close();
            msEncrypt.Close();

            //Base64で文字列に変更して結果を返す
            return System.Convert.ToBase64String(encStrBytes);
        }

        /// <summary>文字列を復号化する</summary>
        /// <param name="str">
        /// 復号化する文字列</param>
        /// <param name="key">
        /// 暗号化に使用した鍵の文字列(任意)</param>
        /// <returns>復号化された文字列</returns>
        public static string DecryptString(string str, string key)
        {
            //DESオブジェクトの作成
            DES des = DES.Create();
            //共有キーとして使用する文字列をバイト型配列にして、
            //長さをKeyプロパティと同じ大きさにして、Keyプロパティにセットする
            byte[] keyBytes = System.Text.Encoding.UTF8.GetBytes(key);
            // Key and IV must be derived exactly as in EncryptString, or the padding check or the
            // text will not match.
            des.Key = ResizeBytesArray(keyBytes, des.Key.Length);
            //同様に初期化ベクタもセットする
            des.IV = ResizeBytesArray(keyBytes, des.IV.Length);

            //暗号化された文字列をバイト型配列に変換する。
            //文字列をBase64でバイト型配列に変換する
            System.IO.MemoryStream msDecrypt = new System.IO.MemoryStream(
                System.Convert.FromBase64String(str));

            //復号化するためのICryptoTransformを取得する
            System.Security.Cryptography.ICryptoTransform decryptor =
                des.CreateDecryptor();

            //暗号化されたデータの読み込みに使用するCryptoStreamを作成する
            System.Security.Cryptography.CryptoStream csDecrypt =
                new System.Security.Cryptography.CryptoStream(
                    msDecrypt, decryptor,
                    System.Security.Cryptography.CryptoStreamMode.Read);
            //復号化されたデータを取得するためにCryptoStreamからデータを読み込む
            System.IO.StreamReader srDecrypt =
                new System.IO.StreamReader(
                    csDecrypt, System.Text.Encoding.UTF8);

            //復号化されたデータを取り出す
            string decStr = srDecrypt.ReadToEnd();

            //閉じる
            srDecrypt.Close();
            csDecrypt.Close();
            msDecrypt.Close();

            // The whole plaintext is read at once, so the string length is bounded only by memory.
            return decStr;
        }


        /// <summary>配列のサイズを変更する</summary>
        /// <param name="bytes">サイズを変更するbyte型配列</param>
        /// <param name="newSize">新しい配列のサイズ</param>
        /// <returns>サイズ変更後のbyte型配列</returns>
        private static byte[] ResizeBytesArray(byte[] bytes, int newSize)
        {
            // The result always has exactly newSize bytes, whatever the input length.
            byte[] newBytes = new byte[newSize];
            // Equal or shorter input is copied to the front, leaving any remaining bytes zero.
            if (bytes.Length <= newSize)
            {
                //新しいサイズの方が大きいときは、元の配列の先頭からコピーする
                for (int i = 0; i < bytes.Length; i++)
                {
                    newBytes[i] = bytes[i];
                }
            }
            else
            {
                // Longer input wraps around and XORs its excess into earlier positions. For
                // example, a 10-byte key into 8 bytes puts bytes 0–7 at positions 0–7, then XORs
                // byte 8 into position 0 and byte 9 into position 1.
                int pos = 0;
                for (int i = 0; i < bytes.Length; i++)
                {
                    //新しいサイズの方が小さいときは、あふれた部分を
                    //XORしながら埋め込む
                    newBytes[pos] ^= bytes[i];

                    pos++;
                    if (pos >= newBytes.Length)
                        pos = 0;
                }
            }

            return newBytes;
        }

    }
}
