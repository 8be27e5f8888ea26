/*
 * Sets the same access time on a new file and on its temporary folder, checks both through the
 * .NET getters, and always deletes the folder.
 */
using Xunit;

namespace FileTimeChanger.Tests
{
    public class Win32FileTimeHelperTests
    {
        [Fact]
        public void SetsAccessTimeOfFileAndFolder()
        {
            var folder = Directory.CreateTempSubdirectory("ftc-time-").FullName;
            try
            {
                var file = Path.Combine(folder, "a.txt");
                File.WriteAllText(file, "a");
                // This value is of unspecified kind, so it is treated as local time, which is what
                // both getters return for comparison.
                var accessTime = new DateTime(2020, 1, 2, 3, 4, 5);

                Win32FileTimeHelper.SetAccessTimeWithFallback(file, accessTime);
                Win32FileTimeHelper.SetAccessTimeWithFallback(folder, accessTime);

                Assert.Equal(accessTime, File.GetLastAccessTime(file));
                Assert.Equal(accessTime, Directory.GetLastAccessTime(folder));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
