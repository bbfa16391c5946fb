// Stand-in for Autodesk Revit's API (RevitAPI.dll): ModelPath, FilePath, ServerPath, ModelPathUtils, WorksharingUtils,
// WorksharingTooltipInfo, CheckoutStatus, BasicFileInfo, OpenOptions, DetachFromCentralOption, WorksetConfiguration,
// WorksetConfigurationOption, SaveAsOptions, WorksharingSaveAsOptions, TransmissionData, ExternalFileReference,
// ExternalFileReferenceType. This is not Revit; it is a plain stand-in with the real Revit
// 2024/2025 signatures, working on the stand-in's model files (DocumentFile.cs).
// Stand-in addition: WorksharingUtils.SetElementOwner(document, elementId, owner) records who has borrowed an element.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>Path of a model (a file or a Revit Server model).</summary>
    public partial class ModelPath : IDisposable
    {
        internal ModelPath(string userVisiblePath, bool serverPath)
        {
            UserVisiblePath = userVisiblePath ?? "";
            ServerPath = serverPath;
        }

        internal string UserVisiblePath { get; }

        public bool ServerPath { get; }

        public int Compare(ModelPath other) => string.Compare(UserVisiblePath, other?.UserVisiblePath, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => obj is ModelPath m && Compare(m) == 0;
        public override int GetHashCode() => UserVisiblePath.ToLowerInvariant().GetHashCode();
        public override string ToString() => UserVisiblePath;
        public void Dispose() { }
    }

    /// <summary>Path of a model file.</summary>
    public partial class FilePath : ModelPath
    {
        public FilePath(string path) : base(path, false) { }
    }

    /// <summary>Path of a Revit Server model ("RSN://server/folder/model.rvt").</summary>
    public partial class ServerPath : ModelPath
    {
        /// <summary>
        /// This stub builds a ServerPath only through ModelPathUtils, unlike Revit, whose
        /// ServerPath has a public constructor taking a server name and a path on the server.
        /// </summary>
        internal ServerPath(string userVisiblePath) : base(userVisiblePath, true) { }
    }

    /// <summary>Conversions between user-visible paths and model paths.</summary>
    public static partial class ModelPathUtils
    {
        public static ModelPath ConvertUserVisiblePathToModelPath(string strPath)
        {
            if (strPath == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(strPath));
            if (strPath.StartsWith("RSN://", StringComparison.OrdinalIgnoreCase)) return new ServerPath(strPath);
            return new FilePath(strPath);
        }

        public static string ConvertModelPathToUserVisiblePath(ModelPath path)
        {
            if (path == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(path));
            return path.UserVisiblePath;
        }
    }

    /// <summary>Ownership of an element in a workshared model.</summary>
    public enum CheckoutStatus
    {
        OwnedByCurrentUser = 0,
        OwnedByOtherUser = 1,
        NotOwned = 2,
    }

    /// <summary>Worksharing information of an element.</summary>
    public partial class WorksharingTooltipInfo : IDisposable
    {
        internal WorksharingTooltipInfo(string creator, string owner, string lastChangedBy)
        {
            Creator = creator ?? "";
            Owner = owner ?? "";
            LastChangedBy = lastChangedBy ?? "";
        }

        public string Creator { get; }
        public string Owner { get; }
        public string LastChangedBy { get; }
        public void Dispose() { }
    }

    /// <summary>Worksharing utilities.</summary>
    public static partial class WorksharingUtils
    {
        /// <summary>Stand-in helper: records that the user owns (has borrowed) the element; null or "" releases it.</summary>
        public static void SetElementOwner(Document document, ElementId elementId, string owner)
        {
            if (string.IsNullOrEmpty(owner)) document.ElementOwners.Remove(elementId);
            else document.ElementOwners[elementId] = owner;
        }

        public static CheckoutStatus GetCheckoutStatus(Document document, ElementId elementId) =>
            GetCheckoutStatus(document, elementId, out _);

        /// <summary>
        /// This stub derives the status only from owners recorded with SetElementOwner, compared
        /// with Application.Username ignoring case, so an element never recorded is NotOwned. In
        /// Revit, ownership comes from the workshared model itself.
        /// </summary>
        public static CheckoutStatus GetCheckoutStatus(Document document, ElementId elementId, out string owner)
        {
            if (document == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(document));
            if (elementId == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(elementId));
            owner = document.ElementOwners.TryGetValue(elementId, out var o) ? o : "";
            if (string.IsNullOrEmpty(owner)) return CheckoutStatus.NotOwned;
            return string.Equals(owner, document.Application.Username, StringComparison.OrdinalIgnoreCase)
                ? CheckoutStatus.OwnedByCurrentUser
                : CheckoutStatus.OwnedByOtherUser;
        }

        /// <summary>
        /// This stub reports the current user as Creator and the recorded owner (or "") as both
        /// Owner and LastChangedBy, unlike Revit, which reports the element's recorded creator and
        /// last editor.
        /// </summary>
        public static WorksharingTooltipInfo GetWorksharingTooltipInfo(Document document, ElementId elementId)
        {
            if (document == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(document));
            if (document.GetElement(elementId) == null)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The element is not in the document.");
            document.ElementOwners.TryGetValue(elementId, out var owner);
            return new WorksharingTooltipInfo(document.Application.Username, owner, owner);
        }

        /// <summary>Creates a local copy of a central model: copies the file; the copy names its central model.</summary>
        public static void CreateNewLocal(ModelPath sourcePath, ModelPath targetPath)
        {
            var src = ModelPathUtils.ConvertModelPathToUserVisiblePath(sourcePath);
            var dst = ModelPathUtils.ConvertModelPathToUserVisiblePath(targetPath);
            if (sourcePath.ServerPath) src = ServerModelFile(src);
            if (!File.Exists(src)) throw new Autodesk.Revit.Exceptions.FileNotFoundException("File not found: " + src);
            var file = DocumentFile.Load(src);
            if (!file.HeadFlag("workshared"))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The source model is not workshared.");
            if (string.IsNullOrEmpty(file.HeadValue("central"))) file.Head["central"] = Path.GetFullPath(src);
            file.Save(dst);
        }
    }

    public partial class Document
    {
        /// <summary>Stand-in: owners of borrowed elements (WorksharingUtils.SetElementOwner).</summary>
        internal Dictionary<ElementId, string> ElementOwners { get; } = new Dictionary<ElementId, string>();
    }

    /// <summary>Basic information about a model file, read without opening it.</summary>
    public partial class BasicFileInfo : IDisposable
    {
        private BasicFileInfo() { }

        public static BasicFileInfo Extract(string file)
        {
            if (file == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(file));
            var f = DocumentFile.Load(file);
            var central = f.HeadValue("central");
            bool ws = f.HeadFlag("workshared");
            // A workshared file that names no central model counts as central here, as does one
            // naming itself; any other workshared file counts as local.
            bool isCentral = ws && (string.IsNullOrEmpty(central)
                                    || string.Equals(Path.GetFullPath(central), Path.GetFullPath(file), StringComparison.OrdinalIgnoreCase));
            return new BasicFileInfo
            {
                IsWorkshared = ws,
                IsCentral = isCentral,
                IsLocal = ws && !isCentral,
                CentralPath = central,
                Format = f.HeadValue("version"),
                Username = f.HeadValue("username"),
            };
        }

        public bool IsWorkshared { get; private set; }
        public bool IsCentral { get; private set; }
        public bool IsLocal { get; private set; }
        public string CentralPath { get; private set; }
        public string Format { get; private set; }
        public string Username { get; private set; }
        public void Dispose() { }
    }

    /// <summary>How to open a workshared model.</summary>
    public enum DetachFromCentralOption
    {
        DoNotDetach = 0,
        DetachAndPreserveWorksets = 1,
        DetachAndDiscardWorksets = 2,
        ClearTransmittedSaveAsNewCentral = 3,
    }

    /// <summary>Which worksets to open.</summary>
    public enum WorksetConfigurationOption
    {
        CloseAllWorksets = 1,
    }

    /// <summary>Worksets to open.</summary>
    public partial class WorksetConfiguration : IDisposable
    {
        /// <summary>
        /// The option is ignored in this stub, unlike Revit, where it decides which worksets a
        /// model opens with.
        /// </summary>
        public WorksetConfiguration(WorksetConfigurationOption option) { }

        public void Dispose() { }
    }

    /// <summary>Options of Application.OpenDocumentFile.</summary>
    public partial class OpenOptions : IDisposable
    {
        public OpenOptions() { }

        public DetachFromCentralOption DetachFromCentralOption { get; set; } = DetachFromCentralOption.DoNotDetach;
        public bool Audit { get; set; }

        /// <summary>
        /// The configuration is ignored in this stub, unlike Revit, where it controls which
        /// worksets OpenDocumentFile opens.
        /// </summary>
        public void SetOpenWorksetsConfiguration(WorksetConfiguration openWorksetConfiguration) { }

        public void Dispose() { }
    }

    /// <summary>Options of Document.SaveAs.</summary>
    public partial class SaveAsOptions : IDisposable
    {
        public SaveAsOptions() { }

        public bool OverwriteExistingFile { get; set; }
        public bool Compact { get; set; }

        /// <summary>
        /// The options are ignored in this stub, unlike Revit, where they apply to the save (for
        /// example, SaveAsCentral).
        /// </summary>
        public void SetWorksharingOptions(WorksharingSaveAsOptions worksharingOptions) { }

        public void Dispose() { }
    }

    /// <summary>Worksharing options of Document.SaveAs.</summary>
    public partial class WorksharingSaveAsOptions : IDisposable
    {
        public WorksharingSaveAsOptions() { }

        public bool SaveAsCentral { get; set; }

        public void Dispose() { }
    }

    /// <summary>Kind of external file reference.</summary>
    public enum ExternalFileReferenceType
    {
        CADLink = 0,
        RevitLink = 3,
    }

    /// <summary>An external file reference (a link) recorded in a model file.</summary>
    public partial class ExternalFileReference : IDisposable
    {
        private readonly ModelPath _path;

        /// <summary>
        /// The referencingId argument is not kept in this stub, unlike Revit, whose
        /// ExternalFileReference returns it from GetReferencingId.
        /// </summary>
        internal ExternalFileReference(ElementId referencingId, ExternalFileReferenceType type, ModelPath path, PathType pathType, bool loaded)
        {
            ExternalFileReferenceType = type;
            _path = path;
            PathType = pathType;
            IsLoaded = loaded;
        }

        internal bool IsLoaded { get; }

        public ExternalFileReferenceType ExternalFileReferenceType { get; }
        public PathType PathType { get; }
        public ModelPath GetPath() => _path;
        public void Dispose() { }
    }

    /// <summary>
    /// Transmission data of a model file: its external references (the link types in the stand-in file, with their path,
    /// path type and loaded state) and the transmitted flag. WriteTransmissionData writes the desired data back.
    /// </summary>
    public partial class TransmissionData : IDisposable
    {
        private readonly Dictionary<ElementId, ExternalFileReference> _lastSaved = new Dictionary<ElementId, ExternalFileReference>();
        private readonly Dictionary<ElementId, ExternalFileReference> _desired = new Dictionary<ElementId, ExternalFileReference>();

        private TransmissionData() { }

        public bool IsTransmitted { get; set; }
        public string UserData { get; set; } = "";

        /// <summary>Reads the transmission data of a stand-in model file; null when the file is not one.</summary>
        public static TransmissionData ReadTransmissionData(ModelPath path)
        {
            var file = ModelPathUtils.ConvertModelPathToUserVisiblePath(path);
            if (!DocumentFile.IsStandInFile(file)) return null;
            var f = DocumentFile.Load(file);
            var td = new TransmissionData { IsTransmitted = f.HeadFlag("transmitted"), UserData = f.HeadValue("userdata") };
            foreach (var rec in f.Elements)
            {
                var t = rec.ResolveType();
                if (t == null || !typeof(LinkTypeBase).IsAssignableFrom(t)) continue;
                var kind = typeof(RevitLinkType).IsAssignableFrom(t) ? ExternalFileReferenceType.RevitLink : ExternalFileReferenceType.CADLink;
                var linkPath = (rec.Prop(nameof(LinkTypeBase.LinkPath)) ?? "s:");
                if (linkPath.StartsWith("s:", StringComparison.Ordinal)) linkPath = linkPath.Substring(2);
                Enum.TryParse(rec.Prop(nameof(LinkTypeBase.LinkPathType)) ?? "Absolute", out PathType pt);
                bool loaded = (rec.Prop(nameof(LinkTypeBase.IsLoadedCore)) ?? "1") == "1";
                var id = new ElementId(rec.Id);
                var r = new ExternalFileReference(id, kind, ModelPathUtils.ConvertUserVisiblePathToModelPath(linkPath), pt, loaded);
                td._lastSaved[id] = r;
                td._desired[id] = r;
            }
            return td;
        }

        /// <summary>Writes the data into the stand-in model file: desired paths, path types and load states, and the flag.</summary>
        public static void WriteTransmissionData(ModelPath path, TransmissionData data)
        {
            if (data == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(data));
            var file = ModelPathUtils.ConvertModelPathToUserVisiblePath(path);
            var f = DocumentFile.Load(file);
            f.Head["transmitted"] = data.IsTransmitted ? "1" : "0";
            f.Head["userdata"] = data.UserData ?? "";
            foreach (var rec in f.Elements)
            {
                if (!data._desired.TryGetValue(new ElementId(rec.Id), out var d)) continue;
                rec.SetProp(nameof(LinkTypeBase.LinkPath), "s:" + ModelPathUtils.ConvertModelPathToUserVisiblePath(d.GetPath()));
                rec.SetProp(nameof(LinkTypeBase.LinkPathType), d.PathType.ToString());
                rec.SetProp(nameof(LinkTypeBase.IsLoadedCore), d.IsLoaded ? "1" : "0");
            }
            f.Save(file);
        }

        public ICollection<ElementId> GetAllExternalFileReferenceIds() => _lastSaved.Keys.ToList();

        public ExternalFileReference GetLastSavedReferenceData(ElementId elemId) =>
            _lastSaved.TryGetValue(elemId, out var r) ? r : throw new Autodesk.Revit.Exceptions.ArgumentException("No such external reference.");

        public void SetDesiredReferenceData(ElementId elemId, ModelPath path, PathType pathType, bool shouldLoad)
        {
            if (!_lastSaved.TryGetValue(elemId, out var last))
                throw new Autodesk.Revit.Exceptions.ArgumentException("No such external reference.");
            _desired[elemId] = new ExternalFileReference(elemId, last.ExternalFileReferenceType, path, pathType, shouldLoad);
        }

        public void Dispose() { }
    }
}
