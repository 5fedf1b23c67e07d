// Stand-in for Lleap.Common.Configs (the maker's typed configuration store) and the Option attribute of
// Lleap.Common.ConfigsStore.Core. Working replacement (logic): Build<T>() hands out an object for a settings
// interface; each property reads the app.config appSetting named by its Option alias (or by the property
// name), else the Option's DefaultValue, else the type's default. Values set on the object stay in it.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace Lleap.Common.ConfigsStore.Core
{
    [AttributeUsage(AttributeTargets.Property)]
    public class OptionAttribute : Attribute
    {
        public string Alias { get; set; }
        public object DefaultValue { get; set; }
    }
}

namespace Lleap.Common.Configs
{
    using Lleap.Common.ConfigsStore.Core;

    public class ConfigStore
    {
        readonly Action<string> _log;
        readonly string _path;

        public ConfigStore(Action<string> log, string path)
        {
            _log = log;
            _path = path;
        }

        public T Build<T>() where T : class
        {
            if (!typeof(T).IsInterface)
                throw new ArgumentException(typeof(T).FullName + " is not an interface");
            return (T)new SettingsProxy(typeof(T), _log).GetTransparentProxy();
        }

        class SettingsProxy : RealProxy
        {
            readonly Dictionary<string, object> _values = new Dictionary<string, object>();
            readonly Action<string> _log;

            public SettingsProxy(Type type, Action<string> log) : base(type)
            {
                _log = log;
                foreach (var itf in new[] { type }.Concat(type.GetInterfaces()))
                    foreach (PropertyInfo p in itf.GetProperties())
                        _values[p.Name] = ReadValue(p);
            }

            object ReadValue(PropertyInfo p)
            {
                var option = p.GetCustomAttribute<OptionAttribute>();
                string key = option?.Alias ?? p.Name;
                string configured = ConfigurationManager.AppSettings[key];
                object value = configured ?? option?.DefaultValue;
                if (value == null)
                    return p.PropertyType.IsValueType ? Activator.CreateInstance(p.PropertyType) : null;
                if (configured != null)
                    _log?.Invoke("Config " + key + " = " + configured);
                return Convert.ChangeType(value, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType, CultureInfo.InvariantCulture);
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                string name = call.MethodName;
                if (name.StartsWith("get_"))
                    return new ReturnMessage(_values[name.Substring(4)], null, 0, call.LogicalCallContext, call);
                if (name.StartsWith("set_"))
                {
                    _values[name.Substring(4)] = call.InArgs[0];
                    return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
                }
                return new ReturnMessage(new NotSupportedException(name), call);
            }
        }
    }
}
