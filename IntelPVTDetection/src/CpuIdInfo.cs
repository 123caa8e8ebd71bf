/*
 * Captures CPUID results for each processor package into a shared static list, and moves that list
 * to and from XML so the same data can later answer CPUID queries in simulation. GetCpuIdInfo
 * fills CpuPackages once from DetectionEngine.ProcessorModel, building one CpuPkgIds per package.
 * Each CpuPkgIds walks every CpuQueryType the processor reports as supported and stores one
 * CpuIdContainer per leaf and sub-leaf. WriteXml emits a CpuIdInfo element with CpuPackage
 * children and CpuId grandchildren, and ReadXml rebuilds the list from that layout. Because
 * CpuPackages is static, every reader, writer and CpuIdSim sees the same data, and loading
 * replaces whatever was captured before.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Intel.PVT.Detection.Chuck;
using Intel.PVT.Detection.Platform.PlatformLib;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Common;
using System.Text;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// This snapped performed all the DataContracts required to properly snap out the
    /// captured cpuIds, if any
    /// </summary>
    public class CpuIdInfo
    {
    	/// <summary>
    	/// Constructs a new instance of the CpuIdInfo class, or an empty instance with no data
    	/// </summary>
    	public CpuIdInfo()
		{

			// The list is static, so constructing an instance creates it only when no earlier
			// capture or load has, and any existing contents are kept.
			if (CpuPackages == null)
			{
                CpuPackages = new List<CpuPkgIds>();
			}
		}

        /// <summary>
        /// Shared by all instances and by CpuIdSim, which answers simulated queries from it; the
        /// package at index 0 answers when no processor has affinity.
        /// </summary>
        public static List<CpuPkgIds> CpuPackages { get; set; }


        /// <summary>
        /// Creates the cpuid data for each cpu package, if not yet created
        /// </summary>
        /// <returns></returns>
        public static List<CpuPkgIds> GetCpuIdInfo()
        {
            var processorModel = DetectionEngine.ProcessorModel;

            // Capture runs only while the list is null; any non-null list, even an empty one made
            // by the constructor or left by ReadXml, is returned as it is.
            if (CpuPackages == null)
            {
                CpuPackages = new List<CpuPkgIds>(processorModel.GetCPUs().Count);

                foreach (var icpp in processorModel.GetCPUs())
                {
                    // The package object doubles as the logical processor whose Id becomes
                    // PackageId; CpuIdSim later matches a processor's Id against this value.
                    CpuPackages.Add(new CpuPkgIds(((ILogicalProcessor)icpp).Id, icpp));
                }
            }

            return CpuPackages;
        }

        
        /// <summary>
    	/// Standard XmlSerialization Schema function, returns null
    	/// </summary>
    	/// <returns>Returns Null</returns>
		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Deserializes data from XML
		/// </summary>
		/// <param name="reader">XmlReader to deserialize from</param>
		public void ReadXml(XmlReader reader)
		{
            // Loaded data replaces the shared list in place rather than merging with packages
            // captured earlier.
            if (CpuPackages != null)
            {
                CpuPackages.Clear();
            }

			// Skips forward to the first CpuPackage element; the loop ends once the reader rests
			// on a node with any other name, such as the closing CpuIdInfo tag.
			reader.ReadToFollowing("CpuPackage");
			while (reader.Name == "CpuPackage")
			{
                // Package is read as a decimal number, matching the invariant-culture decimal form
                // that WriteXml writes.
                var cpu = new CpuPkgIds { PackageId = Convert.ToUInt32(reader["Package"]) };
				cpu.ReadXml(reader);
				CpuPackages.Add(cpu);
				// After the package's CpuId children are read, this moves to the next CpuPackage
				// sibling, and MoveToContent skips whitespace so the Name check sees an element or
				// end tag.
				reader.ReadToNextSibling("CpuPackage");
				reader.MoveToContent();
			}
		}

		/// <summary>
		/// Serializes data to XML
		/// </summary>
		/// <param name="writer">XmlWriter to write to</param>
		public static void WriteXml(XmlWriter writer)
		{
            writer.WriteStartElement("CpuIdInfo");
            // The attribute is written only when CpuIdSim is the active CPUID source, marking
            // output produced during simulation.
            if (DetectionEngine.CpuIdApi is CpuIdSim)
            {
                writer.WriteAttributeString("Simulated", "true");
            }
            
            // Requires CpuPackages to have been set by GetCpuIdInfo, ReadXml or the constructor;
            // each package becomes one CpuPackage element holding its CpuId elements.
            foreach (var cpu in CpuPackages)
			{
				writer.WriteStartElement("CpuPackage");
				writer.WriteAttributeString("Package", cpu.PackageId.ToString(System.Globalization.CultureInfo.InvariantCulture));
                cpu.WriteXml(writer);
				writer.WriteEndElement();
			}

			writer.WriteEndElement();
		}

        /// <summary>
        /// Holds the cpuid data captured for one cpu package
        /// </summary>
        public class CpuPkgIds : IXmlSerializable
        {
            /// <summary>
            /// Category name passed to Logger.Write and Tracer.
            /// </summary>
            private const string THIS_MODULE = "CpuIdInfo";
            // Mask for specifying most significant value in supported leaf
            // Bits [31:4] are reserved on output
            const uint DETERMINISTIC_CACHE_TYPE_MASK = 0x1F; // Bits 04 - 00: Cache type field
            /// <summary>
            /// A leaf 11 sub-leaf ends the walk when EAX bits 4:0 and EBX bits 15:0 are both zero;
            /// this mask selects the EAX part.
            /// </summary>
            const uint FEATURES_AND_PROCESSOR_TOPOLOGY_EAX_MASK = 0x1F;  //Bits [04:01] Reserved.Bits [31:05] Reserved
            /// <summary>
            /// EBX bits 15:0 hold the logical processor count at a level; a zero count helps end
            /// the leaf 11 walk and, for sub-leaf 0, marks leaf 11 unsupported.
            /// </summary>
            const uint FEATURES_AND_PROCESSOR_TOPOLOGY_EBX_MASK = 0xFFFF; //Bits [31:16] Reserved, Bits [15: 0]: Number of logical processors at this level



            /// <summary>
            /// Create a new, empty instance of <see cref="CpuPkgIds"/> class.
            /// </summary>
            public CpuPkgIds()
            {
                // ReadXml uses this form, filling the list from XML instead of querying a
                // processor.
                CpuIdList = new List<CpuIdContainer>();
            }

            /// <summary>
            /// Create a new instance of <see cref="CpuPkgIds"/> class.
            /// </summary>
            /// <param name="packageId">The package identifier.</param>
            /// <param name="cpuPackage">The cpu package.</param>
            public CpuPkgIds(UInt32 packageId, ICpuPackage cpuPackage)
            {
                // Starts with the package itself as the processor to query; the try below swaps in
                // thread 0 of core 0 so that every leaf comes from one fixed logical processor.
                var tempLogicalProcessor = (ILogicalProcessor)cpuPackage;
                
                    try
                    {
                        tempLogicalProcessor = cpuPackage.Cores[0].Threads[0];

                    }
                    catch
                    {
                        // Any failure, such as an empty Cores or Threads list, leaves the package
                        // object as the target, and capture still goes on.
                        Logger.Write("In platformDump, failed to set affinity to thread zero of CpuPackage" + packageId,
                            THIS_MODULE, 3);  
                    }

              
                
                CpuIdList = new List<CpuIdContainer>();
                PackageId = packageId;
                // Enum.GetValues yields values sorted by unsigned magnitude, so basic leaves are
                // captured before the extended leaves in the 0x80000000 range; unsupported leaves
                // store nothing.
                foreach (CpuQueryType type in Enum.GetValues(typeof(CpuQueryType)))
                {
                    if (type == CpuQueryType.VirtualToPhysical)
                    {
                        continue;   
                    }
                    if (IsInstructionSupported(type, tempLogicalProcessor))
                    {
                        if (type == CpuQueryType.DeterministicCacheParameters)
                        {
                            // Iterative loop for leaf 4 until all types of caches are collected

                            uint cacheLevel = 0;
                            while (true)
                            {
                                CpuIdContainer cpuIdContainer;
                                cpuIdContainer = new CpuIdContainer(type, cacheLevel++, tempLogicalProcessor);
                                // Sub-leaves are queried as 0, 1, 2 and so on until one reports
                                // cache type 0. For example, if sub-leaves 0 to 3 return nonzero
                                // EAX bits 4:0 and sub-leaf 4 returns 0, four containers are
                                // stored and the fifth is dropped.
                                if ((cpuIdContainer.A & DETERMINISTIC_CACHE_TYPE_MASK) == 0)
                                {
                                    //Cache type field is 0, invalid
                                    break;
                                }
                                CpuIdList.Add(cpuIdContainer);
                            }
                        }
                        else if (type == CpuQueryType.ExtendedFeaturesAndProcessorTopology)
                        {
                            // Iterative loop for leaf 11 until invalid data type is encountered
                            uint ecxInput = 0;
                            while (true)
                            {
                                CpuIdContainer cpuIdContainer;
                                cpuIdContainer = new CpuIdContainer(type, ecxInput++, tempLogicalProcessor);
                                // Stops at the first sub-leaf whose EAX bits 4:0 and EBX bits 15:0
                                // are both zero, and keeps any sub-leaf where either part is
                                // nonzero. In simulation a missing sub-leaf returns all zeros,
                                // which also ends the walk.
                                if ((cpuIdContainer.A & FEATURES_AND_PROCESSOR_TOPOLOGY_EAX_MASK) == 0 
                                    && (cpuIdContainer.B & FEATURES_AND_PROCESSOR_TOPOLOGY_EBX_MASK) == 0)
                                {
                                    //EAX and EBX masks are 0, invalid
                                    break;
                                }
                                CpuIdList.Add(cpuIdContainer);
                            }
                        }
                        else if (type == CpuQueryType.ExtendedFeaturesAndProcessorSupport)
                        {
                            // Leaf 7 must only be queried with sub-leaf as 0 (ECX = 0)
                            CpuIdContainer cpuIdContainer;
                            // Stored with EcxInput 0, the same form as the general case below, so
                            // lookups for leaf 7 must ask for sub-leaf 0.
                            cpuIdContainer = new CpuIdContainer(type, 0 , tempLogicalProcessor);
                            CpuIdList.Add(cpuIdContainer);
                        }
                        else
                        {
                            // All other leaves are captured once with ECX 0, which is also the
                            // sub-leaf CpuIdSim uses when none is given.
                            CpuIdList.Add(new CpuIdContainer(type, 0, tempLogicalProcessor));
                        }
                        
                    }
                }
            }

            /// <summary>
            /// Standard XmlSerialization Schema function, returns null
            /// </summary>
            /// <returns>Returns Null</returns>
            public XmlSchema GetSchema()
            {
                return null;
            }

            /// <summary>
            /// Deserializes data from XML
            /// </summary>
            /// <param name="reader">XmlReader to deserialize from</param>
            public void ReadXml(XmlReader reader)
            {
                // Each CpuId element is handed to CpuIdContainer.ReadXml, which reads only
                // attributes and leaves the reader where it is; the reader is then moved to the
                // next CpuId sibling here.
                reader.ReadToFollowing("CpuId");
                while (reader.Name == "CpuId")
                {
                    var tempDataContract = new CpuIdContainer();
                    tempDataContract.ReadXml(reader);
                    CpuIdList.Add(tempDataContract);
                    reader.ReadToNextSibling("CpuId");
                    reader.MoveToContent();
                }
            }

            /// <summary>
            /// Serializes data to XML
            /// </summary>
            /// <param name="writer">XmlWriter to write to</param>
            public void WriteXml(XmlWriter writer)
            {
                // Each container writes only attributes. The CpuId element around them is opened
                // here, while CpuIdInfo.WriteXml opens the enclosing CpuPackage element.
                foreach (var cpuIdData in CpuIdList)
                {
                    writer.WriteStartElement("CpuId");

                    cpuIdData.WriteXml(writer);

                    writer.WriteEndElement();
                }
            }

            
            /// <summary>
            /// Gets or sets the cpu identifier list.
            /// </summary>
            /// <value>
            /// The cpu identifier list.
            /// </value>

        // ReSharper disable MemberCanBePrivate.Local
            public List<CpuIdContainer> CpuIdList { get; set; }

        // ReSharper restore MemberCanBePrivate.Local
            /// <summary>
            /// Gets or sets the package identifier.
            /// </summary>
            /// <value>
            /// The package identifier.
            /// </value>
            public UInt32 PackageId { get; set; }


            /// <summary>
            /// Decides support by comparing the leaf number, as unsigned, with the highest leaf the
            /// processor reports. That is EAX of leaf 0 for basic leaves and EAX of
            /// EndOfExtendedFunctions for the 0x80000000 range. For example, if leaf 0 returns EAX
            /// 0xD, a leaf numbered 7 passes and one numbered 0x14 fails; if the extended query
            /// returns 0x80000008, leaf 0x80000004 passes.
            /// </summary>
            private static bool IsInstructionSupported(CpuQueryType instruction, ILogicalProcessor logicalProcessor)
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Both limits are read through DetectionEngine.CpuIdApi, so in simulation the
                    // simulated answers decide support; a missing leaf 0 reads as 0, and then only
                    // the value 0 passes.
                    CpuQueryType highestQueryType;

                    // If instruction is greater than 0x80000000, we need to check against the max
                    //  extended function supported instruction instead
                    if ((uint)instruction >= 0x80000000)
                    {
                        highestQueryType = (CpuQueryType)DetectionEngine.CpuIdApi.GetCpuIdWithLogicalProcessorAffinity(CpuQueryType.EndOfExtendedFunctions, logicalProcessor).A;
                    }
                    else
                    {
                        // We need to check against the max query type instead
                        highestQueryType = (CpuQueryType)DetectionEngine.CpuIdApi.GetCpuIdWithLogicalProcessorAffinity((CpuQueryType)0x0000, logicalProcessor).A;
                        // Determine if instruction is leaf 11, Ext Processor Topology, supported.
                        // Generic max call returns value of 10 if leaf 11 is not supported.
                        if (instruction == CpuQueryType.ExtendedFeaturesAndProcessorTopology)
                        {
                            // Leaf 11 needs a second test: even when the maximum leaf reaches it,
                            // a zero processor count in EBX bits 15:0 of sub-leaf 0 makes it
                            // unsupported. When the maximum is below it, the final comparison
                            // already returns false.
                            if ((uint)highestQueryType >= (uint)instruction)
                            {
                                if ((DetectionEngine.CpuIdApi.GetCpuIdWithLogicalProcessorAffinity(instruction, logicalProcessor).B & FEATURES_AND_PROCESSOR_TOPOLOGY_EBX_MASK) == 0)
                                {
                                    return false;
                                }
                            }
                        }
                    }

                    Logger.Write($"isInstructionSupported - instruction:{instruction} - highest: {highestQueryType}", THIS_MODULE, 3);


                    return (uint)instruction <= (uint)highestQueryType;
                }
            }

            /// <summary>
            /// Data representation of the contents of the cpuid calls. This class is used for
            /// XML serialization
            /// </summary>
            public class CpuIdContainer : IXmlSerializable, IEquatable<CpuIdContainer>
            {
                /// <summary>
                /// Initializes a new instance of the <see cref="CpuIdContainer"/> class.
                /// </summary>
                public CpuIdContainer()
                {
                }

                /// <summary>
                /// Initializes a new instance of the <see cref="CpuIdContainer"/> class.
                /// </summary>
                /// <param name="query">The query.</param>
                public CpuIdContainer(CpuQueryType query)
                {
                    QueryType = query;
                    // Queries without processor affinity and records sub-leaf 0.
                    var cpuid = DetectionEngine.CpuIdApi.GetCpuId(query);
                    A = cpuid.A;
                    B = cpuid.B;
                    C = cpuid.C;
                    D = cpuid.D;
                    EcxInput = 0;

                }
                public CpuIdContainer(CpuQueryType query, uint ecxInput, ILogicalProcessor lp)
                {
                    QueryType = query;
                    // Queries the given sub-leaf on the given logical processor; EcxInput keeps
                    // the sub-leaf so that Equals and simulated lookups can tell sub-leaves of one
                    // leaf apart.
                    var cpuid = DetectionEngine.CpuIdApi.GetCpuIdWithLogicalProcessorAffinity(query, ecxInput, lp);
                    
                    EcxInput = ecxInput;
                    A = cpuid.A;
                    B = cpuid.B;
                    C = cpuid.C;
                    D = cpuid.D;
                }

                /// <summary>
                /// Returns the schema, always null.
                /// </summary>
                /// <returns></returns>
                public XmlSchema GetSchema()
                {
                    return null;
                }

                /// <summary>
                /// Reads the XML.
                /// </summary>
                /// <param name="reader">The reader.</param>
                public void ReadXml(XmlReader reader)
                {
                    // All six attributes are hexadecimal without a prefix, as WriteXml writes
                    // them; a missing attribute gives null, which Convert.ToUInt32 turns into 0.
                    QueryType = (CpuQueryType)Enum.ToObject(typeof(CpuQueryType), Convert.ToUInt32(reader["Function"], 16));
                    EcxInput = Convert.ToUInt32(reader["Ecx_Input"], 16);
                    A = Convert.ToUInt32(reader["EAX"], 16);
                    B = Convert.ToUInt32(reader["EBX"], 16);
                    C = Convert.ToUInt32(reader["ECX"], 16);
                    D = Convert.ToUInt32(reader["EDX"], 16);
                }

                /// <summary>
                /// Writes the XML.
                /// </summary>
                /// <param name="writer">The writer.</param>
                public void WriteXml(XmlWriter writer)
                {
                    
                    // Written as uppercase hex with no prefix, so a value of 0x80000004 becomes
                    // "80000004" and an EAX of 10 becomes "A".
                    writer.WriteAttributeString("Function", Convert.ToUInt32(QueryType).ToString("X"));
                    writer.WriteAttributeString("Ecx_Input", EcxInput.ToString("X"));
                    writer.WriteAttributeString("EAX", A.ToString("X"));
                    writer.WriteAttributeString("EBX", B.ToString("X"));
                    writer.WriteAttributeString("ECX", C.ToString("X"));
                    writer.WriteAttributeString("EDX", D.ToString("X"));
                    
                    // Description and Ascii are for people reading the file; ReadXml ignores them.
                    writer.WriteAttributeString("Description", Enum.GetName(typeof(CpuQueryType), QueryType));
                    if (QueryType == CpuQueryType.VendorString1 ||
                        QueryType == CpuQueryType.ProcessorBrandString1 ||
                        QueryType == CpuQueryType.ProcessorBrandString2)
                    {
                        writer.WriteAttributeString("Ascii", AxBxCxDxToAscii());
                    }
                }



                /// <summary>
                /// Gets or sets the type of the query.
                /// </summary>
                /// <value>
                /// The type of the query.
                /// </value>
                public CpuQueryType QueryType { get; set; }

                /// <summary>
                /// Gets or sets the value processed from ECX.  Used for leaf 11.
                /// </summary>
                ///  <value>
                /// The output data for ECX value sent to processor.
                /// </value>
                public uint EcxInput { get; set; }

                /// <summary>
                /// Gets or sets the A.
                /// </summary>
                /// <value>
                /// The A.
                /// </value>
                public UInt32 A { get; set; }

                /// <summary>
                /// Gets or sets the B.
                /// </summary>
                /// <value>
                /// The B.
                /// </value>
                public UInt32 B { get; set; }

                /// <summary>
                /// Gets or sets the C.
                /// </summary>
                /// <value>
                /// The C.
                /// </value>
                public UInt32 C { get; set; }

                /// <summary>
                /// Gets or sets the D.
                /// </summary>
                /// <value>
                /// The D.
                /// </value>
                public UInt32 D { get; set; }

                #region IEquatable<CpuIdContainer> Members

                /// <summary>
                /// Determines whether the specified container holds the same data.
                /// </summary>
                /// <param name="other">The other.</param>
                /// <returns></returns>
                public bool Equals(CpuIdContainer other)
                {
                    // Compares the leaf, the sub-leaf and all four registers.
                    return (A == other.A &&
                            B == other.B &&
                            C == other.C &&
                            D == other.D &&
                            EcxInput == other.EcxInput &&
                            QueryType == other.QueryType);
                }

                /// <summary>
                /// Lays the four registers end to end in the order A, B, C, D, or B, D, C for the
                /// vendor leaf (its EAX is left out), each as four bytes
                /// in BitConverter's machine byte order. It then decodes the 16 bytes as ASCII and
                /// trims trailing NUL characters, so a string shorter than 16 bytes loses its zero
                /// padding. Other control characters are left out: XML has no place
                /// for them.
                /// </summary>
                private string AxBxCxDxToAscii()
                {
                    var enc = new ASCIIEncoding();
                    var values = new byte[16];
                    if (QueryType == CpuQueryType.VendorString1)
                    {
                        Array.Copy(BitConverter.GetBytes(B), 0, values, 0, 4);
                        Array.Copy(BitConverter.GetBytes(D), 0, values, 4, 4);
                        Array.Copy(BitConverter.GetBytes(C), 0, values, 8, 4);
                        return new string(Array.FindAll(enc.GetString(values).TrimEnd("\0".ToCharArray()).ToCharArray(), c => c >= ' '));
                    }
                    Array.Copy(BitConverter.GetBytes(A), 0, values, 0, 4);
                    Array.Copy(BitConverter.GetBytes(B), 0, values, 4, 4);
                    Array.Copy(BitConverter.GetBytes(C), 0, values, 8, 4);
                    Array.Copy(BitConverter.GetBytes(D), 0, values, 12, 4);
                    return new string(Array.FindAll(enc.GetString(values).TrimEnd("\0".ToCharArray()).ToCharArray(), c => c >= ' '));
                }

                /// <summary>
                /// Determines whether the specified <see cref="System.Object" /> is equal to this instance.
                /// </summary>
                /// <param name="obj">The object to compare with the current object.</param>
                /// <returns>
                ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
                /// </returns>
                public override bool Equals(object obj)
                {
                    // Null and non-container objects compare unequal; containers go through the
                    // typed overload.
                    return (obj != null && 
                            (obj is CpuIdContainer) &&
                            Equals((CpuIdContainer)obj));
                }

                #endregion

                /// <summary>
                /// Returns a hash code for this instance.
                /// </summary>
                /// <returns>
                /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
                /// </returns>
                public override int GetHashCode()
                {
                    // Hashes only the leaf, which keeps equal containers on equal hashes;
                    // sub-leaves of one leaf share a hash.
                    return QueryType.GetHashCode();
                }
            }
        }
    }
}
