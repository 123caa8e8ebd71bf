/*
 * Keeps the current test list and an imported list as shared static state and moves them between
 * memory and files in the program data folder. A platform's saved list is stored under the file
 * name in its TestListInfo attribute. The current brand is the first catalogue brand whose file
 * exists there, so BrandsDataMgr's catalogue must be loaded before any of these methods run. Reads
 * fall back to a backup_ copy when the saved file cannot be parsed, writes go to the brand
 * matching the list's EL, and version checks and cleanup decide whether saved state is kept.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using System.Windows;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.ApplicationModel.TestInfo;
using System.Configuration;

namespace Intel.ConformanceApps.PVT
{    
    class UBVTTestInfoMgr: PVTTestInfoMgr
    {
        /// <summary>
        /// The list every getter below reads; each successful read replaces it rather than updating
        /// it.
        /// </summary>
        public static TestInfoList _tl = new TestInfoList();
        public static TestInfoList _importedList = new TestInfoList();

        /// <summary>
        /// A backup's name is this prefix plus the platform's TestListInfo name, so "List.xml" gets
        /// the backup backup_List.xml in the program data folder.
        /// </summary>
        public const string TEST_INFO_LIST_BACK_UP_FILE_PREFIX = "backup_";

        public const string TEST_INFO_LIST_GENERIC_NAME = "TestListInfo.XML";
        /// <summary>
        /// EL of the platform whose shipped template is loaded when no saved list exists yet;
        /// reading a saved list also sets it.
        /// </summary>
        public static string TopSlideEL { get; set; }

        public static int _selectedTestListIndex;

        /// <summary>
        /// Prefers a saved list: when some brand's file exists in program data, that file is read
        /// and its EL becomes the selected brand. Otherwise, if TopSlideEL is set, the platform's
        /// shipped list is read from the resource folder and stamped with the configured list
        /// version and the assembly version. If neither applies, _tl is returned unchanged.
        /// </summary>
        public static TestInfoList ReadTestInfoData()
        {
            string xmlFilePath = null;
            try
            {
                // read in "TestInfoList.xml".
                System.Xml.Serialization.XmlSerializer serializer = new XmlSerializer(_tl.GetType());

                Brand brand = GetCurrentBrand();

                if (brand != null)
                {
                    // xmlFilePath is set before reading, so only failures on the saved file lead
                    // to recovery; a failing template read just returns the current list.
                    xmlFilePath = App.ProgramDataPath + brand.Platforms[0].TestListInfo;
                    using (TextReader reader = new StreamReader(App.ProgramDataPath + brand.Platforms[0].TestListInfo))
                    {
                        _tl = (TestInfoList)serializer.Deserialize(reader);
                    }

                    if (String.IsNullOrEmpty(_tl.EL))
                    {
                        // Lists without an EL take it from the first test's BrandIndex, an index
                        // into the catalogue: BrandIndex 2 gives the EL of the first platform of
                        // _brandList[2]. An empty list makes this throw, which sends the read into
                        // recovery.
                        _tl.EL = BrandsDataMgr._brandList[Convert.ToInt32(_tl._testInfoList[0].BrandIndex)].Platforms[0].EL;
                    }

                    BrandsDataMgr.SetSelectedBrand(_tl.EL);
                    TopSlideEL = _tl.EL;
                }
                else 
                {
                    if (!String.IsNullOrEmpty(TopSlideEL))
                    {
                        TextReader reader = new StreamReader(App.FullResourcePath + BrandsDataMgr._brandList[BrandsDataMgr.SelectedBrandIndex(TopSlideEL)].Platforms[0].TestListInfo);                        
                        _tl = (TestInfoList)serializer.Deserialize(reader);
                        _tl.Version = ConfigurationManager.AppSettings["TestListInfoVersion"];
                        _tl.AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                        reader.Close();
                    }
                }

            }
            catch (Exception e)
            {
                Logger.Write("Exception occurred while reading TestInfoList.XML: " + e.Message, "TestInfoMgr", 1);

                if (xmlFilePath != null)
                {
                    // Recovery either returns the restored list or throws, so when a saved file
                    // exists this method can end in an exception.
                    return AttemptTestInfoListRecovery(GetTestInfoListFileName(), xmlFilePath);
                }

                return _tl;
            }          

            return _tl;
        }

        public static bool ReadImportedTestData(string fname)
        {
            try
            {
                // The previous import is emptied first, so a missing or unreadable file leaves an
                // empty imported list, and GetImportedTestInfo then throws.
                if (_importedList._testInfoList != null)
                {
                    _importedList._testInfoList.Clear();
                }

                System.Xml.Serialization.XmlSerializer serializer = new XmlSerializer(_importedList.GetType());

                if (File.Exists(App.ProgramDataPath + fname))
                {
                    using (TextReader reader = new StreamReader(App.ProgramDataPath + fname))
                    {
                        _importedList = (TestInfoList)serializer.Deserialize(reader);
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Logger.Write("Exception occurred while reading TestInfoList.XML: " + e.Message, "TestInfoMgr", 1);
                return false;
            }

            return true;
        }

        public static void WriteTestInfoData()
        {
            try
            {
                System.Xml.Serialization.XmlSerializer serializer = new XmlSerializer(_tl.GetType());
                // The target file follows _tl.EL; if no brand matches, SelectedBrandIndex falls
                // back to the last selection. Writing this file makes GetCurrentBrand find it on
                // later calls. Errors are only logged.
                TextWriter writer = new StreamWriter(App.ProgramDataPath + BrandsDataMgr._brandList[BrandsDataMgr.SelectedBrandIndex(_tl.EL)].Platforms[0].TestListInfo);
                serializer.Serialize(writer, _tl);
                writer.Close();
            }
            catch (Exception e)
            {
                Logger.Write("Exception occurred while writing TestInfoList: " + e.Message, "TestInfoMgr", 1);
            }
        }

        /// <summary>
        /// True when the saved list carries a version other than the configured one; false when no
        /// list is saved. Read errors are not caught here.
        /// </summary>
        public static bool LegacyProgramDataExists()
        {
            bool legacyProgramData = false;
            System.Xml.Serialization.XmlSerializer serializer = new XmlSerializer(_tl.GetType());
            Brand brand = GetCurrentBrand();
            if (brand != null)
            {                
                using (TextReader reader = new StreamReader(App.ProgramDataPath + brand.Platforms[0].TestListInfo))
                {
                    legacyProgramData = IsLegacyData((TestInfoList)serializer.Deserialize(reader));
                }
            }

            return legacyProgramData;
        }

        /// <summary>
        /// Returns the first Brand of the BrandDataMgr whose TestListInfo file exists
        /// in the program data folder
        /// </summary>
        public static Brand GetCurrentBrand()
        {
            // Brands are checked in catalogue order, so if several platforms have saved files the
            // earliest one wins.
            Brand brand = BrandsDataMgr._brandList.Where(b => File.Exists(App.ProgramDataPath + b.Platforms[0].TestListInfo))
                .FirstOrDefault();

            if (brand != null)
            {
                return brand;
            }

            return null;
        }

        public static string GetEl()
        {
            Brand brand = GetCurrentBrand();
            if (brand == null)
            {
                return null;
            }
            else
            {
                return brand.Platforms[0].EL;                
            }
        }

        public static string GetTestInfoListFileName()
        {
            Brand brand = GetCurrentBrand();
            if (brand == null)
            {
                return null;
            }
            else
            {
                return brand.Platforms[0].TestListInfo;
            }
        }

        private static TestInfoList AttemptTestInfoListRecovery(string testInfoListFileName, string testListInfoPath)
        {
            try
            {
                System.Xml.Serialization.XmlSerializer serializer = new XmlSerializer(_tl.GetType());
                // The backup is copied over the damaged file, and the restored file is then read
                // again from its original path.
                string backUpFileFullName = TEST_INFO_LIST_BACK_UP_FILE_PREFIX + testInfoListFileName;
                if (IsBackUpTestInfoListPresent(backUpFileFullName))
                {
                    RecoverTestInfoList(testInfoListFileName, backUpFileFullName);                    
                    using (TextReader reader = new StreamReader(testListInfoPath))
                    {
                        _tl = (TestInfoList)serializer.Deserialize(reader);
                    }
                    Logger.Write("TestInfoList successfully recovered from backup", "TestInfoMgr", 1);

                    if (String.IsNullOrEmpty(_tl.EL))
                    {
                        _tl.EL = BrandsDataMgr._brandList[Convert.ToInt32(_tl._testInfoList[0].BrandIndex)].Platforms[0].EL;
                    }

                    BrandsDataMgr.SetSelectedBrand(_tl.EL);
                    return _tl;
                }
                else
                {
                    Logger.Write("No backup TestInfoList file found.", "TestInfoMgr", 1);
                }
            }
            catch (Exception e)
            {
                Logger.Write("Attempt to recover TestInfoList failed. Exception message: " + e.Message, "TestInfoMgr", 1);
                // Errors are rethrown after logging, and a missing backup ends in the exception
                // below, so callers never get a result without a readable file.
                throw;
            }

            throw new Exception("Attempt to recover TestInfoList failed.");
        }

        private static bool IsLegacyData(TestInfoList testList)
        {
            // Any difference counts as legacy, including a list with no Version while the setting
            // has one.
            return testList.Version != ConfigurationManager.AppSettings["TestListInfoVersion"];
        }

        public static void CleanProgramData()
        {
            try
            {
                DirectoryInfo d = new DirectoryInfo(App.ProgramDataPath);
                if (d.Exists)
                {
                    // Only top-level files are removed. Names containing Trace_ and the file
                    // eula_pg.txt survive, while the backup and the generic-name copy are deleted.
                    foreach (FileInfo file in d.GetFiles())
                    {
                        if (!file.Name.Contains("Trace_") && !file.Name.Equals("eula_pg.txt"))
                        {
                            file.Delete();
                        }
                    }

                    // Attachments are cleared only when the program data folder exists. Like any
                    // other failure, a missing attachments folder throws, is logged and stops
                    // further deletions.
                    DirectoryInfo attachmentsDir = new DirectoryInfo(App.ProgramAttachmentsPath);
                    foreach (FileInfo file in attachmentsDir.GetFiles())
                    {
                        file.Delete();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Write(String.Format("Exception during CleanProgamData: {0}", e.Message), "TestInfoMgr", 1);
            }
        }

        public static bool ProgramDataHasState()
        {
            DirectoryInfo d = new DirectoryInfo(App.ProgramDataPath);
            // Any file except .log files (case-sensitive extension match) and eula_pg.txt counts
            // as saved state. A missing folder makes GetFiles throw, and that is not caught here.
            return d.GetFiles().Any(file => file.Extension != ".log" && file.Name != "eula_pg.txt");
        }

        /// <summary>
        /// Test info list object
        /// </summary>
        public static TestInfoList TestInfoListObject
        {
            get { return _tl; }
        }

        /// <summary>
        /// Version from testinfolist
        /// </summary>
        public static String UVTVersion
        {
            get { return _tl.AppVersion; }
        }

        
        /// <summary>
        /// Returns the TestInfo based on index
        /// </summary>
        public static TestInfo GetTestInfo(int index)
        {
            return _tl._testInfoList[index];
        }

        /// <summary>
        /// Returns the TestParameters
        /// </summary>
        public static Parameters GetParameters(int index)
        {
            return _tl._testInfoList[index].Parameters;
        }
        
        /// <summary>
        /// Returns the TestInfo with matching test name
        /// </summary>
        public static TestInfo GetTestInfo(string testName)
        {
            // Returns null when no test has this name; a null testName throws because Equals is
            // called on it.
            return _tl._testInfoList.FirstOrDefault(t => testName.Equals(t.TestName)); 
        }
        
        /// <summary>
        /// Returns the Testinfo List
        /// </summary>
         public static ObservableCollection<TestInfo> GetTestInfoList()
        {
            return _tl._testInfoList; ;
        }

        /// <summary>
        /// Returns the first imported TestInfo
        /// </summary>
        public static TestInfo GetImportedTestInfo()
        {
            // Throws when no import has filled the list.
            return _importedList._testInfoList[0];
        }
        
        /// <summary>
        /// Returns the Selected Testinfo List
        /// </summary>
        public static TestInfo GetSelectedTestInfo()
        {
            // Callers set SelectedTestListIndex; an index outside the list throws.
            return _tl._testInfoList[SelectedTestListIndex];
        }

        public static int SelectedTestListIndex
        {
            get { return _selectedTestListIndex;}
            set { _selectedTestListIndex = value; }
        }

        /// <summary>
        /// Check to see if the platform has changed (Test list is based in platform)
        /// </summary>
        public static Boolean IsPlatformChanged(string selectedEL)
        {
            // An empty list counts as changed because no platform's tests are loaded yet. A list
            // with no EL counts as unchanged; otherwise a list EL of "A" against a selected "B"
            // gives true.
            Boolean changed = false;
            if (_tl._testInfoList.Count > 0) //test count not available in platform selection page
            {
                if (!string.IsNullOrEmpty(_tl.EL))
                {
                    if (String.CompareOrdinal(selectedEL, _tl.EL) != 0)
                    {
                        changed = true;
                    }

                }
            }
            else
            {
                changed = true;
            }

             return changed;
        }
        
        public static bool HaveAnyTestsBeenRun()
        {
            foreach (TestInfo testInfo in _tl._testInfoList) 
            {
                // Spaces are removed before comparing, so a status of "Not Run" matches
                // TestStatus.NotRun; any other status means a test has run.
                if (!testInfo.Status.Replace(" ", "").Equals(TestStatus.NotRun.ToString()))
                {
                    return true;
                }
            }           

            return false;
        }

        public static void BackUpTestInfoListFile()
        {
            // The source is the platform file matching _tl.EL, and the copy overwrites any older
            // backup. A missing source file throws, and nothing here catches it.
            string testInfoListGenericName = BrandsDataMgr._brandList[BrandsDataMgr.SelectedBrandIndex(_tl.EL)]
            .Platforms[0].TestListInfo;

            string sourceFile = App.ProgramDataPath
            + testInfoListGenericName;

            string destinationFile = TEST_INFO_LIST_BACK_UP_FILE_PREFIX + testInfoListGenericName;

            File.Copy(sourceFile, App.ProgramDataPath + destinationFile, true);
        }

        public static void CreateGenericNameTestInfoListFile()
        {
            string testInfoListGenericName = BrandsDataMgr._brandList[BrandsDataMgr.SelectedBrandIndex(_tl.EL)]
            .Platforms[0].TestListInfo;

            string sourceFile = App.ProgramDataPath
            + testInfoListGenericName;

            // The fixed name makes the copy's file name independent of the platform; any earlier
            // copy is overwritten.
            string destinationFile = TEST_INFO_LIST_GENERIC_NAME;

            File.Copy(sourceFile, App.ProgramDataPath + destinationFile, true);
        }

        private static bool IsBackUpTestInfoListPresent(string backUpFileName)
        {
            return File.Exists(App.ProgramDataPath + backUpFileName);
        }

        private static void RecoverTestInfoList(string testInfoListFileName, string backUpFileName)
        {
            // Overwrites the main file with the backup; the backup itself stays in place.
            File.Copy(App.ProgramDataPath + backUpFileName, App.ProgramDataPath + testInfoListFileName, true);
        }
    }
}
