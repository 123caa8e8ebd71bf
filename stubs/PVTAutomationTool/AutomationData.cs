// Stand-in for the recording format of the PVT automation tool (PVTAutomationTool), which replays
// the wizard's recorded clicks and which no package registry serves. It holds what the wizard's
// AutomationEventRecorder writes: a header naming the executable, its simulation file, parameters,
// window title and version, and the recorded steps in order. Serialize writes it all as XML with
// XmlSerializer, replacing the file each time.
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace PVTAutomationTool
{
    /// <summary>
    /// A recording: what to start, and the steps to replay on it
    /// </summary>
    public class AutomationData
    {
        public AutomationData()
        {
            TestSteps = new List<TestStep>();
        }

        /// <summary>
        /// File name of the recorded executable.
        /// </summary>
        public string AppExe { get; set; }

        /// <summary>
        /// Folder of the recorded executable.
        /// </summary>
        public string AppExeFilePath { get; set; }

        /// <summary>
        /// File name of the simulation file the application ran on, if any.
        /// </summary>
        public string SimulationFile { get; set; }

        /// <summary>
        /// Folder of the simulation file.
        /// </summary>
        public string SimulationFilePath { get; set; }

        /// <summary>
        /// Command-line parameters passed through to the application.
        /// </summary>
        public string Parameters { get; set; }

        /// <summary>
        /// Title of the application's main window.
        /// </summary>
        public string AppWindowTitle { get; set; }

        /// <summary>
        /// Version of the recorded application.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// The recorded steps, in the order they happened.
        /// </summary>
        [XmlArrayItem("TestStep")]
        public List<TestStep> TestSteps { get; set; }

        /// <summary>
        /// Appends a step.
        /// </summary>
        public void Add(TestStep step)
        {
            TestSteps.Add(step);
        }

        /// <summary>
        /// Writes the recording to the file as XML, replacing it if it exists.
        /// </summary>
        public void Serialize(string path)
        {
            var serializer = new XmlSerializer(typeof(AutomationData));
            using (var writer = new StreamWriter(path, false))
            {
                serializer.Serialize(writer, this);
            }
        }
    }
}
