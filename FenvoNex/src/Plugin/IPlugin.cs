/*
 * Defines what a plugin supplies: descriptive text properties, an isControl flag with a
 * UserControl, and three arrays of functions added to scripts. The three function interfaces share
 * a name, signature text, comment text and a doFunction taking any number of arguments. They
 * differ in target: none for ISPBrowserFunction, one HTML element for ISPBrowserObjectFunction, an
 * element array for ISPBrowserCollectionFunction, each handed over through defineObject.
 */
using System;
using System.Windows.Forms;

namespace FenvoNex.Plugin
{
    public interface IPlugin
    {
        string Name
        {
            get;
        }

        string Description
        {
            get;
        }

        string Author
        {
            get;
        }

        string Version
        {
            get;
        }

        bool isControl
        {
            get;
        }

        UserControl MainInterface
        {
            get;
        }

        ISPBrowserFunction[] theSPBrowserFunctions
        {
            get;
        }

        ISPBrowserObjectFunction[] theSPBrowserObjectFunctions
        {
            get;
        }

        ISPBrowserCollectionFunction[] theSPBrowserCollectionFunctions
        {
            get;
        }

        /// <summary>
        /// Passed by ref, so an implementation may replace the caller's control variable, not only
        /// use the control.
        /// </summary>
        void defineBrowser(ref AxSHDocVw.AxWebBrowser axWebBrowser1);
        void Initialize();
        void Dispose();
    }

    public interface ISPBrowserCollectionFunction
    {
        void defineObject(mshtml.IHTMLElement[] objCol);

        string FunctionName
        {
            get;
        }

        string FunctionSignature
        {
            get;
        }

        string FunctionComment
        {
            get;
        }

        object doFunction(params object[] allparameters);
    }

    public interface ISPBrowserFunction
    {
        string FunctionName
        {
            get;
        }

        string FunctionSignature
        {
            get;
        }

        string FunctionComment
        {
            get;
        }

        object doFunction(params object[] allparameters);
    }

    public interface ISPBrowserObjectFunction
    {
        void defineObject(mshtml.IHTMLElement anObj);

        string FunctionName
        {
            get;
        }

        string FunctionSignature
        {
            get;
        }

        string FunctionComment
        {
            get;
        }

        object doFunction(params object[] allparameters);
    }
}
