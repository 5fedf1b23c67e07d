// Stand-in for NetParamLibCS, the parameter types of the simulator link (a device/server link):
// plain stand-in. The parameter types are interfaces: the in-memory store in NetClientLib.cs hands
// out one mirror object per call that implements all of them, because the callers cast the result
// of createServerMirrorParameter to ParameterDocValue<bool|int|string|double>, ParameterDocEvent(Bool)
// and ParameterVariable* whatever ParameterType they pass. Value and event listeners of a mirror are
// raised on a change of the shared value and on TriggerEvent alike.
// Stand-in for NetParamLibCS (more of it: the trend enumerations the CTG value editor sends; plain stand-in
// of the simulator link's parameter library).
// Stand-in for NetParamLibCS (the parameter side of the simulator link): the members only the instructor
// program (012) calls, beside NetParamLibCS.cs. Working replacement (logic): CultureConverter translates a key
// through the translator the program sets (its ZalrevelTranslator); without one a key is its own text.
using System;
using System.ComponentModel;

namespace NetParamLibCS
{
    /// <summary>Every spelling of the parameter kind the repo passes; the stand-in ignores it.</summary>
    public enum ParameterType
    {
        DOC, Doc, TYPE_DOCU, ep_doc, ErParameterDoc, PARAM_DOCUMENT, PT_doc_string, Data, Normal, PUBLIC, PT_public,
        CLIENT_HELPER, MIRRORED, OBSERVED, INSTRUCTOR, USER_EDIT, CONTROL, APPLICATION, Local, ReadDeviceReadAppWrite,
        PT_ReadOnly, RtValueType, ValueType, EPARAMETER_VALUE, PT_REAL_PARAMETER, PARAM_CONTINUOUS, protocol,
        IntType, ZalrevelIntPT, kIntType, k_INT, PARAMETER_INT, PAR_INT, Integer, TYPE_INT_IS_INT, PARAM_UINT32,
        Bool, BOOL, PT_BOOL, EVENT_BOOL, EventParameterType, PT_EVENT,
        STRING, String, PT_STRING, PARAM_TYPE_STRING, paraDouble,
        VARIABLE, Var, VAR, ep_var, ErParameterVariableInteger
    }

    /// <summary>Every spelling of the send behaviour the repo passes; the stand-in ignores it.</summary>
    public enum SendBehavior
    {
        SERVER, SERVERAUTH, SERVER_MIRROR, CORE_RELATED, LISTENER, EVENT, ALWAYS_SEND, SB_Never, SENDBEHAVIOUR_IGNORE,
        SEND_ONLY_ON_CHANGE, SEND_BEHAVIOR_MIRROR_SEND_ONCE, ReliableOrderedOnServerUpdates
    }

    /// <summary>The numeric type codes of the four-argument form (ParameterTypes.UMA_*, behaviour 4).</summary>
    public static class ParameterTypes
    {
        public const int UMA_BOOL = 1;
        public const int UMA_INT = 2;
        public const int UMA_STRING = 3;
        public const int UMA_VAR_INT = 4;
    }

    public interface Parameter
    {
        string Name { get; }
    }

    public interface ParameterDoc : Parameter
    {
        void AddEnabledListener(PropertyChangedEventHandler listener);
    }

    public interface ParameterDocValue<T> : ParameterDoc
    {
        T paramValue { get; set; }
        void AddValueListener(PropertyChangedEventHandler listener);
        void RemoveValueListener(PropertyChangedEventHandler listener);
    }

    public interface ParameterDocEvent : ParameterDoc
    {
        void TriggerEvent(object sender, EventArgs args);
        void AddEventListener(PropertyChangedEventHandler listener);
        void RemoveEventListener(PropertyChangedEventHandler listener);
    }

    public interface ParameterDocEventBool : ParameterDocEvent
    {
        bool paramValue { get; set; }
        void AddValueListener(PropertyChangedEventHandler listener);
    }

    public interface ParameterVariableInteger : Parameter
    {
        int paramValue { get; set; }
        void AddValueListener(PropertyChangedEventHandler listener);
        void RemoveValueListener(PropertyChangedEventHandler listener);
    }

    public interface ParameterVariableDouble : Parameter
    {
        double paramValue { get; set; }
        void AddValueListener(PropertyChangedEventHandler listener);
    }

    public interface ParameterVariableEnum : Parameter
    {
        int paramValue { get; set; }
        string GetNameByIntValue(int value);
    }

    /// <summary>A key translator the link can use (014's ZalrevelTranslator implements it).</summary>
    public interface Translator
    {
        string translate(string key);
        string translate(string key, string defaultValue);
    }
}

namespace NetParamLibCS
{
    public enum TransitionKind
    {
        TC_IMMEDIATE,
        TC_LINEAR,
        TC_EXPONENTIAL,
        TC_INVERSE_EXPONENTIAL,
        TC_SINUS,
    }

    public enum ColumnDataFromScenario
    {
        COLDATA_CURR_RESPONSE_MAX = 1,
    }
}

namespace NetParamLibCS
{
    public static class CultureConverter
    {
        public static Translator ActiveTranslator { get; set; }

        public static string translate(string key)
        {
            return ActiveTranslator != null ? ActiveTranslator.translate(key) : key;
        }
    }
}
