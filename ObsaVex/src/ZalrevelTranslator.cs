/*
 * Looks up translated text by key across resource managers in the order they were added, falling
 * back to the key or a supplied default.
 */
using NetParamLibCS;
using System;
using System.Collections.Generic;
using System.Resources;
using System.Text;


namespace ObsaVex
{
    public class ZalrevelTranslator : Translator
    {
        private List<ResourceManager> resources = new List<ResourceManager>();
        public String translate(String key)
        {
            // The first manager that knows the key decides the result; an empty string there
            // returns the key instead of trying later managers. For example, with manager A
            // holding the key as empty and manager B holding a translation, the key itself is
            // returned.
            foreach (var resource in resources)
            {
                var value = resource.GetString(key);
                if (value != null)
                {
                    if (value.Length == 0)
                    {
                        return key;
                    } 
                    return value;
                }
            }
            return key;

        }

        /// <summary>
        /// Runs the same search, but misses and empty entries return defaultValue.
        /// </summary>
        public String translate(String key, String defaultValue)
        {
            foreach (var resource in resources)
            {
                var value = resource.GetString(key);
                if (value != null)
                {
                    if (value.Length == 0)
                    {
                        return defaultValue;
                    }
                    return value;
                }
            }
            return defaultValue;

        }

        public void addResourceManager(ResourceManager rm)
        {
            resources.Add(rm);
        }


    }
}
