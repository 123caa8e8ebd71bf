/*
 * Reports graphics adapter details and Intel graphics driver state as named PVT attributes through
 * one shared Graphics instance. Adapter makers and models come from a GraphicsAdapters object
 * built over DetectionEngine.PciExpressCfg. Any adapter whose manufacturer contains the word
 * Microsoft is dropped, and the numbered properties pick the first or second entry of those lists.
 * Nothing is cached: every property read builds a new GraphicsAdapters and enumerates the devices
 * again. Driver versions come from DetectionEngine.SoftwareVersionApi, and the version and device
 * count properties turn a missing result or any failure into TestFailureException.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Management.Instrumentation;
using System.Text.RegularExpressions;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Platform.PlatformLib;
using Intel.PVT.Detection.Platform.PlatformLib.Graphics;


namespace Intel.PVT.Detection
{
    public class Graphics
    {
        /// <summary>
        /// Overwritten on each read of IntelGraphicsDriverPresentAndEnabled, and no other member
        /// reads it.
        /// </summary>
        private Intel.PVT.Detection.Platform.PlatformLib.Graphics.GraphicsAdapters _graphics = null;

        private static readonly object syncRoot = new Object();
        private static Graphics _instance = null;

        private Graphics() { }

        /// <summary>
        /// Double-checked locking: the unlocked null test avoids taking the lock once the instance
        /// exists, and the second test inside the lock stops two threads that both saw null from
        /// each creating an instance.
        /// </summary>
        public static Graphics Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new Graphics();
                        }
                    }
                }

                return _instance;
            }
        }

        private List<string> GraphicsAdapterModel
        {
            get
            {
                var list = new List<string>();
                GraphicsAdapters ag = new GraphicsAdapters(DetectionEngine.PciExpressCfg);
                foreach (GraphicsAdapters.GraphicsAdapter ga in ag.GetAllGraphicsDevices())
                {

                    // The pattern matches Microsoft as a whole word in any letter case, so a
                    // manufacturer such as "microsoft Corporation" is excluded, while those
                    // letters inside a longer word do not match.
                    if (!Regex.IsMatch(ga.Manufacturer, @"\b((?i)Microsoft)\b"))
                    {
                        list.Add(ga.Model);
                    }
                }
                return list;
            }
        }

        private List<string> GraphicsAdapterManufacturer
        {
            get
            {
                var list = new List<string>();
                GraphicsAdapters ag = new GraphicsAdapters(DetectionEngine.PciExpressCfg);
                foreach (GraphicsAdapters.GraphicsAdapter ga in ag.GetAllGraphicsDevices())
                {
                    // Uses the same filter as the model list, so both lists skip the same
                    // adapters.
                    if (!Regex.IsMatch(ga.Manufacturer, @"\b((?i)Microsoft)\b"))
                    {
                        list.Add(ga.Manufacturer);
                    }
                }
                return list;
            }
        }


        [PvtAttribute("/Graphics/GraphicsAdapterManufacturer1", "Returns Intel graphics driver manufacturer, returns empty string if not present")]
        public string GraphicsAdapterManufacturer1
        {
            get
            {
                var manufacturer = String.Empty;
                // Each mention of GraphicsAdapterManufacturer rebuilds the list, so the count
                // check and the indexed read each enumerate the devices separately.
                if (GraphicsAdapterManufacturer.Count >= 1)
                {
                    manufacturer = GraphicsAdapterManufacturer[0];
                }

                return manufacturer;
            }
        }

        [PvtAttribute("/Graphics/GraphicsAdapterManufacturer2", "Returns Intel graphics driver manufacturer, returns empty string if not present")]
        public string GraphicsAdapterManufacturer2
        {
            get
            {
                var manufacturer = String.Empty;
                // A count greater than one means a second adapter passed the filter; with zero or
                // one adapters the result is the empty string.
                if (GraphicsAdapterManufacturer.Count > 1)
                {
                    manufacturer = GraphicsAdapterManufacturer[1];
                }

                return manufacturer;
            }
        }

        [PvtAttribute("/Graphics/GraphicsAdapterModel1", "Returns Intel graphics driver model, returns empty string if not present")]
        public string GraphicsAdapterModel1
        {
            get
            {
                var path = String.Empty;
                // An empty filtered list, for example when every adapter's manufacturer matches
                // Microsoft, gives the empty string rather than an error.
                if (GraphicsAdapterModel.Count >= 1)
                {
                    path = GraphicsAdapterModel[0];
                }

                return path;
            }
        }

        [PvtAttribute("/Graphics/GraphicsAdapterModel2", "Returns Intel graphics driver model, returns empty string if not present")]
        public string GraphicsAdapterModel2
        {
            get
            {
                var path = String.Empty;
                if (GraphicsAdapterModel.Count > 1)
                {
                    path = GraphicsAdapterModel[1];
                }

                return path;
            }
        }

        [PvtAttribute("/Graphics/IntelGraphicsDriverPresentAndEnabled", "Returns true if Intel graphics driver is present and enabled")]
        public bool IntelGraphicsDriverPresentAndEnabled
        {
            get
            {
                // A new adapter object is built on every read and stored in _graphics before its
                // enabled flag is returned.
                _graphics = new GraphicsAdapters(DetectionEngine.PciExpressCfg);
                return _graphics.IsIGFxDriverEnabled;
            }
        }

        [PvtAttribute("/Graphics/IntelGraphicsDriverVersion", "Returns Intel graphics driver version, returns empty string if not present")]
        public string IntelGraphicsDriverVersionString
        {
            get
            {
                // A null Version counts as the driver being absent, and the property throws
                // instead of returning an empty string.
                string version = DetectionEngine.SoftwareVersionApi.GetIntelGraphicsDriverVersion().Version;
                if (version != null)
                    return version;
                throw new TestFailureException("The Intel graphics driver not found on this platform.");
            }
        }

        [PvtAttribute("/Graphics/IntelGraphicsDriver_Version", "Returns Intel graphics driver version, returns empty string if not present")]
        public Version IntelGraphicsDriverVersion
        {
            get
            {
                try
                {
                    // Any failure becomes the same driver-not-found failure, including a null
                    // version string, which makes the Version constructor throw
                    // ArgumentNullException, and a string that does not parse as a Version.
                    return new Version(DetectionEngine.SoftwareVersionApi.GetIntelGraphicsDriverVersion().Version);
                }
                catch (Exception)
                {
                    throw new TestFailureException("The Intel graphics driver not found on this platform.");
                }
            }
        }

        [PvtAttribute("/Graphics/GraphicsDeviceCount", "Returns Intel graphics driver version, returns empty string if not present")]
        public ulong GraphicsDeviceCount
        {
            get
            {
                try
                {
                    
                    // Uses the parameterless constructor, and unlike the lists above it applies no
                    // Microsoft filter to this count; the object is disposed once the count is
                    // taken.
                    using (var ag = new GraphicsAdapters())
                    {
                        return (ulong)ag.GetAllGraphicsDevices().Count;

                    }
                }
                catch (Exception)
                {
                    // Any exception raised while creating, enumerating or disposing the adapters
                    // is reported as no graphics device being found.
                    throw new TestFailureException("Graphics device not found");
                }
            }
        }
    }
}
