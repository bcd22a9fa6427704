/*
 * Loads a list of allowed root certificate thumbprints from an encrypted file and installs a
 * process-wide server certificate check through ServicePointManager. With thumbprints, a
 * certificate passes only when the platform reports no policy errors and the chain's root matches
 * one of them; with an empty list, having no policy errors is enough. Each setup replaces the
 * callback set before, so the last call wins. Pinned-mode rejections go to the caller's warning
 * callback as an indented chain from the root down, and CertificateValidationEnabled tells which
 * mode was last installed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Talnotix.Common.Extensions;

namespace Talnotix.Common.Utilities.Security
{
    public static class CertificateHelper
    {
        /// <summary>
        /// Derived once per process from a constant, so every file load decrypts with the same key.
        /// </summary>
        private static readonly byte[] _thumbprintFileKey = "ea1c1dfa-9c61-4519-979f-9ea251c95cb6".ToUtf8().Sha256();
        private static readonly string[] _lineSeparators = {Environment.NewLine};
        /// <summary>
        /// Set only by the setup methods: true after pinned mode, false after the no-pin mode, and
        /// false before any setup.
        /// </summary>
        private static bool _certificateValidationEnabled;

        public static bool CertificateValidationEnabled
        {
            get { return _certificateValidationEnabled; }
            private set { _certificateValidationEnabled = value; }
        }

        [
            SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
                Justification = "All possible exceptions are re-thrown."),
            SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
                Justification = "Normal library code.")]
        public static string[] LoadPinnedCertificateThumbprints(string allowedRootThumbprintFileName)
        {
            // Decrypts the whole file, splits on Environment.NewLine, drops blank lines and trims
            // the rest; e.g. on Windows "AB12\r\n\r\n cd34 \r\n" yields ["AB12", "cd34"]. Any read
            // or decryption failure surfaces as InvalidOperationException naming the file, with
            // the cause as inner exception.
            try
            {
                return
                    File.ReadAllBytes(allowedRootThumbprintFileName)
                        .DecryptWithAes(_thumbprintFileKey)
                        .ToUtf8String()
                        .Split(_lineSeparators, StringSplitOptions.None)
                        .Where(line => !string.IsNullOrWhiteSpace(line))
                        .Select(line => line.Trim())
                        .ToArray();
            }
            catch (Exception exception)
            {
                throw new InvalidOperationException(
                    string.Format("Loading of root certificate failed from: '{0}'!", allowedRootThumbprintFileName),
                    exception);
            }
        }

        public static void SetupServerCertificateValidation(string[] allowedRootThumbprints, Action<string> warnLog)
        {
            // A null array makes Any throw before any callback is changed.
            if (allowedRootThumbprints.Any())
            {
                SetupPinnedCertificateValidation(allowedRootThumbprints, warnLog);
                return;
            }

            // No pinning: only the platform's own verdict counts, and failures are not logged.
            ServicePointManager.ServerCertificateValidationCallback =
                new RemoteCertificateValidationCallback(
                    (sender, certificate, chain, errors) => errors == SslPolicyErrors.None);
            CertificateValidationEnabled = false;
        }

        private static void SetupPinnedCertificateValidation(string[] allowedRootThumbprints, Action<string> warnLog)
        {
            ServicePointManager.ServerCertificateValidationCallback =
                (sender, certificate, chain, errors) =>
                {
                    // Rejects and logs when there is nothing to check or the platform already
                    // found a policy error, so pinning never overrides a failed chain.
                    if ((certificate == null) || (chain == null) || (errors != SslPolicyErrors.None))
                    {
                        LogCertificateChain(chain, errors, warnLog);
                        return false;
                    }

                    var chainElements = chain.ChainElements;
                    // Chain elements run from the server certificate to the root, so the last
                    // element is the root; e.g. a three-element chain compares element 2.
                    var thumbprint = chainElements[chainElements.Count - 1].Certificate.Thumbprint;

                    for (var i = 0; i < allowedRootThumbprints.Length; ++i)
                    {
                        if (allowedRootThumbprints[i].Equals(thumbprint, StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }

                    // Reached only with no policy errors, so the log line shows the chain without
                    // an error prefix.
                    LogCertificateChain(chain, errors, warnLog);
                    return false;
                };

            CertificateValidationEnabled = true;
        }

        private static void LogCertificateChain(X509Chain chain, SslPolicyErrors errors, Action<string> warnLog)
        {
            var builder = new StringBuilder(Environment.NewLine);
            var level = 0;
            if (chain != null)
            {
                // Walks from root to leaf, adding 4 spaces per level: the root gets 4, the next 8,
                // and so on.
                for (var index = chain.ChainElements.Count - 1; index >= 0; --index)
                {
                    AppendCertificate(builder, chain.ChainElements[index].Certificate, level += 4);
                }
            }

            warnLog((errors == SslPolicyErrors.None
                ? string.Format("Server certificate chain:{0}", builder)
                : string.Format("{0} - server certificate chain:{1}", errors, builder)));
        }

        /// <summary>
        /// Writes four lines per certificate at the given indent: issuer, subject, thumbprint and
        /// expiry, each quoted and tagged o, s, t and e.
        /// </summary>
        private static void AppendCertificate(StringBuilder builder, X509Certificate2 certificate, int indent)
        {
            var prefix = new string(' ', indent);
            builder.Append(prefix);
            builder.Append("o='");
            builder.Append(certificate.Issuer);
            builder.Append('\'');
            builder.Append(Environment.NewLine);
            builder.Append(prefix);
            builder.Append("s='");
            builder.Append(certificate.Subject);
            builder.Append('\'');
            builder.Append(Environment.NewLine);
            builder.Append(prefix);
            builder.Append("t='");
            builder.Append(certificate.Thumbprint);
            builder.Append('\'');
            builder.Append(Environment.NewLine);
            builder.Append(prefix);
            builder.Append("e='");
            builder.Append(certificate.NotAfter.ToRfc8601(false));
            builder.Append('\'');
            builder.Append(Environment.NewLine);
        }
    }
}
