/*
 * Wraps an object built by ScriptCreator and drives it through reflection only: execute is given
 * three web browser controls to run the script, and dispose releases it. The wrapper holds no
 * static state, so each instance depends only on the object it was given.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using AxSHDocVw;
using mshtml;

namespace FenvoNex
{
	/// <summary>
	/// ScriptInstance is the object that wraps asround the
    /// compiled script. No global variables, so the same object
    /// may be called by ZENMERA.NET or created automate.
	/// </summary>
	public class ScriptInstance
	{
        private object compiledObject;
		
        /// <summary>
        /// The object may be null, in which case dispose and LaunchRunMode return false.
        /// </summary>
        public ScriptInstance( object aCompiledObject )
        {
            compiledObject = aCompiledObject;
        }

        public bool dispose()
        {
            if( compiledObject == null )
            {
                return false;
            }

            try 
            {
                Binder B = Type.DefaultBinder;
                // Calls a public method named dispose with no arguments; exceptions other than the
                // two caught below, such as one for a missing method, are not caught.
                compiledObject.GetType().InvokeMember("dispose", BindingFlags.InvokeMethod, B, compiledObject, null);

                return true;

            } 
            catch( InvalidCastException )
            { 
                return false;
            } 
            catch( System.Reflection.TargetInvocationException ) 
            {
                return false;
            }
        }
        
        //THIS IS THE ROUTINE THAT LAUNCHES A RUN
        //runs the console commands. which includes the macro
        //scripts.
        public bool LaunchRunMode(ref AxWebBrowser axWebBrowser1,
            ref AxWebBrowser axWebBrowser2, ref AxWebBrowser axWebBrowser3 )
        {
            if( compiledObject == null )
            {
                return false;
            }
            
            
            // The browsers are passed to execute in this order; the ref parameters only supply
            // values, and the call cannot replace the caller's controls.
            object[] oArgs = { axWebBrowser1, axWebBrowser2 , axWebBrowser3 };
            
            try {
                Binder B = Type.DefaultBinder;
                // An exception thrown inside execute arrives wrapped in TargetInvocationException
                // and becomes false.
                compiledObject.GetType().InvokeMember("execute", BindingFlags.InvokeMethod, B, compiledObject, oArgs);
            
            return true;
            } 
            catch( InvalidCastException ) 
            { 
                return false;
            } 
            catch( System.Reflection.TargetInvocationException ) 
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike dispose, there is no null check and no result: every failure, including a null
        /// object, is logged through ErrorLog.ErrorRoutine with false as its first argument.
        /// </summary>
        public void StopScript()
        {
            try
			{
				Binder B = Type.DefaultBinder;
				object[] args = { };
				compiledObject.GetType().InvokeMember("dispose", BindingFlags.InvokeMethod, B, compiledObject, args);
			}
			catch(Exception e)
			{
				ErrorLog.ErrorRoutine(false,e);
			}
		}
    }
}
