// Stand-in for the outside library SimulatorService (typed services over the simulator's parameters).
// Plain stand-in (simulator): each service mirrors its parameters in the same in-memory parameter store as
// the simulator link (NetClientLib's ParameterMaker), so a value set through the link raises the service's
// events and the other way round. Where a service hands out event arguments that FensaRel defines, they are
// FensaRel's own classes: this file is compiled into FensaRel (see FensaRel/FensaRel.csproj).
// Holds the members the built code calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using NetClientLib;
using NetParamLibCS;

namespace SimulatorService.Events
{
    public delegate void EventListener();
    public delegate void EventListener<T>(T arg);
    public delegate void EventListener<T1, T2>(T1 arg1, T2 arg2);
    public delegate void EventListener<T1, T2, T3>(T1 arg1, T2 arg2, T3 arg3);
}

namespace SimulatorService
{
    /// <summary>Hands out one instance of each service, created on first use.</summary>
    public class SimulatorServiceFactory
    {
        private static readonly SimulatorServiceFactory instance = new SimulatorServiceFactory();
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public static SimulatorServiceFactory Instance
        {
            get { return instance; }
        }

        public T GetService<T>() where T : class, new()
        {
            lock (services)
            {
                object service;
                if (!services.TryGetValue(typeof(T), out service))
                {
                    service = new T();
                    services.Add(typeof(T), service);
                }
                return (T)service;
            }
        }
    }

    /// <summary>Mirrors parameters of the simulator in the shared store.</summary>
    public abstract class ServiceBase
    {
        /// <summary>The parameter list the instructor application mirrors from.</summary>
        protected const string ParameterListName = "CL";

        protected static ParameterDoc Mirror(string name)
        {
            return ParameterMaker.sGet().createServerMirrorParameter(ParameterListName, name, ParameterType.MIRRORED);
        }
    }

    /// <summary>Airway and breathing of the simulator.</summary>
    public partial class AirwayService : ServiceBase
    {
        /// <summary>Rates above this count as high.</summary>
        private const double HighRespRate = 40;

        private readonly ParameterVariableDouble respRate;

        /// <summary>When the breathing rate last went above 40 per minute, and when it last fell back.</summary>
        public DateTime LastHighRespRateTime = DateTime.Now;
        public DateTime LastLowRespRateTime = DateTime.Now;

        public AirwayService()
        {
            respRate = (ParameterVariableDouble)Mirror("respRate");
            respRate.AddValueListener(RespRateChanged);
        }

        /// <summary>Each time is stamped on the change into its band.</summary>
        private void RespRateChanged(object sender, PropertyChangedEventArgs args)
        {
            if (respRate.paramValue > HighRespRate)
            {
                if (LastHighRespRateTime <= LastLowRespRateTime)
                    LastHighRespRateTime = DateTime.Now;
            }
            else if (LastLowRespRateTime <= LastHighRespRateTime)
            {
                LastLowRespRateTime = DateTime.Now;
            }
        }
    }
}
