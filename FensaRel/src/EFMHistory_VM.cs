/*
 * Drives a dialog that previews a CTG history of a chosen length and then generates it. Changes to
 * the length or to library settings go through RecreateData, which restarts a 500 ms timer, so a
 * burst of changes produces one preview rebuild on the tick, followed by a CtgDisplay change
 * notice. The generate command applies the library selections, writes the length back to a server
 * mirror parameter, applies the sync sound choice and calls CloseCallback; skip and close only
 * call CloseCallback.
 */
using CtgStreaming;
using Lleap.Ui.Base.Tools;
using NetParamLibCS;
using System;
using System.ComponentModel;
using FensaRel.Ctg;
using System.Windows.Threading;
using ElteNo;
using ObsaVex;
using CtgGUI;
using NetClientLib;
using LicenseManager = System.ComponentModel.LicenseManager;

namespace FensaRel
{
    public class EFMHistory_VM : CtgOptions_VM
    {
        private ISoundControl soundControl;
        public Action CloseCallback;

        /// <summary>
        /// Builds with a fresh library and none of the wiring below, so soundControl stays null and
        /// the timer has no tick handler.
        /// </summary>
        public EFMHistory_VM() : base(new CtgLibraryViewModel()) { }

        private CtgPreviewData data = new CtgPreviewData();
        private ParameterDocValue<int> ctgHistoryLength_Minutes;

        public EFMHistory_VM(CtgLibraryViewModel ctgLibrary, ISoundControl soundControl) : base(ctgLibrary)
        {
            // In design mode the constructor stops here, leaving the sounds, the timer and the
            // parameter unset.
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                return;

            this.soundControl = soundControl;
            SoundClarification = Properties.Resources.SyncSoundClarification;
            CompressedView = false;
            Library.ApplyDirectly = false;
            Library.SettingsUpdated += RecreateData;
            CtgDisplay.CtgData = data;
            SetupParameters();//Find the parameters needed for generate    
            Library.InitStartValuesForHistory();
            dispatcherTimer.Tick += dispatcherTimer_Tick;
            dispatcherTimer.Interval = TimeSpan.FromMilliseconds(500);

            foreach (var sound in soundControl.GetSynchSounds())
            {
                SynchSounds.Add(sound);
            }

            IsSynchSoundEnabled = soundControl.IsSynchSoundSelected;
            // SynchedSoundIndex must lie within the sounds just added, otherwise indexing throws.
            SelectedSynchSound = SynchSounds[soundControl.SynchedSoundIndex];
        }

        private static string ParameterListName = SessionManager.GetApplicationParameterListName("CL");

        public override void SetupParameters()
        {
            base.SetupParameters();
            try
            {
                ParameterMaker maker = ParameterMaker.sGet();

                // If the lookup or the cast yields null, the next line throws and the catch
                // swallows it, leaving HistoryLength at its default of 10 and making
                // PerformGenerate skip the write-back.
                ctgHistoryLength_Minutes = maker.createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Config.CtgHistory_Minutes", ParameterType.PAR_INT) as ParameterDocValue<int>;

                // A stored 0 is treated as unset; any other value goes through the HistoryLength
                // setter, which clamps it and schedules a rebuild.
                if (ctgHistoryLength_Minutes.paramValue != 0)
                    HistoryLength = ctgHistoryLength_Minutes.paramValue;

            }
            catch (Exception)
            {
                // No params found.
            }
        }

        private int _historyLength = 10;
        public int HistoryLength
        {
            get { return _historyLength; }
            set
            {
                if (_historyLength != value)
                {
                    _historyLength = value;
                    // Clamping runs after the change test, so the stored value stays within 0 to
                    // 60: setting 75 stores 60 and setting -3 stores 0.
                    if (_historyLength < 0)
                        _historyLength = 0;
                    if (_historyLength > 60)
                        _historyLength = 60;
                    RecreateData();
                    NotifyPropertyChanged(() => HistoryLength);
                }
            }
        }

        private CtgGraph_VM _ctgDisplay = new CtgGraph_VM();
        public CtgGraph_VM CtgDisplay
        {
            get { return _ctgDisplay; }
        }


        public string Title
        {
            get { return Properties.Resources.Ctg_GenerateHistoryTitle; }
        }

        CtgHistoryGenerator historyGen;
        DispatcherTimer dispatcherTimer = new DispatcherTimer();
        /// <summary>
        /// Stopping first makes each tick one-shot, so a run of RecreateData calls produces a
        /// single rebuild 500 ms after the last call.
        /// </summary>
        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            dispatcherTimer.Stop();
            if (historyGen != null)
                historyGen.UpdateHistoryPreview(HistoryLength, Library);
            RefreshData();
        }

        public void RecreateData()
        {
            try
            {
                // The generator is made on the first rebuild and then reused; a failure is logged
                // and leaves it null, so the tick only raises the CtgDisplay notice.
                if (historyGen == null)
                    historyGen = new CtgHistoryGenerator(CtgDisplay);
            }
            catch (Exception err)
            {
                if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                    return;

                Log.Info(err.ToString());
            }
            // Stopping before starting restarts the 500 ms interval, which pushes the pending
            // rebuild back.
            if (dispatcherTimer.IsEnabled)
            {
                dispatcherTimer.Stop();
            }
            dispatcherTimer.Start();
        }

        public void RefreshData()
        {
            NotifyPropertyChanged("CtgDisplay");
        }

        private void PerformGenerate()
        {
           SessionManager.@get().IsGeneratingEFM = true;
            Library.ApplySelections();

            if (ctgHistoryLength_Minutes != null)
            {
                // Writing 0 first means the final assignment moves the value away from 0, even
                // when the length equals the value stored before.
                ctgHistoryLength_Minutes.paramValue = 0;
                ctgHistoryLength_Minutes.paramValue = _historyLength;
            }

            // When sync sound is on, only the selected sound's index is applied; when it is off,
            // sync sound is disabled and no selection is sent.
            if (IsSynchSoundEnabled)
            {
                soundControl.ApplySynchSoundIndex(SynchSounds.IndexOf(SelectedSynchSound));
            }
            else
            {
                soundControl.EnableSynchSound(IsSynchSoundEnabled);
            }
            Close();
        }

        public System.Windows.Input.ICommand GenerateCommand
        {
            get
            {
                return new RelayCommand(o =>
                {
                    PerformGenerate();
                });
            }
        }

        private void PerformSkip()
        {
            Close();
        }

        private void Close()
        {
            if (CloseCallback != null)
                CloseCallback();
        }

        public System.Windows.Input.ICommand SkipCommand
        {
            get
            {
                return new RelayCommand(o =>
                {
                    PerformSkip();
                });
            }
        }

        public System.Windows.Input.ICommand CloseCommand
        {
            get
            {
                return new RelayCommand(o =>
                {
                    Close();
                });
            }
        }
    }
}
