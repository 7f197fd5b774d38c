/*
 * Tests call Program.Main with a data file, an output path and a PEM public key. The first test
 * reverses the output by hand, reading a header line, then a base64 blob holding an RSA-OAEP-SHA1
 * wrapped key, nonce, tag and AES-GCM ciphertext. The second test checks that a non-PEM key throws
 * and leaves no output file.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace XglcProtector.Tests;

public class ProgramTests
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own directory and the shared
    /// file names never collide.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;

    [Fact]
    public void Main_WritesHeaderAndBlobThatDecryptsBackToTheText()
    {
        using var rsa = RSA.Create(2048);
        // The non-ASCII characters make the UTF-8 byte count differ from the character count.
        var text = "first line\nsecond: héllo wörld ✓\nthird\n";
        var data = Path.Combine(_dir, "data.txt");
        var output = Path.Combine(_dir, "data.xglc");
        var key = Path.Combine(_dir, "public.pem");
        File.WriteAllText(data, text);
        File.WriteAllText(key, rsa.ExportSubjectPublicKeyInfoPem());

        Program.Main(new[] { data, output, key });

        var lines = File.ReadAllLines(output);
        Assert.Equal("Encrypted Xglc (1.0)", lines[0]);
        var blob = Convert.FromBase64String(lines[1]);
        // A 2048-bit key gives a 256-byte wrapped key, followed by a 12-byte nonce and a 16-byte
        // tag.
        Assert.Equal(256 + 12 + 16 + Encoding.UTF8.GetByteCount(text), blob.Length);
        var sessionKey = rsa.Decrypt(blob[..256], RSAEncryptionPadding.OaepSHA1);
        var plain = new byte[blob.Length - 284];
        using var aes = new AesGcm(sessionKey, 16);
        // The arguments are the nonce, the ciphertext after offset 284 (256+12+16), then the tag.
        // Decrypt throws if the tag fails.
        aes.Decrypt(blob[256..268], blob[284..], blob[268..284], plain);
        Assert.Equal(text, Encoding.UTF8.GetString(plain));
    }

    [Fact]
    public void Main_ThrowsAndWritesNothingWhenKeyFileHoldsNoPem()
    {
        var data = Path.Combine(_dir, "data.txt");
        var output = Path.Combine(_dir, "data.xglc");
        var key = Path.Combine(_dir, "public.pem");
        File.WriteAllText(data, "text");
        File.WriteAllText(key, "not a key");

        Assert.Throws<ArgumentException>(() => Program.Main(new[] { data, output, key }));
        Assert.False(File.Exists(output));
    }
}
