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

        bool wasActivated = LicenseData.IsActivated;
        string header = "Enterprise License" + (wasActivated ? " - " + LicenseData.Company : "");
        if (Show(new DisclaimerForm(header)) != DialogResult.OK) return;

        if (Show(new RegistrationForm()) != DialogResult.OK) return;
        if (!wasActivated) RegistrationForm.ShowLicenceLocationNotice();
    }

    private static DialogResult Show(Form form)
    {
        form.Shown += (s, e) => { WindowHelper.FitToScreen(form); WindowHelper.ForceToFront(form); };
        using (form) return form.ShowDialog();
    }
}
