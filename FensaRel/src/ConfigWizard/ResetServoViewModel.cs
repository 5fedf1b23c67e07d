/*
 * Runs a three-page servo reset wizard. Entering the working page starts a 3-second timeout and
 * writes a reset request to a server-mirrored parameter. Either the parameter's listener or the
 * timeout then moves the wizard to the finished page, with HasError and HasTimeout describing the
 * outcome.
 */
using System.ComponentModel;
using FensaRel.Properties;
using ObsaVex;
using NetParamLibCS;
using NetClientLib;

namespace FensaRel.ConfigWizard
{
    public class ResetServoViewModel : ConfigWizardViewModel
    {
        /// <summary>
        /// Resolved once per type, when the class is first used.
        /// </summary>
        static string ParameterListName = SessionManager.GetApplicationParameterListName("CL");

        private bool _hasError;
        private bool _hasTimeout;
        private ParameterDocValue<int> _resetServoDoc;

        private enum ResetServoPage
        {
            Intro = 1,
            Working = 2,
            Finished = 3
        };

        private enum ResetServoParameterValue {
            RequestReset = 1,
            ResetOK = 2,
            ResetFailed = 3
        };

        public bool HasError
        {
            get
            {
                return _hasError;
            }
            set
            {
                _hasError = value;
                NotifyPropertyChanged(() => HasError);
            }
        }

        public bool HasTimeout
        {
            get
            {
                return _hasTimeout;
            }
            set
            {
                _hasTimeout = value;
                NotifyPropertyChanged(() => HasTimeout);
            }
        }

        public ResetServoViewModel()
        {
            Title = Properties.Resources.ResetServo_Title;
            NumPages = 3;
            // The base constructor has already set Page to 1, so this applies the intro-page
            // state. The parameter does not exist yet, so nothing is written.
            OnNewPage();

            ParameterMaker pm = ParameterMaker.sGet();

            try
            {
                // If creation throws, the error is swallowed and _resetServoDoc stays null. The
                // wizard then reaches the finished page only through the timeout.
                _resetServoDoc = (ParameterDocValue<int>) pm.createServerMirrorParameter(ParameterListName, "ResetSimulatorServo", ParameterType.EPARAMETER_VALUE, SendBehavior.EVENT);
                _resetServoDoc.AddValueListener(OnResetSimulatorServoChanged);
            }
            catch
            {
            }
        }

        protected void OnResetSimulatorServoChanged(object sender, PropertyChangedEventArgs args)
        {
            if (_resetServoDoc == null)
            {
                return;
            }

            // ResetOK keeps HasError as it was cleared on the intro page. Both outcomes cancel the
            // pending timeout before jumping to page 3. Any other value, such as the RequestReset
            // written here, is ignored by this method.
            if (_resetServoDoc.paramValue == (int) ResetServoParameterValue.ResetOK)
            {
                ClearTimeout();
                Page = 3;
            }
            else if (_resetServoDoc.paramValue == (int) ResetServoParameterValue.ResetFailed)
            {
                ClearTimeout();
                HasError = true;
                HasTimeout = false;
                Page = 3;
            }
        }

        protected override void OnNewPage()
        {
            IsDone = (Page == (int) ResetServoPage.Finished);
            CanClickPrevious = false;
            // Previous is never enabled and Next only on the intro page, so after starting, the
            // wizard moves on only through the reset outcome.
            CanClickNext = (Page == (int) ResetServoPage.Intro);

            if (Page == (int) ResetServoPage.Intro)
            {
                HasError = false;
            }

            if (Page == (int) ResetServoPage.Working) {
                HasTimeout = false;
                // The timeout is armed before the request is written, so a reply that arrives
                // quickly can still clear it.
                SetTimeout(3000, OnTimeout);

                if (_resetServoDoc != null)
                {
                    _resetServoDoc.paramValue = (int) ResetServoParameterValue.RequestReset;
                }
            }
        }

        protected void OnTimeout()
        {
            HasError = true;
            HasTimeout = true;
            Page = (int) ResetServoPage.Finished;
        }
    }
}
