using System;
using System.IO;
using System.Linq;
using Talnotix.Common.Extensions;
using Talnotix.Common.Utilities.Security;
using Talnotix.Shared;

using Talnotix.Common.Watchers;
namespace Talnotix.Common.Utilities
{
    /// <summary>
    /// Helper class for reading/writing Transportal Profile for ApiClient (.rest)
    /// </summary>
    public static class ApiProfileHelper
    {
        public static readonly byte[] RawPublicCertificate;
        private static readonly byte[] s_ProfileKey;
        static ApiProfileHelper()
        {
StrategyProduct.VerifyMerchant();
            RawPublicCertificate = MapperSchemaWatcher.EnableService(1460)
                .Trim()
                .ToUtf8();
            s_ProfileKey = MapperSchemaWatcher.EnableService(3424).ToUtf8().Sha256();
        }
        /// <summary>
        /// Parses binary .rest profile into Json content
        /// </summary>
        /// <param name="profileBytes">Contents of the .rest file</param>
        /// <param name="rawCerBytes">Raw bytes of the Sharebox RSA Fingerprint (sharebox.cer)</param>
        /// <returns>Sharebox API Profile in Json format</returns>
        public static string Parse(byte[] profileBytes, byte[] rawCerBytes)
        {
            // A profile is body plus a 128-byte signature, so anything of 128 bytes or less cannot
            // hold a body and is rejected before copying.
            if (profileBytes == null || profileBytes.Length <= 128)
            {
                throw new InvalidDataException(MapperSchemaWatcher.EnableService(1242));
            }

            // Extract signature as a last 128 bytes of the file
            var signatureBytes = new byte[128];
            // The signature is taken from the tail; everything before it is the encrypted body,
            // which is what Generate signs.
            Array.Copy(profileBytes, profileBytes.Length - 128, signatureBytes, 0, 128);
            var bodyBytes = new byte[profileBytes.Length - 128];
            Array.Copy(profileBytes, 0, bodyBytes, 0, bodyBytes.Length);
            // The signature is checked before decryption, so a body that fails verification is
            // never decrypted.
            if (!RsaHelper.VerifyRsaSignature(bodyBytes, signatureBytes, rawCerBytes))
            {
                throw new InvalidDataException(MapperSchemaWatcher.EnableService(1316));
            }
            try
            {
                return bodyBytes
                    .DecryptWithAes(s_ProfileKey)
                    .ToUtf8String();
            }
            catch (Exception exc)
            {
                // Any decryption or UTF-8 failure is rewrapped as InvalidDataException, so callers
                // handle one exception type for bad profiles.
                throw new InvalidDataException(MapperSchemaWatcher.EnableService(1392), exc);
            }
        }
        /// <summary>
        /// Generates Sharebox API profile from Json content
        /// </summary>
        /// <param name="profileJson">Api Profile in Json format</param>
        /// <param name="rawPfxBytes">Raw bytes of the PKCS#12 file (pfx) with client-specific keys</param>
        /// <param name="password">Password of the PKCS#12 file</param>
        /// <returns>Bytes ready to be saved into a Sharebox Api Profile (.rest)</returns>
        public static byte[] Generate(string profileJson, byte[] rawPfxBytes, string password)
        {
            // Encrypt first, then sign the ciphertext; Parse relies on this order and on the
            // signature being appended last.
            var body = profileJson.ToUtf8().EncryptWithAes(s_ProfileKey);
            var signature = RsaHelper.ComputeRsaSignature(body, rawPfxBytes, password);
            // The signature length must match the 128 bytes Parse strips off the end.
            return body.Concat(signature).ToArray();
        }
    }
}
