/*
 * Tests ExifHelper against tiny JPEGs that are built byte by byte in a temporary folder, which is
 * removed on dispose. One JPEG has an Exif sub-directory holding DateTimeOriginal and one does
 * not. The tests check that the date is read, that the wrong extension, a missing file or a
 * missing sub-directory all give false and null, and that a failed update leaves the file
 * byte-identical with no extra files.
 */
using Xunit;

namespace FileTimeChanger.Tests
{
    public class ExifHelperTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("ftc-exif-").FullName;

        public void Dispose() => Directory.Delete(_folder, true);

        // SOI、APP1(Exif)、EOIだけのJPEG。withSubIfdならIFD0がDateTimeOriginalを持つExifサブIFDを指す
        private string WriteJpeg(string name, bool withSubIfd)
        {
            var tiff = new List<byte> { 0x49, 0x49, 0x2A, 0x00, 0x08, 0x00, 0x00, 0x00 };
            void U16(int v) => tiff.AddRange(BitConverter.GetBytes((ushort)v));
            void U32(int v) => tiff.AddRange(BitConverter.GetBytes(v));
            U16(1);
            if (withSubIfd)
            {
                // IFD0 starts at offset 8 and holds one 12-byte entry plus a 4-byte next-directory
                // link, so 8 + 2 + 12 + 4 = 26 is where the sub-directory begins.
                U16(0x8769); U16(4); U32(1); U32(26); U32(0);
                U16(1);
                // The sub-directory likewise ends at 26 + 2 + 12 + 4 = 44, where the string
                // follows; its count of 20 is the 19 date characters plus the terminating zero.
                U16(0x9003); U16(2); U32(20); U32(44); U32(0);
                tiff.AddRange("2021:04:05 06:07:08\0"u8.ToArray());
            }
            else
            {
                // A 4-byte string fits in the entry's value field itself, so no offset is needed
                // and no Exif pointer exists.
                U16(0x010F); U16(2); U32(4); tiff.AddRange("abc\0"u8.ToArray()); U32(0);
            }

            var app1 = "Exif\0\0"u8.ToArray().Concat(tiff).ToArray();
            // A JPEG segment length counts its own two length bytes, which is why 2 is added
            // before it is written high byte first.
            var length = app1.Length + 2;
            var bytes = new byte[] { 0xFF, 0xD8, 0xFF, 0xE1, (byte)(length >> 8), (byte)length }
                .Concat(app1).Concat(new byte[] { 0xFF, 0xD9 }).ToArray();
            var path = Path.Combine(_folder, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        [Fact]
        public void ReadsDateTimeOriginalFromJpegWithExifSubIfd()
        {
            var path = WriteJpeg("photo.JPG", true);

            Assert.True(ExifHelper.IsJpegWithExif(path));
            Assert.Equal(new DateTime(2021, 4, 5, 6, 7, 8), ExifHelper.GetDateTimeOriginal(path));
        }

        [Fact]
        public void RejectsOtherExtensionMissingFileAndJpegWithoutExifSubIfd()
        {
            var paths = new[] { WriteJpeg("photo.png", true), Path.Combine(_folder, "missing.jpg"), WriteJpeg("plain.jpg", false) };

            Assert.All(paths, path => Assert.False(ExifHelper.IsJpegWithExif(path)));
            Assert.All(paths, path => Assert.Null(ExifHelper.GetDateTimeOriginal(path)));
        }

        [Fact]
        public void UpdateOfUndecodableJpegFailsAndRestoresFile()
        {
            var path = WriteJpeg("photo.jpg", true);
            var before = File.ReadAllBytes(path);

            // The file has no image data after the Exif segment, so an update cannot re-encode it
            // and must report failure.
            Assert.False(ExifHelper.UpdateDateTimeOriginal(path, new DateTime(2000, 1, 2, 3, 4, 5)));

            Assert.Equal(before, File.ReadAllBytes(path));
            Assert.Equal(new[] { path }, Directory.GetFiles(_folder));
        }
    }
}
