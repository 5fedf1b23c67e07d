/*
 * Builds the ordered list of birthing-timeline steps for a delivery, choosing one of four layouts
 * from whether the birth is breech and whether the manikin is SimMom. Each builder creates
 * TimeLineStepViewModel objects with a contraction target, display texts and a negated pixel
 * offset taken from the animation config. Most steps also get an update action that receives a
 * TimeLineUpdateData and sets visibility, active state and sometimes texts or margins. Some
 * actions capture sibling steps or the list itself, so they read state from other steps. The list
 * is returned in display order.
 */
using static Zalrevel.ScenarioFileLib.Enumerations;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using System.Collections.Generic;
using FensaRel.Properties;

namespace FensaRel.Obstetrics.Timeline
{
  /// <summary>
  /// Holds no instance state; every member is static, and the step lists it returns are the only
  /// objects that carry the timeline state.
  /// </summary>
  public class TimeLineFactory
  {
    /// <summary>
    /// Contraction targets passed to the step constructors; the _SIMMOM variants replace the
    /// pre-crowning targets when the manikin is SimMom.
    /// </summary>
    public const int CONTRACTIONS_BREECH_PRE_CROWNING = 4;
    public const int CONTRACTIONS_BREECH_PRE_CROWNING_SIMMOM = 1;
    public const int CONTRACTIONS_OA_OP_PRE_CROWNING = 3;
    public const int CONTRACTIONS_OA_OP_PRE_CROWNING_SIMMOM = 1;
    /// <summary>
    /// Used only by the breech rumping step.
    /// </summary>
    public const int CONTRACTIONS_RUMPING = 3;
    /// <summary>
    /// Also used as the breech umbilicus target and as the minimum ContractionsLeft for the
    /// instrument step to show.
    /// </summary>
    public const int CONTRACTIONS_CROWNING = 2;
    /// <summary>
    /// Also used as the breech scapulae target, and passed explicitly when head-delivery visibility
    /// is calculated against the crowning step.
    /// </summary>
    public const int CONTRACTIONS_HEADDELIVERY = 1;

    /// <summary>
    /// SimMom is tested before breech, so the four combinations map as follows: SimMom non-breech
    /// and SimMom breech each get a reduced list, and any other manikin gets the full non-breech or
    /// breech list.
    /// </summary>
    public static List<TimeLineStepViewModel> CreateTimeLine(bool isBreech, Obstetrics.BirthingAnimation.IBirthingAnimationConfig animConfig, BirthingStates timelineStates, ManikinNameEnum manikinType)
    {
      var isSimMom = manikinType == ManikinNameEnum.SimMom;

      if (!isBreech && isSimMom)
        return CreateSimMomNonBreechTimeLine(animConfig, timelineStates);


      if (isSimMom)
        return CreateSimMomBreechTimeLine(animConfig, timelineStates);

      if (!isBreech)
        return CreateNonBreechTimeLine(animConfig, timelineStates);


      return CreateBreechTimeLine(animConfig, timelineStates);
    }

    /// <summary>
    /// Visibility and active state come from the view model's own calculation against the crowning
    /// step with a target of 1. They are then cut off by a head-delivered flag whose choice depends
    /// on shoulder dystocia. If dystocia is resolved, the step hides once the head is delivered and
    /// pushed; otherwise it hides once the head is delivered and contracting. The relaxing text
    /// switches between head-delivered and turtling on the same condition.
    /// </summary>
    static void NonBreechHeadDeliveryUpdateAction(TimeLineStepViewModel vm, TimeLineUpdateData data, TimeLineStepViewModel timelineCrowningStep)
    {
      if (data.IsShoulderDystociaResolved)
        vm.SetVisibleState(vm.CalculatedIsVisible(data, timelineCrowningStep, CONTRACTIONS_HEADDELIVERY) && !data.IsHeadDeliveredAndPushed,
                       vm.CalculatedIsActive(data, timelineCrowningStep, CONTRACTIONS_HEADDELIVERY) && !data.IsHeadDeliveredAndPushed);
      else
        vm.SetVisibleState(vm.CalculatedIsVisible(data, timelineCrowningStep, CONTRACTIONS_HEADDELIVERY) && !data.IsHeadDeliveredAndContracting,
                       vm.CalculatedIsActive(data, timelineCrowningStep, CONTRACTIONS_HEADDELIVERY) && !data.IsHeadDeliveredAndContracting);

      vm.SetRelaxingText(data.IsShoulderDystociaResolved ? Resources.BirthingTimeline_Title_HeadDelivered : Resources.BirthingTimeline_Title_Turtling);
    }
    static void CalculatePreCrowningVisibility(TimeLineStepViewModel vm, TimeLineUpdateData data)
    {
      // Without user interaction the step is forced visible and active while ContractionsLeft is
      // above 2, that is at least 3. With 3 left it is forced on; with 2 left the code falls
      // through to the other branches.
      if (!data.AllowUserInteraction && data.ContractionsLeft > CONTRACTIONS_OA_OP_PRE_CROWNING - 1)
        vm.SetVisibleState(true, true);
      else
        if (data.IsAssistedDelivery && !data.IsDelivering) //NPD-1256
          vm.SetVisibleState(false, false);
        else
          vm.SetVisibleState(vm.CalculatedIsVisible(data, null, CONTRACTIONS_CROWNING), vm.CalculatedIsActive(data, null, CONTRACTIONS_CROWNING));
    }
    static void CalculateInstrumentStepVisibility(TimeLineStepViewModel vm, TimeLineUpdateData data)
    {
      // Any current or past force push removes the instrument step for good, before any other
      // condition is checked.
      if (data.IsForcePushing || data.WasForcePushing)
      {
        vm.SetVisibleState(false, false);
        return;
      }

      // Visible during an assisted delivery with at least 2 contractions left, as long as the
      // instrument is not yet applied or delivery has not begun. To be active it must also not be
      // delivering, and user interaction must be allowed. With 1 contraction left the step hides
      // even when assisted.
      vm.SetVisibleState(data.IsAssistedDelivery && data.ContractionsLeft >= CONTRACTIONS_CROWNING
                         && (!data.IsInstrumentApplied || !data.IsDelivering),
                         data.IsAssistedDelivery && data.ContractionsLeft >= CONTRACTIONS_CROWNING
                         && !data.IsDelivering && data.AllowUserInteraction);
    }

    static List<TimeLineStepViewModel> CreateNonBreechTimeLine(Obstetrics.BirthingAnimation.IBirthingAnimationConfig animConfig, BirthingStates timelineStates)
    {
      var steps = new List<TimeLineStepViewModel>();

      // The pre-crowning step and the instrument step share the target of 3 and the same offset,
      // so they occupy the same slot. Their visibility rules on assisted delivery show one or the
      // other.
      var timelinePreCrowningStep
            = new TimeLineStepViewModel(timelineStates, Resources.BirthingTimeline_Step_PreCrowning, CONTRACTIONS_OA_OP_PRE_CROWNING, false, null,
                                        Resources.BirthingTimeline_Title_Relaxed, Resources.BirthingTimeline_Title_Contracting,
                                        Resources.BirthingTimeline_Title_Contracted, Resources.BirthingTimeline_Title_Relaxing, -animConfig.MovePreCrowningPx,
                                        CalculatePreCrowningVisibility);

      // All four state texts are the same confirm-instrument string, so the label does not change
      // through the contraction cycle.
      var timelineInstrumentStep = new TimeLineStepViewModel(timelineStates, Resources.BirthingTimeline_Step_Instrument, CONTRACTIONS_OA_OP_PRE_CROWNING,
                                         false, Resources.BirthingTimeline_TimeText_Confirm,
                                         Resources.BirthingTimeline_TimeText_ConfirmInstrument, Resources.BirthingTimeline_TimeText_ConfirmInstrument,
                                         Resources.BirthingTimeline_TimeText_ConfirmInstrument, Resources.BirthingTimeline_TimeText_ConfirmInstrument,
                                         -animConfig.MovePreCrowningPx, CalculateInstrumentStepVisibility);

      // The crowning step has no update action of its own. It is built before the head-delivery
      // step because that step's action captures it.
      var timelineCrowningStep = new TimeLineStepViewModel(timelineStates, Resources.BirthingTimeline_Step_Crowning, CONTRACTIONS_CROWNING,
                                        false, null,
                                        Resources.BirthingTimeline_Title_Relaxed, Resources.BirthingTimeline_Title_Contracting,
                                        Resources.BirthingTimeline_Title_Contracted, Resources.BirthingTimeline_Title_Crowning, -animConfig.MoveCrowningPx);

      // The lambda closes over timelineCrowningStep, so head-delivery visibility follows that
      // step's object.
      var timelineHeadDeliveryStep 
            = new TimeLineStepViewModel(timelineStates, Resources.BirthingTimeline_Step_HeadDelivery, CONTRACTIONS_HEADDELIVERY,
                                        false, null,
                                        Resources.BirthingTimeline_Title_Relaxed, Resources.BirthingTimeline_Title_Contracting,
                                        Resources.BirthingTimeline_Title_Contracted, Resources.BirthingTimeline_Title_HeadDelivered,
                                        -animConfig.MoveHeadDeliveryPx, (vm, data)
                                        => NonBreechHeadDeliveryUpdateAction(vm, data, timelineCrowningStep));

      // A contraction target of 0 means this step is driven only by flags in its action. It reuses
      // the crowning offset.
      var timelineShoulderDystociaStep
            = new TimeLineStepViewModel(timelineStates, Resources.BirthingTimeline_Step_ShoulderDystocia, 0,
                                        false, Resources.BirthingTimeline_TimeText_Resolve,
                                        Resources.BirthingTimeline_Title_ShoulderDystocia, Resources.BirthingTimeline_Title_TurtlingSoon,
                                        Resources.BirthingTimeline_Title_Turtling, Resources.BirthingTimeline_Title_Turtling,
                                        -animConfig.MoveCrowningPx, (vm, data) =>
                                        {
                                          // Visible until dystocia is resolved. It is active only
                                          // while the head is delivered and contracting and
                                          // dystocia is still unresolved.
                                          vm.SetVisibleState(!data.IsShoulderDystociaResolved,
                                                             !data.IsShoulderDystociaResolved && data.IsHeadDeliveredAndContracting && !data.IsShoulderDystociaResolved);
                                        });

      var timelineBodyDeliveryStep
          = new TimeLineStepViewModel(timelineStates, Resources.BirthingTimeline_Step_BodyDelivery, 0,
                                      false, Resources.BirthingTimeline_TimeText_Confirm,
                                      Resources.BirthingTimeline_Title_Relaxed, Resources.BirthingTimeline_Title_Contracting,
                                      Resources.BirthingTimeline_Title_Contracted, Resources.BirthingTimeline_Title_BabyDelivery,
                                      -animConfig.MoveBodyDeliveryPx, (vm, data) =>
                                      {
                                        // Visible until the baby is delivered. It becomes active
                                        // once the head is delivered and pushed and dystocia is
                                        // resolved.
                                        vm.SetVisibleState(!data.IsBabyDelivered, data.IsHeadDeliveredAndPushed && !data.IsBabyDelivered && data.IsShoulderDystociaResolved);


                                        // When dystocia never occurred, the step keeps its
                                        // constructor texts and offset. Otherwise all four texts
                                        // become the baby-delivery title, and the margins are
                                        // copied.
                                        if (data.IsShoulderDystociaResolved && !data.WasInShoulderDystocia)
                                          return;

                                        vm.SetRelaxingText(Resources.BirthingTimeline_Title_BabyDelivery);
                                        vm.SetContractingText(Resources.BirthingTimeline_Title_BabyDelivery);
                                        vm.SetContractedText(Resources.BirthingTimeline_Title_BabyDelivery);
                                        vm.SetRelaxedText(Resources.BirthingTimeline_Title_BabyDelivery);

                                        // The body step takes the shoulder-dystocia step's current
                                        // margin, so the animation stays at that position.
                                        vm.AnimationMargin = timelineShoulderDystociaStep.AnimationMargin;

                                        // steps is captured by the closure and read when the
                                        // action runs, so the list must already be filled. With
                                        // all seven steps added, the last entry is the placenta
                                        // step, which gets the same margin.
                                        steps[steps.Count - 1].AnimationMargin = timelineShoulderDystociaStep.AnimationMargin;
                                      });

      // The placenta step is the only one built with true as the fourth argument. It is visible
      // until the placenta is delivered and active once the baby is delivered.
      var timelinePlacentaDeliveryStep
          = new TimeLineStepViewModel(timelineStates, Resources.BirthingTimeline_Step_PlacentaDelivery, 0,
                                      true, Resources.BirthingTimeline_TimeText_Confirm,
                                      Resources.BirtingTimeline_Title_PlacentaDelivery, Resources.BirtingTimeline_Title_PlacentaDelivery,
                                      Resources.BirtingTimeline_Title_PlacentaDelivery, Resources.BirtingTimeline_Title_PlacentaDelivery,
                                      -animConfig.MoveBodyDeliveryPx, (vm, data) =>
                                      {
                                        vm.SetVisibleState(!data.IsPlacentaDelivered, data.IsBabyDelivered && !data.IsPlacentaDelivered);
                                      });


      // The order of these adds is the display order. It also fixes which step steps[steps.Count -
      // 1] refers to in the body-delivery action.
      steps.Add(timelinePreCrowningStep);
      steps.Add(timelineInstrumentStep); 
      steps.Add(timelineCrowningStep);
      steps.Add(timelineHeadDeliveryStep);
      steps.Add(timelineShoulderDystociaStep);
      steps.Add(timelineBodyDeliveryStep);
      steps.Add(timelinePlacentaDeliveryStep);
      return steps;
    }

    static List<TimeLineStepViewModel> CreateBreechTimeLine(Obstetrics.BirthingAnimation.IBirthingAnimationConfig animConfig, BirthingStates timelineStates)
    {
      var steps = new List<TimeLineStepViewModel>();
      // The four breech steps up to scapulae are built without an update action, unlike the steps
      // after them. Their targets are 4, 3, 2 and 1 contractions.
      var timelinePreCrowningStep
            = new TimeLineStepViewModel(timelineStates, Resources.BirthingTimeline_Step_PreCrowning, CONTRACTIONS_BREECH_PRE_CROWNING, false, null,
                                        Resources.BirthingTimeline_Title_Relaxed, Resources.BirthingTimeline_Title_Contracting,
                                        Resources.BirthingTimeline_Title_Contracted, Resources.BirthingTimeline_Title_Relaxing, -animConfig.MovePreCrowningPx);
      
      var timelineRumpingStep
            = new TimeLineStepViewModel(timelineStates, Resources.BirthingTimeline_Step_Rumping, CONTRACTIONS_RUMPING,
                                        false, null,
                                        Resources.BirthingTimeline_Title_Relaxed, Resources.BirthingTimeline_Title_Contracting,
                                        Resources.BirthingTimeline_Title_Contracted, Resources.BirthingTimeline_Title_Rumping, -animConfig.MoveRumpingPx);
      
      var timelineUmbilicusStep
            = new TimeLineStepViewModel(timelineStates, Resources.BirthingTimeline_Step_Umbilicus, CONTRACTIONS_CROWNING,
                                        false, null,
                                        Resources.BirthingTimeline_Title_Relaxed, Resources.BirthingTimeline_Title_Contracting,
                                        Resources.BirthingTimeline_Title_Contracted, Resources.BirthingTimeline_Title_Umbilicus, -animConfig.MoveUmbilicusPx);
      
      var timelineScapulaeStep
            = new TimeLineStepViewModel(timelineStates, Resources.BirthingTimeline_Step_Scapulae, CONTRACTIONS_HEADDELIVERY,
                                        false, null,
                                        Resources.BirthingTimeline_Title_Relaxed, Resources.BirthingTimeline_Title_Contracting,
                                        Resources.BirthingTimeline_Title_Contracted, Resources.BirthingTimeline_Title_Scapulae, -animConfig.MoveScapulaePx);
      
      // The breech body step needs no dystocia check. It is active once the head is delivered and
      // pushed and stays visible until the baby is delivered.
      var timelineBodyDeliveryStep
          = new TimeLineStepViewModel(timelineStates, Resources.BirthingTimeline_Step_BodyDelivery, 0,
                                      false, Resources.BirthingTimeline_TimeText_Confirm,
                                      Resources.BirthingTimeline_Title_Relaxed, Resources.BirthingTimeline_Title_Contracting,
                                      Resources.BirthingTimeline_Title_Contracted, Resources.BirthingTimeline_Title_BabyDelivery,
                                      -animConfig.MoveBodyDeliveryPx, (vm, data) 
                                        => vm.SetVisibleState(!data.IsBabyDelivered, !data.IsBabyDelivered && data.IsHeadDeliveredAndPushed));

      // Same rules as the non-breech placenta step.
      var timelinePlacentaDeliveryStep
          = new TimeLineStepViewModel(timelineStates, Resources.BirthingTimeline_Step_PlacentaDelivery, 0,
                                      true, Resources.BirthingTimeline_TimeText_Confirm,
                                      Resources.BirtingTimeline_Title_PlacentaDelivery, Resources.BirtingTimeline_Title_PlacentaDelivery,
                                      Resources.BirtingTimeline_Title_PlacentaDelivery, Resources.BirtingTimeline_Title_PlacentaDelivery,
                                      -animConfig.MoveBodyDeliveryPx, (vm, data) => vm.SetVisibleState(!data.IsPlacentaDelivered, data.IsBabyDelivered && !data.IsPlacentaDelivered));

      // Six steps in breech order, with no instrument or shoulder-dystocia step.
      steps.Add(timelinePreCrowningStep);
      steps.Add(timelineRumpingStep);
      steps.Add(timelineUmbilicusStep);
      steps.Add(timelineScapulaeStep);
      steps.Add(timelineBodyDeliveryStep);
      steps.Add(timelinePlacentaDeliveryStep);
      return steps;
    }


    /// <summary>
    /// Active while dystocia is unresolved and any one of three things holds. The helper may report
    /// the contraction target or the relaxing phase before it, using the phase string converted to
    /// an enum. Or a force push may have happened. Or ContractionsLeft may be at or below the
    /// step's target. With a target of 1 and 1 contraction left, the third clause alone makes it
    /// true.
    /// </summary>
    static bool IsSimMomShoulderDystociaStepActive(TimeLineStepViewModel vm, TimeLineUpdateData data)
    {
      return (BirthingFunctions.IsInContractionTargetOrRelaxingBefore(data.ContractionsLeft, vm.ContractionTarget, true, ContractionPhaseEnumFromString(data.ContractionPhase)) 
                                        || data.WasForcePushing 
                                        || data.ContractionsLeft <= vm.ContractionTarget) 
                                       && !data.IsShoulderDystociaResolved;
    }

    static List<TimeLineStepViewModel> CreateSimMomNonBreechTimeLine(Obstetrics.BirthingAnimation.IBirthingAnimationConfig animConfig, BirthingStates timelineStates)
    {
      var steps = new List<TimeLineStepViewModel>();

      // SimMom non-breech uses a single pre-crowning target of 1, and the shoulder-dystocia step
      // shares that target.
      var timelinePreCrowningStep
            = new TimeLineStepViewModel(timelineStates, Resources.BirthingTimeline_Step_PreCrowning, CONTRACTIONS_OA_OP_PRE_CROWNING_SIMMOM, false, null,
                                        Resources.BirthingTimeline_Title_Relaxed, Resources.BirthingTimeline_Title_Contracting,
                                        Resources.BirthingTimeline_Title_Contracted, Resources.BirthingTimeline_Title_Relaxing, -animConfig.MovePreCrowningPx,
                                        (vm, data) =>
                                        {
                                          // Visible while at least the target number of
                                          // contractions remain and the head is not delivered and
                                          // pushed. Visibility and active state are then both
                                          // dropped whenever the dystocia check for this step is
                                          // true. With 1 left and dystocia unresolved the step
                                          // hides, because that check succeeds through its third
                                          // clause.
                                          var isVisible = data.ContractionsLeft >= vm.ContractionTarget && !data.IsHeadDeliveredAndPushed;
                                          var isShoulderDystociaStepActive = IsSimMomShoulderDystociaStepActive(vm, data);
                                          vm.SetVisibleState(isVisible && !isShoulderDystociaStepActive, isVisible && !isShoulderDystociaStepActive);
                                        });


      var timelineShoulderDystociaStep
            = new TimeLineStepViewModel(timelineStates, Resources.BirthingTimeline_Step_ShoulderDystocia, CONTRACTIONS_OA_OP_PRE_CROWNING_SIMMOM,
                                        false, Resources.BirthingTimeline_TimeText_Resolve,
                                        Resources.BirthingTimeline_Title_ShoulderDystocia, Resources.BirthingTimeline_Title_TurtlingSoon,
                                        Resources.BirthingTimeline_Title_Turtling, Resources.BirthingTimeline_Title_Turtling,
                                        -animConfig.MoveCrowningPx, (vm, data) =>
                                        {
                                          // Shown until dystocia is resolved. It is active under
                                          // the shared check, so it turns on as the pre-crowning
                                          // step turns off.
                                          vm.SetVisibleState(!data.IsShoulderDystociaResolved, IsSimMomShoulderDystociaStepActive(vm, data));
                                        });

      var timelineBodyDeliveryStep
          = new TimeLineStepViewModel(timelineStates, Resources.BirthingTimeline_Step_BodyDelivery, 0,
                                      false, Resources.BirthingTimeline_TimeText_Confirm,
                                      Resources.BirthingTimeline_Title_Relaxed, Resources.BirthingTimeline_Title_Contracting,
                                      Resources.BirthingTimeline_Title_Contracted, Resources.BirthingTimeline_Title_BabyDelivery,
                                      -animConfig.MoveBodyDeliveryPx, (vm, data) =>
                                        {
                                          // Unlike the non-breech body step, a past force push
                                          // also counts as the head being pushed. Dystocia must
                                          // still be resolved for the step to become active.
                                          vm.SetVisibleState(!data.IsBabyDelivered, (data.IsHeadDeliveredAndPushed || data.WasForcePushing) && !data.IsBabyDelivered && data.IsShoulderDystociaResolved);

                                          // The same text and margin takeover as in the non-breech
                                          // list. Here steps[steps.Count - 1] is the fourth and
                                          // last step, the placenta step.
                                          if (data.IsShoulderDystociaResolved && !data.WasInShoulderDystocia)
                                            return;

                                          vm.SetRelaxingText(Resources.BirthingTimeline_Title_BabyDelivery);
                                          vm.SetContractingText(Resources.BirthingTimeline_Title_BabyDelivery);
                                          vm.SetContractedText(Resources.BirthingTimeline_Title_BabyDelivery);
                                          vm.SetRelaxedText(Resources.BirthingTimeline_Title_BabyDelivery);

                                          vm.AnimationMargin = timelineShoulderDystociaStep.AnimationMargin;
                                          steps[steps.Count - 1].AnimationMargin = timelineShoulderDystociaStep.AnimationMargin;
                                        });

      var timelinePlacentaDeliveryStep
        = new TimeLineStepViewModel(timelineStates, Resources.BirthingTimeline_Step_PlacentaDelivery, 0,
                                    true, Resources.BirthingTimeline_TimeText_Confirm,
                                    Resources.BirtingTimeline_Title_PlacentaDelivery, Resources.BirtingTimeline_Title_PlacentaDelivery,
                                    Resources.BirtingTimeline_Title_PlacentaDelivery, Resources.BirtingTimeline_Title_PlacentaDelivery,
                                    -animConfig.MoveBodyDeliveryPx, (vm, data)
                                        => vm.SetVisibleState(!data.IsPlacentaDelivered, data.IsBabyDelivered && !data.IsPlacentaDelivered));

      // Four steps, with no instrument, crowning or head-delivery step.
      steps.Add(timelinePreCrowningStep);
      steps.Add(timelineShoulderDystociaStep);
      steps.Add(timelineBodyDeliveryStep);
      steps.Add(timelinePlacentaDeliveryStep);
      return steps;
    }

    static List<TimeLineStepViewModel> CreateSimMomBreechTimeLine(Obstetrics.BirthingAnimation.IBirthingAnimationConfig animConfig, BirthingStates timelineStates)
    {
      var steps = new List<TimeLineStepViewModel>();
      // The only SimMom breech step with a contraction target (1), built without an update action.
      var timelinePreCrowningStep
            = new TimeLineStepViewModel(timelineStates, Resources.BirthingTimeline_Step_PreCrowning, CONTRACTIONS_BREECH_PRE_CROWNING_SIMMOM, false, null,
                                        Resources.BirthingTimeline_Title_Relaxed, Resources.BirthingTimeline_Title_Contracting,
                                        Resources.BirthingTimeline_Title_Contracted, Resources.BirthingTimeline_Title_Relaxing, -animConfig.MovePreCrowningPx);


      // Becomes active on head delivered and pushed, or on any past force push, and stays visible
      // until the baby is delivered.
      var timelineBodyDeliveryStep
          = new TimeLineStepViewModel(timelineStates, Resources.BirthingTimeline_Step_BodyDelivery, 0,
                                      false, Resources.BirthingTimeline_TimeText_Confirm,
                                      Resources.BirthingTimeline_Title_Relaxed, Resources.BirthingTimeline_Title_Contracting,
                                      Resources.BirthingTimeline_Title_Contracted, Resources.BirthingTimeline_Title_BabyDelivery,
                                      -animConfig.MoveBodyDeliveryPx, (vm, data)
                                        => vm.SetVisibleState(!data.IsBabyDelivered, !data.IsBabyDelivered && (data.IsHeadDeliveredAndPushed || data.WasForcePushing)));

      var timelinePlacentaDeliveryStep
          = new TimeLineStepViewModel(timelineStates, Resources.BirthingTimeline_Step_PlacentaDelivery, 0,
                                      true, Resources.BirthingTimeline_TimeText_Confirm,
                                      Resources.BirtingTimeline_Title_PlacentaDelivery, Resources.BirtingTimeline_Title_PlacentaDelivery,
                                      Resources.BirtingTimeline_Title_PlacentaDelivery, Resources.BirtingTimeline_Title_PlacentaDelivery,
                                      -animConfig.MoveBodyDeliveryPx, (vm, data) => vm.SetVisibleState(!data.IsPlacentaDelivered, data.IsBabyDelivered && !data.IsPlacentaDelivered));

      // Three steps: pre-crowning, body and placenta.
      steps.Add(timelinePreCrowningStep);
      steps.Add(timelineBodyDeliveryStep);
      steps.Add(timelinePlacentaDeliveryStep);
      return steps;
    }

  }
}
