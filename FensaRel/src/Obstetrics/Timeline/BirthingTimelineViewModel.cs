/*
 * Keeps a list of timeline step view models, built by TimeLineFactory, in step with
 * server-mirrored birthing parameters, the shared BirthingStates object and the CTG library's
 * selected uterine-activity preset. The constructor builds a first non-breech timeline and
 * subscribes to state changes. SetupParameters must run before the timeline can be recomputed,
 * because until the contraction-phase mirror exists ContractionPhase is empty and UpdateTimeline
 * returns at once. A recompute flows from UpdateTimeline into UpdateTimelineWithParameters, which
 * snapshots every input into one TimeLineUpdateData, then into three passes over the steps that
 * settle visibility, refresh each step and leave at most one step active.
 */
using CtgGUI;
using ElteNo;
using ElteNoPublic.Tools;
using FensaRel.Obstetrics.BirthingAnimation;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using static Zalrevel.ScenarioFileLib.Enumerations;
using Lleap.Ui.Base.Bases;
using NetClientLib;
using NetParamLibCS;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace FensaRel.Obstetrics.Timeline
{
	public class BirthingTimelineViewModel : PropertyChangedBase
	{
		public BirthingTimelineViewModel(CtgLibraryViewModel ctgLibrary, BirthingStates birthingStates, bool isSessionTimeline, IBirthingAnimationConfig animationConfig, ISoundControl soundControl)
		{
			this.ctgLibrary = ctgLibrary;
			this.animationConfig = animationConfig;
			this.birthingStates = birthingStates;
			this.allowUserInteraction = isSessionTimeline;
			this.soundControl = soundControl;

			this.ctgLibrary.PropertyChanged += this.CtgLibrary_PropertyChanged;

			birthingStates.PropertyChanged += this.BirthingStates_PropertyChanged;

			this.TimeLineSteps = TimeLineFactory.CreateTimeLine(false, animationConfig, birthingStates, this.manikinType);
		}

		/// <summary>
		/// Raised for every BirthingStates change; the IsShowingPushNoDelivery notice is sent
		/// first, before any early return, because that property reads BirthingStates directly.
		/// </summary>
		private void BirthingStates_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			NotifyPropertyChanged(nameof(IsShowingPushNoDelivery));

			// Skips recomputing before SetupParameters has produced a contraction phase, and for
			// non-session timelines, which are driven through UpdateTimelineWithParameters
			// instead.
			if (string.IsNullOrEmpty(this.ContractionPhase) || !this.allowUserInteraction)
                return;

            switch (e.PropertyName)
			{
				// Changes to these three module-motion flags are ignored so that module movement
				// alone does not rebuild step visibility.
				case nameof(BirthingStates.IsModuleHoming):
				case nameof(BirthingStates.IsModuleInEndPosition):
				case nameof(BirthingStates.IsModuleRetracting):
					return;
			}

			this.UpdateTimeline();
		}

		public BirthingStates BirthingStates
		{
			get
			{
				return this.birthingStates;
			}
		}

		public bool AllowUserInteraction
		{
			get
			{
				return this.allowUserInteraction;
			}
			set
			{
				this.allowUserInteraction = value;
				NotifyPropertyChanged();
			}
		}

		/// <summary>
		/// Setting this also re-announces IsShowingPushNoDelivery, which is derived from it.
		/// </summary>
		public bool IsPushNoDelivery
		{
			get
			{
				return this.isPushNoDelivery;
			}
			set
			{
				this.isPushNoDelivery = value;
				NotifyPropertyChanged();
				NotifyPropertyChanged(nameof(IsShowingPushNoDelivery));
			}
		}

		/// <summary>
		/// Unlike the other flags, setting this recomputes the whole timeline straight away.
		/// </summary>
		public bool IsAssistedDelivery
		{
			get
			{
				return this.isAssistedDelivery;
			}
			set
			{
				this.isAssistedDelivery = value;
				NotifyPropertyChanged();
				UpdateTimeline();
			}
		}

		/// <summary>
		/// True only while continuous pushing is set, no force push is under way and neither the
		/// head nor the baby is delivered.
		/// </summary>
		public bool IsShowingPushNoDelivery
		{
			get { return this.IsPushNoDelivery && !this.IsForcePushing && !this.birthingStates.IsBabyDelivered && !this.birthingStates.IsHeadDelivered; }
		}

		/// <summary>
		/// Replacing the list raises TimeLineStepsCreated after the change notice, so listeners can
		/// hook the new step objects.
		/// </summary>
		public List<TimeLineStepViewModel> TimeLineSteps
		{
			get
			{
				return this.timelineSteps;
			}
			set
			{
				this.timelineSteps = value;
				NotifyPropertyChanged();
				this.TimeLineStepsCreated?.Invoke();
			}
		}

		public event Action TimeLineStepsCreated;

		/// <summary>
		/// Falls back to 0 until SetupParameters has created the centiseconds mirror.
		/// </summary>
		public int SimulationTimeCentiSeconds
		{
			get
			{
				return this.centiSecondsModel?.paramValue ?? 0;
			}
		}

		/// <summary>
		/// True only when the mirror exists and holds false; with no mirror yet it is false.
		/// </summary>
		public bool IsShoulderDystociaResolved
		{
			get
			{
				return this.shoulderDystociaDoc?.paramValue == false;
			}
		}

		/// <summary>
		/// With no fetal-presentation mirror yet this reports true; otherwise any presentation
		/// other than Cephalic or Unknown counts as active.
		/// </summary>
		public bool IsADMActive
		{
			get
			{
				if (this.fetalPresentationDoc == null)
				{
					return true;
				}
				var fp = FetalPresentationEnumFromString(this.fetalPresentationDoc.paramValue);
				return fp != FetalPresentationEnum.Cephalic && fp != FetalPresentationEnum.Unknown;
			}
		}

		/// <summary>
		/// A pause flag that is true overrides a true delivering flag; a missing mirror counts as
		/// false in both places.
		/// </summary>
		public bool IsDelivering
		{
			get
			{
				//Check to see if the ADM is delivering. Either the user has pressed "Force Delivery" or the baby is delivering by itself
				return (this.isDeliveringDoc?.paramValue ?? false) && !(this.pauseDeliveringDoc?.paramValue ?? false);
			}
		}

		public bool IsForcePushing
		{
			get
			{
				return this.isForcePushing;
			}
			set
			{
				this.isForcePushing = value;
				NotifyPropertyChanged();
				NotifyPropertyChanged(nameof(IsShowingPushNoDelivery));
			}
		}

		/// <summary>
		/// Empty until SetupParameters creates the mirror, and UpdateTimeline treats empty as not
		/// ready.
		/// </summary>
		public string ContractionPhase
		{
			get
			{
				return this.contractionPhaseDoc?.paramValue ?? string.Empty;
			}
		}

		public int DeliverInXContractions
		{
			get
			{
				return this.deliverInXContractions;
			}
			set
			{
				this.deliverInXContractions = value;
				NotifyPropertyChanged();
			}
		}

		public bool CanActivate
		{
			get
			{
				return this.canActivate;
			}
			set
			{
				this.canActivate = value;
				NotifyPropertyChanged();
			}
		}

		/// <summary>
		/// Rebuilds the timeline as non-breech for the given manikin; before this call the factory
		/// receives ManikinNameEnum.NotInitialized.
		/// </summary>
		public void SetupCapabilities(ManikinNameEnum manikin)
		{
			this.manikinType = manikin;
			this.TimeLineSteps = TimeLineFactory.CreateTimeLine(false, this.animationConfig, this.birthingStates, this.manikinType);
		}

		public void SessionStarting()
		{
            this.UpdateTimeline();
        }

        /// <summary>
        /// Order matters: each mirror is created, given a listener, and then read once so local
        /// state matches the server. The contraction-phase mirror comes late, so UpdateTimeline
        /// calls made before it exists return early. The final rebuild therefore runs once every
        /// mirror is in place. Any exception is logged and the remaining mirrors stay unset.
        /// </summary>
        public void SetupParameters()
		{
			try
			{
                ctgLibrary.SetupParameters();
                var pm = ParameterMaker.sGet();

				this.centiSecondsModel = pm.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, "centiSeconds", NetParamLibCS.ParameterType.Integer) as NetParamLibCS.ParameterVariableInteger;
				this.centiSecondsModel?.AddValueListener(this.OnCentiSecondsChanged);
				// Passing null arguments runs the listener once by hand to pick up the current
				// time.
				this.OnCentiSecondsChanged(this, null);

				this.shoulderDystociaDoc = pm.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, AllResponsesEnumToString(AllResponsesEnum.ShoulderDystocia), NetParamLibCS.ParameterType.Bool) as NetParamLibCS.ParameterDocValue<bool>;
				this.shoulderDystociaDoc?.AddValueListener(this.OnShoulderDystociaResolvedChanged);
				this.OnShoulderDystociaResolvedChanged(this, null);

				this.fetalPresentationDoc = (NetParamLibCS.ParameterDocValue<string>)pm.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, AllResponsesEnumToString(AllResponsesEnum.FetalPresentation), NetParamLibCS.ParameterType.Bool);
				// A change of fetal presentation rebuilds the step list, because breech and
				// non-breech timelines are created differently, and then recomputes it.
				this.fetalPresentationDoc?.AddValueListener((e, a) =>
				{
					var isBreech = (this.fetalPresentationDoc?.paramValue ?? string.Empty) == FetalPresentationEnumToString(FetalPresentationEnum.Breech);
					this.TimeLineSteps = TimeLineFactory.CreateTimeLine(isBreech, this.animationConfig, this.birthingStates, this.manikinType);
					this.UpdateTimeline();

                    NotifyPropertyChanged(nameof(IsADMActive));
                });

				this.isDeliveringDoc = (NetParamLibCS.ParameterDocValue<bool>)pm.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, AllResponsesEnumToString(AllResponsesEnum.IsDelivering), NetParamLibCS.ParameterType.Bool);
				this.isDeliveringDoc?.AddValueListener((e, a) => { NotifyPropertyChanged(nameof(this.IsDelivering)); });

				this.pauseDeliveringDoc = (NetParamLibCS.ParameterDocValue<bool>)pm.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, AllResponsesEnumToString(AllResponsesEnum.PauseDelivering), NetParamLibCS.ParameterType.Bool);
				this.pauseDeliveringDoc?.AddValueListener((e, a) => { NotifyPropertyChanged(nameof(this.IsDelivering)); });

				this.deliverInXContractionsDoc = (NetParamLibCS.ParameterDocValue<int>)pm.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, AllResponsesEnumToString(AllResponsesEnum.DeliverInXContractions), NetParamLibCS.ParameterType.Bool);
				this.deliverInXContractionsDoc?.AddValueListener((e, a) => {
					// Copies the server count into the bindable property and recomputes, so the
					// contraction targets follow the server.
					this.DeliverInXContractions = this.deliverInXContractionsDoc?.paramValue ?? 0; NotifyPropertyChanged(nameof(this.DeliverInXContractions));
                    this.UpdateTimeline();
                });

                this.DeliverInXContractions = this.deliverInXContractionsDoc?.paramValue ?? 0;

				this.contractionPhaseDoc = (NetParamLibCS.ParameterDocValue<string>)pm.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, AllResponsesEnumToString(AllResponsesEnum.ContractionPhase), NetParamLibCS.ParameterType.Bool);
				NotifyPropertyChanged(nameof(this.ContractionPhase));

				this.ctgUADuration = (NetParamLibCS.ParameterDocValue<int>)pm.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, AllResponsesEnumToString(AllResponsesEnum.CTGUADuration), NetParamLibCS.ParameterType.Bool);
				this.ctgUAInterval = (NetParamLibCS.ParameterDocValue<int>)pm.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, AllResponsesEnumToString(AllResponsesEnum.CTGUAInterval), NetParamLibCS.ParameterType.Bool);

				this.forcePushDoc = (NetParamLibCS.ParameterDocValue<bool>)pm.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, AllResponsesEnumToString(AllResponsesEnum.Pushing), NetParamLibCS.ParameterType.Bool);
				// Unlike the mirrors above, this one and the next two are used without a null
				// check; a null mirror throws here, and the catch below then leaves the rest
				// unset.
				this.forcePushDoc.AddValueListener((s, e) =>
				{
					this.IsForcePushing = this.forcePushDoc.paramValue;
				});

				this.IsForcePushing = this.forcePushDoc.paramValue;

				this.isContinuousPushingDoc = pm.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, AllResponsesEnumToString(AllResponsesEnum.ContinuousPushing), NetParamLibCS.ParameterType.Bool) as NetParamLibCS.ParameterDocValue<bool>;
				this.isContinuousPushingDoc.AddValueListener((s, e) =>
				{
					this.IsPushNoDelivery = this.isContinuousPushingDoc.paramValue;
				});

				this.IsPushNoDelivery = this.isContinuousPushingDoc.paramValue;

				this.isAssistedDeliveryDoc = pm.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, AllResponsesEnumToString(AllResponsesEnum.IntentionalRetraction), NetParamLibCS.ParameterType.Bool) as NetParamLibCS.ParameterDocValue<bool>;
				this.isAssistedDeliveryDoc.AddValueListener((s, e) =>
				{
					this.IsAssistedDelivery = this.isAssistedDeliveryDoc.paramValue;
				});

				this.IsAssistedDelivery = this.isAssistedDeliveryDoc.paramValue;

				var isBreech2 = (this.fetalPresentationDoc?.paramValue ?? string.Empty) == FetalPresentationEnumToString(FetalPresentationEnum.Breech);
				// Rebuilds with the now-known presentation and recomputes, covering any
				// listener-driven updates that returned early before the contraction phase
				// existed.
				this.TimeLineSteps = TimeLineFactory.CreateTimeLine(isBreech2, this.animationConfig, this.birthingStates, this.manikinType);
				this.UpdateTimeline();
			}
			catch (Exception error)
			{
				Log.Error(error, "Error in SetupParameters of BirthingTimelineViewModel");
			}
		}

        private void CtgLibrary_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
			switch (e.PropertyName)
			{
                // Only a change of UA preset affects the timeline; other CTG properties are
                // ignored.
                case nameof(CtgLibraryViewModel.SelectedUaPreset):
                    UpdateTimeline();
                    break;

                default:
                    break;
            }
        }

        private void OnShoulderDystociaResolvedChanged(object sender, PropertyChangedEventArgs args)
		{
			NotifyPropertyChanged(nameof(this.IsShoulderDystociaResolved));
			// After the ADM has been delivering, a change in shoulder-dystocia resolution no
			// longer reshapes the timeline; only the property notice is raised.
			if (!this.birthingStates.HasADMBeenDelivering)
			{
				this.UpdateTimeline();
			}
		}

		/// <summary>
		/// Runs on every tick of the centiseconds mirror. For example, at 1250 every step gets the
		/// new time but 1250 % 100 is 50, so there is no full recompute; at 1300 it recomputes.
		/// Non-interactive timelines are not touched here beyond the notice.
		/// </summary>
		private void OnCentiSecondsChanged(object sender, PropertyChangedEventArgs args)
		{
			NotifyPropertyChanged(nameof(this.SimulationTimeCentiSeconds));

			if (this.allowUserInteraction)
			{
				// during the session we update the timesteps once per frame
				foreach (TimeLineStepViewModel step in this.TimeLineSteps)
				{
					step.TimeCentiSeconds = this.SimulationTimeCentiSeconds;
				}
			}

			if (this.allowUserInteraction && this.SimulationTimeCentiSeconds % 100 == 0)
			{
				// During the session we calculate the timeline once every second
				// Outside of the session (in editor) we calculate the timeline every time the time changes
				this.UpdateTimeline();
			}
		}

		public void UpdateTimeline()
		{
			// Do not update the timeline - it is not set up yet
			if (string.IsNullOrEmpty(this.ContractionPhase))
			{
				return;
			}

			// The value read from the UA duration mirror goes to OverrideDurationSeconds and the
			// one from the UA interval mirror goes to OverrideIntervalSeconds; when the duration
			// is 0 or less, the interval is forced to 0 as well.
			int interval = this.ctgUADuration?.paramValue ?? 0;
			int duration = this.ctgUAInterval?.paramValue ?? 0;
			if (interval <= 0)
			{
				duration = 0;
			}

			this.UpdateTimelineWithParameters(new BirthingTimelineUpdateParameters()
			{
				OverrideIntervalSeconds = duration,
				OverrideDurationSeconds = interval,
				OverrideContractionsLeft = this.deliverInXContractionsDoc?.paramValue ?? 0,
				OverrideWasInShoulderDystocia = this.birthingStates.WasInShoulderDystocia,
				OverrideIsShoulderDystociaResolved = this.IsShoulderDystociaResolved,
				CanActivate = this.CanActivate,
				FromEditor = false,
				PushNoDelivery = this.IsPushNoDelivery,
				OverrideIsAssistedDelivery = this.IsAssistedDelivery
			});
		}

		/// <summary>
		/// Shared entry point for live updates and callers that pass their own values, such as
		/// FromEditor.
		/// </summary>
		internal void UpdateTimelineWithParameters(BirthingTimelineUpdateParameters updateParameters)
		{

			this.CanActivate = updateParameters.CanActivate;
			this.AllowUserInteraction = this.allowUserInteraction;
			this.IsPushNoDelivery = updateParameters.PushNoDelivery;

			var contractionsLeft = updateParameters.OverrideContractionsLeft;
			// Once a force push has happened, the supplied count is ignored: 0 if the baby is
			// delivered or pushing has stopped, otherwise 1. For example, an override of 3 while
			// still force pushing becomes 1.
			if (this.birthingStates.HasBeenForcePushed)
			{
				contractionsLeft = this.birthingStates.IsBabyDelivered || !this.IsForcePushing ? 0 : 1;
			}

			var data = new TimeLineUpdateData
			{
				AllowUserInteraction = this.allowUserInteraction,
				ContractionsLeft = contractionsLeft,
				IntervalCentiSeconds = updateParameters.OverrideIntervalSeconds * 100,
				DurationCentiSeconds = updateParameters.OverrideDurationSeconds * 100,
				IsBabyDelivered = this.birthingStates.IsBabyDelivered,
				IsBreech = (this.fetalPresentationDoc?.paramValue ?? string.Empty) == FetalPresentationEnumToString(FetalPresentationEnum.Breech),
				IsDelivering = this.IsDelivering,
				HasADMBeenDelivering = this.birthingStates.HasADMBeenDelivering,
				IsPlacentaDelivered = this.birthingStates.IsPlacentaDelivered,
				IsShoulderDystociaResolved = updateParameters.OverrideIsShoulderDystociaResolved,
				WasInShoulderDystocia = updateParameters.OverrideWasInShoulderDystocia,
				LastContractionStartCentiSeconds = this.birthingStates.LastContractionStartCentiSeconds,
				LastContractionEndCentiSeconds = this.birthingStates.LastContractionEndCentiSeconds,
				LastContractionRelaxingCentiSeconds = this.birthingStates.LastContractionRelaxingCentiSeconds,
				LastContractionHoldCentiSeconds = this.birthingStates.LastContractionHoldCentiSeconds,
				ContractionPhase = this.ContractionPhase,
				IsHeadDeliveredAndPushed = this.birthingStates.IsHeadDeliveredAndPushed,
				IsHeadDeliveredAndContracting = this.birthingStates.IsHeadDeliveredAndContracting,
				IsForcePushing = this.IsForcePushing,
				WasForcePushing = this.birthingStates.HasBeenForcePushed,
				IsAssistedDelivery = updateParameters.OverrideIsAssistedDelivery,
				IsInstrumentApplied = birthingStates.IsInstrumentApplied
			};

			// For a non-interactive, non-editor update, the resolved flag is carried over from the
			// previous snapshot; before any snapshot exists this is the default of a new
			// TimeLineUpdateData.
			if (!updateParameters.FromEditor && !this.allowUserInteraction)
			{
				data.IsShoulderDystociaResolved = this.lastTimelineData.IsShoulderDystociaResolved;
			}

			// Stored so that the next non-interactive update can reuse values from it.
			this.lastTimelineData = data;
			NotifyPropertyChanged(nameof(this.IsDelivering));
			this.UpdateTimelineStepsWithParameters(updateParameters, data);
		}

		/// <summary>
		/// Three passes are needed. The first sets each step's visibility from its predecessor and
		/// the next step's contraction target. The second refreshes every step with no neighbours.
		/// The third walks visible steps only, linking each one to its visible neighbours.
		/// </summary>
		private void UpdateTimelineStepsWithParameters(BirthingTimelineUpdateParameters updateParameters, TimeLineUpdateData data)
		{
			TimeLineStepViewModel prev = null;
            for (int i = 0; i < this.TimeLineSteps.Count; i++)
			{
				int nextVisible = i + 1;
				int nextTarget = 0;
				if (nextVisible < this.TimeLineSteps.Count)
				{
					nextTarget = this.TimeLineSteps[nextVisible].ContractionTarget;
				}

				this.TimeLineSteps[i].UpdateVisibility(data, prev, nextTarget);

				prev = this.TimeLineSteps[i];

				// In non-interactive mode the first step is forced active after its visibility
				// update.
				if (i == 0 && !this.allowUserInteraction)
				{
					// for reporting in editor mode, whe need to show the target numbers for all positions
					this.TimeLineSteps[i].IsActive = true;
				}
			}

			foreach (TimeLineStepViewModel step in this.TimeLineSteps)
			{
				step.Update(data, null, null);
			}

			prev = null;
            bool hasActiveStep = false;
			// The loop index jumps between visible steps. With A visible, B hidden and C visible:
			// i=0 gives step A and next C, then i is set to 1 so the increment lands on 2; step C
			// then gets next null because index 3 equals Count. If the first step is hidden, prev
			// starts as the hidden step just before the first visible one.
			for (int i = 0; i < this.TimeLineSteps.Count; i++)
			{
				i = GetNextVisiblePositionIndex(i);
				if (prev == null && i > 0)
				{
					prev = this.TimeLineSteps[i - 1];
				}

				var step = i < this.TimeLineSteps.Count ? this.TimeLineSteps[i] : null;

				int nextVisible = GetNextVisiblePositionIndex(i + 1);
				var next = nextVisible < this.TimeLineSteps.Count ? this.TimeLineSteps[nextVisible] : null;
				i = nextVisible - 1;
                // wasActive is the value before this step, so the first active visible step keeps
                // its flag and every later step is switched off.
                hasActiveStep |= this.UpdateStepWithParameters(updateParameters, data, prev, step, next, hasActiveStep);

				prev = step;
			}
		}

		/// <summary>
		/// Pushes time and the UA interval and duration into the step, then updates it against its
		/// visible neighbours. It returns whether the step ends up both active and visible. A null
		/// step, which occurs past the last visible index, returns false.
		/// </summary>
		private bool UpdateStepWithParameters(BirthingTimelineUpdateParameters updateParameters, TimeLineUpdateData data, TimeLineStepViewModel prev, TimeLineStepViewModel step, TimeLineStepViewModel next, bool wasActive)
		{
			if (step != null)
			{
				step.TimeCentiSeconds = this.SimulationTimeCentiSeconds;
				step.ContractionIntervalSeconds = updateParameters.OverrideIntervalSeconds;
				step.ContractionDurationSeconds = updateParameters.OverrideDurationSeconds;

				step.Update(data, prev, next);

                if (wasActive)
				{
					step.IsActive = false;
				}

				return step.IsActive && step.IsVisible;
			}

			return false;
		}

		/// <summary>
		/// Returns Count when no visible step remains at or after fromIndex, and callers treat that
		/// value as "no step".
		/// </summary>
		private int GetNextVisiblePositionIndex(int fromIndex)
		{
			for (int i = fromIndex; i < this.TimeLineSteps.Count; i++)
			{
				if (this.TimeLineSteps[i] != null && this.TimeLineSteps[i].IsVisible)
				{
					return i;
				}
			}

			return this.TimeLineSteps.Count;
		}

#region Private members

		private readonly IBirthingAnimationConfig animationConfig;
		private readonly BirthingStates birthingStates;
		private readonly ISoundControl soundControl;
		private readonly CtgLibraryViewModel ctgLibrary;

		/// <summary>
		/// Set at construction from isSessionTimeline; it chooses between per-tick session
		/// behaviour and the report or editor behaviour.
		/// </summary>
		private bool allowUserInteraction;
		private bool isPushNoDelivery;
		private bool isAssistedDelivery;
		private bool isForcePushing;
		private int deliverInXContractions;
		private bool canActivate;

		private ParameterDocValue<bool> forcePushDoc;
		private ParameterVariableInteger centiSecondsModel;
		private ParameterDocValue<bool> shoulderDystociaDoc;
		private ParameterDocValue<string> fetalPresentationDoc;
		private ParameterDocValue<bool> isDeliveringDoc;
		private ParameterDocValue<bool> pauseDeliveringDoc;
		private ParameterDocValue<int> deliverInXContractionsDoc;
		private ParameterDocValue<string> contractionPhaseDoc;
		private ParameterDocValue<int> ctgUADuration;
		private ParameterDocValue<int> ctgUAInterval;
		private ParameterDocValue<bool> isContinuousPushingDoc;
		private ParameterDocValue<bool> isAssistedDeliveryDoc;

		/// <summary>
		/// Stays NotInitialized until SetupCapabilities is called, and every timeline rebuild
		/// passes it to the factory.
		/// </summary>
		private ManikinNameEnum manikinType = ManikinNameEnum.NotInitialized;
		private TimeLineUpdateData lastTimelineData = new TimeLineUpdateData();

		/// <summary>
		/// Starts empty so the loops and the tick handler can run before any factory call.
		/// </summary>
		private List<TimeLineStepViewModel> timelineSteps = new List<TimeLineStepViewModel>();

#endregion
	}
}
