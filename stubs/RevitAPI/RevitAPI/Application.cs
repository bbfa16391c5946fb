// Stand-in for Autodesk Revit's API (RevitAPI.dll): Autodesk.Revit.ApplicationServices.Application and
// Autodesk.Revit.Creation.Application / Document. This is not Revit; it is a plain in-memory stand-in with the real
// Revit 2024/2025 signatures.
// Stand-in additions: public Application() constructor; settable Username (default: the OS user) and VersionNumber
// (default "2024"). OpenDocumentFile reads a file written by the stand-in's Document.SaveAs (DocumentFile.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
    /// <summary>The Revit application: open documents, shared parameters, events.</summary>
    public partial class Application : IDisposable
    {
        public Application()
        {
            Create = new Autodesk.Revit.Creation.Application(this);
            Documents = new DocumentSet();
        }

        public Autodesk.Revit.Creation.Application Create { get; }
        public DocumentSet Documents { get; }

        /// <summary>The Revit user name (settable for tests).</summary>
        public string Username { get; set; } = Environment.UserName;

        /// <summary>The major version, e.g. "2024" (settable for tests).</summary>
        public string VersionNumber { get; set; } = "2024";

        /// <summary>Path of the shared-parameter file.</summary>
        public string SharedParametersFilename { get; set; } = "";

        /// <summary>Opens the shared-parameter file; null when it is unset, missing or not a shared-parameter file.</summary>
        public DefinitionFile OpenSharedParameterFile() => DefinitionFile.Open(SharedParametersFilename);

        public event EventHandler<FailuresProcessingEventArgs> FailuresProcessing;

        /// <summary>Opens a document from a file written by the stand-in (Document.SaveAs / WriteToFile).</summary>
        public Document OpenDocumentFile(ModelPath modelPath, OpenOptions openOptions)
        {
            if (modelPath == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(modelPath));
            var path = ModelPathUtils.ConvertModelPathToUserVisiblePath(modelPath);
            if (modelPath.ServerPath)
                throw new Autodesk.Revit.Exceptions.FileNotFoundException("The stand-in cannot open server models: " + path);
            if (!File.Exists(path)) throw new Autodesk.Revit.Exceptions.FileNotFoundException("File not found: " + path);
            var doc = Document.ReadFromFile(path, this);
            if (openOptions != null && doc.IsWorkshared)
            {
                switch (openOptions.DetachFromCentralOption)
                {
                    case DetachFromCentralOption.DetachAndPreserveWorksets:
                    case DetachFromCentralOption.ClearTransmittedSaveAsNewCentral:
                        doc.IsDetached = true;
                        doc.CentralModelPath = "";
                        break;
                    case DetachFromCentralOption.DetachAndDiscardWorksets:
                        doc.IsDetached = true;
                        doc.IsWorkshared = false;
                        doc.CentralModelPath = "";
                        break;
                }
            }
            doc.IsModified = false;
            return doc;
        }

        public void Dispose() { }
    }
}

namespace Autodesk.Revit.Creation
{
    /// <summary>Creation of application-level objects (category sets, bindings).</summary>
    public partial class Application
    {
        private readonly Autodesk.Revit.ApplicationServices.Application _app;

        internal Application(Autodesk.Revit.ApplicationServices.Application app) { _app = app; }

        public CategorySet NewCategorySet() => new CategorySet();
        public InstanceBinding NewInstanceBinding(CategorySet categorySet) => new InstanceBinding(categorySet);
        public TypeBinding NewTypeBinding(CategorySet categorySet) => new TypeBinding(categorySet);
    }

    /// <summary>Creation of elements in a document.</summary>
    public partial class Document
    {
        private readonly Autodesk.Revit.DB.Document _doc;

        internal Document(Autodesk.Revit.DB.Document doc) { _doc = doc; }

        /// <summary>A detail curve in the view (owned by it).</summary>
        public DetailCurve NewDetailCurve(View view, Curve geometryCurve)
        {
            if (view == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(view));
            if (geometryCurve == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(geometryCurve));
            var line = new DetailLine(_doc) { OwnerViewId = view.Id };
            line.GeometryCurve = geometryCurve;
            return line;
        }

        /// <summary>A family instance of the symbol at the point, hosted by host, on the level.</summary>
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Element host, Level level,
            Autodesk.Revit.DB.Structure.StructuralType structuralType)
        {
            if (symbol == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(symbol));
            if (!symbol.IsActive)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The symbol is not active.");
            var fi = new FamilyInstance(_doc, symbol)
            {
                Location = new LocationPoint(location ?? XYZ.Zero),
                StructuralType = structuralType,
            };
            if (host != null) fi.Host = host;
            if (level != null) fi.LevelId = level.Id;
            else if (host != null) fi.LevelId = host.LevelId;
            return fi;
        }
    }
}
