/*
 * Checks every response a scenario sets against what a target platform and manikin support, and
 * records a message for each one that does not fit. The public IsCompatibleWith stores the target,
 * resets the evaluation and walks phases, then frame and handler execution elements, then their
 * entry and exit responses, down to each single-value response. Each level opens a context on the
 * shared evaluation and closes it afterwards, so messages are grouped by phase and patient state.
 * Each response id is mapped to an enum, deprecated responses are replaced, and the capability
 * model is asked for a status. The result is true only when no message was added, and the details
 * are read from Evaluation afterwards.
 */
using System;
using System.Linq;
using CL = Zalrevel.ManikinCapabilitiesLib;
using SF = Zalrevel.ScenarioFileLib;

namespace FensaRel.ManikinUtils
{
    /// <summary>
    /// Iterates over all events in a scenario and checks if they are valid wrt target patient model
    /// </summary>
    public class ManikinConverter
    {
        Zalrevel.ScenarioFileLib.ScenarioFile scenarioFile;
        /// <summary>
        /// Target platform and manikin, set by the public IsCompatibleWith before the walk and read
        /// by CheckAllResponsesEnum for every response.
        /// </summary>
        Zalrevel.ManikinCapabilitiesLib.Enumerations.PlatformNameEnum newPlatform;
        Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum newManikinName;
        /// <summary>
        /// One evaluation is reused across calls; the Reset at the start of each public check means
        /// it only ever holds the latest result.
        /// </summary>
        ManikinConverterEvaluation evaluation = new ManikinConverterEvaluation();

        /// <summary>
        /// ManikinConverter constructor
        /// </summary>
        /// <param name="scenarioFile"> scenario to check</param>
        public ManikinConverter(SF.ScenarioFile scenarioFile)
        {
            this.scenarioFile = scenarioFile;
        }

        /// <summary>
        /// Holds the messages of the most recent IsCompatibleWith call; GetMessages turns them into
        /// indented text.
        /// </summary>
        public ManikinConverterEvaluation Evaluation { get { return evaluation; } }

        /// <summary>
        /// Loops over all phases and their contained events/actions and checks if those events are compatible with the target platform and model passed to the public IsCompatibleWith
        /// </summary>
        void IsCompatibleWith(SF.EventViewsType eventViews)
        {
            foreach (SF.EventViewType phase in eventViews.EventViewCol)
            {
                // Every BeginContext here is paired with the EndContext below; EndContext drops a
                // context with no children, so phases without problems do not show up in the
                // report.
                evaluation.BeginContext(SapsCommonResources.Translator.gettextTranslate("ManikinConverter_HeaderPhase"), phase.DisplayName);

                // Frames and Handlers may each be absent, so each is checked for null on its own.
                if (phase.Frames != null)
                {
                    foreach (SF.ExecutionElementType ee in phase.Frames.ExecutionElementCol)
                    {
                        CheckExecutionElement(ee);
                    }
                }

                if (phase.Handlers != null)
                {
                    // Every handler carries its own execution elements, and they are checked the
                    // same way as frame elements.
                    foreach (SF.HandlerExecutionElementsType handler in phase.Handlers.HandlerCol)
                    {
                        foreach (SF.ExecutionElementType ee in handler.ExecutionElementCol)
                        {
                            CheckExecutionElement(ee);
                        }
                    }
                }

                evaluation.EndContext();
            }
        }

        /// <summary>
        /// Public interface to determine if scenario file is compatible wit the target platform and model passed in.
        /// </summary>
        /// <returns> true if compatible. Result of this call can be retrieved from the <see cref="Evaluation"/> object</returns>
        public bool IsCompatibleWith(Zalrevel.ManikinCapabilitiesLib.Enumerations.PlatformNameEnum newPlatform, Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum newManikinName)
        {
            // These must be stored before the walk starts, because the per-response check reads
            // the fields rather than taking parameters.
            this.newManikinName = newManikinName;
            this.newPlatform = newPlatform;

            // Clears messages from any earlier call, so one converter can be checked against
            // several targets in turn.
            evaluation.Reset();

            SF.ScenarioFile sf = scenarioFile;

            // A scenario without EventViews has nothing to check and yields true.
            if (sf.EventViews != null)
            {
                IsCompatibleWith(sf.EventViews);
            }

            // Unknown response ids also add a message, so they make the result false as well.
            return !evaluation.HasMessages;
        }

        void CheckExecutionElement(SF.ExecutionElementType ee)
        {
            // Nested inside the phase context opened by the caller, so the messages below appear
            // under both headers.
            evaluation.BeginContext(SapsCommonResources.Translator.gettextTranslate("ManikinConverter_HeaderPatientState"), ee.DisplayName);

            // Entry and exit responses are both checked, and either one may be missing.
            if (ee.EntryResponse != null
                && ee.EntryResponse.Responses != null)
            {
                CheckResponseType(ee.EntryResponse.Responses);
            }

            if (ee.ExitResponse != null
                && ee.ExitResponse.Responses != null)
            {
                CheckResponseType(ee.ExitResponse.Responses);
            }

            evaluation.EndContext();
        }

        /// <summary>
        /// Finds the value another response takes within the same set, so the capability model can
        /// judge a response whose validity depends on it. For most ids it returns the NewValue of
        /// the first response whose Id matches, or null. For rhythm, the rhythm and IsAgonal
        /// responses are merged, and they may come in either order. Example: [rhythm = asystole,
        /// IsAgonal = "3"] first records ASYSTOLE, then returns the plain asystole string.
        /// [IsAgonal = other, rhythm = asystole] stores the other value, then returns
        /// "ASYSTOLE_NOT_AGONAL".
        /// </summary>
        public static string GetDependencyValue(Zalrevel.ScenarioFileLib.SingleValueResponsesType responses, Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum dependentResponseId)
        {
            if (responses == null)
                return null;

            string dependencyParameterId = Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnumToString(dependentResponseId);

            // Special case for Rhythm !
            if (dependentResponseId == Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum.Zalrevel_Response_Ecg_Rhythm)
            {
                // This means asystole can have 2 values
                string ASYSTOLE_AGONAL = Zalrevel.ScenarioFileLib.Enumerations.BasicRhythmEnumToString(Zalrevel.ScenarioFileLib.Enumerations.BasicRhythmEnum.ASYSTOLE);
                string ASYSTOLE_NOT_AGONAL = "ASYSTOLE_NOT_AGONAL";
                // The IsAgonal value treated as agonal; any other value counts as not agonal.
                string ASYSTOLE_IS_AGONAL = "3";

                Zalrevel.ScenarioFileLib.Enumerations.BasicRhythmEnum rhythm = Zalrevel.ScenarioFileLib.Enumerations.BasicRhythmEnum.Unknown;
                // Null means no IsAgonal response has been seen yet.
                string isAgonal = null;

                foreach (Zalrevel.ScenarioFileLib.SingleValueResponseType response in responses.SingleValueResponseCol)
                {
                    if (response.Id == Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnumToString(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum.Zalrevel_Response_Ecg_Rhythm))
                    {
                        if (response.NewValue == ASYSTOLE_AGONAL)
                        {
                            // IsAgonal came earlier in the list, so the answer can be given at
                            // once.
                            if (isAgonal != null)
                            {
                                return isAgonal == ASYSTOLE_IS_AGONAL ? ASYSTOLE_AGONAL : ASYSTOLE_NOT_AGONAL;
                            }
                            else
                            {
                                rhythm = Zalrevel.ScenarioFileLib.Enumerations.BasicRhythmEnum.ASYSTOLE;
                            }
                        }
                        else
                        {
                            // Any rhythm other than asystole is returned unchanged, whatever
                            // IsAgonal says.
                            return response.NewValue;
                        }
                    }
                    else if (response.Id == Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnumToString(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum.Zalrevel_Response_Ecg_IsAgonal))
                    {
                        if (response.NewValue == ASYSTOLE_IS_AGONAL)
                        {
                            // Asystole was already seen, so this IsAgonal response settles the
                            // result.
                            if (rhythm == Zalrevel.ScenarioFileLib.Enumerations.BasicRhythmEnum.ASYSTOLE)
                            {
                                return ASYSTOLE_AGONAL;
                            }
                            isAgonal = ASYSTOLE_IS_AGONAL;
                        }
                        else
                        {
                            if (rhythm == Zalrevel.ScenarioFileLib.Enumerations.BasicRhythmEnum.ASYSTOLE)
                            {
                                return ASYSTOLE_NOT_AGONAL;
                            }
                            // Its start/stop
                            isAgonal = response.NewValue;
                        }
                    }
                }
            }
            else
            {
                // Common case
                foreach (Zalrevel.ScenarioFileLib.SingleValueResponseType response in responses.SingleValueResponseCol)
                {
                    if (response.Id == dependencyParameterId)
                    {
                        return response.NewValue;
                    }
                }
            }

            // Also reached for asystole with no IsAgonal response, or for IsAgonal alone.
            return null;
        }

        /// <summary>
        /// Only the SingleValueResponses part of the set is examined.
        /// </summary>
        void CheckResponseType(SF.ResponsesType r)
        {
            if (r.SingleValueResponses != null)
            {
                foreach (SF.SingleValueResponseType response in r.SingleValueResponses.SingleValueResponseCol)
                {
                    CheckAllResponsesEnum(
                        response.Id,
                        response.SetType,
                        response.NewValue,
                        (Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum dip) =>

                        {
                            // The lambda captures this set only, so dependencies resolve against
                            // sibling responses in the same entry or exit response, not across the
                            // phase.
                            return GetDependencyValue(r.SingleValueResponses, dip);
                        }
                    );
                }
            }
        }

        void CheckAllResponsesEnum(string eventId, Zalrevel.ScenarioFileLib.Enumerations.SetTypeEnum setType, string newValue, Zalrevel.ManikinCapabilitiesHelper.ManikinCapabilitiesModel.GetDependencyValueDelegate getDependency)
        {
            // Ids without this prefix are skipped silently and add no message.
            if (!eventId.StartsWith("Zalrevel.Response"))
                return; //some eventIds are not responses

            Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum parameterType;
            // Ids use dotted form while enum names have no dots, e.g.
            // "Zalrevel.Response.Ecg.Rhythm" becomes "ZalrevelResponseEcgRhythm".
            string eventId_NoDots = eventId.Replace(".", "");

            // Enum.TryParse without ignoreCase is case-sensitive; an id it cannot map adds a
            // message and is skipped, which still makes the overall result false.
            if (!Enum.TryParse(eventId_NoDots, out parameterType))
            {
                string msg = SapsCommonResources.Translator.gettextTranslate("ManikinConverter_FormatUnknownResponse");
                evaluation.AddMessage(string.Format(msg, eventId));
                return;//scenario contains a parameter unknown to this version of the software. Just skip it.
            }

            // Set before translating, so parameter names follow the current UI culture.
            UnifiedTranslation.SessionTranslationData.Get().LookupLanguage = System.Threading.Thread.CurrentThread.CurrentUICulture;

            // May change both the type and the value through ref, so the translation and check
            // below use the replaced pair; they must come after this call.
            Zalrevel.ManikinCapabilitiesHelper.ManikinCapabilitiesModel.get().ReplaceDeprecatedResponses(ref parameterType, ref newValue);
            string parameterName = UnifiedTranslation.Translator.TranslateResponse(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnumToString(parameterType), false, UnifiedTranslation.SessionTranslationData.Get());
            // The translated value is used only by the two value-related messages.
            string valueString = UnifiedTranslation.Translator.TranslateResponseValue(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnumToString(parameterType), newValue, false, null);

            Zalrevel.ManikinCapabilitiesHelper.CompatibilityStatusEnum status = Zalrevel.ManikinCapabilitiesHelper.ManikinCapabilitiesModel.get().IsCompatible(parameterType, this.newPlatform, this.newManikinName, setType, newValue, getDependency);

            // Compatible and any unlisted status add nothing. Each of the three other statuses
            // adds one message to the current patient-state context: FeatureNotSupported formats
            // the name only, and the value cases format the value first, then the name.
            switch (status)
            {
                case Zalrevel.ManikinCapabilitiesHelper.CompatibilityStatusEnum.Compatible:
                    break;

                case Zalrevel.ManikinCapabilitiesHelper.CompatibilityStatusEnum.FeatureNotSupported:
                    string msg1 = SapsCommonResources.Translator.gettextTranslate("ManikinConverter_FormatFeatureNotSupported");
                    evaluation.AddMessage(string.Format(msg1, parameterName));
                    break;

                case Zalrevel.ManikinCapabilitiesHelper.CompatibilityStatusEnum.ValueNotAllowed:
                    string msg2 = SapsCommonResources.Translator.gettextTranslate("ManikinConverter_FormatValueNotAllowedForFeature");
                    evaluation.AddMessage(string.Format(msg2, valueString, parameterName));
                    break;

                case Zalrevel.ManikinCapabilitiesHelper.CompatibilityStatusEnum.ValueOutOfRange:
                    string msg3 = SapsCommonResources.Translator.gettextTranslate("ManikinConverter_FormatValueOutOfRangeForFeature");
                    evaluation.AddMessage(string.Format(msg3, valueString, parameterName));
                    break;
                default:
                    break;
            }
        }
    }
}
