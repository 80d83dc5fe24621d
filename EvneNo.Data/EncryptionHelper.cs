using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using EvneNo.Unity;

namespace EvneNo
{
    public static class EncryptionHelper
    {
        private const int KeySize = 2048;
        private const int SaltSize = 16;
        private const int Iterations = 10000;

        /// <summary>
        /// An RSA provider over the named key container of the machine key store, created with a
        /// new key pair when missing; updateParams may change the parameters first.
        /// </summary>
        public static RSACryptoServiceProvider CreateRsaCryptoServiceProvider(string keyContainerName, Action<CspParameters> updateParams = null)
        {
            var parameters = new CspParameters
            {
                KeyContainerName = keyContainerName,
                Flags = CspProviderFlags.UseMachineKeyStore
            };
            updateParams?.Invoke(parameters);
            return new RSACryptoServiceProvider(KeySize, parameters);
        }

        /// <summary>
        /// AES-256 (CBC) with a key derived from the password (PBKDF2, random salt); the result is
        /// Base64 of salt, IV and cipher text. Null stays null.
        /// </summary>
        public static string EncryptData(string data, string password)
        {
            if (data == null)
                return null;

            var salt = new byte[SaltSize];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(salt);

            using (var aes = CreateAes(password, salt))
            using (var stream = new MemoryStream())
            {
                stream.Write(salt, 0, salt.Length);
                stream.Write(aes.IV, 0, aes.IV.Length);
                using (var crypto = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    var bytes = Encoding.UTF8.GetBytes(data);
                    crypto.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// Reverses EncryptData; a wrong password or damaged data throws CryptographicException.
        /// </summary>
        public static string DecryptData(string data, string password)
        {
            if (data == null)
                return null;

            var bytes = Convert.FromBase64String(data);
            var salt = new byte[SaltSize];
            Array.Copy(bytes, salt, SaltSize);
            using (var aes = CreateAes(password, salt))
            {
                var iv = new byte[aes.BlockSize / 8];
                Array.Copy(bytes, SaltSize, iv, 0, iv.Length);
                aes.IV = iv;
                int offset = SaltSize + iv.Length;
                using (var decryptor = aes.CreateDecryptor())
                {
                    var plain = decryptor.TransformFinalBlock(bytes, offset, bytes.Length - offset);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        private static SymmetricAlgorithm CreateAes(string password, byte[] salt)
        {
            if (password == null)
                throw new ArgumentNullException("password");

            // IEncryptionConfiguration, when registered, asks for the FIPS-validated implementation.
            var configuration = UnityContainerProvider.TryResolve<IEncryptionConfiguration>();
            SymmetricAlgorithm aes = (configuration != null && configuration.AesFipsCompliant) ? (SymmetricAlgorithm)new AesCryptoServiceProvider() : new AesManaged();
            using (var key = new Rfc2898DeriveBytes(password, salt, Iterations))
                aes.Key = key.GetBytes(32);
            return aes;
        }
    }
}
