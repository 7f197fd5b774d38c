/*
 * Reads a text file, encrypts its UTF-8 bytes under a fresh 32-byte AES-GCM key and 12-byte nonce,
 * and wraps that key with an RSA public key parsed from PEM. Encrypt packs the wrapped key, nonce,
 * tag and ciphertext into one array, which Main base64-encodes beneath the header line.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using static System.Buffer;

namespace XglcProtector;

public static class Program
{
    private const string Header = "Encrypted Xglc (1.0)";

    /// <summary>
    /// Arguments are positional: the data file, the output file, then the PEM public key file.
    /// </summary>
    public static void Main(string[] args)
    {
        var dataFilePath = args[0];
        var outputFilePath = args[1];
        var publicKey = File.ReadAllText(args[2]);
        var encrypted = Convert.ToBase64String(Cryptor.Encrypt(GetData(dataFilePath), publicKey));
        var result = Header + Environment.NewLine + encrypted;
        File.WriteAllText(outputFilePath, result, Encoding.UTF8);
    }

    private static byte[] GetData(string dataFilePath)
    {
        using var reader = new StreamReader(dataFilePath);
        var stringData = reader.ReadToEnd();
        return Encoding.UTF8.GetBytes(stringData);
    }
}

internal static class Cryptor
{
    private const int NonceSize = 12;
    private const int TagSize = 16;
    private const int SessionKeySize = 32;

    public static byte[] Encrypt(byte[] data, string publicKey)
    {
        var sessionKey = GenerateRandomData(SessionKeySize);
        var nonce = GenerateRandomData(NonceSize);
        var tag = new byte[TagSize];
        var encryptedData = SymmetricEncrypt(data, sessionKey, nonce, ref tag);

        using var rsa = new RSACryptoServiceProvider();
        rsa.ImportFromPem(publicKey);
        // Passing true selects OAEP padding.
        var encryptedKey = rsa.Encrypt(sessionKey, true);
        // The wrapped key is as long as the RSA modulus, so a 2048-bit key and 100 data bytes give
        // 256+12+16+100 = 384 bytes.
        var result = new byte[encryptedKey.Length + NonceSize + TagSize + encryptedData.Length];
        BlockCopy(encryptedKey, 0, result, 0, encryptedKey.Length);
        BlockCopy(nonce, 0, result, encryptedKey.Length, NonceSize);
        BlockCopy(tag, 0, result, encryptedKey.Length + NonceSize, TagSize);
        BlockCopy(encryptedData, 0, result, encryptedKey.Length + NonceSize + TagSize, encryptedData.Length);
        return result;
    }

    private static byte[] SymmetricEncrypt(byte[] data, byte[] sessionKey, byte[] nonce, ref byte[] tag)
    {
        using var aesGcm = new AesGcm(sessionKey, TagSize);
        var encryptedData = new byte[data.Length];
        // GCM keeps the length, so the ciphertext is as long as the data; the tag is written into
        // tag, and no associated data is bound.
        aesGcm.Encrypt(nonce, data, encryptedData, tag, null);
        return encryptedData;
    }

    private static byte[] GenerateRandomData(int size)
    {
        return RandomNumberGenerator.GetBytes(size);
    }
}
