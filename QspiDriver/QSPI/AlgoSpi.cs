/*
 * Defines a driver for one serial NOR flash device that plugs into the FPGA framework through
 * IDriverV2. Its settings live in private fields behind public properties. Init turns the adapter
 * and part-name strings into lists and builds one "Main Flash" region. It also copies timing,
 * voltage and option values into a single settings object and hands that object and the SPI API to
 * every operation it creates; all operations except the power steps also get the shared
 * configuration register array. Validate checks the job's memory ranges against the erase choice
 * and sets the program-enabled flag from them. DriverId and CreateAlgoFileName derive identifiers
 * from the device, version, type and flavor numbers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using qSpiApi;
using DataIO.Viper.DriverInterface.Driver;
using AlgoFoundation;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Logger;
using DataIO.Viper.Fpga;
using QSPI.ConfigurationOperations;
using QSPI.StdOperations;

namespace QSPI
{
    /// <summary>
    /// The class is marked serializable, with DeviceManufacturer included for XML, so its settings
    /// can be written out and read back. The runtime lists and operation objects further down carry
    /// [XmlIgnore] and are left out of XML serialization.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(DeviceManufacturer))]
    [DefaultDevice("DefaultDevice")]
    [DefaultManufacturer("Northwind Programming Systems", "NWP", 112)]
    public class qSpiAlgo : fpgaApiFramework, IDriverV2
    {
        /// <summary>
        /// One logger is shared by every instance of the class; Init, Validate, Put and the
        /// program-flag accessors write to it.
        /// </summary>
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
        private bool _blanckCheck = false;
        /// <summary>
        /// Type version, version, flavor and device id are the four numbers packed into DriverId
        /// and printed into the file name from CreateAlgoFileName, so changing any of them changes
        /// both identifiers.
        /// </summary>
        private uint _algoTypeVersion = 150;
        private uint _version = 1;
        private uint _algoFlavor = 0;
        private uint _deviceId = 44849;
        private DeviceManufacturer _manufacturer = AlgoFoundation.ManufacturerList.Cypress;
        private string _deviceMenuName = "S25FL256S-NF-00";
        private string _devicePackage = "WSON8";
        private uint _adapterId = 120104;
        /// <summary>
        /// Init parses this string with CreateAdapterListFromAdapterString; an entry must be
        /// exactly six digits with no spaces, or it is dropped.
        /// </summary>
        private string _adapterListString = "120104,320104";

        private string _name = "Serial NOR Flash Memory";

        /// <summary>
        /// Init splits this on commas to fill PartNames; entries are not trimmed.
        /// </summary>
        private string _partNamesString = "S25FL256S-NF-00";
        private string _keywords = "SERIAL FLASH";
        private string _memorySize = "32MByte";
        private string _driverFeature = " Requires Min. F/W ver. 1.5.0.22 / Main Array and QUAD Bit mode support; Programming OTP Address Space and Blank Check Operations are not Supported / Build Date: 05/31/2018 04:43:16 PM";

        /// <summary>
        /// Bytes per page; together with the page count below it sizes the Main Flash region: 256 ×
        /// 131072 = 33,554,432 bytes, which equals _mainArrayCapacity (2 × 16 × 1024 × 1024).
        /// </summary>
        private long _pageSize = 256;
        private long _mainArrayCapacity = (2 * 16 * 1024 * 1024);
        private long _calculatedNumMainArrayPages = 131072; //128k pages
        private long _otpPageSize = 32; //This is the page size that IS returned in the reads for OTP data
        private long _otpArrayCapacity = 1024; //We are reporting 1K.. But there are only 32 pages of 32bytes each - which is actually only 1K, with 66 bytes of OTP Array override
        private long _calculatedNumOtpArrayPages = 32; //this is the 32 pages.. the other one is the array capacity
        /// <summary>
        /// Clock, voltages and timeouts reach the operations only through the settings object,
        /// which Init fills once.
        /// </summary>
        private ClockFrequency _clockSpeed = ClockFrequency.ClockSpeed12_50MHz;
        private int _dataWidth = 4;
        private DataXferMode _dataMode = DataXferMode.StandardSPI;
        private VoltageLevel _vccVoltage = VoltageLevel.Volt3_3; //This is the setting for VCCA                     
        private VoltageLevel _vccPrgVoltage = VoltageLevel.Volt3_3; //This is the setting for VCCD                     
        private VoltageLevel _ioVoltage = VoltageLevel.Volt3_3;    //This is the setting for VCCIO                     
        
        private long _initTimeoutMs = 2000;   //Time to wait for initialization complete                       
        private long _busyTimeoutMs = 2000;  //Time to wait for the "Busy" flag to clear
        /// <summary>
        /// 460000 ms is the same span as the 460 s in _chipEraseTimeoutSeconds, which is the value
        /// Init hands to the operations as EraseTimeoutS.
        /// </summary>
        private long _eraseTimeoutMs = 460000; //Time to wait for Erase operations complete
        private long _pageProgrammingTimeoutUs = 1300; //Page Programming time included in whole programming, so overlap
        private long _writeRegisterTimeoutMs = 2000; //Used for Configuration Register Updates
        private long _sectorEeraseTimeoutMs = 2600; //Used for Sector Erase operations - per Datasheet - Max is 2.6sec?
        private long _chipEraseTimeoutSeconds = 460; //Used for Chip Erase Only operations

        //Extended Silicon ID = RDID (Read ID Codes) returns the CFI Data...
        private byte[] _siliconSignature = new byte[] {
            //VERIFIED by Hardware= Manufacturer (OK)
            0x01,
            //VERIFIED by Hardware= Interface (OK)
            0x02,
            //VERIFIED by Hardware= Bytes in Device ID (OK)
            0x19,
            //VERIFIED by Hardware= Address bytes Needed (NO LONGER USED?) (OK)
            0x00 
        };

        //VERIFIED by Hardware= Blank State  (OK)
        private byte _blankState = 0xff;
        private byte _numberOfChipSelectPins = 1;  //current driver implementation does not allow a second CS selection

        private string[] _pinsUsedInContinuityTesting = new string[]
        {
          "CLK",
          "DATA0",
          "DATA1",
          "DATA2",
          "DATA3",
        };
        /// <summary>
        /// Text returned as-is by FootNotes, with CRLF line breaks; nothing in this class parses
        /// it.
        /// </summary>
        private string _footNotes = "Blank Check Operations not supported for this version of algorithm\r\n"
                                        +"Enable 'Erase Operation' when programming non-Blank Devices to avoid programming errors\r\n\r\n"
                                        +"Security features supported for this version of algorithm\r\n"
                                        +"   - Status Register bits to control protection against program or erase of a contiguous range of sectors.\r\n"
                                        +"   - Hardware and software control options\r\n\r\n"
                                        +"Security features Not supported for this version of algorithm\r\n"
                                        +"   - One Time Program (OTP) array of 1024 bytes\r\n"
                                        +"   - Block Protection:\r\n"
                                        +"   - Advanced Sector Protection (ASP)\r\n"
                                        +"   - Individual sector protection controlled by boot code or password\r\n\r\n\r\n";

        //the driver is Supported.. Not Released..
        private DriverReleaseStatus _releaseStatus = DriverReleaseStatus.Supported;
        /// <summary>
        /// Passed to the MemoryRegion constructor in Init as its last argument, next to the
        /// 256-byte device page size.
        /// </summary>
        private long LinuxPageSize = 4096; //for LFM testing mainly
        /// <summary>
        /// Backs ErrorOutOnEID_MisCompare, which Init copies into the settings object.
        /// </summary>
        private bool _Exit_on_EID_Error = true;
        /// <summary>
        /// Setting PerformEraseOperation keeps this in step with _eraseSelectionOp.
        /// IsEraseOperationEnabled can also write it directly, so the last writer decides its
        /// value.
        /// </summary>
        private bool _EraseOpEnabledStatus = false;
        /// <summary>
        /// Starts at Selection_Required, so Validate rejects a job with error 103 until the user
        /// picks Enabled or Disabled.
        /// </summary>
        private EraseSelection _eraseSelectionOp = EraseSelection.Selection_Required;
        private DriverFamilyFlag _deFamilyFlag = DriverFamilyFlag.Alliance;
        /// <summary>
        /// The single Main Flash region; Init creates it and adds it to MemoryRegions, so it is
        /// null before Init runs.
        /// </summary>
        public MemoryRegion User;
        private ulong _driverId;

        /// <summary>
        /// Created in the constructor and initialised at the start of Init; the same field value is
        /// passed to every operation Init builds except PowerUp and PowerDown.
        /// </summary>
        public ConfigurationDataArray _configRegisters;

        private long _tempValue;

        /// <summary>
        /// Init copies this value into the settings object, so a change made after Init does not
        /// reach the operations through that object.
        /// </summary>
        [Configurable("Fail Operations if Silicon Signature (Electronic ID Check) Error", ConfigurationAccess.ReadWrite, "Fail device operations if device fails Electronic ID Check")]
        public bool ErrorOutOnEID_MisCompare
        {
            get
            {
                return _Exit_on_EID_Error;
            }
            set
            {
                _Exit_on_EID_Error = value;
            }
        }

        /// <summary>
        /// An object-typed property whose only role is its Configurable attribute with the
        /// Separator presentation; its value is not read here.
        /// </summary>
        [Configurable("", ConfigurationAccess.ReadWrite, "", ConfigurationPresentation.Separator)]
        public object RestSeparator1 { get; set; }

        /// <summary>
        /// Plain accessor over the erase flag; Init copies its value into the settings object at
        /// the time Init runs.
        /// </summary>
        public bool IsEraseOperationEnabled
        {
            get
            {
                return _EraseOpEnabledStatus;
            }
            set
            {
                _EraseOpEnabledStatus = value;
            }
        }
        
        // Erase Operation selection within GUI
        public enum EraseSelection
        {
            [Description("Erase Operation Disabled")]
            Erase_Disabled = 0,
            [Description("Erase Operation Enabled")]
            Erase_Enabled = 1,
            /// <summary>
            /// The starting value of _eraseSelectionOp; Validate reports error 103 and stops while
            /// this is selected.
            /// </summary>
            [Description("Erase Operation must be set to either Enabled or Disabled state")]
            Selection_Required = 2,
        }
        /// <summary>
        /// integer value 0; Erase Operations Disabled
        /// integer value 1; Erase Operations Enabled
        /// integer value 2; Selection Required - Erase Operation Must be Set to Enabled or Disabled
        /// </summary>
        [Configurable("Erase Operation",
                      ConfigurationAccess.ReadWrite,
                      "Erase Operation must be set according to job processing Requirements. Erase Operation is Required for re-programming a non-blank device")
        ]

        public EraseSelection PerformEraseOperation
        {
            get
            {
                // Reading the selection sets the erase flag to true when the choice is
                // Erase_Enabled. Reading never clears the flag, so for the other choices it keeps
                // whatever was last stored.
                if (_eraseSelectionOp == EraseSelection.Erase_Enabled)
                    _EraseOpEnabledStatus = true;

                return _eraseSelectionOp;
            }
            set
            {
                _eraseSelectionOp = value;

                // Setting the selection drives the flag both ways: true only for Erase_Enabled,
                // false for Erase_Disabled and Selection_Required.
                if (_eraseSelectionOp == EraseSelection.Erase_Enabled)
                    _EraseOpEnabledStatus = true;
                else
                    _EraseOpEnabledStatus = false;
            }
        }

        [Configurable("", ConfigurationAccess.ReadWrite, "", ConfigurationPresentation.Separator)]
        public object RestSeparator2 { get; set; }

        /// <summary>
        /// Creates empty operation and region lists so Init can append to them; MemoryRanges is
        /// left unassigned and must be supplied before Validate reads its Count.
        /// </summary>
        public qSpiAlgo()
        {            
            PreRegionOperations = new List<IRun>();
            PostRegionOperations = new List<IRun>();

            MemoryRegions = new List<IMemoryRegion>();

            AlgoVersioning = new AlgoVersioning();
            AlgoPerformance = new AlgoPerformance();

            _configRegisters = new ConfigurationDataArray();

            // Field initializers have already run, so the property holds the five-name list and
            // becomes the filter; the twelve-name list is used only if that array is null.
            if (PinsUsedInContinuityTesting != null)
            {
                PinResourceFilter = PinsUsedInContinuityTesting;
            }
            else
            {
                PinResourceFilter = new[]
                {                     
                    "CLK", "CMD", "DATA0", "DATA1", "DATA2", "DATA3", "DATA4", "DATA5", "DATA6", "DATA7", "EX1", "EX2"
                };
            }
        }

        /// <summary>
        /// Each call appends to the region and operation lists and nothing clears them, so a second
        /// call adds a second Main Flash region and a second copy of every operation.
        /// </summary>
        public void Init()
        {
            _configRegisters.Init();
            // With the default string "120104,320104" this yields two adapter ids.
            AdapterIds = CreateAdapterListFromAdapterString(_adapterListString);
            PartNames = CreatePartNamesListFromPartNamesString(_partNamesString);
            
            // The region holds NumMainArrayPages pages of PageSize bytes from address 0x0: 131072
            // × 256 = 33,554,432 bytes with the defaults.
            User = new MemoryRegion("Main Flash", NumMainArrayPages, PageSize, 0x0, BlankState, LinuxPageSize);

            MemoryRegions.Add(User);

            // One settings instance is shared by all operations below. Its values are copied from
            // the properties at this moment, so property changes made later, such as Validate
            // setting the program flag, do not update it. The last three flags start false here.
            var stdSpiAlgorithmSettings = new stdSpiAlgorithmSettings
            {
                ClockSpeed = ClockSpeed,
                InitTimeoutMs = InitTimeoutMs,
                BusyTimeoutMs = BusyTimeoutMs,
                EraseTimeoutS = _chipEraseTimeoutSeconds,
                WriteRegisterTimeoutMs = WriteRegisterTimeoutMs,
                ChipId = ChipId,
                BlankState = BlankState,
                DutId = DutId,
                VccVoltage = VccVoltage,
                IoVoltage = IoVoltage,
                PageSize = PageSize,                
                IsEraseOperationEnabled = IsEraseOperationEnabled,
                IsProgramOperationEnabled = IsProgramOperationEnabled,
                ErrorOutOnEID_MisCompare = ErrorOutOnEID_MisCompare,
                NumMainArrayPages = NumMainArrayPages,
                MainArrayProcessingCompleted = false,
                QuadModeOperationsEnabled =  false,
                IsFailed_CheckWorkAroundFlag = false
            };
            Logger.Info(" qSpiAlgo.Init() - IsProgramOperationEnabled: {0}", IsProgramOperationEnabled);
            //Pre-Region Operations
            PreRegionOperations.Add(new InitOperation(SpiApi, stdSpiAlgorithmSettings, _configRegisters));
            // The pre-region list keeps insertion order: initialization first, then the status and
            // configuration feature steps, then the pre-region program and verify steps, with
            // erase last.
            PreRegionOperations.Add(new SRWDSpecialFeatureOperation(SpiApi, stdSpiAlgorithmSettings, _configRegisters));
            PreRegionOperations.Add(new BP2_to_BP0SpecialFeatureOperation(SpiApi, stdSpiAlgorithmSettings, _configRegisters));
            PreRegionOperations.Add(new LC1_LC0SpecialFeatureOperation(SpiApi, stdSpiAlgorithmSettings, _configRegisters));
            PreRegionOperations.Add(new QuadModeSpecialFeatureOperation(SpiApi, stdSpiAlgorithmSettings, _configRegisters));
            PreRegionOperations.Add(new PreRegionProgramOperation(SpiApi, stdSpiAlgorithmSettings, _configRegisters));
            PreRegionOperations.Add(new PreRegionSfVerifyOnlyWorkAroundOperation(SpiApi, stdSpiAlgorithmSettings, _configRegisters));
            PreRegionOperations.Add(new EraseOperation(SpiApi, stdSpiAlgorithmSettings, _configRegisters));
            // The power steps receive only the SPI API and the settings, not the configuration
            // register array.
            PowerUp = new PowerUpOperation(SpiApi, stdSpiAlgorithmSettings);
            PowerDown = new PowerDownOperation(SpiApi, stdSpiAlgorithmSettings);
            
            //Memory Region Operations
            User.Operations.Add(new WriteOperation(SpiApi, stdSpiAlgorithmSettings, _configRegisters));
            // Write, read and verify are appended at positions 0, 1 and 2; Validate treats enabled
            // operation indexes 0, 1 and 2 as program, read and verify.
            User.Operations.Add(new ReadOperation(SpiApi, stdSpiAlgorithmSettings, _configRegisters));
            User.Operations.Add(new VerifyOperation(SpiApi, stdSpiAlgorithmSettings, _configRegisters));

            // Post-region steps run on the same shared settings and register array as the
            // pre-region steps.
            PostRegionOperations.Add(new PostProcessOperation(SpiApi, stdSpiAlgorithmSettings, _configRegisters));
            PostRegionOperations.Add(new PostRegionProgVerifyOperation(SpiApi, stdSpiAlgorithmSettings, _configRegisters));
        }

        /// <summary>
        /// Returns true when the job must not run. Missing erase choice (103), erase with a read
        /// range (104) and erase with no program range (105) return true at once. Errors 102 and
        /// 106 make the result true but let checking go on. Warning 90 is added without changing
        /// the result.
        /// </summary>
        public bool Validate(ref Collection<DriverValidationError> errors)
        {
            var IsAnyProgAlgSettingEnabled = false;
            // The program flag is cleared first, so it ends up true only if some range enables
            // program further down.
            _defaultProgEnabledFlag = false;  //set Default to disabled
            bool HasError = false;

            Logger.Info(String.Format(" qSpiAlgo.Validate() - NOTE: At start of Algorithm Validation checks IsProgramOperationEnabled was set to: {0}", IsProgramOperationEnabled));

            Logger.Info(String.Format(" qSpiAlgo.Validate() - Starting Algorithm Validation checks, Error status is: {0}",HasError));

            //Check for proper memory regions
            foreach (var memoryRegion in MemoryRegions.Where(memoryRegion => memoryRegion.Name != "Main Flash"))
            {
                // One error 102 is added per region not named Main Flash; checking continues after
                // it.
                errors.Add(new DriverValidationError(102, "Main Flash"));
                HasError = true;
            }

            //Check for Erase Operation Selections
            if (PerformEraseOperation == EraseSelection.Selection_Required)
            {
                // This return comes before any range is examined, so IsProgramOperationEnabled
                // stays false after this path.
                errors.Add(new DriverValidationError(103, "Erase Selection must be set to either Enabled or Disabled state"));
                return true;                
            }

            // Position of the current range in rangeOperationFlags, advanced once per range in the
            // loop below.
            var rangeIndex = 0;

            //sets the byte to the performed operations: program = 1, Verify = 2, Read = 4.
            var rangeOperationFlags = new byte[MemoryRanges.Count + 1];

            for (int i = 0; i < MemoryRanges.Count; i++)
            {
                rangeOperationFlags[i] = 0; //init the array to 0;
            }

            Logger.Info(" qSpiAlgo.Validate() - Number of MemoryRanges: {0}",MemoryRanges.Count);
            Logger.Info(" __ ");
            
            // Each range gets a bit mask: program 0x1, verify 0x2, read 0x4.
            foreach (var memoryRange in MemoryRanges)
            {
                Logger.Info(" qSpiAlgo.Validate() - Evaluating Operations for Range to be processed in Region #{0}",memoryRange.MemoryRegionIndex);
                // Index 0 sets 0x1, index 2 sets 0x2 and index 1 sets 0x4; a repeated index only
                // sets the same bit again.
                foreach (var operationIndex in memoryRange.EnabledOperationIndexes)
                {
                    //Options ::: { PROGRAM = 0; READ = 1; VERIFY = 2 };
                    if (operationIndex == 0)
                        rangeOperationFlags[rangeIndex] = (byte)(rangeOperationFlags[rangeIndex] | 0x1);
                    if (operationIndex == 2)
                        rangeOperationFlags[rangeIndex] = (byte)(rangeOperationFlags[rangeIndex] | 0x2);
                    if (operationIndex == 1)
                        rangeOperationFlags[rangeIndex] = (byte)(rangeOperationFlags[rangeIndex] | 0x4);
                };
                //Log for textual representation of process setting.
                var displayedTxt = "";
                // For example, program plus verify is 1 | 2 = 3 and read plus verify is 4 | 2 = 6.
                // Read plus program (5) and no operation (0) fall to the default text. The text is
                // only logged.
                switch (rangeOperationFlags[rangeIndex]) 
                {
                        case 1:
                            displayedTxt = "Program Only Operation - Error in Operation Settings";
                            break;
                        case 2:
                            displayedTxt = "Verify Only Operation";
                            break;
                        case 3:
                            displayedTxt = "Program + Verify Operation";
                            break;
                        case 4:
                            displayedTxt = "Read Operation";
                            break;
                        case 6:
                            displayedTxt = "Read + Verify Operation";
                            break;
                        case 7:
                            displayedTxt = "Read + Program + Verify Operation - Illegal Operation";
                            break;
                        default:
                            displayedTxt = "Unknown Operation Settings";
                            break;                }

                Logger.Info(" qSpiAlgo.Validate() - Range#{0} Process Setting: {1} ", rangeIndex, rangeOperationFlags[rangeIndex]);
                Logger.Info(" qSpiAlgo.Validate() - Range#{0} Process Setting: {1} ", rangeIndex, displayedTxt);

                rangeIndex++;
                Logger.Info(" __ ");
            }

            //Check Program Enabled
            bool memoryRangeProgramEnabled = false;
            // Any range with the program bit sets all three flags, so one programming range is
            // enough to mark the whole job as programming.
            for (int i=0; i<MemoryRanges.Count;i++)
            {
                if ((rangeOperationFlags[i] & 0x1) == 0x1)
                {
                    memoryRangeProgramEnabled = true;
                    _defaultProgEnabledFlag=true;
                    IsAnyProgAlgSettingEnabled = true;
                }
            }

            if (PerformEraseOperation == EraseSelection.Erase_Enabled)
            {
                //Check Read Enabled
                bool memoryRangeReadEnabled = false;
                for (int i = 0; i < MemoryRanges.Count; i++)
                {
                    // A single range with the read bit blocks erase, even when other ranges
                    // program.
                    if ((rangeOperationFlags[i] & 0x4) == 0x4)
                        memoryRangeReadEnabled = true;
                }
                if (memoryRangeReadEnabled)
                {
                    errors.Add(new DriverValidationError(104, "Erase Operation cannot be Enabled for a Read/Load Operation"));
                    return true;//due to error on settings - evaluation stops
                }

                // Erase is enabled, but no range programs; the job stops with error 105.
                if (!memoryRangeProgramEnabled) //Prog NOT Enabled - but Erase is.. Possible configuration delcaration error.. 
                {
                    errors.Add(new DriverValidationError(105, "Erase Operation is enabled on Non-Program Enabled Memory Region(s)"));
                    return true;//due to error on settings - evaluation stops
                }
            }

            // Added only when some range programs and erase is explicitly Disabled; it does not
            // set HasError, so the result stays false if nothing else failed.
            if (IsAnyProgAlgSettingEnabled && PerformEraseOperation == EraseSelection.Erase_Disabled)
            {
                errors.Add(new DriverValidationError(90, "WARNING: Erase Operation was NOT Enabled!    Re-programming a Non-Blank Device can result in Program / Verify Errors!"));
            }

            // they HAVE to verify something, if they are programming it.
            if (IsAnyProgAlgSettingEnabled)
            {
                // Once any range programs, each range without the verify bit adds its own error
                // 106; ranges with masks 3 and 1 give one error 106, for the second range.
                for (int i = 0; i < MemoryRanges.Count; i++)
                {
                    if ((rangeOperationFlags[i] & 0x2) != 0x2)
                    {
                        errors.Add(new DriverValidationError(106, "Verify Operation is Required to be Enabled for Programming Operations"));
                        HasError = true;
                    }
                }
            }
            
            Logger.Info(String.Format(" qSpiAlgo.Validate() - NOTE: At completion of Algorithm Validation checks IsProgramOperationEnabled was set to: {0}", IsProgramOperationEnabled));

            // False here means only warnings, or nothing, were added.
            return HasError;
        
        }

        /// <summary>
        /// Returns false and adds no errors; it is virtual so a derived driver can supply its own
        /// checks.
        /// </summary>
        public virtual bool Test(ref Collection<DriverValidationError> errors)
        {
            return false;

        }

        [Configurable(ConfigurationAccess.Hidden)]
        public uint AlgoTypeVersion
        {
            get { return _algoTypeVersion; }
            set { _algoTypeVersion = value; }
        }

        [Configurable(ConfigurationAccess.Hidden)]
        public uint Version
        {
            get { return _version; }
            set { _version = value; }
        }

        [Configurable(ConfigurationAccess.Hidden)]
        public uint AlgoFlavor
        {
            get { return _algoFlavor; }
            set { _algoFlavor = value; }
        }


        [Configurable(ConfigurationAccess.Hidden)]
        public ulong DriverId
        {
            // The fields are packed as DeviceId at bit 40, Version at bit 32, AlgoTypeVersion at
            // bit 20 and AlgoFlavor at bit 8. With Version 1, type 150 and flavor 0 the low part
            // is 2^32 + 150 × 2^20 = 4,294,967,296 + 157,286,400 = 4,452,253,696, plus DeviceId ×
            // 2^40. The parts are added, not masked, so a type above 4095, a version above 255 or
            // a flavor above 4095 carries into the next field.
            get { return DeviceId * (ulong)Math.Pow(2, 40) + Version * (ulong)Math.Pow(2, 32) + AlgoTypeVersion * (ulong)Math.Pow(2, 20) + AlgoFlavor * (ulong)Math.Pow(2, 8); }
            set { _driverId = value; }
        }

        [Configurable(ConfigurationAccess.Hidden)]
        public uint DeviceId
        {
            get { return _deviceId; }
            set { _deviceId = value; }
        }

        /// <summary>
        /// Its ManufacturerIdentifier becomes one field of the file name built by
        /// CreateAlgoFileName.
        /// </summary>
        [Configurable("Device Manufacturer:", ConfigurationAccess.Developer, "Semiconductor Vendor", ConfigurationPresentation.DropDown)]
        public DeviceManufacturer Manufacturer
        {
            get { return _manufacturer; }
            set { _manufacturer = value; }
        }

        /// <summary>
        /// Device menu name and package both appear in the file name, where any hyphen becomes an
        /// underscore.
        /// </summary>
        [Configurable(ConfigurationAccess.Hidden)]
        public string DeviceMenuName
        {
            get { return _deviceMenuName; }
            set { _deviceMenuName = value; }
        }

        [Configurable(ConfigurationAccess.Hidden)]
        public string DevicePackage
        {
            get { return _devicePackage; }
            set { _devicePackage = value; }
        }


        [Configurable(ConfigurationAccess.Hidden)]
        public uint AdapterId
        {
            get { return _adapterId; }
            set { _adapterId = value; }
        }

        [Configurable(ConfigurationAccess.Hidden)]
        public string Name
        {
            // Name and Keywords fall back to an empty string, so callers never get null from them.
            get { return _name ?? String.Empty; }
            set { _name = value; }
        }

        [Configurable(ConfigurationAccess.Hidden)]
        public string Keywords
        {
            get { return _keywords ?? String.Empty; }
            set { _keywords = value; }
        }

        [Configurable(ConfigurationAccess.Hidden)]
        public string MemorySize
        {
            get { return _memorySize; }
            set { _memorySize = value; }
        }

        [Configurable(ConfigurationAccess.Hidden)]
        public string DriverFeature
        {
            get { return _driverFeature; }
            set { _driverFeature = value; }
        }

        public string FootNotes
        {
            get { return _footNotes; }
            set { _footNotes = value; }
        }

        /// <summary>
        /// Read only by Init, so changing it after Init leaves PartNames as it was.
        /// </summary>
        [Configurable("Part Names String:", ConfigurationAccess.Developer, "Create a comma separated string with all the available part names")]
        public string PartNamesString
        {
            get { return _partNamesString; }
            set { _partNamesString = value; }
        }

        [XmlIgnore]
        public List<string> PartNames { get; set; }


        /// <summary>
        /// Used both as the region's page size and as the settings object's PageSize.
        /// </summary>
        public long PageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }

        // We have calculated the setting for this.. But it should be configurable, as not all devices the correct number can be determined jsut by the Capacity.
        // Keep both - and display the value calulated.
        [Configurable(ConfigurationAccess.Hidden)]
        public long MainArrayCapacity
        {
            get { return _mainArrayCapacity; }
            set { _mainArrayCapacity = value; }
        }

        //The Regions are Configurable.. the pages are fixed
        //Pages start at 0 and go to max defined here + 1.!
        [Configurable(ConfigurationAccess.Hidden)]
        public long NumMainArrayPages
        {
            // Returns _calculatedNumMainArrayPages, which is 131072 by default, while it is
            // non-zero.
            get { return (_calculatedNumMainArrayPages != 0) ? _calculatedNumMainArrayPages : _pageSize; }
            set { _tempValue = value; }
        }

        /// <summary>
        /// This is the page size that IS returned in the readbacks of the OTP data in the OTP Data area
        /// </summary>
        [Configurable(ConfigurationAccess.Hidden)]
        public long OtpArrayPageSize
        {
            get { return _otpPageSize; }
            set { _otpPageSize = value; }
        }

        /// <summary>
        /// The Fixed "Actual" Size of the OTP - Which is out there somewhere due to configuration.
        /// This number reports 1K... but we know legitmately there are only 32 32-byte pages.
        /// and a 34th 32byte page with 34 bytes of OTP Data.. which is only accessed on an "override condition".
        /// </summary>
        [Configurable(ConfigurationAccess.Hidden)]
        public long OtpArrayCapacity
        {
            get { return _otpArrayCapacity; }
            set { _otpArrayCapacity = value; }
        }

        [Configurable(ConfigurationAccess.Hidden)]
        public long NumOtpArrayPages
        {
            // Returns 32 by default; the setter writes the same field, so setting 0 makes the
            // getter return _otpPageSize instead.
            get { return (_calculatedNumOtpArrayPages != 0) ? _calculatedNumOtpArrayPages : _otpPageSize; }
            set { _calculatedNumOtpArrayPages = value; }
        }

        [Configurable(ConfigurationAccess.Hidden)]
        public ClockFrequency ClockSpeed
        {
            get { return _clockSpeed; }
            set { _clockSpeed = value; }
        }

        //ADDED especially for the v150 algo - this capability was NOT available in prior algos..
        [Configurable(ConfigurationAccess.Hidden)]
        public int DataWidth
        {
            get { return _dataWidth; }
            set { _dataWidth = value; }
        }

        [Configurable(ConfigurationAccess.Hidden)]
        public DataXferMode DataMode
        {
            get { return _dataMode; }
            set { _dataMode = value; }
        }

        [Configurable(ConfigurationAccess.Hidden)]
        public VoltageLevel VccVoltage
        {
            get { return _vccVoltage; }
            set { _vccVoltage = value; }
        }

        [Configurable(ConfigurationAccess.Hidden)]
        public VoltageLevel VccPrgVoltage
        {
            get { return _vccPrgVoltage; }
            set { _vccPrgVoltage = value; }
        }

        [Configurable(ConfigurationAccess.Hidden)]
        public VoltageLevel IoVoltage
        {
            get { return _ioVoltage; }
            set { _ioVoltage = value; }
        }

        [Configurable(ConfigurationAccess.Hidden)]
        public long InitTimeoutMs
        {
            get { return _initTimeoutMs; }
            set { _initTimeoutMs = value; }
        }

        [Configurable(ConfigurationAccess.Hidden)]
        public long BusyTimeoutMs
        {
            get { return _busyTimeoutMs; }
            set { _busyTimeoutMs = value; }
        }


        [Configurable(ConfigurationAccess.Hidden)]
        public long EraseTimeoutMs
        {
            get { return _eraseTimeoutMs; }
            set { _eraseTimeoutMs = value; }
        }

        [Configurable(ConfigurationAccess.Hidden)]
        public long PageProgrammingTimeoutUs
        {
            get { return _pageProgrammingTimeoutUs; }
            set { _pageProgrammingTimeoutUs = value; }
        }

        [Configurable(ConfigurationAccess.Hidden)]
        public long WriteRegisterTimeoutMs
        {
            get { return _writeRegisterTimeoutMs; }
            set { _writeRegisterTimeoutMs = value; }
        }

        [Configurable(ConfigurationAccess.Hidden)]
        public long SectorEeraseTimeoutMs
        {
            get { return _sectorEeraseTimeoutMs; }
            set { _sectorEeraseTimeoutMs = value; }
        }

        [Configurable(ConfigurationAccess.Hidden)]
        public long ChipEraseTimeoutSeconds
        {
            get { return _chipEraseTimeoutSeconds; }
            set { _chipEraseTimeoutSeconds = value; }
        }

        public byte[] ChipId
        {
            // The signature array is handed to the settings object as ChipId in Init. Arrays are
            // references, so editing these bytes later also changes what the settings object
            // holds, while assigning a new array does not.
            get { return _siliconSignature; }
            set { _siliconSignature = value; }
        }

        [Configurable(ConfigurationAccess.Hidden)]
        public byte BlankState
        {
            // Init passes this value to both the Main Flash region and the settings object.
            get { return _blankState; }
            set { _blankState = value; }
        }

        [Configurable(ConfigurationAccess.Hidden)]
        public byte NumberOfChipSelectPins
        {
            get { return _numberOfChipSelectPins; }
            set { _numberOfChipSelectPins = value; }
        }

        [Configurable("Adapter List String:", ConfigurationAccess.Developer, "Create a comma separated string with all the available adapters")]
        public string AdapterListString
        {
            // Parsed into AdapterIds only inside Init.
            get { return _adapterListString; }
            set { _adapterListString = value; }
        }

        public string[] PinsUsedInContinuityTesting
        {
            // Read once in the constructor; assigning a new array afterwards leaves
            // PinResourceFilter pointing at the earlier one.
            get { return _pinsUsedInContinuityTesting; }
            set { _pinsUsedInContinuityTesting = value; }
        }

        /// <summary>
        /// Backing flag for IsProgramOperationEnabled: false until set, cleared at the start of
        /// Validate and set there when any range programs.
        /// </summary>
        private bool _defaultProgEnabledFlag;

        [Configurable("Program Operation Enabled", ConfigurationAccess.Hidden, "Programming Operation Enabled flag")]

        public bool IsProgramOperationEnabled
        {
            get
            {
                // Each read is logged; the value is whatever the setter or Validate stored last.
                if(!_defaultProgEnabledFlag)
                {
                    _defaultProgEnabledFlag = false;  //set to default-disable
                }

                Logger.Info(" qSpiAlgo.IsProgramOperationEnabled.get: {0}", _defaultProgEnabledFlag);
                return _defaultProgEnabledFlag;
            }

            set
            {
                // Setting the flag after Init does not reach the settings object, which took its
                // copy in Init.
                _defaultProgEnabledFlag = value;
                Logger.Info(" qSpiAlgo.IsProgramOperationEnabled.set: {0}", _defaultProgEnabledFlag);

            }
        }   



        [Configurable(ConfigurationAccess.Hidden)]
        public bool BlanckCheck
        {
            get { return _blanckCheck; }
            set { _blanckCheck = value; }
        }

        [Configurable(ConfigurationAccess.Hidden)]
        public DriverReleaseStatus ReleaseStatus
        {
            get { return _releaseStatus; }
            set { _releaseStatus = value; }
        }

        [Configurable(ConfigurationAccess.Hidden)]
        public DriverFamilyFlag FamilyFlag
        {
            get { return _deFamilyFlag; }
            set { _deFamilyFlag = value; }
        }

        [XmlIgnore]
        public bool IsInitialized { get; set; }

        [XmlIgnore]
        public IDriverVersioning AlgoVersioning { get; set; }

        [XmlIgnore]
        public IDriverPerformance AlgoPerformance { get; set; }

        [XmlIgnore]
        public IRun PowerUp { get; set; }

        /// <summary>
        /// Init fills these lists; [XmlIgnore] keeps these runtime objects out of XML
        /// serialization.
        /// </summary>
        [XmlIgnore]
        public IList<IRun> PreRegionOperations { get; set; }  //very abstract level

        [XmlIgnore]
        public IList<IMemoryRegion> MemoryRegions { get; set; }  // very abstract level

        /// <summary>
        /// Not created by this class; Validate iterates it and reads its Count, so it must be
        /// assigned first.
        /// </summary>
        [XmlIgnore]
        public IList<MemoryRange> MemoryRanges { get; set; }  //medium level

        [XmlIgnore]
        public IList<IRun> PostRegionOperations { get; set; } // very abstract level

        [XmlIgnore]
        public IRun PowerDown { get; set; }

        /// <summary>
        /// Filled by Init from AdapterListString.
        /// </summary>
        [XmlIgnore]
        public List<uint> AdapterIds { get; set; }

        /// <summary>
        /// Gets and puts data to the Algo
        /// </summary>
        /// <param name="dat"></param>
        /// <returns></returns>
        public byte[] GetData(byte[] dat)
        {
            // Every call throws NotSupportedException, and PutData and Get below do the same.
            throw new NotSupportedException();
        }

        public byte[] PutData(byte[] dat)
        {
            throw new NotSupportedException();
        }

        public string Get(string msg)
        {
            throw new NotSupportedException();
        }

        public List<IPinResource> ContinuityPins
        {
            get
            {
                // A new list is built on every read from six fixed names in the order CLK, CMD,
                // DATA0 to DATA3. List.Find returns null when no resource has the name, so a
                // missing pin shows up as a null entry instead of being skipped.
                List<IPinResource> pins = new List<IPinResource>();

                pins.Add(InterposerPinResources.Find(p => (p.PinName == "CLK")));
                pins.Add(InterposerPinResources.Find(p => (p.PinName == "CMD")));
                pins.Add(InterposerPinResources.Find(p => (p.PinName == "DATA0")));
                pins.Add(InterposerPinResources.Find(p => (p.PinName == "DATA1")));
                pins.Add(InterposerPinResources.Find(p => (p.PinName == "DATA2")));
                pins.Add(InterposerPinResources.Find(p => (p.PinName == "DATA3")));
                return pins;
            }
        }

        public string CreateAlgoFileName()
        {
            string algoName;
            // Flavor 0 leaves out the F field. For example, DeviceId 5, type 150, version 1, menu
            // name "AB-12" and package "P8" give "L5_T150_V1_<manufacturer id>_AB_12_P8.algpkg". A
            // flavor of 3 inserts "_F3" after the version.
            if (AlgoFlavor == 0)
            {
                algoName = string.Format("L{0}_T{1}_V{2}_{3}_{4}_{5}.algpkg", DeviceId, AlgoTypeVersion, Version, Manufacturer.ManufacturerIdentifier, DeviceMenuName, DevicePackage);
            }
            else
            {
                algoName = string.Format("L{0}_T{1}_V{2}_F{3}_{4}_{5}_{6}.algpkg", DeviceId, AlgoTypeVersion, Version, AlgoFlavor, Manufacturer.ManufacturerIdentifier, DeviceMenuName, DevicePackage);
            }

            // algo filenames cannot have '-' character. remove '-' when creating algo filename.
            algoName = algoName.Replace("-", "_");

            return algoName;
        }

        public List<uint> CreateAdapterListFromAdapterString(string adapterListString)
        {
            string[] adapters = new string[0];

            // Null or empty input leaves the array empty, so the result is an empty list.
            if (!string.IsNullOrEmpty(adapterListString))
            {
                adapters = adapterListString.Split(',');
            }

            List<uint> uAdapters = new List<uint>();
            int count = adapters.Length;
            for (int i = 0; i < count; i++)
            {
                // An entry is kept only if it has exactly six characters, all digits.
                // "123456,12345, 123456" gives just 123456: the second entry is too short and the
                // third has a leading space. Duplicates are not removed.
                if ((adapters[i].Length == 6) && adapters[i].All(char.IsDigit))
                {
                    uint uAdapter = Convert.ToUInt32(adapters[i], 10);
                    uAdapters.Add(uAdapter);
                }
            }

            return uAdapters;
        }


        public List<string> CreatePartNamesListFromPartNamesString(string partNamesString)
        {
            string[] partNamesStringArray = new string[0];

            // The string is split on commas with no trimming or de-duplication; empty entries
            // stay, so "A,,B" gives three names, one of them empty.
            if (!string.IsNullOrEmpty(partNamesString))
            {
                partNamesStringArray = partNamesString.Split(',');
            }

            List<string> partNames = new List<string>();
            int count = partNamesStringArray.Length;
            for (int i = 0; i < count; i++)
            {
                partNames.Add(partNamesStringArray[i]);
            }

            return partNames;
        }

        public string Put(string cmd)
        {
            Logger.Info("Dut {0}: qSpiAlgo.Put(string cmd) is called with: '{1}'", DutId, cmd);

            string resp = "unknown command";
            // Only the exact, case-sensitive commands "algo_read" and "algo_lfm" get "ok".
            // Anything else, including null, returns "unknown command".
            if (cmd == "algo_read" || cmd == "algo_lfm")
            {
                resp = "ok";
            }

            return resp;
        }

    }
}
