/*
 * Starts the program on the licence window. It builds the per-user path of the licence key file
 * and hands it, with the embedded public key, to LicenseForm.
 */
using System;
using System.IO;
using System.Windows.Forms;
using GalroTec;

internal static class Program
{
    // The program's public key; the private key that signs licences is not kept with it.
    private const string PublicKey = @"-----BEGIN PUBLIC KEY-----
MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEArJOQWznUeJxwATzlTsUC
45HWxrQ1yljv2dDGQ9fy7xntqUjgYwi1hfsNci7A3DyZ9hv1V99gnz7LQ9V5Tu5j
xZ3KWeSbQvHdmEGov3hLjI2v91H1j0hP4TB1MNIf2xSm2JSjskg7beF8WJziE6Ul
KhOoTpxn9Cx+ZO5okIxX5JzoV98HP11M+pJ8jK3HoF2K8cmRlMrE7AegUDjs1ZQy
OLgD5IfpBlcSmEYkUn3MARAKZXkJGOVU5SxW50THhjVMRPXTVIdsJJCBfR2JsOVt
SUbIpjfsfvjPHQzJ3nj5L9ZiYamEuMvvRX0IyWS9f3IzbVQaHdlwDwFZ7UdB2goH
iQIDAQAB
-----END PUBLIC KEY-----";

    [STAThread]
    static void Main()
    {
        ApplicationConfiguration.Initialize();
        // LicenseForm keeps licenca.id in this same folder. Under the local application data
        // folder, each Windows user therefore gets their own key and installation id.
        var licensePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GalroTec", "licenca.key");
        Application.Run(new LicenseForm(licensePath, PublicKey));
    }
}
