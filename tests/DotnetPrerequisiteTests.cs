/*
 * Runs the .NET-version prerequisite plug-in against a scratch registry and a fixed SSPF document.
 * Load turns that XML into a DotnetPrerequisite and attaches the configuration a host would
 * supply. Check rewrites the framework registry key before each status read, so each read sees
 * only the value it sets. The static constructor must run before any registry access, because it
 * points the registry store at a fresh temporary folder.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using DotNetVersion;
using Microsoft.Win32;
using SharpSetup.Prerequisites.Base;
using Xunit;

public class DotnetPrerequisiteTests
{
    const string Key = "SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full";
    const string Sspf = "<prerequisiteObject xmlns=\"http://sharpsetup.eu/schemas/prerequisite/2011\"><VersionRequired>Net45</VersionRequired></prerequisiteObject>";

    /// <summary>
    /// On Mono the registry is kept as files under MONO_REGISTRY_PATH, so a random temporary folder
    /// keeps these writes apart from the machine's store and from earlier runs.
    /// </summary>
    static DotnetPrerequisiteTests()
    {
        var registry = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(registry);
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
    }

    static DotnetPrerequisite Load(string archive = null)
    {
        var xml = new XmlDocument();
        xml.LoadXml(Sspf);
        var prerequisite = (DotnetPrerequisite)new XmlSerializer(typeof(DotnetPrerequisite)).Deserialize(new XmlNodeReader(xml));
        // The archive defaults to null, which is enough for tests that never call Prepare; the
        // name dotnet45 later becomes the saved file's name.
        prerequisite.Configuration = new PrerequisiteConfiguration(prerequisite, "dotnet45", xml, archive);
        return prerequisite;
    }

    static PrerequisiteStatus Check(DotnetVersion version, string name = null, int value = 0)
    {
        // Passing false lets the delete pass silently when the key is absent, so a check without a
        // name leaves no key at all.
        Registry.LocalMachine.DeleteSubKeyTree(Key, false);
        if (name != null)
            Registry.LocalMachine.CreateSubKey(Key).SetValue(name, value);
        var prerequisite = Load();
        prerequisite.VersionRequired = version;
        return prerequisite.Status;
    }

    [Fact]
    public void Status_follows_the_registry()
    {
        Assert.Equal(PrerequisiteStatusType.Failed, Check(DotnetVersion.Net40).Type);
        var net40 = Check(DotnetVersion.Net40, "Install", 1);
        Assert.Equal(PrerequisiteStatusType.Satisfied, net40.Type);
        Assert.Equal("Microsoft .Net Framework 4.0 Full Profile is already installed on this computer.", net40.Description);
        // Release 377810 fails Net45 while 377811 satisfies it, so the threshold that Status reads
        // lies exactly at 377811.
        var failed = Check(DotnetVersion.Net45, "Release", 377810);
        Assert.Equal(PrerequisiteStatusType.Failed, failed.Type);
        Assert.Equal("This program requires at least Microsoft .Net Framework 4.5." + Environment.NewLine
            + "http://go.microsoft.com/fwlink/?LinkId=223704", failed.Description);
        Assert.Equal(PrerequisiteStatusType.Satisfied, Check(DotnetVersion.Net45, "Release", 377811).Type);
    }

    [Fact]
    public void Name_names_the_required_version()
    {
        Assert.Equal("Minumun required Microsoft .Net Framework Version (Microsoft .Net Framework 4.5)", Load().Name);
    }

    [Fact]
    public void Prepare_puts_the_configuration_and_the_assembly_into_the_archive()
    {
        var archive = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        Load(archive).Prepare();
        var saved = new XmlDocument();
        // The saved file takes the configuration name plus .sspf and must hold the same XML that
        // was loaded.
        saved.Load(Path.Combine(archive, "dotnet45.sspf"));
        Assert.Equal(Sspf, saved.OuterXml);
        Assert.True(File.Exists(Path.Combine(archive, "DotnetPrerequisite.dll")));
    }

    [Fact]
    public void TranslatableStrings_lists_every_text_with_its_default()
    {
        var strings = Load().TranslatableStrings;
        // Assert.Equal compares sequences in order, so the keys must also come out in this order.
        Assert.Equal(new[] { "Dotnet_AlreadyInstalled", "Min_Dotnet_Version", "Min_Required_Version", "dotnet_Net40", "dotnet_Net45" }, strings.Keys);
        Assert.Equal("Microsoft .Net Framework 4.0", strings["dotnet_Net40"]);
    }

    [Fact]
    public void Designer_shows_versions_by_description_and_hides_the_rest()
    {
        var properties = TypeDescriptor.GetProperties(typeof(DotnetPrerequisite));
        var version = properties["VersionRequired"];
        Assert.Equal("Check", version.Category);
        Assert.Equal("Microsoft .Net Framework 4.0 Full Profile", version.Converter.ConvertToString(DotnetVersion.Net40));
        Assert.Equal(DotnetVersion.Net45, version.Converter.ConvertFromString("Microsoft .Net Framework 4.5"));
        // Each of these properties must be hidden from the property grid, while VersionRequired is
        // shown under Check with a converter that maps descriptions both ways.
        Assert.False(properties["Name"].IsBrowsable || properties["Status"].IsBrowsable || properties["TranslatableStrings"].IsBrowsable);
    }

    [Fact]
    public void Configuration_xml_gives_the_required_version()
    {
        Assert.Equal(DotnetVersion.Net45, Load().VersionRequired);
    }
}
