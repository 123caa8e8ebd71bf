// Stand-in for the recorded step of the PVT automation tool (PVTAutomationTool); see
// AutomationData.cs. A step names the wizard view it happened on, the control (by type, content and
// name), the action, the seconds waited since the previous step, and how many times to do it.
namespace PVTAutomationTool
{
    /// <summary>
    /// One recorded user action
    /// </summary>
    public class TestStep
    {
        /// <summary>
        /// For XmlSerializer.
        /// </summary>
        public TestStep()
        {
        }

        public TestStep(string view, string controlType, string content, string name, string action, string delaySeconds, string count)
        {
            View = view;
            ControlType = controlType;
            Content = content;
            Name = name;
            Action = action;
            DelaySeconds = delaySeconds;
            Count = count;
        }

        /// <summary>
        /// Wizard page or window the control is on.
        /// </summary>
        public string View { get; set; }

        /// <summary>
        /// Short type name of the control, e.g. Button.
        /// </summary>
        public string ControlType { get; set; }

        /// <summary>
        /// Text shown on the control, used when it has no name.
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// Name of the control.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// What to do with the control, e.g. Click.
        /// </summary>
        public string Action { get; set; }

        /// <summary>
        /// Seconds to wait before the step.
        /// </summary>
        public string DelaySeconds { get; set; }

        /// <summary>
        /// How many times the action is done.
        /// </summary>
        public string Count { get; set; }
    }
}
