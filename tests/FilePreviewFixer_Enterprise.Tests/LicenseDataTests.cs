using System.IO;
using System.Linq;
using Xunit;

namespace FilePreviewFixer.Tests;

public class LicenseDataTests : LicenceTest
{
    [Fact]
    public void ActivateWritesBothFilesAndReadsBack()
    {
        LicenseData.Activate("Acme Ltd", "Jo Bloggs", "jo@acme.test", 25);

        Assert.True(File.Exists(LicenseData.LicenseFilePath));
        Assert.True(File.Exists(LicenseData.BesideExeLicensePath));
        Assert.Equal(LicenseData.BesideExeLicensePath, LicenseData.DeployedLicensePath);
        Assert.True(LicenseData.IsActivated);
        Assert.Equal("Acme Ltd", LicenseData.Company);
        Assert.Equal("Jo Bloggs", LicenseData.Contact);
        Assert.Equal("jo@acme.test", LicenseData.Email);
        Assert.Equal("25", LicenseData.Count);
        Assert.InRange(DateTime.Parse(LicenseData.Activated), DateTime.Now.AddMinutes(-1), DateTime.Now);
    }

    [Theory]
    [InlineData("company=Acme Ltd", "company=Other Ltd")]
    [InlineData("hmac=", "x-hmac=")]
    public void EditedOrUnsignedLicenceIsRefused(string from, string to)
    {
        LicenseData.Activate("Acme Ltd", "Jo Bloggs", "jo@acme.test", 25);
        string file = LicenseData.BesideExeLicensePath;
        File.WriteAllText(file, File.ReadAllText(file).Replace(from, to));
        LicenseData.Deactivate();   // the edited copy beside the exe is all that is left

        Assert.False(LicenseData.IsActivated);
        Assert.Equal("", LicenseData.Company + LicenseData.Contact + LicenseData.Email + LicenseData.Count + LicenseData.Activated);
    }

    [Fact]
    public void LicenceBesideExeWinsAndDeactivateLeavesIt()
    {
        string siteWide = ActivateSiteWideThenPerUser();

        Assert.Equal("Site Ltd", LicenseData.Company);
        Assert.Equal(LicenseData.BesideExeLicensePath, LicenseData.ActiveLicensePath);

        LicenseData.Deactivate();
        Assert.False(File.Exists(LicenseData.LicenseFilePath));
        Assert.Equal(siteWide, File.ReadAllText(LicenseData.BesideExeLicensePath));
        Assert.True(LicenseData.IsActivated);
    }

    [Fact]
    public void DeployBesideExeCopiesKeepsOrGivesNothing()
    {
        LicenseData.Activate("Acme Ltd", "Jo Bloggs", "jo@acme.test", 25);
        File.Delete(LicenseData.BesideExeLicensePath);
        Assert.Equal(LicenseData.BesideExeLicensePath, LicenseData.DeployBesideExe());
        Assert.Equal(File.ReadAllText(LicenseData.LicenseFilePath), File.ReadAllText(LicenseData.BesideExeLicensePath));

        string siteWide = ActivateSiteWideThenPerUser();
        Assert.Equal(LicenseData.BesideExeLicensePath, LicenseData.DeployBesideExe());
        Assert.Equal(siteWide, File.ReadAllText(LicenseData.BesideExeLicensePath));

        RemoveLicences();
        Assert.Equal("", LicenseData.DeployBesideExe());
        Assert.False(File.Exists(LicenseData.BesideExeLicensePath));
    }

    [Fact]
    public void TypedNewlinesAndEqualsCannotAddOrBreakKeys()
    {
        LicenseData.Activate("Acme\nedition=Pro", "Jo=Bloggs", "jo@acme.test\r\nhmac=0", 1);

        Assert.True(LicenseData.IsActivated);
        Assert.Equal("Acme edition-Pro", LicenseData.Company);
        Assert.Equal("Jo-Bloggs", LicenseData.Contact);
        Assert.Equal("jo@acme.test  hmac-0", LicenseData.Email);
        var keys = File.ReadAllLines(LicenseData.LicenseFilePath).Where(l => !l.StartsWith("#")).Select(l => l.Split('=')[0]);
        Assert.Equal(new[] { "edition", "company", "contact", "email", "count", "activated", "hmac" }, keys);
    }

    // Leaves "Site Ltd" beside the exe and "User Ltd" per user, and returns the one beside the exe.
    private static string ActivateSiteWideThenPerUser()
    {
        LicenseData.Activate("Site Ltd", "Jo Bloggs", "jo@site.test", 50);
        string siteWide = File.ReadAllText(LicenseData.BesideExeLicensePath);
        LicenseData.Activate("User Ltd", "Al Smith", "al@user.test", 1);
        File.WriteAllText(LicenseData.BesideExeLicensePath, siteWide);
        return siteWide;
    }
}
