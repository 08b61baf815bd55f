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
        using var ac = Aes.Create();
        ac.Key = encryptionKey ?? EncryptionKey;
        var strArray = encryptedText.Split('.');
        var buffer1 = Convert.FromBase64String(strArray[0]);
        var buffer2 = Convert.FromBase64String(strArray[1]);
        if (buffer1.Length < ac.IV.Length)
        {
            throw new ArgumentException(
                "The IV in the encrypted string is not the correct length",
                nameof(encryptedText));
        }
        
        ac.IV = buffer1;
        using var memoryStream1 = new MemoryStream(buffer2);
        using var cryptoStream = new CryptoStream(memoryStream1, ac.CreateDecryptor(), CryptoStreamMode.Read);
        using var memoryStream2 = new MemoryStream();
        cryptoStream.CopyTo(memoryStream2);
        cryptoStream.Close();
        memoryStream2.Flush();
        var buffer3 = memoryStream2.ToArray();
        return _stringEncoding.GetString(buffer3);
    }

    public CryptoStream DecryptToCryptoStream(Stream stream, byte[]? encryptionKey = null, bool leaveOpen = false)
    {
        using var ac = Aes.Create();
        ac.Key = encryptionKey ?? EncryptionKey;
        var iv = new byte[16];
        if (stream.Read(iv, 0, 16) != 16)
        {
            throw new IOException("AES IV not found");
        }
        ac.IV = iv;
        return new CryptoStream(stream, ac.CreateDecryptor(), CryptoStreamMode.Read, leaveOpen);
    }

    public string Encrypt(string plaintext, byte[]? encryptionKey = null)
    {
        using var ac = Aes.Create();
        ac.Key = encryptionKey ?? EncryptionKey;
        var iv = ac.IV;
        var buffer1 = _stringEncoding.GetBytes(plaintext);
        using var memoryStream = new MemoryStream();
        using var cryptoStream = new CryptoStream(memoryStream, ac.CreateEncryptor(), CryptoStreamMode.Write);
        cryptoStream.Write(buffer1);
        cryptoStream.FlushFinalBlock();
        var str1 = Convert.ToBase64String(memoryStream.ToArray());
        var str2 = Convert.ToBase64String(iv);
        return str2 + "." + str1;
    }

    public CryptoStream EncryptToCryptoStream(Stream stream, byte[]? encryptionKey = null, bool leaveOpen = false)
    {
        using var ac = Aes.Create();
        ac.Key = encryptionKey ?? EncryptionKey;
        stream.Write(ac.IV);
        return new CryptoStream(stream, ac.CreateEncryptor(), CryptoStreamMode.Write, leaveOpen);
    }

    public byte[] GenerateKey()
    {
        using var ac = Aes.Create();
        ac.GenerateKey();
        return ac.Key;
    }
}
