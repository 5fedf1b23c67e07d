/*
 * Keeps server-mirror parameters together with their change handlers, and attaches or detaches
 * those handlers as the group's visibility changes. createServerMirrorParameter creates the
 * parameter through ParameterMaker and replaces any container already holding a parameter of the
 * same name. The visibility methods walk every container: showing re-attaches all handlers and
 * then calls each one once, and hiding detaches them. addListener and removeListener pick the
 * listener call by the parameter's concrete type.
 */
using NetClientLib;
using NetParamLibCS;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ObsaVex {
    public class ParameterContainerGroup {
        List<ParameterContainer> _parameterContainers = new List<ParameterContainer>();
        bool _parameterContainerVisibility = true;

        Dictionary<string, bool> _sharedVisibilityMap = new Dictionary<string, bool>();     

        public Parameter createServerMirrorParameter(string parameterListName, string parameterName, ParameterType type, SendBehavior sendBehaviour, System.ComponentModel.PropertyChangedEventHandler handler = null) {
            Parameter parameter = ParameterMaker.sGet().createServerMirrorParameter(parameterListName, parameterName, type, sendBehaviour);
            if (parameter == null) return null;

            //remove any existing before adding new
            ParameterContainer existingParameterContainer = null;
            // Matching is by Name alone, so the list name and type passed in play no part. With no
            // break, the last match wins, although replacement keeps at most one container per
            // name.
            foreach (ParameterContainer pc in _parameterContainers) {
                if (pc.Parameter.Name == parameterName) {
                    existingParameterContainer = pc;
                }
            }
            if (existingParameterContainer != null) {
                _parameterContainers.Remove(existingParameterContainer);
                // The old container's handlers are detached before it is dropped so they stop
                // receiving changes from its parameter.
                foreach (PropertyChangedEventHandler peh in existingParameterContainer.Handlers) {
                    removeListener(existingParameterContainer, peh);
                }
                existingParameterContainer = null;
            }

            ParameterContainer newParameterContainer = new ParameterContainer() {
                Parameter = parameter,
                Handlers = new List<PropertyChangedEventHandler>()
            };
            // The new handler is stored, and attached at once while the group is visible.
            _parameterContainers.Add(newParameterContainer);
            // A null handler still registers the container, with an empty handler list.
            if (handler != null) {
                newParameterContainer.Handlers.Add(handler);
                if (_parameterContainerVisibility) addListener(newParameterContainer, handler);
            }
            return parameter;
        }

        private void addListener(ParameterContainer p, PropertyChangedEventHandler h) {
            // Only event parameters and value parameters of string, bool, int and double are
            // handled. Any other type throws, and the handler stays unattached.
            if (p.Parameter is ParameterDocEvent) {
                (p.Parameter as ParameterDocEvent).AddEventListener(h);
            } else if (p.Parameter is ParameterDocValue<string>) {
                (p.Parameter as ParameterDocValue<string>).AddValueListener(h);
            } else if (p.Parameter is ParameterDocValue<bool>) {
                (p.Parameter as ParameterDocValue<bool>).AddValueListener(h);
            } else if (p.Parameter is ParameterDocValue<int>) {
                (p.Parameter as ParameterDocValue<int>).AddValueListener(h);
            } else if (p.Parameter is ParameterDocValue<double>) {
                (p.Parameter as ParameterDocValue<double>).AddValueListener(h);
            } else {
                throw new Exception("Parameter type not supprted in ParameterVisibilityGroupManager");
            }
        }

        /// <summary>
        /// Mirrors addListener type for type, so a handler is removed through the same call that
        /// added it.
        /// </summary>
        private void removeListener(ParameterContainer p, PropertyChangedEventHandler h) {
            if (p.Parameter is ParameterDocEvent) {
                (p.Parameter as ParameterDocEvent).RemoveEventListener(h);
            } else if (p.Parameter is ParameterDocValue<string>) {
                (p.Parameter as ParameterDocValue<string>).RemoveValueListener(h);
            } else if (p.Parameter is ParameterDocValue<bool>) {
                (p.Parameter as ParameterDocValue<bool>).RemoveValueListener(h);
            } else if (p.Parameter is ParameterDocValue<int>) {
                (p.Parameter as ParameterDocValue<int>).RemoveValueListener(h);
            } else if (p.Parameter is ParameterDocValue<double>) {
                (p.Parameter as ParameterDocValue<double>).RemoveValueListener(h);
            } else {
                throw new Exception("Parameter type not supprted in ParameterVisibilityGroupManager");
            }
        }

        /// <summary>
        /// Each owner votes under the name of its static type T, so all callers with the same T
        /// share one entry. The group is visible if any entry is true: for example, {A:false,
        /// B:true} makes it visible. A null visibility records the group's current state under the
        /// key and reapplies that state.
        /// </summary>
        public void parmeterContainerSharedVisibilityChanged<T>(T visibilityOwner, bool? visible = null) {
            string key = typeof (T).Name;
            if (visible != null) {
                _sharedVisibilityMap[key] = visible.Value;

                bool visibleByAnyone = false;
                foreach (var kvp in _sharedVisibilityMap) { 
                    visibleByAnyone = visibleByAnyone || kvp.Value;
                }
                parameterContainerVisibilityChanged(visibleByAnyone);
            } else {
                _sharedVisibilityMap[key] = _parameterContainerVisibility;
                parameterContainerVisibilityChanged(visible);
            }
        }

        /// <summary>
        /// A null argument skips the early return and runs the branch for the current state again.
        /// A value equal to the current state does nothing.
        /// </summary>
        public void parameterContainerVisibilityChanged(bool? visible=null) {
            if (visible != null && _parameterContainerVisibility == visible) return;
            if (visible == null) visible = _parameterContainerVisibility;
            if (visible.Value == true) { 
                foreach(ParameterContainer p in _parameterContainers) {
                    foreach (PropertyChangedEventHandler h in p.Handlers) {
                        addListener(p, h);
                    }
                }
                // Handlers are called only after all of them are attached. Each call passes the
                // parameter as sender and its Name as the property name, so each listener can read
                // the value it may have missed while detached.
                foreach(ParameterContainer p in _parameterContainers) {
                    foreach (PropertyChangedEventHandler h in p.Handlers) {
                        h(p.Parameter, new PropertyChangedEventArgs(p.Parameter.Name));
                    }
                }
            } else if (visible.Value == false) { 
                foreach(ParameterContainer p in _parameterContainers) {
                    foreach (PropertyChangedEventHandler h in p.Handlers) {
                        removeListener(p, h);
                    }                
                }
            }
            // The state is stored only after listeners were changed. If addListener throws, the
            // flag keeps its old value.
            _parameterContainerVisibility = visible.Value;

        }
    }

    /// <summary>
    /// Pairs a parameter with the handlers the group owns. The list is kept while the handlers are
    /// detached so they can be re-attached later.
    /// </summary>
    internal class ParameterContainer {
        public Parameter Parameter { get; set; }
        public List<PropertyChangedEventHandler> Handlers { get; set; }
    }
}
