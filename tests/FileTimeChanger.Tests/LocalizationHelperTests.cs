using System.Globalization;
using Xunit;

namespace FileTimeChanger.Tests
{
    /// <summary>
    /// Runs LocalizationHelper under Japanese and US English cultures and pins its exact output
    /// strings: file-type names, file sizes, common and special folder names, and date formatting.
    /// </summary>
    public class LocalizationHelperTests
    {
        // UIカルチャ（と書式のカルチャ）を一時的に切り替えて実行
        private static T InCulture<T>(string cultureName, Func<T> action)
        {
            // Both cultures are saved so the finally block can restore them even when the action
            // throws.
            var (culture, uiCulture) = (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture);
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo(cultureName);
            try
            {
                return action();
            }
            finally
            {
                (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture) = (culture, uiCulture);
            }
        }

        [Theory]
        [InlineData("ja-JP", ".Jpg", "画像")]
        [InlineData("en-US", ".Jpg", "Image")]
        [InlineData("ja-JP", "", "ファイル")]
        [InlineData("en-US", "", "File")]
        [InlineData("ja-JP", ".xyz", ".XYZ ファイル")]
        [InlineData("en-US", ".xyz", ".XYZ File")]
        public void GetFileTypeDisplayName_MapsListedIgnoringCaseAndNamesOthersByExtension(string culture, string extension, string expected)
        {
            // ".Jpg" proves the extension lookup ignores case, while an unlisted ".xyz" is shown
            // upper-cased with a localized suffix.
            Assert.Equal(expected, InCulture(culture, () => LocalizationHelper.GetFileTypeDisplayName(extension)));
        }

        [Theory]
        [InlineData("ja-JP")]
        [InlineData("en-US")]
        public void FormatFileSize_SwitchesUnitsAtEachBound(string culture)
        {
            var sizes = new long[] { 0, 1023, 1024, 1048575, 1048576, 1572864, 1073741824, 1610612736 };
            // These expectations fix the unit bounds: 0 and 1023 bytes still show as "1 KB", and
            // 1,048,575 bytes (1023.999 KB) shows as "1,023 KB", so KB values are not rounded up.
            // 1,572,864 bytes is exactly 1.5 MB.
            var expected = new[] { "1 KB", "1 KB", "1 KB", "1,023 KB", "1.0 MB", "1.5 MB", "1.0 GB", "1.5 GB" };
            // The same strings are expected in both cultures, both of which use comma grouping and
            // a dot decimal.
            Assert.Equal(expected, InCulture(culture, () => sizes.Select(LocalizationHelper.FormatFileSize).ToArray()));
        }

        [Theory]
        [InlineData("ja-JP", "DOWNLOADS", "ダウンロード")]
        [InlineData("en-US", "DOWNLOADS", "Downloads")]
        [InlineData("ja-JP", "Projects", "Projects")]
        [InlineData("en-US", "Projects", "Projects")]
        public void GetCommonFolderDisplayName_MapsListedNamesAndKeepsOthers(string culture, string folderName, string expected)
        {
            // "DOWNLOADS" in capitals still maps, so the lookup ignores case, and unknown names
            // pass through unchanged.
            Assert.Equal(expected, InCulture(culture, () => LocalizationHelper.GetCommonFolderDisplayName(folderName)));
        }

        [Theory]
        [InlineData(Environment.SpecialFolder.Desktop, "デスクトップ")]
        [InlineData(Environment.SpecialFolder.MyDocuments, "ドキュメント")]
        [InlineData(Environment.SpecialFolder.Recent, "最近使ったファイル")]
        public void GetSpecialFolderDisplayName_UsesJapaneseTable(Environment.SpecialFolder folder, string expected)
        {
            // Only the Japanese table is exercised here.
            Assert.Equal(expected, InCulture("ja-JP", () => LocalizationHelper.GetSpecialFolderDisplayName(folder)));
        }

        [Theory]
        [InlineData("ja-JP", "2026/03/05 14:07")]
        [InlineData("en-US", "3/5/2026 2:07 PM")]
        public void FormatDateTime_FollowsUiLanguage(string culture, string expected)
        {
            // The expected strings show a zero-padded 24-hour form for Japanese and a 12-hour form
            // with AM/PM for US English.
            Assert.Equal(expected, InCulture(culture, () => LocalizationHelper.FormatDateTime(new DateTime(2026, 3, 5, 14, 7, 0))));
        }
    }
}
