/*
 * Keeps a boolean flag mirrored with a server parameter named "showClampToastOnSetup" and reports
 * it as true only while the attached fetal-position parameter reads OA or OP. Initialize stores
 * the parameter maker and list name, captures the caller's SynchronizationContext, creates the
 * mirror parameter and registers a single value listener. Local Set calls and remote updates both
 * go through the locked cached value, and Changed fires only when that cache really changes,
 * posted to the captured context when one exists. ClampFlag is a static facade over a replaceable
 * service instance.
 */
using System;
using System.Threading;
using NetClientLib;
using NetParamLibCS;

namespace FensaRel.Obstetrics.ClampServices
{
    public sealed class ClampFlagService : IClampFlagService, IDisposable
    {
        private ParameterDocValue<bool> _param;
        private ParameterDocValue<string> _fetalPosition;
        private ParameterMaker _pm;
        private string _listName;

        /// <summary>
        /// Guards only _valueCached; the other fields are read and written without the lock.
        /// </summary>
        private readonly object _gate = new object();
        private bool _listenerAttached;

        private bool _valueCached;
        private SynchronizationContext _ui;

        public bool Value
        {
            get
            {
                bool v;
                lock (_gate) v = _valueCached;

                // The fetal position is read on every call; for example, a cached true with a null
                // or empty position string yields false.
                return v && CurrentFetalPositionIsOAorOP();
            }
        }

        public event Action<bool> Changed;

        /// <summary>
        /// Repeated calls keep the first captured context, parameter and listener; call this from
        /// the UI thread so that Changed is posted there.
        /// </summary>
        public void Initialize(ParameterMaker pm, string listName)
        {
            _pm = pm;
            _listName = listName;
            EnsureUiContext();
            EnsureParam(pm, listName);
            EnsureListener();
        }

        public void AttachFetalPosition(ParameterDocValue<string> handle)
        {
            _fetalPosition = handle;
        }

        private bool CurrentFetalPositionIsOAorOP()
        {
            if (_fetalPosition == null) return false;

            var s = _fetalPosition.paramValue;
            if (string.IsNullOrWhiteSpace(s)) return false;

            var en = Zalrevel.ScenarioFileLib.Enumerations.FetalPositionEnumFromString(s);
            return en == Zalrevel.ScenarioFileLib.Enumerations.FetalPositionEnum.OA ||
                   en == Zalrevel.ScenarioFileLib.Enumerations.FetalPositionEnum.OP;
        }

        public void Set(bool value)
        {
            // Setting true is ignored unless the position is OA or OP, while false always goes
            // through.
            if (value && !CurrentFetalPositionIsOAorOP()) return;

            bool same;
            lock (_gate)
            {
                same = (_valueCached == value);
                if (!same) _valueCached = value;
            }
            if (same) return;

            if (_param == null)
            {
                // Creation of the parameter is retried here; if it still fails, the method returns
                // without writing to the server or raising Changed.
                if (_pm != null) Initialize(_pm, _listName);
                if (_param == null) return;
            }

            _param.paramValue = value;
            // The server write can make the listener fire with the same value, and the cache
            // comparison there filters it out, so Changed is raised once.
            RaiseChanged(value);
        }

        private void EnsureUiContext()
        {
            if (_ui == null) _ui = SynchronizationContext.Current;
        }

        private void EnsureParam(ParameterMaker pm, string listName)
        {
            if (_param != null) return;

            try
            {
                // A failed creation or a failed cast to the bool parameter type leaves _param
                // null.
                _param = (ParameterDocValue<bool>)pm.createServerMirrorParameter(listName, "showClampToastOnSetup", ParameterType.ValueType);
            }
            catch
            {
                _param = null;
            }

            if (_param == null) return;

            // Seeds the cache from the server value without raising Changed.
            lock (_gate) _valueCached = _param.paramValue;
        }

        private void EnsureListener()
        {
            if (_param == null || _listenerAttached) return;

            _param.AddValueListener((s, e) =>
            {
                // _param is read when the callback runs, so after Dispose sets it to null,
                // callbacks return early.
                var p = _param;
                if (p == null) return;
                var v = p.paramValue;

                bool same;
                lock (_gate)
                {
                    same = (_valueCached == v);
                    if (!same) _valueCached = v;
                }
                if (same) return;

                RaiseChanged(v);
            });

            _listenerAttached = true;
        }

        private void RaiseChanged(bool value)
        {
            var h = Changed;
            if (h == null) return;

            // Post runs the handler asynchronously on the captured context; the handler list was
            // copied into h beforehand, so unsubscribing after this point does not stop a queued
            // call.
            if (_ui != null) _ui.Post(_ => h(value), null);
            else h(value);
        }

        /// <summary>
        /// Only clears references; the value listener stays registered but returns early because
        /// _param is null.
        /// </summary>
        public void Dispose()
        {
            _param = null;
            _fetalPosition = null;
            _pm = null;
            _listName = null;
            _listenerAttached = false;
        }
    }

    public static class ClampFlag
    {
        private static IClampFlagService _instance = new ClampFlagService();

        /// <summary>
        /// The setter rejects null, and Value and Set read Instance on every call, so assigning a
        /// new instance redirects both of them.
        /// </summary>
        public static IClampFlagService Instance { get => _instance; set => _instance = value ?? throw new ArgumentNullException(nameof(value)); }
        public static bool Value => Instance.Value;
        public static void Set(bool v) => Instance.Set(v);
    }
}
