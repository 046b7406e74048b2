/*
 * Checks that Decrypt reverses Encrypt, and still does so after every '+' in the cipher text has
 * turned into a space, as URL form decoding does.
 */
using Xunit;

namespace PubClient.Tests
{
    public class EncryptionHelperTests
    {
        [Fact]
        public void Decrypt_UndoesEncrypt_AlsoAfterPlusBecameSpace()
        {
            string cipher = EncryptionHelper.Encrypt("brivinor-client-secret");

            // The sample must hold a '+', or the space case would test nothing.
            Assert.Contains('+', cipher);
            Assert.Equal("brivinor-client-secret", EncryptionHelper.Decrypt(cipher));
            Assert.Equal("brivinor-client-secret", EncryptionHelper.Decrypt(cipher.Replace('+', ' ')));
        }
    }
}
