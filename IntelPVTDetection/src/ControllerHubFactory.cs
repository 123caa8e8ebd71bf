/*
 * Turns a PCI device's vendor and device IDs into a controller hub object that carries a model
 * string, and writes one log entry on the way in and one on the way out. CreateControllerHub first
 * checks for the one vendor ID the table covers, 0x8086, and then switches on the device ID. Most
 * IDs build a plain ControllerHub with a fixed model string, and some of those also pass true as a
 * third argument. A handful of IDs build dedicated MCH types instead, each handed a
 * CapabilitiesStructure built over the factory's PCI Express configuration object. That
 * configuration object is fixed when the factory is constructed, either taken from DetectionEngine
 * or injected, and only the MCH branches read it.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// Factory class for creating ControllerHub classes
    /// </summary>
    internal class ControllerHubFactory
    {
        #region Fields

        /// <summary>
        /// PCI Express configuration object handed to every CapabilitiesStructure the MCH branches
        /// build; it is set once in a constructor and never reassigned, and nothing else in this
        /// class reads it.
        /// </summary>
        private readonly IPciExpressCfg _pciCfg;

        /// <summary>
        /// Passed as the category argument of every Logger.Write call here, so the entry and exit
        /// lines of one lookup share a category and can be filtered together.
        /// </summary>
        private const string THIS_MODULE = "ControllerHubFactory";
        /// <summary>
        /// Model string used both when the vendor ID does not match and when a matching vendor's
        /// device ID hits no case, so callers get the same marker for either failure.
        /// </summary>
        private const string UNKNOWN = "Unknown";
        private const uint MCH_DEVICE_NUMBER = 0u;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Constructs a ControllerHubFactory
        /// </summary>
        internal ControllerHubFactory()
        {
            // Takes the configuration object shared through DetectionEngine, so every factory
            // built this way reads through the same object; it is captured here once, and later
            // changes to the DetectionEngine property do not reach an existing factory.
            _pciCfg = DetectionEngine.PciExpressCfg;
        }

        /// <summary>
        /// DI constructs a ControllerHubFactory
        /// </summary>
        /// <param name="cfg">Object derived off of IPciExpressCfg</param>
        internal ControllerHubFactory(IPciExpressCfg cfg)
        {
            // Stores whatever object is passed, with no null check; a null only matters once an
            // MCH device ID is looked up, because only those branches hand _pciCfg on.
            _pciCfg = cfg;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Creates a ControllerHub class based on Chipset/ControllerHub
        /// </summary>
        /// <param name="dev">Accepts a device, so that a caller can create and pass in a PciExDevice</param>
        /// <returns>ControllerHub class of the requested device</returns>
        internal ControllerHub CreateControllerHub(PciExDevice dev)
        {
            // dev is dereferenced here before anything else, so the caller must supply a device;
            // the two IDs are read once and reused for the vendor test, the switch and the log
            // text.
            var vendorId = dev.VendorID;
            var deviceId = dev.DeviceID;
            ControllerHub hub;
            // Builds the shared description once so the exit line can repeat it. The X format
            // gives uppercase hex with no padding, so vendor 0x8086 with device 0x1E44 logs as
            // "Vendor ID 0x8086, Dev ID: 0x1E44", and device 0x0681 logs as "0x681".
            var start = $"CreateControllerHub for {dev.Bdf.AsString()}, Vendor ID 0x{vendorId:X}, Dev ID: 0x{deviceId:X}";
            // Third argument is the Enterprise Library priority; the exit line uses the same
            // priority, so both lines pass or fail the same priority filter.
            Logger.Write("Entering: " + start, THIS_MODULE, 3);

            // The vendor is tested before the device ID, so a device from another vendor whose
            // device ID happens to equal one of the cases below still comes back as Unknown rather
            // than getting a model name.
            if(vendorId != 0x8086)
            {
                hub = new ControllerHub(dev, UNKNOWN);
            }
            else
            {
                // C# forbids duplicate case labels, so each device ID can map to exactly one
                // result; adding an ID that is already listed, in either letter case, fails to
                // compile rather than shadowing the earlier entry.
                switch(deviceId)
                {
                    // Two device IDs share one model string through fall-through; both build
                    // identical hubs.
                    case 0x1D40:
                    case 0x1D41:
                        hub = new ControllerHub(dev, "C600_series");
                        break;

                    // Entries with a CS_ prefix and those with a plain model name sit side by side
                    // in the same ID range; each ID still resolves only to its own string.
                    case 0x1E41:
                        hub = new ControllerHub(dev, "CS_PP_DESKTOP");
                        break;
                    case 0x1E42:
                        hub = new ControllerHub(dev, "CS_PP_MOBILE");
                        break;
                    case 0x1E43:
                        hub = new ControllerHub(dev, "CS_PP_MOBILE_SFF");
                        break;
                    case 0x1E44:
                        hub = new ControllerHub(dev, "Z77");
                        break;
                    case 0x1E46:
                        hub = new ControllerHub(dev, "Z75");
                        break;
                    case 0x1E47:
                        hub = new ControllerHub(dev, "Q77");
                        break;
                    case 0x1E48:
                        hub = new ControllerHub(dev, "Q75");
                        break;
                    case 0x1E49:
                        hub = new ControllerHub(dev, "B75");
                        break;
                    case 0x1E4A:
                        hub = new ControllerHub(dev, "H77");
                        break;
                    case 0x1E53:
                        hub = new ControllerHub(dev, "C216");
                        break;
                    case 0x1E55:
                        hub = new ControllerHub(dev, "QM77");
                        break;
                    case 0x1E56:
                        hub = new ControllerHub(dev, "QS77");
                        break;
                    case 0x1E57:
                        hub = new ControllerHub(dev, "HM77");
                        break;
                    case 0x1E58:
                        hub = new ControllerHub(dev, "UM77");
                        break;
                    case 0x1E59:
                        hub = new ControllerHub(dev, "HM76");
                        break;
                    case 0x1E5D:
                        hub = new ControllerHub(dev, "HM75");
                        break;
                    // The 0x1C41 to 0x1C5C range sits after the 0x1E range, but switch order has
                    // no effect on matching, so entries can be grouped in any order.
                    case 0x1C41:
                        hub = new ControllerHub(dev, "CS_CP_MOBILE_SFF");
                        break;
                    case 0x1C42:
                        hub = new ControllerHub(dev, "CS_CP_DESKTOP");
                        break;
                    case 0x1C43:
                        hub = new ControllerHub(dev, "CS_CP_MOBILE");
                        break;
                    case 0x1C44:
                        hub = new ControllerHub(dev, "Z68");
                        break;
                    case 0x1C46:
                        hub = new ControllerHub(dev, "P67");
                        break;
                    case 0x1C47:
                        hub = new ControllerHub(dev, "UM67");
                        break;
                    case 0x1C49:
                        hub = new ControllerHub(dev, "HM65");
                        break;
                    case 0x1C4A:
                        hub = new ControllerHub(dev, "H67");
                        break;
                    case 0x1C4B:
                        hub = new ControllerHub(dev, "HM67");
                        break;
                    case 0x1C4C:
                        hub = new ControllerHub(dev, "Q65");
                        break;
                    case 0x1C4D:
                        hub = new ControllerHub(dev, "QS67");
                        break;
                    case 0x1C4E:
                        hub = new ControllerHub(dev, "Q67");
                        break;
                    case 0x1C4F:
                        hub = new ControllerHub(dev, "QM67");
                        break;
                    case 0x1C50:
                        hub = new ControllerHub(dev, "B65");
                        break;
                    case 0x1C52:
                        hub = new ControllerHub(dev, "C202");
                        break;
                    case 0x1C54:
                        hub = new ControllerHub(dev, "C204");
                        break;
                    case 0x1C56:
                        hub = new ControllerHub(dev, "C206");
                        break;
                    case 0x1C5C:
                        hub = new ControllerHub(dev, "H61");
                        break;

                    // Entries from here on that pass true as a third argument differ from the
                    // plain entries only in that argument; the exit log reports hub.IsICH, so it
                    // shows which form a lookup took.
                    case 0x27B0:
                        hub = new ControllerHub(dev, "ICH7DH", true);
                        break;
                    case 0x27BD:
                        hub = new ControllerHub(dev, "ICH7M_DH", true);
                        break;

                    // The 0x2811 to 0x2815 group uses the same three-argument form as the entries
                    // above it.
                    case 0x2811:
                        hub = new ControllerHub(dev, "ICH8ME", true);
                        break;
                    case 0x2812:
                        hub = new ControllerHub(dev, "ICH8DH", true);
                        break;
                    case 0x2814:
                        hub = new ControllerHub(dev, "ICH8DO", true);
                        break;
                    case 0x2815:
                        hub = new ControllerHub(dev, "ICH8M", true);
                        break;

                    // In this group every ID from 0x2910 to 0x2919 passes true, except that
                    // 0x2913, 0x2915 and 0x2917 are not all present: 0x2913 and 0x2915 are absent
                    // and fall to the default Unknown.
                    case 0x2910:
                        hub = new ControllerHub(dev, "ICH9_ENG", true);
                        break;
                    case 0x2911:
                        hub = new ControllerHub(dev, "ICH9M", true);
                        break;
                    case 0x2912:
                        hub = new ControllerHub(dev, "ICH9DH", true);
                        break;
                    case 0x2914:
                        hub = new ControllerHub(dev, "ICH9DO", true);
                        break;
                    case 0x2916:
                        hub = new ControllerHub(dev, "ICH9R", true);
                        break;
                    case 0x2917:
                        hub = new ControllerHub(dev, "ICH9ME", true);
                        break;
                    case 0x2918:
                        hub = new ControllerHub(dev, "ICH9_BASE", true);
                        break;
                    case 0x2919:
                        hub = new ControllerHub(dev, "ICH9M_BASE", true);
                        break;
                    // These two entries use the two-argument form even though they sit beside
                    // three-argument ones, so their hubs are built without the extra true.
                    case 0x29D0:
                        hub = new ControllerHub(dev, "Q33");
                        break;
                    case 0x2A1E:
                        hub = new ControllerHub(dev, "ICH10DH_ENG");
                        break;

                    // The 0x2E00 to 0x2E90 entries are interleaved with MCH IDs 0x2E10 and 0x2E20
                    // further down; those two do not appear in this group.
                    case 0x2E00:
                        hub = new ControllerHub(dev, "CS_EL_SUPERSKU");
                        break;
                    case 0x2E30:
                        hub = new ControllerHub(dev, "G41");
                        break;
                    case 0x2E40:
                        hub = new ControllerHub(dev, "CS_82B43_BASE");
                        break;
                    case 0x2E90:
                        hub = new ControllerHub(dev, "CS_82B43_SOFTSKU");
                        break;
                    // The 0x3A entries pass true again, while the 0x3B group that follows uses the
                    // two-argument form throughout.
                    case 0x3A10:
                        hub = new ControllerHub(dev, "ICH10DO_ENG", true);
                        break;
                    case 0x3A14:
                        hub = new ControllerHub(dev, "ICH10DO", true);
                        break;
                    case 0x3A16:
                        hub = new ControllerHub(dev, "ICH10R", true);
                        break;
                    case 0x3A18:
                        hub = new ControllerHub(dev, "ICH10", true);
                        break;
                    case 0x3A1A:
                        hub = new ControllerHub(dev, "ICH10D", true);
                        break;
                    case 0x3A1E:
                        hub = new ControllerHub(dev, "ICH10_SAMPLE", true);
                        break;
                    // Not every ID in 0x3B00 to 0x3B1E is listed; 0x3B0C, 0x3B10 and the other
                    // gaps fall to the default Unknown.
                    case 0x3B00:
                        hub = new ControllerHub(dev, "CS_IP_DESKTOP");
                        break;
                    case 0x3B01:
                        hub = new ControllerHub(dev, "CS_IP_MOBILE");
                        break;
                    case 0x3B02:
                        hub = new ControllerHub(dev, "P55");
                        break;
                    case 0x3B03:
                        hub = new ControllerHub(dev, "PM55");
                        break;
                    case 0x3B04:
                        hub = new ControllerHub(dev, "P57");
                        break;
                    case 0x3B05:
                        hub = new ControllerHub(dev, "PM57");
                        break;
                    case 0x3B06:
                        hub = new ControllerHub(dev, "H55");
                        break;
                    case 0x3B07:
                        hub = new ControllerHub(dev, "QM57");
                        break;
                    case 0x3B08:
                        hub = new ControllerHub(dev, "H57");
                        break;
                    case 0x3B09:
                        hub = new ControllerHub(dev, "HM55");
                        break;
                    case 0x3B0A:
                        hub = new ControllerHub(dev, "Q57");
                        break;
                    case 0x3B0B:
                        hub = new ControllerHub(dev, "HM57");
                        break;
                    case 0x3B0D:
                        hub = new ControllerHub(dev, "CS_IP_MOBILE_SFF");
                        break;
                    case 0x3B0E:
                        hub = new ControllerHub(dev, "B55_BASE");
                        break;
                    case 0x3B0F:
                        hub = new ControllerHub(dev, "QS57");
                        break;
                    case 0x3B12:
                        hub = new ControllerHub(dev, "CS_3400");
                        break;
                    case 0x3B14:
                        hub = new ControllerHub(dev, "CS_3420");
                        break;
                    case 0x3B16:
                        hub = new ControllerHub(dev, "CS_3450");
                        break;
                    case 0x3B1E:
                        hub = new ControllerHub(dev, "B55_SOFTSKU");
                        break;

                    // MCH Devices
                    case 0x29B0:
                        // Each MCH case returns its own type at once instead of assigning hub, so
                        // it skips the shared exit log line below; only the entry line is written
                        // for these devices.
                        return new MCH29B0(dev, new CapabilitiesStructure(_pciCfg, 0x0, 0x0, 0x0));

                    // Every MCH branch builds a new CapabilitiesStructure over _pciCfg with the
                    // same three zero arguments, so each call gets its own structure and none is
                    // shared between hubs.
                    case 0x29C0:
                        return new MCH29C0(dev, new CapabilitiesStructure(_pciCfg, 0x0, 0x0, 0x0));

                    // The MCH cases are scattered by ID rather than sorted; 0x2A00 and 0x2A10 sit
                    // near the 0x2A1E hub entry above, but each label matches only its exact
                    // value.
                    case 0x2A00:
                        return new MCH2A00(dev, new CapabilitiesStructure(_pciCfg, 0x0, 0x0, 0x0));

                    case 0x2A10:
                        return new MCH2A10(dev, new CapabilitiesStructure(_pciCfg, 0x0, 0x0, 0x0));

                    // 0x2E10 and 0x2E20 sit inside the 0x2E hub ID range, yet they take this MCH
                    // path, not the plain ControllerHub path.
                    case 0x2E10:
                        return new MCH2E10(dev, new CapabilitiesStructure(_pciCfg, 0x0, 0x0, 0x0));

                    case 0x2E20:
                        return new MCH2E20(dev, new CapabilitiesStructure(_pciCfg, 0x0, 0x0, 0x0));

                    // 0x2A40 is the last MCH entry; after it, every remaining case assigns hub and
                    // breaks, so control always reaches the exit log.
                    case 0x2A40:
                        return new MCH2A40(dev, new CapabilitiesStructure(_pciCfg, 0x0, 0x0, 0x0));

                    // From here the plain two-argument form is used for all remaining entries;
                    // none of them passes true.
                    case 0x8C41:
                        hub = new ControllerHub(dev, "CS_LP_MOBILE");
                        break;
                    case 0x8C42:
                        hub = new ControllerHub(dev, "CS_LP_DESKTOP");
                        break;
                    case 0x8C44:
                        hub = new ControllerHub(dev, "Z87");
                        break;
                    case 0x8C46:
                        hub = new ControllerHub(dev, "Z85");
                        break;
                    case 0x8C49:
                        hub = new ControllerHub(dev, "HM86");
                        break;
                    case 0x8C4A:
                        hub = new ControllerHub(dev, "H87");
                        break;
                    case 0x8C4B:
                        hub = new ControllerHub(dev, "HM87");
                        break;
                    case 0x8C4C:
                        hub = new ControllerHub(dev, "Q85");
                        break;
                    case 0x8C4E:
                        hub = new ControllerHub(dev, "Q87");
                        break;
                    case 0x8C4F:
                        hub = new ControllerHub(dev, "QM87");
                        break;
                    case 0x8C50:
                        hub = new ControllerHub(dev, "B85");
                        break;
                    case 0x8C52:
                        hub = new ControllerHub(dev, "C222");
                        break;
                    case 0x8C54:
                        hub = new ControllerHub(dev, "C224");
                        break;
                    case 0x8C56:
                        hub = new ControllerHub(dev, "C226");
                        break;
                    case 0x8C5C:
                        hub = new ControllerHub(dev, "H81");
                        break;
                    // The 0x9C41 to 0x9C45 IDs use odd values only; the even IDs in between are
                    // not listed and come back Unknown.
                    case 0x9C41:
                        hub = new ControllerHub(dev, "CS_LP_ULT");
                        break;
                    case 0x9C43:
                        hub = new ControllerHub(dev, "LP_ULT_PREMIUM");
                        break;
                    case 0x9C45:
                        hub = new ControllerHub(dev, "LP_ULT_MAINSTREAM");
                        break;
                    // Three entries from the 0x8D40 range, with gaps such as 0x8D41 falling to the
                    // default.
                    case 0x8D40:
                        hub = new ControllerHub(dev, "CS_WBG");
                        break;
                    case 0x8D44:
                        hub = new ControllerHub(dev, "C612");
                        break;
                    case 0x8D47:
                        hub = new ControllerHub(dev, "WBG_X");
                        break;

                    // Eight IDs from 0x9CC1 to 0x9CCB, each mapping to its own WPT_ string; the
                    // values between them that are not listed come back Unknown.
                    case 0x9CC1:
                        hub = new ControllerHub(dev, "WPT_HSW_U_FFES");
                        break;
                    case 0x9CC2:
                        hub = new ControllerHub(dev, "WPT_BDW_U_FFES");
                        break;
                    case 0x9CC3:
                        hub = new ControllerHub(dev, "WPT_BDW_U_PREMIUM");
                        break;
                    case 0x9CC5:
                        hub = new ControllerHub(dev, "WPT_BDW_U_BASE");
                        break;
                    case 0x9CC6:
                        hub = new ControllerHub(dev, "WPT_BDW_Y_FFES");
                        break;
                    case 0x9CC7:
                        hub = new ControllerHub(dev, "WPT_BDW_Y_PREMIUM");
                        break;
                    case 0x9CC9:
                        hub = new ControllerHub(dev, "WPT_BDW_Y_BASE");
                        break;
                    case 0x9CCB:
                        hub = new ControllerHub(dev, "WPT_BDW_H_PERFORMANCE");
                        break;

                    // Six consecutive IDs, 0x8CC1 to 0x8CC6, each with a distinct model string.
                    case 0x8CC1:
                        hub = new ControllerHub(dev, "NINE_SERIES_MB_FFES");
                        break;
                    case 0x8CC2:
                        hub = new ControllerHub(dev, "NINE_SERIES_DT_FFES");
                        break;
                    case 0x8CC3:
                        hub = new ControllerHub(dev, "HM97");
                        break;
                    case 0x8CC4:
                        hub = new ControllerHub(dev, "Z97");
                        break;
                    case 0x8CC5:
                        hub = new ControllerHub(dev, "QM97");
                        break;
                    case 0x8CC6:
                        hub = new ControllerHub(dev, "H97");
                        break;

                    // Sunrise Point (100-series)
                    case 0x9D41:
                        // 0x9D42 and the later 0x9D44, 0x9D45 and 0x9D47 all produce
                        // SPT_SKL_LP_UNKNOWN_SKU, so that string alone does not identify which of
                        // these four IDs was read.
                        hub = new ControllerHub(dev, "SPT_SKL_LP_FFES");
                        break;
                    case 0x9D42:
                        hub = new ControllerHub(dev, "SPT_SKL_LP_UNKNOWN_SKU");
                        break;
                    case 0x9D43:
                        hub = new ControllerHub(dev, "SPT_SKL_U_BASE");
                        break;
                    case 0x9D46:
                        hub = new ControllerHub(dev, "SPT_SKL_Y_PREMIUM");
                        break;
                    // Lowercase hex digits are the same value as uppercase in C#, so 0x9d44
                    // matches a device ID of 0x9D44 exactly as the uppercase entries match theirs.
                    case 0x9d44:
                    case 0x9d45:
                    case 0x9D47:
                        hub = new ControllerHub(dev, "SPT_SKL_LP_UNKNOWN_SKU");
                        break;
                    case 0x9D48:
                        hub = new ControllerHub(dev, "SPT_SKL_U_PREMIUM");
                        break;
                    case 0x9D4B:
                        hub = new ControllerHub(dev, "SPT_KBL_Y_PREMIUM_HDCP");
                        break;
                    case 0x9D4E:
                        hub = new ControllerHub(dev, "SPT_KBL_U_PREMIUM_HDCP");
                        break;
                    case 0x9D50:
                        hub = new ControllerHub(dev, "SPT_KBL_U_BASE_HDCP");
                        break;
                    case 0x9D53:
                        hub = new ControllerHub(dev, "SPT_KBL_U_BASE");
                        break;
                    case 0x9D56:
                        hub = new ControllerHub(dev, "SPT_KBL_Y_PREMIUM");
                        break;
                    case 0x9D58:
                        hub = new ControllerHub(dev, "SPT_KBL_U_PREMIUM");
                        break;
                    // 0x9D51 is placed after 0x9D58 rather than in numeric order; placement does
                    // not change which case a value matches.
                    case 0x9D51:
                        hub = new ControllerHub(dev, "SPT_KBL_UY_FFES_HDCP");
                        break;

                    // 0xA142 is listed after 0xA148 and 0xA14A follows 0xA154; the switch matches
                    // by value only, so this ordering changes nothing.
                    case 0xA141:
                        hub = new ControllerHub(dev, "SPT_SKL_H_FFES");
                        break;
                    case 0xA143:
                        hub = new ControllerHub(dev, "H110");
                        break;
                    case 0xA144:
                        hub = new ControllerHub(dev, "H170");
                        break;
                    case 0xA145:
                        hub = new ControllerHub(dev, "Z170");
                        break;
                    case 0xA146:
                        hub = new ControllerHub(dev, "Q170");
                        break;
                    case 0xA147:
                        hub = new ControllerHub(dev, "Q150");
                        break;
                    case 0xA148:
                        hub = new ControllerHub(dev, "B150");
                        break;
                    case 0xA142:
                        hub = new ControllerHub(dev, "SPT_SKL_H_FFES_LOCKED");
                        break;
                    case 0xA149:
                        hub = new ControllerHub(dev, "C236");
                        break;
                    case 0xA150:
                        hub = new ControllerHub(dev, "CM236");
                        break;
                    case 0xA152:
                        hub = new ControllerHub(dev, "HM175");
                        break;
                    case 0xA153:
                        hub = new ControllerHub(dev, "QM175");
                        break;
                    case 0xA154:
                        hub = new ControllerHub(dev, "CM238");
                        break;
                    case 0xA14A:
                        hub = new ControllerHub(dev, "C232");
                        break;
                    case 0xA14B:
                        hub = new ControllerHub(dev, "SPT_SKL_H_SVR_UNLOCKED");
                        break;
                    case 0xA14C:
                        hub = new ControllerHub(dev, "SPT_SKL_H_SVR_ESPI_ENABLE");
                        break;
                    case 0xA14D:
                        hub = new ControllerHub(dev, "QM170");
                        break;
                    case 0xA14E:
                        hub = new ControllerHub(dev, "HM170");
                        break;

                    // Two separate ID ranges, 0xA241 to 0xA246 and 0xA1C1 to 0xA1CA, both yield
                    // LBG_ model strings; 0xA1C8 and 0xA1C9 are not listed and come back Unknown.
                    case 0xA241:
                        hub = new ControllerHub(dev, "LBG_NS");
                        break;
                    case 0xA242:
                        hub = new ControllerHub(dev, "LBG_4_FFES");
                        break;
                    case 0xA243:
                        hub = new ControllerHub(dev, "LBG_T80_FFES");
                        break;
                    case 0xA244:
                        hub = new ControllerHub(dev, "LBG_DEVID_A244");
                        break;
                    case 0xA245:
                        hub = new ControllerHub(dev, "LBG_T_SUPERSKU");
                        break;
                    case 0xA246:
                        hub = new ControllerHub(dev, "LBG_L_SUPERSKU");
                        break;
                    case 0xA1C1:
                        hub = new ControllerHub(dev, "LBG_1G");
                        break;
                    case 0xA1C2:
                        hub = new ControllerHub(dev, "LBG_2");
                        break;
                    case 0xA1C3:
                        hub = new ControllerHub(dev, "LBG_4");
                        break;
                    case 0xA1C4:
                        hub = new ControllerHub(dev, "LBG_E");
                        break;
                    case 0xA1C5:
                        hub = new ControllerHub(dev, "LBG_M");
                        break;
                    case 0xA1C6:
                        hub = new ControllerHub(dev, "LBG_T");
                        break;
                    case 0xA1C7:
                        hub = new ControllerHub(dev, "LBG_LP");
                        break;
                    case 0xA1CA:
                        hub = new ControllerHub(dev, "LBG_C629");
                        break;

                    // This group is out of numeric order, with 0xA2D2, 0xA2D3 and 0xA2CE before
                    // 0xA2C9; each value still maps only to its own string.
                    case 0xA2C0:
                        hub = new ControllerHub(dev, "KBL_H_ES_DT_FFES");
                        break;
                    case 0xA2C1:
                        hub = new ControllerHub(dev, "KBL_H_DT_SUPER_SKU");
                        break;
                    case 0xA2C4:
                        hub = new ControllerHub(dev, "H270");
                        break;
                    case 0xA2C5:
                        hub = new ControllerHub(dev, "Z270");
                        break;
                    case 0xA2C6:
                        hub = new ControllerHub(dev, "Q270");
                        break;
                    case 0xA2C7:
                        hub = new ControllerHub(dev, "Q250");
                        break;
                    case 0xA2C8:
                        hub = new ControllerHub(dev, "B250");
                        break;
                    case 0xA2D2:
                        hub = new ControllerHub(dev, "X299");
                        break;
                    case 0xA2D3:
                        hub = new ControllerHub(dev, "C422");
                        break;
                    case 0xA2CE:
                        hub = new ControllerHub(dev, "KBL_H_ES_HEDT_WS_FFES");
                        break;
                    case 0xA2C9:
                        hub = new ControllerHub(dev, "Z370");
                        break;

                    // 0xA301 and 0xA310 bracket the other 0xA30x entries; IDs such as 0xA302 and
                    // 0xA30B are not listed and fall to the default.
                    case 0xA301:
                        hub = new ControllerHub(dev, "CNL_H_CLIENT_FFES");
                        break;
                    case 0xA310:
                        hub = new ControllerHub(dev, "CNL_H_SERVER_FFES");
                        break;
                    case 0xA306:
                        hub = new ControllerHub(dev, "Q370");
                        break;
                    case 0xA304:
                        hub = new ControllerHub(dev, "H370");
                        break;
                    case 0xA305:
                        hub = new ControllerHub(dev, "Z390");
                        break;
                    case 0xA307:
                        hub = new ControllerHub(dev, "Q360");
                        break;
                    case 0xA308:
                        hub = new ControllerHub(dev, "B360");
                        break;
                    case 0xA303:
                        hub = new ControllerHub(dev, "H310");
                        break;
                    // 0xA30a and 0xA30d are written in lowercase but equal 0xA30A and 0xA30D, so
                    // adding an uppercase label for either value would be a duplicate-label
                    // compile error.
                    case 0xA30a:
                        hub = new ControllerHub(dev, "C242");
                        break;
                    case 0xA309:
                        hub = new ControllerHub(dev, "C246");
                        break;
                    case 0xA30d:
                        hub = new ControllerHub(dev, "HM370");
                        break;
                    case 0xA30C:
                        hub = new ControllerHub(dev, "QM370");
                        break;
                    case 0xA30E:
                        hub = new ControllerHub(dev, "CM246");
                        break;

                    // 0x9D82 is absent from this 0x9D81 to 0x9D86 group and would come back
                    // Unknown.
                    case 0x9D81:
                        hub = new ControllerHub(dev, "CPT_CFL_LP_U_FFES");
                        break;
                    case 0x9D86:
                        hub = new ControllerHub(dev, "CPT_CFL_LP_Y_FFES");
                        break;
                    case 0x9D83:
                        hub = new ControllerHub(dev, "CPT_CFL_LP_Y_PREMIUM");
                        break;
                    case 0x9D84:
                        hub = new ControllerHub(dev, "CPT_CFL_LP_U_PREMIUM");
                        break;
                    case 0x9D85:
                        hub = new ControllerHub(dev, "CPT_CFL_LP_U_BASE");
                        break;
                    // The 0x06xx IDs have a leading zero digit, which the log format drops: 0x0684
                    // logs as "0x684", so a search of the logs should leave the zero out.
                    case 0x0681:
                        hub = new ControllerHub(dev, "CML_CLIENT_FFES");
                        break;
                    case 0x0684:
                        hub = new ControllerHub(dev, "H470");
                        break;
                    case 0x0685:
                        hub = new ControllerHub(dev, "Z490");
                        break;
                    case 0x0687:
                        hub = new ControllerHub(dev, "Q470");
                        break;
                    case 0x0688:
                        hub = new ControllerHub(dev, "B460");
                        break;
                    case 0x0689:
                        hub = new ControllerHub(dev, "C256");
                        break;
                    case 0x068A:
                        hub = new ControllerHub(dev, "C252");
                        break;
                    case 0x068C:
                        hub = new ControllerHub(dev, "QM470");
                        break;
                    case 0x068D:
                        hub = new ControllerHub(dev, "HM470");
                        break;
                    case 0x068E:
                        hub = new ControllerHub(dev, "WM490");
                        break;
                    case 0x0690:
                        hub = new ControllerHub(dev, "CML_SERVER_FFES");
                        break;
                    case 0x0695:
                        hub = new ControllerHub(dev, "CML_MOBILE_FFES");
                        break;
                    case 0x0697:
                        hub = new ControllerHub(dev, "W480");
                        break;
                    // The final listed group covers 0x0281, 0x0284 and 0x0285; 0x0282 and 0x0283
                    // are not listed.
                    case 0x0281:
                        hub = new ControllerHub(dev, "CML_LP_U_FFES");
                        break;
                    case 0x0284:
                        hub = new ControllerHub(dev, "CML_LP_U_PREMIUM");
                        break;
                    case 0x0285:
                        hub = new ControllerHub(dev, "CML_LP_U_BASE");
                        break;
                    // Any device ID from the matching vendor with no case here gets the same
                    // Unknown model as a foreign vendor, so the two cases cannot be told apart
                    // from the model string alone, only from the logged vendor ID.
                    default:
                        hub = new ControllerHub(dev, UNKNOWN);
                        break;
                }
            }

            // Reuses the entry text so one lookup's two log lines can be matched; for vendor
            // 0x8086 and device 0x1E44 it ends with "Model: " followed by whatever GetModelString
            // returns for the Z77 hub, then the IsICH value.
            var end = "Exiting: " + start + ", Model: " + hub.GetModelString() + ", Is ICH: " + hub.IsICH.ToString();
            // Written at the same category and priority as the entry line; it is reached on every
            // path except the MCH returns above.
            Logger.Write(end, THIS_MODULE, 3);
            // Never null on this path: every branch that breaks out of the switch, and the
            // foreign-vendor branch, assigns a new ControllerHub first.
            return hub;
        }

        #endregion Methods
    }
}
