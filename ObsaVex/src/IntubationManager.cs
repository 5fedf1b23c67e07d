/*
 * Tracks which airway device the simulated patient has by mirroring one server boolean parameter
 * per device plus an airway-removal event, and raises intubationEventHandler when the derived
 * active device changes. The one shared instance comes from get(). SetupParameters must run first,
 * since the parameter fields and the lookup dictionary are filled only there. Every value or
 * enabled change on a mirrored parameter calls intubationChanged, which recomputes the active
 * device from the dictionary and compares it with lastActiveIntubation. getTubeText turns a device
 * value into a translated display label.
 */
using System;
using System.Collections.Generic;
using NetParamLibCS;
using NetClientLib;
using NetDataLib;
using Simbox.Client;


namespace ObsaVex
{
    public sealed class IntubationManager
    {
        /// <summary>
        /// Private, so the static instance below is the only one. Unknown marks that no device has
        /// been computed yet.
        /// </summary>
        private IntubationManager()
        {
            lastActiveIntubation = Intubation.Unknown;
        }

        private static readonly IntubationManager instance = new IntubationManager();

        public static IntubationManager get()
        {
            return instance;
        }

        /// <summary>
        /// Holds the device reported at the last check, so a parameter change that leaves the
        /// active device the same raises no event.
        /// </summary>
        private Intubation lastActiveIntubation;

        private ParameterDocEventBool endotracheal;
        private ParameterDocEventBool combitube;
        private ParameterDocEventBool LMA;
        private ParameterDocEventBool LMAFastrach;
        private ParameterDocEvent extubated;
        private ParameterDocValue<int> overrideIntubationId;

        /// <summary>
        /// Resolved once when the type is initialized, so every mirror parameter here is created on
        /// the same list.
        /// </summary>
        private static string ParameterListName = SessionManager.GetApplicationParameterListName("CL");

        private ParameterMaker pm = ParameterMaker.sGet();

        /// <summary>
        /// Maps each device to its mirrored parameter; getActiveTube scans it to find the active
        /// device.
        /// </summary>
        private Dictionary<Intubation, ParameterDoc> intubations = new Dictionary<Intubation, ParameterDoc>();
        public void SetupParameters()
        {
            // Clearing first lets SetupParameters run again without Dictionary.Add throwing on
            // duplicate keys.
            intubations.Clear();

            endotracheal = (ParameterDocEventBool)pm.createServerMirrorParameter(ParameterListName, "Intubate/main", ParameterType.PARAM_CONTINUOUS, SendBehavior.CORE_RELATED);
            endotracheal.AddValueListener(intubationChanged);
            endotracheal.AddEnabledListener(intubationChanged);
            intubations.Add(Intubation.Endotracheal, endotracheal);

            combitube = (ParameterDocEventBool)pm.createServerMirrorParameter(ParameterListName, "Combitube/main", ParameterType.PARAM_CONTINUOUS, SendBehavior.CORE_RELATED);
            combitube.AddValueListener(intubationChanged);
            combitube.AddEnabledListener(intubationChanged);
            intubations.Add(Intubation.Combitube, combitube);

            LMA = (ParameterDocEventBool)pm.createServerMirrorParameter(ParameterListName, "Laryngeal mask airway/main", ParameterType.PARAM_CONTINUOUS,SendBehavior.CORE_RELATED);
            LMA.AddValueListener(intubationChanged);
            LMA.AddEnabledListener(intubationChanged);
            intubations.Add(Intubation.LMA, LMA);

            LMAFastrach = (ParameterDocEventBool)pm.createServerMirrorParameter(ParameterListName, "LMA-Fastrach(TM)/main", ParameterType.PARAM_CONTINUOUS, SendBehavior.CORE_RELATED);
            LMAFastrach.AddValueListener(intubationChanged);
            LMAFastrach.AddEnabledListener(intubationChanged);
            intubations.Add(Intubation.LMAFastrach, LMAFastrach);

            // Removal is an event parameter, so it notifies through AddEventListener instead of a
            // value listener. It still goes into the dictionary, although getActiveTube only reads
            // boolean entries.
            extubated = (ParameterDocEvent)pm.createServerMirrorParameter(ParameterListName, "Remove airway(s)/main", ParameterType.PARAM_CONTINUOUS,SendBehavior.CORE_RELATED);
            extubated.AddEventListener(intubationChanged);
            extubated.AddEnabledListener(intubationChanged);
            intubations.Add(Intubation.Extubated, extubated);

            // registerTube writes here, but getActiveTube does not consult this value, so the
            // active device still comes from the boolean parameters.
            overrideIntubationId = (ParameterDocValue<int>)pm.createServerMirrorParameter(ParameterListName, "SAPS_OverrideIntubationId", ParameterType.PARAM_CONTINUOUS,SendBehavior.CORE_RELATED);

            // Resetting to Unknown makes the following call report the current device to any
            // attached handler. getActiveTube never returns Unknown, only a dictionary key or
            // Extubated.
            lastActiveIntubation = Intubation.Unknown;
            intubationChanged(this, null);
        }

        /// <summary>
        /// 将气管插管设置为输入的气管插管
        /// </summary>
        /// <param name="intubation">输入的气管插管类型</param>
        /// <returns></returns>
        public bool registerTube(Intubation intubation)
        {
            // Stores the enum's integer value in the override parameter; the method returns true
            // in every case.
            overrideIntubationId.paramValue = (int)intubation;
            return true;
        }

        /// <summary>
        /// 获取当前使用的气管插管
        /// </summary>
        /// <returns></returns>
        public Intubation getActiveTube()
        {
            // Extubated is the result when no boolean parameter is true.
            var currenttube = Intubation.Extubated;
            // Returns the first key in the dictionary's enumeration order whose parameter is a
            // ParameterDocEventBool with value true, and skips entries of other types. If two
            // devices are set at once, that order decides which one wins.
            foreach(var tube in intubations.Keys)
            {
                ParameterDoc pm;
                if (intubations.TryGetValue(tube, out pm))
                {
                    if (pm is ParameterDocEventBool && ((ParameterDocEventBool)pm).paramValue)
                    {
                        currenttube = tube;
                        break;
                    }
                }
            }
            return currenttube;
        }

        /// <summary>
        /// This is a public delegate field, not an event, so assigning with = replaces every
        /// existing subscriber; combine handlers with += instead.
        /// </summary>
        public EventHandler<IntubationEventArgs> intubationEventHandler;
        private void intubationChanged(object sender, EventArgs args)
        {
            var currenttube = getActiveTube();
            // Notifies only on a change and only when a handler is attached. lastActiveIntubation
            // is updated either way, so a change seen while no handler is attached is never
            // reported later. For example, going from Endotracheal to Extubated fires once, and a
            // value change that keeps Endotracheal active fires nothing.
            if (currenttube != lastActiveIntubation && intubationEventHandler != null)
            {
                intubationEventHandler(this, new IntubationEventArgs(currenttube));
            }
            lastActiveIntubation = currenttube;
        }

        public static string getTubeText(Intubation tube)
        {
            // Ten device values map to translation keys. Extubated, Unknown and any other value
            // fall through to a fixed, untranslated text.
            switch (tube)
            {
                case Intubation.Combitube:
                    return SapsCommonResources.Translator.gettextTranslate("TubeCombitubeLabel", false);
                case Intubation.Endotracheal:
                    return SapsCommonResources.Translator.gettextTranslate("TubeEndotrachealLabel", false);
                case Intubation.LMA:
                    return SapsCommonResources.Translator.gettextTranslate("TubeLMALabel", false);
                case Intubation.LMAFastrach:
                    return SapsCommonResources.Translator.gettextTranslate("TubeLMAFastrachLabel", false);
                case Intubation.Nasopharyngeal:
                    return SapsCommonResources.Translator.gettextTranslate("TubeNasopharyngealLabel", false);
                case Intubation.Oropharyngeal:
                    return SapsCommonResources.Translator.gettextTranslate("TubeOropharyngealLabel", false);
                case Intubation.SurgicalCrico:
                    return SapsCommonResources.Translator.gettextTranslate("TubeSurgicalCricoLabel", false);
                case Intubation.NeedleCrico:
                    return SapsCommonResources.Translator.gettextTranslate("TubeNeedleCricoLabel", false);
                case Intubation.Orogastric:
                    return SapsCommonResources.Translator.gettextTranslate("TubeOrogastricLabel", false);
                case Intubation.Nasogastric:
                    return SapsCommonResources.Translator.gettextTranslate("TubeNasogastricLabel", false);
            }
            return "Unknown intubation";
        }
    }

    /// <summary>
    /// Carries the newly active device to intubationEventHandler subscribers.
    /// </summary>
    public class IntubationEventArgs : EventArgs
    {
        private Intubation intubationType;
        public IntubationEventArgs(Intubation intubation)
        {
            this.intubationType = intubation;
        }

        public Intubation IntubationType
        {
            get
            {
                return intubationType;
            }
            set
            {
                intubationType = value;
            }
        }
    }
}
