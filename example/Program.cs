using System;
using System.IO;
using System.Windows.Forms;
using NorriZo.Framework.Basis.Forms;

/// <summary>
/// Shows the library's dialogs: the about dialog (from which the licence, error-report and
/// update dialogs open), then the custom SQL connection dialog.
/// </summary>
internal static class Program
{
    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        string licensePath = Path.Combine(Application.StartupPath, "Lizenzen");
        Directory.CreateDirectory(licensePath);
        Application.Run(new FormInfo(licensePath));
        Application.Run(new FormCustomDb());
    }
}
