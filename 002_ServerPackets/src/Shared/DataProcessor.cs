using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Shared;

/// <summary>
/// Provides cryptographic services for data serialization with key derivation
/// </summary>
public static class DataProcessor
{
    // Base key derivation data (shared between client and server)
    private static readonly byte[] BaseData =
    {
        0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
        0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
    };

    // Server-specific key component (configured via DataProcessor.SetKey())
    private static byte[] _dataKey = null;
    /// <summary>
    /// Guards the key and every cache field below. All reads and writes of those fields happen
    /// under this lock.
    /// </summary>
    private static readonly object _lock = new();

    // Fixed salt value (must be the same on client and server)
    private static readonly byte[] Salt =
        Encoding.UTF8.GetBytes("SALT_PLACEHOLDER");

    // Cached cryptographic components for performance
    private static byte[] _derivedKey = null;
    private static byte[] _derivedIV = null;
    /// <summary>
    /// Set by PreDeriveKey and reset whenever either SetKey overload accepts a new key.
    /// </summary>
    private static bool _keyDerived = false;

    // Caching for different parameters
    private static byte[] _cachedKey = null;
    private static byte[] _cachedIV = null;
    private static byte[] _cachedSalt = null;
    private static byte[] _cachedFullKey = null;
    /// <summary>
    /// This is a single-entry cache for the last (full key, salt, iterations) combination. Any
    /// different combination overwrites it.
    /// </summary>
    private static int _cachedIterations = 0;

    /// <summary>
    /// Sets the encryption key component derived from the server's key or key string.
    /// This component will be combined with the BaseData to create the actual encryption key.
    /// </summary>
    /// <param name="component">The byte array component to use as encryption key component</param>
    public static void SetKey(byte[] component)
    {
        lock (_lock)
        {
            // A null component or one shorter than 16 bytes is ignored and the previous key stays.
            // Only the first 16 bytes are kept.
            if (component != null && component.Length >= 16)
            {
                _dataKey = new byte[16];
                Array.Copy(component, 0, _dataKey, 0, 16);

                // Clear all cached values when key changes
                _cachedKey = null;
                _cachedIV = null;
                _cachedSalt = null;
                _cachedFullKey = null;
                _cachedIterations = 0;
                _derivedKey = null;
                _derivedIV = null;
                _keyDerived = false;
            }
        }
    }

    /// <summary>
    /// Sets the encryption key component from a string key.
    /// The string will be hashed using SHA256 to create a 16-byte key component.
    /// </summary>
    /// <param name="key">The string key to hash and use as encryption key component</param>
    public static void SetKey(string key)
    {
        // A null or empty key leaves the previous key unchanged.
        if (string.IsNullOrEmpty(key))
            return;

        lock (_lock)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                // The SHA-256 digest is 32 bytes; only its first 16 bytes become the key
                // component.
                byte[] hash = sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(key));
                byte[] keyComponent = new byte[16];
                Array.Copy(hash, 0, keyComponent, 0, 16);
                // C# lock is re-entrant, so the nested SetKey can take _lock again on the same
                // thread.
                SetKey(keyComponent);
            }

            // Cache loeschen bei Schlüsselwechsel
            _cachedKey = null; _cachedIV = null; _cachedSalt = null; _cachedFullKey = null; _cachedIterations = 0;
            _derivedKey = null; _derivedIV = null; _keyDerived = false;
        }
    }

    /// <summary>
    /// Combines the base data with the configured key component into the full encryption key.
    /// </summary>
    /// <returns>The full 32-byte encryption key</returns>
    /// <exception cref="InvalidOperationException">Thrown when no key component is set</exception>
    private static byte[] GetKey()
    {
        lock (_lock)
        {
            if (_dataKey != null)
            {
                // The full key is 32 bytes: BaseData fills bytes 0–15 and the key component fills
                // bytes 16–31. It serves as the PBKDF2 password, not as the AES key itself.
                byte[] fullKeyArray = new byte[32];
                System.Array.Copy(BaseData, 0, fullKeyArray, 0, 16);
                System.Array.Copy(_dataKey, 0, fullKeyArray, 16, 16);
                return fullKeyArray;
            }
        }
        // Thrown until a SetKey overload has accepted a usable key.
        throw new InvalidOperationException("Server encryption key component not set. Please configure the server key in LibraryEditor settings.");
    }

    

    /// <summary>
    /// Pre-derives cryptographic key and IV for high-performance operations.
    /// Should be called once after the encryption key is set to avoid repeated key derivation.
    /// </summary>
    public static void PreDeriveKey()
    {
        lock (_lock)
        {
            // Derives at most once per key, because SetKey clears the flag.
            if (!_keyDerived || _derivedKey == null || _derivedIV == null)
            {
                // Uses the same password, Salt and 10000 iterations as the default stream
                // overloads.
                using (var deriveBytes = new Rfc2898DeriveBytes(GetKey(), Salt, 10000))
                {
                    // Key and IV come from one PBKDF2 output stream: the first 32 bytes form the
                    // key and the next 16 form the IV. Swapping these two calls changes both
                    // values.
                    _derivedKey = deriveBytes.GetBytes(32); // AES-256 key
                    _derivedIV = deriveBytes.GetBytes(16);  // AES block size
                }
                _keyDerived = true;
            }
        }
    }

    /// <summary>
    /// Creates a cryptographic read stream for client-server data decryption.
    /// </summary>
    /// <param name="baseStream">The underlying stream to decrypt</param>
    /// <returns>A cryptographic stream for reading encrypted client-server data</returns>
    public static Stream CreateReadStream(Stream baseStream)
    {
        // The default Salt and 10000 iterations must equal those of CreateWriteStream(Stream) for
        // round-tripping to work.
        return CreateReadStream(baseStream, Salt);
    }

    /// <summary>
    /// Creates a cryptographic read stream with a custom salt for data decryption.
    /// </summary>
    /// <param name="baseStream">The underlying stream to decrypt</param>
    /// <param name="salt">The custom salt to use for key derivation</param>
    /// <returns>A cryptographic stream for reading encrypted data with the specified salt</returns>
    public static Stream CreateReadStream(Stream baseStream, byte[] salt)
    {
        return CreateReadStream(baseStream, salt, 10000);
    }

    /// <summary>
    /// Creates a cryptographic read stream with custom salt and iterations for data decryption.
    /// Uses a caching system for different parameter combinations.
    /// </summary>
    /// <param name="baseStream">The underlying stream to decrypt</param>
    /// <param name="salt">The custom salt to use for key derivation</param>
    /// <param name="iterations">The number of PBKDF2 iterations for key derivation</param>
    /// <returns>A cryptographic stream for reading encrypted data with specified parameters</returns>
    public static Stream CreateReadStream(Stream baseStream, byte[] salt, int iterations)
    {
        byte[] key = null;
        byte[] iv = null;

        // Server-Key holen
        byte[] serverKey = GetKey();

        // Cache-Check
        lock (_lock)
        {
            // A cache hit needs an equal salt, an equal full key and the same iteration count,
            // compared byte by byte.
            if (_cachedKey != null && _cachedIV != null &&
                _cachedSalt != null && _cachedFullKey != null &&
                _cachedSalt.Length == salt.Length && _cachedFullKey.Length == serverKey.Length && _cachedIterations == iterations)
            {
                bool saltMatches = true;
                bool keyMatches = true;

                for (int i = 0; i < salt.Length && saltMatches; i++)
                {
                    if (_cachedSalt[i] != salt[i])
                        saltMatches = false;
                }

                for (int i = 0; i < serverKey.Length && keyMatches; i++)
                {
                    if (_cachedFullKey[i] != serverKey[i])
                        keyMatches = false;
                }

                if (saltMatches && keyMatches)
                {
                    // Copies are handed out, so the Aes instance never shares the cached arrays.
                    key = new byte[32];
                    iv = new byte[16];
                    Array.Copy(_cachedKey, key, 32);
                    Array.Copy(_cachedIV, iv, 16);
                }
            }

            // Key derivation if not cached
            if (key == null || iv == null)
            {
                using (var deriveBytes = new Rfc2898DeriveBytes(serverKey, salt, iterations))
                {
                    key = deriveBytes.GetBytes(32);
                    iv = deriveBytes.GetBytes(16);
                }

                // Copies are stored so that later changes to the caller's salt array cannot alter
                // the cache.
                _cachedKey = new byte[32];
                _cachedIV = new byte[16];
                _cachedSalt = new byte[salt.Length];
                _cachedFullKey = new byte[serverKey.Length];
                _cachedIterations = iterations;
                Array.Copy(key, _cachedKey, 32);
                Array.Copy(iv, _cachedIV, 16);
                Array.Copy(salt, _cachedSalt, salt.Length);
                Array.Copy(serverKey, _cachedFullKey, serverKey.Length);
            }
        }

        var aes = Aes.Create();
        aes.Key = key;
        aes.IV = iv;
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;

        var transform = aes.CreateDecryptor();
        // Disposing the returned CryptoStream also disposes baseStream. A wrong key typically
        // surfaces as a CryptographicException when the final padded block is read.
        return new CryptoStream(baseStream, transform, CryptoStreamMode.Read);
    }

    /// <summary>
    /// Creates a cryptographic write stream for client-server data encryption.
    /// </summary>
    /// <param name="baseStream">The underlying stream to encrypt</param>
    /// <returns>A cryptographic stream for writing encrypted client-server data</returns>
    public static Stream CreateWriteStream(Stream baseStream)
    {
        return CreateWriteStream(baseStream, 10000);
    }

    /// <summary>
    /// Creates a cryptographic write stream with adjustable iterations for data encryption.
    /// Uses a caching system for different parameter combinations.
    /// </summary>
    /// <param name="baseStream">The underlying stream to encrypt</param>
    /// <param name="iterations">The number of PBKDF2 iterations for key derivation</param>
    /// <returns>A cryptographic stream for writing encrypted data with specified iterations</returns>
    public static Stream CreateWriteStream(Stream baseStream, int iterations)
    {
        // Always derives with the fixed Salt, and only iterations vary. A reader must therefore
        // pass Salt and the same iteration count.
        byte[] key = null;
        byte[] iv = null;

        //  Server-Key holen
        byte[] serverKey = GetKey();

        lock (_lock)
        {
            //  cache-Check
            if (_cachedKey != null && _cachedIV != null &&
                _cachedSalt != null && _cachedFullKey != null &&
                _cachedSalt.Length == Salt.Length && _cachedFullKey.Length == serverKey.Length && _cachedIterations == iterations)
            {
                bool saltMatches = true;
                bool keyMatches = true;

                for (int i = 0; i < Salt.Length && saltMatches; i++)
                {
                    if (_cachedSalt[i] != Salt[i])
                        saltMatches = false;
                }

                for (int i = 0; i < serverKey.Length && keyMatches; i++)
                {
                    if (_cachedFullKey[i] != serverKey[i])
                        keyMatches = false;
                }

                if (saltMatches && keyMatches)
                {
                    key = new byte[32];
                    iv = new byte[16];
                    Array.Copy(_cachedKey, key, 32);
                    Array.Copy(_cachedIV, iv, 16);
                }
            }

            // Key derivation if not cached
            if (key == null || iv == null)
            {
                using (var deriveBytes = new Rfc2898DeriveBytes(serverKey, Salt, iterations))
                {
                    key = deriveBytes.GetBytes(32);
                    iv = deriveBytes.GetBytes(16);
                }

                _cachedKey = new byte[32];
                _cachedIV = new byte[16];
                _cachedSalt = new byte[Salt.Length];
                _cachedFullKey = new byte[serverKey.Length];
                _cachedIterations = iterations;
                Array.Copy(key, _cachedKey, 32);
                Array.Copy(iv, _cachedIV, 16);
                Array.Copy(Salt, _cachedSalt, Salt.Length);
                Array.Copy(serverKey, _cachedFullKey, serverKey.Length);
            }
        }

        var aes = Aes.Create();
        aes.Key = key;
        aes.IV = iv;
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;

        var transform = aes.CreateEncryptor();
        // The caller must call FlushFinalBlock or dispose the stream; otherwise the last
        // PKCS7-padded block is never written.
        return new CryptoStream(baseStream, transform, CryptoStreamMode.Write);
    }

    /// <summary>
    /// Serialize (encrypt) a file using the client-server cryptographic system.
    /// Only compatible with the same client's cryptographic parameters.
    /// </summary>
    /// <param name="inputFile">The input file to serialize (encrypt)</param>
    /// <param name="outputFile">The output file for cryptographic serialization</param>
    public static void SaveFile(string inputFile, string outputFile)
    {
        using FileStream inputStream = new FileStream(inputFile, FileMode.Open, FileAccess.Read);
        using FileStream outputStream = new FileStream(outputFile, FileMode.Create, FileAccess.Write);
        using (CryptoStream cryptoStream = CreateWriteStream(outputStream) as CryptoStream)
        {
            inputStream.CopyTo(cryptoStream);
            // Writes the final padded block. Without it the output file would be truncated.
            cryptoStream?.FlushFinalBlock();
        }
    }

    /// <summary>
    /// Deserialize (decrypt) a file using the client-server cryptographic system.
    /// Only compatible with the same client's cryptographic parameters.
    /// </summary>
    /// <param name="inputFile">The input file to deserialize (decrypt)</param>
    /// <param name="outputFile">The output file for cryptographic deserialization</param>
    public static void LoadFile(string inputFile, string outputFile)
    {
        using FileStream inputStream = new FileStream(inputFile, FileMode.Open, FileAccess.Read);
        using Stream cryptoStream = CreateReadStream(inputStream);
        using FileStream outputStream = new FileStream(outputFile, FileMode.Create, FileAccess.Write);
        // outputFile is created or truncated before decryption starts, so a failure here leaves a
        // partial file behind.
        cryptoStream.CopyTo(outputStream);
    }
}
