// Stand-in for SharpSetup.Prerequisites.Base, the part of the installer framework that loads prerequisite
// plug-ins, which can't be had here: a prerequisite's configuration, its files and their providers, and
// the manager that passes progress on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Serialization;

namespace SharpSetup.Prerequisites.Base
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PrerequisiteIdAttribute : Attribute
    {
        public PrerequisiteIdAttribute(string id, string name)
        {
            Id = id;
        }

        public string Id { get; private set; }
    }

    public abstract class PrerequisiteBase
    {
        [XmlIgnore]
        public PrerequisiteConfiguration Configuration { get; set; }

        public PrerequisiteStatus Status
        {
            get { return GetStatus(); }
        }

        public virtual bool InitializationStatus
        {
            get { return Configuration != null; }
        }

        public abstract string DefaultFileConfiguration { get; }

        public abstract string Name { get; }

        public abstract string NameToInstall { get; }

        public virtual IDictionary<string, string> TranslatableStrings
        {
            get { return new Dictionary<string, string>(); }
        }

        public abstract void Initialize(PrerequisiteConfiguration pc);

        public abstract PrerequisiteStatus GetStatus();

        public abstract void Prepare();

        public abstract void Download();

        public abstract void Install();
    }

    public enum PrerequisiteRunMode { Build, Install, MaintenanceMode }

    public enum PrerequisiteStatusType { Satisfied, Required }

    public class PrerequisiteStatus
    {
        public PrerequisiteStatusType Type { get; set; }

        public string Description { get; set; }
    }

    public enum ProviderType { Retrieve, Store }

    public class SuggestedFileLocation
    {
        public string LogicalFilename { get; set; }

        public ProviderType ProviderType { get; set; }

        public string ProviderName { get; set; }

        public string Location { get; set; }
    }

    public class PrerequisiteContext
    {
        public PrerequisiteContext()
        {
            SuggestedLocations = new List<SuggestedFileLocation>();
        }

        public List<SuggestedFileLocation> SuggestedLocations { get; private set; }

        /// <summary>The folder that "%internal%" stands for: the setup's own files.</summary>
        public string ArchiveDirectory { get; set; }
    }

    public class PrerequisiteConfiguration
    {
        private readonly PrerequisiteBase prerequisite;
        private XmlDocument filesXml;
        private Dictionary<string, PrerequisiteFile> files;

        public PrerequisiteConfiguration(PrerequisiteBase prerequisite, string name, string archiveDirectory, PrerequisiteRunMode runMode)
        {
            this.prerequisite = prerequisite;
            Name = name;
            RunMode = runMode;
            Context = new PrerequisiteContext { ArchiveDirectory = archiveDirectory };
            Translations = new Dictionary<string, string>();
        }

        public string Name { get; private set; }

        public PrerequisiteRunMode RunMode { get; private set; }

        public PrerequisiteContext Context { get; private set; }

        /// <summary>Texts that the setup's author configured; they win over the prerequisite's own.</summary>
        public IDictionary<string, string> Translations { get; private set; }

        /// <summary>
        /// The prerequisite's files, read from its DefaultFileConfiguration on first use, so after
        /// Initialize has added the suggested locations.
        /// </summary>
        public IDictionary<string, PrerequisiteFile> Files
        {
            get
            {
                LoadFiles();
                return files;
            }
        }

        /// <summary>The prerequisite's settings and its files with the providers they still have.</summary>
        public XmlDocument Xml
        {
            get
            {
                var settings = new XmlDocument();
                using (var writer = new StringWriter())
                {
                    new XmlSerializer(prerequisite.GetType()).Serialize(writer, prerequisite);
                    settings.LoadXml(writer.ToString());
                }
                var doc = new XmlDocument();
                XmlElement root = doc.CreateElement("prerequisite");
                root.SetAttribute("name", Name);
                doc.AppendChild(root);
                root.AppendChild(doc.ImportNode(settings.DocumentElement, true));
                LoadFiles();
                root.AppendChild(doc.ImportNode(filesXml.DocumentElement, true));
                return doc;
            }
        }

        public string GetTranslation(string key)
        {
            string text;
            return Translations.TryGetValue(key, out text) ? text : null;
        }

        public string GetTranslationOrDefault(string key)
        {
            string text;
            return GetTranslation(key) ?? (prerequisite.TranslatableStrings.TryGetValue(key, out text) ? text : key);
        }

        private void LoadFiles()
        {
            if (files != null)
                return;
            filesXml = new XmlDocument();
            filesXml.LoadXml(prerequisite.DefaultFileConfiguration);
            files = new Dictionary<string, PrerequisiteFile>();
            foreach (XmlElement file in filesXml.DocumentElement.ChildNodes.OfType<XmlElement>())
                files[file.GetAttribute("name")] = new PrerequisiteFile(this, file);
        }

        internal string ResolvePath(string location)
        {
            return location.Replace("%internal%", Context.ArchiveDirectory).Replace('\\', Path.DirectorySeparatorChar);
        }
    }

    public class RetrievedFile
    {
        /// <summary>Null for the file itself, or the name of a part of it.</summary>
        public string LogicalName { get; set; }

        public string LocalPath { get; set; }
    }

    /// <summary>
    /// A file of a prerequisite, with its providers in order: "local" finds or keeps it in a folder,
    /// "download" fetches it. Providers marked executeOn="build" run only when the setup is built.
    /// </summary>
    public class PrerequisiteFile
    {
        private readonly PrerequisiteConfiguration configuration;
        private readonly XmlElement element;

        internal PrerequisiteFile(PrerequisiteConfiguration configuration, XmlElement element)
        {
            this.configuration = configuration;
            this.element = element;
        }

        private string Name
        {
            get { return element.GetAttribute("name"); }
        }

        public IEnumerable<RetrievedFile> Retrieve()
        {
            foreach (SuggestedFileLocation location in Locations(ProviderType.Retrieve))
            {
                string localPath = location.ProviderName == "download" ? Download(location.Location) : configuration.ResolvePath(location.Location);
                if (localPath != null && File.Exists(localPath))
                    yield return new RetrievedFile { LocalPath = localPath };
            }
        }

        public void Store(string logicalName, string localPath)
        {
            foreach (SuggestedFileLocation location in Locations(ProviderType.Store))
            {
                string target = configuration.ResolvePath(location.Location);
                if (target.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    target = Path.Combine(target, logicalName ?? Name);
                if (Path.GetFullPath(target) == Path.GetFullPath(localPath))
                    continue;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(target)));
                File.Copy(localPath, target, true);
            }
        }

        public void RemoveBuildTimeProviders()
        {
            foreach (XmlElement provider in Providers().Where(p => p.GetAttribute("executeOn") == "build").ToList())
                element.RemoveChild(provider);
        }

        private IEnumerable<XmlElement> Providers()
        {
            return element.ChildNodes.OfType<XmlElement>();
        }

        /// <summary>The suggested locations of each provider of this type that runs now, in provider order.</summary>
        private IEnumerable<SuggestedFileLocation> Locations(ProviderType type)
        {
            foreach (XmlElement provider in Providers())
            {
                if (provider.GetAttribute("type") != type.ToString().ToLowerInvariant() ||
                    (provider.GetAttribute("executeOn") == "build" && configuration.RunMode != PrerequisiteRunMode.Build))
                    continue;
                foreach (SuggestedFileLocation location in configuration.Context.SuggestedLocations)
                    if (location.LogicalFilename == Name && location.ProviderType == type && location.ProviderName == provider.GetAttribute("name"))
                        yield return location;
            }
        }

        /// <summary>Fetches the file with the framework's web client; null when that fails.</summary>
        private string Download(string url)
        {
            string target = Path.GetTempFileName();
            PrerequisiteManager.Instance.ReportProgress(this, "Downloading " + url, -1);
            try
            {
                using (var client = new WebClient())
                    client.DownloadFile(url, target);
                return target;
            }
            catch (WebException)
            {
                File.Delete(target);
                return null;
            }
        }
    }

    public class PrerequisiteProgressEventArgs : EventArgs
    {
        public PrerequisiteProgressEventArgs(string description, int partsPerMillion)
        {
            Description = description;
            PartsPerMillion = partsPerMillion;
        }

        public string Description { get; private set; }

        /// <summary>Progress in parts per million, or -1 when it is not known.</summary>
        public int PartsPerMillion { get; private set; }
    }

    public interface IPrerequsiteManagerHooks
    {
        object QueryGeneric(PrerequisiteBase sender, Guid queryId);
    }

    public class PrerequisiteManager : IPrerequsiteManagerHooks
    {
        private static readonly PrerequisiteManager instance = new PrerequisiteManager();

        public static PrerequisiteManager Instance
        {
            get { return instance; }
        }

        public event EventHandler<PrerequisiteProgressEventArgs> Progress;

        public void ReportProgress(object sender, string description, int partsPerMillion)
        {
            EventHandler<PrerequisiteProgressEventArgs> progress = Progress;
            if (progress != null)
                progress(sender, new PrerequisiteProgressEventArgs(description, partsPerMillion));
        }

        /// <summary>
        /// Where the framework asks the user (for instance for installation media), the stand-in has
        /// no one to ask and answers null.
        /// </summary>
        public object QueryGeneric(PrerequisiteBase sender, Guid queryId)
        {
            return null;
        }
    }
}
