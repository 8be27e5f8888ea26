/*
 * Checks that ClassEncrypt round-trips Japanese and ASCII text for both a long and a short key,
 * and that decrypting text it never produced throws.
 */
using Xunit;

namespace FileTimeChanger.Tests
{
    public class ClassEncryptTests
    {
        [Theory]
        [InlineData("a test key longer than eight bytes")]
        [InlineData("short")]
        public void DecryptStringReturnsEncryptedText(string key)
        {
            var encrypted = ClassEncrypt.EncryptString("テキスト text", key);

            Assert.NotEqual("テキスト text", encrypted);
            Assert.Equal("テキスト text", ClassEncrypt.DecryptString(encrypted, key));
        }

        [Fact]
        public void DecryptStringOfTextNeverEncryptedThrows()
        {
            // Any exception type is accepted, since only the failure itself matters here.
            Assert.ThrowsAny<Exception>(() => ClassEncrypt.DecryptString("ABCDEFGH", "short"));
        }
    }
}
