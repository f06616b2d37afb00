/*
 * Runs the licence window against a temp folder holding a signed perpetual key. The form must show
 * the customer, and activating an empty key box must show the format error while the saved key
 * stays unchanged.
 */
using System.IO;
using Xunit;

namespace GalroTec.Tests;

public class LicenseFormTests
{
    [Fact]
    public void ShowsTheStoredLicenceAndRefusesAnEmptyKey()
    {
        var key = new TestKey();
        var folder = TestKey.TempFolder();
        var path = Path.Combine(folder, "licenca.key");
        var token = key.Sign("""{"customer":"Acme","installationId":"pc-1","kind":"perpetual"}""");
        Directory.CreateDirectory(folder);
        // Writing the id first stops the form from creating a random one, so it matches the key's
        // installationId.
        File.WriteAllText(Path.Combine(folder, "licenca.id"), "pc-1");
        File.WriteAllText(path, token);

        using (var form = new LicenseForm(path, key.PublicPem))
        {
            form.Show();
            Assert.Contains("Acme", form.stateLabel.Text);

            form.activateButton.PerformClick();
            Assert.Equal("Formato de licença inválido.", form.stateLabel.Text);
        }

        Assert.Equal(token, File.ReadAllText(path));
        Directory.Delete(folder, true);
    }
}
