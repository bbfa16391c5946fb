/*
 * Runs a queue of Revit models through opening, optional 3D-view preparation, NWC and IFC export,
 * optional cleanup and an RVT save, and collects counts and error messages in a
 * BatchExportSummary. Export walks the queue and hands each enabled model to ProcessSingleModel,
 * which owns the document from start to finish: it may stage a temporary copy with Revit links
 * switched off, opens the model detached, runs the exports, and in a finally block closes the
 * document and deletes the temporary copy and the backup folder. Progress is one step counter
 * passed by reference and advanced once per exported format. Dialog and failure handlers are
 * attached only while a model is being processed.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using prileren.Core.Models;
using prileren.Core.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace prileren.Revit.Services
{
    public class RevitBatchExportService : IBatchExportService
    {
        /// <summary>
        /// Used both to open documents and to attach the per-model dialog and failure handlers.
        /// </summary>
        private readonly UIApplication _uiApplication;
        /// <summary>
        /// Optional: every log call goes through ?., so a null logger simply turns logging off.
        /// </summary>
        private readonly IBatchExportLogger _logger;
        /// <summary>
        /// Name of the generated export 3D view. CreateCleanAutoView looks it up
        /// case-insensitively, so later runs on the same model reuse the view instead of adding
        /// another.
        /// </summary>
        private const string AUTO_VIEW_NAME = "bim-helper_AutoExport_3D";
        private string _lastCriticalFailureMessage = null;

        public RevitBatchExportService(UIApplication uiApplication, IBatchExportLogger logger = null)
        {
            _uiApplication = uiApplication;
            _logger = logger;
        }

        /// <summary>
        /// Processes models in queue order and does not stop on one model's failure. An exception
        /// from ProcessSingleModel becomes a "CRITICAL ERROR" entry and the loop moves on. Failures
        /// of a single format are recorded inside ProcessSingleModel and never reach this catch.
        /// </summary>
        public BatchExportSummary Export(BatchExportTask config, Action<int, int, string> onProgress = null)
        {
            // Steps per model for progress reporting. Example: with RVT and IFC enabled this is 2,
            // so 3 enabled models give totalSteps 6. With no format selected it is forced to 1, so
            // totalSteps equals the enabled count instead of 0.
            int formatsPerModel = (config.ExportRvt ? 1 : 0) + (config.ExportNwc ? 1 : 0) + (config.ExportIfc ? 1 : 0);
            if (formatsPerModel == 0) formatsPerModel = 1;

            // TotalModels counts every queued model, disabled ones included. The progress totals
            // below count only enabled models.
            var summary = new BatchExportSummary
            {
                StartedAt = DateTime.Now,
                TotalModels = config.Models.Count()
            };

            int enabledCount = config.Models.Count(m => m.IsEnabled);
            int totalSteps = enabledCount * formatsPerModel;
            int currentStep = 0;

            _logger?.Info(new string('=', 60));
            _logger?.Info("[START] === BATCH EXPORT INITIALIZED ===");
            _logger?.Info($"[START] Total models in queue: {summary.TotalModels}");
            _logger?.Info(new string('=', 60));

            foreach (var model in config.Models)
            {
                // Disabled models are skipped silently: no log line, no progress step and no
                // summary entry.
                if (!model.IsEnabled)
                {
                    continue;
                }

                // Full file name with extension, used only in the critical error message.
                // ProcessSingleModel uses the name without the extension.
                var modelDisplayName = Path.GetFileName(model.ModelPath);

                try
                {
                    // currentStep is passed by reference, so each format export inside the call
                    // advances the shared counter that later models continue from.
                    ProcessSingleModel(model, config, summary, onProgress, ref currentStep, totalSteps);
                }
                catch (Exception ex)
                {
                    // Adds the model's full share of steps so the counter moves past a model that
                    // failed outright. For example, with 2 formats, step 4 becomes 6.
                    currentStep += formatsPerModel;
                    var errorMsg = $"CRITICAL ERROR in model {modelDisplayName}: {ex.Message}";
                    summary.Errors.Add(errorMsg);
                    _logger?.Error(new string('-', 60));
                    _logger?.Error($"[ERROR] {errorMsg}");
                    _logger?.Error(ex.StackTrace);
                    _logger?.Error(new string('-', 60));
                }
            }

            summary.FinishedAt = DateTime.Now;
            _logger?.Info(new string('=', 60));
            _logger?.Info("[FINISH] === EXPORT COMPLETED ===");
            _logger?.Info(new string('=', 60));

            return summary;
        }

        /// <summary>
        /// Adds a drafting view holding a text stamp (export notice, model name, export time and
        /// cleanup notes) and makes it the starting view, so a file stripped of its views still
        /// opens on something. It runs in its own transaction inside PerformCleanup's group. Any
        /// failure is logged at Info level and swallowed, so it never aborts the cleanup or the RVT
        /// save.
        /// </summary>
        private void CreateStampView(Document doc, string modelTitle)
        {
            _logger?.Info("[CLEANUP] Creating stamp view...");
            try
            {
                using (Transaction t = new Transaction(doc, "bim-helper: Stamp View"))
                {
                    t.Start();
                    ViewFamilyType vft = new FilteredElementCollector(doc)
                        .OfClass(typeof(ViewFamilyType))
                        .Cast<ViewFamilyType>()
                        .FirstOrDefault(v => v.ViewFamily == ViewFamily.Drafting);

                    // Without a drafting view type no drafting view can be created, so the empty
                    // transaction is rolled back and the stamp is skipped.
                    if (vft == null)
                    {
                        _logger?.Info("[CLEANUP] Drafting ViewFamilyType not found, skipping stamp view.");
                        t.RollBack();
                        return;
                    }

                    ViewDrafting oldView = new FilteredElementCollector(doc)
                        .OfClass(typeof(ViewDrafting))
                        .Cast<ViewDrafting>()
                        .FirstOrDefault(v => v.Name.Equals("bim-helper_Exported", StringComparison.OrdinalIgnoreCase));
                    // A stamp left by an earlier run on the same model is removed first so the new
                    // view can take the same name. If the rename below fails, that failure is
                    // ignored and the view keeps the name Revit gave it.
                    if (oldView != null) { try { doc.Delete(oldView.Id); } catch { } }

                    ViewDrafting stampView = ViewDrafting.Create(doc, vft.Id);
                    try { stampView.Name = "bim-helper_Exported"; } catch { }

                    // Can return InvalidElementId when the document has no text types. In that
                    // case each TextNote.Create below fails and is logged line by line.
                    ElementId textTypeId = EnsureStampTextNoteType(doc);

                    string currentDate = DateTime.Now.ToString("dd.MM.yyyy HH:mm");
                    // Falls back to the document title when the caller passes no model name.
                    string modelName = string.IsNullOrWhiteSpace(modelTitle) ? doc.Title : modelTitle;

                    string line1 = "Модель экспортирована с помощью плагина 'export-plugin.example'";
                    string line2 = "Модель: " + modelName;
                    string line3 = "Дата экспорта: " + currentDate;
                    string line4 = "Все виды и листы были удалены в процессе очистки.";
                    string line5 = "Файл предназначен только для координации.";

                    // Coordinates are in Revit's internal units (feet) on the drafting view.
                    double lineSpacing = 0.25;
                    double currentY = 1.0;
                    double startX = 0.0;

                    // Empty strings act as spacers: they create no note but shift every later
                    // line.
                    string[] lines = { line1, "", line2, line3, "", line4, line5 };

                    for (int i = 0; i < lines.Length; i++)
                    {
                        if (string.IsNullOrEmpty(lines[i]))
                        {
                            currentY -= (lineSpacing * 0.5);
                            continue;
                        }
                        try
                        {
                            TextNote.Create(doc, stampView.Id, new XYZ(startX, currentY - (i * lineSpacing), 0), lines[i], textTypeId);
                        }
                        catch (Exception ex)
                        {
                            // A failed line is logged and the remaining lines are still placed.
                            _logger?.Info($"[CLEANUP] TextNote line {i} failed: {ex.Message}");
                        }
                    }

                    try
                    {
                        // Makes the stamp the view Revit shows when the saved file is opened. If
                        // this fails, the stamp view stays and the starting view is unchanged.
                        StartingViewSettings.GetStartingViewSettings(doc).ViewId = stampView.Id;
                    }
                    catch (Exception ex)
                    {
                        _logger?.Info("[CLEANUP] Could not set starting view: " + ex.Message);
                    }

                    t.Commit();
                    _logger?.Info("[CLEANUP] Stamp view created: 'bim-helper_Exported'");
                }
            }
            catch (Exception ex)
            {
                _logger?.Info("[CLEANUP] Stamp view creation failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the id of a 5 mm text type: an existing type matched by name case-insensitively,
        /// or else a duplicate of the first text type in the document. If duplication fails it
        /// returns that first type's id, and if the document has no text types it returns
        /// InvalidElementId. Duplicating changes the document, so it needs the open transaction
        /// that CreateStampView provides.
        /// </summary>
        private ElementId EnsureStampTextNoteType(Document doc)
        {
            TextNoteType targetType = new FilteredElementCollector(doc)
                .OfClass(typeof(TextNoteType))
                .Cast<TextNoteType>()
                .FirstOrDefault(t => t.Name.Equals("prileren_Stamp_5mm", StringComparison.OrdinalIgnoreCase));

            if (targetType != null) return targetType.Id;

            TextNoteType sourceType = new FilteredElementCollector(doc)
                .OfClass(typeof(TextNoteType))
                .Cast<TextNoteType>()
                .FirstOrDefault();

            if (sourceType == null) return ElementId.InvalidElementId;

            try
            {
                var newType = sourceType.Duplicate("prileren_Stamp_5mm") as TextNoteType;
                if (newType != null)
                {
                    var sizeParam = newType.get_Parameter(BuiltInParameter.TEXT_SIZE);
                    // Revit stores lengths in feet, so 5 mm / 304.8 mm per foot ≈ 0.0164 ft. If
                    // the size parameter is missing, the duplicated type keeps its source size.
                    sizeParam?.Set(5.0 / 304.8);
                    return newType.Id;
                }
            }
            catch { }

            return sourceType.Id;
        }

        /// <summary>
        /// Handles one model from start to finish. Each format export is wrapped, so a failing
        /// format is recorded and the other formats still run. Exceptions outside those wraps
        /// propagate to Export, for example a Revit Server copy failure, a missing file or a failed
        /// open. The finally block always detaches the handlers, closes the document without
        /// saving, and removes the temp copy and the backup folder.
        /// </summary>
        private void ProcessSingleModel(ExportModelItem model, BatchExportTask config, BatchExportSummary summary, Action<int, int, string> onProgress, ref int currentStep, int totalSteps)
        {
            // An empty path returns before any logging, handler attachment or step advance.
            if (string.IsNullOrWhiteSpace(model.ModelPath)) return;

            string modelName = Path.GetFileNameWithoutExtension(model.ModelPath);
            if (onProgress != null)
            {
                // Reported before opening, so the label names the model being opened while the
                // counter still shows the previous step.
                onProgress(currentStep, totalSteps, "Открытие: " + modelName);
            }

            _logger?.Info("");
            _logger?.Info(new string('-', 60));
            _logger?.Info($"[MODEL] Processing started: {modelName}");
            _logger?.Info($"[MODEL] Source path: {model.ModelPath}");

            // Declared outside the try so the finally block can close or delete whatever was
            // created before a failure.
            Document doc = null;
            string tempPath = null;
            bool createdTemp = false;
            string backupFolderToCleanup = null;

            // Attached before opening so dialogs and warnings raised during open and export are
            // handled automatically. The removals in finally make sure one model's handlers never
            // carry over to the next.
            _uiApplication.DialogBoxShowing += this.DismissDialog;
            _uiApplication.Application.FailuresProcessing += this.SwallowFailures;

            try
            {
                ModelPath localToOpen = ModelPathUtils.ConvertUserVisiblePathToModelPath(model.ModelPath);
                bool isCloud = model.ModelPath.StartsWith("RSN://", StringComparison.OrdinalIgnoreCase);

                // When links are not to be loaded, work happens on a temporary copy whose
                // transmission data is edited so Revit links stay unloaded on open. The source
                // file itself is not modified on this path.
                if (!config.LoadLinks)
                {
                    try
                    {
                        string tempFolder = Path.GetTempPath();
                        // The GUID suffix keeps repeated runs on the same model name from
                        // colliding in the temp folder.
                        string tempFileName = $"{modelName}_{Guid.NewGuid()}.rvt";
                        tempPath = Path.Combine(tempFolder, tempFileName);

                        if (isCloud)
                        {
                            _logger?.Info("[SYSTEM] Preparing model from Revit Server...");
                            ModelPath tempModelPath = ModelPathUtils.ConvertUserVisiblePathToModelPath(tempPath);
                            // For a server model, creates a new local file at the temp path
                            // instead of copying.
                            WorksharingUtils.CreateNewLocal(localToOpen, tempModelPath);
                        }
                        else
                        {
                            File.Copy(model.ModelPath, tempPath, true);
                        }

                        if (File.Exists(tempPath))
                        {
                            var fi = new FileInfo(tempPath);
                            // File.Copy carries over the read-only attribute. Clearing it lets the
                            // transmission data be rewritten and the copy be opened and saved.
                            if (fi.IsReadOnly) fi.IsReadOnly = false;
                        }

                        // Must run before OpenDocumentFile, because it rewrites data in the file
                        // on disk. localToOpen is then switched to the temp copy.
                        UnloadRevitLinksHard(ModelPathUtils.ConvertUserVisiblePathToModelPath(tempPath));
                        localToOpen = ModelPathUtils.ConvertUserVisiblePathToModelPath(tempPath);
                        // Only when createdTemp is true does the finally block delete tempPath.
                        createdTemp = true;
                    }
                    catch (Exception ex)
                    {
                        _logger?.Error("[ERROR] Failed to create temp copy: " + ex.Message);

                        // A server model has no local file to fall back to, so processing of this
                        // model is aborted and Export records a critical error.
                        if (isCloud)
                        {
                            throw new Exception("Cannot download model from Revit Server: " + model.ModelPath + ". Processing aborted.");
                        }

                        // For a local model, a failed copy is tolerated only if the source still
                        // exists. The original is then opened directly, and its links load as they
                        // normally would.
                        if (!File.Exists(model.ModelPath))
                        {
                            throw new FileNotFoundException("Source local file not found: " + model.ModelPath);
                        }

                        _logger?.Info("[WARNING] Falling back to opening original file directly...");
                        localToOpen = ModelPathUtils.ConvertUserVisiblePathToModelPath(model.ModelPath);
                        createdTemp = false;
                    }
                }

                OpenOptions opts = new OpenOptions();
                bool isWorkshared = false;
                string localPathStr = ModelPathUtils.ConvertModelPathToUserVisiblePath(localToOpen);

                // An RSN path can reach this point only when links are loaded, because the temp
                // branch replaces localToOpen with a local file. Server paths are treated as
                // workshared without probing.
                if (localPathStr.StartsWith("RSN://", StringComparison.OrdinalIgnoreCase))
                {
                    isWorkshared = true;
                }
                else
                {
                    if (!File.Exists(localPathStr)) throw new Exception("File does not exist: " + localPathStr);
                    // Reads the worksharing flag from the file header without opening the model.
                    // An unreadable header counts as not workshared.
                    try { isWorkshared = BasicFileInfo.Extract(localPathStr).IsWorkshared; } catch { isWorkshared = false; }
                }

                if (isWorkshared)
                {
                    // Detaching with worksets preserved leaves the central model untouched, and
                    // opening with every workset closed loads less of the model.
                    opts.DetachFromCentralOption = DetachFromCentralOption.DetachAndPreserveWorksets;
                    WorksetConfiguration worksetConfig = new WorksetConfiguration(WorksetConfigurationOption.CloseAllWorksets);
                    opts.SetOpenWorksetsConfiguration(worksetConfig);
                    _logger?.Info("[SYSTEM] Workshared model detected. Detaching from central.");
                }

                opts.Audit = false;

                _logger?.Info("[SYSTEM] Opening document...");
                doc = _uiApplication.Application.OpenDocumentFile(localToOpen, opts);
                _logger?.Info("[SYSTEM] Document opened successfully.");

                // 1. PREP 3D VIEW FOR EXPORT
                View3D exportView = null;
                // The 3D view is needed only for NWC and IFC. If getting it fails, the error is
                // recorded, exportView stays null, and both of those exports are skipped without
                // advancing currentStep.
                if (config.ExportNwc || config.ExportIfc)
                {
                    try
                    {
                        exportView = GetTargetExportView(doc, model.ExportViewName, config);
                    }
                    catch (Exception ex)
                    {
                        summary.Errors.Add($"{modelName}: 3D View Error: {ex.Message}");
                        _logger?.Error("[ERROR VIEW] Failed to get/create 3D view: " + ex.Message);
                    }
                }

                // 2. EXPORT NWC
                if (config.ExportNwc && exportView != null)
                {
                    currentStep++;
                    // This name is used only for the progress label. ExportNwc derives its own
                    // base name, stripping the extension rather than adding it.
                    string nwcFileName = string.IsNullOrEmpty(model.NwcFileName) ? modelName : model.NwcFileName;
                    if (!nwcFileName.EndsWith(".nwc", StringComparison.OrdinalIgnoreCase)) nwcFileName += ".nwc";
                    if (onProgress != null)
                    {
                        onProgress(currentStep, totalSteps, "Экспорт NWC: " + nwcFileName);
                    }

                    try
                    {
                        ExportNwc(doc, model, exportView, config);
                        summary.NwcExported++;
                    }
                    catch (Exception ex)
                    {
                        summary.Errors.Add($"{modelName}: NWC Error: {ex.Message}");
                        _logger?.Error("[ERROR NWC] " + ex.Message);
                    }
                }

                // 3. EXPORT IFC
                if (config.ExportIfc && exportView != null)
                {
                    currentStep++;
                    // Label-only name, like the NWC one above. ExportIfc builds its own file name.
                    string ifcFileName = string.IsNullOrEmpty(model.IfcFileName) ? modelName : model.IfcFileName;
                    if (!ifcFileName.EndsWith(".ifc", StringComparison.OrdinalIgnoreCase)) ifcFileName += ".ifc";
                    if (onProgress != null)
                    {
                        onProgress(currentStep, totalSteps, "Экспорт IFC: " + ifcFileName);
                    }

                    try
                    {
                        ExportIfc(doc, model, exportView, config);
                        summary.IfcExported++;
                    }
                    catch (Exception ex)
                    {
                        summary.Errors.Add($"{modelName}: IFC Error: {ex.Message}");
                        _logger?.Error("[ERROR IFC] " + ex.Message);
                    }
                }

                // 4. EXPORT RVT (last: the transmit cleanup deletes views and links from the open document)
                if (config.ExportRvt)
                {
                    currentStep++;
                    string rvtFileName = modelName + ".rvt";
                    if (onProgress != null)
                    {
                        onProgress(currentStep, totalSteps, "Сохранение RVT: " + rvtFileName);
                    }

                    try
                    {
                        // Cleanup is skipped when saving as central and when no cleanup settings
                        // are supplied.
                        if (!config.SaveAsCentral && config.CleanupSettings != null)
                        {
                            PerformCleanup(doc, config.CleanupSettings, modelName);
                        }

                        ExportRvt(doc, model, config.SaveAsCentral);
                        summary.RvtExported++;

                        if (!string.IsNullOrEmpty(model.SavePath))
                        {
                            // Remembers the backup folder named after the source model inside the
                            // RVT output folder, so the finally block can delete it after the
                            // document is closed. It is set only after a successful save.
                            backupFolderToCleanup = Path.Combine(model.SavePath, Path.GetFileNameWithoutExtension(model.ModelPath) + "_backup");
                        }
                    }
                    catch (Exception ex)
                    {
                        summary.Errors.Add($"{modelName}: RVT Error: {ex.Message}");
                        _logger?.Error("[ERROR RVT] " + ex.Message);
                    }
                }
            }
            finally
            {
                _uiApplication.DialogBoxShowing -= this.DismissDialog;
                _uiApplication.Application.FailuresProcessing -= this.SwallowFailures;

                // Close(false) discards changes, so cleanup edits reach only the RVT written by
                // SaveAs, not the source file or the temp file.
                if (doc != null)
                {
                    try { doc.Close(false); } catch { }
                }

                // Runs after the document is closed, because until then the open document is the
                // temp file.
                if (createdTemp && File.Exists(tempPath))
                {
                    try { File.Delete(tempPath); } catch { }
                }

                if (backupFolderToCleanup != null && Directory.Exists(backupFolderToCleanup))
                {
                    try { Directory.Delete(backupFolderToCleanup, true); } catch { }
                }
            }
        }

        /// <summary>
        /// Exports IFC, filtered to the given view, into SavePathIfc. Options come straight from
        /// config: booleans are passed as "true" or "false" strings under the named option keys.
        /// Success needs both a true result from Document.Export and a file at the expected path;
        /// otherwise it throws, and ProcessSingleModel records an IFC error.
        /// </summary>
        private void ExportIfc(Document doc, ExportModelItem model, View3D view, BatchExportTask config)
        {
            if (string.IsNullOrEmpty(model.SavePathIfc) || view == null) throw new Exception("IFC save folder is not set.");
            // CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(model.SavePathIfc)) Directory.CreateDirectory(model.SavePathIfc);

            // Example: IfcFileName "Tower.ifc" gives the base name "Tower". An empty name falls
            // back to the source file name without its extension.
            string fileBaseName = string.IsNullOrEmpty(model.IfcFileName) ? Path.GetFileNameWithoutExtension(model.ModelPath) : model.IfcFileName;
            if (fileBaseName.EndsWith(".ifc", StringComparison.OrdinalIgnoreCase))
                fileBaseName = fileBaseName.Substring(0, fileBaseName.Length - 4);

            // The expected extension follows IfcFileType: 1 gives .ifcxml, 2 or more gives
            // .ifczip, and 0 or less gives .ifc. So base "Tower" with type 2 is checked as
            // Tower.ifczip.
            string fullFilePath = Path.Combine(model.SavePathIfc, fileBaseName + (config.IfcFileType == 1 ? ".ifcxml" : config.IfcFileType >= 2 ? ".ifczip" : ".ifc"));

            IFCExportOptions ifcOptions = new IFCExportOptions();
            ifcOptions.FilterViewId = view.Id;
            ifcOptions.FileVersion = this.ResolveIfcVersion(config.IfcVersion);
            ifcOptions.WallAndColumnSplitting = config.IfcSplitWallsColumns;
            ifcOptions.ExportBaseQuantities = config.IfcExportBaseQuantities;

            // Additional UI parameters mapped to exact Revit API Option Keys
            ifcOptions.AddOption("ExportInternalRevitPropertySets", config.IfcExportInternalRevitPropertySets ? "true" : "false");
            ifcOptions.AddOption("ExportIFCCommonPropertySets", config.IfcExportIFCCommonPropertySets ? "true" : "false");
            ifcOptions.AddOption("ExportSchedulesAsPsets", config.IfcExportSchedulesAsPsets ? "true" : "false");
            ifcOptions.AddOption("Export2DElements", config.IfcExport2DElements ? "true" : "false");
            ifcOptions.AddOption("ExportLinkedFiles", config.IfcExportLinkedFiles ? "true" : "false");
            ifcOptions.AddOption("ExportBoundingBox", config.IfcExportBoundingBox ? "true" : "false");
            ifcOptions.AddOption("ExportPartsAsBuildingElements", config.IfcExportPartsAsBuildingElements ? "true" : "false");
            ifcOptions.AddOption("UseActiveViewGeometry", config.IfcUseActiveViewGeometry ? "true" : "false");
            ifcOptions.AddOption("StoreIFCGUID", config.IfcStoreIFCGUID ? "true" : "false");
            // The space boundary level is passed through as its number, unchanged.
            ifcOptions.AddOption("SpaceBoundaries", config.IfcSpaceBoundaryLevel.ToString());
            ifcOptions.AddOption("IncludeSteelElements", config.IfcIncludeSteelElements ? "true" : "false");

            ifcOptions.AddOption("FileType", config.IfcFileType.ToString());
            ifcOptions.AddOption("ExportAllSites", config.IfcIncludeAllSites ? "true" : "false");
            ifcOptions.AddOption("ExportRoomsIn3D", config.IfcExportRoomsIn3D ? "true" : "false");
            ifcOptions.AddOption("UseSolidTexture", config.IfcAllowSolidModelMixedRepresentation ? "true" : "false");
            ifcOptions.AddOption("UseFamilyAndTypeNameForReference", config.IfcUseFamilyAndTypeNameForReference ? "true" : "false");
            ifcOptions.AddOption("Use2DRoomBoundariesForVolume", config.IfcUse2DRoomBoundariesForVolume ? "true" : "false");
            ifcOptions.AddOption("IncludeSiteElevation", config.IfcIncludeSiteElevation ? "true" : "false");
            ifcOptions.AddOption("TessellationAsTriangulation", config.IfcTessellationAsTriangulation ? "true" : "false");
            ifcOptions.AddOption("UseTypeNameOnlyForIfcEntity", config.IfcUseTypeNameOnlyForIfcEntity ? "true" : "false");
            ifcOptions.AddOption("UseVisibleRevitNameForIfcEntity", config.IfcUseVisibleRevitNameForIfcEntity ? "true" : "false");
            ifcOptions.AddOption("ExportMaterialPropertySets", config.IfcExportMaterialPropertySets ? "true" : "false");
            ifcOptions.AddOption("ExportSpecificSchedules", config.IfcExportOnlySchedulesContainingPset ? "true" : "false");

            // User override files
            ifcOptions.AddOption("ExportUserDefinedPsets", config.IfcExportUserDefinedPsets ? "true" : "false");
            // The file path option is added only when the feature is on and a path is set. With
            // the flag on and no path, only the flag is passed.
            if (config.IfcExportUserDefinedPsets && !string.IsNullOrWhiteSpace(config.IfcUserDefinedPsetsPath))
                ifcOptions.AddOption("ExportUserDefinedPsetsFileName", config.IfcUserDefinedPsetsPath);

            ifcOptions.AddOption("ExportUserDefinedParameterMapping", config.IfcExportMappingTable ? "true" : "false");
            if (config.IfcExportMappingTable && !string.IsNullOrWhiteSpace(config.IfcMappingTablePath))
                ifcOptions.AddOption("ExportUserDefinedParameterMappingFileName", config.IfcMappingTablePath);

            // Site placement
            int sitePlacementValue = 0;
            // Maps the coordinate choice to the SitePlacement number: 0 stays 0, 1 becomes 2, 2
            // becomes 3, and any other value gives 0.
            if (config.IfcCoordinateBase == 1) sitePlacementValue = 2;
            else if (config.IfcCoordinateBase == 2) sitePlacementValue = 3;
            ifcOptions.AddOption("SitePlacement", sitePlacementValue.ToString());

            _logger?.Info("\n[IFC EXPORT] Preparing to export: " + fileBaseName);

            // Document.Export with IFC options is called inside an open transaction, which the
            // Revit API requires for IFC export.
            using (Transaction tx = new Transaction(doc, "bim-helper: IFC Export"))
            {
                tx.Start();
                bool success;
                try
                {
                    success = doc.Export(model.SavePathIfc, fileBaseName, ifcOptions);
                }
                catch (Exception ex)
                {
                    _logger?.Error("[IFC EXPORT ERROR] API Exception: " + ex.Message);
                    // Rolls back before rethrowing so the using block never disposes a transaction
                    // that is still started. The original exception is kept as the inner
                    // exception.
                    if (tx.GetStatus() == TransactionStatus.Started) tx.RollBack();
                    throw new Exception($"IFC Exporter Failed: {ex.Message}", ex);
                }

                // The status is checked because only a started transaction can be committed. If
                // the commit fails, the code falls back to rollback, and the export result is
                // still judged below.
                if (tx.GetStatus() == TransactionStatus.Started)
                {
                    try { tx.Commit(); } catch { tx.RollBack(); }
                }

                // A true result with no file at the computed path, for example when the written
                // extension differs from the expected one, still counts as a failure.
                if (success && File.Exists(fullFilePath))
                    _logger?.Info("[IFC EXPORT] SUCCESS.");
                else
                    throw new Exception($"Export aborted by internal Revit process for '{fileBaseName}'.");
            }
        }

        /// <summary>
        /// Exports the given view to NWC in SavePathNwc. Unlike ExportIfc, it opens no transaction
        /// and does not check the output file: success means Document.Export returned without
        /// throwing.
        /// </summary>
        private void ExportNwc(Document doc, ExportModelItem model, View3D view, BatchExportTask config)
        {
            if (string.IsNullOrEmpty(model.SavePathNwc) || view == null) throw new Exception("NWC save folder is not set.");
            if (!Directory.Exists(model.SavePathNwc)) Directory.CreateDirectory(model.SavePathNwc);

            string fileBaseName = string.IsNullOrEmpty(model.NwcFileName) ? Path.GetFileNameWithoutExtension(model.ModelPath) : model.NwcFileName;
            // Strips a trailing .nwc so the exporter does not double the extension.
            if (fileBaseName.EndsWith(".nwc", StringComparison.OrdinalIgnoreCase))
                fileBaseName = fileBaseName.Substring(0, fileBaseName.Length - 4);

            _logger?.Info("\n[NWC EXPORT] Preparing to export: " + fileBaseName);

            // Coordinates are Shared only for the exact, case-sensitive string "Shared"; anything
            // else, including null, gives Internal. A faceting factor of zero or less falls back
            // to 1.0.
            NavisworksExportOptions navOptions = new NavisworksExportOptions
            {
                ExportScope = NavisworksExportScope.View,
                ViewId = view.Id,
                Coordinates = config.NwcCoordinates == "Shared" ? NavisworksCoordinates.Shared : NavisworksCoordinates.Internal,
                ExportElementIds = config.NwcExportElementIds,
                ConvertElementProperties = config.NwcConvertElementProperties,
                ConvertLights = config.NwcConvertLights,
                ExportUrls = config.NwcExportUrls,
                ExportLinks = config.NwcExportLinks,
                ConvertLinkedCADFormats = config.NwcConvertLinkedCADFormats,
                ExportParts = config.NwcExportParts,
                DivideFileIntoLevels = config.NwcDivideFileIntoLevels,
                ExportRoomGeometry = config.NwcExportRoomGeometry,
                ExportRoomAsAttribute = config.NwcExportRoomAsAttribute,
                FindMissingMaterials = config.NwcFindMissingMaterials,
                FacetingFactor = config.NwcFacetingFactor > 0 ? config.NwcFacetingFactor : 1.0
            };

            doc.Export(model.SavePathNwc, fileBaseName, navOptions);
            _logger?.Info("[NWC EXPORT] SUCCESS.");
        }

        /// <summary>
        /// Saves the open document as &lt;source name&gt;.rvt in SavePath, overwriting any existing
        /// file and compacting. For a workshared document, the save is forced to central whenever
        /// the document has no readable central path, whatever saveAsCentral says.
        /// </summary>
        private void ExportRvt(Document doc, ExportModelItem model, bool saveAsCentral)
        {
            if (string.IsNullOrEmpty(model.SavePath)) throw new Exception("RVT save folder is not set.");
            if (!Directory.Exists(model.SavePath)) Directory.CreateDirectory(model.SavePath);

            string savePath = Path.Combine(model.SavePath, Path.GetFileNameWithoutExtension(model.ModelPath) + ".rvt");
            _logger?.Info("\n[RVT EXPORT] Preparing to save: " + Path.GetFileName(savePath));

            SaveAsOptions saveOptions = new SaveAsOptions
            {
                OverwriteExistingFile = true,
                Compact = true
            };

            if (doc.IsWorkshared)
            {
                bool isLocalWorkshared = false;
                try
                {
                    ModelPath centralPath = doc.GetWorksharingCentralModelPath();
                    // Example: a detached document whose central path is null, or converts to an
                    // empty string, counts as local, so finalSaveAsCentral is true even when
                    // saveAsCentral is false. A read error is treated the same way.
                    isLocalWorkshared = (centralPath == null || string.IsNullOrEmpty(ModelPathUtils.ConvertModelPathToUserVisiblePath(centralPath)));
                }
                catch
                {
                    isLocalWorkshared = true;
                }

                bool finalSaveAsCentral = isLocalWorkshared || saveAsCentral;

                WorksharingSaveAsOptions wsOptions = new WorksharingSaveAsOptions
                {
                    SaveAsCentral = finalSaveAsCentral
                };
                saveOptions.SetWorksharingOptions(wsOptions);
            }

            doc.SaveAs(savePath, saveOptions);
            _logger?.Info("[RVT EXPORT] SUCCESS.");
        }

        /// <summary>
        /// Prefers a non-template 3D view whose name matches the trimmed user name
        /// case-insensitively, and returns it untouched. Otherwise, including for a null or blank
        /// name, it falls back to the generated export view, whose display settings are
        /// overwritten.
        /// </summary>
        private View3D GetTargetExportView(Document doc, string userViewName, BatchExportTask config)
        {
            string trimmedName = userViewName?.Trim();

            if (!string.IsNullOrWhiteSpace(trimmedName))
            {
                View3D existingView = new FilteredElementCollector(doc)
                    .OfClass(typeof(View3D))
                    .Cast<View3D>()
                    .FirstOrDefault(v => !v.IsTemplate && v.Name.Equals(trimmedName, StringComparison.OrdinalIgnoreCase));

                if (existingView != null)
                {
                    _logger?.Info("[VIEW] Found user view: '" + existingView.Name + "'");
                    return existingView;
                }
            }

            return CreateCleanAutoView(doc, config);
        }

        /// <summary>
        /// Reuses or creates the 3D view named AUTO_VIEW_NAME, then sets its detail level, shaded
        /// display and link visibility, all in one transaction.
        /// </summary>
        private View3D CreateCleanAutoView(Document doc, BatchExportTask config)
        {
            View3D view = new FilteredElementCollector(doc)
                .OfClass(typeof(View3D))
                .Cast<View3D>()
                .FirstOrDefault(v => v.Name.Equals(AUTO_VIEW_NAME, StringComparison.OrdinalIgnoreCase));

            using (Transaction tx = new Transaction(doc, "bim-helper: View Setup"))
            {
                tx.Start();

                if (view == null)
                {
                    // First throws when the document has no 3D view family type.
                    // ProcessSingleModel catches this as a view error.
                    ViewFamilyType vft = new FilteredElementCollector(doc)
                        .OfClass(typeof(ViewFamilyType))
                        .Cast<ViewFamilyType>()
                        .First(x => x.ViewFamily == ViewFamily.ThreeDimensional);

                    view = View3D.CreateIsometric(doc, vft.Id);
                    try { view.Name = AUTO_VIEW_NAME; } catch { }
                }

                // IfcLevelOfDetail sets the detail level for both exports: 0 gives coarse, 2 gives
                // fine, and anything else gives medium.
                ViewDetailLevel lod = ViewDetailLevel.Medium;
                if (config.IfcLevelOfDetail == 0) lod = ViewDetailLevel.Coarse;
                else if (config.IfcLevelOfDetail == 2) lod = ViewDetailLevel.Fine;

                view.DetailLevel = lod;
                view.DisplayStyle = DisplayStyle.Shading;

                // Links stay visible if either the NWC or the IFC setting includes linked files,
                // whichever format is actually exported.
                bool shouldShowLinks = config.NwcExportLinks || config.IfcExportLinkedFiles;
                ElementId linksCategoryId = new ElementId((long)BuiltInCategory.OST_RvtLinks);
                // The guard avoids an exception for a category this view cannot hide.
                if (view.CanCategoryBeHidden(linksCategoryId))
                {
                    view.SetCategoryHidden(linksCategoryId, !shouldShowLinks);
                }

                tx.Commit();
                return view;
            }
        }

        /// <summary>
        /// Deletes sheets, views by type and link types according to the settings, then adds the
        /// stamp view. Each deletion runs in its own transaction, and all of them sit inside one
        /// TransactionGroup that is committed at the end.
        /// </summary>
        private void PerformCleanup(Document doc, TransmitSettings settings, string modelTitle = null)
        {
            _logger?.Info("\n[CLEANUP] Starting database cleanup...");
            using (TransactionGroup tr = new TransactionGroup(doc, "bim-helper: Cleanup"))
            {
                tr.Start();

                // Keep lists are comma-separated names, matched case-insensitively.
                var keepPublishSets = ParseCommaSeparated(settings.KeepPublishSets);
                var keepSchedules = ParseCommaSeparated(settings.KeepSchedules);
                var keepLegends = ParseCommaSeparated(settings.KeepLegends);

                if (settings.RemoveAllSheets)
                {
                    // Sheets in any print set whose name is in KeepPublishSets are kept; every
                    // other sheet is deleted. Example: KeepPublishSets "Coord" keeps the sheets in
                    // the set "COORD" and deletes the rest.
                    var keepSheetIds = new FilteredElementCollector(doc)
                        .OfClass(typeof(ViewSheetSet))
                        .Cast<ViewSheetSet>()
                        .Where(set => keepPublishSets.Contains(set.Name))
                        .SelectMany(set => set.Views.Cast<View>().Select(v => v.Id))
                        .ToList();
                    var sheetsToDelete = new FilteredElementCollector(doc)
                        .OfClass(typeof(ViewSheet))
                        .Cast<ViewSheet>()
                        .Where(s => !keepSheetIds.Contains(s.Id))
                        .Select(s => s.Id)
                        .ToList();
                    DeleteElements(doc, sheetsToDelete);
                }

                var viewsToDelete = new List<ElementId>();
                // Templates are excluded. Sheets have their own ViewType and are not matched here,
                // so only RemoveAllSheets above removes them. Schedules and legends listed by name
                // are spared. The list is built before any deletion.
                foreach (View v in new FilteredElementCollector(doc).OfClass(typeof(View)).Cast<View>().Where(v => !v.IsTemplate).ToList())
                {
                    bool shouldDelete = false;
                    if (settings.Remove3DViews && v.ViewType == ViewType.ThreeD) shouldDelete = true;
                    if (settings.RemoveDetailViews && v.ViewType == ViewType.Detail) shouldDelete = true;
                    if (settings.RemoveRenderings && v.ViewType == ViewType.Rendering) shouldDelete = true;
                    if (settings.RemoveSchedules && v.ViewType == ViewType.Schedule && !keepSchedules.Contains(v.Name)) shouldDelete = true;
                    if (settings.RemoveColumnSchedules && v.ViewType == ViewType.ColumnSchedule) shouldDelete = true;
                    if (settings.RemoveLegends && v.ViewType == ViewType.Legend && !keepLegends.Contains(v.Name)) shouldDelete = true;
                    if (settings.RemoveWalkthroughs && v.ViewType == ViewType.Walkthrough) shouldDelete = true;
                    if (settings.RemoveAreaPlans && v.ViewType == ViewType.AreaPlan) shouldDelete = true;
                    if (settings.RemoveStructuralPlans && v.ViewType == ViewType.EngineeringPlan) shouldDelete = true;
                    if (settings.RemoveCeilingPlans && v.ViewType == ViewType.CeilingPlan) shouldDelete = true;
                    if (settings.RemoveFloorPlans && v.ViewType == ViewType.FloorPlan) shouldDelete = true;
                    if (settings.RemoveSections && v.ViewType == ViewType.Section) shouldDelete = true;
                    if (settings.RemoveElevations && v.ViewType == ViewType.Elevation) shouldDelete = true;
                    if (settings.RemoveDraftingViews && v.ViewType == ViewType.DraftingView) shouldDelete = true;

                    if (shouldDelete) viewsToDelete.Add(v.Id);
                }

                if (viewsToDelete.Any()) DeleteElements(doc, viewsToDelete);

                if (settings.RemoveRevitLinks)
                {
                    // Every Revit link type is deleted; the keep lists do not apply to links.
                    var links = new FilteredElementCollector(doc).OfClass(typeof(RevitLinkType)).Select(e => e.Id).ToList();
                    DeleteElements(doc, links);
                }

                if (settings.RemoveCadLinks)
                {
                    var cads = new FilteredElementCollector(doc).OfClass(typeof(CADLinkType)).Select(e => e.Id).ToList();
                    DeleteElements(doc, cads);
                }

                // Runs after all deletions so the view rules, such as RemoveDraftingViews, cannot
                // remove the new stamp view.
                CreateStampView(doc, modelTitle);
                tr.Commit();
                _logger?.Info("[CLEANUP] Completed.");
            }
        }

        /// <summary>
        /// Deletes the ids one at a time inside a single transaction, so a failure on one id is
        /// ignored and the rest are still deleted. The null check skips elements already removed
        /// together with something deleted earlier in the list.
        /// </summary>
        private void DeleteElements(Document doc, List<ElementId> ids)
        {
            using (Transaction tx = new Transaction(doc, "bim-helper: delete"))
            {
                tx.Start();
                foreach (var id in ids)
                {
                    try { if (doc.GetElement(id) != null) doc.Delete(id); } catch { }
                }
                tx.Commit();
            }
        }

        /// <summary>
        /// Example: " A, b ,,C" gives {"A", "b", "C"}. Empty entries are dropped before trimming,
        /// and null or blank input gives an empty case-insensitive set.
        /// </summary>
        private HashSet<string> ParseCommaSeparated(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            return new HashSet<string>(value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()), StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Answers every dialog shown while a model is processed with result code 1, so prompts do
        /// not stall the batch. If the override fails, the dialog is left as it is.
        /// </summary>
        private void DismissDialog(object sender, Autodesk.Revit.UI.Events.DialogBoxShowingEventArgs e)
        {
            try { e.OverrideResult(1); } catch { }
        }

        /// <summary>
        /// Removes every warning-level message from the current failure set and lets processing
        /// continue. Errors are left in place for Revit's normal handling.
        /// </summary>
        private void SwallowFailures(object sender, Autodesk.Revit.DB.Events.FailuresProcessingEventArgs e)
        {
            var fa = e.GetFailuresAccessor();
            var msgs = fa.GetFailureMessages();
            foreach (var m in msgs)
            {
                if (m.GetSeverity() == FailureSeverity.Warning)
                {
                    fa.DeleteWarning(m);
                }
            }
            e.SetProcessingResult(FailureProcessingResult.Continue);
        }

        /// <summary>
        /// Works on the file on disk before it is opened. For each Revit link reference it keeps
        /// the saved path and path type but marks the link not to load, then writes the data back
        /// flagged as transmitted. Other reference types, such as CAD links, are left as they were,
        /// and a file without transmission data is not changed.
        /// </summary>
        private void UnloadRevitLinksHard(ModelPath modelPath)
        {
            TransmissionData td = TransmissionData.ReadTransmissionData(modelPath);
            if (td == null) return;
            ICollection<ElementId> refIds = td.GetAllExternalFileReferenceIds();
            foreach (ElementId id in refIds)
            {
                ExternalFileReference reference = td.GetLastSavedReferenceData(id);
                if (reference.ExternalFileReferenceType == ExternalFileReferenceType.RevitLink)
                {
                    td.SetDesiredReferenceData(id, reference.GetPath(), reference.PathType, false);
                }
            }
            td.IsTransmitted = true;
            TransmissionData.WriteTransmissionData(modelPath, td);
        }

        /// <summary>
        /// Exact, case-sensitive match: only "IFC4" selects IFC4. Anything else, including null,
        /// gives IFC2x3 CV2.
        /// </summary>
        private IFCVersion ResolveIfcVersion(string version)
        {
            if (version == "IFC4") return IFCVersion.IFC4;
            return IFCVersion.IFC2x3CV2;
        }
    }
}
