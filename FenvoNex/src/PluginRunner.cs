using System;

using FenvoNex.Plugin;
using Global = FenvoNex.Plugin.Global;
using AxSHDocVw;
using mshtml;

namespace FenvoNex
{
    /// <summary>
    /// Routes browser commands from compiled scripts to the plugin registered for each command
    /// name.
    /// </summary>
    public class PluginRunner
    {
        public static PluginRunner aSingleton;

        public PluginRunner()
        {
        }
        /// <summary>
        /// Never builds an instance. It returns whatever has been stored in aSingleton, and null
        /// until something assigns it.
        /// </summary>
        public static PluginRunner Create()
        {
            if (aSingleton != null)
            {
                return aSingleton;
            }

            return null;
        }
        /// <summary>
        /// Looks up the plugin under "SPBrowser." plus the function name. An unregistered name
        /// finds no plugin and gives null.
        /// </summary>
        public object executeSPBrowserFunction(string strFunctionName, ref AxWebBrowser axWebBrowser1, params object[] allparameters)
        {
            String strTransFunctionName = "SPBrowser."+strFunctionName;
            bool bFound = false;
            object returnFunc = null;
            Plugin.Types.AvailablePlugin aPlugin = Global.Plugins.AvailablePlugins.Find((string)Global.Plugins.HashPluginType[strTransFunctionName]);
            if (aPlugin == null) return null;
            IPlugin pluginF = aPlugin.Instance;
            // The browser must be bound to the plugin before any of its functions run, because the
            // functions act on that browser.
            pluginF.defineBrowser(ref axWebBrowser1);
            // The loop does not stop at the first match. If several functions share the name, each
            // one runs and the last result is returned.
            foreach (ISPBrowserFunction funcF in pluginF.theSPBrowserFunctions)
            {

                if (funcF.FunctionName == strFunctionName)
                {
                    bFound = true;
                    returnFunc = funcF.doFunction(allparameters);

                }
            }

            if (bFound == true)
            {
                return returnFunc;
            }
            else
            {
                return null;
            }


        }


        /// <summary>
        /// Same dispatch as above, but keyed under "SPBrowserObject." and given the target element
        /// through defineObject before it runs.
        /// </summary>
        public object executeSPBrowserObjectFunction(string strFunctionName, ref AxWebBrowser axWebBrowser1, IHTMLElement anObj, params object[] allparameters)
        {
            String strTransFunctionName = "SPBrowserObject." + strFunctionName;
            bool bFound = false;
            object returnFunc = null;
            Plugin.Types.AvailablePlugin aPlugin = Global.Plugins.AvailablePlugins.Find((string)Global.Plugins.HashPluginType[strTransFunctionName]);
            if (aPlugin == null) return null;
            IPlugin pluginF = aPlugin.Instance;
            pluginF.defineBrowser(ref axWebBrowser1);
            foreach (ISPBrowserObjectFunction funcF in pluginF.theSPBrowserObjectFunctions)
            {

                if (funcF.FunctionName == strFunctionName)
                {
                    bFound = true;
                    funcF.defineObject(anObj);
                    returnFunc = funcF.doFunction(allparameters);

                }
            }

            if (bFound == true)
            {
                return returnFunc;
            }
            else
            {
                return null;
            }


        }


        /// <summary>
        /// Passes the element array to the matching function through defineObject before calling
        /// doFunction.
        /// </summary>
        public object executeSPBrowserCollectionFunction(string strFunctionName, ref AxWebBrowser axWebBrowser1, IHTMLElement[] objCol, params object[] allparameters)
        {
            String strTransFunctionName = "SPBrowser." + strFunctionName;
            bool bFound = false;
            object returnFunc = null;
            Plugin.Types.AvailablePlugin aPlugin = Global.Plugins.AvailablePlugins.Find((string)Global.Plugins.HashPluginType[strTransFunctionName]);
            if (aPlugin == null) return null;
            IPlugin pluginF = aPlugin.Instance;
            pluginF.defineBrowser(ref axWebBrowser1);
            foreach (ISPBrowserCollectionFunction funcF in pluginF.theSPBrowserCollectionFunctions)
            {

                if (funcF.FunctionName == strFunctionName)
                {
                    bFound = true;
                    funcF.defineObject(objCol);
                    returnFunc = funcF.doFunction(allparameters);

                }
            }

            if (bFound == true)
            {
                return returnFunc;
            }
            else
            {
                return null;
            }


        }
    }
}
