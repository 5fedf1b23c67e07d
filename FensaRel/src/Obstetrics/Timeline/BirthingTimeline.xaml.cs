/*
 * Contains a user control whose code only loads its XAML. It also holds a property bag of
 * overrides and flags for a timeline update: duration, interval, contractions left, shoulder
 * dystocia state, activation, editor origin, pushing without delivery and assisted delivery.
 */
using LLEAP.ScenarioCloud;
using FensaRel.Obstetrics.Timeline;
using Lleap.Ui.Base.Bases.UserControls;
using System.Windows;

namespace FensaRel.Obstetrics.Timeline
{
    public partial class BirthingTimeline : LleapBaseSpecialIotUserControl
    {
        public BirthingTimeline()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// A plain property bag with nothing checked. Any property that is not set reads 0 or false.
    /// </summary>
    class BirthingTimelineUpdateParameters
    {
        public int OverrideDurationSeconds { get; set; }
        public int OverrideIntervalSeconds { get; set; }
        public int OverrideContractionsLeft { get; set; }
        public bool OverrideWasInShoulderDystocia { get; set; }
        public bool OverrideIsShoulderDystociaResolved { get; set; }
        public bool CanActivate { get; set; }
        public bool FromEditor { get; set; }
        public bool PushNoDelivery { get; set; }
        public bool OverrideIsAssistedDelivery { get; set; }
    }
}
