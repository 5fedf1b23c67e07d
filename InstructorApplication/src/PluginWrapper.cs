/*
 * Adapts a plugin object of any type to IPlugin by calling its Create, SetupParameters and
 * PrepareToClose methods and its Content and DisplayName getters through reflection, all looked up
 * once in the constructor. Exceptions from those calls go to the handler given at construction,
 * PluginManager's OnException, and the getters then return an empty string or null; PrepareToClose
 * only logs.
 */
using System;
using System.Reflection;

namespace InstructorApplication
{
    class PluginWrapper : IPlugin
    {
        private object plugin;
        private Type type;
        private string name;
        public string Name { get { return name; } }

        private Action<PluginWrapper, Exception> exceptionHandler;

        private MethodInfo createMethod;
        private MethodInfo setupParametersMethod;
        private MethodInfo prepareToCloseMethod;

        private MethodInfo getContentMethod;
        private MethodInfo getDisplayNameMethod;

        /// <summary>
        /// Throws when the plugin lacks a public Content or DisplayName property, since
        /// GetGetMethod runs on the lookup result; a missing method instead leaves its field null
        /// and fails on first use, reported through the handler.
        /// </summary>
        public PluginWrapper(object plugin, string name, Action<PluginWrapper, Exception> exceptionHandler)
        {
            this.name = name;
            this.exceptionHandler = exceptionHandler;
            this.plugin = plugin;
            this.type = plugin.GetType();
            this.createMethod = this.type.GetMethod("Create");
            this.setupParametersMethod = this.type.GetMethod("SetupParameters");
            this.prepareToCloseMethod = this.type.GetMethod("PrepareToClose");

            var contentProperty = type.GetProperty("Content");
            this.getContentMethod = contentProperty.GetGetMethod();

            var modeProperty = type.GetProperty("DisplayName");
            this.getDisplayNameMethod = modeProperty.GetGetMethod();
        }

        string IPlugin.DisplayName
        {
            get
            {
                try
                {
                    // Invoke wraps the plugin's own exceptions in TargetInvocationException, so
                    // the handler receives that wrapper; a non-string result becomes null through
                    // as.
                    return this.getDisplayNameMethod.Invoke(this.plugin, null) as string;
                }
                catch (Exception ex)
                {
                    if (this.exceptionHandler != null)
                    {
                        this.exceptionHandler(this, ex);
                    }
                    return "";
                }
            }
        }

        void IPlugin.Create()
        {
            try
            {
                this.createMethod.Invoke(this.plugin, null);
            }
            catch (Exception ex)
            {
                if (this.exceptionHandler != null)
                {
                    this.exceptionHandler(this, ex);
                }
            }
        }

        void IPlugin.SetupParameters()
        {
            try
            {
                this.setupParametersMethod.Invoke(this.plugin, null);
            }
            catch (Exception ex)
            {
                if (this.exceptionHandler != null)
                {
                    this.exceptionHandler(this, ex);
                }
            }
        }

        void IPlugin.PrepareToClose()
        {
            try
            {
                this.prepareToCloseMethod.Invoke(this.plugin, null);
            }
            catch (Exception ex)
            {
                // Errors on close are only logged, not passed to the handler, so no message box
                // appears when a plugin is disabled or closed.
                ElteNoPublic.Tools.Log.Error(ex, "Error");
            }
        }

        object IPlugin.Content
        {
            get
            {
                try
                {
                    return getContentMethod.Invoke(this.plugin, null);
                }
                catch (Exception ex)
                {
                    if (this.exceptionHandler != null)
                    {
                        this.exceptionHandler(this, ex);
                    }
                    // A failing Content getter yields null after the handler has reported it.
                    return null;
                }
            }
        }
    }
}
