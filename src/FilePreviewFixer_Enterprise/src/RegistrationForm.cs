/*
 * Builds a fixed-size WinForms dialog that either collects company registration details or shows
 * the saved licence details, chosen once in the constructor from LicenseData.IsActivated. On the
 * entry screen, OnActivate trims and checks the fields, calls LicenseData.Activate, and closes
 * with OK only if IsActivated reads true afterwards, while Exit closes with Cancel. A static
 * notice shows a message box on copying the licence to other computers, with wording picked by
 * whether LicenseData.DeployBesideExe returns a non-empty string. WindowHelper fits a form to its
 * monitor and pushes a window to the foreground through user32 calls.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FilePreviewFixer;

// ═══════════════════════════════════════════════════════════════════════════
//   REGISTRATION WINDOW
//   Entry screen while no licence is active, read-only details otherwise.
// ═══════════════════════════════════════════════════════════════════════════
public class RegistrationForm : Form
{
    /// <summary>
    /// Fixed at construction, so the layout is not rebuilt if the licence state changes while the
    /// form is open.
    /// </summary>
    private readonly bool _firstRun;

    // Entry-screen form controls
    private TextBox _txtCompany = null!;
    /// <summary>
    /// These entry fields, like _txtCompany above, are assigned only by BuildEntry and stay at
    /// their null! defaults in the read-only layout; OnActivate reads them and is attached only by
    /// BuildEntry.
    /// </summary>
    private TextBox _txtContact = null!;
    private TextBox _txtEmail = null!;
    private NumericUpDown _numCount = null!;   // Enterprise only
    private Label _errLabel = null!;

    public RegistrationForm()
    {
        // Must be set before Build, which branches on it for the title, subtitle and layout.
        _firstRun = !LicenseData.IsActivated;

        Build();
    }

    private void Build()
    {
        Text = _firstRun ? "File Preview Fixer - Enterprise License Setup" : "File Preview Fixer - License Information";
        StartPosition = FormStartPosition.CenterScreen;
        BackColor = Color.FromArgb(18, 24, 38);
        ForeColor = Color.FromArgb(210, 218, 230);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;

        Add(new Label
        {
            Text = "File Preview Fixer",
            Font = new Font("Segoe UI", 20f, FontStyle.Bold),
            ForeColor = Color.FromArgb(77, 166, 255),
            Location = new Point(20, 18),
            Size = new Size(460, 40),
        });
        Add(new Label
        {
            Text = "Enterprise License" + (_firstRun ? " - First Run Setup" : ""),
            Font = new Font("Segoe UI", 9f),
            ForeColor = Color.FromArgb(100, 150, 210),
            Location = new Point(22, 60),
            Size = new Size(460, 18),
        });

        // Exactly one of the two layouts is built, and each sets its own ClientSize from where its
        // controls end.
        if (_firstRun)
            BuildEntry();
        else
            BuildDisplay();
    }

    /// <summary>Entry screen, every launch until registration is successfully completed.</summary>
    private void BuildEntry()
    {
        Add(new Label
        {
            Text = "Please enter your company information to activate this license.",
            Font = new Font("Segoe UI", 9f),
            ForeColor = Color.FromArgb(180, 190, 210),
            Location = new Point(20, 86),
            Size = new Size(460, 18),
        });

        // y is a running vertical cursor that each helper advances by ref: from 118, three
        // EntryField calls add 60 each to reach 298, the count label and box take it to 360, the
        // error label to 386, so the buttons sit at 386 and the client height is 456.
        int y = 118;

        // Company name
        _txtCompany = EntryField("Company Name:", ref y);
        // Contact person
        _txtContact = EntryField("Contact Person Full Name:", ref y);
        // Email address
        _txtEmail = EntryField("Contact Email:", ref y);

        // License count (Enterprise only)
        Add(FieldLabel("Number of Licensed Computers:", y));
        y += 22;
        // The control clamps the count to 1 through 9999, so the int cast in OnActivate always
        // gets a value in that range.
        _numCount = new NumericUpDown
        {
            Location = new Point(20, y),
            Size = new Size(120, 28),
            Minimum = 1,
            Maximum = 9999,
            Value = 1,
            BackColor = Color.FromArgb(30, 40, 60),
            ForeColor = Color.White,
            Font = new Font("Segoe UI", 10f),
        };
        Add(_numCount);
        y += 40;


        // One shared label that starts blank; each failed check in OnActivate overwrites its text
        // rather than adding to it.
        _errLabel = new Label
        {
            Text = "",
            Font = new Font("Segoe UI", 9f, FontStyle.Italic),
            ForeColor = Color.FromArgb(255, 100, 100),
            Location = new Point(20, y),
            Size = new Size(460, 18),
        };
        Add(_errLabel);
        y += 26;

        var btn = MakeBtn("Activate Enterprise License", 20, y, 360, 50,
            Color.FromArgb(20, 100, 40), Color.FromArgb(40, 180, 80), 11f);
        // Activation and all validation run in OnActivate, which leaves the dialog open on any
        // failure.
        btn.Click += OnActivate;
        Add(btn);

        var exit = MakeBtn("Exit", 392, y, 80, 50,
            Color.FromArgb(100, 20, 20), Color.FromArgb(180, 50, 50), 10f);
        exit.Click += (s, e) =>
        {
            // DialogResult is set before Close so the caller of ShowDialog sees Cancel.
            DialogResult = DialogResult.Cancel;
            Close();
        };
        Add(exit);

        // Height runs 70 px past the buttons' top, leaving 20 px under the 50 px buttons.
        ClientSize = new Size(492, y + 70);
    }

    /// <summary>Read only display, used when an existing valid registration is loaded.</summary>
    private void BuildDisplay()
    {
        // Display the current information
        int y = 88;
        // Starting at y = 88, each InfoRow adds 52, so the six rows end at 400, where the licence
        // path label goes.
        InfoRow("Company:", LicenseData.Company, ref y);
        InfoRow("Contact:", LicenseData.Contact, ref y);
        InfoRow("Email:", LicenseData.Email, ref y);
        // InfoRow takes a string value, so the count and activation values are shown exactly as
        // LicenseData holds them.
        InfoRow("Licensed Computers:", LicenseData.Count, ref y);
        InfoRow("License Type:", "Enterprise", ref y);
        InfoRow("Activated:", LicenseData.Activated, ref y);

        // Tell the user where the licence file is and how to deploy it
        Add(new Label
        {
            Text = $"Licence file: {LicenseData.ActiveLicensePath}",
            Font = new Font("Segoe UI", 8f),
            ForeColor = Color.FromArgb(140, 155, 180),
            Location = new Point(20, y),
            Size = new Size(452, 30),
            AutoEllipsis = true,
        });
        // The 30 px path label uses AutoEllipsis, so a long path is cut off rather than wrapping
        // into the next label.
        y += 34;
        Add(new Label
        {
            Text = "To deploy site-wide, copy license.dat into the same folder as the program on every licensed computer.",
            Font = new Font("Segoe UI", 8f),
            ForeColor = Color.FromArgb(140, 155, 180),
            Location = new Point(20, y),
            Size = new Size(452, 34),
        });
        y += 40;
        // Buttons land at 484 in this layout, making the client height 554.
        y += 10;

        var ok = MakeBtn("Continue", 20, y, 360, 50,
            Color.FromArgb(20, 100, 40), Color.FromArgb(40, 180, 80), 12f);
        // Continue is the only path that returns OK from the read-only layout.
        ok.Click += (s, e) => { DialogResult = DialogResult.OK; Close(); };
        Add(ok);

        var exit = MakeBtn("Exit", 392, y, 80, 50,
            Color.FromArgb(100, 20, 20), Color.FromArgb(180, 50, 50), 10f);
        exit.Click += (s, e) =>
        {
            DialogResult = DialogResult.Cancel;
            Close();
        };
        Add(exit);

        ClientSize = new Size(492, y + 70);
    }

    /// <summary>
    /// Places a bold label at y and a 26 px text box 22 px below it, then moves y on by 60 in total
    /// for the next field.
    /// </summary>
    private TextBox EntryField(string label, ref int y)
    {
        Add(FieldLabel(label, y));
        y += 22;
        var box = new TextBox
        {
            Location = new Point(20, y),
            Size = new Size(450, 26),
            BackColor = Color.FromArgb(30, 40, 60),
            ForeColor = Color.White,
            Font = new Font("Segoe UI", 10f),
            BorderStyle = BorderStyle.FixedSingle,
        };
        Add(box);
        y += 38;
        return box;
    }

    /// <summary>
    /// Two stacked labels per row, heading then value, using 52 px of height in all.
    /// </summary>
    private void InfoRow(string label, string value, ref int y)
    {
        Add(new Label
        {
            Text = label,
            Font = new Font("Segoe UI", 9f, FontStyle.Bold),
            ForeColor = Color.FromArgb(140, 170, 220),
            Location = new Point(20, y),
            Size = new Size(200, 18),
        });
        y += 20;

        Add(new Label
        {
            Text = value,
            Font = new Font("Segoe UI", 10f),
            ForeColor = Color.FromArgb(220, 228, 240),
            Location = new Point(20, y),
            Size = new Size(450, 22),
        });
        y += 32;
    }

    // ---------------------------------------------------------------------

    private void OnActivate(object? s, EventArgs e)
    {
        // Trimming makes a whitespace-only entry count as empty for the checks below.
        var company = _txtCompany.Text.Trim();
        var contact = _txtContact.Text.Trim();
        var email = _txtEmail.Text.Trim();
        var count = (int)_numCount.Value;

        // Checks run in order company, contact, email, and only the first failure is reported.
        if (string.IsNullOrEmpty(company))
        {
            _errLabel.Text = "Please enter the company name.";
            return;
        }
        if (string.IsNullOrEmpty(contact))
        {
            _errLabel.Text = "Please enter the contact person's name.";
            return;
        }
        // The email rule only requires a non-empty string containing '@', so an entry like "a@"
        // passes.
        if (string.IsNullOrEmpty(email) || !email.Contains('@'))
        {
            _errLabel.Text = "Please enter a valid email address.";
            return;
        }

        // Any exception from Activate is shown in the error label and the dialog stays open for
        // another try.
        try
        {
            LicenseData.Activate(company, contact, email, count);
        }
        catch (Exception ex)
        {
            _errLabel.ForeColor = Color.FromArgb(255, 100, 100);
            _errLabel.Text = $"Could not save registration: {ex.Message}";
            return;
        }

        // A call that returns without throwing is still checked through IsActivated, so a save
        // that did not take effect keeps the form open.
        if (!LicenseData.IsActivated)
        {
            _errLabel.ForeColor = Color.FromArgb(255, 100, 100);
            _errLabel.Text = "Registration did not save. Please try again.";
            return;
        }

        // Reached only after all field checks pass and the licence reads as activated.
        DialogResult = DialogResult.OK;
        Close();
    }

    /// <summary>
    /// Static, so it can be shown without an instance of the form.
    /// </summary>
    public static void ShowLicenceLocationNotice()
    {
        // These defaults stay in use when ProcessPath is null, empty, or throws.
        string launcherName = "FilePreviewFixer_Enterprise.exe";
        string exeFolder = "";
        try
        {
            string exe = Environment.ProcessPath ?? "";
            if (exe.Length > 0)
            {
                launcherName = Path.GetFileName(exe);
                // exeFolder can remain empty, in which case the first message shows a blank folder
                // line.
                exeFolder = Path.GetDirectoryName(exe) ?? "";
            }
        }
        catch { }

        string message;
        // Only the length of the returned string is used here, choosing the beside-the-program
        // wording when it is non-empty and the protected-folder wording, which shows
        // LicenseFilePath, otherwise.
        if (LicenseData.DeployBesideExe().Length > 0)
        {
            message = "Your registration is stored in a small file called  license.dat\n" +
                      "It is in the same folder as the program:\n\n" +
                      $"     {exeFolder}\n\n" +
                      "TO DEPLOY THIS LICENCE TO YOUR OTHER COMPUTERS\n\n" +
                      "1.   Make a folder named   FilePreviewFixer\n" +
                      $"2.   Put BOTH of these files in it:\n" +
                      $"          {launcherName}\n" +
                      "          license.dat\n" +
                      "3.   Copy that folder to every licensed computer, or put it\n" +
                      "      on a network share they can reach\n\n" +
                      "Each computer opens already registered. Nothing to activate,\n" +
                      "nothing to type in.\n\n" +
                      "The two files must stay together. The program on its own will\n" +
                      "ask each computer to register again.";
        }
        else
        {
            message = $"This program is running from a folder Windows protects, so a\n" +
                      $"copy of the licence could not be placed beside it.\n\n" +
                      $"The licence for this computer is here:\n\n" +
                      $"     {LicenseData.LicenseFilePath}\n\n" +
                      $"TO DEPLOY IT ANYWAY\n\n" +
                      $"Copy that file into the same folder as the program on each\n" +
                      $"licensed computer, alongside  {launcherName}\n\n" +
                      $"Or move the program to an ordinary folder such as Documents,\n" +
                      $"open this window again, and it will do the copy for you.";
        }

        // A modal box with a single OK button; the method returns after it is dismissed.
        MessageBox.Show(message, "Moving to another computer",
            MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    // ---------------------------------------------------------------------

    private static Label FieldLabel(string text, int y) => new()
    {
        Text = text,
        Font = new Font("Segoe UI", 9.5f, FontStyle.Bold),
        ForeColor = Color.FromArgb(180, 200, 230),
        Location = new Point(20, y),
        Size = new Size(460, 18),
    };

    /// <summary>
    /// Under FlatStyle.Flat the border colour comes from FlatAppearance, so it is set after the
    /// button is created.
    /// </summary>
    private static Button MakeBtn(string text, int x, int y, int w, int h,
        Color bg, Color border, float fs)
    {
        var btn = new Button
        {
            Text = text,
            Location = new Point(x, y),
            Size = new Size(w, h),
            FlatStyle = FlatStyle.Flat,
            BackColor = bg,
            ForeColor = Color.White,
            Font = new Font("Segoe UI", fs, FontStyle.Bold),
        };
        btn.FlatAppearance.BorderColor = border;
        return btn;
    }

    /// <summary>
    /// All controls go through this helper into the form's Controls collection in creation order.
    /// </summary>
    private void Add(Control c) => Controls.Add(c);
}

// ═══════════════════════════════════════════════════════════════════════════
//   STARTUP HELPER
//   FitToScreen keeps a form within the monitor it is on, ForceToFront
//   brings it to the foreground.
// ═══════════════════════════════════════════════════════════════════════════
public static class WindowHelper
{
    /// <summary>
    /// Native user32 calls on raw window handles, used only by ForceToFront.
    /// </summary>
    [DllImport("user32.dll")] private static extern bool SetForegroundWindow(nint hWnd);
    [DllImport("user32.dll")] private static extern bool ShowWindow(nint hWnd, int nCmdShow);
    [DllImport("user32.dll")] private static extern bool IsIconic(nint hWnd);

    /// <summary>
    /// Standard ShowWindow commands: 9 restores a minimised window, 5 shows it in its current size
    /// and position.
    /// </summary>
    private const int SW_RESTORE = 9;
    private const int SW_SHOW    = 5;

    /// <summary>
    /// Caps a form at the working area of whichever monitor it is on, less a
    /// margin, then centres it there. MinimumSize is lowered with it, because
    /// a minimum larger than the capped size would otherwise hold the window
    /// off-screen.
    /// </summary>
    public static void FitToScreen(Form? form, int margin = 40)
    {
        // A null or disposed form is ignored, and any failure below is swallowed so that sizing
        // never stops startup.
        if (form is null || form.IsDisposed) return;
        try
        {
            var area = Screen.FromControl(form).WorkingArea;
            // The floors of 320 by 240 keep the caps positive on a tiny work area, and the margin
            // is taken from the total size, so half lies on each side once centred.
            int maxW = Math.Max(320, area.Width  - margin);
            int maxH = Math.Max(240, area.Height - margin);

            if (form.MinimumSize.Width > maxW || form.MinimumSize.Height > maxH)
                form.MinimumSize = new Size(Math.Min(form.MinimumSize.Width, maxW),
                                            Math.Min(form.MinimumSize.Height, maxH));

            int w = Math.Min(form.Width,  maxW);
            // Example: a 1366x728 work area with margin 40 gives caps 1326x688, so an 800x900 form
            // becomes 800x688.
            int h = Math.Min(form.Height, maxH);
            if (w != form.Width || h != form.Height)
                form.Size = new Size(w, h);

            // Math.Max(0, ...) pins a form still larger than the area to its top-left corner; for
            // the example above top is area.Top + (728 - 688) / 2 = area.Top + 20.
            int left = area.Left + Math.Max(0, (area.Width  - form.Width)  / 2);
            int top  = area.Top  + Math.Max(0, (area.Height - form.Height) / 2);
            form.Location = new Point(Math.Max(area.Left, left), Math.Max(area.Top, top));
        }
        catch
        {
        }
    }

    /// <summary>
    /// Brings the window to the front.
    /// </summary>
    public static void ForceToFront(Form? form)
    {
        // A null or disposed form is ignored, and any failure is swallowed.
        if (form is null || form.IsDisposed) return;
        try
        {
            // A normal state and a taskbar entry are set first so the window can be shown and
            // activated.
            form.WindowState = FormWindowState.Normal;
            form.ShowInTaskbar = true;

            // Reading Handle creates the native window if it does not exist yet, so the native
            // calls below always have a handle.
            var handle = form.Handle;
            if (IsIconic(handle)) ShowWindow(handle, SW_RESTORE);
            else                  ShowWindow(handle, SW_SHOW);

            form.Show();
            form.Activate();
            form.BringToFront();

            // When the foreground request is refused, TopMost is switched on briefly with queued
            // messages pumped by DoEvents to raise the window, then put back to its earlier value.
            if (!SetForegroundWindow(handle))
            {
                bool original = form.TopMost;
                form.TopMost = true;
                Application.DoEvents();
                form.TopMost = original;
            }
            form.Focus();
        }
        catch { }
    }
}

/// <summary>
/// Values are explicit, so any stored or cast numbers stay the same if members are reordered.
/// </summary>
public enum MessageLevel
{
    Info = 0,
    Success = 1,
    Warning = 2,
    Error = 3,
    SameLine = 4,
}

public enum StartMethod
{
    /// <summary>
    /// Zero is the default for an uninitialised value, so an unset StartMethod reads as None.
    /// </summary>
    None = 0,
    ScheduledTask = 1,
    StartupFolder = 2,
}
