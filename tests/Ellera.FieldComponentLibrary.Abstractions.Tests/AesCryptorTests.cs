/*
 * Checks that AesCryptor round-trips text with its built-in key and with a generated key. It also
 * checks that a different key does not return the original text and that a malformed cipher text
 * is refused. A last test checks that its crypto streams carry raw bytes both ways.
 */
using System.Security.Cryptography;
using Ellera.FieldComponentLibrary.Abstractions.Services;

namespace Ellera.FieldComponentLibrary.Abstractions.Tests;

public class AesCryptorTests
{
    private readonly AesCryptor _cryptor = new();

    [Fact]
    public void Encrypt_then_Decrypt_gives_the_text_back_with_the_built_in_and_a_generated_key()
    {
        const string text = "field device secret ✓";
        var key = _cryptor.GenerateKey();

        Assert.Equal(text, _cryptor.Decrypt(_cryptor.Encrypt(text)));
        Assert.Equal(text, _cryptor.Decrypt(_cryptor.Encrypt(text, key), key));
    }

    [Fact]
    public void Text_encrypted_with_one_key_does_not_come_back_with_another()
    {
        const string text = "field device secret";
        var cipherText = _cryptor.Encrypt(text, _cryptor.GenerateKey());

        string? decrypted;
        // A wrong key may fail the padding check and throw, or it may decrypt to garbage; both
        // count as not giving the text back.
        try
        {
            decrypted = _cryptor.Decrypt(cipherText, _cryptor.GenerateKey());
        }
        catch (CryptographicException)
        {
            decrypted = null;
        }

        Assert.NotEqual(text, decrypted);
    }

    [Fact]
    public void Decrypt_refuses_an_iv_that_is_too_short()
    {
        // The first base64 part is 8 bytes, shorter than the 16-byte AES block, so Decrypt must
        // reject it before decrypting.
        var cipherText = Convert.ToBase64String(new byte[8]) + "." + Convert.ToBase64String(new byte[16]);

        Assert.Throws<ArgumentException>(() => _cryptor.Decrypt(cipherText));
    }

    [Fact]
    public void Crypto_streams_give_the_bytes_back_and_leave_the_stream_open_when_asked()
    {
        var data = RandomNumberGenerator.GetBytes(1000);
        var key = _cryptor.GenerateKey();
        using var stream = new MemoryStream();

        // The inner block disposes the encryptor before reading so its final padded block is
        // written, while leaveOpen keeps the memory stream usable.
        using (var encryptor = _cryptor.EncryptToCryptoStream(stream, key, leaveOpen: true))
        {
            encryptor.Write(data);
        }

        Assert.True(stream.CanRead);
        stream.Position = 0;
        using var decryptor = _cryptor.DecryptToCryptoStream(stream, key);
        using var result = new MemoryStream();
        decryptor.CopyTo(result);

        Assert.Equal(data, result.ToArray());
    }
}
