/*
 * Backs the QCPR feedback window. SetupParameters builds five score items on the application's
 * "CL" parameter list and mirrors the pause and debrief events. Listeners on those events re-raise
 * change notices for the two session-state flags.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using FensaRel;
using NetClientLib;
using NetParamLibCS;
using ObsaVex;
using System;

namespace FensaRel.ManualDefib
{
    public class QCPRFeedbackViewModel : Base_VM
    {
        /// <summary>
        /// Resolved once, when the type is first used, and shared by every instance.
        /// </summary>
        static string ParameterListName = SessionManager.GetApplicationParameterListName("CL");

        private ParameterDocValue<Int32> noFlowPercent = null;
        private ParameterDocEventBool debriefEvent = null;
        private ParameterDocEventBool sessionPause = null;

        public bool IsQCPRInDebrief
        {
            // False until SetupParameters has mirrored the debrief event, and then true only while
            // its value is true.
            get { return debriefEvent != null && debriefEvent.paramValue == true; }
        }

        /// <summary>
        /// True when the session is paused but debriefing has not started.
        /// </summary>
        public bool IsPausedNotDebrief
        {
            get
            {
                return debriefEvent != null && debriefEvent.paramValue == false && sessionPause.paramValue == true;
            }
        }

        public List<QCPRFeedbackScoreItem> QCPRFeedbackScore { get; private set; } = new List<QCPRFeedbackScoreItem>();

        public QCPRFeedbackViewModel() : base()
        {
        }

        public override void SetupParameters()
        {
            if (noFlowPercent != null)
                return; // Currently use same ViewModel for all windows

            ParameterMaker pm = ParameterMaker.sGet();

            // Cleared before adding, so repeated setup does not duplicate rows.
            QCPRFeedbackScore.Clear();

            QCPRFeedbackScore.Add(new QCPRFeedbackScoreItem(pm, 
                ParameterListName, "Zalrevel.Response.QCPR.TotalScore_Percent", 
                Properties.Resources.QcprFeedbackTitle_TotalScore, "%", false));
            
            // Shown as a complement, so a no-flow fraction of 25 displays as 75.
            QCPRFeedbackScore.Add(new QCPRFeedbackScoreItem(pm, 
                ParameterListName, "Zalrevel.Response.QCPR.NoFlowTotalFraction_Percent", 
                Properties.Resources.QcprFeedbackTitle_NoFlowFraction, "%", true));

            QCPRFeedbackScore.Add(new QCPRFeedbackScoreItem(pm, 
                ParameterListName, "Zalrevel.Response.QCPR.CompressionTotalHandPosOK_Percent", 
                Properties.Resources.QcprFeedbackTitle_HandPos, "%", false));

            QCPRFeedbackScore.Add(new QCPRFeedbackScoreItem(pm, 
                ParameterListName, "Zalrevel.Response.QCPR.CompressionTotalAverageRate_cpm", 
                Properties.Resources.QcprFeedbackTitle_CompAvg, "/min", false));

            QCPRFeedbackScore.Add(new QCPRFeedbackScoreItem(pm, 
                ParameterListName, "Zalrevel.Response.QCPR.VentilationTotalAverageRate_vpm", 
                Properties.Resources.QcprFeedbackTitle_VentAvg, "/min", false));

            // Both events call the same handler, so any change refreshes both flags.
            sessionPause = (ParameterDocEventBool)pm.createServerMirrorParameter(ParameterListName, 
                "Pause Simulation", ParameterType.PUBLIC);
            sessionPause.AddValueListener(SessionStatusChanged);

            debriefEvent = (ParameterDocEventBool)pm.createServerMirrorParameter(ParameterListName, 
                "Go to Debriefing", ParameterType.PUBLIC);
            debriefEvent.AddValueListener(SessionStatusChanged);

            // Called once after subscribing, so the bindings get their initial state without
            // waiting for an event.
            SessionStatusChanged(null, null);
        }

        private void SessionStatusChanged(object sender, EventArgs args)
        {
            NotifyPropertyChanged<bool>(() => IsQCPRInDebrief);
            NotifyPropertyChanged<bool>(() => IsPausedNotDebrief);
        }
    }
}
