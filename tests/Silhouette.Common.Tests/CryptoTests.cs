using System;
using Silhouette.Common.Crypto;
using Silhouette.Common.Util;
using Xunit;

namespace Silhouette.Common.Tests
{
    public class CryptoTests
    {
        [Fact]
        public void AESNoAuthentication_round_trips_with_a_random_iv_each_time()
        {
            var key = AESThenHMAC.NewKey();

            var first = AESNoAuthentication.SimpleEncrypt("qr code text", key);
            var second = AESNoAuthentication.SimpleEncrypt("qr code text", key);

            // The same text under the same key encrypts differently each time because each call
            // draws a new IV.
            Assert.NotEqual(first, second);
            Assert.Equal("qr code text", AESNoAuthentication.SimpleDecrypt(first, key));
            // A 16-byte key is refused with ArgumentException rather than used.
            Assert.Throws<ArgumentException>(() => AESNoAuthentication.SimpleEncrypt("x", new byte[16]));
        }

        [Fact]
        public void AESThenHMAC_round_trips_and_refuses_a_tampered_message_or_wrong_key()
        {
            var crypt = AESThenHMAC.NewKey();
            var auth = AESThenHMAC.NewKey();

            var encrypted = AESThenHMAC.SimpleEncrypt("smtp password", crypt, auth);
            Assert.Equal("smtp password", AESThenHMAC.SimpleDecrypt(encrypted, crypt, auth));

            var bytes = Convert.FromBase64String(encrypted);
            // Flipping a single bit anywhere in the message must make the HMAC check fail.
            bytes[20] ^= 1;
            // A failed check returns null rather than throwing, so callers have to test for null.
            Assert.Null(AESThenHMAC.SimpleDecrypt(Convert.ToBase64String(bytes), crypt, auth));
            Assert.Null(AESThenHMAC.SimpleDecrypt(encrypted, crypt, AESThenHMAC.NewKey()));
        }

        [Fact]
        public void TwoWayStringEncryption_round_trips_and_passes_empty_values_through()
        {
            var encrypted = TwoWayStringEncryption.EncryptString("wifi key");

            Assert.NotEqual("wifi key", encrypted);
            Assert.Equal("wifi key", TwoWayStringEncryption.DecryptString(encrypted));
            // Empty and null pass through unchanged, so blank settings need no special handling by
            // callers.
            Assert.Equal(string.Empty, TwoWayStringEncryption.EncryptString(string.Empty));
            Assert.Null(TwoWayStringEncryption.DecryptString(null));
        }

        [Fact]
        public void An_encryption_key_round_trips_through_its_encrypted_text()
        {
            var key = AESThenHMACEncryptionKey.Generate();

            // The text from ToString is enough to rebuild both the Crypt and the Auth halves.
            var copy = new AESThenHMACEncryptionKey(key.ToString());

            Assert.Equal(key.Crypt, copy.Crypt);
            Assert.Equal(key.Auth, copy.Auth);
        }
    }
}
