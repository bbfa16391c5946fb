/*
 * Holds one named project's export profile as bindable properties: the models to process, which
 * formats (RVT, NWC, IFC) to produce, their many options, cleanup settings and Telegram details.
 * Every setter stores into a private backing field and then calls OnPropertyChanged, which picks
 * up the caller's member name, so a view bound to the profile refreshes the matching control. Some
 * setters skip the event when the value is unchanged, while others raise it on every assignment.
 * RvtAsCentral and RvtForTransmit turn each other off, so at most one of them is true after any
 * assignment. CleanupSettings is created on first read, so its getter never yields null.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;

namespace prileren.Core.Models
{
    public class ProjectProfile : INotifyPropertyChanged
    {
        /// <summary>
        /// Null until a name is assigned, because no default is set here.
        /// </summary>
        private string _name;
        private bool _isRenaming;
        /// <summary>
        /// A new profile loads links and exports RVT by default, while NWC and IFC export start
        /// off.
        /// </summary>
        private bool _loadLinks = true;
        private bool _exportRvt = true;
        private bool _exportNwc;
        private bool _exportIfc;

        // Revit options
        private bool _rvtAsCentral = true;
        private bool _rvtForTransmit;

        // NWC export options
        private string _nwcCoordinates = "Shared";
        private bool _nwcExportElementIds = true;
        private bool _nwcConvertElementProperties = true;
        /// <summary>
        /// Default 1.0; the setter applies no range check, so any double, including zero or a
        /// negative number, is stored.
        /// </summary>
        private double _nwcFacetingFactor = 1.0;
        private bool _nwcDivideFileIntoLevels = true;
        private bool _nwcFindMissingMaterials = true;
        private bool _nwcExportLinks;
        private bool _nwcExportParts;
        private bool _nwcExportRoomGeometry;
        private bool _nwcExportRoomAsAttribute;
        private bool _nwcConvertLinkedCADFormats;
        private bool _nwcExportUrls;
        private bool _nwcConvertLights;

        // IFC options
        private string _ifcVersion = "IFC2x3";
        private bool _ifcSplitWallsColumns;
        /// <summary>
        /// Of the IFC flags, only base quantities, steel elements and common property sets start
        /// true.
        /// </summary>
        private bool _ifcExportBaseQuantities = true;
        private bool _ifcIncludeSteelElements = true;
        private int _ifcSpaceBoundaryLevel;
        private bool _ifcExportInternalRevitPropertySets;
        private bool _ifcExportIFCCommonPropertySets = true;
        private bool _ifcExportSchedulesAsPsets;
        private bool _ifcExport2DElements;
        private bool _ifcExportLinkedFiles;
        private bool _ifcExportBoundingBox;
        /// <summary>
        /// Integer-coded choices: level of detail starts at 1 and the others at 0, and the setters
        /// store any int without checking its range.
        /// </summary>
        private int _ifcLevelOfDetail = 1;
        private int _ifcCoordinateBase;
        private bool _ifcUseActiveViewGeometry;
        private bool _ifcExportPartsAsBuildingElements;
        private bool _ifcStoreIFCGUID;
        private int _ifcFileType;
        private bool _ifcIncludeAllSites;
        private bool _ifcExportRoomsIn3D;
        private bool _ifcAllowSolidModelMixedRepresentation;
        private bool _ifcUseFamilyAndTypeNameForReference;
        private bool _ifcUse2DRoomBoundariesForVolume;
        private bool _ifcIncludeSiteElevation;
        private bool _ifcTessellationAsTriangulation;
        private bool _ifcUseTypeNameOnlyForIfcEntity;
        private bool _ifcUseVisibleRevitNameForIfcEntity;
        private bool _ifcExportMaterialPropertySets;
        private bool _ifcExportOnlySchedulesContainingPset;
        private bool _ifcExportUserDefinedPsets;
        /// <summary>
        /// Both paths start as empty strings rather than null, though their setters accept null.
        /// </summary>
        private string _ifcUserDefinedPsetsPath = "";
        private bool _ifcExportMappingTable;
        private string _ifcMappingTablePath = "";

        /// <summary>
        /// Raises PropertyChanged on every assignment, even one with the same value, because it has
        /// no equality guard.
        /// </summary>
        public string Name
        {
            get => _name;
            set { _name = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Notifies only on a real change, so assigning the current value raises nothing.
        /// </summary>
        public bool IsRenaming
        {
            get => _isRenaming;
            set { if (_isRenaming != value) { _isRenaming = value; OnPropertyChanged(); } }
        }

        /// <summary>
        /// The collection raises its own events for adds and removes, but replacing the whole
        /// collection through this auto-property raises no PropertyChanged, so a binding to Models
        /// is not told of the swap.
        /// </summary>
        public ObservableCollection<ExportModelItem> Models { get; set; } = new ObservableCollection<ExportModelItem>();

        public bool LoadLinks
        {
            get => _loadLinks;
            set
            {
                // The early return on an unchanged value stops the event from firing needlessly;
                // ExportRvt, ExportNwc, ExportIfc and the three Telegram setters use the same
                // pattern.
                if (_loadLinks == value) return;
                _loadLinks = value;
                OnPropertyChanged();
            }
        }

        public bool ExportRvt
        {
            get => _exportRvt;
            set
            {
                if (_exportRvt == value) return;
                _exportRvt = value;
                OnPropertyChanged();
            }
        }

        public bool ExportNwc
        {
            get => _exportNwc;
            set
            {
                if (_exportNwc == value) return;
                _exportNwc = value;
                OnPropertyChanged();
            }
        }

        public bool ExportIfc
        {
            get => _exportIfc;
            set
            {
                if (_exportIfc == value) return;
                _exportIfc = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Mutually exclusive with RvtForTransmit. Example: with RvtForTransmit true, setting
        /// RvtAsCentral = true stores true, notifies "RvtAsCentral", then sets RvtForTransmit =
        /// false, which notifies "RvtForTransmit" and, being false, leaves RvtAsCentral alone.
        /// Setting either one to false never turns the other on, so both can end up false.
        /// </summary>
        public bool RvtAsCentral
        {
            get => _rvtAsCentral;
            set
            {
                if (_rvtAsCentral == value) return;
                _rvtAsCentral = value;
                OnPropertyChanged();
                // Runs after this property's own notification, so listeners see RvtAsCentral
                // become true before RvtForTransmit drops to false.
                if (_rvtAsCentral) RvtForTransmit = false;
            }
        }

        /// <summary>
        /// Mirror of RvtAsCentral: turning transmit on clears central, and the RvtForTransmit event
        /// is raised before the RvtAsCentral one.
        /// </summary>
        public bool RvtForTransmit
        {
            get => _rvtForTransmit;
            set
            {
                if (_rvtForTransmit == value) return;
                _rvtForTransmit = value;
                OnPropertyChanged();
                if (_rvtForTransmit) RvtAsCentral = false;
            }
        }

        /// <summary>
        /// Created lazily: the first read, or any read after null was assigned, stores and returns
        /// a new TransmitSettings with every flag false and every Keep string null, so callers
        /// never get null back.
        /// </summary>
        public TransmitSettings CleanupSettings
        {
            get => _cleanupSettings ?? (_cleanupSettings = new TransmitSettings());
            // Has no equality guard and notifies even when given the same instance.
            set { _cleanupSettings = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// From here through IfcMappingTablePath every setter is unguarded: it stores the value and
        /// raises PropertyChanged on each assignment, the same value included.
        /// </summary>
        public string NwcCoordinates
        {
            get => _nwcCoordinates;
            set { _nwcCoordinates = value; OnPropertyChanged(); }
        }

        public bool NwcExportElementIds
        {
            get => _nwcExportElementIds;
            set { _nwcExportElementIds = value; OnPropertyChanged(); }
        }

        public bool NwcConvertElementProperties
        {
            get => _nwcConvertElementProperties;
            set { _nwcConvertElementProperties = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// No clamping: whatever double arrives is stored and reported.
        /// </summary>
        public double NwcFacetingFactor
        {
            get => _nwcFacetingFactor;
            set { _nwcFacetingFactor = value; OnPropertyChanged(); }
        }

        public bool NwcDivideFileIntoLevels
        {
            get => _nwcDivideFileIntoLevels;
            set { _nwcDivideFileIntoLevels = value; OnPropertyChanged(); }
        }

        public bool NwcFindMissingMaterials
        {
            get => _nwcFindMissingMaterials;
            set { _nwcFindMissingMaterials = value; OnPropertyChanged(); }
        }

        public bool NwcExportLinks
        {
            get => _nwcExportLinks;
            set { _nwcExportLinks = value; OnPropertyChanged(); }
        }

        public bool NwcExportParts
        {
            get => _nwcExportParts;
            set { _nwcExportParts = value; OnPropertyChanged(); }
        }

        public bool NwcExportRoomGeometry
        {
            get => _nwcExportRoomGeometry;
            set { _nwcExportRoomGeometry = value; OnPropertyChanged(); }
        }

        public bool NwcExportRoomAsAttribute
        {
            get => _nwcExportRoomAsAttribute;
            set { _nwcExportRoomAsAttribute = value; OnPropertyChanged(); }
        }

        public bool NwcConvertLinkedCADFormats
        {
            get => _nwcConvertLinkedCADFormats;
            set { _nwcConvertLinkedCADFormats = value; OnPropertyChanged(); }
        }

        public bool NwcExportUrls
        {
            get => _nwcExportUrls;
            set { _nwcExportUrls = value; OnPropertyChanged(); }
        }

        public bool NwcConvertLights
        {
            get => _nwcConvertLights;
            set { _nwcConvertLights = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Any string is accepted, including null or a schema name the exporter may not know.
        /// </summary>
        public string IfcVersion
        {
            get => _ifcVersion;
            set { _ifcVersion = value; OnPropertyChanged(); }
        }

        public bool IfcSplitWallsColumns
        {
            get => _ifcSplitWallsColumns;
            set { _ifcSplitWallsColumns = value; OnPropertyChanged(); }
        }

        public bool IfcExportBaseQuantities
        {
            get => _ifcExportBaseQuantities;
            set { _ifcExportBaseQuantities = value; OnPropertyChanged(); }
        }

        public bool IfcIncludeSteelElements
        {
            get => _ifcIncludeSteelElements;
            set { _ifcIncludeSteelElements = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Stored as given, with no bounds check.
        /// </summary>
        public int IfcSpaceBoundaryLevel
        {
            get => _ifcSpaceBoundaryLevel;
            set { _ifcSpaceBoundaryLevel = value; OnPropertyChanged(); }
        }

        public bool IfcExportInternalRevitPropertySets
        {
            get => _ifcExportInternalRevitPropertySets;
            set { _ifcExportInternalRevitPropertySets = value; OnPropertyChanged(); }
        }

        public bool IfcExportIFCCommonPropertySets
        {
            get => _ifcExportIFCCommonPropertySets;
            set { _ifcExportIFCCommonPropertySets = value; OnPropertyChanged(); }
        }

        public bool IfcExportSchedulesAsPsets
        {
            get => _ifcExportSchedulesAsPsets;
            set { _ifcExportSchedulesAsPsets = value; OnPropertyChanged(); }
        }

        public bool IfcExport2DElements
        {
            get => _ifcExport2DElements;
            set { _ifcExport2DElements = value; OnPropertyChanged(); }
        }

        public bool IfcExportLinkedFiles
        {
            get => _ifcExportLinkedFiles;
            set { _ifcExportLinkedFiles = value; OnPropertyChanged(); }
        }

        public bool IfcExportBoundingBox
        {
            get => _ifcExportBoundingBox;
            set { _ifcExportBoundingBox = value; OnPropertyChanged(); }
        }

        public int IfcCoordinateBase
        {
            get => _ifcCoordinateBase;
            set { _ifcCoordinateBase = value; OnPropertyChanged(); }
        }

        public int IfcLevelOfDetail
        {
            get => _ifcLevelOfDetail;
            set { _ifcLevelOfDetail = value; OnPropertyChanged(); }
        }

        public bool IfcUseActiveViewGeometry
        {
            get => _ifcUseActiveViewGeometry;
            set { _ifcUseActiveViewGeometry = value; OnPropertyChanged(); }
        }

        public bool IfcExportPartsAsBuildingElements
        {
            get => _ifcExportPartsAsBuildingElements;
            set { _ifcExportPartsAsBuildingElements = value; OnPropertyChanged(); }
        }

        public bool IfcStoreIFCGUID
        {
            get => _ifcStoreIFCGUID;
            set { _ifcStoreIFCGUID = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Like IfcLevelOfDetail and IfcCoordinateBase, an int stored without validation; it starts
        /// at 0.
        /// </summary>
        public int IfcFileType
        {
            get => _ifcFileType;
            set { _ifcFileType = value; OnPropertyChanged(); }
        }

        public bool IfcIncludeAllSites
        {
            get => _ifcIncludeAllSites;
            set { _ifcIncludeAllSites = value; OnPropertyChanged(); }
        }

        public bool IfcExportRoomsIn3D
        {
            get => _ifcExportRoomsIn3D;
            set { _ifcExportRoomsIn3D = value; OnPropertyChanged(); }
        }

        public bool IfcAllowSolidModelMixedRepresentation
        {
            get => _ifcAllowSolidModelMixedRepresentation;
            set { _ifcAllowSolidModelMixedRepresentation = value; OnPropertyChanged(); }
        }

        public bool IfcUseFamilyAndTypeNameForReference
        {
            get => _ifcUseFamilyAndTypeNameForReference;
            set { _ifcUseFamilyAndTypeNameForReference = value; OnPropertyChanged(); }
        }

        public bool IfcUse2DRoomBoundariesForVolume
        {
            get => _ifcUse2DRoomBoundariesForVolume;
            set { _ifcUse2DRoomBoundariesForVolume = value; OnPropertyChanged(); }
        }

        public bool IfcIncludeSiteElevation
        {
            get => _ifcIncludeSiteElevation;
            set { _ifcIncludeSiteElevation = value; OnPropertyChanged(); }
        }

        public bool IfcTessellationAsTriangulation
        {
            get => _ifcTessellationAsTriangulation;
            set { _ifcTessellationAsTriangulation = value; OnPropertyChanged(); }
        }

        public bool IfcUseTypeNameOnlyForIfcEntity
        {
            get => _ifcUseTypeNameOnlyForIfcEntity;
            set { _ifcUseTypeNameOnlyForIfcEntity = value; OnPropertyChanged(); }
        }

        public bool IfcUseVisibleRevitNameForIfcEntity
        {
            get => _ifcUseVisibleRevitNameForIfcEntity;
            set { _ifcUseVisibleRevitNameForIfcEntity = value; OnPropertyChanged(); }
        }

        public bool IfcExportMaterialPropertySets
        {
            get => _ifcExportMaterialPropertySets;
            set { _ifcExportMaterialPropertySets = value; OnPropertyChanged(); }
        }

        public bool IfcExportOnlySchedulesContainingPset
        {
            get => _ifcExportOnlySchedulesContainingPset;
            set { _ifcExportOnlySchedulesContainingPset = value; OnPropertyChanged(); }
        }

        public bool IfcExportUserDefinedPsets
        {
            get => _ifcExportUserDefinedPsets;
            set { _ifcExportUserDefinedPsets = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Paired with IfcExportUserDefinedPsets, but nothing here requires a path when that flag
        /// is true; the same holds for IfcMappingTablePath and IfcExportMappingTable.
        /// </summary>
        public string IfcUserDefinedPsetsPath
        {
            get => _ifcUserDefinedPsetsPath;
            set { _ifcUserDefinedPsetsPath = value; OnPropertyChanged(); }
        }

        public bool IfcExportMappingTable
        {
            get => _ifcExportMappingTable;
            set { _ifcExportMappingTable = value; OnPropertyChanged(); }
        }

        public string IfcMappingTablePath
        {
            get => _ifcMappingTablePath;
            set { _ifcMappingTablePath = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// These backing fields come after the properties that use them; field order has no effect
        /// in C#, so _cleanupSettings still serves CleanupSettings above.
        /// </summary>
        private bool _useTelegram;
        private string _telegramToken;
        private string _telegramChatId;
        private TransmitSettings _cleanupSettings;

        /// <summary>
        /// Independent of TelegramToken and TelegramChatId: nothing here checks that both are set
        /// when this is true.
        /// </summary>
        public bool UseTelegram
        {
            get => _useTelegram;
            set
            {
                if (_useTelegram == value) return;
                _useTelegram = value;
                OnPropertyChanged();
            }
        }

        public string TelegramToken
        {
            get => _telegramToken;
            set
            {
                // Strings are compared by value, so assigning an equal string raises no event.
                if (_telegramToken == value) return;
                _telegramToken = value;
                OnPropertyChanged();
            }
        }

        public string TelegramChatId
        {
            get => _telegramChatId;
            set
            {
                if (_telegramChatId == value) return;
                _telegramChatId = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raised through OnPropertyChanged after each stored change; it is null while nothing has
        /// subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so each setter reports itself
        /// without a string literal, and the null-conditional invoke makes a call with no
        /// subscribers do nothing. A change through RvtAsCentral's setter that clears
        /// RvtForTransmit produces two events, one for each property.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
