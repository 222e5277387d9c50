using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FilePreviewFixer.Tests;

// Each test starts with no licence, in a data folder of its own run, never the user's.
public abstract class LicenceTest : IDisposable
{
    static LicenceTest() =>
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName);

    protected LicenceTest() => RemoveLicences();

    public void Dispose() => RemoveLicences();

    protected static void RemoveLicences()
    {
        File.Delete(LicenseData.BesideExeLicensePath);
        LicenseData.Deactivate();
    }
}
