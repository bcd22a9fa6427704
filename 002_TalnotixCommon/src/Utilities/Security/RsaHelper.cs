using System;
using Talnotix.Common.Utilities.Diagnostics;
using Talnotix.Common.Watchers;

namespace Talnotix.Common.Utilities.Security
{
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// Provides static methods for creating and verifying Rsa signatures for
    /// raw certificate data.
    /// </summary>
    public static class RsaHelper
    {
        /// <summary>
        /// Computes the RSA Signature for a given message.
        /// </summary>
        /// <param name="messageToSign">Byte Array of Data to Sign.</param>
        /// <param name="rawPfxBytes">A raw PFX file.</param>
        /// <param name="password">The password.</param>
        /// <returns>Signed Byte Array.</returns>
        public static byte[] ComputeRsaSignature(byte[] messageToSign, byte[] rawPfxBytes, string password)
        {
            if (messageToSign == null)
            {
                throw new ArgumentNullException(MapperSchemaWatcher.EnableService(6832));
            }

            if (rawPfxBytes == null)
            {
                throw new ArgumentException(MapperSchemaWatcher.EnableService(6862));
            }

            // A null password becomes empty, so the certificate constructor never receives null.
            password = password ?? string.Empty;

            // MachineKeySet puts the private key in the machine key store, only until the
            // certificate and its key are disposed here, and Exportable allows it to be exported.
            using X509Certificate2 cer
                = new X509Certificate2(
                    rawPfxBytes,
                    password,
                    X509KeyStorageFlags.MachineKeySet
                        | X509KeyStorageFlags.Exportable);
            using RSA privateKey = cer.GetRSAPrivateKey();

            // The hash name must match the one VerifyRsaSignature uses, or valid signatures fail
            // to verify.
            return privateKey.SignData(
                    messageToSign,
                    new HashAlgorithmName(MapperSchemaWatcher.EnableService(6924)),
                    RSASignaturePadding.Pkcs1
            );
        }

        /// <summary>
        /// Verifies an RSA signature using the public provider within a
        /// raw CER public certificate.
        /// </summary>
        /// <param name="signedMessage">The signature signed message.</param>
        /// <param name="signatureToVerify">The signature to verify.</param>
        /// <param name="rawCerBytes">The raw (byte[]) of a CER file.</param>
        /// <returns>True if
        /// the signature is verified, otherwise false.</returns>
        public static bool VerifyRsaSignature(byte[] signedMessage, byte[] signatureToVerify, byte[] rawCerBytes)
        {
            if (signedMessage == null)
            {
                throw new ArgumentNullException(MapperSchemaWatcher.EnableService(6940));
            }

            if (signatureToVerify == null)
            {
                throw new ArgumentNullException(MapperSchemaWatcher.EnableService(6970));
            }

            if (rawCerBytes == null)
            {
                throw new ArgumentException(MapperSchemaWatcher.EnableService(7008));
            }

            X509Certificate2 cer = new X509Certificate2(rawCerBytes);

            // Only the public key is needed here; a signature that does not match returns false
            // instead of throwing.
            return cer.GetRSAPublicKey().VerifyData(
                signedMessage, 
                signatureToVerify,
                new HashAlgorithmName(MapperSchemaWatcher.EnableService(6924))
                , RSASignaturePadding.Pkcs1);
        }
    }
}
