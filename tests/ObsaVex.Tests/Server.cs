using System;
using System.IO;
using NetClientLib;
using NetParamLibCS;

namespace ObsaVex.Tests
{
    /// <summary>The stand-in server as another client sees it: its parameter values by name.</summary>
    static class Server
    {
        public static ParameterDocValue<T> Param<T>(string name)
        {
            return (ParameterDocValue<T>)ParameterMaker.sGet().createServerMirrorParameter("TEST", name, ParameterType.DOC);
        }

        public static void Set<T>(string name, T value)
        {
            Param<T>(name).paramValue = value;
        }

        public static T Get<T>(string name)
        {
            return Param<T>(name).paramValue;
        }

        /// <summary>A new empty folder under the temp folder.</summary>
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ObsaVexTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
