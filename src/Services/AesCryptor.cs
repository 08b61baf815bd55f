/*
 * Encrypts and decrypts strings and streams with AES, using the caller's key or the static
 * EncryptionKey when none is passed. String output has the form base64(IV) + "." +
 * base64(ciphertext). The stream methods instead write or read the raw 16-byte IV at the start of
 * the stream, so each format must be paired with its own counterpart. Encrypt and Decrypt use the
 * same string encoding, so text round-trips.
 */
using SmartAssembly.Attributes;

namespace Ellera.FieldComponentLibrary.Abstractions.Services;

using System.Security.Cryptography;
using System.Text;
using Interfaces;

[ObfuscateTo("AesCryptor")]
public class AesCryptor: ICryptor
{
    private readonly Encoding _stringEncoding;

    private static readonly byte[] EncryptionKey = new byte[32];

    public AesCryptor()
    {
        _stringEncoding = Encoding.Default;
    }
    public string Decrypt(string encryptedText, byte[]? encryptionKey = null)
    {
        using var aes = Aes.Create();
        aes.Key = encryptionKey ?? EncryptionKey;
        // Base64 never contains '.', so the first part is the IV and the second is the ciphertext.
        // For example, encrypting "hi" gives 24 IV characters, a dot, then 24 characters for one
        // 16-byte padded block.
        var parts = encryptedText.Split('.');
        var iv = Convert.FromBase64String(parts[0]);
        var cipherBytes = Convert.FromBase64String(parts[1]);
        if (iv.Length < aes.IV.Length)
        {
            throw new ArgumentException(
                "The IV in the encrypted string is not the correct length",
                nameof(encryptedText));
        }
        
        aes.IV = iv;
        using var cipherStream = new MemoryStream(cipherBytes);
        using var cryptoStream = new CryptoStream(cipherStream, aes.CreateDecryptor(), CryptoStreamMode.Read);
        using var plainStream = new MemoryStream();
        cryptoStream.CopyTo(plainStream);
        cryptoStream.Close();
        plainStream.Flush();
        return _stringEncoding.GetString(plainStream.ToArray());
    }

    public CryptoStream DecryptToCryptoStream(Stream stream, byte[]? encryptionKey = null, bool leaveOpen = false)
    {
        using var aes = Aes.Create();
        aes.Key = encryptionKey ?? EncryptionKey;
        var iv = new byte[16];
        // Consumes the first 16 bytes of the stream as the IV, so decryption starts at byte 16. A
        // shorter stream ends in IOException.
        if (stream.Read(iv, 0, 16) != 16)
        {
            throw new IOException("AES IV not found");
        }
        aes.IV = iv;
        return new CryptoStream(stream, aes.CreateDecryptor(), CryptoStreamMode.Read, leaveOpen);
    }

    public string Encrypt(string plaintext, byte[]? encryptionKey = null)
    {
        using var aes = Aes.Create();
        aes.Key = encryptionKey ?? EncryptionKey;
        // Aes.Create gives each instance a fresh random IV, which is prepended to the result so
        // Decrypt can restore it.
        var iv = aes.IV;
        var plainBytes = _stringEncoding.GetBytes(plaintext);
        using var memoryStream = new MemoryStream();
        using var cryptoStream = new CryptoStream(memoryStream, aes.CreateEncryptor(), CryptoStreamMode.Write);
        cryptoStream.Write(plainBytes);
        cryptoStream.FlushFinalBlock();
        return Convert.ToBase64String(iv) + "." + Convert.ToBase64String(memoryStream.ToArray());
    }

    public CryptoStream EncryptToCryptoStream(Stream stream, byte[]? encryptionKey = null, bool leaveOpen = false)
    {
        using var aes = Aes.Create();
        aes.Key = encryptionKey ?? EncryptionKey;
        // The IV goes onto the stream unencrypted, ahead of any ciphertext. The caller must
        // dispose or flush the returned stream so the final padded block is written.
        stream.Write(aes.IV);
        return new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write, leaveOpen);
    }

    public byte[] GenerateKey()
    {
        using var aes = Aes.Create();
        // The key has the default AES size of 256 bits, or 32 bytes.
        aes.GenerateKey();
        return aes.Key;
    }
}
