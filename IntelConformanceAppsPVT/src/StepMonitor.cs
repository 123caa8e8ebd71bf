/*
 * Tracks the wizard's current position in a shared static list of WizardStep entries and moves it
 * forward or back past steps marked Skip. All state is static. The only instance, reached through
 * Monitor, is created during type initialization, and its constructor calls SetInitialStep at that
 * time. Steps added to the list later are therefore not checked for Skip until SetInitialStep is
 * called again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows;

namespace Intel.ConformanceApps.PVT
{
    class StepMonitor
    {
        #region STATIC Data Members ===================================
        static int _currentStepIndex;
        static readonly List<WizardStep> _steps = new List<WizardStep>();
        private static readonly StepMonitor _stepMonitor = new StepMonitor();
        #endregion ======================================================

        #region Constructors and Destructors ==========================
        private StepMonitor()
        {
            SetInitialStep();
        }
        #endregion ======================================================

        #region STATIC Properties ======================================
        public static WizardStep CurrentWizardStep
        {
            get { return _steps[_currentStepIndex]; }
            // Setting a step that is not in the list stores -1 from IndexOf, and the getter then
            // throws.
            set { _currentStepIndex = _steps.IndexOf(value); }
        }

        int TotalWizardSteps
        {
            get { return _steps.Count; }
        }

        public static int CurrentStepIndex
        {
            get { return _currentStepIndex; }
            set { _currentStepIndex = value; }
        }

        public static List<WizardStep> Steps
        {
            get { return _steps; }
        }

        public static StepMonitor Monitor
        {
            get { return _stepMonitor; }
        }
        #endregion ======================================================

        #region PUBLIC Methods =========================================

        /// <summary>
        /// An index past the last step wraps to 0; a negative index is stored unchanged.
        /// </summary>
        public void SetStep(int stepIndex)
        {
            CurrentStepIndex = stepIndex > (TotalWizardSteps - 1) ? 0 : stepIndex;
        }

        public void SetInitialStep()
        {
            CurrentStepIndex = 0;

            if (TotalWizardSteps == 0) return;

            if (_steps[CurrentStepIndex].Skip)
                NextStep();
        }

        /// <summary>
        /// Moves past consecutive skipped steps: from 0, with step 1 skipped and step 2 not, next
        /// ends at 3 after its post-increment and the index moves by 2, to step 2.
        /// </summary>
        public void NextStep()
        {
            int next = 1;
            while (true)
            {
                if ((_currentStepIndex + next) < TotalWizardSteps)
                    if (_steps[CurrentStepIndex + (next++)].Skip)
                        continue;

                CurrentStepIndex += (next - 1);
                if (_steps[CurrentStepIndex].Skip == false) break;
            }
        }

        /// <summary>
        /// Steps back until it reaches a step not marked Skip.
        /// </summary>
        public void PreviousStep()
        {
            do
            {
                if (_currentStepIndex > 0)
                    CurrentStepIndex--;
            }
            while (_steps[CurrentStepIndex].Skip);
        }

        public void SetStepSkipState(int index, bool state)
        {
            _steps[index].Skip = state;
        }

        /// <summary>
        /// Changes only the first step whose Step equals the given page.
        /// </summary>
        public void SetStepSkipState(WizardStepPage wizardStep, bool state)
        {
            foreach (WizardStep step in _steps)
                if (step.Step.Equals(wizardStep))
                {
                    step.Skip = state;
                    return;
                }
        }
        #endregion =====================================================
    }
}
