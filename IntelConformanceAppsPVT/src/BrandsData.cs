/*
 * Loads the platform catalogue from an XML file into shared static lists and tracks which
 * catalogue entry is selected. BrandsData is the serialized root holding the platform-type names
 * and the brands, and each Brand carries one Platform element. BrandsDataMgr.ReadBrandData
 * deserializes the file, replaces the default type names, maps each brand's Type onto a DataSets
 * value, loads its image, decides whether production is enabled from the platform's policy file,
 * and appends the brand to _brandList. The selection methods then find brands by the EL of their
 * first platform and remember the match in _selectedBrandIndex.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Media.Imaging;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Common;
using Intel.PVT.Conformance;
using Intel.PVT.Forms;

namespace Intel.ConformanceApps.PVT
{
    /// <summary>
    /// One catalogue brand. The XML gives it a single Platform element, while the ignored Platforms
    /// list is filled only through AddPlatform, so code reading Platforms[0] depends on
    /// ReadBrandData having run.
    /// </summary>
    public class Brand : Serializeable
    {
        public List<Platform> _Platforms;
        private Platform _Platform;
        private BitmapImage _Image;

        public Brand()
        {
            _Platforms = new List<Platform>();
            // Both constructors create an empty Platform, so Platform is not null before
            // deserialization replaces it.
            _Platform = new Platform();
        }

        public Brand(string name)
        {
            _Platforms = new List<Platform>();
            _Platform = new Platform();
            Name = name;
        }

        [XmlAttribute()]
        public string Name { get; set; }

        [XmlAttribute()]
        public string Image { get; set; }

        [XmlAttribute()]
        public string Technology { get; set; }

        [XmlAttribute()]
        public string Type { get; set; }     // Brand type for PDT filtering

        [XmlElement]
        public Platform Platform
        {
            get { return _Platform; }
            set { _Platform = value; }
        }
        [XmlIgnore]
        public BitmapImage BtmpImage
        {
            get { return _Image; }
        }

        [XmlIgnore]
        public List<Platform> Platforms
        {
            get { return _Platforms; }
            set { _Platforms = value; }
        }     
        
        public void AddPlatform(Platform platform)
        {   
            _Platforms.Add(platform);
        }

        public void SetImage(string imageName)
        {
            // The path is relative and sits under the Images folder, so "logo.png" becomes
            // Images\logo.png. Freeze makes the bitmap read-only, which lets it be used from
            // threads other than the one that created it.
            _Image = new BitmapImage(new Uri("Images\\" + imageName, UriKind.Relative));
            _Image.Freeze();
        }

        /// <summary>
        /// This sets which product type the brand belongs to
        /// </summary>
        [XmlIgnore]
        public DataSets DataSetType { get; set; }

    }

    /// <summary>
    /// One entry of the PlatformTypes list; its type text names a data set, and its position in the
    /// list decides which one.
    /// </summary>
    public class PType : Serializeable
    {
        [XmlAttribute()]
        public string type { get; set; }
        public PType() 
        {
        }

    }

    /// <summary>
    /// Root element of the catalogue file; the PlatformTypes and Brands arrays map to the same
    /// lists that GetPTypeList and GetBrandList return.
    /// </summary>
    [XmlRootAttribute("BrandsData")]
    [XmlType(AnonymousType = false, TypeName = "BrandsData")]
    public class BrandsData : Serializeable
    {
        private List<PType> _pTypeList;
        private List<Brand> _brandList;

        public BrandsData()
        {
            _pTypeList = new List<PType>();
            _brandList = new List<Brand>();
        }

        public List<PType> GetPTypeList()
        {
            return _pTypeList;
        }
        public List<Brand> GetBrandList()
        {
            return _brandList;
        }

        [XmlArray("PlatformTypes"), XmlArrayItem("PType", typeof(PType))]
        public List<PType> PlatformTypes
        {
            get { return _pTypeList; }
            set
            {
                if (_pTypeList == null)
                {
                    _pTypeList = new List<PType>();
                }
                _pTypeList = value;
            }
        }

        [XmlArray("Brands"), XmlArrayItem(ElementName = "Brand")]
        public List<Brand> Brands
        {
            get { return _brandList; }
            set
            {
                if (_brandList == null)
                {
                    _brandList = new List<Brand>();
                }
                _brandList = value;
            }
        }
    }

    class BrandsDataMgr: Serializeable
    {
        /// <summary>
        /// Shared catalogue used across the application, including by UBVTTestInfoMgr;
        /// ReadBrandData appends to it.
        /// </summary>
        public static List<Brand> _brandList = new List<Brand>();
        /// <summary>
        /// Default type names in DataSets order; a name's position, not its text, decides which
        /// data set a brand receives.
        /// </summary>
        public static List<string> _pTypes = new List<string>() { "FirstSet", "SecondSet", "ThirdSet", "FourthSet" };
        public static List<PType> _pTypesList = new List<PType>(); 
        /// <summary>
        /// Index of the last matched brand; it starts at 0 and keeps its old value when a lookup
        /// finds no match.
        /// </summary>
        public static int _selectedBrandIndex;
        public static Platform selectedPlatform;

        public static bool ReadBrandData(string fileName)
        {
            if (fileName == null) throw new ArgumentNullException("fileName");

            using (new Tracer("BrandsDataMgr"))
            {
                try
                {
                    BrandsData bd = new BrandsData();
                    bd.DeserializeFromPath(App.FullResourcePath + fileName);
                    // The file's type names replace the defaults only when it lists one to four of
                    // them; an empty or longer list keeps the defaults. Entries with no type text
                    // are skipped, which moves later names up a position.
                    if (bd.GetPTypeList().Count <= 4 && bd.GetPTypeList().Count != 0)
                    {
                        _pTypes.Clear();
                        foreach (PType p in bd.GetPTypeList())
                        {
                            if (p.type != null)
                            {
                                _pTypes.Add(p.type);
                            }
                        }
                    }

                    foreach (Brand b in bd.GetBrandList())
                    {
                        if (b.Image != null && (b.Name != null &&  b.Technology != null
                             && b.Type != null || String.CompareOrdinal(b.Type, "None") == 0))
                        {
                            // brandObj refers to the same deserialized object, so the changes
                            // below are made to b itself.
                            Brand brandObj = b;

                            // create a image object
                            brandObj.SetImage(b.Image);

                            // set the Brand's DataSetType now
                            if (b.Type != null)
                            {
                                // Matching ignores case and follows list position: with type names
                                // A and B read from the file, a brand of Type "b" gets SecondSet.
                                // A Type that matches no name leaves DataSetType at its default
                                // value.
                                if (String.CompareOrdinal(b.Type.ToLower(), _pTypes[0].ToLower()) == 0)
                                {
                                    brandObj.DataSetType = DataSets.FirstSet;
                                }
                                else if ((_pTypes.Count > 1) && (String.CompareOrdinal(b.Type.ToLower(), _pTypes[1].ToLower()) == 0))
                                {
                                    brandObj.DataSetType = DataSets.SecondSet;
                                }
                                else if ((_pTypes.Count > 2) && (String.CompareOrdinal(b.Type.ToLower(), _pTypes[2].ToLower()) == 0))
                                {
                                    brandObj.DataSetType = DataSets.ThirdSet;
                                }
                                else if ((_pTypes.Count > 3) && (String.CompareOrdinal(b.Type.ToLower(), _pTypes[3].ToLower()) == 0))
                                {
                                    brandObj.DataSetType = DataSets.FourthSet;
                                }
                            }

                            // deal with one platform for now.
                            Platform p = b.Platform;
                            p.Doc = b.Platform.Doc;

                            // Production stays off when no config file is named or the file is
                            // missing; otherwise the TestPolicy read from App.BasePath +
                            // App.ConfigPath + ConfigFile decides it through its ProductionStatus.
                            if (String.IsNullOrEmpty(p.ConfigFile))
                            {
                                p.ProductionEnabled = false;
                            }
                            else
                            {
                                string path = App.BasePath + App.ConfigPath + p.ConfigFile;
                                TestPolicy testPolicy = null;
                                if (File.Exists(path))
                                {
                                    System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(TestPolicy));
                                    using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(path))
                                    {
                                        testPolicy = (TestPolicy)serializer.Deserialize(reader);
                                    }
                                    p.ProductionEnabled = ConformanceEngine.ShouldProductionBeEnabled(testPolicy.ProductionStatus);
                                }
                                else
                                {
                                    p.ProductionEnabled = false;
                                }
                            }

                            // The single Platform element becomes Platforms[0], which every EL
                            // lookup in this class and in UBVTTestInfoMgr reads.
                            brandObj.AddPlatform(p);

                            // add the brand onto the list of brands.
                            _brandList.Add(brandObj);

                        }
                    }
                }
                catch (Exception e)
                {                   
                    // Any failure stops the loop and is logged, and false tells the caller that the
                    // brand list is not complete.
                    Logger.Write("Exception occurred while reading Brands.XML: " + e.Message, "TestInfoMgr", 1);
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// SelectedBrandIndex is the selection in list of the brands;
        /// </summary>
        public static int SelectedBrandIndex(string el)
        {
            // Linear ordinal search on the first platform's EL. If nothing matches, the previous
            // index is returned, so an unknown EL yields the last selection (0 at first) instead
            // of an error.
            for (int i = 0; i < _brandList.Count; i++)
            {
                if (String.CompareOrdinal(_brandList[i].Platforms[0].EL, el) == 0)
                {
                    _selectedBrandIndex = i;
                    break;
                }
            }
            return _selectedBrandIndex;
        }

        public static Brand SelectedBrand(string el)
        {
            // Goes through SelectedBrandIndex, so it also updates the stored selection and falls
            // back to the previous one when nothing matches; an empty catalogue throws
            // ArgumentOutOfRangeException.
            return _brandList[SelectedBrandIndex(el)];
        }

        public static Platform SelectedPlatform(string el)
        {
            return _brandList[SelectedBrandIndex(el)].Platforms[0];
        }


        /// <summary>
        /// Unlike SelectedBrandIndex, this reports whether the EL was found and leaves the stored
        /// index untouched when it was not. The found platform's forms spec becomes the forms
        /// library's.
        /// </summary>
        public static bool SetSelectedBrand(string el)
        {
            for (int i = 0; i < _brandList.Count; i++)
            {
                if (String.CompareOrdinal(_brandList[i].Platforms[0].EL, el) == 0)
                {
                    _selectedBrandIndex = i;
                    UVTFormsDBFactory.FormSpecFileName = _brandList[i].Platforms[0].TestFormsSpec;
                    return true;                  
                }
            }
            return false;
        }
    }
}
