using System.Net.Sockets;
using System;
using System.Windows;
using System.Collections.Generic;
using System.Collections;


namespace FenvoNex
{
    public class ScriptRecorder
    {


        public static Queue scriptLines; //This queue will hold the script's lines

        #region private variables
        private static int currentBrowserNumber = 0;
        private static int BOIndex = 0;

        private static ScriptRecorder anInstance;
        private string compilablePrimaryScript;

        private string primaryScriptVariables;
        #endregion
        #region Constructor



        public ScriptRecorder()
        {

        }
        #endregion

        #region Singleton Stuff
        //Singleton to guarantee that there is at least one instance of the ScriptRecorder available to all the other modules
        public static ScriptRecorder getInstance()
        {

            if (anInstance == null)
            {
                // The queue and the BO index are set up only on the first call, so later calls
                // keep the lines already recorded. Callers must get the instance before using any
                // other member, or scriptLines is still null.
                scriptLines = new Queue(); //create the script lines queue the first time around
                BOIndex = 0;//reset the BO index to 0 the first time around
                anInstance = new ScriptRecorder();
                return anInstance;
            }
            return anInstance;
        }

        #endregion

        #region interfacing methods

        //This method clears the queue if we want tp start a new script
        public void Clear()
        {
            // Fails with a null reference if getInstance has never been called, because
            // scriptLines is created only there.
            scriptLines.Clear();
            primaryScriptVariables = "";
            compilablePrimaryScript = "";
        }




        //This method returns the text file we have created
        //with each script line in a separte line.
        //Each queue item is iterated and its content added into a string
        //with a new line after each item's content is added.

        public string strGetScript()
        {
            string text = "";
            foreach (String item in scriptLines)
            {
                text = text + item + " \n";
            }
            return text;

        }
        //This method returns the queue as an array of the script lines
        public string[] getLines()
        {
            int count = scriptLines.Count;
            String[] lines = new String[count];
            for (int i = 0; i < count; i++)
            {
                // This dequeues each line, so the shared queue is empty once the array is
                // returned.
                lines[i] = (String)scriptLines.Dequeue();

            }

            return lines;
        }


        //Handles double lines
        public bool setLines(String[] lines)
        {
            // Any lines already recorded are discarded and replaced by the parsed input.
            scriptLines.Clear();
            Stack stack = new Stack();
            for (int i = 0; i < lines.Length; i++)
            {
                stack.Clear();
                int line = lines[i].Trim().IndexOf("##");

                int spacedMarker = lines[i].Trim().IndexOf("## ");

                // A line that starts with "##" but has no "## " gets a space added. Replace
                // affects every "##" on the line, not just the first.
                if (line == 0 && spacedMarker == -1)
                {
                    lines[i] = lines[i].Replace("##", "## ");
                }

                // Only a match after position 0 counts as an extra command. For example, "## a();
                // ## b();" splits at index 8, while a lone "## a();" returns 0 and is left whole.
                line = lines[i].Trim().LastIndexOf("##");
                //Key Word Flag in Double line 
                while (line > 0)
                {
                    string pushValue = lines[i].Trim().Substring(line);
                    // Commands are taken from the end of the line backwards. The stack turns them
                    // back into their written order when they are enqueued below.
                    stack.Push(pushValue);
                    lines[i] = lines[i].Trim().Substring(0, line);
                    line = lines[i].Trim().LastIndexOf("##");
                }
                //Enqueue Values
                scriptLines.Enqueue(lines[i]);
                while (stack.Count > 0)
                {
                    scriptLines.Enqueue(stack.Pop());
                }
            }
            return true;

        }
        #endregion

        /// <summary>
        /// The text as it stands inside a C# string literal, its backslashes and quotes escaped.
        /// </summary>
        private static string toLiteralText(string strText)
        {
            return strText.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        #region BROWSER SCRIPT METHODS

        public void addChangeBrowser(int browserNumber)
        {
            // The browser number is stored as well as recorded, and it is shared across all
            // instances.
            ScriptRecorder.currentBrowserNumber = browserNumber;
            string strLine = "## browser.changeCurrentBrowser(" + browserNumber + "); \n";
            scriptLines.Enqueue(strLine);
        }
        public void addGoForward()
        {
            string strLine = "## browser.Forward();   \n";
            scriptLines.Enqueue(strLine);
        }
        public void addGoBack()
        {
            string strLine = "## browser.Back();   \n";
            scriptLines.Enqueue(strLine);
        }
        public void addGoToURL(string strURL)
        {
            string strLine = "## browser.goToURL(\"" + toLiteralText(strURL) + "\");   \n";
            scriptLines.Enqueue(strLine);
        }
        public void addFillForm()
        {
            string strLine = "## browser.fillCurrentForm();   \n";
            scriptLines.Enqueue(strLine);
        }
        public void addPrintPage()
        {
            string strLine = "## browser.printCurrentPage();   \n";
            scriptLines.Enqueue(strLine);
        }
        #endregion

        #region BO SCRIPTING METHODS
        public void addSetValue(string strInputValue)
        {
            // This uses the current BOIndex, so it applies to the most recent object added by
            // addBO. If it is called before any addBO, it refers to BOobject0.
            string strBOName = "BOobject" + BOIndex;
            string strLine;
            strLine = "## bool" + BOIndex + " = " + strBOName + ".setValue(\"" + toLiteralText(strInputValue) + "\"); \n";
            scriptLines.Enqueue(strLine);
        }
        public void addRandomValue()
        {
            string strBOName = "BOobject" + BOIndex;
            string strLine;
            strLine = "## bool" + BOIndex + " = " + strBOName + ".setRandomValue(); \n";
            scriptLines.Enqueue(strLine);
        }
        public void addDoClick()
        {
            string strBOName = "BOobject" + BOIndex;
            string strLine;
            strLine = "## bool" + BOIndex + " = " + strBOName + ".doClick(); \n";
            scriptLines.Enqueue(strLine);
        }

        //This method allows the fetching of a new BO to be added to the queue
        public void addBO(string strCommand)
        {
            //A new BO has been created so the index is incremented
            BOIndex++;

            //The BO name to be used in the script, will be BOObject concatenated with
            //the value of the index
            string strBOName = "BOobject" + BOIndex;

            //The string being constructed BOobject = webBrowser1.w
            string strLine;
            // BOIndex is incremented before the name is built, so the first object is BOobject1.
            // The setValue, random and click lines that follow refer to that same index until the
            // next addBO.
            strLine = "## " + strBOName + " = " + strCommand + " \n";

            //This script line is being added to the queue
            scriptLines.Enqueue(strLine);

        }
        #endregion
        #region commercial popups toggle
        //This will enable the commercial popups
        public void enableCommercialPopUps()
        {
            // Enabling the popups records false because the script call is phrased as "kill":
            // false means the popups are not killed.
            string strLine = "## browser.KillCommercialPopUps(false);   \n";
            scriptLines.Enqueue(strLine);
        }


        //This will disable the commercial popups
        public void disableCommercialPopUps()
        {
            // Disabling the popups records true, which kills them.
            string strLine = "## browser.KillCommercialPopUps(true);   \n";
            scriptLines.Enqueue(strLine);
        }
        #endregion
    }

}
