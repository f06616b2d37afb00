/*
 * Checks a signed license token and reports the outcome as a LicenseState. The token is a
 * base64url payload and signature joined by a dot. The payload's RSA SHA-256 PKCS#1 signature is
 * verified against a PEM public key before its JSON is read for customer, installation, kind and
 * expiry. Activate runs the same validation and, only on success, writes the token to disk by
 * swapping in a temporary file.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;

namespace GalroTec;

public static class LicenseValidation
{
    public static LicenseState Validate(string? token, string publicKey, string installationId, DateTime today)
    {
        try
        {
            // Null, blank or over-32768-character tokens are rejected before any decoding or
            // cryptographic work.
            if (string.IsNullOrWhiteSpace(token) || token.Length > 32768)
                return new LicenseState(false, "Formato de licença inválido.", "", null, false, false);

            var parts = token.Trim().Split('.');
            // A token with no dot, or with more than one, fails here.
            if (parts.Length != 2)
                return new LicenseState(false, "Formato de licença inválido.", "", null, false, false);

            var payload = Decode(parts[0]);
            using var rsa = RSA.Create();
            rsa.ImportFromPem(publicKey);

            // The signature covers the raw payload bytes, so JSON is parsed only after it
            // verifies. Bad base64, a malformed key or a missing property throws and falls into
            // the catch.
            if (!rsa.VerifyData(payload, Decode(parts[1]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                return new LicenseState(false, "A assinatura da licença é inválida.", "", null, false, false);

            using var document = JsonDocument.Parse(payload);
            var root = document.RootElement;
            var customer = root.GetProperty("customer").GetString();

            if (string.IsNullOrWhiteSpace(customer))
                return new LicenseState(false, "Cliente da licença inválido.", "", null, false, false);

            var installation = root.GetProperty("installationId").GetString();
            // Case is ignored, and a missing or null installationId never matches.
            if (!string.Equals(installation, installationId, StringComparison.OrdinalIgnoreCase))
                return new LicenseState(false, "Esta licença pertence a outro computador.", "", null, false, false);

            // Tokens without a kind are treated as annual.
            var kind = root.TryGetProperty("kind", out var declaredKind) ? declaredKind.GetString() : "annual";

            if (kind == "perpetual")
            {
                // A perpetual license may omit expires or set it to null; any other value rejects
                // it.
                if (root.TryGetProperty("expires", out var perpetualExpires) &&
                    perpetualExpires.ValueKind != JsonValueKind.Null)
                    return new LicenseState(false, "Licença definitiva não deve conter vencimento.", "", null, false, false);

                return new LicenseState(true, "", customer, null, false, true);
            }

            if (kind != "annual")
                return new LicenseState(false, "Modalidade da licença inválida.", "", null, false, false);

            var expires = root.GetProperty("expires").GetString();

            if (!DateTime.TryParseExact(
                    expires,
                    "yyyy-MM-dd",
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None,
                    out var date))
                return new LicenseState(false, "Data da licença inválida.", "", null, false, false);

            // Keeps date.AddDays(5) below DateTime's upper limit.
            if (date.Year > 9998)
                return new LicenseState(false, "Data da licença inválida.", "", null, false, false);

            // Five-day grace: with expiry day D, the license is accepted through D+5 and rejected
            // from D+6.
            if (today.Date > date.AddDays(5))
                return new LicenseState(false, $"Licença vencida em {date:dd/MM/yyyy}.", customer, date, false, false);

            // The fifth argument is true only on days D+1 to D+5, inside the grace period.
            return new LicenseState(true, "", customer, date, today.Date > date, false);
        }
        catch
        {
            return new LicenseState(false, "Não foi possível validar a licença.", "", null, false, false);
        }
    }

    private static byte[] Decode(string value)
    {
        // Maps base64url to base64 and restores padding; a 6-character value becomes 8 with two
        // '='.
        value = value.Replace('-', '+').Replace('_', '/');
        return Convert.FromBase64String(value.PadRight((value.Length + 3) / 4 * 4, '='));
    }

    /// <summary>
    /// An invalid token is never written. On save failure, state is replaced with a save error.
    /// </summary>
    public static bool Activate(string token, string path, string publicKey, string installationId, DateTime today, out LicenseState state)
    {
        state = Validate(token, publicKey, installationId, today);
        if (!state.ok)
            return false;

        string? temp = null;

        try
        {
            var licensePath = Path.GetFullPath(path);
            var folder = Path.GetDirectoryName(licensePath)
                ?? throw new InvalidOperationException("Pasta da licença inválida.");

            Directory.CreateDirectory(folder);
            // The new token is fully written beside the target before it takes the license file's
            // place.
            temp = licensePath + "." + Guid.NewGuid().ToString("N") + ".tmp";

            File.WriteAllText(temp, token.Trim());

            // File.Replace needs an existing destination, so a first activation uses Move.
            if (File.Exists(licensePath))
                File.Replace(temp, licensePath, null);
            else
                File.Move(temp, licensePath);

            return true;
        }
        catch
        {
            state = new LicenseState(
                false,
                "Não foi possível salvar a licença. A ativação anterior foi preservada.",
                "",
                null,
                false,
                false);

            return false;
        }
        finally
        {
            // On success the temporary file has already been moved, so this only removes leftovers
            // from a failed save.
            if (temp is not null && File.Exists(temp))
                File.Delete(temp);
        }
    }
}
