using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FilePreviewFixer;

// A box that tells us when it has been scrolled.
internal class ScrollNotifyRichTextBox : RichTextBox
{
    private const int WM_VSCROLL = 0x0115;
    private const int WM_MOUSEWHEEL = 0x020A;
    private const int WM_KEYDOWN = 0x0100;
    public event EventHandler? Scrolled;
    protected override void WndProc(ref Message m)
    {
        // The base handler runs first, so the scroll position has already moved when Scrolled
        // fires and listeners read the new value.
        base.WndProc(ref m);
        // Any key press raises Scrolled, not only the navigation keys. Listeners must recheck the
        // position themselves.
        if (m.Msg == WM_VSCROLL || m.Msg == WM_MOUSEWHEEL || m.Msg == WM_KEYDOWN)
            Scrolled?.Invoke(this, EventArgs.Empty);
    }
}

/// <summary>
/// The user must scroll to the end of the disclaimer before they are allowed
/// to proceed. Exit is always available, and is the only other way out.
/// </summary>
public class DisclaimerForm : Form
{
    private const int SB_VERT = 1;
    private const uint SIF_ALL = 0x17;

    /// <summary>
    /// The field order and types must match the Win32 SCROLLINFO layout, or GetScrollInfo fills the
    /// wrong fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct SCROLLINFO
    {
        public uint cbSize, fMask;
        public int nMin, nMax;
        public uint nPage;
        public int nPos, nTrackPos;
    }
    [DllImport("user32.dll")] private static extern bool GetScrollInfo(IntPtr hwnd, int nBar, ref SCROLLINFO lpsi);

    private readonly string _licenseHeader;
    private ScrollNotifyRichTextBox _tb = null!;
    private Button _btnAgree = null!;
    private Button _btnExit = null!;
    private Label _hint = null!;
    /// <summary>
    /// This is set once, when the bottom has been reached, and never cleared.
    /// </summary>
    private bool _unlocked;

    public DisclaimerForm(string licenseHeader)
    {
        _licenseHeader = licenseHeader;
        Build();
    }

    private void Build()
    {
        Text = "File Preview Fixer - Important Information";
        StartPosition = FormStartPosition.CenterScreen;
        // If no primary screen is reported, a 1024x700 area is assumed.
        Rectangle workArea = Screen.PrimaryScreen?.WorkingArea ?? new Rectangle(0, 0, 1024, 700);
        // The fixed margins around the text box are subtracted from the work area height. For
        // example, a height of 1040 gives room 806, which is capped to 412. A height of 600 gives
        // 362, and a height of 400 gives 162, which is raised to 200.
        int room = workArea.Height - 40 - 100 - 44 - 14 - 40;
        // The box height always lies between 200 and 412.
        int boxHeight = Math.Max(200, Math.Min(412, room));
        // The buttons sit 16 pixels below the text box.
        int buttonTop = 100 + boxHeight + 16;
        BackColor = Color.FromArgb(18, 24, 38);
        ForeColor = Color.FromArgb(220, 225, 235);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;

        Controls.Add(new Label
        {
            Text = "File Preview Fixer",
            Font = new Font("Segoe UI", 18, FontStyle.Bold),
            ForeColor = Color.FromArgb(77, 166, 255),
            Location = new Point(20, 15), Size = new Size(620, 36), TextAlign = ContentAlignment.MiddleLeft
        });
        Controls.Add(new Label
        {
            Text = _licenseHeader,
            Font = new Font("Segoe UI", 9, FontStyle.Regular),
            ForeColor = Color.FromArgb(120, 160, 210),
            Location = new Point(22, 52), Size = new Size(620, 18)
        });

        _hint = new Label
        {
            Text = "Please scroll to the bottom to enable the Continue button.",
            Font = new Font("Segoe UI", 9, FontStyle.Italic),
            ForeColor = Color.FromArgb(255, 200, 60),
            Location = new Point(20, 76), Size = new Size(630, 18)
        };
        Controls.Add(_hint);

        // Read-only still lets the user scroll and select text, which the unlock depends on.
        _tb = new ScrollNotifyRichTextBox
        {
            Location = new Point(20, 100),
            Size = new Size(630, boxHeight),
            ReadOnly = true,
            BackColor = Color.FromArgb(24, 32, 48),
            ForeColor = Color.FromArgb(210, 218, 230),
            Font = new Font("Segoe UI", 10),
            BorderStyle = BorderStyle.FixedSingle,
            ScrollBars = RichTextBoxScrollBars.Vertical
        };
        _tb.Rtf = DisclaimerRtf();
        _tb.Scrolled += (s, e) => CheckScrolled();
        // This is a second trigger for the same check. CheckScrolled returns early once unlocked,
        // so repeated calls are harmless.
        _tb.MouseUp += (s, e) => CheckScrolled();
        Controls.Add(_tb);

        // This button starts disabled, and only CheckScrolled enables it.
        _btnAgree = new Button
        {
            Text = "I Agree - Continue",
            Location = new Point(20, buttonTop),
            Size = new Size(200, 44),
            FlatStyle = FlatStyle.Flat,
            BackColor = Color.FromArgb(50, 50, 50),
            ForeColor = Color.FromArgb(120, 120, 120),
            Font = new Font("Segoe UI", 10, FontStyle.Bold),
            Enabled = false
        };
        _btnAgree.FlatAppearance.BorderColor = Color.FromArgb(80, 80, 80);
        // OK is the only result that means the user agreed.
        _btnAgree.Click += (s, e) => { DialogResult = DialogResult.OK; Close(); };
        Controls.Add(_btnAgree);

        _btnExit = new Button
        {
            Text = "Exit",
            Location = new Point(578, buttonTop),
            Size = new Size(82, 44),
            FlatStyle = FlatStyle.Flat,
            BackColor = Color.FromArgb(80, 30, 30),
            ForeColor = Color.White,
            Font = new Font("Segoe UI", 10)
        };
        _btnExit.FlatAppearance.BorderColor = Color.FromArgb(160, 60, 60);
        // Exit always returns Cancel and is never disabled.
        _btnExit.Click += (s, e) => { DialogResult = DialogResult.Cancel; Close(); };
        Controls.Add(_btnExit);

        // The client height is the bottom of the buttons plus a 14 pixel margin. With boxHeight
        // 412, buttonTop is 528 and the height is 586.
        ClientSize = new Size(672, buttonTop + 44 + 14);
    }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        // Check once after layout settles, in case the content does not need scrolling.
        var t = new System.Windows.Forms.Timer { Interval = 150 };
        // The timer stops before the check, so it fires only once.
        t.Tick += (s, a) => { t.Stop(); CheckScrolled(); };
        t.Start();
    }

    private void CheckScrolled()
    {
        // Unlocking is one-way. Scrolling back up afterwards never disables the button again.
        if (_unlocked) return;
        // cbSize must hold the struct's marshalled size, and fMask asks for the range, page and
        // position read below.
        var si = new SCROLLINFO { cbSize = (uint)Marshal.SizeOf<SCROLLINFO>(), fMask = SIF_ALL };
        // On failure nothing changes. The next scroll, key press, mouse-up or the shown timer
        // tries again.
        if (!GetScrollInfo(_tb.Handle, SB_VERT, ref si)) return;
        // Example: nMin 0, nMax 999 and nPage 200 give max 800. A position of 798 or more then
        // counts as the bottom.
        int max = si.nMax - (int)si.nPage + 1;   // the lowest position it can be scrolled to
        // If max is at or below nMin, the text fits without scrolling and the button unlocks at
        // once. The minus 2 allows the position to stop up to two units short of the true end.
        if (max <= si.nMin || si.nPos >= max - 2)
        {
            _unlocked = true;
            _btnAgree.Enabled = true;
            _btnAgree.BackColor = Color.FromArgb(30, 120, 60);
            _btnAgree.ForeColor = Color.White;
            _btnAgree.FlatAppearance.BorderColor = Color.FromArgb(60, 200, 100);
            _hint.Text = "You may now click 'I Agree - Continue'.";
            _hint.ForeColor = Color.FromArgb(60, 200, 100);
        }
    }

    private static string DisclaimerRtf()
    {
        // RTF colour tables start with an empty entry, so cf1 to cf4 pick the first four colours
        // listed below.
        const string c1 = "\\cf1", c2 = "\\cf2", c3 = "\\cf3", c4 = "\\cf4";
        return "{\\rtf1\\ansi\\deff0\n" +
            "{\\fonttbl{\\f0\\fswiss\\fcharset0 Segoe UI;}}\n" +
            "{\\colortbl;\\red210\\green218\\blue230;\\red77\\green166\\blue255;\\red255\\green200\\blue60;\\red255\\green100\\blue100;\\red120\\green210\\blue120;}\n" +
            "\\f0\\fs20" + c1 + "\n" +
            "{\\b\\fs24" + c2 + " File Preview Fixer v9.1\\par}\n" +
            "\\par\n" +
            "{\\b" + c2 + " WHAT WINDOWS DID\\par}\n" + c1 + "\n" +
            "Windows attaches a hidden tag called the Zone Identifier, also known as the Mark of the Web, to files that arrive from the internet, from email, or from a network location.\\par\n\\par\n" +
            "In a security update released on October 14, 2025, Microsoft began using that tag to switch off the File Explorer preview pane. Instead of a preview, you now get this:\\par\n\\par\n" +
            "{" + c3 + " \"The file you are attempting to preview could harm your computer. If you trust the file and the source you received it from, open it to view its contents.\"\\par}\n\\par\n" +
            c1 + " That is Microsoft's own wording. Read the end of it again. You are being told to open the file.\\par\n" +
            "\\par\n{\\b" + c2 + " WHY THAT IS BACKWARDS\\par}\n\\par\n{\\b" + c3 + " Opening a file to find out what it is puts you in MORE danger, not less.\\par}\n\\par\n" + c1 + " A preview does not run the file. Windows hands it to a separate, limited component that reads only enough of it to draw the picture. Macros and embedded code do not execute.\\par\n\\par\n" +
            "Opening the file is the opposite. It goes to the full application, with all of your access to your computer, and whatever is inside it gets its chance.\\par\n\\par\n" +
            "So the tag is not protecting you from the file. It removes your ability to look before you open, and then suggests you open it anyway.\\par\n\\par\n" +
            "No way of handling an unknown file is completely safe. That is exactly why this application leaves SmartScreen, Protected View and your antivirus switched on and working normally.\\par\n" +
            "\\par\n{\\b" + c2 + " WHAT IT HAS BEEN COSTING YOU\\par}\n" + c1 + "\n" +
            "Microsoft's suggestions all work one file at a time. Open it. Or right-click it, choose Properties, and click Unblock.\\par\n\\par\n" +
            "Ten attachments from a client means ten trips through that dialog. A folder of fifty downloads means fifty.\\par\n\\par\n" +
            "{\\b" + c3 + " One. At. A. Time.\\par}\n\\par\n" +
            c1 + " The preview pane existed because glancing at a folder is faster than opening files. Losing it did not make anyone safer. It made everyone slower, and pushed them toward the riskier habit.\\par\n" +
            "\\par\n{\\b" + c2 + " WHAT THIS APPLICATION DOES\\par}\n" + c1 + "\n" +
            "It removes that tag. That is all it does.\\par\n\\par\n" +
            "{\\b 1. Clears the files you already have} - scans the folders you choose and removes the Zone Identifier from every file carrying one.\\par\n\\par\n" +
            "{\\b 2. Optional background protection} - if you turn it on, a small background program removes the tag from new files as they arrive, so previews keep working without you doing anything.\\par\n" +
            "\\par\n{\\b" + c2 + " WHAT IT DOES NOT DO\\par}\n" + c1 + "\n" +
            "- It changes no Windows security settings.\\par\n" +
            "- It does not disable SmartScreen.\\par\n" +
            "- It does not disable Office Protected View.\\par\n" +
            "- It does not disable or interfere with your antivirus.\\par\n" +
            "- It does not require administrator rights.\\par\n" +
            "\\par\n{\\b" + c3 + " WHAT REMOVING THE TAG MEANS\\par}\n" + c1 + "\n" +
            "Once the tag is gone, Windows no longer treats that file as having come from the internet, so it will not warn you about it again. Your antivirus is unaffected and keeps scanning normally.\\par\n\\par\n" +
            "That tag is one of the signals Windows uses to decide which files to treat with extra caution. Removing it moves some of that decision from Windows to you. You remain responsible for what you download and open.\\par\n" +
            "\\par\n{\\b" + c4 + " WHAT CANNOT BE UNDONE\\par}\n" + c1 + "\n" +
            "Removing a tag is permanent. It cannot be put back.\\par\n\\par\n" +
            "Background protection is different. You can turn it off at any time from the Protection tab.\\par\n" +
            "\\par\n{\\b" + c2 + " WHAT GETS INSTALLED\\par}\n" + c1 + "\n" +
            "If you turn on background protection, this application places a small helper program in your own user folder and registers a scheduled task named File Preview Fixer Watcher, so it starts again when you sign in. No service, no driver, no administrator rights.\\par\n" +
            "\\par\n{\\b" + c2 + " SECURITY SOFTWARE NOTICE\\par}\n" + c1 + "\n" +
            "Some security programs warn about any recently released program they have not seen before. This one is new.\\par\n" +
            "\\par\n{\\b" + c2 + " AGREEMENT AND LIMITATION OF LIABILITY\\par}\n" + c1 + "\n" +
            "By clicking I Agree and proceeding, you confirm that:\\par\n\\par\n" +
            "- You own this computer, or you are authorized to install software on it.\\par\n" +
            "- You understand this application removes the Zone Identifier tag from files in the folders you select, and that removing it is permanent.\\par\n" +
            "- You understand Windows will no longer warn you about those particular files.\\par\n" +
            "- You understand that removing the tag moves some of the decision about which files to trust from Windows to you.\\par\n" +
            "- You accept this software as is, without warranty of any kind.\\par\n\\par\n" +
            "To the fullest extent permitted by law, Brightfield Works and Morgan Ellery accept no liability for any loss or damage arising from the use of this software. Nothing here limits any right you have that cannot be limited by law.\\par\n\\par\n" +
            "You are using this application voluntarily and at your own risk.\\par\n\\par\n" +
            "If you do not agree, click Exit now.\\par\n\\par\n}";
    }
}
