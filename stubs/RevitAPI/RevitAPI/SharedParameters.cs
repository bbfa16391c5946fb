// Stand-in for Autodesk Revit's API (RevitAPI.dll): DefinitionFile, DefinitionGroups, DefinitionGroup, Definitions,
// ExternalDefinitionCreationOptions. This is not Revit; it is a plain stand-in with the real Revit 2024/2025
// signatures. A DefinitionFile is backed by the shared-parameter text file named by
// Application.SharedParametersFilename: it is read when opened and rewritten (in Revit's tab-separated format,
// *META/*GROUP/*PARAM sections) whenever a group or a definition is created.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Autodesk.Revit.DB
{
    /// <summary>A shared-parameter file.</summary>
    public partial class DefinitionFile : APIObject
    {
        private readonly List<string> _headerComments = new List<string>();

        private DefinitionFile(string filename)
        {
            Filename = filename;
            Groups = new DefinitionGroups(this);
        }

        public string Filename { get; }
        public DefinitionGroups Groups { get; }

        /// <summary>Stand-in: reads the file; null if it is missing or not a shared-parameter file.</summary>
        internal static DefinitionFile Open(string filename)
        {
            if (string.IsNullOrEmpty(filename) || !File.Exists(filename)) return null;
            var file = new DefinitionFile(filename);
            var groupsById = new Dictionary<int, DefinitionGroup>();
            bool sawMeta = false;
            foreach (var raw in File.ReadAllLines(filename))
            {
                var line = raw.TrimEnd('\r');
                if (line.StartsWith("#")) { if (!sawMeta) file._headerComments.Add(line); continue; }
                var f = line.Split('\t');
                switch (f[0])
                {
                    case "META": sawMeta = true; break;
                    case "GROUP":
                        if (f.Length >= 3 && int.TryParse(f[1], out var gid))
                        {
                            var g = new DefinitionGroup(file, gid, f[2]);
                            groupsById[gid] = g;
                            file.Groups.Items.Add(g);
                        }
                        break;
                    case "PARAM":
                        if (f.Length >= 6 && Guid.TryParse(f[1], out var guid) && int.TryParse(f[5], out var pg)
                            && groupsById.TryGetValue(pg, out var owner))
                        {
                            var def = new ExternalDefinition(f[2], SpecFromFileType(f[3]), guid, owner)
                            {
                                Visible = f.Length < 7 || f[6] != "0",
                                Description = f.Length >= 8 ? f[7] : "",
                                UserModifiable = f.Length < 9 || f[8] != "0",
                            };
                            owner.Definitions.Items.Add(def);
                        }
                        break;
                }
            }
            if (!sawMeta) return null;
            return file;
        }

        /// <summary>Stand-in: rewrites the file from the groups and definitions held.</summary>
        internal void Save()
        {
            var sb = new StringBuilder();
            var comments = _headerComments.Count > 0
                ? _headerComments
                : new List<string> { "# This is a Revit shared parameter file.", "# Do not edit manually." };
            foreach (var c in comments) sb.Append(c).Append("\r\n");
            sb.Append("*META\tVERSION\tMINVERSION\r\n");
            sb.Append("META\t2\t1\r\n");
            sb.Append("*GROUP\tID\tNAME\r\n");
            foreach (var g in Groups.Items) sb.Append("GROUP\t").Append(g.Id).Append('\t').Append(g.Name).Append("\r\n");
            sb.Append("*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE\tHIDEWHENNOVALUE\r\n");
            foreach (var g in Groups.Items)
                foreach (ExternalDefinition d in g.Definitions.Items)
                    sb.Append("PARAM\t").Append(d.GUID.ToString("D")).Append('\t').Append(d.Name).Append('\t')
                      .Append(FileTypeFromSpec(d.GetDataType())).Append("\t\t").Append(g.Id).Append('\t')
                      .Append(d.Visible ? "1" : "0").Append('\t').Append(d.Description ?? "").Append('\t')
                      .Append(d.UserModifiable ? "1" : "0").Append("\t0\r\n");
            File.WriteAllText(Filename, sb.ToString(), new UTF8Encoding(false));
        }

        private static readonly (string file, Func<ForgeTypeId> spec)[] TypeMap =
        {
            ("TEXT", () => SpecTypeId.String.Text),
            ("MULTILINETEXT", () => SpecTypeId.String.MultilineText),
            ("URL", () => SpecTypeId.String.Url),
            ("INTEGER", () => SpecTypeId.Int.Integer),
            ("NUMBER", () => SpecTypeId.Number),
            ("LENGTH", () => SpecTypeId.Length),
            ("AREA", () => SpecTypeId.Area),
            ("VOLUME", () => SpecTypeId.Volume),
            ("ANGLE", () => SpecTypeId.Angle),
            ("YESNO", () => SpecTypeId.Boolean.YesNo),
            ("MATERIAL", () => SpecTypeId.Reference.Material),
        };

        private static ForgeTypeId SpecFromFileType(string s)
        {
            foreach (var t in TypeMap) if (t.file == s) return t.spec();
            return new ForgeTypeId(s ?? "");
        }

        private static string FileTypeFromSpec(ForgeTypeId spec)
        {
            foreach (var t in TypeMap) if (t.spec() == spec) return t.file;
            return spec?.TypeId ?? "TEXT";
        }
    }

    /// <summary>The groups of a shared-parameter file.</summary>
    public partial class DefinitionGroups : APIObject, IEnumerable<DefinitionGroup>
    {
        private readonly DefinitionFile _file;
        internal readonly List<DefinitionGroup> Items = new List<DefinitionGroup>();

        internal DefinitionGroups(DefinitionFile file) { _file = file; }

        public DefinitionGroup get_Item(string name) => Items.FirstOrDefault(g => g.Name == name);

        public DefinitionGroup Create(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new Autodesk.Revit.Exceptions.ArgumentException("The group name is empty.");
            if (get_Item(name) != null) throw new Autodesk.Revit.Exceptions.ArgumentException("A group with this name exists.");
            int id = Items.Count == 0 ? 1 : Items.Max(g => g.Id) + 1;
            var g = new DefinitionGroup(_file, id, name);
            Items.Add(g);
            _file.Save();
            return g;
        }

        public IEnumerator<DefinitionGroup> GetEnumerator() => Items.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A group of a shared-parameter file.</summary>
    public partial class DefinitionGroup : APIObject
    {
        internal DefinitionGroup(DefinitionFile file, int id, string name)
        {
            File = file;
            Id = id;
            Name = name;
            Definitions = new Definitions(this);
        }

        internal DefinitionFile File { get; }
        internal int Id { get; }
        public string Name { get; }
        public Definitions Definitions { get; }
    }

    /// <summary>The definitions of a group.</summary>
    public partial class Definitions : APIObject, IEnumerable<Definition>
    {
        private readonly DefinitionGroup _group;
        internal readonly List<Definition> Items = new List<Definition>();

        internal Definitions(DefinitionGroup group) { _group = group; }

        public Definition get_Item(string name) => Items.FirstOrDefault(d => d.Name == name);

        public Definition Create(ExternalDefinitionCreationOptions option)
        {
            if (option == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(option));
            if (string.IsNullOrEmpty(option.Name)) throw new Autodesk.Revit.Exceptions.ArgumentException("The name is empty.");
            if (get_Item(option.Name) != null)
                throw new Autodesk.Revit.Exceptions.ArgumentException("A definition with this name exists in the group.");
            var def = new ExternalDefinition(option.Name, option.GetDataType(), option.GUID == Guid.Empty ? Guid.NewGuid() : option.GUID, _group)
            {
                Description = option.Description ?? "",
                Visible = option.Visible,
                UserModifiable = option.UserModifiable,
            };
            Items.Add(def);
            _group.File.Save();
            return def;
        }

        public IEnumerator<Definition> GetEnumerator() => Items.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Options for creating a shared-parameter definition.</summary>
    public partial class ExternalDefinitionCreationOptions : IDisposable
    {
        private ForgeTypeId _dataType;

        public ExternalDefinitionCreationOptions(string name, ForgeTypeId dataType)
        {
            Name = name;
            _dataType = dataType;
        }

        public string Name { get; set; }
        public Guid GUID { get; set; }
        public string Description { get; set; } = "";
        public bool Visible { get; set; } = true;
        public bool UserModifiable { get; set; } = true;

        public ForgeTypeId GetDataType() => _dataType;

        public void Dispose() { }
    }
}
