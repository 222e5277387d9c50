using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace FilePreviewFixer.Tests;

public class FormTests : LicenceTest
{
    [Fact]
    public void MainOpensDisclaimerFirstAndItsExitEnds()
    {
        string? opened = null;
        var timer = new System.Windows.Forms.Timer { Interval = 300 };
        timer.Tick += (s, e) =>
        {
            timer.Stop();
            Settle(500);
            var form = Application.OpenForms.Cast<Form>().Last();
            opened = form.GetType().Name;
            ButtonOf(form, "Exit").PerformClick();
        };
        timer.Start();

        typeof(DisclaimerForm).Assembly.EntryPoint!.Invoke(null, null);

        Assert.Equal(nameof(DisclaimerForm), opened);
        Assert.False(File.Exists(LicenseData.LicenseFilePath));
        Assert.False(File.Exists(LicenseData.BesideExeLicensePath));
    }

    [Fact]
    public void DisclaimerAgreeOpensOnlyAtTheEndOfTheText()
    {
        using var form = new DisclaimerForm("Enterprise License");
        form.Show();
        Settle(500);   // past the check that runs once after it shows
        var box = form.Controls.OfType<RichTextBox>().Single();
        var agree = ButtonOf(form, "I Agree - Continue");
        Assert.False(agree.Enabled);

        for (int i = 0; i < 10; i++) Wheel(box);
        Assert.False(agree.Enabled);

        for (int i = 0; i < 200; i++) Wheel(box);
        Assert.True(agree.Enabled);
        Assert.Contains(form.Controls.OfType<Label>(), l => l.Text == "You may now click 'I Agree - Continue'.");

        agree.PerformClick();
        Assert.Equal(DialogResult.OK, form.DialogResult);

        using var other = new DisclaimerForm("Enterprise License");
        other.Show();
        Settle(500);
        ButtonOf(other, "Exit").PerformClick();
        Assert.Equal(DialogResult.Cancel, other.DialogResult);
    }

    [Theory]
    [InlineData("", "Jo Bloggs", "jo@acme.test", "Please enter the company name.")]
    [InlineData("Acme Ltd", " ", "jo@acme.test", "Please enter the contact person's name.")]
    [InlineData("Acme Ltd", "Jo Bloggs", "jo.acme.test", "Please enter a valid email address.")]
    public void RegistrationRefusesIncompleteDetails(string company, string contact, string email, string message)
    {
        using var form = new RegistrationForm();
        form.Show();
        Register(form, company, contact, email);

        Assert.Contains(form.Controls.OfType<Label>(), l => l.Text == message);
        Assert.True(form.Visible);
        Assert.False(File.Exists(LicenseData.LicenseFilePath));
    }

    [Fact]
    public void RegistrationActivatesThenShowsTheStoredDetails()
    {
        using (var form = new RegistrationForm())
        {
            form.Show();
            Register(form, "Acme Ltd", "Jo Bloggs", "jo@acme.test");
            Assert.Equal(DialogResult.OK, form.DialogResult);
        }
        Assert.True(LicenseData.IsActivated);
        Assert.Equal("Jo Bloggs", LicenseData.Contact);

        using var details = new RegistrationForm();
        Assert.Equal("File Preview Fixer - License Information", details.Text);
        Assert.Empty(details.Controls.OfType<TextBox>());
        Assert.Contains(details.Controls.OfType<Label>(), l => l.Text == "Acme Ltd");
        Assert.Contains(details.Controls.OfType<Label>(), l => l.Text == "jo@acme.test");
    }

    [Fact]
    public void FitToScreenShrinksAndCentres()
    {
        using var form = new Form { StartPosition = FormStartPosition.Manual };
        form.Show();
        var area = Screen.FromControl(form).WorkingArea;
        form.Size = new Size(area.Width + 300, area.Height + 300);

        WindowHelper.FitToScreen(form);

        Assert.Equal(new Size(area.Width - 40, area.Height - 40), form.Size);
        Assert.Equal(new Point(area.Left + 20, area.Top + 20), form.Location);
    }

    [Fact]
    public void ForceToFrontShowsAndRestores()
    {
        using var hidden = new Form();
        hidden.CreateControl();
        WindowHelper.ForceToFront(hidden);
        Assert.True(hidden.Visible);

        using var minimized = new Form();
        minimized.Show();
        minimized.WindowState = FormWindowState.Minimized;
        Settle(100);
        WindowHelper.ForceToFront(minimized);
        Assert.Equal(FormWindowState.Normal, minimized.WindowState);
    }

    private static Button ButtonOf(Form form, string text) => form.Controls.OfType<Button>().Single(b => b.Text == text);

    private static void Register(RegistrationForm form, string company, string contact, string email)
    {
        var boxes = form.Controls.OfType<TextBox>().ToArray();
        boxes[0].Text = company;
        boxes[1].Text = contact;
        boxes[2].Text = email;
        ButtonOf(form, "Activate Enterprise License").PerformClick();
    }

    // One notch of the mouse wheel down, as the box receives it.
    private static void Wheel(Control box)
    {
        var message = Message.Create(box.Handle, 0x020A, (IntPtr)(-120 << 16), IntPtr.Zero);
        typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(box, new object[] { message });
    }

    private static void Settle(int ms)
    {
        var until = DateTime.Now.AddMilliseconds(ms);
        while (DateTime.Now < until) { Application.DoEvents(); Thread.Sleep(10); }
    }
}
