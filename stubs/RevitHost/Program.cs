// Stand-in for Revit.exe loading add-ins, and nothing more: for each .addin manifest given on the command line it
// reads the AddIn entries of type Application, loads each Assembly (a path relative to the manifest's folder, '\' read
// as the directory separator), creates FullClassName through IExternalApplication, calls OnStartup with the
// stand-in's UIControlledApplication and prints the result, then calls OnShutdown and prints that. An entry that
// can't be loaded is reported and the next one is tried, as Revit reports a broken add-in and goes on.
// Usage: RevitHost.exe MANIFEST.addin [MANIFEST.addin ...]
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.UI;

internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: RevitHost.exe MANIFEST.addin [MANIFEST.addin ...]");
            return 2;
        }

        int failed = 0;
        foreach (string manifest in args)
        {
            XElement[] entries;
            try
            {
                entries = XDocument.Load(manifest).Root.Elements("AddIn")
                    .Where(e => (string)e.Attribute("Type") == "Application").ToArray();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{manifest}: manifest can't be read: {ex.Message}");
                failed++;
                continue;
            }

            foreach (var entry in entries)
            {
                string name = (string)entry.Element("Name") ?? (string)entry.Element("FullClassName");
                try
                {
                    string assemblyPath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(manifest)),
                        ((string)entry.Element("Assembly")).Replace('\\', Path.DirectorySeparatorChar));
                    string className = (string)entry.Element("FullClassName");
                    Type type = Assembly.LoadFrom(assemblyPath).GetType(className, true);
                    var app = (IExternalApplication)Activator.CreateInstance(type);
                    var application = new UIControlledApplication();

                    Console.WriteLine($"{name}: {className} from {assemblyPath}");
                    Console.WriteLine($"{name}: OnStartup {app.OnStartup(application)}");
                    Console.WriteLine($"{name}: OnShutdown {app.OnShutdown(application)}");
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"{name}: add-in can't be loaded: {ex.GetBaseException().GetType().Name}: {ex.GetBaseException().Message}");
                    failed++;
                }
            }
        }
        return failed == 0 ? 0 : 1;
    }
}
