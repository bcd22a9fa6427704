/**
 *      @(#) CryptographyExtensions.cs
 *
 *      Extension methods for string and byte[] to hash or encrypt/decrypt.
 */

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.IO;
using System.Reflection;
using System.Text;
using Talnotix.Common.Attributes;
using Talnotix.Common.Utilities.Security;

namespace Talnotix.Common.Extensions
{
    /// <summary>
    /// Extensions for Cryptography convinience
    /// </summary>
    public static class CryptographyExtensions
    {
        #region "Variables"
        private static readonly char[] m_HexChars;
        private static readonly ConcurrentDictionary<Type, PropertyInfo[]> m_EncryptedProperties;
        #endregion

        #region "Constructor"

        /// <summary>
        /// Static constructor
        /// </summary>
        static CryptographyExtensions()
        {
            // Lookup table of 512 chars, two lowercase hex digits per byte value, so byte b maps
            // to entries 2b and 2b+1; for example 0x1F maps to entries 62 and 63, '1' and 'f'.
            m_HexChars          = Enumerable.Range(0, 256).SelectMany(i => i.ToString("x2")).ToArray();
            // Cache of marked properties per runtime type, filled lazily and shared across threads
            // by the property encryption methods.
            m_EncryptedProperties = new ConcurrentDictionary<Type, PropertyInfo[]>();
        }
        #endregion

        #region "Slow operations"

        /// <summary>
        /// Implements PBKDF2 with SHA1
        /// </summary>
        public static byte[] Pbkdf2(this string password, byte[] salt, int iterations)
        {
            if(password == null)
            {
                throw new ArgumentNullException("password");
            }

            if(salt == null)
            {
                throw new ArgumentNullException("salt");
            }

            if(iterations <= 0)
            {
                throw new ArgumentOutOfRangeException("iterations", "Value should be greater than 0.");
            }

            using var pdb = new Rfc2898DeriveBytes(password, salt)
                      {
                          IterationCount = iterations
                      };

            // Derives 20 bytes, the SHA-1 output length, so a single PBKDF2 block is computed.
            return pdb.GetBytes(20);
        }
        #endregion

        #region "Extensions"

        /// <summary>
        /// Computes the 32-bit cyclic redundancy checksum using a UTF-8 encoding.
        /// </summary>
        public static string Crc32(this string value)
        {
            return Crc32(value, Encoding.UTF8);
        }

        /// <summary>
        /// Computes the 32-bit cyclic redundancy checksum.
        /// </summary>
        public static string Crc32(this string value, Encoding encoding)
        {
            using (Crc32 hash = new Crc32())
            {
                return ComputeHashString(hash, value, encoding);
            }
        }

        /// <summary>
        /// Computes the specified byte array.
        /// </summary>
        public static byte[] Crc32(this byte[] value)
        {
            using (Crc32 hash = new Crc32())
            {
                return hash.ComputeHash(value);
            }
        }

        /// <summary>
        /// Computes the specified string using UTF-8 encoding.
        /// </summary>
        public static string Md5(this string value)
        {
            return Md5(value, Encoding.UTF8);
        }

        /// <summary>
        /// Computes the specified string.
        /// </summary>
        public static string Md5(this string value, Encoding encoding)
        {
            using (MD5CryptoServiceProvider hash = new MD5CryptoServiceProvider())
            {
                return ComputeHashString(hash, value, encoding);
            }
        }

        /// <summary>
        /// Computes the specified byte array.
        /// </summary>
        public static byte[] Md5(this byte[] value)
        {
            using (MD5CryptoServiceProvider hash = new MD5CryptoServiceProvider())
            {
                return hash.ComputeHash(value);
            }
        }

        /// <summary>
        /// Computes the specified string using UTF-8 encoding.
        /// </summary>
        public static string Sha160(this string value)
        {
            return Sha160(value, Encoding.UTF8);
        }

        /// <summary>
        /// Computes the specified string.
        /// </summary>
        public static string Sha160(this string value, Encoding encoding)
        {
            using (SHA1Managed hash = new SHA1Managed())
            {
                return ComputeHashString(hash, value, encoding);
            }
        }

        /// <summary>
        /// Computes the specified byte array.
        /// </summary>
        public static byte[] Sha160(this byte[] value)
        {
            using (SHA1Managed hash = new SHA1Managed())
            {
                return hash.ComputeHash(value);
            }
        }

        /// <summary>
        /// Computes the specified string using UTF-8 encoding.
        /// </summary>
        public static string Sha256(this string value)
        {
            return Sha256(value, Encoding.UTF8);
        }

        /// <summary>
        /// Computes the specified string.
        /// </summary>
        public static string Sha256(this string value, Encoding encoding)
        {
            using (SHA256Managed hash = new SHA256Managed())
            {
                return ComputeHashString(hash, value, encoding);
            }
        }

        /// <summary>
        /// Computes the specified byte array.
        /// </summary>
        public static byte[] Sha256(this byte[] value)
        {
            using (SHA256Managed hash = new SHA256Managed())
            {
                return hash.ComputeHash(value);
            }
        }

        /// <summary>
        /// Computes the specified string using UTF-8 encoding.
        /// </summary>
        public static string Sha512(this string value)
        {
            return Sha512(value, Encoding.UTF8);
        }

        /// <summary>
        /// Computes the specified string.
        /// </summary>
        public static string Sha512(this string value, Encoding encoding)
        {
            using (SHA512Managed sha512 = new SHA512Managed())
            {
                return ComputeHashString(sha512, value, encoding);
            }
        }

        /// <summary>
        /// Computes the specified byte array.
        /// </summary>
        public static byte[] Sha512(this byte[] value)
        {
            using (SHA512Managed hash = new SHA512Managed())
            {
                return hash.ComputeHash(value);
            }
        }

        /// <summary>
        /// Hashes the string bytes in the given encoding and returns the digest as lowercase hex,
        /// two characters per byte.
        /// </summary>
        private static string ComputeHashString(HashAlgorithm hash,
                                                string        value,
                                                Encoding      encoding)
        {
            var hashBytes = hash.ComputeHash(encoding.GetBytes(value));

            return string.Concat(hashBytes.Select(b => string.Format(@"{0:x2}",
                                                                     b)));
        }

        /// <summary>
        /// Converts the an array of bytes to a hex string.
        /// </summary>
        /// <param name="bytes">Bytes to convert</param>
        public static string ToHex(this byte[] bytes)
        {
            if(bytes == null)
            {
                throw new ArgumentNullException("bytes");
            }

            var chars = new char[bytes.Length * 2];

            var i = 0;
            var j = 0;

            while(i < bytes.Length)
            {
                // Doubling the byte value gives the index of its first hex character in the table;
                // the second sits just after it.
                var temp = bytes[i] << 1;

                chars[j]     = m_HexChars[temp];
                // j is advanced here and again at the end of the loop, so each byte fills two
                // characters of output.
                chars[++j] = m_HexChars[temp + 1];
                i++;
                j++;
            }

            return new string(chars);
        }

        /// <summary>
        /// Converts the an array of bytes to a hex string using the specified separator.
        /// </summary>
        /// <param name="bytes">Bytes to convert</param>
        /// <param name="separator">Separator</param>
        /// <returns>Hex-string</returns>
        public static string ToHex(this byte[] bytes, char separator)
        {
            // BitConverter already separates bytes with '-', so no replacement is needed in this
            // case.
            if(separator == '-')
            {
                return BitConverter.ToString(bytes).ToLowerInvariant();
            }

            return BitConverter.ToString(bytes).Replace("-", separator.ToString()).ToLowerInvariant();
        }

        /// <summary>
        /// Encrypt or decrypt using the XOR algorithm. The calling bytes are overriden by the process.
        /// </summary>
        /// <param name="plainBytes">Bytes to encrypt/decrypt</param>
        /// <param name="encryptionKey">Encyption key</param>
        public static void EncryptWithXor(this byte[] plainBytes,
                                          byte[]      encryptionKey)
        {
            if(plainBytes == null || plainBytes.Length == 0)
            {
                throw new ArgumentException("Unable to encrypt/decrypt given value, null or empty.", "plainBytes");
            }

            if(encryptionKey == null || encryptionKey.Length == 0)
            {
                throw new ArgumentException("Encryption key must not be null or empty.", "encryptionKey");
            }

            // The key repeats cyclically; j wraps to 0 after the last key byte, so keys shorter
            // than the data are reused.
            var j = 0;
            var k = plainBytes.Length;
            var l = encryptionKey.Length;

            for(var i = 0; i < k; ++i)
            {
                plainBytes[i] ^= encryptionKey[j];

                if(++j >= l)
                {
                    j = 0;
                }
            }
        }

        /// <summary>
        /// Encrypt or decrypt using the XOR algorithm. The calling bytes are overriden by the process.
        /// </summary>
        /// <param name="encryptedBytes">Bytes to encrypt/decrypt</param>
        /// <param name="encryptionKey">Encyption key</param>
        public static void DecryptWithXor(this byte[] encryptedBytes,
                                          byte[]      encryptionKey)
        {
            // XOR is its own inverse, so decryption is the same operation applied again with the
            // same key.
            EncryptWithXor(encryptedBytes, encryptionKey);
        }

        /// <summary>
        /// Encrypt using the RC4 algorithm.
        /// </summary>
        /// <param name="plainBytes">Bytes to encrypt/decrypt</param>
        /// <param name="encryptionKey">Encyption key</param>
        /// <returns>Encrypted bytes.</returns>
        public static byte[] EncryptWithRc4(this byte[] plainBytes,
                                            byte[]      encryptionKey)
        {
            if(plainBytes == null || plainBytes.Length == 0)
            {
                throw new ArgumentException("Unable to encrypt/decrypt given value, null or empty.", "plainBytes");
            }

            if(encryptionKey == null || encryptionKey.Length == 0)
            {
                throw new ArgumentException("Encryption key must not be null or empty.", "encryptionKey");
            }

            var rc4    = new Rc4(encryptionKey);
            var result = new byte[plainBytes.Length];

            // RC4 works in place, so it runs on a copy and the caller's array is left unchanged.
            Array.Copy(plainBytes, result, plainBytes.Length);
            rc4.Process(result);

            return result;
        }

        /// <summary>
        /// Decrypt using the RC4 algorithm.
        /// </summary>
        /// <param name="encryptedBytes">Bytes to encrypt/decrypt</param>
        /// <param name="encryptionKey">Encyption key</param>
        /// <returns>Decrypted bytes.</returns>
        public static byte[] DecryptWithRc4(this byte[] encryptedBytes,
                                            byte[]      encryptionKey)
        {
            // RC4 is a symmetric stream cipher, so decryption uses the same keystream as
            // encryption.
            return EncryptWithRc4(encryptedBytes, encryptionKey);
        }

        /// <summary>
        /// Picks the buffer size: 320 KB for seekable streams longer than 320 KB, otherwise 4 KB.
        /// </summary>
        private static Int32 GetBufferSize(Stream stream)
        {
            const Int32 normal = 4 * 1024;
            const Int32 large = 80 * normal;

            // Streams that cannot seek have no Length, so they always get the small buffer.
            return stream.CanSeek && stream.Length > large ? large : normal;
        }

        /// <summary>
        /// Output layout: a 16-byte random IV first, then AES-256-CBC ciphertext with PKCS7
        /// padding. flushAction, when given, runs after every chunk is written.
        /// </summary>
        public static void EncryptWithAes(this Stream plainStream,
                                          Stream      outputStream,
                                          byte[]      encryptionKey,
                                          Action      flushAction)
        {
            const Int32 ivLength = 16;

            if(encryptionKey == null || encryptionKey.Length != 32)
            {
                throw new ArgumentException("Encryption key must be 32 bytes", "encryptionKey");
            }

            using (var aes = new AesManaged())
            {
                aes.KeySize = 256;
                aes.Key     = encryptionKey;
                aes.Mode    = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;

                using (var encryptor = aes.CreateEncryptor(aes.Key, aes.IV))
                {
                    // The IV is written in clear ahead of the ciphertext, where DecryptWithAes
                    // reads it back; it must come before any ciphertext.
                    outputStream.Write(aes.IV, 0, ivLength);

                    using (var cs = new CryptoStream(outputStream,
                                                     encryptor,
                                                     CryptoStreamMode.Write))
                    {
                        var bytes = new Byte[GetBufferSize(plainStream)];
                        Int32 read;

                        while((read = plainStream.Read(bytes, 0, bytes.Length)) != 0)
                        {
                            cs.Write(bytes, 0, read);

                            if(flushAction != null)
                            {
                                flushAction();
                            }
                        }

                        // Writes the final padded block; without it the last partial block is lost
                        // and decryption fails.
                        cs.FlushFinalBlock();
                    }
                }
            }
        }

        /// <summary>
        /// Encrypt a stream with the AES 256 algorithm.
        /// </summary>
        /// <param name="plainStream">Plain stream</param>
        /// <param name="outputStream">Output stream. Please make sure this stream has enough capacity for the encryption.</param>
        /// <param name="encryptionKey">Encryption key (Lenght must be 32 bytes)</param>
        public static void EncryptWithAes(this Stream plainStream,
                                          Stream      outputStream,
                                          byte[]      encryptionKey)
        {
            plainStream.EncryptWithAes(outputStream, encryptionKey, null);
        }

        /// <summary>
        /// Encrypt bytes with the AES 256 algorithm.
        /// </summary>
        /// <param name="plainBytes">Bytes to encrypt</param>
        /// <param name="encryptionKey">Encryption key (Lenght must be 32 bytes)</param>
        /// <returns>Encrypted bytes</returns>
        public static byte[] EncryptWithAes(this byte[] plainBytes,
                                            byte[]      encryptionKey)
        {
            // Throws on an empty array; a null array fails here as well, before any key check.
            if(plainBytes.Length == 0)
            {
                throw new ArgumentException("Cannot encrypt empty stream", "plainBytes");
            }

            using (var msp = new MemoryStream(plainBytes))
            {
                using (var mso = new MemoryStream())
                {
                    msp.EncryptWithAes(mso, encryptionKey);
                    // The result holds the 16-byte IV followed by the ciphertext.
                    return mso.ToArray();
                }
            }
        }

        /// <summary>
        /// Decrypt a stream with the AES 256 algorithm.
        /// </summary>
        /// <param name="encryptedStream">Encrypted stream</param>
        /// <param name="outputStream">Output stream.</param>
        /// <param name="encryptionKey">Encryption key (Lenght must be 32 bytes)</param>
        public static void DecryptWithAes(this Stream encryptedStream,
                                          Stream      outputStream,
                                          byte[]      encryptionKey,
                                          Action      flushAction)
        {
            const Int32 ivLength = 16;

            if(encryptionKey == null || encryptionKey.Length != 32)
            {
                throw new ArgumentException("Encryption key must be 32 bytes", "encryptionKey");
            }

            using (var aes = new AesManaged())
            {
                aes.Mode    = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.KeySize = 256;
                aes.Key     = encryptionKey;

                var iv = new byte[ivLength];

                // Consumes the leading 16-byte IV, leaving the stream at the start of the
                // ciphertext, which the crypto stream then reads; a short read is repeated.
                encryptedStream.ReadAtLeast(iv,
                                            iv.Length,
                                            false);

                aes.IV = iv;

                using (var decryptor = aes.CreateDecryptor())
                {
                    using (var cs = new CryptoStream(encryptedStream,
                                                     decryptor,
                                                     CryptoStreamMode.Read))
                    {
                        // The buffer is sized from the encrypted stream, whose length includes the
                        // IV and padding.
                        var bytes = new Byte[GetBufferSize(encryptedStream)];
                        Int32 read;

                        while((read = cs.Read(bytes, 0, bytes.Length)) != 0)
                        {
                            outputStream.Write(bytes, 0, read);

                            if(flushAction != null)
                            {
                                flushAction();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decrypt a stream with the AES 256 algorithm.
        /// </summary>
        /// <param name="encryptedStream">Encrypted stream</param>
        /// <param name="outputStream">Output stream.</param>
        /// <param name="encryptionKey">Encryption key (Lenght must be 32 bytes)</param>
        public static void DecryptWithAes(this Stream encryptedStream,
                                          Stream      outputStream,
                                          byte[]      encryptionKey)
        {
            encryptedStream.DecryptWithAes(outputStream, encryptionKey, null);
        }

        /// <summary>
        /// Decrypt bytes with the AES 256 algorithm.
        /// </summary>
        /// <param name="encryptedBytes">Bytes to decrypt</param>
        /// <param name="encryptionKey">Encryption key (Lenght must be 32 bytes)</param>
        public static byte[] DecryptWithAes(this byte[] encryptedBytes,
                                            byte[]      encryptionKey)
        {
            // At least one byte beyond the 16-byte IV is required; with valid input the ciphertext
            // is a whole number of 16-byte blocks.
            if(encryptedBytes.Length <= 16)
            {
                throw new ArgumentException("Unable to decrypt empty or too short stream. At least 16 bytes are required.", "encryptedBytes");
            }

            using (var mse = new MemoryStream(encryptedBytes))
            {
                using (var mso = new MemoryStream())
                {
                    mse.DecryptWithAes(mso, encryptionKey);
                    return mso.ToArray();
                }
            }
        }

        /// <summary>
        /// Calculates the size in bytes for the encrypted data using AES 256
        /// </summary>
        /// <param name="originalSize">Original size in bytes for the data to encrypt.</param>
        /// <returns>Calculated value in bytes</returns>
        /// <remarks>
        /// See: http://stackoverflow.com/a/6352853
        /// </remarks>
        public static Int64 CalculateAesEncryptedDataSize(Int64 originalSize)
        {
            // IV plus PKCS7-padded ciphertext: padding always adds 1 to 16 bytes. For example 100
            // bytes gives (6+1)*16+16 = 128, and 32 bytes gives 48+16 = 64.
            return ((originalSize / 16) + 1) * 16 + 16;
        }

        /// <summary>
        /// ByteArray XOR operator
        /// </summary>
        public static void Xor(this byte[] bytes, byte[] xorBytes)
        {
            // Both arrays must be the same length; the first array is modified in place.
            if(bytes.Length != xorBytes.Length)
            {
                throw new ArgumentOutOfRangeException("bytes", "Cannot xor arrays which are not of the same length.");
            }

            for(var i = 0; i < bytes.Length; i++)
            {
                bytes[i] ^= xorBytes[i];
            }
        }

        /// <summary>
        /// Encrypts string properties marked with the <see cref="EncryptedPropertyAttribute"/> attribute
        /// in-place (the <code>input</code> item calling this method will also get it's properties altered).
        /// </summary>
        /// <typeparam name="T">Type of the object to encrypt properties for. Must be a reference type.</typeparam>
        /// <param name="input">Object calling the method. The properties might be overwritten in the item.</param>
        /// <param name="encryptionKey">Key to use for encryption</param>
        /// <returns>New cloned object of type <typeparamref name="T"/> with all it's proeprties encrypted</returns>
        public static T EncryptProperties<T>(this T input,
                                             byte[] encryptionKey) where T : class, ICloneable
        {
            // A null key returns the same instance unchanged; otherwise a clone with encrypted
            // properties is returned.
            return input == null ?
                       null :
                       encryptionKey != null ?
                           ConvertProperties(input, encryptionKey, false) :
                           input;
        }

        /// <summary>
        /// Decrypts string properties marked with the <see cref="EncryptedPropertyAttribute"/> attribute
        /// in-place (the <code>input</code> item calling this method will also get it's properties altered).
        /// </summary>
        /// <typeparam name="T">Type of the object to encrypt properties for. Must be a reference type.</typeparam>
        /// <param name="input">Object calling the method. The properties might be overwritten in the item.</param>
        /// <param name="encryptionKey">Key to use for decryption</param>
        /// <returns>New cloned object of type <typeparamref name="T"/> with all it's proeprties encrypted</returns>
        public static T DecryptProperties<T>(this T input,
                                             byte[] encryptionKey) where T : class, ICloneable
        {
            // A null key returns the input itself; otherwise a decrypted clone is returned.
            return input == null ?
                       null :
                       encryptionKey != null ?
                           ConvertProperties(input, encryptionKey, true) :
                           input;
        }

        /// <summary>
        /// Encrypts to Base64 text, or decrypts from it when the flag is set. Null and empty values
        /// pass through unchanged.
        /// </summary>
        private static String ConvertString(String value,
                                            Byte[] encryptionKey,
                                            Boolean decrypt)
        {
            if(String.IsNullOrEmpty(value))
            {
                return value;
            }

            try
            {
                // Encryption runs UTF-8, AES, then Base64; decryption runs Base64, AES, then
                // UTF-8.
                value = !decrypt ? value.ToUtf8().EncryptWithAes(encryptionKey).ToBase64() : value.FromBase64().DecryptWithAes(encryptionKey).ToUtf8String();
            }
            catch(CryptographicException)
            {
                // A value that fails to decrypt becomes null instead of throwing, so one bad
                // property does not stop the rest.
                value = null;
            }

            return value;
        }

        /// <summary>
        /// Builds a new array for an array or list property value. Strings are converted one at a
        /// time, cloneable elements are processed recursively, and other elements are copied over
        /// as they are.
        /// </summary>
        private static Object ConvertArray(Object   value,
                                           Type     type,
                                           Byte[]   itemEncryptionKey,
                                           Byte[]   stringEncryptionKey,
                                           Boolean  decrypt)
        {
            if(value == null)
            {
                return null;
            }

            var strings = value as String[];

            if(strings != null)
            {
                var converted = new String[strings.Length];

                for(var i = 0; i < strings.Length; i++)
                {
                    // Null entries stay null in the new array.
                    if(strings[i] != null)
                    {
                        converted[i] = ConvertString(strings[i],
                                                     stringEncryptionKey,
                                                     decrypt);
                    }
                }

                return converted;
            }

            var arr = value as Array;

            // Values that are not arrays give null, which clears the property on the clone.
            if(arr == null)
            {
                return null;
            }

            // For arrays the element type is used; for List<T> it is the generic argument.
            var ret = Array.CreateInstance(type.GetElementType() ?? type.GetGenericArguments().First(),
                                           arr.Length);

            var j = 0;

            foreach(var arrayItem in arr)
            {
                ret.SetValue(arrayItem is ICloneable item ?
                                 ConvertProperties(item, itemEncryptionKey, decrypt) :
                                 arrayItem,
                             j++);
            }

            return ret;
        }

        private static T ConvertProperties<T>(T       input,
                                              Byte[]  encryptionKey,
                                              Boolean decrypt) where T : class, ICloneable
        {
            if(encryptionKey == null)
            {
                throw new ArgumentNullException("encryptionKey");
            }

            if(encryptionKey.Length != 32)
            {
                throw new ArgumentException("Encryption key must be 32 bytes", "encryptionKey");
            }

            // Only properties carrying EncryptedPropertyAttribute are handled. The list is
            // computed once per type and reused.
            var properties = m_EncryptedProperties.GetOrAdd(input.GetType(),
                                                            t => t.GetRuntimeProperties()
                                                                  .Where(p => p.CustomAttributes.Any(ca => ca.AttributeType == typeof(EncryptedPropertyAttribute)))
                                                                  .ToArray());

            // The input is cloned once here, and only the clone is written to. Values are read
            // from the input, so later changes do not feed back into the read.
            var clone = input.Clone();

            foreach(var prop in properties)
            {
                var val = prop.GetValue(input);

                if(val == null)
                {
                    continue;
                }

                var pt = prop.PropertyType;

                if(pt == typeof(String))
                {
                    prop.SetValue(clone, ConvertString(val as String, encryptionKey, decrypt));
                    continue;
                }

                if(pt.IsArray)
                {
                    var ret = ConvertArray(val, pt, encryptionKey, encryptionKey, decrypt);
                    prop.SetValue(clone, ret);
                    continue;
                }

                // Value-type properties other than strings and arrays are skipped.
                if(!pt.IsClass)
                {
                    continue;
                }

                // A list is converted through its array form and then rebuilt with the
                // List<T>(IEnumerable<T>) constructor.
                if(pt.IsGenericType && pt.GetGenericTypeDefinition() == typeof(List<>))
                {
                    var mi  = pt.GetMethod("ToArray");

                    if(mi == null)
                    {
                        throw new ArgumentNullException(nameof(mi));
                    }

                    var ret = ConvertArray(mi.Invoke(val, null),
                                           pt,
                                           encryptionKey,
                                           encryptionKey,
                                           decrypt);

                    var lst = Activator.CreateInstance(pt, ret);

                    prop.SetValue(clone, lst);
                }
                else
                {
                    // Other reference types are processed recursively only when cloneable;
                    // otherwise the clone keeps the value it got from Clone.
                    if(val is ICloneable cloneable)
                    {
                        prop.SetValue(clone, ConvertProperties(cloneable, encryptionKey, decrypt));
                    }
                }
            }

            return (T)clone;
        }
        #endregion
    }
}
