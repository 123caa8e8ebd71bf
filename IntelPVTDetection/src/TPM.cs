/*
 * Detects which trusted platform module the machine has (a discrete 1.2 chip, a discrete 2.0 chip,
 * an integrated PTT module, or none) and answers the validation tool's TPM queries, each exposed
 * as a property tagged with a Pvt path. A lazily created singleton does all detection once, in its
 * constructor. It reads the vendor ID register over MMIO, probes the ACPI TCPA and TPM2 tables,
 * checks which driver library answers, and then fixes the module type from those cached flags.
 * Each query property branches on that type and first calls CheckBasicTpm12Setup or
 * CheckBasicTpm20Setup, which throw a TestFailureException naming the first missing prerequisite.
 * Queries on the 1.2 path read through TpmInfo, while 2.0 and PTT queries read through Tpm20Info.
 * Library errors are rewrapped as TestFailureException so the tool can report why a check could
 * not run.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Resources;
using Microsoft.Practices.EnterpriseLibrary.Logging;

using TpmLib;
using TpmLib.TpmObjModel;
using Intel.PVT.Detection.TpmModel;

namespace Intel.PVT.Detection
{
    // ReSharper disable InconsistentNaming
    public class TPM
    {
        /// <summary>
        /// Lock object guarding the first creation of the singleton. It is assigned in the static
        /// constructor, so it exists before any caller can reach Instance.
        /// </summary>
        private static readonly object syncRoot;
        /// <summary>
        /// The one shared instance. It stays null until the first Instance read; after that, every
        /// detection result cached in its fields lasts for the rest of the process.
        /// </summary>
        private static TPM _instance;

        /// <summary>
        /// True when the masked vendor ID is anything other than 0xFFFF. It is set once in
        /// SetHwVendorId and read by SetTpmType, both setup checks and TpmDetectedAndEnabledInBios,
        /// so it must be set before any of them run.
        /// </summary>
        private bool _hwVendorIdDetected;
        /// <summary>
        /// Holds only the low 16 bits of the 32-bit register read, e.g. a raw read of 0x12345678 is
        /// stored as 0x5678, and an all-ones read as 0xFFFF.
        /// </summary>
        private ulong _hwVendorId;

        /// <summary>
        /// True only when the first entry returned for the ACPI "TCPA" table has non-zero length.
        /// Any exception while fetching it, including an empty result array, leaves this false.
        /// </summary>
        private bool _acpiTcpaTableDetected;

        /// <summary>
        /// Same test for the "TPM2" table. Besides feeding SetTpmType, it decides which driver
        /// library SetDriverLibLoaded probes, so SetAcpiTablesDetected must run before that method.
        /// </summary>
        private bool _acpiTpm2TableDetected;
        /// <summary>
        /// At most one of these two driver flags is ever true. SetDriverLibLoaded probes only the
        /// 2.0 library when the TPM2 table exists and only the 1.2 library otherwise. The setup
        /// checks compare the pair to tell a query on the wrong path from a missing driver.
        /// </summary>
        private bool _tpm1DriverLibLoaded;
        private bool _tpm2DriverLibLoaded;

        // ReSharper disable InconsistentNaming
        private const int MIN_TPM_SPECREV = 103;
        /// <summary>
        /// Value the masked vendor ID takes when no device answers the register read: a read of
        /// 0xFFFFFFFF masks to 0xFFFF and clears _hwVendorIdDetected.
        /// </summary>
        private const int TPM_CONST_HW_DID_NOT_PRESENT = 0xFFFF;
        /// <summary>
        /// The AUX2, AUX3 and SGX values below are passed as index arguments to the 1.2 library's
        /// GetAuxIndex and GetSgxIndex by AuxIndexSize, Aux2IndexValid, Aux3IndexValid,
        /// Aux2Or3IndexSize and SGXIndexValid.
        /// </summary>
        public const uint NVINDEX_LCP_DEF = 0x50000001; // aka PS Policy
        public const uint NVINDEX_TXT_AUX2 = 0x50000002;
        public const uint NVINDEX_TXT_AUX3 = 0x50000003;
        public const uint NVINDEX_SGX = 0x50000004;
        public const uint REGOFFSET_FDOC = 0x0b0;
        public const uint REGOFFSET_FDOD = 0x0b4;
        private const ulong REGOFFSET_TPM_DECODE_AREA = 0xFED40000;
        private const uint REGOFFSET_TPM_DID_VID_0 = 0xF00;
        private const uint TPM_REG_MASK_VID = 0x0000FFFF;
        /// <summary>
        /// 0x7 &lt;&lt; 16 is 0x00070000, i.e. bits 16 through 18. IsPttEnabled reports PTT only
        /// when all three are set at once.
        /// </summary>
        private const int BITS_18_TO_16_ALL_SET_MASK = 0x7 << 16;
        private const ulong REGOFFSET_TXT_STS_FTIF = 0xFED30800;
        /// <summary>
        /// Masks applied after shifting the status register right by 16. A field of 1 (BIT_0_SET)
        /// is reported as LPC, and a field of 5, binary 101 (BIT_TWO_AND_ZERO_SET), is reported as
        /// SPI by TpmBusType.
        /// </summary>
        private const int FIRST_THREE_BITS_SET_MASK = 0x7;
        private const int BIT_0_SET = 1;
        private const int BIT_TWO_AND_ZERO_SET = 0x5;

        /// <summary>
        /// Module type chosen by SetTpmType. TpmBusType prints these member names through
        /// Enum.GetName, so renaming a member changes the text the tool reports.
        /// </summary>
        public enum TpmPresentAndType
        {
            PTT = 0,
            TPM1 = 1,
            TPM2 = 2,
            NoTPM = 3
        }

        /// <summary>
        /// Decided once by SetTpmType and branched on by every version getter. CheckBasicTpm20Setup
        /// can overwrite it with TPM2 when it finds the simulator running, and the internal setter
        /// lets other code in the assembly change it.
        /// </summary>
        private TpmPresentAndType _tpmPresentandType;
        /// <summary>
        /// Only used as extra text in the log lines written by MakeTpmTestFailureException.
        /// NvmLockedEx replaces it when the spec revision is too low, and because the instance is
        /// shared, that replacement stays for every later log line.
        /// </summary>
        private string _failureErrorMsg = TestFailures.TPMDetectionError_TpmCommunicationError;

        /// <summary>
        /// Set only by SetTpmType. When true, TpmDriverLoaded and TpmDetectedAndEnabledInBios
        /// return false, both table getters and TpmEnabledInBios report true, and TpmBusType
        /// appends "on simulator".
        /// </summary>
        private bool _tpmSimulatorRunning;

        static TPM()
        {
            syncRoot = new object();
            _instance = null;
        }

        /// <summary>
        /// Private, so Instance is the only way to get an object. The first Instance read therefore
        /// pays for every MMIO read, ACPI lookup and driver library load done during detection.
        /// </summary>
        private TPM()
        {
            InitializeMembers();
        }
        // ReSharper restore InconsistentNaming

        public static TPM Instance
        {
            get
            {
                // The outer test avoids taking the lock once the instance exists. The inner test,
                // done under the lock, stops a thread that waited on the lock from building a
                // second instance after another thread has already built one.
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new TPM();
                        }
                    }
                }
                return _instance;
            }
        }

        private void InitializeMembers()
        {
            // ReSharper disable once UnusedVariable
            using (var t = new Tracer("TPM"))
            {
                // The order of these calls matters. SetDriverLibLoaded reads
                // _acpiTpm2TableDetected, and SetTpmType reads the vendor ID and both table flags.
                // If a call moved earlier, it would see the false defaults and the type could
                // settle on NoTPM.
                SetHwVendorId();
                SetAcpiTablesDetected();
                SetDriverLibLoaded();
                SetTpmType();
            }
        }


        /// <summary>
        /// Picks the module type from the cached flags with a fixed priority: simulator first, then
        /// PTT, then discrete 2.0, then 1.2, and otherwise NoTPM. Example: with the TPM2 table
        /// present, the PTT bits set and a vendor ID also detected, the result is PTT.
        /// </summary>
        private void SetTpmType()
        {
            // When the simulator is running, all hardware flags are ignored and the type is forced
            // to TPM2. Setting _tpmSimulatorRunning here is what switches several getters into
            // their simulator behaviour.
            if (TpmSimulatorUtils.IsTpmSimRunning() ) //simulator must be running
            {
                _tpmSimulatorRunning = true;
                _tpmPresentandType = TpmPresentAndType.TPM2;
                return;
            }

            // At this point _tpmSimulatorRunning is still false, so TpmEnabledInBios is true only
            // when at least one ACPI table was found. Without a table, the type is NoTPM even if a
            // vendor ID answered.
            if (TpmEnabledInBios)
            {
                if (_acpiTpm2TableDetected && IsPttEnabled)
                {
                    _tpmPresentandType = TpmPresentAndType.PTT;
                    return;
                }
                // Discrete 2.0 needs both the TPM2 table and a vendor ID. Example: both tables
                // present, vendor ID detected and no PTT bits gives TPM2, because this branch is
                // tested before the TCPA one.
                if (_acpiTpm2TableDetected && _hwVendorIdDetected)
                {
                    _tpmPresentandType = TpmPresentAndType.TPM2;
                    return;
                }
                // 1.2 is chosen only when the TPM2 table did not lead to a match above and both
                // the TCPA table and a vendor ID are present.
                if (_acpiTcpaTableDetected && _hwVendorIdDetected)
                {
                    _tpmPresentandType = TpmPresentAndType.TPM1;
                    return;
                }
            }
            // Every other combination lands here, e.g. a TCPA table without a vendor ID, or a TPM2
            // table with neither PTT bits nor a vendor ID.
            _tpmPresentandType = TpmPresentAndType.NoTPM;
        }

        // ReSharper disable once InconsistentNaming
        public bool IsPttEnabled
        {
            // The result is not cached: each call does a fresh MMIO read, so SetTpmType,
            // CheckBasicTpm20Setup, TpmDetectedAndEnabledInBios and HwVendorIdDetected each read
            // the register again.
            get
            {
                // Example: a read of 0x00070000 masks to 0x00070000 and gives true, while
                // 0x00050000 masks to 0x00050000, fails the equality test because bit 17 is clear,
                // and gives false.
                try
                {
                    // Read FED30800 3 LSBs for TpmType
                    uint txtStsFtif = DetectionEngine.Mmio.MMIoRead_32(REGOFFSET_TXT_STS_FTIF);
                    // if (bits 18-16 are Set)
                    return ((txtStsFtif & BITS_18_TO_16_ALL_SET_MASK) == BITS_18_TO_16_ALL_SET_MASK);
                }
                catch (Exception)
                {
                    // Any exception from the register read is treated as "no PTT" instead of being
                    // passed on, so an unreadable register never stops detection.
                    return false;
                }
            }
        }


        /// <summary>
        /// Reads the vendor and device ID register once at construction and caches both the masked
        /// ID and whether a device answered.
        /// </summary>
        private void SetHwVendorId()
        {
            ulong vendorId = GetTpmVidDid();

            // The low 16 bits carry the vendor ID, e.g. 0x12345678 & 0x0000FFFF gives 0x5678. The
            // upper bits are dropped from both the cached value and the presence test.
            _hwVendorId = vendorId & TPM_REG_MASK_VID;
            // A missing device reads back as 0xFFFF after masking, so any other value counts as
            // detected.
            _hwVendorIdDetected = (_hwVendorId != TPM_CONST_HW_DID_NOT_PRESENT);
            Logger.Write(string.Format("Tpm hardware vendorId detected: {0} ", _hwVendorIdDetected), "TPM", 3);
        }

        /// <summary>
        /// Decides which driver library answers. Only one path is tried, chosen by whether the ACPI
        /// TPM2 table was found, so this must run after SetAcpiTablesDetected.
        /// </summary>
        private void SetDriverLibLoaded()
        {
            // With a TPM2 table, only the 2.0 library is checked and _tpm1DriverLibLoaded stays
            // false, even if a 1.2 library were also present.
            if (_acpiTpm2TableDetected)
            {
                // Use 20-specific calls to see if the driver is loaded
                _tpm2DriverLibLoaded = Tpm20Info.Instance != null;
                return;
            }

            try
            {
                var tpmInfo = DetectionLibFactory.GetTpmLib();
                // The 1.2 driver counts as loaded only when the library returns a non-null
                // Version.
                _tpm1DriverLibLoaded = tpmInfo.Version != null;
            }
            catch (Exception)
            {
                // Any failure while loading or querying the 1.2 library is logged at priority 1
                // and recorded as not loaded, so construction goes on.
                Logger.Write("***TPM driver is not present", "TPM", 1);
                _tpm1DriverLibLoaded = false;
            }
        }

        /// <summary>
        /// Probes the two ACPI tables independently, so a failure fetching one does not affect the
        /// result recorded for the other.
        /// </summary>
        private void SetAcpiTablesDetected()
        {
            try
            {
                // The table counts as present only if the first returned entry has non-zero
                // length. A null or empty result throws inside the try and is recorded as absent.
                _acpiTcpaTableDetected = DetectionEngine.AcpiRegistryApi.GetTable("TCPA")[0].Length != 0;
            }
            catch (Exception)
            {
                Logger.Write("Unable to get ACPI TCPA table length", "TPM", 1);
                _acpiTcpaTableDetected = false;
            }
            try
            {
                // Same test for the TPM2 table. Its result also steers SetDriverLibLoaded and the
                // PTT and TPM2 branches in SetTpmType.
                _acpiTpm2TableDetected = DetectionEngine.AcpiRegistryApi.GetTable("TPM2")[0].Length != 0;
            }
            catch (Exception)
            {
                Logger.Write("Unable to get ACPI TPM2 table length", "TPM", 1);
                _acpiTpm2TableDetected = false;
            }
        }
        /// <summary>
        /// Accessor used by the 1.2 query properties. The driver probe in SetDriverLibLoaded goes
        /// through DetectionLibFactory.GetTpmLib instead.
        /// </summary>
        private static TpmInfo GetTpmLib()
        {
            return TpmInfo.Instance;
        }

        /// <summary>
        /// Checks to see if the TPM has the basic setup necessary to return sensible data.
        /// If it does not, it throws a TestFailureException with a sensible explanation
        /// about the TPM.
        /// </summary>
        public void CheckBasicTpm12Setup()
        {
            // The checks run in a fixed order, so the first unmet condition decides the message. A
            // loaded 2.0 driver without a 1.2 driver means the query asked the 1.2 path on a 2.0
            // setup, which is reported before anything else.
            if (!_tpm1DriverLibLoaded && _tpm2DriverLibLoaded) // if this is the case, likely a 2.0 machine also present
            {
                throw MakeTpmTestFailureException(
                    TestFailures.TPMDetectionError_Tpm12PathNotValid);
            }

            // Reached when neither driver flag is set.
            if (!_tpm1DriverLibLoaded)
            {
                throw MakeTpmTestFailureException(
                    TestFailures.TPMDetectionError_TpmDriverLibraryNotFound);
            }

            // The driver is present but the TCPA table is missing, which is reported as TPM
            // disabled.
            if (!_acpiTcpaTableDetected)
            {
                throw MakeTpmTestFailureException(TestFailures.TPMDetectionError_TpmDisabled);
            }

            // The table is present but the vendor ID read 0xFFFF. Both possible causes are joined
            // with " or " in one message.
            if (!_hwVendorIdDetected)
            {
                throw MakeTpmTestFailureException(TestFailures.TPMDetectionError_TpmDisabled + " or " +
                                                  TestFailures.TPMDetectionError_TpmHwNotFound);
            }
        }

        /// <summary>
        /// Mirror of the 1.2 check for the 2.0 and PTT paths. It either returns normally or throws
        /// a TestFailureException with the first unmet condition. Unlike the 1.2 check, a PTT
        /// module can stand in for a detected vendor ID.
        /// </summary>
        public void CheckBasicTpm20Setup()
        {
            // A 1.2 driver without a 2.0 driver means the query took the 2.0 path on a 1.2 setup.
            // This test runs before the simulator check, so it throws even when the simulator is
            // running.
            if (_tpm1DriverLibLoaded && !_tpm2DriverLibLoaded)// if this is the case, likely a 2.0 machine also present
            {
                throw MakeTpmTestFailureException(TestFailures.TPMDetectionError_Tpm2PathNotValid);
            }

            // A running simulator skips the ACPI, hardware and driver checks below and forces the
            // type to TPM2. Unlike SetTpmType, it does not set _tpmSimulatorRunning.
            if (TpmSimulatorUtils.IsTpmSimRunning())
            {
                _tpmPresentandType = TpmPresentAndType.TPM2;
                return;
            }

            // Without the ACPI TPM2 table, neither discrete 2.0 nor PTT can pass.
            if (!_acpiTpm2TableDetected)
            {
                throw MakeTpmTestFailureException(TestFailures.TPMDetectionError_TpmDisabled);
            }

            // Passes when either the PTT status bits are set (a fresh MMIO read) or a vendor ID
            // was detected at construction.
            if (!IsPttEnabled && !_hwVendorIdDetected)
            {
                throw MakeTpmTestFailureException(TestFailures.TPMDetectionError_TpmDisabled + " or " +
                                                  TestFailures.TPMDetectionError_TpmHwNotFound);
            }

            // The driver is checked last, so a machine missing both hardware and driver reports
            // the hardware problem first.
            if (!_tpm2DriverLibLoaded)
            {
                throw MakeTpmTestFailureException(
                    TestFailures.TPMDetectionError_TpmDriverLibraryNotFound);
            }
        }

        /// <summary>
        /// Builds but does not throw the exception; callers write "throw
        /// MakeTpmTestFailureException(...)". It logs at priority 1 the calling method, the
        /// specific message and the current FailureErrorMsg. Example log text:
        /// "TPM.CheckBasicTpm12Setup. Failure: &lt;msg&gt;.  Default message is:
        /// &lt;FailureErrorMsg&gt;".
        /// </summary>
        private TestFailureException MakeTpmTestFailureException(string exMsg)
        {
            Logger.Write(GetCallerMethodName() + @". Failure: " + exMsg + ".  Default message is: " + FailureErrorMsg,
                "TPM", 1);
            return new TestFailureException(exMsg);
        }

        /// <summary>
        /// Walks the call stack to name the method that asked for the failure, returning
        /// "Type.Method", e.g. "TPM.CheckBasicTpm20Setup" or, for a property,
        /// "TPM.get_TpmDriverLoaded". It falls back to "UnknownClass.UnknownMethod" parts when a
        /// frame cannot be resolved.
        /// </summary>
        private static string GetCallerMethodName()
        {
            // Defaults kept if the walk finds nothing. The catch also logs whatever partial values
            // the walk had reached.
            string method = "UnknownMethod";
            string ns = "UnknownClass";
            try
            {
                var st = new StackTrace();
                int stackFrameCount = st.FrameCount;
                // Starting at 2 skips this method's own frame and the frame of
                // MakeTpmTestFailureException, so the first frame looked at is normally the method
                // that called MakeTpmTestFailureException.
                for (int i = 2; i < stackFrameCount; ++i)
                {
                    // Each pass builds a new trace that skips i frames and inspects only its first
                    // frame, so the loop moves outward one frame per pass.
                    var frames = new StackTrace(i, true).GetFrames();
                    if (frames == null || frames.Length == 0)
                        continue;

                    StackFrame frame = frames[0];
                    if (frame == null)
                        continue;
                    var mb = frame.GetMethod();
                    method = (mb != null) ? mb.Name : "UnknownMethod";
                    // Frames with these names are passed over so the walk keeps going outward. A
                    // frame whose method cannot be resolved is named "UnknownMethod" and, not
                    // being in this list, is accepted.
                    if (method == "MakeTpmTestFailureException" || method == "CheckBasicTpmSetup")
                        continue;

                    // A method with no declaring type stops the walk, keeping the method name with
                    // "UnknownClass".
                    var type = frame.GetMethod().DeclaringType;
                    if (type == null)
                        break;

                    ns = type.Name;

                    break;
                }
            }
            catch (Exception)
            {
                // Any failure during the walk is only logged. The method still returns what it
                // gathered so far, so building the failure exception never fails because of this.
                Logger.Write(string.Format("GetCallerMethodName: Unable to get caller, method.class: {0}.{1}", ns, method));
            }

            return ns + "." + method;
        }

        /// <summary>
        /// Reads the 32-bit vendor and device ID register. The literal address equals
        /// REGOFFSET_TPM_DECODE_AREA plus REGOFFSET_TPM_DID_VID_0, i.e. 0xFED40000 + 0xF00.
        /// </summary>
        private static uint GetTpmVidDid()
        {
            // read MMIO at FED40F00
            return (DetectionEngine.Mmio.MMIoRead_32(0xFED40F00));
        }

        /// <summary>
        /// Returns the 1.2 size of an NV index and throws if the size read from the index differs
        /// from the size computed by the library. msg is used both as the log prefix and in the
        /// mismatch message.
        /// </summary>
        private ulong GetAuxIndexSize(uint index, string msg)
        {
            // ReSharper disable once UnusedVariable
            using (var t = new Tracer("TPM"))
            {
                // The setup check sits outside the try, so its specific failure message reaches
                // the caller unchanged.
                CheckBasicTpm12Setup();

                try
                {
                    ITpmInfo tpmInfo = GetTpmLib();
                    // GetAuxIndex is called once for the read size and again for the computed
                    // size, so the library is asked twice for the same index.
                    ulong indexSizeRead = tpmInfo.GetAuxIndex(index).IndexSizeRead;
                    uint indexSizeCalc = tpmInfo.GetAuxIndex(index).IndexSizeCalc;
                    // Example: a read size of 64 with a computed size of 64 passes, while 64
                    // against 100 throws "Incorrect size for /TPM/AUX_Index/Size" and logs it
                    // through MakeTpmTestFailureException.
                    if (indexSizeRead != indexSizeCalc)
                    {
                        throw MakeTpmTestFailureException("Incorrect size for " + msg);
                    }
                    Logger.Write(
                        msg + @" " + indexSizeRead.ToString(CultureInfo.InvariantCulture),
                        "TPM", 4);

                    // The value is returned widened to ulong to match the Pvt properties.
                    return indexSizeRead;
                }
                catch (TpmLibException ex)
                {
                    // Only library errors are rewrapped here, with the original kept as the inner
                    // exception.
                    throw new TestFailureException("Unable to get TPM Aux index size.", ex);
                }
            }
        }

        /// <summary>
        /// Probes an index by reading its size: true if the read succeeds, false on any exception.
        /// Setup failures are the exception, because CheckBasicTpm12Setup runs before the try and
        /// still throws to the caller.
        /// </summary>
        private bool IsAuxIndexValid(uint index, string msg)
        {
            // ReSharper disable once UnusedVariable
            using (var t = new Tracer("TPM"))
            {
                CheckBasicTpm12Setup();

                try
                {
                    // The size is read only as proof that the index answers. Its value goes to the
                    // log and is never compared or returned.
                    uint indexSizeRead = ((ITpmInfo)GetTpmLib()).GetAuxIndex(index).IndexSizeRead;
                    Logger.Write(msg + @"  " + indexSizeRead.ToString(CultureInfo.InvariantCulture), "TPM", 4);

                    return true;
                }
                catch (Exception e)
                {
                    // Every failure, whatever its type, is logged at priority 4 and turned into
                    // false.
                    Logger.Write(msg + @" error: " + e.Message, "TPM", 4);
                    return false;
                }
            }
        }

        /// <summary>
        /// Same pattern as IsAuxIndexValid but queries GetSgxIndex: a successful size read means
        /// true, any library exception means false, and a setup failure still throws.
        /// </summary>
        private bool IsSgxIndexValid(uint index, string msg)
        {
            // ReSharper disable once UnusedVariable
            using (var t = new Tracer("TPM"))
            {
                CheckBasicTpm12Setup();

                try
                {
                    uint indexSizeRead = ((ITpmInfo)GetTpmLib()).GetSgxIndex(index).IndexSizeRead;
                    Logger.Write(msg + @"  " + indexSizeRead.ToString(CultureInfo.InvariantCulture), "TPM", 4);

                    return true;
                }
                catch (Exception e)
                {
                    Logger.Write(msg + @" error: " + e.Message, "TPM", 4);
                    return false;
                }
            }
        }

        /// <summary>
        /// Accessor for failure error messages. 
        /// </summary>
        public string FailureErrorMsg
        {
            // Returned and changed only through this property. NvmLockedEx sets it, and
            // MakeTpmTestFailureException adds it to every failure log line.
            get { return _failureErrorMsg; }
            internal set { _failureErrorMsg = value; }
        }

        /// <summary>
        /// Reports the type fixed at construction, or TPM2 if CheckBasicTpm20Setup later found the
        /// simulator.
        /// </summary>
        public TpmPresentAndType TpmType
        {
            get { return _tpmPresentandType; }
            internal set { _tpmPresentandType = value; }
        }

        /// <summary>
        /// Queries to see if TPM driver is loaded
        /// </summary>
        [Pvt("/TPM/DriverLoaded", "Queries to see if TPM driver is loaded")]
        public bool TpmDriverLoaded
        {
            // Returns true when either driver flag is set and throws, rather than returning false,
            // when neither is. With the simulator running, it returns false without looking at the
            // flags.
            get
            {
                using (new Tracer("TPM"))
                {
                    if (_tpmSimulatorRunning)
                    {
                        return false;
                    }

                    Logger.Write(
                        string.Format("TPM info: _tpm1DriverLibLoaded={0}, _tpm2DriverLibLoaded= {1}",
                            _tpm1DriverLibLoaded, _tpm2DriverLibLoaded), "TPM", 4);

                    // The flags were fixed at construction, so a driver loaded later in the
                    // process is not seen here.
                    if (!_tpm1DriverLibLoaded && !_tpm2DriverLibLoaded)
                    {
                        throw MakeTpmTestFailureException(
                            TestFailures.TPMDetectionError_TpmDriverLibraryNotFound);
                    }
                    // At most one flag can be set, so reaching here means exactly one driver
                    // library answered during detection.
                    return true; // either 1.2 or 2.0 driver is loaded
                }
            }
        }

        /// <summary>
        /// Queries the TPM for its vendor string
        /// </summary>
        [Pvt("/TPM/Vendor", "Queries the TPM for its vendor string")]
        public string TpmVendor
        {
            // The pattern shared by the version getters starts here. The type fixed at
            // construction picks the 1.2 or 2.0 path, that path's setup check runs outside the try
            // so its message passes through, and any library exception becomes
            // UnableToRetrieveVersionInfo with the cause as inner exception.
            get
            {
                using (new Tracer("TPM"))
                {
                    // TPM1 goes through the TpmInfo singleton from GetTpmLib.
                    if (_tpmPresentandType == TpmPresentAndType.TPM1) //1.2
                    {
                        CheckBasicTpm12Setup();
                        try
                        {
                            ITpmInfo tpmInfo = GetTpmLib();
                            return tpmInfo.Version.VendorFullName;
                        }
                        catch (Exception e)
                        {
                            throw new TestFailureException(
                                TestFailures.TPMDetectionError_UnableToRetrieveVersionInfo, e);
                        }
                    }
                    // TPM2 and PTT share one path and differ only in how detection identified
                    // them. Both read from the Tpm20Info singleton.
                    if ((_tpmPresentandType == TpmPresentAndType.TPM2) || (_tpmPresentandType == TpmPresentAndType.PTT)) //2.0
                    {
                        CheckBasicTpm20Setup();
                        try
                        {
                            return Tpm20Info.Instance.Version.VendorFullName;
                        }
                        catch (Exception e)
                        {
                            throw new TestFailureException(
                                TestFailures.TPMDetectionError_UnableToRetrieveVersionInfo, e);
                        }
                    }
                    // NoTPM reaches here without touching the library and reports the module as
                    // absent or disabled in BIOS.
                    throw new TestFailureException(TestFailures.TPMDetectionError_TpmNotPresentOrDisabledInBios);
                }
            }
        }

        /// <summary>
        /// Queries TPM for its major version number
        /// </summary>
        [Pvt("/TPM/TpmMajorVersion", "Queries TPM for its major version number")]
        public ulong TpmMajorVersion
        {
            // Same dispatch as TpmVendor, returning the major version as ulong.
            get
            {
                using (new Tracer("TPM"))
                {
                    if (_tpmPresentandType == TpmPresentAndType.TPM1) //1.2
                    {
                        CheckBasicTpm12Setup();
                        try
                        {
                            ITpmInfo tpmInfo = GetTpmLib();
                            return (tpmInfo.Version.VerMajor);
                        }
                        catch (Exception e)
                        {
                            throw new TestFailureException(
                                TestFailures.TPMDetectionError_UnableToRetrieveVersionInfo, e);
                        }
                    }
                    if ((_tpmPresentandType == TpmPresentAndType.TPM2) || (_tpmPresentandType == TpmPresentAndType.PTT)) //2.0
                    {
                        CheckBasicTpm20Setup();
                        try
                        {
                            // The 2.0 value is cast to ulong so both paths return the same type.
                            return (ulong)(Tpm20Info.Instance.Version.VerMajor);
                        }
                        catch (Exception e)
                        {
                            throw new TestFailureException(
                                TestFailures.TPMDetectionError_UnableToRetrieveVersionInfo, e);
                        }
                    }
                    throw new TestFailureException(TestFailures.TPMDetectionError_TpmNotPresentOrDisabledInBios);
                }
            }
        }

        /// <summary>
        /// Queries TPM for its minor version number
        /// </summary>
        [Pvt("/TPM/TpmMinorVersion", "Queries TPM for its minor version number")]
        public ulong TpmMinorVersion
        {
            // Same dispatch as TpmMajorVersion, for the minor version.
            get
            {
                using (new Tracer("TPM"))
                {
                    if (_tpmPresentandType == TpmPresentAndType.TPM1) //1.2
                    {
                        CheckBasicTpm12Setup();
                        try
                        {
                            ITpmInfo tpmInfo = GetTpmLib();
                            return (tpmInfo.Version.VerMinor);
                        }
                        catch (Exception e)
                        {
                            throw new TestFailureException(
                                TestFailures.TPMDetectionError_UnableToRetrieveVersionInfo, e);
                        }
                    }
                    if ((_tpmPresentandType == TpmPresentAndType.TPM2) || (_tpmPresentandType == TpmPresentAndType.PTT)) //2.0
                    {
                        CheckBasicTpm20Setup();
                        try
                        {
                            return (ulong)(Tpm20Info.Instance.Version.VerMinor);
                        }
                        catch (Exception e)
                        {
                            throw new TestFailureException(
                                TestFailures.TPMDetectionError_UnableToRetrieveVersionInfo, e);
                        }
                    }
                    throw new TestFailureException(TestFailures.TPMDetectionError_TpmNotPresentOrDisabledInBios);
                }
            }
        }

        /// <summary>
        /// Queries TPM for the TSS spec revision to which it conforms
        /// </summary>
        [Pvt("/TPM/SpecRevision", "Queries TPM for the TSS spec revision to which it conforms")]
        public ulong SpecRevision
        {
            // Same dispatch, returning the TSS spec revision. NvmLockedEx reads this property to
            // build its explanation message.
            get
            {
                using (new Tracer("TPM"))
                {
                    if (_tpmPresentandType == TpmPresentAndType.TPM1) //1.2
                    {
                        CheckBasicTpm12Setup();
                        try
                        {
                            ITpmInfo tpmInfo = GetTpmLib();
                            // The 1.2 value is cast to ulong before returning. NvmLockedEx then
                            // compares it with MIN_TPM_SPECREV.
                            return (ulong)(tpmInfo.Version.SpecRevision);
                        }
                        catch (Exception e)
                        {
                            throw new TestFailureException(
                                TestFailures.TPMDetectionError_UnableToRetrieveVersionInfo, e);
                        }
                    }
                    if ((_tpmPresentandType == TpmPresentAndType.TPM2) || (_tpmPresentandType == TpmPresentAndType.PTT)) //2.0
                    {
                        CheckBasicTpm20Setup();
                        try
                        {
                            return (ulong)(Tpm20Info.Instance.Version.SpecRevision);
                        }
                        catch (Exception e)
                        {
                            throw new TestFailureException(
                                TestFailures.TPMDetectionError_UnableToRetrieveVersionInfo, e);
                        }
                    }
                    throw new TestFailureException(TestFailures.TPMDetectionError_TpmNotPresentOrDisabledInBios);
                }
            }
        }

        /// <summary>
        /// Queries TPM for the TSS spec level to which it conforms
        /// </summary>
        [Pvt("/TPM/SpecLevel", "Queries TPM for the TSS spec level to which it conforms")]
        public ulong SpecLevel
        {
            // Same dispatch, returning the spec level from whichever library matches the detected
            // type.
            get
            {
                using (new Tracer("TPM"))
                {
                    if (_tpmPresentandType == TpmPresentAndType.TPM1) //1.2
                    {
                        CheckBasicTpm12Setup();
                        try
                        {
                            ITpmInfo tpmInfo = GetTpmLib();
                            return tpmInfo.Version.SpecLevel;
                        }
                        catch (Exception e)
                        {
                            throw new TestFailureException(
                                TestFailures.TPMDetectionError_UnableToRetrieveVersionInfo, e);
                        }
                    }
                    if ((_tpmPresentandType == TpmPresentAndType.TPM2) || (_tpmPresentandType == TpmPresentAndType.PTT)) //2.0
                    {
                        CheckBasicTpm20Setup();
                        try
                        {
                            return (ulong)(Tpm20Info.Instance.Version.SpecLevel);
                        }
                        catch (Exception e)
                        {
                            throw new TestFailureException(
                                TestFailures.TPMDetectionError_UnableToRetrieveVersionInfo, e);
                        }
                    }
                    throw new TestFailureException(TestFailures.TPMDetectionError_TpmNotPresentOrDisabledInBios);
                }
            }
        }

        /// <summary>
        /// Queries TPM for the TSS spec errata level to which it conformsl
        /// </summary>
        [Pvt("/TPM/SpecErrataRev", "Queries TPM for the TSS spec errata level to which it conformsl")]
        public ulong SpecErrataRev
        {
            // Unlike the getters above, this one always takes the 1.2 path without checking the
            // type. On a machine whose 2.0 driver is loaded, CheckBasicTpm12Setup throws its "1.2
            // path not valid" message.
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm12Setup();
                    try
                    {
                        ITpmInfo tpmInfo = GetTpmLib();
                        ulong specErrataRev = tpmInfo.Version.ErrataRev;
                        return specErrataRev;
                    }
                    catch (TpmLibException ex)
                    {
                        // Only library errors are rewrapped; the setup check's own exception
                        // passes through as thrown.
                        throw new TestFailureException("Unable to retrieve errata revision number from TPM.", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Queries TPM to see if its NV memory is locked, provides explanation if spec rev is downrev
        /// </summary>
        [Pvt("/TPM/NvmLockedEx", "Queries TPM to see if its NV memory is locked, provides explanation if spec rev is downrev")]
        public bool NvmLockedEx
        {
            // Returns the 1.2 NV-locked permanent flag. When that read fails and the spec revision
            // is below 103, it first stores an explanation in FailureErrorMsg that names the low
            // revision.
            get
            {
                using (new Tracer("TPM"))
                {
                    // The setup check runs before the spec revision read, so a missing driver or
                    // table is reported before any revision problem.
                    CheckBasicTpm12Setup();

                    ulong specRevision;
                    try
                    {
                        // The revision is read first on purpose, so it is available for the
                        // explanation if the flag read fails. The property dispatches on type and
                        // can throw its own TestFailureException from here.
                        specRevision = SpecRevision;
                    }
                    catch (TpmLibException ex)
                    {
                        throw new TestFailureException("Unable to retrieve spec revision from TPM.", ex);
                    }

                    try
                    {
                        ITpmInfo tpmInfo = GetTpmLib();
                        return tpmInfo.PermanentFlags.NvLocked;

                    }
                    catch (TpmLibException ex)
                    {
                        // Example: a revision of 102 is below MIN_TPM_SPECREV (103), so
                        // FailureErrorMsg becomes the wrong-revision text formatted with 102. A
                        // revision of 103 or more leaves FailureErrorMsg unchanged.
                        if (specRevision < MIN_TPM_SPECREV)
                        {
                            FailureErrorMsg = string.Format(TestFailures.TPMDetectionError_WrongSpecRevision,
                                specRevision);
                        }
                        // Throws whether or not the message was replaced. Since the instance is
                        // shared, any replacement stays in FailureErrorMsg for later log lines.
                        throw new TestFailureException("Unable to retrieve TPM Permanent flags.", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Queries TPM to see if it's enabled
        /// </summary>
        [Pvt("/TPM/Enabled", "Queries TPM to see if it's enabled")]
        public bool Enabled
        {
            // 1.2 only. The library reports a disable flag, so its negation is returned: a cleared
            // DisableFlag means enabled.
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm12Setup();
                    try
                    {
                        ITpmInfo tpmInfo = GetTpmLib();
                        return !tpmInfo.PermanentFlags.DisableFlag;
                    }
                    catch (TpmLibException ex)
                    {
                        throw new TestFailureException("Unable to query TPM enabled.", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Queries TPM to see if it's been activated
        /// </summary>
        [Pvt("/TPM/Activated", "Queries TPM to see if it's been activated")]
        public bool Activated
        {
            // 1.2 only. The result is the negation of the library's Deactivated flag from the
            // ST_CLEAR flags, so a cleared flag means activated.
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm12Setup();

                    try
                    {
                        ITpmInfo tpmInfo = GetTpmLib();
                        return !tpmInfo.StClearFlags.Deactivated;
                    }
                    catch (TpmLibException ex)
                    {
                        throw new TestFailureException("Unable to query TPM activated.", ex);
                    }
                }
            }
        }

        /// <summary>
        /// /TPM/HWDetectedAndEnabledInBios
        /// </summary>
        [Pvt("/TPM/HWDetectedAndEnabledInBios", "Check if the TPM hardware is detected and enabled in BIOS.")]
        public bool TpmDetectedAndEnabledInBios
        {
            // Returns true or throws a TestFailureException naming what is missing, so the tool
            // can report why the check could not run. With the simulator running, it returns false
            // without inspecting hardware.
            get
            {
                using (new Tracer("TPM"))
                {
                    if (_tpmSimulatorRunning)
                    {
                        return false;
                    }

                    string detectedFailureErrorMsg = String.Empty;
                    // PTT is tested first with a fresh MMIO read. With the PTT bits set, only the
                    // TPM2 table matters; the vendor ID and TCPA flags are not consulted.
                    if (IsPttEnabled)
                    {
                        if (!_acpiTpm2TableDetected)
                        {
                            // This path throws directly instead of through
                            // MakeTpmTestFailureException, so nothing is logged for it.
                            throw new TestFailureException(TestFailures.TPMDetectionError_AcpiTableNotFound);
                        }
                        return true;
                    }
                    Logger.Write(
                            string.Format(
                                "TPM info: _hwVendorIdDetected={0}, _acpiTcpaTableDetected= {1}, _acpiTpm2TableDetected={2}",
                                _hwVendorIdDetected, _acpiTcpaTableDetected,
                                _acpiTpm2TableDetected), "TPM", 4);
                    // A missing vendor ID is reported even when ACPI tables exist. The table
                    // message is used only when the vendor ID is present but neither table was
                    // found.
                    if (!_hwVendorIdDetected)
                    {
                        detectedFailureErrorMsg = TestFailures.TPMDetectionError_TpmHwNotFound;
                    }
                    else if (!_acpiTpm2TableDetected && !_acpiTcpaTableDetected)
                    {
                        detectedFailureErrorMsg = TestFailures.TPMDetectionError_AcpiTableNotFound;
                    }

                    // An empty string means no problem was found. Example: vendor ID detected plus
                    // only the TCPA table gives true, while vendor ID detected and no tables
                    // throws AcpiTableNotFound.
                    if (!String.IsNullOrEmpty(detectedFailureErrorMsg))
                    {
                        // This test can not run. Throw an exception to make that clear.
                        throw MakeTpmTestFailureException(detectedFailureErrorMsg);
                    }
                    return true;

                }
            }
        }

        /// <summary>
        /// Retrieve the TPM's Vendor ID from its register space
        /// </summary>
        [Pvt("/TPM/HwVendorID", "Retrieve the TPM's Vendor ID from its register space")]
        public ulong HwVendorID
        {
            get
            {
                using (new Tracer("TPM"))
                {
                    // The value cached at construction, already reduced to 16 bits. It reads
                    // 0xFFFF when no device answered, and this getter never throws.
                    return _hwVendorId;
                }
            }
        }

        /// <summary>
        /// Check if the TPM's Vendor ID in register space indicates device present.
        /// </summary>
        [Pvt("/TPM/HwVendorIdDetected", "Check if the TPM's Vendor ID in register space indicates device present.")]
        public bool HwVendorIdDetected
        {
            get
            {
                // A set of PTT bits counts as a detected vendor ID, matching the rule in
                // CheckBasicTpm20Setup. The MMIO read is repeated on every call, and unlike the
                // other getters this one opens no Tracer.
                return IsPttEnabled || _hwVendorIdDetected;
            }
        }

        /// <summary>
        /// Check if the TCPA table is present in BIOS.
        /// </summary>
        [Pvt("/TPM/AcpiTcpaTableDetected", "Check if the TCPA table is present in BIOS.")]
        public bool AcpiTcpaTableDetected
        {
            get
            {
                using (new Tracer("TPM"))
                {
                    // A running simulator reports the table as present whatever ACPI actually
                    // holds.
                    return _tpmSimulatorRunning || (_acpiTcpaTableDetected);
                }
            }
        }

        /// <summary>
        /// Check if the TPM2 table is present in BIOS.
        /// </summary>
        [Pvt("/TPM/AcpiTpm2TableDetected", "Check if the TPM2 table is present in BIOS.")]
        public bool AcpiTpm2TableDetected
        {
            get
            {
                using (new Tracer("TPM"))
                {
                    // Same simulator rule as AcpiTcpaTableDetected, applied to the TPM2 table.
                    return _tpmSimulatorRunning || (_acpiTpm2TableDetected);
                }
            }
        }



        /// <summary>
        /// True when either table was found or the simulator is running. SetTpmType calls this
        /// during construction, when the simulator flag is still false, so there it reflects the
        /// tables alone. It carries no Pvt tag.
        /// </summary>
        public bool TpmEnabledInBios
        {
            get
            {
                using (new Tracer("TPM"))
                {
                    return _tpmSimulatorRunning || _acpiTcpaTableDetected || _acpiTpm2TableDetected;
                }
            }
        }

        /// <summary>
        /// Returns AUX index (aka TXT_AUX) data structure size
        /// </summary>
        [Pvt("/TPM/AUX_Index/Size", "Returns AUX index (aka TXT_AUX) data structure size")]
        public ulong AuxIndexSize
        {
            get
            {
                
                using (new Tracer("TPM"))
                {
                    // Always reads the AUX2 index through the 1.2 path, with the same
                    // read-versus-computed size check as GetAuxIndexSize.
                    return GetAuxIndexSize(NVINDEX_TXT_AUX2, "/TPM/AUX_Index/Size");
                }
            }
        }

        /// <summary>
        /// Returns true if AUX2 index exists
        /// </summary>
        [Pvt("/TPM/AUX5000002_IndexValid", "Returns true if AUX2 index exists")]
        public bool Aux2IndexValid
        {
            get
            {
                using (new Tracer("TPM"))
                {
                    // True only if the AUX2 index answers a size read. Library failures give
                    // false, but a failed 1.2 setup check still throws.
                    return IsAuxIndexValid(NVINDEX_TXT_AUX2, "/TPM/AUX5000002_IndexValid");
                }
            }
        }

        /// <summary>
        /// Returns true if AUX3 index exists
        /// </summary>
        [Pvt("/TPM/AUX5000003_IndexValid", "Returns true if AUX3 index exists")]
        public bool Aux3IndexValid
        {
            get
            {
                using (new Tracer("TPM"))
                {
                    // Same probe as Aux2IndexValid, for the AUX3 index.
                    return IsAuxIndexValid(NVINDEX_TXT_AUX3, "/TPM/AUX5000003_IndexValid");
                }
            }
        }

        /// <summary>
        /// Returns AUX index (aka TXT_AUX) data structure size
        /// </summary>
        [Pvt("/TPM/AUX2or3_Index/Size", "Returns AUX index (aka TXT_AUX) data structure size")]
        public ulong Aux2Or3IndexSize
        {
            // Prefers AUX3 and falls back to AUX2, throwing if neither answers. Each probe and
            // each size read repeats CheckBasicTpm12Setup and asks the library again.
            get
            {
                using (new Tracer("TPM"))
                {
                    // Example: when AUX3 answers, its size is returned and AUX2 is never probed,
                    // even if AUX2 also exists.
                    if (IsAuxIndexValid(NVINDEX_TXT_AUX3, "/TPM/AUX2or3_Index/Size"))
                        return GetAuxIndexSize(NVINDEX_TXT_AUX3, "/TPM/AUX2or3_Index/Size");
                    // The AUX2 fallback logs under "/TPM/AUX_Index/Size", the same tag
                    // AuxIndexSize uses.
                    if (IsAuxIndexValid(NVINDEX_TXT_AUX2, "/TPM/AUX_Index/Size"))
                        return GetAuxIndexSize(NVINDEX_TXT_AUX2, "/TPM/AUX_Index/Size");
                    // Reached only when both probes returned false. Setup failures would already
                    // have thrown from inside IsAuxIndexValid.
                    throw new TestFailureException("Unable to extract NV Index information from TPM.");
                }
            }
        }

        /// <summary>
        /// Returns true if SGX index exists
        /// </summary>
        [Pvt("/TPM/SGX_Index/Exists", "Returns true if SGX index exists")]
        public bool SGXIndexValid
        {
            get
            {
                using (new Tracer("TPM"))
                {
                    // True when the SGX index answers a size read on the 1.2 path. Library
                    // failures give false.
                    return IsSgxIndexValid(NVINDEX_SGX, "/TPM/SGX_Index/Exists");
                }
            }
        }
        /// <summary>
        /// Returns LCP (aka Launch Control Policy, aka PS Policy) data structure size
        /// </summary>
        [Pvt("/TPM/LCP_Index/Size", "Returns LCP (aka Launch Control Policy, aka PS Policy) data structure size")]
        public ulong LcpIndexSize
        {
            // 1.2 only. Returns the LCP index size after checking that the size read from the
            // index matches the size the library computes from the policy.
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm12Setup();
                    try
                    {
                        ITpmInfo tpmInfo = GetTpmLib();
                        uint indexSizeCalc = tpmInfo.LcpPolicy.IndexSizeCalc;
                        uint indexSizeRead = tpmInfo.LcpPolicy.IndexSizeRead;
                        // Example: read 54 with computed 54 returns 54, while read 54 with
                        // computed 70 throws "Incorrect size for LCP index." through
                        // MakeTpmTestFailureException, which logs it.
                        if (indexSizeRead != indexSizeCalc)
                        {
                            throw MakeTpmTestFailureException("Incorrect size for LCP index.");
                        }
                        Logger.Write(
                            string.Format("/TPM/LCP_Index/Size: tpmInfo.LcpIndexSize = {0}", indexSizeRead),
                            "TPM", 4);

                        return indexSizeRead;
                    }
                    catch (TpmLibException ex)
                    {
                        throw new TestFailureException("Unable to extract LCP Index information from TPM.", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Returns LCP (aka Launch Control Policy, aka PS Policy) policy type
        /// </summary>
        [Pvt("/TPM/LCP_Policy/Type", "Returns LCP (aka Launch Control Policy, aka PS Policy) policy type")]
        public ulong LcpPolicyType
        {
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm12Setup();
                    try
                    {
                        ITpmInfo tpmInfo = GetTpmLib();
                        // The library's policy type is widened to ulong for the Pvt result and
                        // logged at priority 4 before returning.
                        ulong policyType = (ulong)tpmInfo.LcpPolicy.PolicyType;
                        Logger.Write(
                            string.Format("/TPM/LCP_Index/Type: tpmInfo.LcpIndexType = {0}", policyType),
                            "TPM", 4);
                        return policyType;
                    }
                    catch (TpmLibException ex)
                    {
                        throw new TestFailureException(
                            "Unable to retrieve Launch Control Policy type from TPM.", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the Launch Control major version info
        /// </summary>
        [Pvt("/TPM/LCP_Policy/MajorVersion", "Returns the Launch Control major version info")]
        public ulong LcpPolicyMajorVersion
        {
            // 1.2 only. Returns the LCP major version widened to ulong. Only library errors are
            // rewrapped; the setup check's exception passes through.
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm12Setup();
                    try
                    {
                        ITpmInfo tpmInfo = GetTpmLib();
                        ulong majorVersion = (ulong)tpmInfo.LcpPolicy.MajorVersion;
                        Logger.Write(
                            string.Format("/TPM/LCP_Policy/MajorVersion: tpmInfo.LcpIndexMajorVersion = {0}",
                                majorVersion), "TPM", 4);
                        return majorVersion;
                    }
                    catch (TpmLibException ex)
                    {
                        throw new TestFailureException(
                            "Unable to retrieve Launch Control Policy major version from TPM.", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Identifies whether the LCP_DEF index is write protected
        /// </summary>
        [Pvt("/TPM/LCP_Index/WriteProtected", "Identifies whether the LCP_DEF index is write protected")]
        public bool LcPolicyWriteProtected
        {
            // 1.2 only. Asks the library's LCP object whether its index is locked, giving it the
            // NV-locked flag and the global-lock flag from the ST_CLEAR flags.
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm12Setup();
                    try
                    {
                        ITpmInfo tpmInfo = GetTpmLib();
                        // NvmLockedEx runs its own setup check and spec-revision read, and may set
                        // FailureErrorMsg before throwing. Its TestFailureException is not the
                        // TpmLibException caught below, so it reaches the caller unchanged.
                        var nvLocked = NvmLockedEx;
                        bool indexLocked = tpmInfo.LcpPolicy.IsIndexLocked(nvLocked,
                            tpmInfo.StClearFlags.GlobalLock);
                        Logger.Write(
                            string.Format("/TPM/LCP_Index/Type: tpmInfo.LcpIndexLocked = {0}",
                                indexLocked), "TPM", 4);
                        return indexLocked;
                    }
                    catch (TpmLibException ex)
                    {
                        throw new TestFailureException(
                            "Unable to query LCP index write protected.", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Identifies the specification year using the CE
        /// </summary>
        [Pvt("/TPM/TPM_2/SpecificationYear", "Identifies the specification year using the CE")]
        public ulong Tpm20SpecYear
        {
            // 2.0 and PTT only. Returns the spec year as ulong. Any exception from the library,
            // not just TpmLibException, is wrapped with the cause kept as inner exception.
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm20Setup();
                    try
                    {
                        return (ulong)(Tpm20Info.Instance.Version.SpecYear);
                    }
                    catch (Exception ex)
                    {
                        throw new TestFailureException("Unable to query TPM 2.0 spec year.", ex);
                    }
                }
            }
        }

        [Pvt("/TPM/TPM_2/SpecDayMonth", "Identifies the specification day of year using TCG calendar, converts it to day and month")]
        public string Tpm20SpecDayMonth
        {
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm20Setup();
                    try
                    {
                        // Returned as the string the 2.0 library builds. Unlike its neighbours
                        // this property carries no summary, and its Pvt description states the
                        // conversion it reports.
                        return (Tpm20Info.Instance.Version.SpecDayMonth);
                    }
                    catch (Exception ex)
                    {
                        throw new TestFailureException("Unable to query TPM 2.0 spec day.", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Identifies the specification day of year using TCG calendar
        /// </summary>
        [Pvt("/TPM/TPM_2/SpecDayOfYear", "Identifies the specification day of year using TCG calendar")]
        public ulong Tpm20SpecDayOfYear
        {
            // Same wrapping as Tpm20SpecYear, returning the raw day-of-year number as ulong.
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm20Setup();
                    try
                    {
                        return (ulong)(Tpm20Info.Instance.Version.SpecDayOfYear);
                    }
                    catch (Exception ex)
                    {
                        throw new TestFailureException("Unable to query TPM 2.0 spec day.", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Identifies the version of the firmware
        /// </summary>
        [Pvt("/TPM/TPM_2/FirmwareVersion", "Identifies the version of the firmware")]
        public ulong Tpm20FirmwareVersion
        {
            // Returns the firmware version from the 2.0 library as is. Any exception, whatever its
            // type, becomes a TestFailureException with the cause as inner exception.
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm20Setup();
                    try
                    {
                        return (Tpm20Info.Instance.Version.FirmwareVersion);
                    }
                    catch (Exception ex)
                    {
                        throw new TestFailureException("Unable to query TPM 2.0 Firmware Version.", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether AUX Index response returned successfully
        /// </summary>
        [Pvt("/TPM/TPM2_AUX_Index/Exists", "Determines whether AUX Index response returned successfully")]
        public bool Tpm20AuxIndexExists
        {
            // Existence test for the AUX NV read response. An ArgumentNullException is taken to
            // mean the index is absent and gives false; any other exception is logged and rethrown
            // as a new TestFailureException without the original as inner exception.
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm20Setup();
                    try
                    {
                        return Tpm20Info.Instance.TPM20NVReadResponseAUX.AuxIndexExists;
                    }
                    catch (ArgumentNullException ex)
                    {
                        Logger.Write(string.Format("AUX Index response returned null Exception. Exception: {0}", ex.Message), "TPM", 4);
                        return false;
                    }
                    catch (Exception ex)
                    {
                        // The original exception survives only in the priority 4 log line, because
                        // the thrown TestFailureException does not carry it.
                        Logger.Write(string.Format("Unable to determine whether AUX Index response returned success. Exception: {0}", ex.Message), "TPM", 4);
                        throw new TestFailureException("Failed to determine AUX Index exists.");
                    }
                }
            }
        }

        /// <summary>
        /// Determines the hash algorithm used in AUX index
        /// </summary>
        [Pvt("/TPM/TPM2_AUX_Index/HashAlg", "Determines the hash algorithm used in AUX index")]
        public ulong Tpm20AuxIndexHashAlg
        {
            // Hash algorithm of the AUX index. Unlike Tpm20AuxIndexExists, a null-argument failure
            // is not treated as absence: every exception is logged and thrown as a new
            // TestFailureException.
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm20Setup();
                    try
                    {
                        return Tpm20Info.Instance.TPM20NVReadResponseAUX.AuxIndexHashAlgorithm;
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(string.Format("Unable to determine the hash algorithm used in AUX index. Exception: {0}", ex.Message), "TPM", 4);
                        throw new TestFailureException("Unable to determine the hash algorithm used in AUX index.");
                    }
                }
            }
        }

        /// <summary>
        /// Determines the AUX index size
        /// </summary>
        [Pvt("/TPM/TPM2_AUX_Index/Size", "Determines the AUX index size")]
        public ulong Tpm20AuxIndexSize
        {
            // Size of the AUX index from the same response object. Every failure is logged at
            // priority 4 and thrown without its cause attached.
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm20Setup();
                    try
                    {
                        return Tpm20Info.Instance.TPM20NVReadResponseAUX.AuxIndexSize;
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(string.Format("Unable to determine the AUX index size. Exception: {0}", ex.Message), "TPM", 4);
                        throw new TestFailureException("Unable to determine the AUX index size.");
                    }
                }
            }
        }

        /// <summary>
        /// Determines the attributes used in AUX index
        /// </summary>
        [Pvt("/TPM/TPM2_AUX_Index/Attributes", "Determines the attributes used in AUX index")]
        public ulong Tpm20AUXIndexAttributes
        {
            // Attributes of the AUX index, returned as ulong. Same log-then-throw handling as the
            // size and hash getters.
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm20Setup();
                    try
                    {
                        return Tpm20Info.Instance.TPM20NVReadResponseAUX.AuxIndexAttributes;
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(string.Format("Unable to fetch the AUX index attribute. Exception: {0}", ex.Message), "TPM", 4);
                        throw new TestFailureException("Unable to fetch the AUX index size.");
                    }
                }
            }
        }


        /// <summary>
        /// Determines whether PS Index response returned successfully
        /// </summary>
        [Pvt("/TPM/TPM2_PS_Index/Exists", "Determines whether PS Index response returned successfully")]
        public bool Tpm20PSIndexExists
        {
            // Existence test for the PS index response, with the same rule as the AUX test:
            // ArgumentNullException gives false, and anything else is logged and rethrown as a
            // TestFailureException.
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm20Setup();
                    try
                    {
                        return Tpm20Info.Instance.TPM20NVReadResponsePS.PSIndexExists;
                    }
                    catch (ArgumentNullException ex)
                    {
                        Logger.Write(string.Format("PS Index response returned null Exception. Exception: {0}", ex.Message), "TPM", 4);
                        return false;
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(string.Format("Unable to determine whether PS Index response returned success. Exception: {0}", ex.Message), "TPM", 4);
                        throw new TestFailureException("Failed to determine PS Index exists.");
                    }
                }
            }
        }

        /// <summary>
        /// Determines the hash algorithm used in PS index
        /// </summary>
        [Pvt("/TPM/TPM2_PS_Index/HashAlg", "Determines the hash algorithm used in PS index")]
        public ulong Tpm20PSHashAlg
        {
            // Hash algorithm of the PS index. All failures throw after logging; none is treated as
            // absence.
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm20Setup();
                    try
                    {
                        return Tpm20Info.Instance.TPM20NVReadResponsePS.PSIndexHashAlgorithm;
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(string.Format("Unable to determine the hash algorithm used in PS index. Exception: {0}", ex.Message), "TPM", 4);
                        throw new TestFailureException("Unable to determine the hash algorithm used in PS index.");
                    }
                }
            }
        }

        /// <summary>
        /// Determines the size of PS index
        /// </summary>
        [Pvt("/TPM/TPM2_PS_Index/Size", "Determines the size of PS index")]
        public ulong Tpm20PSIndexSize
        {
            // Size of the PS index from the PS response. Failures are logged and thrown without
            // the original exception.
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm20Setup();
                    try
                    {
                        return Tpm20Info.Instance.TPM20NVReadResponsePS.PSIndexSize;
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(string.Format("Unable to determine the PS index size. Exception: {0}", ex.Message), "TPM", 4);
                        throw new TestFailureException("Unable to determine the PS index size.");
                    }
                }
            }
        }

        /// <summary>
        /// Determines the PS index Attributes
        /// </summary>
        [Pvt("/TPM/TPM2_PS_Index/Attributes", "Determines the PS index Attributes")]
        public ulong Tpm20PSIndexAttributes
        {
            // Attributes of the PS index. Tpm20PSWriteLock reports one bit of this field through
            // the library's PSIndexWriteLock.
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm20Setup();
                    try
                    {
                        return Tpm20Info.Instance.TPM20NVReadResponsePS.PSIndexAttributes;
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(string.Format("Unable to fetch the PS index attribute. Exception: {0}", ex.Message), "TPM", 4);
                        throw new TestFailureException("Unable to fetch the PS index attributes.");
                    }
                }
            }
        }

        /// <summary>
        /// Determines if the write lock bit is set in the PS index Attributes
        /// </summary>
        [Pvt("/TPM/TPM2_PS_Index/WriteLock", "Determines if the write lock bit is set in the PS index Attributes")]
        public bool Tpm20PSWriteLock
        {
            // Write-lock state of the PS index as decided by the library's PSIndexWriteLock. Any
            // failure is logged and rethrown rather than reported as unlocked.
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm20Setup();
                    try
                    {
                        return Tpm20Info.Instance.TPM20NVReadResponsePS.PSIndexWriteLock;
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(string.Format("Unable to determine write lock status. Exception: {0}", ex.Message), "TPM", 4);
                        throw new TestFailureException("Unable to determine write lock status.");
                    }
                }
            }
        }
        /// <summary>
        /// Determines whether SGX Index response returned successfully
        /// </summary>
        [Pvt("/TPM/TPM2_SGX_Index/Exists", "Determines whether SGX Index response returned successfully")]
        public bool Tpm20SGXIndexExists
        {
            // Existence test for the SGX index response. ArgumentNullException gives false; any
            // other exception is logged and rethrown as a TestFailureException.
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm20Setup();
                    try
                    {
                        return Tpm20Info.Instance.TPM20NVReadResponseSGX.SGXIndexExists;
                    }
                    catch (ArgumentNullException ex)
                    {
                        Logger.Write(string.Format("SGX Index response returned null Exception. Exception: {0}", ex.Message), "TPM", 4);
                        return false;
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(string.Format("Unable to determine whether SGX Index response returned success. Exception: {0}", ex.Message), "TPM", 4);
                        throw new TestFailureException("Failed to determine SGX Index exists.");
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether PPI Index response returned successfully
        /// </summary>
        [Pvt("/TPM/TPM2_PPI_Index/Exists", "Determines whether PPI Index response returned successfully")]
        public bool Tpm20PPIIndexExists
        {
            // Existence test for the PPI index response, with the same null-means-absent rule as
            // the other Exists getters.
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm20Setup();
                    try
                    {
                        return Tpm20Info.Instance.TPM20NVReadResponsePPI.PPIIndexExists;
                    }
                    catch (ArgumentNullException ex)
                    {
                        Logger.Write(string.Format("PPI Index response returned null Exception. Exception: {0}", ex.Message), "TPM", 4);
                        return false;
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(string.Format("Unable to determine whether PPI Index response returned success. Exception: {0}", ex.Message), "TPM", 4);
                        throw new TestFailureException("Failed to determine PPI Index exists.");
                    }
                }
            }
        }

        /// <summary>
        /// Determines the hash algorithm used in PPI index
        /// </summary>
        [Pvt("/TPM/TPM2_PPI_Index/HashAlg", "Determines the hash algorithm used in PPI index")]
        public ulong Tpm20PPIHashAlg
        {
            // Hash algorithm of the PPI index. Every failure is logged and thrown.
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm20Setup();
                    try
                    {
                        return Tpm20Info.Instance.TPM20NVReadResponsePPI.PPIIndexHashAlgorithm;
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(string.Format("Unable to determine the hash algorithm used in PPI index. Exception: {0}", ex.Message), "TPM", 4);
                        throw new TestFailureException("Unable to determine the hash algorithm used in PPI index.");
                    }
                }
            }
        }

        /// <summary>
        /// Determines the size of PPI index
        /// </summary>
        [Pvt("/TPM/TPM2_PPI_Index/Size", "Determines the size of PPI index")]
        public ulong Tpm20PPIIndexSize
        {
            // Size of the PPI index from the PPI response. Any failure is logged at priority 4 and
            // thrown without the original.
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm20Setup();
                    try
                    {
                        return Tpm20Info.Instance.TPM20NVReadResponsePPI.PPIIndexSize;
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(string.Format("Unable to determine the PPI index size. Exception: {0}", ex.Message), "TPM", 4);
                        throw new TestFailureException("Unable to determine the PPI index size.");
                    }
                }
            }
        }

        /// <summary>
        /// Determines the PPI index Attributes
        /// </summary>
        [Pvt("/TPM/TPM2_PPI_Index/Attributes", "Determines the PPI index Attributes")]
        public ulong Tpm20PPIIndexAttributes
        {
            // Attributes of the PPI index, returned as ulong, with the same log-then-throw
            // handling.
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm20Setup();
                    try
                    {
                        return Tpm20Info.Instance.TPM20NVReadResponsePPI.PPIIndexAttributes;
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(string.Format("Unable to fetch the PPI index attribute. Exception: {0}", ex.Message), "TPM", 4);
                        throw new TestFailureException("Unable to fetch the PPI index attributes.");
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether AUX Index response returned successfully
        /// </summary>
        [Pvt("/TPM/TPM2_AUX_Index/Exists1C10102", "Determines whether AUX Index response returned successfully")]
        public bool Tpm20AuxIndexExists1C10102
        {
            // Existence test against the separate AUX1C10102 response, not the AUX response used
            // above. ArgumentNullException gives false, and anything else throws.
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm20Setup();
                    try
                    {
                        return Tpm20Info.Instance.TPM20NVReadResponseAUX1C10102.AuxIndexExists;
                    }
                    catch (ArgumentNullException ex)
                    {
                        Logger.Write(string.Format("AUX 1C10102 Index response returned null Exception. Exception: {0}", ex.Message), "TPM", 4);
                        return false;
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(string.Format("Unable to determine whether AUX 1C10102 Index response returned success. Exception: {0}", ex.Message), "TPM", 4);
                        throw new TestFailureException("Failed to determine AUX 1C10102 Index exists.");
                    }
                }
            }
        }

        /// <summary>
        /// Determines the hash algorithm used in AUX 1C10102 index
        /// </summary>
        [Pvt("/TPM/TPM2_AUX_Index/HashAlg1C10102", "Determines the hash algorithm used in AUX 1C10102 index")]
        public ulong Tpm20AuxIndexHashAlg1C10102
        {
            // Hash algorithm read from the AUX1C10102 response. All failures throw after logging.
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm20Setup();
                    try
                    {
                        return Tpm20Info.Instance.TPM20NVReadResponseAUX1C10102.AuxIndexHashAlgorithm;
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(string.Format("Unable to determine the hash algorithm used in AUX 1C10102 index. Exception: {0}", ex.Message), "TPM", 4);
                        throw new TestFailureException("Unable to determine the hash algorithm used in AUX 1C10102 index.");
                    }
                }
            }
        }

        /// <summary>
        /// Determines the AUX 1C10102 index size
        /// </summary>
        [Pvt("/TPM/TPM2_AUX_Index/Size1C10102", "Determines the AUX 1C10102 index size")]
        public ulong Tpm20AuxIndexSize1C10102
        {
            // Size read from the AUX1C10102 response. All failures are logged and thrown.
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm20Setup();
                    try
                    {
                        return Tpm20Info.Instance.TPM20NVReadResponseAUX1C10102.AuxIndexSize;
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(string.Format("Unable to determine the AUX 1C10102 index size. Exception: {0}", ex.Message), "TPM", 4);
                        throw new TestFailureException("Unable to determine the AUX 1C10102 index size.");
                    }
                }
            }
        }

        /// <summary>
        /// Determines the attributes used in AUX 1C10102 index
        /// </summary>
        [Pvt("/TPM/TPM2_AUX_Index/Attributes1C10102", "Determines the attributes used in AUX 1C10102 index")]
        public ulong Tpm20AUXIndexAttributes1C10102
        {
            // Attributes read from the AUX1C10102 response, with the same handling as the other
            // AUX attribute getter.
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm20Setup();
                    try
                    {
                        return Tpm20Info.Instance.TPM20NVReadResponseAUX1C10102.AuxIndexAttributes;
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(string.Format("Unable to fetch the AUX 1C10102 index attribute. Exception: {0}", ex.Message), "TPM", 4);
                        throw new TestFailureException("Unable to fetch the AUX 1C10102 index size.");
                    }
                }
            }
        }


        /// <summary>
        /// Determines whether PS 1C10103 Index response returned successfully
        /// </summary>
        [Pvt("/TPM/TPM2_PS_Index/Exists1C10103", "Determines whether PS 1C10103 Index response returned successfully")]
        public bool Tpm20PSIndexExists1C10103
        {
            // Existence test against the PS1C10103 response. ArgumentNullException gives false,
            // and anything else is logged and rethrown.
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm20Setup();
                    try
                    {
                        return Tpm20Info.Instance.TPM20NVReadResponsePS1C10103.PSIndexExists;
                    }
                    catch (ArgumentNullException ex)
                    {
                        Logger.Write(string.Format("PS 1C10103 Index response returned null Exception. Exception: {0}", ex.Message), "TPM", 4);
                        return false;
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(string.Format("Unable to determine whether PS 1C10103 Index response returned success. Exception: {0}", ex.Message), "TPM", 4);
                        throw new TestFailureException("Failed to determine PS 1C10103 Index exists.");
                    }
                }
            }
        }

        /// <summary>
        /// Determines the hash algorithm used in PS 1C10103 index
        /// </summary>
        [Pvt("/TPM/TPM2_PS_Index/HashAlg1C10103", "Determines the hash algorithm used in PS 1C10103 index")]
        public ulong Tpm20PSHashAlg1C10103
        {
            // Hash algorithm read from the PS1C10103 response. Every failure is logged under the
            // 1C10103 name and thrown.
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm20Setup();
                    try
                    {
                        return Tpm20Info.Instance.TPM20NVReadResponsePS1C10103.PSIndexHashAlgorithm;
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(string.Format("Unable to determine the hash algorithm used in PS 1C10103 index. Exception: {0}", ex.Message), "TPM", 4);
                        throw new TestFailureException("Unable to determine the hash algorithm used in PS index.");
                    }
                }
            }
        }

        /// <summary>
        /// Determines the size of PS 1C10103 index
        /// </summary>
        [Pvt("/TPM/TPM2_PS_Index/Size1C10103", "Determines the size of PS 1C10103 index")]
        public ulong Tpm20PSIndexSize1C10103
        {
            // Size read from the PS1C10103 response. Failures are logged and thrown.
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm20Setup();
                    try
                    {
                        return Tpm20Info.Instance.TPM20NVReadResponsePS1C10103.PSIndexSize;
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(string.Format("Unable to determine the PS 1C10103 index size. Exception: {0}", ex.Message), "TPM", 4);
                        throw new TestFailureException("Unable to determine the PS 1C10103 index size.");
                    }
                }
            }
        }

        /// <summary>
        /// Determines the PS 1C10103 index Attributes
        /// </summary>
        [Pvt("/TPM/TPM2_PS_Index/Attributes1C10103", "Determines the PS 1C10103 index Attributes")]
        public ulong Tpm20PSIndexAttributes1C10103
        {
            // Attributes read from the PS1C10103 response, returned as ulong.
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm20Setup();
                    try
                    {
                        return Tpm20Info.Instance.TPM20NVReadResponsePS1C10103.PSIndexAttributes;
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(string.Format("Unable to fetch the PS 1C10103 index attribute. Exception: {0}", ex.Message), "TPM", 4);
                        throw new TestFailureException("Unable to fetch the PS 1C10103 index attributes.");
                    }
                }
            }
        }

        /// <summary>
        /// Determines if the write lock bit is set in the PS 1C10103 index Attributes
        /// </summary>
        [Pvt("/TPM/TPM2_PS_Index/WriteLock1C10103", "Determines if the write lock bit is set in the PS 1C10103 index Attributes")]
        public bool Tpm20PSWriteLock1C10103
        {
            // Write-lock state from the PS1C10103 response through PSIndexWriteLock. Failures
            // throw instead of reporting unlocked.
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm20Setup();
                    try
                    {
                        return Tpm20Info.Instance.TPM20NVReadResponsePS1C10103.PSIndexWriteLock;
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(string.Format("Unable to determine write lock status for PS Index 1C10103. Exception: {0}", ex.Message), "TPM", 4);
                        throw new TestFailureException("Unable to determine write lock status for PS Index 1C10103.");
                    }
                }
            }
        }
        /// <summary>
        /// Determines whether SGX 1C10104 Index response returned successfully
        /// </summary>
        [Pvt("/TPM/TPM2_SGX_Index/Exists1C10104", "Determines whether SGX 1C10104 Index response returned successfully")]
        public bool Tpm20SGXIndexExists1C10104
        {
            // Existence test against the SGX1C10104 response, following the same null-means-absent
            // rule.
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm20Setup();
                    try
                    {
                        return Tpm20Info.Instance.TPM20NVReadResponseSGX1C10104.SGXIndexExists;
                    }
                    catch (ArgumentNullException ex)
                    {
                        Logger.Write(string.Format("SGX 1C10104 Index response returned null Exception. Exception: {0}", ex.Message), "TPM", 4);
                        return false;
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(string.Format("Unable to determine whether SGX 1C10104 Index response returned success. Exception: {0}", ex.Message), "TPM", 4);
                        throw new TestFailureException("Failed to determine SGX 1C10104 Index exists.");
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether PPI 1C10105 Index response returned successfully
        /// </summary>
        [Pvt("/TPM/TPM2_PPI_Index/Exists1C10105", "Determines whether PPI 1C10105 Index response returned successfully")]
        public bool Tpm20PPIIndexExists1C10105
        {
            // Existence test against the PPI1C10105 response. ArgumentNullException gives false,
            // and anything else throws.
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm20Setup();
                    try
                    {
                        return Tpm20Info.Instance.TPM20NVReadResponsePPI1C10105.PPIIndexExists;
                    }
                    catch (ArgumentNullException ex)
                    {
                        Logger.Write(string.Format("PPI 1C10105 Index response returned null Exception. Exception: {0}", ex.Message), "TPM", 4);
                        return false;
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(string.Format("Unable to determine whether PPI 1C10105 Index response returned success. Exception: {0}", ex.Message), "TPM", 4);
                        throw new TestFailureException("Failed to determine PPI 1C10105 Index exists.");
                    }
                }
            }
        }

        /// <summary>
        /// Determines the hash algorithm used in PPI 1C10105 index
        /// </summary>
        [Pvt("/TPM/TPM2_PPI_Index/HashAlg1C10105", "Determines the hash algorithm used in PPI 1C10105 index")]
        public ulong Tpm20PPIHashAlg1C10105
        {
            // Hash algorithm read from the PPI1C10105 response. All failures are logged and
            // thrown.
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm20Setup();
                    try
                    {
                        return Tpm20Info.Instance.TPM20NVReadResponsePPI1C10105.PPIIndexHashAlgorithm;
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(string.Format("Unable to determine the hash algorithm used in PPI 1C10105 index. Exception: {0}", ex.Message), "TPM", 4);
                        throw new TestFailureException("Unable to determine the hash algorithm used in PPI 1C10105 index.");
                    }
                }
            }
        }

        /// <summary>
        /// Determines the size of PPI 1C10105 index
        /// </summary>
        [Pvt("/TPM/TPM2_PPI_Index/Size1C10105", "Determines the size of PPI 1C10105 index")]
        public ulong Tpm20PPIIndexSize1C10105
        {
            // Size read from the PPI1C10105 response, with the same log-then-throw handling.
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm20Setup();
                    try
                    {
                        return Tpm20Info.Instance.TPM20NVReadResponsePPI1C10105.PPIIndexSize;
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(string.Format("Unable to determine the PPI 1C10105 index size. Exception: {0}", ex.Message), "TPM", 4);
                        throw new TestFailureException("Unable to determine the PPI 1C10105 index size.");
                    }
                }
            }
        }

        /// <summary>
        /// Determines the PPI 1C10105 index Attributes
        /// </summary>
        [Pvt("/TPM/TPM2_PPI_Index/Attributes1C10105", "Determines the PPI 1C10105 index Attributes")]
        public ulong Tpm20PPIIndexAttributes1C10105
        {
            // Attributes read from the PPI1C10105 response, returned as ulong.
            get
            {
                using (new Tracer("TPM"))
                {
                    CheckBasicTpm20Setup();
                    try
                    {
                        return Tpm20Info.Instance.TPM20NVReadResponsePPI1C10105.PPIIndexAttributes;
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(string.Format("Unable to fetch the PPI 1C10105 index attribute. Exception: {0}", ex.Message), "TPM", 4);
                        throw new TestFailureException("Unable to fetch the PPI 1C10105 index attributes.");
                    }
                }
            }
        }

        /// <summary>
        /// Identifies whether the TPM is on SPI or LPC or is integrated PTT or none
        /// </summary>
        [Pvt("/TPM/BusType", "Identifies whether the TPM is on SPI or LPC or is integrated PTT or none")]
        public string TpmBusType
        {
            // Returns a readable description of how the module is attached, e.g. "TPM2 is enabled
            // on SPI", "Integrated PTT is enabled" or "TPM2 on simulator". Odd cases come back as
            // text rather than exceptions; only an exception raised inside the body, such as a
            // failed register read, is rethrown as a TestFailureException.
            get
            {
                using (new Tracer("TPM"))
                {
                    try
                    {
                        if (_tpmSimulatorRunning)
                        {
                            // Only the type name and a fixed suffix are reported; no register is
                            // read while the simulator runs.
                            return Enum.GetName(typeof(TpmPresentAndType), _tpmPresentandType) + " on simulator";

                        }

                        // With no ACPI table and no simulator, the register is never read and the
                        // not-present message is returned.
                        if (TpmEnabledInBios)
                        {
                            // PTT returns before the status register read, so its bus bits are
                            // never decoded here.
                            if (_tpmPresentandType == TpmPresentAndType.PTT)
                            {
                                return "Integrated PTT is enabled";
                            }

                            // The register is read even when the type turns out to be NoTPM, so a
                            // failed read throws before the "Unable to detect TPM" text can be
                            // returned.
                            uint txtStsFtif = DetectionEngine.Mmio.MMIoRead_32(REGOFFSET_TXT_STS_FTIF);

                            // Only a discrete 1.2 or 2.0 type is decoded. NoTPM with a table
                            // present returns "Unable to detect TPM".
                            if (_tpmPresentandType == TpmPresentAndType.TPM1 || _tpmPresentandType == TpmPresentAndType.TPM2)
                            {
                                // Read FED30800 3 LSBs for TpmType
                                string tpmBusType = String.Empty;
                                // The bus field is bits 16 through 18, shifted down. Example:
                                // 0x00010000 >> 16 gives 1, reported as LPC, and 0x00050000 >> 16
                                // gives 5, binary 101, reported as SPI.
                                if (((txtStsFtif >> 16) & FIRST_THREE_BITS_SET_MASK) == BIT_0_SET)
                                {
                                    tpmBusType = "LPC";
                                }

                                else if (((txtStsFtif >> 16) & FIRST_THREE_BITS_SET_MASK) == BIT_TWO_AND_ZERO_SET)
                                {
                                    tpmBusType = "SPI";
                                }
                                // Any other field value, e.g. 0 or 3, leaves the string empty and
                                // falls through to the not-present message.
                                if (!String.IsNullOrEmpty(tpmBusType))
                                {
                                    return string.Format("{0} is enabled on {1}",
                                        Enum.GetName(typeof(TpmPresentAndType), _tpmPresentandType), tpmBusType);
                                }
                            }
                            else
                                return "Unable to detect TPM";

                        }

                        // Reached with no ACPI table, or with a discrete type whose bus field
                        // matched neither LPC nor SPI.
                        return TestFailures.TPMDetectionError_TpmNotPresentOrDisabledInBios;
                    }
                    catch (Exception ex)
                    {
                        // The message ends with a colon and the cause travels as the inner
                        // exception, so the actual failure is found there.
                        throw new TestFailureException("Unable to detect TPM bus: ", ex);
                    }
                }
            }
        }

    }
 }
