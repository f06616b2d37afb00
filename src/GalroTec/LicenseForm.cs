using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace GalroTec;

/// <summary>
/// Shows this installation's id and the stored licence's state, and activates a pasted key.
/// </summary>
public sealed class LicenseForm : Form
{
    internal readonly Label stateLabel = new() { Dock = DockStyle.Top, Height = 60 };
    private readonly TextBox keyBox = new() { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical };
    internal readonly Button activateButton = new() { Dock = DockStyle.Bottom, Text = "Ativar" };

    public LicenseForm(string licensePath, string publicKey)
    {
        // The installation id lives beside the licence, made once on the first start.
        var folder = Path.GetDirectoryName(Path.GetFullPath(licensePath))!;
        var idPath = Path.Combine(folder, "licenca.id");
        Directory.CreateDirectory(folder);
        if (!File.Exists(idPath))
            File.WriteAllText(idPath, Guid.NewGuid().ToString("N"));
        var installationId = File.ReadAllText(idPath).Trim();

        Text = "Licença";
        ClientSize = new Size(480, 320);
        var idLabel = new Label { Dock = DockStyle.Top, Text = "Identificação desta instalação (envie-a para obter uma licença):", Height = 30 };
        var idBox = new TextBox { Dock = DockStyle.Top, ReadOnly = true, Text = installationId };
        // Docking runs from the last control added to the first, so the top rows come last.
        Controls.AddRange(new Control[] { keyBox, activateButton, stateLabel, idBox, idLabel });

        var token = File.Exists(licensePath) ? File.ReadAllText(licensePath) : null;
        ShowState(LicenseValidation.Validate(token, publicKey, installationId, DateTime.Today));

        activateButton.Click += (_, _) =>
        {
            LicenseValidation.Activate(keyBox.Text, licensePath, publicKey, installationId, DateTime.Today, out var state);
            ShowState(state);
        };
    }

    private void ShowState(LicenseState state)
    {
        if (!state.ok)
        {
            stateLabel.Text = state.message;
            return;
        }

        stateLabel.Text = $"Licenciado para {state.customer}: " +
            (state.perpetual ? "definitiva." : $"válida até {state.expires:dd/MM/yyyy}.") +
            (state.grace ? " Licença vencida, em período de tolerância: renove-a." : "");
    }
}
