// The start: does the SharpSetup installer's part for the plug-in, and no more.
// Usage: example FILE.sspf ARCHIVE-DIR
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using DotNetVersion;
using SharpSetup.Prerequisites.Base;

class Program
{
    static void Main(string[] args)
    {
        var xml = new XmlDocument();
        xml.Load(args[0]);
        var prerequisite = (DotnetPrerequisite)new XmlSerializer(typeof(DotnetPrerequisite)).Deserialize(new XmlNodeReader(xml));
        // Prepare writes its files into this directory.
        Directory.CreateDirectory(args[1]);
        // The name is the file name without extension: dotnet45.sspf gives dotnet45, and Prepare
        // saves its copy under that name.
        prerequisite.Configuration = new PrerequisiteConfiguration(prerequisite, Path.GetFileNameWithoutExtension(args[0]), xml, args[1]);
        prerequisite.Prepare();
        var status = prerequisite.Status;
        Console.WriteLine(prerequisite.Name);
        Console.WriteLine(status.Type + ": " + status.Description);
    }
}
