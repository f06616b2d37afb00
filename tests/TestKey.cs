using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace GalroTec.Tests;

// A key pair made in memory: it signs keys as the program's maker would, and hands its public key to the code.
internal sealed class TestKey
{
    private readonly RSA rsa = new RSACryptoServiceProvider(2048);

    public string PublicPem
    {
        get
        {
            using var writer = new StringWriter();
            new PemWriter(writer).WriteObject(DotNetUtilities.GetRsaPublicKey(rsa));
            return writer.ToString();
        }
    }

    public string Sign(string json)
    {
        var payload = Encoding.UTF8.GetBytes(json);
        return Base64Url(payload) + "." + Base64Url(rsa.SignData(payload, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
    }

    private static string Base64Url(byte[] bytes) =>
        Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    public static string TempFolder() => Path.Combine(Path.GetTempPath(), "galrotec-" + Guid.NewGuid().ToString("N"));
}
