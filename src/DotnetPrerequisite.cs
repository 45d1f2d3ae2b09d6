/*
 * Checks whether a required .NET Framework 4 version is installed by reading the v4 Full setup key
 * under HKEY_LOCAL_MACHINE. Status picks the test from VersionRequired and returns a Failed or
 * Satisfied result with translated text. A failed result also carries the download link from
 * _downloadUrls. TranslatableStrings supplies the default text for every key used, including one
 * "dotnet_" entry per version built from _versionNames. Prepare saves the configuration and a copy
 * of this assembly into the archive directory, while Download and Install do nothing.
 */
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml.Serialization;
using System;

using SharpSetup.Prerequisites.Base;
using System.IO;
using Microsoft.Win32;
using System.Reflection;

namespace DotNetVersion
{
    /// <summary>
    /// Enum member names also build translation keys, so Net45 is looked up as "dotnet_Net45".
    /// </summary>
    public enum DotnetVersion
    {
        [Description("Microsoft .Net Framework 4.0 Full Profile")]
        Net40,
        [Description("Microsoft .Net Framework 4.5")]
        Net45
    }

    [XmlRoot("prerequisiteObject", Namespace = "http://sharpsetup.eu/schemas/prerequisite/2011")]
    [PrerequisiteId("dotnetVersion", "Dotnet")]
    public class DotnetPrerequisite : PrerequisiteBase
    {
        /// <summary>
        /// The converter lets the property editor show each member's Description text instead of
        /// its enum name.
        /// </summary>
        [TypeConverter(typeof(DescriptionAttributeEnumTypeConverter_DotnetVersion))]
        [Category("Check"), Description("Version of .Net Framework Version to check for.")]
        public DotnetVersion VersionRequired
        {
            get;
            set;
        }

        /// <summary>
        /// Both maps are filled only in the constructor, keyed by version. Status indexes
        /// _downloadUrls directly, so any version it handles needs an entry there.
        /// </summary>
        private Dictionary<DotnetVersion, string> _versionNames = new Dictionary<DotnetVersion,string>();
        private Dictionary<DotnetVersion, string> _downloadUrls = new Dictionary<DotnetVersion, string>();

        public DotnetPrerequisite()
        {
            _versionNames.Add(DotnetVersion.Net40, "Microsoft .Net Framework 4.0");
            _versionNames.Add(DotnetVersion.Net45, "Microsoft .Net Framework 4.5");

            _downloadUrls.Add(DotnetVersion.Net40, "http://go.microsoft.com/fwlink/?LinkId=247729");
            _downloadUrls.Add(DotnetVersion.Net45, "http://go.microsoft.com/fwlink/?LinkId=223704");
        }

        public override void Prepare()
        {
            // The configuration is written as the configuration name plus ".sspf" into the archive
            // directory.
            Configuration.Xml.Save(Path.Combine(Configuration.Context.ArchiveDirectory, Configuration.Name + ".sspf"));

            // File.Copy is called without overwrite, so it throws if a file with the assembly's
            // name is already in the archive directory.
            File.Copy(
                Assembly.GetExecutingAssembly().Location,
                Path.Combine(Configuration.Context.ArchiveDirectory, Path.GetFileName(Assembly.GetExecutingAssembly().Location))
            );
        }

        public override void Download()
        {
        }

        public override void Install()
        {
        }

        [Browsable(false)]
        public override string Name
        {
            get
            {
                // The version's display text is put into the Min_Dotnet_Version template. For
                // Net40 the key "dotnet_Net40" gives "Microsoft .Net Framework 4.0" as {0}.
                return string.Format(
                    Configuration.GetTranslationOrDefault("Min_Dotnet_Version"), 
                    Configuration.GetTranslationOrDefault("dotnet_" + VersionRequired));
            }
        }

        [Browsable(false)]
        public override PrerequisiteStatus Status
        {
            get
            {
                // The value stays 0 when the key is missing or the text does not parse, and both
                // checks count that as not installed.
                int value = 0;
                
                // OpenSubKey returns null when the key does not exist, which is why each case
                // tests rk before reading it.
                RegistryKey rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full");

                var result = new PrerequisiteStatus();

                switch (VersionRequired)
                {
                    case DotnetVersion.Net40:

                        if (rk != null) {
                            // Any nonzero Install value counts as installed. The default "0"
                            // covers a key that has no Install value.
                            int.TryParse(rk.GetValue("Install", "0").ToString(), out value);
                        }

                        if (value == 0) 
                        {
                            result.Type = PrerequisiteStatusType.Failed;
                            result.Description = string.Format(
                                Configuration.GetTranslationOrDefault("Min_Required_Version"),
                                Configuration.GetTranslationOrDefault("dotnet_" + VersionRequired))
                                + Environment.NewLine +
                                _downloadUrls[DotnetVersion.Net40];
                        }
                        else
                        {
                            result.Type = PrerequisiteStatusType.Satisfied;
                            result.Description = string.Format(
                                Configuration.GetTranslationOrDefault("Dotnet_AlreadyInstalled"),
                                "Microsoft .Net Framework 4.0 Full Profile");
                        }

                        break;

                    case DotnetVersion.Net45:

                        if (rk != null)
                        {
                            // Release must be at least 377811. For example, 378389 is Satisfied,
                            // while a missing key gives 0 and Failed.
                            int.TryParse(rk.GetValue("Release", "0").ToString(), out value);
                        }

                        if (value < 377811)
                        {
                            result.Type = PrerequisiteStatusType.Failed;
                            result.Description = string.Format(
                                Configuration.GetTranslationOrDefault("Min_Required_Version"),
                                Configuration.GetTranslationOrDefault("dotnet_" + VersionRequired))
                                + Environment.NewLine +
                                _downloadUrls[DotnetVersion.Net45];
                        }
                        else
                        {
                            result.Type = PrerequisiteStatusType.Satisfied;
                            result.Description = string.Format(
                                Configuration.GetTranslationOrDefault("Dotnet_AlreadyInstalled"),
                                "Microsoft .Net Framework 4.5");
                        }

                        break;
                }

                // A VersionRequired outside both cases returns the status unchanged from its
                // construction.
                return result;
            }
        }

        [Browsable(false)]
        public override IDictionary<string, string> TranslatableStrings
        {
            get
            {
                // The strings are added to the dictionary from the base class. Indexer assignments
                // replace existing entries, but Add throws ArgumentException if a "dotnet_" key is
                // already present.
                var result = base.TranslatableStrings;

                result["Dotnet_AlreadyInstalled"] = "{0} is already installed on this computer.";
                result["Min_Dotnet_Version"] = "Minumun required Microsoft .Net Framework Version ({0})";
                result["Min_Required_Version"] = "This program requires at least {0}.";

                foreach (var item in _versionNames)
                {
                    result.Add("dotnet_" + item.Key, item.Value);
                }

                return result;
            }

        }

        /// <summary>
        /// This gives the VersionRequired TypeConverter attribute a concrete, parameterless
        /// converter type for DotnetVersion.
        /// </summary>
        private class DescriptionAttributeEnumTypeConverter_DotnetVersion : DescriptionAttributeEnumTypeConverter<DotnetVersion>
        {
            public DescriptionAttributeEnumTypeConverter_DotnetVersion()
            {
            }
        }
    }
}
