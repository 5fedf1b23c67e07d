// Stand-in for Lleap.Common.Configs, the program's settings store: working replacement (logic). A
// store reads a JSON file (default: Lleap\config.json under the local application data folder);
// Build<T>() gives an object for a settings interface whose properties read "<Interface>.<Property>"
// from the file and otherwise fall back to the defaults below or to the property's [Option] DefaultValue
// (the Option attribute of Lleap.Common.ConfigsStore.Core).
// Stand-in for Lleap.Common.Configs (the program's settings store): the settings interface only the instructor
// program (012) builds, beside Lleap.Common.Configs.cs. Working replacement: ConfigStore.Build<ITimeouts>() gives
// the timeouts section; 012 reads none of its values yet, so it declares none.
using System;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Newtonsoft.Json.Linq;
using Lleap.Common.Configs.SharedConfigurations;

namespace Lleap.Common.ConfigsStore.Core
{
    [AttributeUsage(AttributeTargets.Property)]
    public class OptionAttribute : Attribute
    {
        public string Alias { get; set; }
        public object DefaultValue { get; set; }
    }
}

namespace Lleap.Common.Configs.SharedConfigurations
{
    /// <summary>The program's base folders.</summary>
    public interface IBaseFolders
    {
        /// <summary>Folder for the program's data (default: Zalrevel Medical\LLEAP under local application data).</summary>
        string DataFolder { get; }
    }
}

namespace Lleap.Common.Configs
{
    public class ConfigStore
    {
        private readonly Action<string> log;

        public string FilePath { get; private set; }

        public ConfigStore() : this(null, null)
        {
        }

        public ConfigStore(Action<string> log, string filePath)
        {
            this.log = log;
            FilePath = filePath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lleap", "config.json");
        }

        /// <summary>The value under a dotted key ("BootTime.lleapsus_start"), or null.</summary>
        public string GetValue(string key)
        {
            try
            {
                if (!File.Exists(FilePath))
                    return null;
                JToken token = JObject.Parse(File.ReadAllText(FilePath)).SelectToken(key);
                if (token == null)
                    return null;
                return token.Type == JTokenType.String ? (string)token : token.ToString(Newtonsoft.Json.Formatting.None);
            }
            catch (Exception e)
            {
                log?.Invoke("Unable to read " + key + " from " + FilePath + ": " + e.Message);
                return null;
            }
        }

        public T Build<T>() where T : class
        {
            return (T)new SettingsProxy(typeof(T), this).GetTransparentProxy();
        }

        private static object Default(Type settings, string property)
        {
            if (settings == typeof(IBaseFolders) && property == "DataFolder")
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zalrevel Medical", "LLEAP");
            var option = (Lleap.Common.ConfigsStore.Core.OptionAttribute)Attribute.GetCustomAttribute(
                settings.GetProperty(property), typeof(Lleap.Common.ConfigsStore.Core.OptionAttribute));
            return option?.DefaultValue;
        }

        private class SettingsProxy : RealProxy
        {
            private readonly Type settings;
            private readonly ConfigStore store;

            public SettingsProxy(Type settings, ConfigStore store) : base(settings)
            {
                this.settings = settings;
                this.store = store;
            }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                Type returnType = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
                object result = null;
                if (call.MethodName.StartsWith("get_"))
                {
                    string property = call.MethodName.Substring(4);
                    string text = store.GetValue(settings.Name + "." + property);
                    if (text != null)
                        result = returnType == typeof(string) ? text : Convert.ChangeType(text, returnType, System.Globalization.CultureInfo.InvariantCulture);
                    else
                        result = Default(settings, property);
                }
                if (result == null && returnType.IsValueType && returnType != typeof(void))
                    result = Activator.CreateInstance(returnType);
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}

namespace Lleap.Common.Configs.SharedConfigurations
{
    public interface ITimeouts
    {
    }
}
