// Does the part of the two host programs: the setup program that calls the licensing DLL, and the
// installer framework that loads the .NET Framework prerequisite.
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Gui;
using LicensingDLLForSetupFactory.BraroVel1;
using SharpSetup.Prerequisites.Base;
using SharpSetup.Prerequisites.Standard;

/// <summary>
/// Command-line host whose exit code is 0 on success, 1 when installation throws and 2 for an
/// unknown or missing command.
/// </summary>
static class Program
{
    /// <summary>
    /// Windows Forms needs a single-threaded apartment, and Install runs a form on this thread.
    /// </summary>
    [STAThread]
    static int Main(string[] args)
    {
        // With no arguments the switch gets an empty string, matches no case and falls through to
        // the usage text.
        switch (args.Length > 0 ? args[0] : "")
        {
            case "validate":
                Console.WriteLine(new LicensingCode().ValidateLicenseKey(args[1]));
                return 0;
            case "generate":
                new LicensingCode().GenerateLicenseKey();
                return 0;
            case "prepare":
                Directory.CreateDirectory(args[3]);
                // Build mode lets providers marked executeOn="build" run, which install mode
                // skips.
                DotNetPrerequisite prerequisite = Load(args, args[3], PrerequisiteRunMode.Build);
                Console.WriteLine(prerequisite.Name);
                Console.WriteLine(prerequisite.NameToInstall);
                prerequisite.Prepare();
                return 0;
            case "install":
                // The current folder is the archive here, so "%internal%" locations resolve
                // against the folder the program is run from.
                return Install(Load(args, ".", PrerequisiteRunMode.Install));
        }
        Console.Error.WriteLine("usage: example validate KEY | generate | prepare REQUIRED TO_INSTALL ARCHIVE_DIR | install REQUIRED TO_INSTALL");
        return 2;
    }

    /// <summary>
    /// Enum.Parse accepts member names such as DotNet461, matched case-sensitively, or a numeric
    /// value, and throws ArgumentException for anything else.
    /// </summary>
    static DotNetPrerequisite Load(string[] args, string archiveDirectory, PrerequisiteRunMode runMode)
    {
        var prerequisite = new DotNetPrerequisite
        {
            VersionRequired = (DotNetVersion)Enum.Parse(typeof(DotNetVersion), args[1]),
            VersionToInstall = (DotNetVersionFull)Enum.Parse(typeof(DotNetVersionFull), args[2])
        };
        var id = (PrerequisiteIdAttribute)Attribute.GetCustomAttribute(typeof(DotNetPrerequisite), typeof(PrerequisiteIdAttribute));
        prerequisite.Initialize(new PrerequisiteConfiguration(prerequisite, id.Id, archiveDirectory, runMode));
        return prerequisite;
    }

    /// <summary>Downloads and installs on a worker thread while the silent-mode progress window is shown.</summary>
    static int Install(DotNetPrerequisite prerequisite)
    {
        PrerequisiteStatus status = prerequisite.GetStatus();
        Console.WriteLine(status.Description);
        if (status.Type != PrerequisiteStatusType.Required)
            return 0;
        // Starting below any real value makes the first report print, even a -1; after that only
        // changes print, so 500000, 500000, 600000 gives two lines.
        int shown = int.MinValue;
        PrerequisiteManager.Instance.Progress += (sender, e) =>
        {
            if (e.PartsPerMillion != shown)
                Console.WriteLine("Progress: " + (shown = e.PartsPerMillion) + " " + e.Description);
        };
        Exception failure = null;
        var form = new SilentModeProgressForm();
        // The worker starts only once the form is shown, so the form's handle exists when the
        // worker calls BeginInvoke on it.
        form.Shown += (sender, e) => new Thread(() =>
        {
            try
            {
                prerequisite.Download();
                prerequisite.Install();
            }
            catch (Exception ex)
            {
                failure = ex;
            }
            // Close must run on the form's thread; closing the main form ends Application.Run
            // below, and only then is failure read.
            form.BeginInvoke(new Action(form.Close));
        }).Start();
        Application.Run(form);
        Console.WriteLine(failure == null ? "Installed " + prerequisite.NameToInstall + "." : failure.Message);
        return failure == null ? 0 : 1;
    }
}
