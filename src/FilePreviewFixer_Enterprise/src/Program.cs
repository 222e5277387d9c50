using System.Windows.Forms;

namespace FilePreviewFixer;

// The launcher, FilePreviewFixer_Enterprise.exe: the disclaimer, then registration.
internal static class Program
{
    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        string header = "Enterprise License" + (LicenseData.IsActivated ? " - " + LicenseData.Company : "");
        if (Show(new DisclaimerForm(header)) != DialogResult.OK) return;

        bool wasActivated = LicenseData.IsActivated;
        if (Show(new RegistrationForm()) != DialogResult.OK) return;
        if (!wasActivated) RegistrationForm.ShowLicenceLocationNotice();
    }

    private static DialogResult Show(Form form)
    {
        form.Shown += (s, e) => { WindowHelper.FitToScreen(form); WindowHelper.ForceToFront(form); };
        using (form) return form.ShowDialog();
    }
}
