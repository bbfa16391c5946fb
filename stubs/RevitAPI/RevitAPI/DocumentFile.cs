// Stand-in for Autodesk Revit's API (RevitAPI.dll): the stand-in's own model file. This is not Revit and not Revit's
// .rvt format: Document.SaveAs (Document.Export.cs) writes a plain UTF-8 text file with WriteToFile, and
// Application.OpenDocumentFile, BasicFileInfo.Extract, TransmissionData and WorksharingUtils.CreateNewLocal read it.
//
// Format (tab-separated, one record a line; \t \n \r \\ escaped as \t \n \r \\):
//   REVIT-STANDIN-MODEL  1
//   HEAD  key  value                 title, workshared, central, family, transmitted, version, username
//   EL    id  uniqueId  class  categoryId        an element (class: "Namespace.Type, Assembly")
//   PROP  name  value                 a property of the last element (string/bool/number/enum/ElementId/XYZ)
//   BBOX  minX minY minZ maxX maxY maxZ
//   LOCP  x y z  |  LOCL x1 y1 z1 x2 y2 z2
//   PAR   name  builtInParameter  storageType  readOnly  hasValue  value  sharedGuid
// Element properties kept: the public properties with a getter and a setter (any access) of those kinds, except
// Id, UniqueId, Document and Category (kept in EL). Parameters bound by a BindingMap are kept as plain parameters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        /// <summary>Stand-in: writes the document to a stand-in model file (used by SaveAs).</summary>
        public void WriteToFile(string path) => DocumentFile.FromDocument(this).Save(path);

        /// <summary>Stand-in: reads a document from a stand-in model file, listed in the application's Documents.</summary>
        public static Document ReadFromFile(string path, Application app) => DocumentFile.Load(path).ToDocument(path, app);

        /// <summary>Stand-in: gives the element a chosen id (used when reading a file).</summary>
        internal void ReKey(Element element, ElementId id, string uniqueId)
        {
            _elements.Remove(element.Id);
            element.Id = id;
            element.UniqueId = string.IsNullOrEmpty(uniqueId) ? MakeUniqueId(id) : uniqueId;
            _elements[id] = element;
            if (id.Value >= _nextId) _nextId = id.Value + 1;
        }

        internal void ReserveIdsBelow(long value)
        {
            if (value > _nextId) _nextId = value;
        }
    }

    /// <summary>Stand-in: the model file, read and written by the stand-in (see the top of this file).</summary>
    public sealed class DocumentFile
    {
        private const string Magic = "REVIT-STANDIN-MODEL";

        internal readonly Dictionary<string, string> Head = new Dictionary<string, string>();
        internal readonly List<ElementRecord> Elements = new List<ElementRecord>();

        internal sealed class ElementRecord
        {
            public long Id;
            public string UniqueId;
            public string ClassName;
            public long CategoryId;
            public readonly List<KeyValuePair<string, string>> Props = new List<KeyValuePair<string, string>>();
            public string BBox;
            public string LocP;
            public string LocL;
            public readonly List<string[]> Params = new List<string[]>();

            public string Prop(string name) => Props.Where(p => p.Key == name).Select(p => p.Value).FirstOrDefault();

            public void SetProp(string name, string value)
            {
                Props.RemoveAll(p => p.Key == name);
                Props.Add(new KeyValuePair<string, string>(name, value));
            }

            public Type ResolveType() => Type.GetType(ClassName, false);
        }

        public static bool IsStandInFile(string path)
        {
            try
            {
                if (!File.Exists(path)) return false;
                using (var r = new StreamReader(path, Encoding.UTF8))
                    return (r.ReadLine() ?? "").StartsWith(Magic, StringComparison.Ordinal);
            }
            catch (IOException) { return false; }
        }

        /// <summary>Reads a stand-in model file; throws Autodesk.Revit.Exceptions.CorruptModelException for other files.</summary>
        public static DocumentFile Load(string path)
        {
            if (!File.Exists(path)) throw new Autodesk.Revit.Exceptions.FileNotFoundException("File not found: " + path);
            var lines = File.ReadAllLines(path, Encoding.UTF8);
            if (lines.Length == 0 || !lines[0].StartsWith(Magic, StringComparison.Ordinal))
                throw new Autodesk.Revit.Exceptions.CorruptModelException("Not a model file of the Revit stand-in: " + path);
            var file = new DocumentFile();
            ElementRecord cur = null;
            foreach (var line in lines.Skip(1))
            {
                if (line.Length == 0) continue;
                var f = line.Split('\t').Select(Unescape).ToArray();
                switch (f[0])
                {
                    case "HEAD": file.Head[f[1]] = f.Length > 2 ? f[2] : ""; break;
                    case "EL":
                        cur = new ElementRecord
                        {
                            Id = long.Parse(f[1], CultureInfo.InvariantCulture),
                            UniqueId = f[2],
                            ClassName = f[3],
                            CategoryId = long.Parse(f[4], CultureInfo.InvariantCulture),
                        };
                        file.Elements.Add(cur);
                        break;
                    case "PROP": cur?.Props.Add(new KeyValuePair<string, string>(f[1], f.Length > 2 ? f[2] : "")); break;
                    case "BBOX": if (cur != null) cur.BBox = string.Join("\t", f.Skip(1)); break;
                    case "LOCP": if (cur != null) cur.LocP = string.Join("\t", f.Skip(1)); break;
                    case "LOCL": if (cur != null) cur.LocL = string.Join("\t", f.Skip(1)); break;
                    case "PAR": cur?.Params.Add(f.Skip(1).ToArray()); break;
                }
            }
            return file;
        }

        public void Save(string path)
        {
            var dir = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            var sb = new StringBuilder();
            sb.Append(Magic).Append("\t1\n");
            foreach (var kv in Head) WriteRecord(sb, "HEAD", kv.Key, kv.Value);
            foreach (var e in Elements)
            {
                WriteRecord(sb, "EL", e.Id.ToString(CultureInfo.InvariantCulture), e.UniqueId, e.ClassName, e.CategoryId.ToString(CultureInfo.InvariantCulture));
                foreach (var p in e.Props) WriteRecord(sb, "PROP", p.Key, p.Value);
                if (e.BBox != null) sb.Append("BBOX\t").Append(e.BBox).Append('\n');
                if (e.LocP != null) sb.Append("LOCP\t").Append(e.LocP).Append('\n');
                if (e.LocL != null) sb.Append("LOCL\t").Append(e.LocL).Append('\n');
                foreach (var p in e.Params) WriteRecord(sb, new[] { "PAR" }.Concat(p).ToArray());
            }
            File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
        }

        internal string HeadValue(string key) => Head.TryGetValue(key, out var v) ? v : "";
        internal bool HeadFlag(string key) => HeadValue(key) == "1";

        // ---------------- document <-> file ----------------

        internal static DocumentFile FromDocument(Document doc)
        {
            var file = new DocumentFile();
            file.Head["title"] = doc.Title ?? "";
            file.Head["workshared"] = doc.IsWorkshared ? "1" : "0";
            file.Head["central"] = doc.CentralModelPath ?? "";
            file.Head["family"] = doc.IsFamilyDocument ? "1" : "0";
            file.Head["transmitted"] = "0";
            file.Head["version"] = doc.Application?.VersionNumber ?? "";
            file.Head["username"] = doc.Application?.Username ?? "";
            foreach (var e in doc.ElementsInOrder)
            {
                var t = e.GetType();
                var rec = new ElementRecord
                {
                    Id = e.Id.Value,
                    UniqueId = e.UniqueId,
                    ClassName = t.FullName + ", " + t.Assembly.GetName().Name,
                    CategoryId = e.Category?.Id.Value ?? -1,
                };
                foreach (var p in StoredProperties(t))
                {
                    object v;
                    try { v = p.Name == "Name" ? e.OwnName : p.GetValue(e); } catch { continue; }
                    var s = Format(v);
                    if (s != null) rec.Props.Add(new KeyValuePair<string, string>(p.Name, s));
                }
                if (e.BoundingBox?.Min != null && e.BoundingBox.Max != null)
                    rec.BBox = Nums(e.BoundingBox.Min.X, e.BoundingBox.Min.Y, e.BoundingBox.Min.Z, e.BoundingBox.Max.X, e.BoundingBox.Max.Y, e.BoundingBox.Max.Z);
                if (e.Location is LocationPoint lp && lp.Point != null) rec.LocP = Nums(lp.Point.X, lp.Point.Y, lp.Point.Z);
                if (e.Location is LocationCurve lc && lc.Curve != null)
                {
                    var a = lc.Curve.GetEndPoint(0);
                    var b = lc.Curve.GetEndPoint(1);
                    rec.LocL = Nums(a.X, a.Y, a.Z, b.X, b.Y, b.Z);
                }
                foreach (var p in e.ParameterList)
                {
                    var bip = (p.Definition as InternalDefinition)?.BuiltInParameter ?? BuiltInParameter.INVALID;
                    var guid = p.Definition is ExternalDefinition ext ? ext.GUID.ToString("D") : "";
                    rec.Params.Add(new[]
                    {
                        p.Definition?.Name ?? "", ((int)bip).ToString(CultureInfo.InvariantCulture), p.StorageType.ToString(),
                        p.IsReadOnly ? "1" : "0", p.HasValue ? "1" : "0", Format(p.RawValue) ?? "", guid,
                    });
                }
                file.Elements.Add(rec);
            }
            return file;
        }

        internal Document ToDocument(string path, Application app)
        {
            var doc = new Document(app ?? new Application(), HeadValue("title"));
            doc.PathName = Path.GetFullPath(path);
            doc.Title = Path.GetFileNameWithoutExtension(path);
            doc.IsWorkshared = HeadFlag("workshared");
            doc.IsFamilyDocument = HeadFlag("family");
            doc.CentralModelPath = HeadValue("central");
            long max = Elements.Count == 0 ? 0 : Elements.Max(r => r.Id);
            doc.ReserveIdsBelow(max + 1);

            var created = new List<KeyValuePair<ElementRecord, Element>>();
            foreach (var rec in Elements)
            {
                var type = rec.ResolveType();
                // Records whose class does not resolve to an Element type with a constructor
                // taking a Document are skipped, so those elements are dropped when the file is
                // read. Revit restores every element of a saved model.
                if (type == null || !typeof(Element).IsAssignableFrom(type)) continue;
                var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(Document) }, null);
                if (ctor == null) continue;
                var e = (Element)ctor.Invoke(new object[] { doc });
                doc.ReKey(e, new ElementId(rec.Id), rec.UniqueId);
                created.Add(new KeyValuePair<ElementRecord, Element>(rec, e));
            }
            doc.RestoreElementTable(doc.ElementsInOrder.OrderBy(x => x.Id.Value).ToList());

            foreach (var kv in created)
            {
                var rec = kv.Key;
                var e = kv.Value;
                e.Category = rec.CategoryId == -1 ? null : Category.GetCategory(doc, new ElementId(rec.CategoryId));
                var props = StoredProperties(e.GetType()).ToDictionary(p => p.Name);
                foreach (var p in rec.Props)
                {
                    if (!props.TryGetValue(p.Key, out var pi)) continue;
                    try
                    {
                        if (TryParse(p.Value, pi.PropertyType, out var v)) pi.GetSetMethod(true).Invoke(e, new[] { v });
                    }
                    catch { }
                }
                if (rec.BBox != null)
                {
                    var n = ParseNums(rec.BBox);
                    e.BoundingBox = new BoundingBoxXYZ(new XYZ(n[0], n[1], n[2]), new XYZ(n[3], n[4], n[5]));
                }
                if (rec.LocP != null)
                {
                    var n = ParseNums(rec.LocP);
                    e.Location = new LocationPoint(new XYZ(n[0], n[1], n[2]));
                }
                // LOCL holds only the two end points, and they are rebuilt as a bound Line. A
                // location curve that was an arc or another curve type comes back straight, unlike
                // a Revit save, which keeps the curve's shape.
                if (rec.LocL != null)
                {
                    var n = ParseNums(rec.LocL);
                    var line = Line.CreateBound(new XYZ(n[0], n[1], n[2]), new XYZ(n[3], n[4], n[5]));
                    if (e is CurveElement ce) ce.GeometryCurve = line; else e.Location = new LocationCurve(line);
                }
                foreach (var p in rec.Params)
                {
                    var name = p[0];
                    var bip = (BuiltInParameter)int.Parse(p[1], CultureInfo.InvariantCulture);
                    var st = (StorageType)Enum.Parse(typeof(StorageType), p[2]);
                    bool ro = p[3] == "1", has = p[4] == "1";
                    object value = null;
                    if (has) TryParse(p[5], ValueTypeOf(st), out value);
                    var existing = e.ParameterList.FirstOrDefault(x => x.Definition?.Name == name);
                    if (existing != null)
                    {
                        existing.IsReadOnly = ro;
                        if (has) existing.Assign(value); else existing.ClearValue();
                        continue;
                    }
                    Parameter np;
                    if (bip != BuiltInParameter.INVALID) np = e.AddParameter(bip, st, null, ro, name);
                    else if (p.Length > 6 && Guid.TryParse(p[6], out var g))
                        np = e.AddParameter(new ExternalDefinition(name, Element.DataTypeFor(st), g, null), st, null, ro);
                    else np = e.AddParameter(name, st, null, ro);
                    if (has) np.Assign(value);
                }
            }
            doc.IsModified = false;
            return doc;
        }

        /// <summary>
        /// Only public, non-indexed properties of the storable kinds with a setter are written.
        /// State held in other fields, such as collections or object references, is not saved and
        /// is missing after reading back, while a real Revit save keeps the whole element.
        /// </summary>
        private static IEnumerable<PropertyInfo> StoredProperties(Type t)
        {
            return t.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(p => p.GetIndexParameters().Length == 0 && p.CanRead && p.GetSetMethod(true) != null
                            && p.Name != "Id" && p.Name != "UniqueId" && p.Name != "Document" && p.Name != "Category"
                            && IsStorable(p.PropertyType));
        }

        private static bool IsStorable(Type t)
        {
            var u = Nullable.GetUnderlyingType(t) ?? t;
            return u == typeof(string) || u == typeof(bool) || u == typeof(int) || u == typeof(long) || u == typeof(double)
                   || u.IsEnum || u == typeof(ElementId) || u == typeof(XYZ);
        }

        private static Type ValueTypeOf(StorageType st)
        {
            switch (st)
            {
                case StorageType.Integer: return typeof(int);
                case StorageType.Double: return typeof(double);
                case StorageType.ElementId: return typeof(ElementId);
                default: return typeof(string);
            }
        }

        private static string Format(object v)
        {
            switch (v)
            {
                case null: return null;
                case string s: return "s:" + s;
                case bool b: return b ? "1" : "0";
                case double d: return d.ToString("R", CultureInfo.InvariantCulture);
                case int i: return i.ToString(CultureInfo.InvariantCulture);
                case long l: return l.ToString(CultureInfo.InvariantCulture);
                case Enum en: return en.ToString();
                case ElementId id: return id.Value.ToString(CultureInfo.InvariantCulture);
                case XYZ p: return Nums(p.X, p.Y, p.Z).Replace('\t', ' ');
                default: return null;
            }
        }

        private static bool TryParse(string s, Type type, out object value)
        {
            value = null;
            var t = Nullable.GetUnderlyingType(type) ?? type;
            try
            {
                if (t == typeof(string)) { value = s.StartsWith("s:", StringComparison.Ordinal) ? s.Substring(2) : s; return true; }
                if (t == typeof(bool)) { value = s == "1"; return true; }
                if (t == typeof(double)) { value = double.Parse(s, CultureInfo.InvariantCulture); return true; }
                if (t == typeof(int)) { value = int.Parse(s, CultureInfo.InvariantCulture); return true; }
                if (t == typeof(long)) { value = long.Parse(s, CultureInfo.InvariantCulture); return true; }
                if (t.IsEnum) { value = Enum.Parse(t, s); return true; }
                if (t == typeof(ElementId)) { value = new ElementId(long.Parse(s, CultureInfo.InvariantCulture)); return true; }
                if (t == typeof(XYZ))
                {
                    var n = s.Split(' ').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                    value = new XYZ(n[0], n[1], n[2]);
                    return true;
                }
            }
            catch (FormatException) { }
            return false;
        }

        private static string Nums(params double[] n) =>
            string.Join("\t", n.Select(x => x.ToString("R", CultureInfo.InvariantCulture)));

        private static double[] ParseNums(string s) =>
            s.Split('\t').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();

        private static void WriteRecord(StringBuilder sb, params string[] fields)
        {
            sb.Append(string.Join("\t", fields.Select(Escape))).Append('\n');
        }

        private static string Escape(string s) =>
            (s ?? "").Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        private static string Unescape(string s)
        {
            if (s.IndexOf('\\') < 0) return s;
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char c = s[++i];
                    sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
                }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }
    }
}
