/*
 * Models a controller hub as a PCI device plus a model string. Its virtual members for the model
 * name and VT-d and TXT support default to that string and to false. Each subclass wraps one
 * CapabilitiesStructure and decodes its model, and sometimes its capabilities, from bits of the
 * two capability words. For capabilities, a cleared bit means the feature is present. IsUnknown
 * depends only on the string passed to the base constructor, not on what GetModelString decodes
 * later.
 */
using System;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;

namespace Intel.PVT.Detection
{
    public class ControllerHub : PciExDevice
    {
        protected const String UNKNOWN = "Unknown";
        /// <summary>
        /// Set only by the constructors; IsUnknown and the base GetModelString read it.
        /// </summary>
        protected readonly String Model = "Unknown";//model of the chipset
        private readonly bool _isIch;

        /// <summary>
        /// Leaves _isIch false, so hubs built this way never count as an ICH.
        /// </summary>
        internal ControllerHub(PciExDevice dev, string model)
            : base(dev)
        {
            Model = model;
        }

        internal ControllerHub(PciExDevice dev, string model, bool isIch) 
            : base(dev)
        {
            Model = model;
            _isIch = isIch;
        }

        public bool IsUnknown 
        { 
            // Compares in lower case, so "Unknown" and "UNKNOWN" both match; subclasses that
            // decode a name are still judged by the constructor string.
            get { return Model.ToLower() == "unknown"; }
        }

        public virtual string GetModelString()
        {
            return Model;
        }

        /// <summary>
        /// Defaults to false; only some subclasses override it.
        /// </summary>
        public virtual bool IsVTdCapable
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsTxtCapable
        {
            get
            {
                return false;
            }
        }

        public bool IsICH
        {
            get
            {
                return _isIch;
            }
        }
    }

    class MCH29B0 : ControllerHub
    {

        private readonly CapabilitiesStructure _capData;

        public MCH29B0(PciExDevice dev, CapabilitiesStructure capData)
            : base(dev, "Q35")
        {
            _capData = capData;
        }

        public override string GetModelString()
        {
             return GetModel(_capData);                    
        }

        private String GetModel(CapabilitiesStructure capData)
        {
            String model = UNKNOWN;
            // Bit 50 of QW1 set yields UNKNOWN; clear keeps the constructor model.
            if (!capData.GetBitQW1(SingleBitMask.Bit50))
            {
                model = Model;
            }

            return model;
        }

        public override bool IsTxtCapable
        {
            get
            {
                // A cleared bit 11 of QW2 means TXT capable; VT-d below likewise needs bit 48 of
                // QW1 clear.
                return !_capData.GetBitQW2(SingleBitMask.Bit11);
            }
        }

        public override bool IsVTdCapable
        {
            get
            {
                return !_capData.GetBitQW1(SingleBitMask.Bit48);
            }
        }

    }


    /// <summary>
    /// Does not override IsTxtCapable or IsVTdCapable, so both report false from the base class.
    /// </summary>
    class MCH29C0 : ControllerHub
    {
        private readonly CapabilitiesStructure _capData;

        public MCH29C0(PciExDevice dev, CapabilitiesStructure capData)
            : base(dev, "G33")
        {
            _capData = capData;
        }

        public override string GetModelString()
        {
            return GetModel(_capData);
        }

        private static String GetModel(CapabilitiesStructure capData)
        {
            String model = UNKNOWN;
            // Bits 46 and 38 of QW1 select the model: clear/clear gives G33, set/clear P35,
            // clear/set G31 and set/set P31. All four cases are covered, so UNKNOWN is never
            // returned.
            if (!capData.GetBitQW1(SingleBitMask.Bit46) && !capData.GetBitQW1(SingleBitMask.Bit38))
            {
                model = "G33";
            }
            else if (capData.GetBitQW1(SingleBitMask.Bit46) && !capData.GetBitQW1(SingleBitMask.Bit38))
            {
                model = "P35";
            }
            else if (!capData.GetBitQW1(SingleBitMask.Bit46) && capData.GetBitQW1(SingleBitMask.Bit38))
            {
                model = "G31";
            }
            else if (capData.GetBitQW1(SingleBitMask.Bit46) && capData.GetBitQW1(SingleBitMask.Bit38))
            {
                model = "P31";
            }
            return model;
            
        }
    }

    class MCH2E10 : ControllerHub
    {
        private readonly CapabilitiesStructure _capData;

        public MCH2E10(PciExDevice dev, CapabilitiesStructure capData)
            : base(dev, "Q45")
        {
            _capData = capData;            
        }

        public override string GetModelString()
        {
            return GetModel(_capData);
        }

        public override bool IsTxtCapable
        {
            get
            {
                return !_capData.GetBitQW2(SingleBitMask.Bit11);
            }
        }

        public override bool IsVTdCapable
        {
            get
            {
                return !_capData.GetBitQW1(SingleBitMask.Bit48);
            }
        }

        private String GetModel(CapabilitiesStructure capData)
        {
            String model = Model;
            // Bit 50 set turns the default Q45 into Q43.
            if (capData.GetBitQW1(SingleBitMask.Bit50))
            {
                model = "Q43";
            }

            // Stores the VT-d and TXT flags on the CapabilitiesStructure as a side effect, so
            // those flags are filled only after GetModelString has run.
            capData.VTd = !capData.GetBitQW1(SingleBitMask.Bit48);
            capData.Txt = !capData.GetBitQW2(SingleBitMask.Bit11);

            return model;
        }

    }


    class MCH2E20 : ControllerHub
    {
        private readonly CapabilitiesStructure _capData;

        public MCH2E20(PciExDevice dev, CapabilitiesStructure capData)
            : base(dev, "G43")
        {
            _capData = capData;  
        }

        public override string GetModelString()
        {
            return GetModel(_capData);           
            
        }

        private static String GetModel(CapabilitiesStructure capData)
        {
            String model;
            // Bit 46 of QW1 splits the two families, and every path assigns a model. For example,
            // QW1 bit 46 clear, QW2 bit 31 clear and QW1 bit 43 set gives G45L.
            if (!capData.GetBitQW1(SingleBitMask.Bit46))
            {
                if (capData.GetBitQW2(SingleBitMask.Bit31))
                {
                    model = "G43";
                }
                else
                {
                    // To distinguish G45 from G45L,
                    // read Bit44 andBit43 of qword1 from CapData0. If both 
                    // are 0, the part is G45 and if either of them is 1, the 
                    // part is G45L.
                    if (!capData.GetBitQW1(SingleBitMask.Bit44) && !capData.GetBitQW1(SingleBitMask.Bit43))
                    {
                        model = "G45";
                    }
                    else
                    {
                        model = "G45L";
                    }
                }
            }
            else
            {
                // Any of bits 22, 21 or 20 of QW2 set gives P43.
                if (!capData.GetBitQW2(SingleBitMask.Bit22) && !capData.GetBitQW2(SingleBitMask.Bit21) && !capData.GetBitQW2(SingleBitMask.Bit20))
                {
                    model = "P45";
                }
                else
                {
                    model = "P43";
                }
            }

            return model;
        }
    }


    class MCH2A40 : ControllerHub
    {
        private readonly CapabilitiesStructure _capData;

        public MCH2A40(PciExDevice dev, CapabilitiesStructure capData)
            : base(dev, "GM45")
        {
            _capData = capData;  
        }

        public override string GetModelString()
        {
            return GetModel(_capData);
        }

        private static String GetModel(CapabilitiesStructure capData)
        {
            String model = UNKNOWN;
            bool bit42 = capData.GetBitQW1(SingleBitMask.Bit42);
            bool bit43 = capData.GetBitQW1(SingleBitMask.Bit43);
            bool bit44 = capData.GetBitQW1(SingleBitMask.Bit44);
            bool bit35 = capData.GetBitQW1(SingleBitMask.Bit35);
            bool bit36 = capData.GetBitQW1(SingleBitMask.Bit36);
            bool bit50 = capData.GetBitQW1(SingleBitMask.Bit50);
            

            // Order matters: the all-set case is tested first, so the bit42 && bit43 branch below
            // only sees bit 44 clear.
            if (bit42 && bit43 && bit44)
            {
                model = "PM45";
            }
            
            else if (bit42 && !bit43 && !bit44)
            {
                // With bits 50 and 36 clear, bit 35 clear gives GM47 and bit 35 set falls through
                // to GM45; with bit 50 set, bit 35 set or bit 36 set matches nothing and stays
                // UNKNOWN.
                if (!bit50 && !bit36 && !bit35)
                {
                    model = "GM47";
                }
                else if (!bit50 && !bit36)
                {
                    model = "GM45";
                }
                else if (bit50 && !bit36 && !bit35)
                {
                    model = "GM49";
                }

            }
            else if (!bit42 && bit43 && !bit44)
            {
                model = "GE45";
            }
            
            else if (bit42 && bit43)
            {
                if (!bit50 && bit36 && !bit35)
                {
                    model = "GL40";
                }
                else if (!bit50 && !bit36 && bit35)
                {
                    model = "GL43";
                }
            }
           
            else if (!bit42 && !bit43 && bit44)
            {
                if (!bit50 && !bit36 && bit35)
                {
                    model = "GS45";
                }
                else if (!bit50 && bit36 && !bit35)
                {
                    model = "GS40";
                }
            }

            return model;
        }

        public override bool IsVTdCapable
        {
            get
            {
                return !_capData.GetBitQW1(SingleBitMask.Bit48);
            }
        }

        public override bool IsTxtCapable
        {
            get
            {
                // TXT here comes from bit 37 of QW1 rather than bit 11 of QW2.
                return !_capData.GetBitQW1(SingleBitMask.Bit37);
            }
        }

    }

    class MCH2A10 : ControllerHub
    {
        private readonly CapabilitiesStructure _capData;

        /// <summary>
        /// The base model "Unknown" makes IsUnknown true even when GetModel decodes a name.
        /// </summary>
        public MCH2A10(PciExDevice dev, CapabilitiesStructure capData)
            : base(dev, "Unknown")
        {
            _capData = capData;  
        }

        public override string GetModelString()
        {
            return GetModel(_capData);
        }

        private static String GetModel(CapabilitiesStructure capData)
        {
            String model = UNKNOWN;
            bool bit42 = capData.GetBitQW1(SingleBitMask.Bit42);
            bool bit43 = capData.GetBitQW1(SingleBitMask.Bit43);
            bool bit44 = capData.GetBitQW1(SingleBitMask.Bit44);

            // Only these two patterns of bits 42, 43 and 44 give a name; any case with bit 42
            // clear stays UNKNOWN.
            if (bit42 && !bit43 && !bit44)
            {
                model = "GME965";
            }
            
            else if (bit42 && bit43 && !bit44 )
            {
                model = "GLE960";
            }
            
            return model;
        }

    }


    class MCH2A00 : ControllerHub
    {
        private readonly CapabilitiesStructure _capData;

        public MCH2A00(PciExDevice dev, CapabilitiesStructure capData)
            : base(dev, "Unknown")
        {
            _capData = capData;  
        }

        public override string GetModelString()
        {
            return GetModel(_capData);
        }

        private static String GetModel(CapabilitiesStructure capData)
        {
            String model = UNKNOWN;
            bool bit42 = capData.GetBitQW1(SingleBitMask.Bit42);
            bool bit43 = capData.GetBitQW1(SingleBitMask.Bit43);
            bool bit44 = capData.GetBitQW1(SingleBitMask.Bit44);
            bool bit28 = capData.GetBitQW1(SingleBitMask.Bit28);
            bool bit29 = capData.GetBitQW1(SingleBitMask.Bit29);
            
            // The branches narrow in order. After the first two, bit42 && bit43 only sees bit 44
            // clear, and the last branch only sees bit 43 clear with bit 44 set: bits 42 and 44
            // set with 43 clear give GT965.
            if (bit42 && !bit43 && !bit44)
            {
                model = "GM965";
            }
            
            else if (bit42 && bit43 && bit44)
            {
                // Bits 28 and 29 both clear give XM965; either one set gives PM965.
                if (!bit28 && !bit29)
                {
                    model = "XM965";
                }
                else
                {
                    model = "PM965";
                }
            }
            
            else if (bit42 && bit43)
            {
                model = "GL960";
            }
            
            else if (bit42)
            {
                model = "GT965";
            }
            
            return model;
        }
    }
}
