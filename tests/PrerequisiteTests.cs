/*
 * Exercises the .NET Framework prerequisite through the framework's configuration classes:
 * registry status checks, build-time preparation, finding and running the installer, and
 * maintenance-mode skipping. Each test gets its own temporary folder as current directory and a
 * registry scope over the NDP key; the installer is a test program copied under the package's file
 * name, which the tests expect to log its arguments to the STANDIN_ARGS_LOG file and exit with the
 * STANDIN_EXIT_CODE value.
 */
using System;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using SharpSetup.Base;
using SharpSetup.Prerequisites.Base;
using SharpSetup.Prerequisites.Standard;
using Xunit;

public class PrerequisiteTests : IDisposable
{
    const string Ndp = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\";
    readonly RegistryScope registry = new RegistryScope(Registry.LocalMachine, "SOFTWARE\\Microsoft\\NET Framework Setup\\NDP");
    /// <summary>
    /// Field initializers run before the constructor body, so this path and previousFolder come
    /// from the starting folder, before the current directory moves.
    /// </summary>
    readonly string installer = Path.GetFullPath("dotnet-installer");
    readonly string previousFolder = Directory.GetCurrentDirectory();
    readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

    public PrerequisiteTests()
    {
        Directory.CreateDirectory(folder);
        Directory.SetCurrentDirectory(folder);
        // The log sits in the temporary folder, so Dispose deletes it and Args sees nothing left
        // from another test.
        Environment.SetEnvironmentVariable("STANDIN_ARGS_LOG", Path.Combine(folder, "args.log"));
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("STANDIN_ARGS_LOG", null);
        Environment.SetEnvironmentVariable("STANDIN_EXIT_CODE", null);
        // The current directory is moved back first, as Windows won't delete a folder that is a
        // process's current directory.
        Directory.SetCurrentDirectory(previousFolder);
        Directory.Delete(folder, true);
        registry.Dispose();
    }

    /// <summary>Does the framework's part; the download locations are dropped, as there is no network here.</summary>
    static DotNetPrerequisite Load(DotNetVersion required, DotNetVersionFull toInstall, PrerequisiteRunMode runMode = PrerequisiteRunMode.Install, string archive = "archive")
    {
        var prerequisite = new DotNetPrerequisite { VersionRequired = required, VersionToInstall = toInstall };
        prerequisite.Initialize(new PrerequisiteConfiguration(prerequisite, "dotnet", archive, runMode));
        // With the download locations gone, Retrieve only looks in folders and never reaches the
        // web client.
        prerequisite.Configuration.Context.SuggestedLocations.RemoveAll(l => l.ProviderName == "download");
        return prerequisite;
    }

    string Args()
    {
        string log = Environment.GetEnvironmentVariable("STANDIN_ARGS_LOG");
        // Null when the installer never ran, which InstallRunsNothingWhenTheVersionIsThere relies
        // on.
        return File.Exists(log) ? File.ReadAllText(log).Trim() : null;
    }

    [Fact]
    public void InitializeFillsNamesStringsAndFiles()
    {
        // Requiring Service Pack 1 shows in Name but not in NameToInstall.
        var prerequisite = new DotNetPrerequisite { VersionRequired = DotNetVersion.DotNet35, ServicePackRequired = 1, VersionToInstall = DotNetVersionFull.DotNet35Sp1 };
        prerequisite.Initialize(new PrerequisiteConfiguration(prerequisite, "dotnet", "archive", PrerequisiteRunMode.Build));
        Assert.Equal(".NET Framework 3.5 with Service Pack 1", prerequisite.Name);
        Assert.Equal(".NET Framework 3.5", prerequisite.NameToInstall);
        Assert.Equal("Could not locate file: {0}.", prerequisite.TranslatableStrings["dotnet_FileNotFound"]);
        Assert.Equal(new[] { "dotnet35sp1.exe" }, prerequisite.Configuration.Files.Keys);
        Assert.Equal(4, prerequisite.Configuration.Context.SuggestedLocations.FindAll(l => l.LogicalFilename == "dotnet35sp1.exe").Count);
    }

    /// <summary>
    /// The rows sit one apart, at the lowest Release value the test expects to count as 4.6.1 and
    /// one below it.
    /// </summary>
    [Theory]
    [InlineData(394253, PrerequisiteStatusType.Required, ".NET Framework 4.6.1 has not been found on this computer. .NET Framework 4.6.1 is about to be installed.")]
    [InlineData(394254, PrerequisiteStatusType.Satisfied, ".NET Framework 4.6.1 is already installed on this computer.")]
    public void GetStatusComparesTheReleaseWithTheVersionsThreshold(int release, PrerequisiteStatusType type, string text)
    {
        Registry.SetValue(Ndp + "v4\\Full", "Release", release);
        PrerequisiteStatus status = Load(DotNetVersion.DotNet461, DotNetVersionFull.DotNet461).GetStatus();
        Assert.Equal(type, status.Type);
        Assert.Equal(text, status.Description);
    }

    [Fact]
    public void GetStatusReadsInstallSuccessFor30WithoutServicePack()
    {
        // Install=1 under v3.0 alone still leaves 3.0 required; only InstallSuccess under the
        // Setup subkey satisfies it.
        Registry.SetValue(Ndp + "v3.0", "Install", 1);
        Assert.Equal(PrerequisiteStatusType.Required, Load(DotNetVersion.DotNet30, DotNetVersionFull.DotNet35Sp1).GetStatus().Type);
        Registry.SetValue(Path.Combine(Ndp + "v3.0", "Setup"), "InstallSuccess", 1);
        Assert.Equal(PrerequisiteStatusType.Satisfied, Load(DotNetVersion.DotNet30, DotNetVersionFull.DotNet35Sp1).GetStatus().Type);
    }

    [Fact]
    public void GetStatusWantsTheServicePackLevel()
    {
        // GetStatus reads the registry on each call: SP 0 passes while no service pack is
        // required, raising ServicePackRequired on the same object makes it required, and SP 1
        // satisfies it again.
        Registry.SetValue(Ndp + "v3.5", "Install", 1);
        Registry.SetValue(Ndp + "v3.5", "SP", 0);
        DotNetPrerequisite prerequisite = Load(DotNetVersion.DotNet35, DotNetVersionFull.DotNet35Sp1);
        Assert.Equal(PrerequisiteStatusType.Satisfied, prerequisite.GetStatus().Type);
        prerequisite.ServicePackRequired = 1;
        Assert.Equal(PrerequisiteStatusType.Required, prerequisite.GetStatus().Type);
        Registry.SetValue(Ndp + "v3.5", "SP", 1);
        Assert.Equal(PrerequisiteStatusType.Satisfied, prerequisite.GetStatus().Type);
    }

    [Fact]
    public void PrepareStoresTheInstallerItsConfigurationAndAssembly()
    {
        // Build mode finds the installer in the current folder; Prepare must store it, the
        // assembly and dotnet.sspf into out, with the build-time providers stripped so two remain.
        File.Copy(installer, "dotnet45.exe");
        Load(DotNetVersion.DotNet45, DotNetVersionFull.DotNet45, PrerequisiteRunMode.Build, "out").Prepare();
        Assert.True(File.Exists("out/dotnet45.exe"));
        Assert.True(File.Exists("out/SharpSetup.Prerequisites.Standard.dll"));
        var sspf = new XmlDocument();
        sspf.Load("out/dotnet.sspf");
        Assert.Equal(2, sspf.GetElementsByTagName("provider").Count);
        Assert.DoesNotContain("executeOn", sspf.OuterXml);
        Assert.Contains(">DotNet45</VersionToInstall>", sspf.OuterXml);
    }

    [Fact]
    public void DownloadFindsTheInstallerInTheArchiveFolder()
    {
        Directory.CreateDirectory("archive");
        File.Copy(installer, "archive/dotnet45.exe");
        Load(DotNetVersion.DotNet45, DotNetVersionFull.DotNet45).Download();
    }

    [Fact]
    public void DownloadFailsWithoutTheInstaller()
    {
        Exception error = Assert.ThrowsAny<Exception>(() => Load(DotNetVersion.DotNet45, DotNetVersionFull.DotNet45).Download());
        // The dotnet_FileNotFound text with the package's file name filled in.
        Assert.Equal("Could not locate file: dotnet45.exe.", error.Message);
    }

    [Fact]
    public void InstallRunsTheInstallerQuietly()
    {
        File.Copy(installer, "dotnet461.exe");
        Load(DotNetVersion.DotNet461, DotNetVersionFull.DotNet461).Install();
        // The log holds the installer's full path, so the temporary folder is replaced by "."
        // before comparing.
        Assert.Equal(Path.Combine(".", "dotnet461.exe") + " /q /norestart /lang:ENU", Args().Replace(folder, "."));
    }

    [Fact]
    public void InstallFailsWithTheInstallersExitCode()
    {
        File.Copy(installer, "dotnet461.exe");
        Environment.SetEnvironmentVariable("STANDIN_EXIT_CODE", "5");
        Exception error = Assert.ThrowsAny<Exception>(() => Load(DotNetVersion.DotNet461, DotNetVersionFull.DotNet461).Install());
        Assert.Equal("Installation of .NET Framework 4.6.1 failed with error code of 5.", error.Message);
    }

    [Fact]
    public void InstallRunsNothingWhenTheVersionIsThere()
    {
        File.Copy(installer, "dotnet461.exe");
        // At this Release value the status is satisfied, so Install starts nothing and no log
        // appears.
        Registry.SetValue(Ndp + "v4\\Full", "Release", 394254);
        Load(DotNetVersion.DotNet461, DotNetVersionFull.DotNet461).Install();
        Assert.Null(Args());
    }

    [Fact]
    public void InstallPassesAPipeTo45()
    {
        File.Copy(installer, "dotnet45.exe");
        Load(DotNetVersion.DotNet45, DotNetVersionFull.DotNet45).Install();
        // After the quiet switches, 4.5 gets /pipe and a name of 32 lowercase hex digits.
        Assert.Matches(" /q /norestart /lang:ENU /pipe [0-9a-f]{32}$", Args());
    }

    [Fact]
    public void MaintenanceModeSkips20Sp2OfTheOtherBitness()
    {
        bool is64 = SetupHelper.Is64BitOperatingSystem();
        // InitializationStatus is true only when Configuration is set, so Initialize is expected
        // to leave it unset for the 2.0 SP2 package of the other bitness and set it for the
        // matching one.
        Assert.False(Load(DotNetVersion.DotNet20, is64 ? DotNetVersionFull.DotNet20Sp2_x86 : DotNetVersionFull.DotNet20Sp2_x64, PrerequisiteRunMode.MaintenanceMode).InitializationStatus);
        Assert.True(Load(DotNetVersion.DotNet20, is64 ? DotNetVersionFull.DotNet20Sp2_x64 : DotNetVersionFull.DotNet20Sp2_x86, PrerequisiteRunMode.MaintenanceMode).InitializationStatus);
    }
}
