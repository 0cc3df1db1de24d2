/*
 * Encrypts byte arrays and streams into files and decrypts them back with one AES key shared
 * across the app. InitializeAsync derives the key once from a random password kept in
 * SecureStorage, so each launch rebuilds the same key and files from earlier sessions stay
 * readable. Each public method calls EnsureInitializedAsync first. Every written file is a 16-byte
 * random IV followed by the AES ciphertext, and DecryptAsync reads that layout back.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;

namespace Alvalio.Services
{
    public static class EncryptionService
    {
        /// <summary>
        /// The 32-byte AES-256 key; null until InitializeAsync has run.
        /// </summary>
        private static byte[] Key;
        /// <summary>
        /// Name of the SecureStorage entry that holds the generated password, not the password
        /// itself.
        /// </summary>
        private const string PasswordKey = "yalla_namako_yalla_samal_kuko_craquer_yalla_nga_goumba";
        private const string IVKey = "denkeu_nako_yalla_ak_sen_touba";
        private static readonly object _lock = new object();
        private static bool _initialized = false;

        public static async Task InitializeAsync()
        {
            if (_initialized) return;

            // The SecureStorage calls below block with GetResult because C# does not allow await
            // inside a lock body.
            lock (_lock)
            {
                // Rechecked under the lock because another caller may have finished initialization
                // while this one waited, so the password is generated and stored at most once.
                if (_initialized) return;

                // Récupérer ou générer le mot de passe
                var password = SecureStorage.GetAsync(PasswordKey).GetAwaiter().GetResult();
                // A missing or empty entry means a first run or cleared storage, so a new
                // 32-character password is generated and saved; files encrypted under an earlier
                // key then no longer decrypt.
                if (string.IsNullOrEmpty(password))
                {
                    password = GenerateRandomPassword(32);
                    SecureStorage.SetAsync(PasswordKey, password).GetAwaiter().GetResult();
                }

                // Générer la clé
                var salt = Encoding.UTF8.GetBytes("AlvalioBamba2024!");
                // PBKDF2 with SHA-256 and 10,000 iterations; the same password and fixed salt
                // always yield the same 32-byte key.
                using var deriveBytes = new Rfc2898DeriveBytes(
                    password: password,
                    salt: salt,
                    iterations: 10000,
                    hashAlgorithm: HashAlgorithmName.SHA256);

                Key = deriveBytes.GetBytes(32);
                _initialized = true;
            }
        }

        public static async Task EncryptAndSaveAsync(byte[] data, string outputPath)
        {
            await EnsureInitializedAsync();

            try
            {
                using var aes = Aes.Create();
                aes.Key = Key;
                // A fresh IV per file makes two encryptions of identical data differ; the IV is
                // stored unencrypted at the head of the file for DecryptAsync.
                aes.GenerateIV();

                // Créer le dossier parent si nécessaire
                var directory = Path.GetDirectoryName(outputPath);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // FileMode.Create overwrites any existing file at this path.
                using var fileStream = new FileStream(outputPath, FileMode.Create);
                await fileStream.WriteAsync(aes.IV, 0, aes.IV.Length);

                using var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
                using var cryptoStream = new CryptoStream(fileStream, encryptor, CryptoStreamMode.Write);
                await cryptoStream.WriteAsync(data, 0, data.Length);
                // Writes the final padded block; with the default PKCS7 padding, 100 bytes of data
                // become 112 bytes of ciphertext, so the file is 16 + 112 = 128 bytes.
                cryptoStream.FlushFinalBlock();

            }
            catch (Exception)
            {
                // Rethrows unchanged, so I/O and crypto exceptions reach the caller with their
                // original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Same file layout as EncryptAndSaveAsync, but it copies from the input's current position
        /// to its end; unlike that method, it does not create a missing parent folder.
        /// </summary>
        public static async Task EncryptStreamAsync(Stream inputStream, string outputPath)
        {
            await EnsureInitializedAsync();

            using var aes = Aes.Create();
            aes.Key = Key;
            aes.GenerateIV();

            using var outputStream = new FileStream(outputPath, FileMode.Create);
            await outputStream.WriteAsync(aes.IV, 0, aes.IV.Length);

            using var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
            using var cryptoStream = new CryptoStream(outputStream, encryptor, CryptoStreamMode.Write);
            await inputStream.CopyToAsync(cryptoStream);
            // The final padded block is written when cryptoStream is disposed at the end of the
            // method, before outputStream closes, because using declarations dispose in reverse
            // order.
            await cryptoStream.FlushAsync();
        }

        public static async Task<MemoryStream> DecryptAsync(string encryptedPath)
        {
            await EnsureInitializedAsync();

            try
            {
                using var fs = new FileStream(encryptedPath, FileMode.Open, FileAccess.Read);

                // Lire l'IV
                var iv = new byte[16];
                // The first 16 bytes are the IV that the encrypt methods wrote; the rest of the
                // file is ciphertext.
                await fs.ReadAsync(iv, 0, iv.Length);

                using var aes = Aes.Create();
                aes.Key = Key;
                aes.IV = iv;

                using var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
                using var cryptoStream = new CryptoStream(fs, decryptor, CryptoStreamMode.Read);

                // Copier dans un MemoryStream
                var ms = new MemoryStream();
                // Decrypts the whole file into memory; errors from a different key or a damaged
                // file go to the caller.
                await cryptoStream.CopyToAsync(ms);
                // Rewound so the caller reads from the start; the caller owns the returned stream.
                ms.Position = 0;
                return ms;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private static async Task EnsureInitializedAsync()
        {
            if (!_initialized)
            {
                await InitializeAsync();
            }
        }

        private static string GenerateRandomPassword(int length)
        {
            var bytes = new byte[length];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
                var sb = new StringBuilder(length);
                const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789!@#$%^&*()";
                foreach (var b in bytes)
                {
                    // Each random byte picks one of the 72 characters by remainder: byte 200 gives
                    // 200 % 72 = 56, which is '4'.
                    sb.Append(chars[b % chars.Length]);
                }
                return sb.ToString();
            }
        }

        // Méthode utilitaire pour obtenir la clé
        public static byte[] GetKey()
        {
            // Returns null if nothing has initialized the service yet.
            return Key;
        }
    }
}
