using System.Windows.Forms;

/// <summary>
/// Process-wide Windows Forms settings, to be applied before any form or control is created.
/// </summary>
internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
#if NET
        Application.SetHighDpiMode(HighDpiMode.SystemAware);
#endif
    }
}
