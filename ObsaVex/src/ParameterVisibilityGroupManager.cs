/*
 * Hands out one shared ParameterContainerGroup per owner type name, creating the manager and each
 * group on first request.
 */
using System.Collections.Generic;
using NetParamLibCS;

namespace ObsaVex
{
    public class ParameterVisibilityGroupManager
    {
        protected Dictionary<string, ParameterContainerGroup> _groups = new Dictionary<string, ParameterContainerGroup>();
        private static ParameterVisibilityGroupManager _instance;

        /// <summary>
        /// Only the static type's short Name is used; the owner value is ignored, so all owners of
        /// one type share a group, as do same-named types in different namespaces.
        /// </summary>
        public static ParameterContainerGroup Get<T>(T owner)
        {
            if (_instance == null)
            {
                _instance = new ParameterVisibilityGroupManager();
            }

            string ownerName = typeof(T).Name;
            ParameterContainerGroup group = null;
            if (!_instance._groups.TryGetValue(ownerName, out group))
            {
                group = new ParameterContainerGroup();
                _instance._groups[ownerName] = group;
            }

            return group;
        }
    }
}
