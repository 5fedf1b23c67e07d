/*
 * Creates server-mirrored parameters in the application parameter list and wires each one to a
 * callback. The listener runs the action on every value change, and the action is also called once
 * right away, so callers pick up the current value without waiting for a change. Callers must
 * therefore tolerate their action running while the fields of later Assign calls are still unset.
 */
using ObsaVex;
using NetClientLib;
using NetParamLibCS;
using System;

namespace InstructorApplication
{
    static class ParameterLib
    {
        static string ParameterListName = SessionManager.GetApplicationParameterListName("CL");

        internal static void Assign( out ParameterDocEventBool parameter, string name, Action action )
        {
            parameter = ( ParameterDocEventBool )ParameterMaker.sGet().createServerMirrorParameter( ParameterListName, name, ParameterType.BOOL );
            parameter.AddValueListener( ( o, p ) => action() );
            action();
        }

        internal static void Assign( out ParameterVariableInteger parameter, string name, Action action )
        {
            parameter = ( ParameterVariableInteger )ParameterMaker.sGet().createServerMirrorParameter( ParameterListName, name, ParameterType.VARIABLE );
            parameter.AddValueListener( ( o, p ) => action() );
            action();
        }

        internal static void Assign<T>( out ParameterDocValue<T> parameter, string name, Action action ) where T : IComparable<T>
        {
            parameter = ( ParameterDocValue<T> )ParameterMaker.sGet().createServerMirrorParameter( ParameterListName, name, ParameterType.BOOL );
            parameter.AddValueListener( ( o, p ) => action() );
            action();
        }
    }
}
