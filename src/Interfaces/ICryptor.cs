/*
 * Contract for symmetric encryption of strings and streams, where each call may take an explicit
 * key. GenerateKey produces fresh key bytes.
 */
using System.Security.Cryptography;

namespace Ellera.FieldComponentLibrary.Abstractions.Interfaces;

public interface ICryptor
{
    string Decrypt(string encryptedText, byte[]? encryptionKey = null);

    /// <summary>
    /// The returned CryptoStream is disposable, and leaveOpen says whether the wrapped stream
    /// outlives it.
    /// </summary>
    CryptoStream DecryptToCryptoStream(Stream stream, byte[]? encryptionKey = null, bool leaveOpen = false);

    string Encrypt(string plainText, byte[]? encryptionKey = null);

    CryptoStream EncryptToCryptoStream(Stream stream, byte[]? encryptionKey = null, bool leaveOpen = false);

    byte[] GenerateKey();
}
