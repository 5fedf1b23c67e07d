/*
 * Presents a fixed list of SpO2 monitor and probe pairings for a setup wizard and turns the user's
 * pick into a comma-separated result. The constructor fills the list and selects its first entry.
 * SpO2MonitorProbeSetupIndex can then preselect an entry from a stored setup string. OK formats
 * the chosen entry and hands it to the onSpO2MonitorProbeSetup handlers, and setters raise
 * PropertyChanged so a bound view follows the selection.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace FensaRel
{
    /// <summary>
    /// Receives the text "ProbeId,Id,Title" built by OK.
    /// </summary>
    public delegate void OnSpO2MonitorProbeSetupDelegate(string probeDataWithIndex);
    public class SpO2MonitorProbeSetupWizardViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Holds a position in spO2MonitorProbeItems, not a choice Id, because OK indexes the list
        /// with it.
        /// </summary>
        private int selectedIndex;
        private List<SpO2MonitorProbeChoice> spO2MonitorProbeItems;

        public event OnSpO2MonitorProbeSetupDelegate onSpO2MonitorProbeSetup;
        /// <summary>
        /// Id identifies a monitor and probe pairing and is what setup strings match on. ProbeId is
        /// a T_SPO2_PROBE_ID value that several entries share, and Title is the display text.
        /// </summary>
        public class SpO2MonitorProbeChoice
        {
            public SpO2MonitorProbeChoice(int id, string title, int probe)
            {
                Id = id;
                Title = title;
                ProbeId = probe;
            }
            public int Id { get; set; }
            public int ProbeId { get; set; }
            public string Title { get; set; }
        }

        /// <summary>
        /// Probe type codes stored in ProbeId. No list entry uses SPO2_PROBE_AUTO_DETECT.
        /// </summary>
        private enum T_SPO2_PROBE_ID
        {
            SPO2_PROBE_AUTO_DETECT = 1,

            SPO2_PROBE_PHILIPS_M1191 = 2,

            SPO2_PROBE_MASIMO_RD_SET_DCI = 3,

            SPO2_PROBE_NELLCOR_OXIMAX_DS100A = 4,

            SPO2_PROBE_GE_TRUSIGNAL_TS_F_D = 5,

            SPO2_PROBE_BEURER_PO_45 = 6,
        };

        public int SelectedIndex
        {
            get
            {
                return selectedIndex;
            }
            set
            {
                selectedIndex = value;
                OnPropertyChanged("SelectedIndex");
            }
        }

        public List<SpO2MonitorProbeChoice> SpO2MonitorProbeItems
        {
            get
            {
                return spO2MonitorProbeItems;
            }
            set
            {
                spO2MonitorProbeItems = value;
                OnPropertyChanged("SpO2MonitorProbeItems");
            }
        }

        // Constructor
        public SpO2MonitorProbeSetupWizardViewModel()
        {
            spO2MonitorProbeItems = new List<SpO2MonitorProbeChoice>();

            // List order differs from Id order because Id 13 sits at position 1, so an Id can't
            // serve as an index and SpO2MonitorProbeSetupIndex searches for it instead.
            spO2MonitorProbeItems.Add(new SpO2MonitorProbeChoice(0, "Default Monitor & Probe", (int)T_SPO2_PROBE_ID.SPO2_PROBE_PHILIPS_M1191));
            spO2MonitorProbeItems.Add(new SpO2MonitorProbeChoice(13, "Beurer PO 45", (int)T_SPO2_PROBE_ID.SPO2_PROBE_BEURER_PO_45));
            spO2MonitorProbeItems.Add(new SpO2MonitorProbeChoice(1, "GE Carescape V100 w/ GE TruSignal probe", (int)T_SPO2_PROBE_ID.SPO2_PROBE_GE_TRUSIGNAL_TS_F_D));
            spO2MonitorProbeItems.Add(new SpO2MonitorProbeChoice(2, "GE Carescape V100 w/ Nellcor Oximax DS100A probe", (int)T_SPO2_PROBE_ID.SPO2_PROBE_NELLCOR_OXIMAX_DS100A));
            spO2MonitorProbeItems.Add(new SpO2MonitorProbeChoice(3, "Philips IntelliVue MP50 Patient monitor w/ Nellcor Oximax DS100A probe", (int)T_SPO2_PROBE_ID.SPO2_PROBE_NELLCOR_OXIMAX_DS100A));
            spO2MonitorProbeItems.Add(new SpO2MonitorProbeChoice(4, "Philips IntelliVue MP50 Patient monitor w/ Philips probe M1191A", (int)T_SPO2_PROBE_ID.SPO2_PROBE_PHILIPS_M1191));
            spO2MonitorProbeItems.Add(new SpO2MonitorProbeChoice(5, "Philips IntelliVue X3 w/ Philips probe M1191A", (int)T_SPO2_PROBE_ID.SPO2_PROBE_PHILIPS_M1191));
            spO2MonitorProbeItems.Add(new SpO2MonitorProbeChoice(6, "Philips MRx defibrillator w/ Nellcor Oximax DS100A probe", (int)T_SPO2_PROBE_ID.SPO2_PROBE_NELLCOR_OXIMAX_DS100A));
            spO2MonitorProbeItems.Add(new SpO2MonitorProbeChoice(7, "Philips MRx defibrillator w/ Philips probe M1191A", (int)T_SPO2_PROBE_ID.SPO2_PROBE_PHILIPS_M1191));
            spO2MonitorProbeItems.Add(new SpO2MonitorProbeChoice(8, "Physio Control LIFEPAK 12 w/ Masimo SET probe 11171-000017", (int)T_SPO2_PROBE_ID.SPO2_PROBE_MASIMO_RD_SET_DCI));
            spO2MonitorProbeItems.Add(new SpO2MonitorProbeChoice(9, "Physio Control LIFEPAK 12 w/ Nellcor probe Oximax DS-100A", (int)T_SPO2_PROBE_ID.SPO2_PROBE_NELLCOR_OXIMAX_DS100A));
            spO2MonitorProbeItems.Add(new SpO2MonitorProbeChoice(10, "Tempus Pro w/ Masimo Rainbow SET probe LCNS DB-I", (int)T_SPO2_PROBE_ID.SPO2_PROBE_MASIMO_RD_SET_DCI));
            spO2MonitorProbeItems.Add(new SpO2MonitorProbeChoice(11, "Zoll Propaq M w/ Masimo Rainbow SET probe Red DCl-dc12", (int)T_SPO2_PROBE_ID.SPO2_PROBE_MASIMO_RD_SET_DCI));
            spO2MonitorProbeItems.Add(new SpO2MonitorProbeChoice(12, "Zoll Propaq X w/ Masimo Rainbow SET probe Red DCl-dc12", (int)T_SPO2_PROBE_ID.SPO2_PROBE_MASIMO_RD_SET_DCI));

            // Preselects the first entry so OK has a valid choice even when no setup string is
            // applied.
            selectedIndex = 0;
            OnPropertyChanged("SpO2MonitorProbeItems");
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Selects the entry whose Id matches the string, so both "6,13" and "13" give Id 13 and
        /// select position 1 (Beurer PO 45). A failed parse leaves 0, which picks the default entry
        /// at position 0. An Id that no entry has keeps the previous selection.
        /// </summary>
        public void SpO2MonitorProbeSetupIndex(string probeDataString)
        {
            int idSetup = 0;
            //Fallback if probeDataString has format "probeType,spo2Id"
            if (-1 != probeDataString.IndexOf(','))
            {
                char[] delimiterChars = { ',' };
                string[] split = probeDataString.Split(delimiterChars);
                // Reads only the second field and ignores the probe type before it, so the
                // three-part string from OK also parses back to its Id.
                int.TryParse(split[1], out idSetup);
            }
            else
            {
                int.TryParse(probeDataString, out idSetup);
            }
            int foundSelectedIndex = 0;
            foreach (SpO2MonitorProbeChoice probeChoice in spO2MonitorProbeItems)
            {
                if (idSetup == probeChoice.Id)
                {
                    // Assigns the field directly, so the notification after the loop is the only
                    // one raised.
                    selectedIndex = foundSelectedIndex;
                    break;
                }
                foundSelectedIndex++;
            }
            OnPropertyChanged("SelectedIndex");
        }

        public void OK()
        {
            // Needs SelectedIndex inside the list and at least one onSpO2MonitorProbeSetup handler
            // subscribed, or the call throws.
            var probe = SpO2MonitorProbeItems[SelectedIndex];
            // For the default entry this gives "2,0,Default Monitor & Probe".
            string probeDataWithIndex = string.Format("{0},{1},{2}", probe.ProbeId, probe.Id, probe.Title);
            onSpO2MonitorProbeSetup(probeDataWithIndex);
        }
    }
}
