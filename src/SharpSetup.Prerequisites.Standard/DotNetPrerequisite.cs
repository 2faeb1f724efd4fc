/*
 * Checks for a .NET Framework version as a setup prerequisite and installs it when it is missing.
 * Initialize must run first: it fills the id, download and product-name tables keyed by version
 * and registers suggested file locations. GetStatus reads the registry to decide whether
 * VersionRequired at ServicePackRequired is present. Install does work only when that status is
 * Required. It either enables the built-in Windows feature through DISM or runs the package
 * quietly while polling shared memory for progress. Prepare and Download resolve the package
 * through the configured file providers, and translation keys built from both versions supply the
 * user-facing text.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Reflection;
using System.Diagnostics;
using System.ComponentModel;
using Microsoft.Win32;
using System.Threading;
using System.Management;
using System.Collections.Generic;

using SharpSetup.Base;
using SharpSetup.Prerequisites.Base;
using SharpSetup.Utilities;
using System.Runtime.InteropServices;

namespace SharpSetup.Prerequisites.Standard
{
    /// <summary>
    /// Registers the prerequisite under the id "dotnet", and XmlRoot sets the element name and
    /// namespace used when this object is serialized to XML.
    /// </summary>
    [PrerequisiteId("dotnet", ".NET Framework")]
    [XmlRoot("prerequisiteObject", Namespace = "http://sharpsetup.eu/schemas/prerequisite/2011")]
    public class DotNetPrerequisite : PrerequisiteBase
    {

        /// <summary>
        /// Set by Installer_Cancel when the installation-wide cancel event fires, and polled by the
        /// wait loop in Install; Install clears it before each run.
        /// </summary>
        private bool cancelling;
        /// <summary>
        /// Scratch folder that Prepare creates under the temp path and always deletes in its
        /// finally block.
        /// </summary>
        private string tmpFolder;

        /// <summary>
        /// The DefaultValue attributes only describe defaults to designers and serializers, so the
        /// constructor assigns the same values to make them real.
        /// </summary>
        public DotNetPrerequisite()
        {
            Reboot = RebootPolicy.IfRequested;
            Language = "ENU";
        }

        /// <summary>
        /// Baseline for the progress threshold in Instance_Progress; Prepare resets it to 0.
        /// </summary>
        private int lastProgress;

        /// <summary>
        /// Gives the enum a non-generic converter type to name in the TypeConverter attribute on
        /// VersionRequired, so its values show through their Description attributes.
        /// </summary>
        private class DescriptionAttributeEnumTypeConverter_DotNetVersion : DescriptionAttributeEnumTypeConverter<DotNetVersion>
        {
        }

        /// <summary>
        /// Same closed converter type, used by VersionToInstall.
        /// </summary>
        private class DescriptionAttributeEnumTypeConverter_DotNetVersionFull : DescriptionAttributeEnumTypeConverter<DotNetVersionFull>
        {
        }

        /// <summary>
        /// Same closed converter type, used by Reboot.
        /// </summary>
        private class DescriptionAttributeEnumTypeConverter_RebootPolicy : DescriptionAttributeEnumTypeConverter<RebootPolicy>
        {
        }

        /// <summary>
        /// Drives both the registry key and the check chosen in GetStatus, and also the
        /// "_ProductNameRequired" translation key through getRequiredId.
        /// </summary>
        [Category("Check")]
        [TypeConverter(typeof(DescriptionAttributeEnumTypeConverter_DotNetVersion))]
        [Description("Version of .NET Framework to check for.")]
        public DotNetVersion VersionRequired { get; set; }

        /// <summary>
        /// Compared against the registry "SP" or "Servicing" value; a value above 0 also adds an
        /// "spN" suffix to the required id and name.
        /// </summary>
        [Category("Check")]
        [Description("Minimum Service Pack number to check for.")]
        [DefaultValue(0)]
        public int ServicePackRequired { get; set; }

        /// <summary>
        /// Selects the package id through versionToId, so it decides the download URL, the file
        /// name, the product name and whether Install uses DISM or the package.
        /// </summary>
        [Description("Version of .NET Framework that will be installed.")]
        [TypeConverter(typeof(DescriptionAttributeEnumTypeConverter_DotNetVersionFull))]        
        [Category("Installation")]
        public DotNetVersionFull VersionToInstall { get; set; }

        [TypeConverter(typeof(DescriptionAttributeEnumTypeConverter_RebootPolicy))]
        [Category("Installation")]
        [Description("Specify whether system should be restarted after installing .NET Framework")]
        [DefaultValue(RebootPolicy.IfRequested)]
        public RebootPolicy Reboot { get; set; }

        /// <summary>
        /// Tables filled once by setupUrls: versionToId and checkVersionToId turn enum values into
        /// string ids, and urls and productNames are keyed by those ids. productCodes is never
        /// filled in this class.
        /// </summary>
        Dictionary<DotNetVersionFull, string> versionToId = new Dictionary<DotNetVersionFull, string>();
        Dictionary<DotNetVersion, string> checkVersionToId = new Dictionary<DotNetVersion, string>();
        Dictionary<string, string> urls = new Dictionary<string, string>();
        Dictionary<string, Guid> productCodes = new Dictionary<string, Guid>();
        Dictionary<string, string> productNames = new Dictionary<string, string>();

        /// <summary>
        /// Passed to the package as "/lang:" plus this value; an empty or null value leaves the
        /// switch out.
        /// </summary>
        [DefaultValue("ENU")]
        [Category("Installation")]
        [Description("Language version of .NET Framework to install (note that additional download may be necessary)")]
        public string Language { get; set; }

        [Browsable(false)]
        public override string DefaultFileConfiguration
        {
            // Build-time providers come first: download the package, then store it locally.
            // Runtime providers then retrieve it locally and fall back to downloading. The file
            // name comes from getFileId, so VersionToInstall must already be set.
            get
            {
                return "<files xmlns=\"http://sharpsetup.eu/schemas/prerequisite/2011\">" +
                    "<file name=\"" + getFileId() + "\">" +
                    "<provider name=\"download\" type=\"retrieve\" executeOn=\"build\" />" +
                    "<provider name=\"local\" type=\"store\" executeOn=\"build\" />" +
                    "<provider name=\"local\" type=\"retrieve\" />" +
                    "<provider name=\"download\" type=\"retrieve\" />" +
                    "</file>" +
                    "</files>";
            }
        }

        /// <summary>
        /// Resolves the package through the providers and throws if no local copy can be obtained.
        /// </summary>
        public override void Download()
        {
            PrepareArch(true);
        }

        /// <summary>
        /// Configuration must be assigned before setupUrls, because setupUrls writes suggested
        /// locations into Configuration.Context.
        /// </summary>
        public override void Initialize(PrerequisiteConfiguration pc)
        {
            this.Configuration = pc;
            setupUrls();
        }

        /// <summary>
        /// Uses Dictionary.Add, so a second call on the same instance throws on duplicate keys.
        /// Initialize must therefore run exactly once per object.
        /// </summary>
        void setupUrls()
        {
            checkVersionToId.Add(DotNetVersion.DotNet20, "dotnet20");
            checkVersionToId.Add(DotNetVersion.DotNet30, "dotnet30");
            checkVersionToId.Add(DotNetVersion.DotNet35, "dotnet35");
            checkVersionToId.Add(DotNetVersion.DotNet40Client, "dotnet40client");
            checkVersionToId.Add(DotNetVersion.DotNet40Full, "dotnet40full");
            checkVersionToId.Add(DotNetVersion.DotNet45, "dotnet45");
            checkVersionToId.Add(DotNetVersion.DotNet451, "dotnet451");
            checkVersionToId.Add(DotNetVersion.DotNet452, "dotnet452");
            checkVersionToId.Add(DotNetVersion.DotNet46, "dotnet46");
            checkVersionToId.Add(DotNetVersion.DotNet461, "dotnet461");

            versionToId.Add(DotNetVersionFull.DotNet20Sp2_x86, "dotnet20sp2_x86");
            versionToId.Add(DotNetVersionFull.DotNet20Sp2_x64, "dotnet20sp2_x64");
            versionToId.Add(DotNetVersionFull.DotNet35Sp1, "dotnet35sp1");
            versionToId.Add(DotNetVersionFull.DotNet40Full, "dotnet40full");
            versionToId.Add(DotNetVersionFull.DotNet40Client, "dotnet40client");
            versionToId.Add(DotNetVersionFull.DotNet45, "dotnet45");
            versionToId.Add(DotNetVersionFull.DotNet452, "dotnet452");
            versionToId.Add(DotNetVersionFull.DotNet46, "dotnet46");
            versionToId.Add(DotNetVersionFull.DotNet461, "dotnet461");
                        
            urls.Add("dotnet20sp2_x86", "https://download.microsoft.com/download/c/6/e/c6e88215-0178-4c6c-b5f3-158ff77b1f38/NetFx20SP2_x86.exe");
            urls.Add("dotnet20sp2_x64", "https://download.microsoft.com/download/c/6/e/c6e88215-0178-4c6c-b5f3-158ff77b1f38/NetFx20SP2_x64.exe");
            urls.Add("dotnet35sp1", "https://download.microsoft.com/download/2/0/e/20e90413-712f-438c-988e-fdaa79a8ac3d/dotnetfx35.exe");
            urls.Add("dotnet40full", "https://download.microsoft.com/download/9/5/A/95A9616B-7A37-4AF6-BC36-D6EA96C8DAAE/dotNetFx40_Full_x86_x64.exe");
            urls.Add("dotnet40client", "https://download.microsoft.com/download/5/6/2/562A10F9-C9F4-4313-A044-9C94E0A8FAC8/dotNetFx40_Client_x86_x64.exe");
            urls.Add("dotnet45", "https://download.microsoft.com/download/b/a/4/ba4a7e71-2906-4b2d-a0e1-80cf16844f5f/dotnetfx45_full_x86_x64.exe");
            urls.Add("dotnet452", "https://download.microsoft.com/download/E/2/1/E21644B5-2DF2-47C2-91BD-63C560427900/NDP452-KB2901907-x86-x64-AllOS-ENU.exe");
            urls.Add("dotnet46", "https://download.microsoft.com/download/C/3/A/C3A5200B-D33C-47E9-9D70-2F7C65DAAD94/NDP46-KB3045557-x86-x64-AllOS-ENU.exe");
            urls.Add("dotnet461", "https://download.microsoft.com/download/E/4/1/E4173890-A24A-4936-9FC9-AF930FE3FA40/NDP461-KB3102436-x86-x64-AllOS-ENU.exe");

            productNames.Add("dotnet20sp2_x86", ".NET Framework 2.0 (32-bit)");
            productNames.Add("dotnet20sp2_x64", ".NET Framework 2.0 (64-bit)");
            productNames.Add("dotnet35sp1", ".NET Framework 3.5");
            productNames.Add("dotnet40full", ".NET Framework 4.0 Full Profile");
            productNames.Add("dotnet40client", ".NET Framework 4.0 Client Profile");
            productNames.Add("dotnet45", ".NET Framework 4.5");
            productNames.Add("dotnet452", ".NET Framework 4.5.2");
            productNames.Add("dotnet46", ".NET Framework 4.6");
            productNames.Add("dotnet461", ".NET Framework 4.6.1");

            // urls[getId()] throws KeyNotFoundException if VersionToInstall has no entry in
            // versionToId or urls.
            Configuration.Context.SuggestedLocations.Add(new SuggestedFileLocation()
            {
                LogicalFilename = getFileId(),
                ProviderType = ProviderType.Retrieve,
                ProviderName = "download",
                Location = urls[getId()]
            });

            // Bare file name, resolved by the local provider.
            Configuration.Context.SuggestedLocations.Add(new SuggestedFileLocation()
            {
                LogicalFilename = getFileId(),
                ProviderType = ProviderType.Retrieve,
                ProviderName = "local",
                Location = getFileId()
            });

            // Same file under the "%internal%" location, which is also the target of the store
            // entry below.
            Configuration.Context.SuggestedLocations.Add(new SuggestedFileLocation()
            {
                LogicalFilename = getFileId(),
                ProviderType = ProviderType.Retrieve,
                ProviderName = "local",
                Location = Path.Combine("%internal%", getFileId())
            });

            // Store target, so a file retrieved at build time is kept under "%internal%".
            Configuration.Context.SuggestedLocations.Add(new SuggestedFileLocation()
            {
                LogicalFilename = getFileId(),
                ProviderType = ProviderType.Store,
                ProviderName = "local",
                Location = "%internal%\\"
            });
        }

        /// <summary>
        /// In maintenance mode, a 2.0 SP2 package built for the other architecture reports false.
        /// For example, the x64 package on a 32-bit OS reports false. Every other case defers to
        /// the base class.
        /// </summary>
        public override bool InitializationStatus
        {
            get
            {
                if (Configuration.RunMode == PrerequisiteRunMode.MaintenanceMode &&
                    VersionToInstall == DotNetVersionFull.DotNet20Sp2_x64 && !(SetupHelper.Is64BitOperatingSystem()))
                    return false;
                if (Configuration.RunMode == PrerequisiteRunMode.MaintenanceMode &&
                    VersionToInstall == DotNetVersionFull.DotNet20Sp2_x86 && (SetupHelper.Is64BitOperatingSystem()))
                    return false;
                return base.InitializationStatus;
            }
        }

        /// <summary>
        /// Blocks until the installer exits. It subscribes to the cancel event and translates the
        /// exit code into a restart, a cancellation error or a failure.
        /// </summary>
        public override void Install()
        {
            if (Status.Type != PrerequisiteStatusType.Required)
                return;
            // Cleared here so that a cancel from an earlier run does not end this one at once.
            cancelling = false;
            SetupHelper.CancelInstallation += new EventHandler<EventArgs>(Installer_Cancel);

            var process = new Process();
            bool isProgressApplicable = false;
            // Stays zero on the DISM path; there it is never read, because isProgressApplicable
            // stays false.
            IntPtr ptr = IntPtr.Zero;

            // On Windows 6.2 and later, 2.0 and 3.5 ship as the optional feature "NetFx3", so it
            // is enabled through DISM instead of running the package.
            if ((VersionToInstall == DotNetVersionFull.DotNet20Sp2_x64 ||
                VersionToInstall == DotNetVersionFull.DotNet20Sp2_x86 ||
                VersionToInstall == DotNetVersionFull.DotNet35Sp1) &&
                Environment.OSVersion.Version >= new Version(6, 2))
            {
                // May prompt through the hooks until a valid side-by-side source is given. A null
                // result lets DISM fetch its own payload.
                string sourcePath = GetSourcePath();
                string arguments = @"/online /enable-feature /featurename:netfx3 /all";
                if (!string.IsNullOrEmpty(sourcePath))
                {
                    // "/limitaccess" restricts DISM to the given source. The trailing separator is
                    // trimmed so that it cannot escape the closing quote.
                    arguments += " /limitaccess /source:\"" + sourcePath.TrimEnd(Path.DirectorySeparatorChar) + "\"";
                }
                string windowsRoot = Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.System));
                string system32 = Path.Combine(windowsRoot, "system32");
                // A 32-bit process on a 64-bit OS is redirected from system32 to the 32-bit
                // folder, so "sysnative" is needed to reach the 64-bit dism.exe.
                if (SetupHelper.Is64BitOperatingSystem() && IntPtr.Size == 4)
                {
                    system32 = Path.Combine(windowsRoot, "sysnative");
                }
                process.StartInfo.FileName = Path.Combine(system32, "dism.exe");
                process.StartInfo.Arguments = arguments;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                // Both streams are read asynchronously into Trace. This stops DISM from blocking
                // on a full pipe while the loop below polls HasExited.
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.OutputDataReceived += (sender, e) => { Trace.WriteLine(e.Data); };
                process.ErrorDataReceived += (sender, e) => { Trace.WriteLine(e.Data); };

                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

            }
            else
            {
                // Throws if the package cannot be retrieved, because filesAreNeededNow is true.
                process.StartInfo.FileName = PrepareArch(true);
                string languageParam = "";
                if (!String.IsNullOrEmpty(Language))
                    languageParam = " /lang:" + Language;
                // The GUID's hex digits with braces and hyphens removed serve as the name of the
                // shared memory section.
                string pipeName = Guid.NewGuid().ToString().Replace("{", "").Replace("}", "").Replace("-", "");
                // A handle of -1 creates a page-file-backed section, sized to hold one
                // IronSpigotMmio structure. The installer reads and writes it when given the name
                // through "/pipe".
                IntPtr mapHandle = NativeMethods.CreateFileMapping(new IntPtr(-1), IntPtr.Zero, FileMapProtection.PageReadWrite,
                    0, (uint)Marshal.SizeOf(typeof(IronSpigotMmio)), pipeName);
                ptr = NativeMethods.MapViewOfFile(mapHandle, FileMapAccess.FileMapWrite, 0, 0, (uint)Marshal.SizeOf(typeof(IronSpigotMmio)));
                string pipeArgs = "";
                // Only 4.0 Client, 4.0 Full and 4.5 get the "/pipe" switch. For every other
                // package, progress stays -1 and cancelling falls back to killing the process.
                if (VersionToInstall == DotNetVersionFull.DotNet40Client || VersionToInstall == DotNetVersionFull.DotNet40Full || VersionToInstall == DotNetVersionFull.DotNet45)
                    pipeArgs = " /pipe " + pipeName;
                process.StartInfo.Arguments = "/q /norestart" + languageParam + pipeArgs;
                isProgressApplicable = !string.IsNullOrEmpty(pipeArgs);
                process.Start();
            }
            // Polls every 100 ms until the process exits or a cancel arrives, reporting progress
            // in parts per million.
            while (!process.HasExited && !cancelling)
            {
                // The download phase carries 10% of the total and the install phase 90%.
                int weightDldPhase = 10;
                int progress = -1;

                if (isProgressApplicable)
                {
                    IronSpigotMmio ism = (IronSpigotMmio)Marshal.PtrToStructure(ptr, typeof(IronSpigotMmio));
                    // Each byte counter (0–255) is first scaled to 0–10000 and then weighted. For
                    // example, download 255 and install 0 gives 10000×10 = 100000. Download 128
                    // gives 5019×10 = 50190. Both at 255 give 100000 + 900000 = 1000000.
                    progress = ism.downloadProgress * 10000 / 255 * weightDldPhase + ism.installProgress * 10000 / 255 * (100 - weightDldPhase);
                    // The full 1000000 is reported only when both finished flags are set;
                    // otherwise the value is capped at 999999, so the bar cannot show completion
                    // early.
                    if (ism.DownloadFinished && ism.InstallFinished)
                        progress = 1000000;
                    else if (progress >= 1000000)
                        progress = 999999;
                }
                // Progress -1 is reported while no shared-memory progress is available.
                PrerequisiteManager.Instance.ReportProgress(this, "", progress);
                Thread.Sleep(100);
            }
            if (cancelling)
            {
                // The Abort flag is written back into shared memory so that the installer can stop
                // itself; processes without the pipe are killed instead.
                if (isProgressApplicable)
                {
                    var mmio = (IronSpigotMmio)Marshal.PtrToStructure(ptr, typeof(IronSpigotMmio));
                    mmio.Abort = true;
                    Marshal.StructureToPtr(mmio, ptr, false);
                }
                else
                    process.Kill();                
            }

            // Waits for a cancelled installer to finish, so that ExitCode can be read.
            process.WaitForExit();
            // The code treats 3010 as a request to restart. A restart is offered only under the
            // IfRequested policy, and a cancel after such a result still raises an MsiException.
            if (process.ExitCode == 3010)
            {
                if (Reboot == RebootPolicy.IfRequested)
                    SetupHelper.Restart(this, RestartOptions.AllowCancel |
                                RestartOptions.AskBefore |
                                RestartOptions.AddToRunOnce);
                if (cancelling)
                {
                    throw new MsiException(1602);
                }
            }
            else if (process.ExitCode != 0)
            {
                // A version-specific "_InstallationFailed" translation takes only the exit code.
                // The generic fallback takes Name as {0} and the exit code as {1}.
                throw new Exception(Configuration.GetTranslation(getId() + "_InstallationFailed") != null ?
                                    string.Format(Configuration.GetTranslation(getId() + "_InstallationFailed"), process.ExitCode) :
                                    string.Format(Configuration.GetTranslationOrDefault("dotnet_InstallationFailed"),
                                        Name, process.ExitCode));
            }
        }

        /// <summary>
        /// Raised through SetupHelper.CancelInstallation, which Install subscribes to; setting the
        /// flag ends the polling loop on its next check.
        /// </summary>
        void Installer_Cancel(object sender, EventArgs e)
        {
            cancelling = true;
        }

        [Browsable(false)]
        public override String Name
        {
            // Keyed by the required version rather than the one installed. For example, DotNet35
            // with ServicePackRequired 1 reads "dotnet35sp1_ProductNameRequired", which
            // TranslatableStrings seeds with the enum description.
            get { return Configuration.GetTranslationOrDefault(getRequiredId() + "_ProductNameRequired"); }
        }

        [Browsable(false)]
        public override String NameToInstall
        {
            get { return Configuration.GetTranslationOrDefault(getId() + "_ProductNameToInstall"); }
        }

        /// <summary>
        /// Throws KeyNotFoundException for a VersionToInstall that setupUrls did not register, or
        /// if Initialize has not run.
        /// </summary>
        string getId()
        {
            return versionToId[VersionToInstall];
        }

        string getFileId()
        {
            return getId() + ".exe";
        }

        /// <summary>
        /// Returns the first valid source the hooks supply, a valid "sources\sxs" folder on loaded
        /// optical media, or null. Among several valid drives, the last one enumerated wins.
        /// </summary>
        private string GetSourcePath()
        {
            string sourcePath = null;
            string mediaPath;
            do
            {
                var cdrom = new ManagementObjectSearcher(new SelectQuery("SELECT Drive FROM Win32_CDROMDrive WHERE MediaLoaded=true"));
                // Queries WMI for optical drives that have media loaded; Drive holds a drive
                // letter such as "D:".
                foreach (ManagementObject drive in cdrom.Get())
                {
                    mediaPath = drive.Properties["Drive"].Value.ToString() + Path.DirectorySeparatorChar + "sources" + Path.DirectorySeparatorChar + "sxs";
                    if (IsValidDismPath(mediaPath))
                    {
                        sourcePath = mediaPath;
                    }
                }
                if (!string.IsNullOrEmpty(sourcePath)) return sourcePath;

                // When no media matches, the hooks are asked for a path. An invalid answer repeats
                // the whole search, including the media scan. A null answer ends the loop, and
                // null is returned.
                mediaPath = ServiceLocator.Resolve<IPrerequsiteManagerHooks>().QueryGeneric(this, new Guid("{B0CFBDAC-32B7-441B-9BD5-190DE400D68F}")) as string;
            } while (mediaPath != null && !IsValidDismPath(mediaPath));

            sourcePath = mediaPath;

            return sourcePath;
        }

        /// <summary>
        /// Yields only the files in the immediate subdirectories of dir. Files directly in dir and
        /// any deeper levels are not included.
        /// </summary>
        private IEnumerable<string> GetFilesTwoLevels(string dir)
        {
            foreach (string newDir in Directory.GetDirectories(dir))
                foreach (string file in Directory.GetFiles(newDir))
                    yield return file;
        }

        /// <summary>
        /// Accepts a folder only if all nine listed assemblies appear somewhere in its first-level
        /// subfolders. A missing folder or any absent name gives false.
        /// </summary>
        private bool IsValidDismPath(string dir)
        {
            if (!Directory.Exists(dir))
                return false;
            var files = new List<string>(GetFilesTwoLevels(dir));
            var dismAssemblies = new Dictionary<string, bool>
                {
                    {"microsoft.build.engine.dll", false},
                    {"system.configuration.dll", false},
                    {"system.data.entity.dll", false},
                    {"system.data.linq.dll", false},
                    {"system.deployment.dll", false},
                    {"system.drawing.dll", false},
                    {"system.messaging.dll", false},
                    {"system.servicemodel.dll", false},
                    {"system.xml.dll", false},
                };
            foreach (string file in files)
            {
                var fileName = Path.GetFileName(file);
                // The lookup uses the dictionary's default comparer, so it is case-sensitive: only
                // lower-case file names match these keys.
                if (dismAssemblies.ContainsKey(fileName))
                {
                    dismAssemblies[fileName] = true;
                }
            }
            foreach (var kvp in dismAssemblies)
            {
                if (!kvp.Value)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Walks the configured providers for the package and takes the first result that has an
        /// empty LogicalName as the local path. A result that has a logical name throws. A found
        /// file is stored, and build-time providers are dropped in every case. With
        /// filesAreNeededNow false, a missing file returns null.
        /// </summary>
        private string PrepareArch(bool filesAreNeededNow)
        {
            string fileName = getFileId();
            // Throws FileNotFoundException if the prerequisite configuration lists no entry under
            // the package's file name.
            if (!Configuration.Files.ContainsKey(fileName))
                throw new FileNotFoundException(fileName + " not found in prerequisite configuration", fileName);

            string localFile = null;

            foreach (var f in Configuration.Files[fileName].Retrieve())
            {
                if (String.IsNullOrEmpty(f.LogicalName))
                {
                    localFile = f.LocalPath;
                    break;
                }
                else
                    throw new Exception("Unknown file type");
            }
            if (localFile != null)
            {
                Configuration.Files[fileName].Store(null, localFile);
            }
            else if (filesAreNeededNow)
            {
                // The message comes from the "dotnet_FileNotFound" translation with the file name
                // as {0}.
                throw new Exception(string.Format(Configuration.GetTranslationOrDefault("dotnet_FileNotFound"), fileName));
            }
            // Runs whether or not a file was found. The saved configuration then holds only the
            // runtime providers.
            Configuration.Files[fileName].RemoveBuildTimeProviders();
            return localFile;
        }

        /// <summary>
        /// Compares the files by length and then byte by byte. The loop stops at the first
        /// difference or when both streams return -1 at their end, so equal files end with both
        /// bytes at -1.
        /// </summary>
        private bool FilesEqual(string file1, string file2)
        {
            int file1byte;
            int file2byte;
  
            using (FileStream fs1 = new FileStream(file1, FileMode.Open, FileAccess.Read))
            using (FileStream fs2 = new FileStream(file2, FileMode.Open, FileAccess.Read))
            {
                if (fs1.Length != fs2.Length)
                {
                    return false;
                }
                do
                {
                    file1byte = fs1.ReadByte();
                    file2byte = fs2.ReadByte();
                }
                while ((file1byte == file2byte) && (file1byte != -1));
            }
    
            return ((file1byte - file2byte) == 0);
        }

        private void CopyFile(string sourceFile, string destinationFile)
        {
            // The overwrite flag is true only when the destination exists and matches the source
            // byte for byte.
            File.Copy(sourceFile, destinationFile, File.Exists(destinationFile) && FilesEqual(sourceFile, destinationFile));
        }

        /// <summary>
        /// Build-time step: it obtains the package if possible, then saves the configuration as
        /// "&lt;Name&gt;.sspf" in the archive directory and copies this assembly beside it.
        /// </summary>
        public override void Prepare()
        {
            try
            {
                tmpFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                Directory.CreateDirectory(tmpFolder);
                lastProgress = 0;
                // Echoes prerequisite progress to the console during preparation.
                PrerequisiteManager.Instance.Progress += new EventHandler<PrerequisiteProgressEventArgs>(Instance_Progress);

                // A missing package is allowed here, because filesAreNeededNow is false.
                PrepareArch(false);

                Configuration.Xml.Save(Path.Combine(Configuration.Context.ArchiveDirectory, Configuration.Name + ".sspf"));
                CopyFile(Assembly.GetExecutingAssembly().Location, Path.Combine(Configuration.Context.ArchiveDirectory, Path.GetFileName(Assembly.GetExecutingAssembly().Location)));
            }
            finally
            {
                Directory.Delete(tmpFolder, true);
            }
        }

        void Instance_Progress(object sender, PrerequisiteProgressEventArgs e)
        {
            if (e.Description != null)
                Console.WriteLine(e.Description);
            // Prints only when the value exceeds lastProgress by more than 1000 ppm (0.1%).
            if (e.PartsPerMillion - lastProgress > 1000)
                Console.WriteLine("Progress:" + e.PartsPerMillion);
        }


        /// <summary>
        /// Picks the registry key from VersionRequired. All 4.0 Full to 4.6.1 requirements share
        /// the v4\Full key. Any other value throws "Unsupported .NET version."
        /// </summary>
        public override PrerequisiteStatus GetStatus()
        {
            PrerequisiteStatus status = new PrerequisiteStatus();
            string regInstall;

            if (VersionRequired == DotNetVersion.DotNet20)
            {
                regInstall = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v2.0.50727";
            }
            else if (VersionRequired == DotNetVersion.DotNet30)
            {
                regInstall = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.0";
            }
            else if (VersionRequired == DotNetVersion.DotNet35)
            {
                regInstall = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.5";
            }
            else if (VersionRequired == DotNetVersion.DotNet40Client)
            {
                regInstall = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Client";
            }
            else if (VersionRequired == DotNetVersion.DotNet40Full ||
                     VersionRequired == DotNetVersion.DotNet45 ||
                     VersionRequired == DotNetVersion.DotNet451 ||
                     VersionRequired == DotNetVersion.DotNet452 ||
                     VersionRequired == DotNetVersion.DotNet46 ||
                     VersionRequired == DotNetVersion.DotNet461)
            {
                regInstall = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";
            }
            else
            {
                throw new MsiException("Unsupported .NET version.");
            }

            string regSp;
            // 2.x and 3.x keys record the service pack under "SP", while v4 keys use "Servicing".
            if (VersionRequired == DotNetVersion.DotNet20 || VersionRequired == DotNetVersion.DotNet30 || VersionRequired == DotNetVersion.DotNet35)
                regSp = "SP";
            else
                regSp = "Servicing";

            int install = 0, sp = 0;
            try
            {
                // A 3.0 check without a service pack reads InstallSuccess from the Setup subkey
                // instead of Install.
                if (ServicePackRequired == 0 && VersionRequired == DotNetVersion.DotNet30)
                {
                    install = (int)Registry.GetValue(Path.Combine(regInstall, "Setup"), "InstallSuccess", 0);
                }
                else if (VersionRequired == DotNetVersion.DotNet45)
                {
                    // Versions 4.5 and later are detected by comparing the "Release" DWORD with
                    // the lowest value counted as that version. Any value at or above it counts as
                    // installed.
                    install = (int)(Registry.GetValue(regInstall, "Release", 0)) < 378389 ? 0 : 1;
                }
                else if (VersionRequired == DotNetVersion.DotNet451)
                {
                    install = (int)(Registry.GetValue(regInstall, "Release", 0)) < 378675 ? 0 : 1;
                }
                else if (VersionRequired == DotNetVersion.DotNet452)
                {
                    install = (int)(Registry.GetValue(regInstall, "Release", 0)) < 379893 ? 0 : 1;
                }
                else if (VersionRequired == DotNetVersion.DotNet46)
                {
                    install = (int)(Registry.GetValue(regInstall, "Release", 0)) < 393295 ? 0 : 1;
                }
                else if (VersionRequired == DotNetVersion.DotNet461)
                {
                    install = (int)(Registry.GetValue(regInstall, "Release", 0)) < 394254 ? 0 : 1;
                }
                else
                {
                    // Registry.GetValue returns null for a missing key, so the int cast throws.
                    // The empty catch then leaves install at 0, which means "not installed".
                    install = (int)Registry.GetValue(regInstall, "Install", 0);
                }
            }
            catch
            {
            }
            try
            {
                sp = (int)Registry.GetValue(regInstall, regSp, 0);
            }
            catch { }

            // For example, a 3.5 check with ServicePackRequired 1 and SP=1 is satisfied. SP=0 or a
            // missing value makes the prerequisite Required.
            bool installed = install == 1 && sp >= ServicePackRequired;
            if (installed)
            {
                status.Type = PrerequisiteStatusType.Satisfied;
                // A version-specific translation is used when present; otherwise the generic text
                // is formatted with Name.
                status.Description = Configuration.GetTranslation(getId() + "_AlreadyInstalled") ??
                                     string.Format(Configuration.GetTranslationOrDefault("dotnet_AlreadyInstalled"), Name);
            }
            else
            {
                status.Type = PrerequisiteStatusType.Required;
                status.Description = Configuration.GetTranslation(getId() + "_WillBeInstalled") ??
                                     string.Format(Configuration.GetTranslationOrDefault("dotnet_WillBeInstalled"), Name, NameToInstall);
            }
            return status;
        }

        /// <summary>
        /// Reads the Description attribute of the VersionRequired enum member, so every member
        /// needs one. An SP above 0 appends " with Service Pack N".
        /// </summary>
        string getRequiredName()
        {
            MemberInfo[] memInfo = VersionRequired.GetType().GetMember(VersionRequired.ToString());
            object[] attributes = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
            string name = (attributes[0] as DescriptionAttribute).Description;
            if (ServicePackRequired > 0)
                return String.Format("{0} with Service Pack {1}", name, ServicePackRequired);
            return name;
        }

        /// <summary>
        /// Builds the id used in the "_ProductNameRequired" translation key. For example,
        /// DotNet40Full with SP 0 gives "dotnet40full".
        /// </summary>
        string getRequiredId()
        {
            if (ServicePackRequired > 0)
                return checkVersionToId[VersionRequired] + "sp" + ServicePackRequired;
            return checkVersionToId[VersionRequired];
        }


        [Browsable(false)]
        public override IDictionary<string, string> TranslatableStrings
        {
            get
            {
                // Starts from the base class entries and adds the generic dotnet texts. Both
                // product-name keys depend on the current versions, so the set changes with
                // VersionRequired and VersionToInstall.
                var dict = base.TranslatableStrings;
                dict["dotnet_AlreadyInstalled"] = "{0} is already installed on this computer.";
                dict["dotnet_WillBeInstalled"] = "{0} has not been found on this computer. {1} is about to be installed.";
                dict["dotnet_CannotBeInstalled"] = "{0} cannot be installed on this system.";
                dict["dotnet_InstallationNotNeeded"] = "Installation of {0} is not neeeded on this system.";
                dict["dotnet_InstallationFailed"] = "Installation of {0} failed with error code of {1}.";
                dict[getRequiredId() + "_ProductNameRequired"] = getRequiredName();
                // Throws if Initialize has not filled productNames.
                dict[getId() + "_ProductNameToInstall"] = productNames[getId()];
                dict["dotnet_FileNotFound"] = "Could not locate file: {0}.";
                return dict;
            }
        }
    }
}
