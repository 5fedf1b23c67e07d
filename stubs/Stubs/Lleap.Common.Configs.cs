// Stand-in for Lleap.Common.Configs, the program's settings store: working replacement (logic). Build<T>() gives an
// object for a settings interface (IBaseFolders, ITimeouts, the callers' own ones) whose properties read the
// appSetting their [Option(Alias)] names (the Option attribute of Lleap.Common.ConfigsStore.Core), else their
// [Option] DefaultValue or the defaults below; GetValue reads a dotted key from the store's JSON file (default:
// Lleap\config.json under the local application data folder). 012 reads no ITimeouts value yet, so it declares none.
using System;
using System.Configuration;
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
            return (T)new SettingsProxy(typeof(T)).GetTransparentProxy();
        }

        private static Lleap.Common.ConfigsStore.Core.OptionAttribute Option(Type settings, string property)
        {
            return (Lleap.Common.ConfigsStore.Core.OptionAttribute)Attribute.GetCustomAttribute(
                settings.GetProperty(property), typeof(Lleap.Common.ConfigsStore.Core.OptionAttribute));
        }

        private static object Default(Type settings, string property)
        {
            if (settings == typeof(IBaseFolders) && property == "DataFolder")
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zalrevel Medical", "LLEAP");
            return Option(settings, property)?.DefaultValue;
        }

        private class SettingsProxy : RealProxy
        {
            private readonly Type settings;

            public SettingsProxy(Type settings) : base(settings)
            {
                this.settings = settings;
            }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                Type returnType = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
                object result = null;
                if (call.MethodName.StartsWith("get_"))
                {
                    string property = call.MethodName.Substring(4);
                    string alias = Option(settings, property)?.Alias;
                    string text = alias == null ? null : ConfigurationManager.AppSettings[alias];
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
