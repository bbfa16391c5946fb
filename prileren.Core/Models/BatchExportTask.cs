/*
 * Carries every setting one batch export run needs, as plain auto-properties: the models, which
 * formats to write, the RVT, NWC and IFC options, cleanup settings, frequency and Telegram
 * details. No property raises change notifications or validates its input. Its option names and
 * defaults largely track ProjectProfile's, but CleanupSettings starts null here and every integer
 * IFC option starts at 0.
 */
using System.Collections.Generic;
using prileren.Core.Settings;

namespace prileren.Core.Models
{
    public class BatchExportTask
    {
        // Telegram
        public string TelegramToken { get; set; }
        public string TelegramChatId { get; set; }

        // Lists
        public List<ExportModelItem> Models { get; set; } = new List<ExportModelItem>();

        // Toggles (booleans)
        public bool ExportRvt { get; set; }
        public bool ExportNwc { get; set; }
        public bool ExportIfc { get; set; }
        public TaskFrequency Frequency { get; set; }
        public bool CloseRevitAfterFinish { get; set; } = true;
        /// <summary>
        /// Has no initializer, so it stays null until assigned and readers must handle null, unlike
        /// ProjectProfile.CleanupSettings, whose getter creates an instance on demand.
        /// </summary>
        public TransmitSettings CleanupSettings { get; set; }

        // NWC options
        public bool NwcExportLinks { get; set; }
        public bool NwcExportParts { get; set; }
        public bool NwcExportRoomGeometry { get; set; }
        public bool NwcExportRoomAsAttribute { get; set; }
        public bool NwcConvertLinkedCADFormats { get; set; }
        public bool NwcExportUrls { get; set; }
        public bool NwcConvertLights { get; set; }

        // IFC options
        public bool IfcSplitWallsColumns { get; set; }
        public bool IfcExportBaseQuantities { get; set; }
        public bool IfcIncludeSteelElements { get; set; }
        /// <summary>
        /// The int-coded IFC choices (space boundary level, level of detail, coordinate base, file
        /// type) all default to 0 here, whereas ProjectProfile starts level of detail at 1.
        /// </summary>
        public int IfcSpaceBoundaryLevel { get; set; }
        public bool IfcExportInternalRevitPropertySets { get; set; }
        public bool IfcExportIFCCommonPropertySets { get; set; }
        public bool IfcExportSchedulesAsPsets { get; set; }
        public bool IfcExport2DElements { get; set; }
        public bool IfcExportLinkedFiles { get; set; }
        public bool IfcExportBoundingBox { get; set; }
        public int IfcLevelOfDetail { get; set; }
        public int IfcCoordinateBase { get; set; }
        public bool IfcExportPartsAsBuildingElements { get; set; }
        public bool IfcUseActiveViewGeometry { get; set; }
        public bool IfcStoreIFCGUID { get; set; }
        public int IfcFileType { get; set; }
        public bool IfcIncludeAllSites { get; set; }
        public bool IfcExportRoomsIn3D { get; set; }
        public bool IfcAllowSolidModelMixedRepresentation { get; set; }
        public bool IfcUseFamilyAndTypeNameForReference { get; set; }
        public bool IfcUse2DRoomBoundariesForVolume { get; set; }
        public bool IfcIncludeSiteElevation { get; set; }
        public bool IfcTessellationAsTriangulation { get; set; }
        public bool IfcUseTypeNameOnlyForIfcEntity { get; set; }
        public bool IfcUseVisibleRevitNameForIfcEntity { get; set; }
        public bool IfcExportMaterialPropertySets { get; set; }
        public bool IfcExportOnlySchedulesContainingPset { get; set; }
        public bool IfcExportUserDefinedPsets { get; set; }
        public string IfcUserDefinedPsetsPath { get; set; }
        public bool IfcExportMappingTable { get; set; }
        public string IfcMappingTablePath { get; set; }

        // Revit
        public bool SaveAsCentral { get; set; } = true;
        public bool LoadLinks { get; set; } = true;

        // NWC specific
        public string NwcCoordinates { get; set; } = "Shared";
        public bool NwcExportElementIds { get; set; } = true;
        public bool NwcConvertElementProperties { get; set; } = true;
        /// <summary>
        /// Defaults to 1.0, matching ProjectProfile, and has no range check.
        /// </summary>
        public double NwcFacetingFactor { get; set; } = 1.0;
        public bool NwcDivideFileIntoLevels { get; set; } = true;
        public bool NwcFindMissingMaterials { get; set; } = true;

        // IFC specific
        public string IfcVersion { get; set; } = "IFC2x3";
    }
}
