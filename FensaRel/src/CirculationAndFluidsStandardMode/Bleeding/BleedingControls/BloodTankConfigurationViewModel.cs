/*
 * A small state machine for entering the blood tank's filled volume. EditState holds a
 * BloodTankConfigStateEnum name as a string, and the commands move it between START,
 * SELECT_VOLUME, CONFIRM_VOLUME and EDIT_CUSTOM_VOLUME. Choosing a preset or applying a custom
 * entry sets Volume, and each assignment pushes the filled volume to BleedingService. The
 * constructor initializes the service and derives the starting volume from what is left in the
 * tank. It starts in CONFIRM_VOLUME when that volume is nonzero and in START otherwise.
 */
using System;

using FensaRel.Framework;
using FensaRel.Properties;
using ObsaVex;

using Lleap.Ui.Base.Bases;

using SimulatorService;

using System.Windows.Input;

namespace FensaRel.CirculationAndFluidsStandardMode.Bleeding.BleedingControls
{
    public class BloodTankConfigurationViewModel : PropertyChangedBase
    {
        /// <summary>
        /// These values are stored in EditState through ToString, so their names are what any
        /// comparison against EditState sees.
        /// </summary>
        public enum BloodTankConfigStateEnum
        {
            START = 0,
            SELECT_VOLUME,
            CONFIRM_VOLUME,
            EDIT_CUSTOM_VOLUME
        }

        private readonly BleedingService bleedingService;

        private int _volume;
        private const int defaultTankVolumeMl = 1500;

        /// <summary>
        /// Bounds kept as text so CustomVolume can store them directly. They are parsed wherever a
        /// numeric comparison is needed.
        /// </summary>
        private const string MAX_VOLUME = "9999";
        private const string MIN_VOLUME = "0";

        public static int DefaultTankSizeMl => defaultTankVolumeMl;
        
        public bool IsFertile { get; private set; }

        public static ICommand ShowBloodSetupGuideCommand
        {
            get
            {
                return new RelayCommand((o) => HelpFileLauncher.ShowURL(Resources.PPH_BLOOD_SETUP_GUIDE_URL, Resources.PPH_BLOOD_SETUP_GUIDE_OFFLINE_INFO));
            }
        }

        public ICommand AddVolumeButtonCommand
        {
            get => new RelayCommand((o) =>
            {
                EditState = BloodTankConfigStateEnum.SELECT_VOLUME.ToString();
            });
        }
        public ICommand Add5000ButtonCommand
        {
            get => new RelayCommand((o) =>
            {
                Volume = 5000;
                EditState = BloodTankConfigStateEnum.CONFIRM_VOLUME.ToString();
            });
        }
        public ICommand AddDefaultTankVolumeButtonCommand
        {
            get => new RelayCommand((o) =>
            {
                Volume = DefaultTankSizeMl;
                EditState = BloodTankConfigStateEnum.CONFIRM_VOLUME.ToString();
            });
        }
        public ICommand EditCustomButtonCommand
        {
            get => new RelayCommand((o) => { EditState = BloodTankConfigStateEnum.EDIT_CUSTOM_VOLUME.ToString(); });
        }

        /// <summary>
        /// If the text fails to parse, the previous Volume is kept. For example, "abc" with Volume
        /// at 1500 leads to CONFIRM_VOLUME with 1500, while a result of 0 returns to SELECT_VOLUME.
        /// </summary>
        public ICommand ApplyCustomBloodVolumeCommand
        {
            get => new RelayCommand((o) =>
                                    {
                                        if (Int32.TryParse(_customVolume, out int volume))
                                        {
                                            Volume = volume;
                                        }

                                        if (Volume == 0)
                                        {
                                            EditState = BloodTankConfigStateEnum.SELECT_VOLUME.ToString();
                                        }
                                        else
                                        {
                                            EditState = BloodTankConfigStateEnum.CONFIRM_VOLUME.ToString();
                                        }
                                    });
        }
        
        public int Volume
        {
            get => _volume;
            set
            {
                // Negative input is stored as 0. CustomVolume is then updated so the text box
                // matches the stored volume.
                _volume = value >= 0 ? value : 0;
                CustomVolume = _volume.ToString();
                NotifyPropertyChanged("Volume");
                // Each assignment, including the preset commands, writes the tank's filled volume
                // to the bleeding service.
                bleedingService.SetBleedingValues(filledBloodTankVolume: value);
            }
        }

        
        string _customVolume;
        /// <summary>
        /// Null or empty text is stored as given. A stored "0" is cleared to empty before the new
        /// text is considered. Parseable text above 9999 becomes "9999", and any other parseable
        /// text is kept. Text that cannot be parsed is not stored, so the previous text remains.
        /// For example, "12000" becomes "9999".
        /// </summary>
        public string CustomVolume
        {
            get => _customVolume;
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    _customVolume = value;
                }

                if (_customVolume == MIN_VOLUME)
                {
                    _customVolume = String.Empty;
                }

                if (Int32.TryParse(value, out int volume))
                {
                    if (volume > Int32.Parse(MAX_VOLUME))
                    {
                        _customVolume = MAX_VOLUME;
                    }
                    else if (volume < Int32.Parse(MIN_VOLUME))
                    {
                        _customVolume = MIN_VOLUME;
                    }
                    else
                    {
                        _customVolume = value;
                    }
                }
                NotifyPropertyChanged("CustomVolume");
            }
        }

        string _editState = BloodTankConfigStateEnum.START.ToString();
        public string EditState
        {
            get => _editState;
            set
            {
                _editState = value;
                NotifyPropertyChanged("EditState");
            }
        }
        
        public BloodTankConfigurationViewModel()
        {
            bleedingService = SimulatorServiceFactory.Instance.GetService<BleedingService>();
            SetupParameters();
            // Starting volume is what is left in the tank. For example, 1500 filled with 400 lost
            // gives 1100, and a negative result is clamped to 0. Setting the field directly avoids
            // writing the figure back to the service.
            _volume = bleedingService.BleedingFilledBloodTankVolumeMl - bleedingService.BleedingBloodTankLossMl;
            if (_volume < 0)
            {
                _volume = 0;
            }

            // A zero volume shows as an empty text box rather than "0".
            _customVolume = _volume == 0 ? string.Empty : _volume.ToString();

            if (Volume != 0)
            {
                EditState = BloodTankConfigStateEnum.CONFIRM_VOLUME.ToString();
            }
            else
            {
                EditState = BloodTankConfigStateEnum.START.ToString();
            }

            IsFertile = SessionManager.get().ManikinIsPregnant;
        }

        /// <summary>
        /// The constructor calls this before reading the tank figures, so the service is
        /// initialized before those values are used.
        /// </summary>
        public void SetupParameters()
        {
            bleedingService.Initialize();
        }
    }
}
