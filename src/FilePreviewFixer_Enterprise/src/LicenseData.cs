using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace FilePreviewFixer;

/// <summary>
/// Holds the Enterprise licence. The customer's details are kept in a small
/// signed key=value file.
/// </summary>
public static class LicenseData
{
    private const string Edition = "Enterprise";

    /// <summary>
    /// Site-wide rollout: one licence file, distributed beside many copies of
    /// the same exe, no per-user activation.
    /// </summary>
    private const bool AllowLicenseBesideExe = true;

    // The HMAC key is derived from the edition name and this salt.
    private const string IntegritySalt = "LICENSE-HMAC-SALT-PLACEHOLDER";

    // ---- Loaded once ----
    private static bool _loaded;
    private static bool _valid;
    private static string _company = "";
    private static string _contact = "";
    private static string _email = "";
    private static string _count = "";
    private static string _activated = "";
    private static string _edition = "";

    /// <summary>Where the licence lives for this user.</summary>
    private static string DataDir =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FilePreviewFixer");

    private static string LicenseFile => Path.Combine(DataDir, "license.dat");

    // The same licence can sit next to the exe, for site-wide rollout.
    private static string BesideExeLicense
    {
        get
        {
            try
            {
                string? exe = Environment.ProcessPath;
                string? dir = string.IsNullOrEmpty(exe) ? null : Path.GetDirectoryName(exe);
                return string.IsNullOrEmpty(dir) ? "" : Path.Combine(dir, "license.dat");
            }
            catch { return ""; }
        }
    }

    // Checks beside the exe first, then the per-user file.
    private static string ResolveLicenseFile()
    {
        string alt = BesideExeLicense;
        try { if (alt.Length > 0 && File.Exists(alt)) return alt; } catch { }
        return LicenseFile;
    }

    /// <summary>Information read from the licence file.</summary>
    public static string Company { get { Load(); return _company; } }
    public static string Contact { get { Load(); return _contact; } }
    public static string Email { get { Load(); return _email; } }
    public static string Count { get { Load(); return _count; } }
    public static string Activated { get { Load(); return _activated; } }
    public static string LicenseFilePath => LicenseFile;

    // Where the licence is actually being read from.
    public static string ActiveLicensePath => ResolveLicenseFile();
    // The shared slot that works for every user, present or future.
    public static string BesideExeLicensePath => BesideExeLicense;

    // Puts a licence file next to the exe so it covers every user on this
    // machine. Returns the path written, or "" if that was not possible -
    // a folder that is read-only for the current user, for example.
    public static string DeployBesideExe()
    {
        try
        {
            string target = BesideExeLicense;
            if (target.Length == 0) return "";
            if (File.Exists(target)) return target;
            if (!File.Exists(LicenseFile)) return "";
            File.Copy(LicenseFile, target, overwrite: true);
            return File.Exists(target) ? target : "";
        }
        catch { return ""; }
    }

    /// <summary>True if a valid Enterprise licence is present.</summary>
    public static bool IsActivated
    {
        get
        {
            Load();
            return _valid && _company.Length > 0 && _edition == Edition;
        }
    }

    /// <summary>
    /// Records the customer's details on this machine. No computer identification
    /// is taken and nothing is sent anywhere.
    /// </summary>
    public static void Activate(string company, string contact, string email, int count)
    {
        Directory.CreateDirectory(DataDir);

        var fields = new (string k, string v)[]
        {
            ("edition",   Edition),
            ("company",   Sanitise(company)),
            ("contact",   Sanitise(contact)),
            ("email",     Sanitise(email)),
            ("count",     count.ToString()),
            ("activated", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")),
        };

        var body = new StringBuilder();
        foreach (var f in fields) body.Append(f.k).Append('=').Append(f.v).Append('\n');

        var sb = new StringBuilder();
        sb.Append("# File Preview Fixer Enterprise licence. Do not edit.\n");
        sb.Append("# To deploy site-wide, copy this file next to the exe on every machine.\n");
        sb.Append(body);
        sb.Append("hmac=").Append(ComputeHmac(body.ToString())).Append('\n');

        var data = sb.ToString();
        File.WriteAllText(LicenseFile, data, new UTF8Encoding(false));

        // Also place it beside the exe for site-wide use.
        DeployedLicensePath = "";
        try
        {
            string alt = BesideExeLicense;
            if (alt.Length > 0) { File.WriteAllText(alt, data, new UTF8Encoding(false)); DeployedLicensePath = alt; }
        }
        catch { }
        _loaded = false;
    }

    // Set by Activate() after it copies the licence beside the exe.
    // Empty if that was not possible.
    public static string DeployedLicensePath { get; private set; } = "";

    /// <summary>Removes the per-user licence.</summary>
    public static void Deactivate()
    {
        try { if (File.Exists(LicenseFile)) File.Delete(LicenseFile); }
        catch { }
        _loaded = false;
    }

    private static void Load()
    {
        if (_loaded) return;
        _loaded = true;
        _edition = _activated = _count = _email = _contact = _company = "";
        _valid = false;
        try
        {
            string file = ResolveLicenseFile();
            if (!File.Exists(file)) return;

            string storedHmac = "";
            var body = new StringBuilder();
            foreach (var raw in File.ReadAllLines(file))
            {
                string line = raw.TrimEnd('\r');
                if (line.Length == 0 || line.StartsWith("#")) continue;
                int eq = line.IndexOf('=');
                if (eq <= 0) continue;
                string k = line[..eq], v = line[(eq + 1)..];
                if (k == "hmac") { storedHmac = v; continue; }
                body.Append(k).Append('=').Append(v).Append('\n');
                switch (k)
                {
                    case "edition":   _edition   = v; break;
                    case "company":   _company   = v; break;
                    case "contact":   _contact   = v; break;
                    case "email":     _email     = v; break;
                    case "count":     _count     = v; break;
                    case "activated": _activated = v; break;
                }
            }

            // Reject a file with no signature, or one whose signature does not match.
            _valid = storedHmac.Length > 0 &&
                     CryptographicOperations.FixedTimeEquals(
                        Encoding.UTF8.GetBytes(storedHmac),
                        Encoding.UTF8.GetBytes(ComputeHmac(body.ToString())));
            if (!_valid) { _activated = _count = _email = _contact = _company = ""; }
        }
        catch
        {
            _valid = false;
            _edition = _activated = _count = _email = _contact = _company = "";
        }
    }

    private static string ComputeHmac(string body)
    {
        using var h = new HMACSHA256(Encoding.UTF8.GetBytes(IntegritySalt + "|" + Edition));
        return Convert.ToHexString(h.ComputeHash(Encoding.UTF8.GetBytes(body)));
    }

    // Keeps a field from corrupting the key=value file.
    private static string Sanitise(string? s) => (s ?? "").Replace("\r", " ").Replace("\n", " ").Replace("=", "-").Trim();
}
