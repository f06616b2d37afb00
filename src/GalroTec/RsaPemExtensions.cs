using System.IO;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace GalroTec;

/// <summary>
/// Stands in for RSA.ImportFromPem, the .NET 5 method that .NET Framework lacks.
/// </summary>
internal static class RsaPemExtensions
{
    public static void ImportFromPem(this RSA rsa, string pem)
    {
        using var reader = new StringReader(pem);
        var key = (RsaKeyParameters)new PemReader(reader).ReadObject();
        rsa.ImportParameters(DotNetUtilities.ToRSAParameters(key));
    }
}
