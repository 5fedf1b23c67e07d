/*
 * Holds the editable delivery settings that a WPF view binds to: contraction duration, interval
 * and intensity, the delivery deadline in minutes or contractions, the complication choice and the
 * synced sound. UpdateConfigFromSimulation loads live values and the CTG library, and
 * SetupCapabilities fixes the manikin and the allowed contraction range. Each setter clamps its
 * value, keeps its paired text property in step, chains into dependent properties and raises
 * SettingsChanged. The nonClientUpdate flag marks writes made by the code itself, so the text
 * parsers and the custom-preset logic skip them. When a user edit stops matching the selected UA
 * preset, a "Custom" preset is created or reused in the library and selected.
 */
using Lleap.Ui.Base.Bases;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Zalrevel.ManikinCapabilitiesHelper;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using static Zalrevel.ScenarioFileLib.Enumerations;
using LLEAP.ScenarioCloud;
using ObsaVex;
using FensaRel.Properties;

namespace FensaRel.Obstetrics.DeliveryConfiguration
{
	public class DeliveryConfigViewModel : PropertyChangedBase
	{
		/// <summary>
		/// Assigned only by UpdateConfigFromSimulation; SelectedUaPreset and
		/// SelectCustomPresetIfNeeded read preset values from it.
		/// </summary>
		public CtgLibraryViewModel CTGLibrary
		{
			get => ctgLibrary;
			private set
			{
				if (value != ctgLibrary)
				{
					this.ctgLibrary = value;
					NotifyPropertyChanged(nameof(CTGLibrary));
				}
			}
		}

		/// <summary>
		/// Set by SetupCapabilities; it chooses the complication list and is used to look up the
		/// contraction range.
		/// </summary>
		private ManikinNameEnum _manikinName;

		/// <summary>
		/// simMOM_New gets a shorter list, which drops shoulder dystocia when
		/// CanReenableShoulderDystocia is false; every other manikin gets all four choices.
		/// </summary>
		public DeliveryConfigComplications[] ComplicationItems
		{
			get
			{
				if (_manikinName == ManikinNameEnum.simMOM_New)
					return CanReenableShoulderDystocia ? _simMomComplicationItems : _simMomComplicationItemsWithoutShoulderDystocia;
				return _complicationItems;
			}
		}

		private readonly DeliveryConfigComplications[] _complicationItems =
		{
			DeliveryConfigComplications.None,
			DeliveryConfigComplications.AssistedDelivery,
			DeliveryConfigComplications.ShoulderDystocia,
			DeliveryConfigComplications.ShoulderDystociaWithAssistedDelivery
		};

		private readonly DeliveryConfigComplications[] _simMomComplicationItems =
		{
			DeliveryConfigComplications.None,
			DeliveryConfigComplications.ShoulderDystocia
		};

		private readonly DeliveryConfigComplications[] _simMomComplicationItemsWithoutShoulderDystocia = new[]
		{
			DeliveryConfigComplications.None
		};

		public bool IsContinuousPushing
		{
			get => isContinuousPushing;
			set
			{
				// Turning this off leaves the other two responses as they are; turning it on
				// clears them, and each cleared flag broadcasts and recomputes
				// SelectedComplication before this value is stored.
				if (value != isContinuousPushing)
				{
					//Only one response can be active at a time. Activating IsContinuousPushing makes it so that UseShoulderDystocia and IsAssistedDelivery cannot be active
					if (value && UseShoulderDystocia)
						UseShoulderDystocia = false;
					if (value && IsAssistedDelivery)
						IsAssistedDelivery = false;
					isContinuousPushing = value;
					NotifyPropertyChanged(nameof(IsContinuousPushing));
					BroadcastSettingsChanged();
				}
			}
		}

		public bool IsAssistedDelivery
		{
			get => isAssistedDelivery;
			set
			{
				if (value != isAssistedDelivery)
				{
					this.isAssistedDelivery = value;
					NotifyPropertyChanged(nameof(IsAssistedDelivery));
					BroadcastSettingsChanged();
					// Keeps SelectedComplication matching the two complication flags whenever one
					// of them changes directly.
					UpdateSelectedComplicationFromProperties();
				}
			}
		}

		public bool IsBreech
		{
			get => isBreech;
			set
			{
				if (value != isBreech)
				{
					this.isBreech = value;
					NotifyPropertyChanged(nameof(IsBreech));
				}
			}
		}

		public bool CanHaveShoulderDystocia
		{
			get => canHaveShoulderDystocia;
			set
			{
				if (value != canHaveShoulderDystocia)
				{
					this.canHaveShoulderDystocia = value;
					NotifyPropertyChanged(nameof(CanHaveShoulderDystocia));
				}
			}
		}

		public string ConfigTitleText
		{
			get => configTitleText;
			set
			{
				if (value != configTitleText)
				{
					this.configTitleText = value;
					NotifyPropertyChanged(nameof(ConfigTitleText));
				}
			}
		}
		public string DeliverWithinText
		{
			get => deliverWithinText;
			set { deliverWithinText = value; NotifyPropertyChanged(nameof(DeliverWithinText)); }
		}

		public CtgLibraryPattern SelectedUaPreset
		{
			get => selectedUAPreset;
			set
			{
				if (SelectedUaPreset != value)
				{
					//first pattern is the dummy that contains None
					//The first custom pattern is ignored as well, we do not
					//want it selected at startup. Can happen with older scneario.
					if (value != null && value.Pattern == null)
					{
						// A non-null preset without a Pattern is ignored: the previous selection
						// stays and nothing is notified.
						return;
					}

					selectedUAPreset = value;
					NotifyPropertyChanged(nameof(SelectedUaPreset));
					if (value != null)
					{
						//prevent property changes to SelectedUaPreset
						nonClientUpdate = true;

						(int interval, int duration, double current) = BirthingFunctions.ExtractCurrentCtgVariables(ctgLibrary, SelectedUaPreset, false);

						// Duration is set first, so its setter can push the interval up before the
						// preset's interval is applied. Each nested setter clears nonClientUpdate
						// on exit, which is why the flag is set again before every later
						// assignment.
						ContractionDurationSeconds = duration;
						nonClientUpdate = true;
						if (ContractionIntervalSeconds == interval)
							//We might not get a change from ContractionIntervalSeconds called, so broadcast here
							BroadcastSettingsChanged();
						ContractionIntervalSeconds = interval;
						nonClientUpdate = true;
						ContractionIntensity = current;
						nonClientUpdate = false;
						// Re-reads the contraction range, which also refreshes the deadline text
						// for the new interval and duration.
						UpdateContractionsRange();
					}

					// Also runs when the selection is cleared to null.
					BroadcastSettingsChanged();
				}
			}
		}

		public double ContractionIntensity
		{
			get => contractionIntensity;
			set
			{
				// Intensity is not clamped here; only values typed through
				// ContractionIntensityText are limited to 0–150.
				if (contractionIntensity != value)
				{
					contractionIntensity = value;
					NotifyPropertyChanged(nameof(ContractionIntensity));
					//Update the text output as well
					ContractionIntensityText = contractionIntensity.ToString("0");
					BroadcastSettingsChanged();
					// A user change that no longer matches the preset switches the selection to
					// the Custom preset.
					SelectCustomPresetIfNeeded();
				}
			}
		}

		public string ContractionIntensityText
		{
			get => contractionIntensityText;
			set
			{
				// Text that does not parse is stored as typed and leaves the intensity unchanged.
				// For example, "200" clamps to 150, and the intensity setter then writes "150"
				// back into this property.
				if(contractionIntensityText == value)
					return;
				contractionIntensityText = value;
				if (double.TryParse(value, out double newValue))
				{
					ContractionIntensity = Math.Max(MinIntensity, Math.Min(newValue, MaxIntensity));
				}
				NotifyPropertyChanged(nameof(ContractionIntensityText));
			}
		}

		public int ContractionDurationSeconds
		{
			get => contractionDurationSeconds;
			set
			{
				if (value != contractionDurationSeconds)
				{
					// Clamped to 0–240 seconds, so an entry of 300 is stored and shown as 240.
					contractionDurationSeconds = Math.Max(MinDuration, Math.Min(value, MaxDuration));
					NotifyPropertyChanged(nameof(ContractionDurationSeconds));
					BroadcastSettingsChanged();
					SelectCustomPresetIfNeeded();
					// A contraction longer than the interval widens the interval to match. For
					// example, duration 90 with interval 60 gives interval 90. The flag stops that
					// nested change from replacing the preset or re-parsing text.
					nonClientUpdate = true;
					if (contractionDurationSeconds > ContractionIntervalSeconds)
						ContractionIntervalSeconds = contractionDurationSeconds;
					ContractionDurationSecondsText = contractionDurationSeconds.ToString();
					nonClientUpdate = false;
				}
			}
		}

		public string ContractionDurationSecondsText
		{
			get => contractionDurationSecondsText;
			set
			{
				if (value != contractionDurationSecondsText)
				{
					contractionDurationSecondsText = value;
					NotifyPropertyChanged(nameof(ContractionDurationSecondsText));
					// Parses the typed text unless the code itself wrote it.
					UpdateContractionDurationFromText();
				}
			}
		}

		public int ContractionIntervalSeconds
		{
			get => contractionIntervalSeconds;
			set
			{
				if (value != contractionIntervalSeconds)
				{
					// Clamped to 60–600 seconds.
					contractionIntervalSeconds = Math.Max(MinInterval, Math.Min(value, MaxInterval));
					NotifyPropertyChanged(nameof(ContractionIntervalSeconds));
					BroadcastSettingsChanged();
					DeliverInXContractions = DeliverInXContractions;
					SelectCustomPresetIfNeeded();
					nonClientUpdate = true;
					// An interval shorter than the current duration pulls the duration down to it.
					// For example, interval 60 with duration 90 gives duration 60.
					if (contractionIntervalSeconds < ContractionDurationSeconds)
						ContractionDurationSeconds = contractionIntervalSeconds;

					//Always update DeliverBabyMinutesConverted properties regardless of unit index
					NotifyPropertyChanged(nameof(DeliverBabyMinutesConverted));
					NotifyPropertyChanged(nameof(DeliverBabyMinutesConvertedText));
					NotifyPropertyChanged(nameof(DeliverInXContractions));

					// MinInterval doubles as seconds per minute here. For example, 150 seconds
					// shows as "2" minutes and "30" seconds.
					ContractionIntervalMinutesText = (contractionIntervalSeconds / MinInterval).ToString();
					ContractionIntervalSecondsText = (contractionIntervalSeconds % MinInterval).ToString();
					nonClientUpdate = false;
					// When the text changes, assigning it runs the DeliverBabyMinutesConverted
					// setter. In minutes mode this recomputes the contraction count from the
					// rounded minutes.
					DeliverBabyMinutesConvertedText = DeliverBabyMinutesConverted.ToString();
				}
			}
		}

		public string ContractionIntervalMinutesText 
		{
			get => contractionIntervalMinutesText;
			set
			{
				if (value != contractionIntervalMinutesText)
				{
					contractionIntervalMinutesText = value;
					NotifyPropertyChanged(nameof(ContractionIntervalMinutesText));
					UpdateContractionIntervalFromText();
				}
			}
		}

		public string ContractionIntervalSecondsText
		{
			get => contractionIntervalSecondsText;
			set
			{
				if (value != contractionIntervalSecondsText)
				{
					contractionIntervalSecondsText = value;
					NotifyPropertyChanged(nameof(ContractionIntervalSecondsText));
					UpdateContractionIntervalFromText();
				}
			}
		}

		public bool CanHaveAssistedDelivery
		{
			get => canHaveAssistedDelivery;
			set { canHaveAssistedDelivery = value; NotifyPropertyChanged(nameof(CanHaveAssistedDelivery)); }
		}

		public bool CanReenableShoulderDystocia
		{
			get => canReenableShoulderDystocia;
			set { canReenableShoulderDystocia = value; NotifyPropertyChanged(nameof(CanReenableShoulderDystocia)); }
		}

		public DeliveryConfigComplications SelectedComplication
		{
			get => _selectedComplication;
			set
			{
				// Setting each flag re-enters this setter through
				// UpdateSelectedComplicationFromProperties with the combination built so far; the
				// final assignment below stores the requested value.
				if (_selectedComplication != value)
				{
					UseShoulderDystocia = (value & DeliveryConfigComplications.ShoulderDystocia) > 0;
					IsAssistedDelivery = (value & DeliveryConfigComplications.AssistedDelivery) > 0;
					//Only one response can be active at a time
					if (UseShoulderDystocia || IsAssistedDelivery)
						IsContinuousPushing = false;

					_selectedComplication = value;
					NotifyPropertyChanged(nameof(SelectedComplication));
				}
			}
		}

		public bool UseShoulderDystocia
		{
			get => useShoulderDystocia;
			set
			{
				if (value != useShoulderDystocia)
				{
					this.useShoulderDystocia = value;
					NotifyPropertyChanged(nameof(UseShoulderDystocia));
					BroadcastSettingsChanged();
					UpdateSelectedComplicationFromProperties();
				}
			}
		}

		public void UpdateCanReenableShoulderDystocia()
		{
			// True for any manikin other than simMOM_New, or when shoulder dystocia is currently
			// selected. This reads the session's manikin type, not _manikinName.
			CanReenableShoulderDystocia = SessionManager.get().ManikinType != ManikinNameEnum.simMOM_New || UseShoulderDystocia;
		}

		public ObservableCollection<string> SyncSoundList { get; } = new ObservableCollection<string>();

		public int DeliverBabyUnitIndex
		{
			get => deliverBabyUnitIndex;
			set
			{
				// Index 0 shows the deadline in minutes; any other index shows it as contractions.
				if (deliverBabyUnitIndex != value)
				{
					deliverBabyUnitIndex = value;

					// Reset contraction range when unit selection changes
					UpdateContractionsRange();

					// Update properties
					NotifyPropertyChanged(nameof(DeliverBabyUnitIndex));
					NotifyPropertyChanged(nameof(DeliverBabyMinutesConverted));
					NotifyPropertyChanged(nameof(DeliverBabyMinutesConvertedText));
					NotifyPropertyChanged(nameof(DeliverInXContractions));

					// Update displayed value immediately after unit change
					DeliverBabyMinutesConvertedText = DeliverBabyMinutesConverted.ToString();
					BroadcastSettingsChanged();
				}
			}
		}

		// This is always in minutes
		public int DeliverBabyMinutes => CalculateDeliverMinutesFromContractions(DeliverInXContractions);

		public int DeliverInXContractions
		{
			get => deliverInXContractions;
			set
			{
				if (deliverInXContractions != value)
				{
					// Limit to minimum in case not breech
					deliverInXContractions = Math.Max(minDeliverInX, value);

					// Update all properties that depend on this value
					NotifyPropertyChanged(nameof(DeliverBabyMinutes));
					NotifyPropertyChanged(nameof(DeliverBabyMinutesConverted));
					NotifyPropertyChanged(nameof(DeliverBabyMinutesConvertedText));
					NotifyPropertyChanged(nameof(DeliverInXContractions));

					// Update displayed value immediately after contraction change
					DeliverBabyMinutesConvertedText = DeliverBabyMinutesConverted.ToString();
					BroadcastSettingsChanged();
				}
			}
		}

		/// <summary>
		/// In minutes mode the bounds convert the contraction range with the current interval and
		/// duration. For example, with 3 contractions, cephalic, a 120 s interval and a 60 s
		/// duration, the bound is (1*120+60)/60 = 3 minutes.
		/// </summary>
		public int MaxDeliverBabyMinutesConverted => DeliverBabyUnitIndex != 0 ? maxContractions - 1 : CalculateDeliverMinutesFromContractions(maxContractions);
		public int MinDeliverBabyMinutesConverted => DeliverBabyUnitIndex != 0 ? minContractions - 1 : CalculateDeliverMinutesFromContractions(minContractions);

		public int DeliverBabyMinutesConverted
		{
			get
			{
				// Contraction mode shows one fewer contraction when not breech, so a stored 4
				// displays as 3.
				if (DeliverBabyUnitIndex == 0)
				{
					return DeliverBabyMinutes;
				}

				// This is contractions, return the displayed value
				return DeliverInXContractions - (isBreech ? 0 : 1);
			}
			set
			{
				// The value is read in whichever unit DeliverBabyUnitIndex selects and is stored
				// as a contraction count.
				if (DeliverBabyUnitIndex == 0)
				{
					// Minutes selected, set as contractions
					DeliverInXContractions = CalculateContractionFromDeliverMinutes(value);
				}
				else
				{
					// Contractions selected
					if (!isBreech)
					{
						DeliverInXContractions = value + 1;
					}
					else
					{
						DeliverInXContractions = value;
					}
				}

				// Apply constraints if needed
				if (DeliverInXContractions > maxContractions)
					DeliverInXContractions = maxContractions;
				if (DeliverInXContractions < minContractions)
					DeliverInXContractions = minContractions;

				// Update the text display
				NotifyPropertyChanged(nameof(DeliverBabyMinutesConverted));
				DeliverBabyMinutesConvertedText = DeliverBabyMinutesConverted.ToString();
			}
		}


		private string deliverBabyMinutesConvertedText = string.Empty;

		public string DeliverBabyMinutesConvertedText
		{
			get => deliverBabyMinutesConvertedText;
			set
			{
				// Non-numeric text is kept for display but changes nothing else.
				if (value == deliverBabyMinutesConvertedText)
					return;
				deliverBabyMinutesConvertedText = value;
				NotifyPropertyChanged(nameof(DeliverBabyMinutesConvertedText));
				if (Int32.TryParse(value, out int numberValue))
					DeliverBabyMinutesConverted = numberValue;
			}
		}


		public bool IsSynchSoundEnabled
		{
			get => isSynchSoundEnabled;
			// There is no equality check, so every assignment notifies and broadcasts.
			set
			{
				// This fixes some glitch where if default selected sound is in the library it has a weird color and is hard to see
				isSynchSoundEnabled = value;
				NotifyPropertyChanged(nameof(IsSynchSoundEnabled));
				BroadcastSettingsChanged();
			}
		}

		public int SyncSoundIndex
		{
			get => syncSoundIndex;
			set
			{
				if (value != syncSoundIndex)
				{
					syncSoundIndex = value;
					NotifyPropertyChanged(nameof(SyncSoundIndex));
					// Choosing a different sound also enables the synced sound.
					IsSynchSoundEnabled = true;
				}
			}
		}

		/// <summary>
		/// A new command object is built on each read of the property.
		/// </summary>
		public ICommand ToggleSynchSoundCommand => new RelayCommand(o => 
		{ 
			IsSynchSoundEnabled = !IsSynchSoundEnabled;
		});

		/// <summary>
		/// Raised from most setters. One edit can raise it several times because chained setters
		/// each broadcast.
		/// </summary>
		public event Action SettingsChanged;

		/// <summary>
		/// Lowest allowed DeliverInXContractions, reset by UpdateConfigFromSimulation to 4 for
		/// breech and 3 otherwise.
		/// </summary>
		private int minDeliverInX = 3;

		/// <summary>
		/// Set while the code writes its own values, so UpdateContractionDurationFromText,
		/// UpdateContractionIntervalFromText and SelectCustomPresetIfNeeded return early.
		/// </summary>
		bool nonClientUpdate = false;
		CtgLibraryViewModel ctgLibrary;
		bool isContinuousPushing = false;
		bool isAssistedDelivery = false;
		bool isBreech = false;
		bool canHaveShoulderDystocia = false;

		/// <summary>
		/// The -1 start values guarantee that the first real assignment counts as a change and runs
		/// the full setter.
		/// </summary>
		double contractionIntensity = -1;
		string contractionIntensityText = string.Empty;

		int contractionDurationSeconds = -1;

		int contractionIntervalSeconds = -1;

		string configTitleText = string.Empty;
		string deliverWithinText = string.Empty;

		CtgLibraryPattern selectedUAPreset;
		string contractionDurationSecondsText;
		string contractionIntervalMinutesText;
		string contractionIntervalSecondsText;
		bool canHaveAssistedDelivery = false;
		bool canReenableShoulderDystocia = true;

		ElteNo.ISoundControl soundControl;
		DeliveryConfigComplications _selectedComplication;
		bool useShoulderDystocia = false;

		int deliverInXContractions = 3;
		int deliverBabyUnitIndex = 0;
		int syncSoundIndex = 0;

		private bool isSynchSoundEnabled = true;

		/// <summary>
		/// Without a sound control, SyncSoundList stays empty and the sound settings keep their
		/// defaults.
		/// </summary>
		public DeliveryConfigViewModel(ElteNo.ISoundControl soundControl = null)
		{
			this.soundControl = soundControl;
		}

		public void SetupCapabilities(ManikinNameEnum manikin)
		{
			// Assisted delivery is offered only if the manikin has the contraction-pause response;
			// the contraction range is then reloaded for this manikin.
			_manikinName = manikin;
			CanHaveAssistedDelivery = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.ZalrevelResponsePregnantContractionPause, manikin);
			UpdateContractionsRange();
		}

		public void SessionStarting()
		{
			CanReenableShoulderDystocia = true;
		}

		public void SetupParameters()
		{
		}

		public void UpdateConfigFromSimulation(CtgLibraryViewModel library, LiveDeliveryConfigurationData liveData)
		{
			// Order matters. Duration is set before the interval, so the interval setter can pull
			// the duration down. Presentation is known before the deadline is stored, and the
			// library is assigned before the preset is read from it.
			ContractionDurationSeconds = liveData.LiveDurationSeconds;
			ContractionIntervalSeconds = liveData.LiveIntervalSeconds;
			IsContinuousPushing = liveData.LiveIsContinuousPushing;
			minDeliverInX = liveData.LiveIsBreech ? 4 : 3;
			// The live deadline is assigned again below, and the setter floors it at
			// minDeliverInX.
			if (liveData.LiveDeliverInXContractions < minDeliverInX)
				DeliverInXContractions = minDeliverInX;
			IsAssistedDelivery = liveData.LiveIsAssistedDelivery;
			IsBreech = liveData.LiveIsBreech;
			CanHaveShoulderDystocia = liveData.LiveCanHaveShoulderDystocia;
			CTGLibrary = library;

			DeliverWithinText = IsBreech ? FensaRel.Properties.Resources.DeliveryConfig_DeliverWithin_Breech : FensaRel.Properties.Resources.DeliveryConfig_DeliverWithin_Cephalic;

			// Selecting the preset overwrites duration, interval and intensity with the preset's
			// values.
			SelectedUaPreset = library.SelectedUaPreset;
			DeliverInXContractions = liveData.LiveDeliverInXContractions;
			UseShoulderDystocia = liveData.LiveShoulderDystociaComplication;
			// Restores the live intensity after the preset load. If it differs from the preset's,
			// the intensity setter switches to the Custom preset.
			ContractionIntensity = liveData.LiveIntensity;

			SyncSoundList.Clear();
			if (soundControl != null)
			{
				foreach (string item in soundControl.GetSynchSounds())
				{
					SyncSoundList.Add(item);
				}
				SyncSoundIndex = soundControl.SynchedSoundIndex;

				// With no sync sound selected, the default index is shown, but the setter's
				// auto-enable is undone on the next line.
				if(!soundControl.IsSynchSoundSelected)
					SyncSoundIndex = soundControl.DefaultSyncIndexForDeliverySetup;

				IsSynchSoundEnabled = soundControl.IsSynchSoundSelected;
			}
		}

		void BroadcastSettingsChanged()
		{
			SettingsChanged?.Invoke();
		}

		/// <summary>
		/// Negative numbers become 0, and the write-back shows the clamped value. For example, "-5"
		/// becomes "0" and "300" becomes "240".
		/// </summary>
		void UpdateContractionDurationFromText()
		{
			if (nonClientUpdate)
				return;
			if (Int32.TryParse(ContractionDurationSecondsText, out int value))
			{
				value = Math.Max(0, value);
				ContractionDurationSeconds = value;
				ContractionDurationSecondsText = ContractionDurationSeconds.ToString();
			}
		}

		void UpdateContractionIntervalFromText()
		{
			if (nonClientUpdate)
				return;
			// A seconds box of 60 or more is read as the whole interval. For example, "90" becomes
			// 1 minute 30 seconds. Otherwise the minutes box, limited to 0–10, is combined with
			// it: "2" and "15" give 135 seconds.
			if (Int32.TryParse(ContractionIntervalSecondsText, out int seconds))
			{
				seconds = Math.Max(0, seconds);
				if (seconds >= MinInterval)
				{
					ContractionIntervalSeconds = seconds;
				}
				else if (Int32.TryParse(ContractionIntervalMinutesText, out int minutes))
				{
					minutes = ClampMinutesBox(minutes, 10);
					ContractionIntervalSeconds = minutes * MinInterval + seconds;
					ContractionIntervalMinutesText = (ContractionIntervalSeconds / MinInterval).ToString();
				}
				// If the minutes box does not parse and seconds are below 60, the interval is
				// unchanged and the seconds box is reset from it.
				ContractionIntervalSecondsText = (ContractionIntervalSeconds % MinInterval).ToString();
			}
		}

		private int ClampMinutesBox(int val, int max)
		{
			if (val < 0)
				val = 0;
			if (val > max)
				val = max;
			return val;
		}

		//Convert contractions to delivery in minutes
		private int CalculateDeliverMinutesFromContractions(int contractions)
		{
			//Breech, one more contraction needed
			if (isBreech == false)
				contractions--;
			// For example, 4 contractions, cephalic, a 120 s interval and a 60 s duration: 3
			// contractions give (2*120+60)/60 = 5 minutes. Math.Round rounds halves to even, so
			// 2.5 becomes 2.
			return Convert.ToInt32(Math.Round((double)((contractions - 1) * ContractionIntervalSeconds + ContractionDurationSeconds) / 60.0));
		}

		//Convert delivery in minutes to contractions
		private int CalculateContractionFromDeliverMinutes(int deliverInMinutes)
		{
			// Inverse of the method above. For example, 5 minutes with a 60 s duration and 120 s
			// interval gives 1+round(240/120) = 3, plus 1 when cephalic = 4. Math.Max guards
			// against the initial -1 interval and against zero.
			int contractions = 1 + Convert.ToInt32(Math.Round((60.0 * deliverInMinutes - ContractionDurationSeconds) / Math.Max(1, ContractionIntervalSeconds)));

			//If not breech we need one more contraction as the baby is finished on exiting the birth canal on Presentation
			if (isBreech == false)
				contractions++;

			return contractions;
		}

		/// <summary>
		/// The library's Custom preset, found or created on the first mismatch and reused
		/// afterwards.
		/// </summary>
		CtgLibraryPattern customUA;
		void SelectCustomPresetIfNeeded()
		{
			if (nonClientUpdate)
				return;

			if (SelectedUaPreset != null && ctgLibrary != null)
			{
				try
				{
					(int interval, int duration, double current) = BirthingFunctions.ExtractCurrentCtgVariables(ctgLibrary, SelectedUaPreset, false);

					// Also runs when Custom is already selected, so each user edit rewrites
					// Custom's stored values.
					if (ContractionDurationSeconds != duration ||
						ContractionIntervalSeconds != interval ||
						ContractionIntensity != current ||
						SelectedUaPreset == customUA)
					{
						//If the custom pattern exists, take it
						var p = ctgLibrary.UaPresets.Where(preset => preset.Id == "Custom");
						// Looked up by Id; Custom is appended to the library only when none
						// exists.
						if (p.Count() == 0)
						{
							customUA = new CtgLibraryPattern
							{
								Id = "Custom",
								Data = "",
								Source = ""
							};

							ctgLibrary.UaPresets.Add(customUA);
							NotifyPropertyChanged("CTGLibrary.UaPresets");
						}
						else
						{
							customUA = p.First();
						}

						//Copy the currently selected pattern to Custom, if existing, update
						if(SelectedUaPreset.Pattern != null)
							customUA.Data = SelectedUaPreset.Pattern?.ToXml();

						customUA.Id = "Custom";
						if (customUA.Pattern != null)
						{
							customUA.Pattern.Id = customUA.Id;
							customUA.Pattern.Description = "Custom";
						}

						BirthingFunctions.SetCurrentCtgVariables(ctgLibrary, customUA, ContractionIntervalSeconds, ContractionDurationSeconds, ContractionIntensity);
						if (customUA.Pattern != null)
							customUA.Data = customUA.Pattern.ToXml();
						// Clearing first forces the setter to see a change even when Custom was
						// already selected. Re-selecting it then reloads the values with
						// nonClientUpdate set.
						SelectedUaPreset = null;
						SelectedUaPreset = customUA;
					}
				}
				catch (NullReferenceException)
				{
					// The exception is swallowed; a message is shown only when the preset list
					// itself is null.
					if (ctgLibrary.UaPresets == null)
						MessageBox.Show("ctgLibrary.UaPresets = null, inform jane.doe@mail.example");
				}
			}
		}

		private void UpdateContractionsRange()
		{
			var range = ManikinCapabilitiesModel.get().GetRange(AllResponsesEnum.ZalrevelResponsePregnantDeliverInXContractions, PlatformNameEnum.Unknown, _manikinName, null);
			// On failure the previous bounds stay, which is 0 for both before any successful
			// lookup.
			if (range == null)
			{
				Log.Info("Failed to get range for ZalrevelResponsePregnantDeliverInXContractions");
				return;
			}
			minContractions = (int)range.Min;
			// Make sure its working as a minimum
			if (minContractions < 3)
				minContractions = 3;
			maxContractions = (int)range.Max;

			NotifyPropertyChanged(nameof(MinDeliverBabyMinutesConverted));
			NotifyPropertyChanged(nameof(MaxDeliverBabyMinutesConverted));
			NotifyPropertyChanged(nameof(DeliverBabyMinutesConverted));
			// Rewrites the deadline text so it reflects the new bounds and unit.
			DeliverBabyMinutesConvertedText = DeliverBabyMinutesConverted.ToString();
		}

		int minContractions;
		int maxContractions;

		private const int MaxDuration = 240;
		private const int MinDuration = 0;
		/// <summary>
		/// MinInterval is also used as the number of seconds per minute when splitting and joining
		/// the interval.
		/// </summary>
		private const int MaxInterval = 600;
		private const int MinInterval = 60;
		private const double MinIntensity = 0;
		private const double MaxIntensity = 150;

		private void UpdateSelectedComplicationFromProperties()
		{
			// With neither flag set, this composes the value 0.
			SelectedComplication = (UseShoulderDystocia ? DeliveryConfigComplications.ShoulderDystocia : 0) | (IsAssistedDelivery ? DeliveryConfigComplications.AssistedDelivery : 0);
		}
	}
}
