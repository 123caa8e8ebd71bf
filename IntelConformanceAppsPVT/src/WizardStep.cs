/*
 * The wizard's pages and the step record StepMonitor keeps for each: the page shown, what runs when
 * it is entered (SetupMethod) and before it is left (ValidateMethod, optional), and whether
 * navigation passes over it (Skip).
 */
using System;
using System.Windows.Controls;

namespace Intel.ConformanceApps.PVT
{
    /// <summary>
    /// The wizard's pages, in the order MainWindow registers them
    /// </summary>
    public enum WizardStepPage
    {
        Welcome,
        EULA,
        Carousel,
        CheckList,
        Console,
        Verify
    }

    /// <summary>
    /// One page of the wizard as StepMonitor walks it
    /// </summary>
    public class WizardStep
    {
        /// <param name="step">which page</param>
        /// <param name="name">name of the page, for logs</param>
        /// <param name="setupMethod">runs when the page is shown; its result is UpdateStep's</param>
        /// <param name="validateMethod">runs before Next leaves the page; false stays; may be null</param>
        /// <param name="page">the page control</param>
        /// <param name="skip">true to pass over the page</param>
        public WizardStep(WizardStepPage step, string name, Func<bool> setupMethod, Func<bool> validateMethod, UserControl page, bool skip)
        {
            Step = step;
            Name = name;
            SetupMethod = setupMethod;
            ValidateMethod = validateMethod;
            UControl = page;
            Skip = skip;
        }

        public WizardStepPage Step { get; private set; }

        public string Name { get; private set; }

        public Func<bool> SetupMethod { get; private set; }

        /// <summary>
        /// Null when the page needs no check before Next.
        /// </summary>
        public Func<bool> ValidateMethod { get; private set; }

        /// <summary>
        /// The page control MainWindow shows in its view area.
        /// </summary>
        public UserControl UControl { get; private set; }

        /// <summary>
        /// NextStep and PreviousStep pass over a skipped page.
        /// </summary>
        public bool Skip { get; set; }
    }
}
