using System;
using System.Collections.Generic;
using System.Collections;
using FenvoNex.Compiler;
using FenvoNex.Plugin;
using Global = FenvoNex.Plugin.Global;

namespace FenvoNex
{
    /// <summary>
    /// Turns parsed script lines into generated source. Its state is all static, so every instance
    /// shares one set of buffers.
    /// </summary>
    public class ScriptCompiler
    {
        private static ScriptCreator aCreator;
        private static ScriptCompiler aSingleton;
        private static string varDeclarations;
        private static Hashtable macroDeclarations;
        private static Queue scriptSourceCode;
        private static string scriptMacros;
        private static string waitingTime;
        private static Queue includeDirectives;

        public ScriptCompiler()
        {
        }


        public static ScriptCompiler Create()
        {
            if (aSingleton != null)
            {
                return aSingleton;
            }

            return null;
        }

        /// <summary>
        /// Only the first call stores the creator and sets up the buffers. Later calls ignore their
        /// argument and return the existing instance.
        /// </summary>
        public static ScriptCompiler Create(ScriptCreator creatorCaller)
        {
            if (aSingleton == null)
            {
                aCreator = creatorCaller;
                varDeclarations = creatorCaller.getVarDeclaration();
                macroDeclarations = new Hashtable();
                aSingleton = new ScriptCompiler();
                scriptSourceCode = new Queue();
                scriptMacros = "";
                includeDirectives = new Queue();
                return aSingleton;
            }
            else
                return aSingleton;
        }

        public bool setVarDeclarations(string strVarDec)
        {
            varDeclarations = strVarDec;
            return true;
        }

        /// <summary>
        /// Resets the generated code and the interval. scriptMacros is left as it is and is only
        /// emptied by compileMacro.
        /// </summary>
        public void Clear()
        {
            scriptSourceCode.Clear();
            includeDirectives.Clear();
            macroDeclarations.Clear();
            waitingTime = "";
            varDeclarations = "";
        }
        /// <summary>
        /// One row of dataArray is handled per script line. Each row dequeues exactly one script
        /// line number, so allNumbers must hold at least as many entries as there are parsed rows.
        /// </summary>
        public bool compileMacro()
        {
            scriptMacros = "";
            scriptSourceCode.Clear();
            //check for all SPBrowser commands
            Hashtable varTypes = ScriptCreator.Create().getVariableTypes();
            compiledObject aMacro;
            
            int nMacroCounter=0;
            bool successBool;
            string strTmpMacroCode;
            string strTmpSourcecode;
            string strSentBrowser = "localBrowser";
            macroDeclarations.Clear();
            int macroNumber;
            Queue allNumbers = aCreator.getScriptLinesNumbers();
            int iTotalLines = aCreator.getScriptWithoutVariables().Count;
            int nLineCounter = -1;
            int nCompilePercent;
            scriptMacros = "";
            string[,] dataArray = SourceParser.parseSource(aCreator.getScriptWithoutVariables());
            int iArrayI;
            for (iArrayI = 0; iArrayI < dataArray.GetLength(0); iArrayI++)
            {
                nLineCounter++;
                // Progress is the share of rows already handled. For example, row index 3 of 12
                // gives 100 * 3 / 12 = 25.
                nCompilePercent = System.Convert.ToInt32(100 * (1.0 * nLineCounter / iTotalLines));
                UIControler.Create().setCompileProgress(nCompilePercent);
                macroNumber = (int)allNumbers.Dequeue();
                switch (dataArray[iArrayI, 0])
                {
                    #region REGULAR CALL FUNCTION
                    case "BROWSER.F()":
                        nMacroCounter++;
                        aMacro = new compiledObject(nMacroCounter);
                        if (Global.Plugins.SPBrowserCommandList.Contains(dataArray[iArrayI, 4]))
                        {
                            // Rewrites a plugin call into a dispatcher call. For example, foo(a,b)
                            // becomes executeSPBrowserFunction("foo",a,b) and foo() becomes
                            // executeSPBrowserFunction("foo"). The text after "(", including ")",
                            // is kept as it is.
                            int i = dataArray[iArrayI, 1].IndexOf("(");
                            int j = dataArray[iArrayI, 1].LastIndexOf(")");
                            if ((i != -1) && (i != dataArray[iArrayI, 1].Length) && (j != -1) && (j > i))
                            {
                                String macroParam = dataArray[iArrayI, 1].Substring(i + 1, j - i - 1);
                                if (macroParam.Trim() != "")
                                {
                                    dataArray[iArrayI, 1] = "executeSPBrowserFunction(\"" + dataArray[iArrayI, 4] + "\","
                                    + dataArray[iArrayI, 1].Substring(i + 1);
                                }
                                else
                                {
                                    dataArray[iArrayI, 1] = "executeSPBrowserFunction(\"" + dataArray[iArrayI, 4] + "\""
                                    + dataArray[iArrayI, 1].Substring(i + 1);
                                }
                            }

                        }
                        // A line that fails to compile is skipped without emitting any source.
                        // nMacroCounter has already been incremented, so macro numbers can have
                        // gaps.
                        successBool = aMacro.compile(nMacroCounter, varDeclarations, "FenvoNex.SPBrowser", dataArray[iArrayI, 1]);

                        if (successBool == false)
                        {
                            continue;
                        }
                        //compilation of the current line was correct. we can continue
                        scriptMacros += aMacro.getMacroCode();
                        //check for changing of the senderBrowser parameter
                        if (dataArray[iArrayI, 4] == "changeCurrentBrowser")
                        {
                            // The command name equals the searched text, so the index is 0. The
                            // digit is read at position 21, right after "changeCurrentBrowser(",
                            // and only one character is taken.
                            int nBrowserIndex = dataArray[iArrayI, 4].IndexOf("changeCurrentBrowser");
                            int nBrowserNumber = System.Convert.ToInt32(dataArray[iArrayI, 1].Substring(nBrowserIndex + 21, 1));
                            // Only the numbers 0, 1 and 2 switch the browser. Any other digit
                            // leaves the current target unchanged.
                            if (nBrowserNumber == 0)
                                strSentBrowser = "localBrowser";
                            if (nBrowserNumber == 1)
                                strSentBrowser = "localBrowser2";
                            if (nBrowserNumber == 2)
                                strSentBrowser = "localBrowser3";
                        }
                        string aMacroCmdType = aCreator.getBrowserCmdType(dataArray[iArrayI, 4]);
                        strTmpSourcecode = getVarHashtable();
                        // Every command waits for the interval set by MACRO INTERVAL before it
                        // runs, except those for which getWaitBool returns false.
                        strTmpSourcecode += strSourceBlocks.getWaitingStatement(waitingTime, getWaitBool(dataArray[iArrayI, 4]));
                        if (UIControler.Create().getDebugMode())
                        {
                            strTmpSourcecode += strSourceBlocks.getDebugStatement(macroNumber);
                        }
                        strTmpMacroCode = strSourceBlocks.getMacroCallSource(nMacroCounter, strSentBrowser);
                        if (aMacroCmdType == "FenvoNex.SPBrowserObject")
                            strTmpMacroCode += "browserObject = (FenvoNex.SPBrowserObject)MacroObject;\n";
                        else
                            strTmpMacroCode += "object object" + nMacroCounter.ToString() + " = MacroObject;\n";

                        strTmpSourcecode += strSourceBlocks.getCatchStatement(strTmpMacroCode, macroNumber);
                        // Maps a macro number to its script line plus one. getCorrectedError uses
                        // this map to rewrite compiler messages. The Add throws if the same macro
                        // number is added twice.
                        macroDeclarations.Add((nMacroCounter.ToString()), (macroNumber + 1));
                        scriptSourceCode.Enqueue(strTmpSourcecode);
                        break;
                    #endregion
                    #region VARIABLE.F() (*** reservedKeyword***)
                    case "OA=BROWSER.F()":
                        nMacroCounter++;
                        aMacro = new compiledObject(nMacroCounter);
                        if (Global.Plugins.SPBrowserCommandList.Contains(dataArray[iArrayI, 4]))
                        {
                            int i = dataArray[iArrayI, 2].IndexOf("(");
                            int j = dataArray[iArrayI, 2].LastIndexOf(")");
                            if ((i != -1) && (i != dataArray[iArrayI, 2].Length) && (j != -1) && (j > i))
                            {
                                String macroParam = dataArray[iArrayI, 2].Substring(i + 1, j - i - 1);
                                if (macroParam.Trim() != "")
                                {
                                    dataArray[iArrayI, 2] = "executeSPBrowserFunction(\"" + dataArray[iArrayI, 4] + "\","
                                    + dataArray[iArrayI, 2].Substring(i + 1);
                                }
                                else
                                {
                                    dataArray[iArrayI, 2] = "executeSPBrowserFunction(\"" + dataArray[iArrayI, 4] + "\""
                                    + dataArray[iArrayI, 2].Substring(i + 1);
                                }
                            }
                        }
                        successBool = aMacro.compile(nMacroCounter, varDeclarations, "FenvoNex.SPBrowser", dataArray[iArrayI, 2]);

                        if (successBool == false)
                        {
                            continue;
                        }
                        //compilation of the current line was correct. we can continue
                        scriptMacros += aMacro.getMacroCode();
                        //check for changing of the senderBrowser parameter
                        if (dataArray[iArrayI, 4] == "changeCurrentBrowser")
                        {
                            int nBrowserIndex = dataArray[iArrayI, 4].IndexOf("changeCurrentBrowser");
                            int nBrowserNumber = System.Convert.ToInt32(dataArray[iArrayI, 2].Substring(nBrowserIndex + 21, 1));
                            if (nBrowserNumber == 0)
                                strSentBrowser = "localBrowser";
                            if (nBrowserNumber == 1)
                                strSentBrowser = "localBrowser2";
                            if (nBrowserNumber == 2)
                                strSentBrowser = "localBrowser3";
                        }
                        strTmpSourcecode = getVarHashtable();
                        strTmpSourcecode += strSourceBlocks.getWaitingStatement(waitingTime, getWaitBool(dataArray[iArrayI, 4]));
                        if (UIControler.Create().getDebugMode())
                        {
                            strTmpSourcecode += strSourceBlocks.getDebugStatement(macroNumber);
                        }
                        strTmpMacroCode = strSourceBlocks.getMacroCallSource(nMacroCounter, strSentBrowser);
                        // Casts the macro result to the declared type of the variable being
                        // assigned. The type comes from the creator's variable table.
                        strTmpMacroCode += dataArray[iArrayI, 1] + " = (" + varTypes[dataArray[iArrayI, 1]] + ")MacroObject; \n";
                        strTmpSourcecode += strSourceBlocks.getCatchStatement(strTmpMacroCode, macroNumber);
                        macroDeclarations.Add((nMacroCounter.ToString()), (macroNumber + 1));
                        scriptSourceCode.Enqueue(strTmpSourcecode);
                        break;
                    #endregion
                    #region VARIABLE.COMMAND
                    case "OA=OB.F()":

                        nMacroCounter++;
                        aMacro = new compiledObject(nMacroCounter);
                        // The declared type of the receiving variable decides whether the element
                        // dispatcher or the collection dispatcher is used. Any other type leaves
                        // the call text as it is.
                        string browserType = ScriptCreator.Create().getVariableType(dataArray[iArrayI, 2]);
                        if (Global.Plugins.SPBrowserCommandList.Contains(dataArray[iArrayI, 4]))
                        {
                            int i = dataArray[iArrayI, 3].IndexOf("(");
                            int j = dataArray[iArrayI, 3].LastIndexOf(")");
                            if ((i != -1) && (i != dataArray[iArrayI, 3].Length) && (j != -1) && (j > i))
                            {
                                String macroParam = dataArray[iArrayI, 3].Substring(i + 1, j - i - 1);
                                if (macroParam.Trim() != "")
                                {

                                    if (browserType == "FenvoNex.SPBrowserObject")
                                        dataArray[iArrayI, 3] = "executeSPBrowserObjectFunction(\"" + dataArray[iArrayI, 4] + "\","
                                     + dataArray[iArrayI, 2] + ".theBrowserObject," + dataArray[iArrayI, 3].Substring(i + 1);
                                    if (browserType == "FenvoNex.SPBrowserCollection")
                                        dataArray[iArrayI, 3] = "executeSPBrowserCollectionFunction(\"" + dataArray[iArrayI, 4] + "\","
                                     + dataArray[iArrayI, 2] + ".theBrowserObjects," + dataArray[iArrayI, 3].Substring(i + 1);

                                }
                                else
                                {
                                    if (browserType == "FenvoNex.SPBrowserObject")
                                        dataArray[iArrayI, 3] = "executeSPBrowserObjectFunction(\"" + dataArray[iArrayI, 4] + "\","
                                     + dataArray[iArrayI, 2] + ".theBrowserObject" + dataArray[iArrayI, 3].Substring(i + 1);
                                    if (browserType == "FenvoNex.SPBrowserCollection")
                                        dataArray[iArrayI, 3] = "executeSPBrowserCollectionFunction(\"" + dataArray[iArrayI, 4] + "\","
                                     + dataArray[iArrayI, 2] + ".theBrowserObjects" + dataArray[iArrayI, 3].Substring(i + 1);

                                }
                            }
                        }
                        successBool = aMacro.compile(nMacroCounter, varDeclarations, browserType, dataArray[iArrayI, 3]);
                        if (successBool == false)
                        {
                            continue;
                        }
                        //compilation of the current line was correct. we can continue
                        scriptMacros += aMacro.getMacroCode();
                        strTmpSourcecode = getVarHashtable();
                        // Calls made on a variable always wait, because getWaitBool is not
                        // consulted here.
                        strTmpSourcecode += strSourceBlocks.getWaitingStatement(waitingTime, true);
                        if (UIControler.Create().getDebugMode())
                        {
                            strTmpSourcecode += strSourceBlocks.getDebugStatement(macroNumber);
                        }
                        // The receiving variable, not the current browser, is passed as the macro
                        // target.
                        strTmpMacroCode = strSourceBlocks.getMacroCallSource(nMacroCounter, dataArray[iArrayI, 2]);
                        strTmpMacroCode += dataArray[iArrayI, 1] + " = (" + varTypes[dataArray[iArrayI, 1]] + ")MacroObject; \n";
                        strTmpSourcecode += strSourceBlocks.getCatchStatement(strTmpMacroCode, macroNumber);
                        macroDeclarations.Add((nMacroCounter.ToString()), (macroNumber + 1));
                        scriptSourceCode.Enqueue(strTmpSourcecode);
                        break;
                    #endregion
                    #region MACRO directive
                    // Directives add nothing to the generated body. A later MACRO INTERVAL
                    // replaces an earlier one for every command compiled after it.
                    case "MACRO CMD":
                        if (dataArray[iArrayI, 1] == "MACRO USING PACKAGE")
                            includeDirectives.Enqueue(dataArray[iArrayI, 2]);
                        if (dataArray[iArrayI, 1] == "MACRO INTERVAL")
                            waitingTime = dataArray[iArrayI, 2];
                        break;
                    #endregion
                    default:
                        // Lines that are not commands are copied through from column 5 unchanged.
                        scriptSourceCode.Enqueue(dataArray[iArrayI, 5]);
                        break;
                }
            }
            return true;
        }
        public string getZENMERASource()
        {
            string finalSourceCode = "";
            foreach (string strOneLine in scriptSourceCode)
            {
                finalSourceCode += strOneLine + "\n";
            }
            return finalSourceCode;
        }
        private string getVarHashtable()
        {
            return aCreator.getStrCompilerVariables();
        }
        public string getMacroSource()
        {
            return scriptMacros;
        }
        public string getIncludeDirectives()
        {
            string strFinalIncludeDirectives = "";
            foreach (string strOneDirective in includeDirectives)
            {
                strFinalIncludeDirectives += strOneDirective;
                strFinalIncludeDirectives += " \n";
            }
            return strFinalIncludeDirectives;
        }
        /// <summary>
        /// Replaces the compiler's generated-class reference with the script line number. Any
        /// failure while parsing the message returns it unchanged.
        /// </summary>
        public string getCorrectedError(string strError)
        {
            try
            {


                int nPos = strError.IndexOf("the class or namespace 'FenvoNex.evaluator");
                if (nPos != -1)
                {
                    //we found a possible error line for macro part found
                    string strPossibleMacroNumber = strError.Substring(nPos + 23 + 19);
                    strPossibleMacroNumber = strPossibleMacroNumber.Substring(0, strPossibleMacroNumber.Length - 1);
                    string strCorrectLineNumber = "" + macroDeclarations[(strPossibleMacroNumber)]; ;
                    // A number that is missing from the map gives an empty string, so the message
                    // falls back to reporting the directive number.
                    if (strCorrectLineNumber != "")
                    {
                        strError = strError.Substring(0, nPos) + " in line " + strCorrectLineNumber;
                    }
                    else
                    {
                        strError = strError.Substring(0, nPos) + " in ## directive n. " + strPossibleMacroNumber;
                    }

                }
            }
            catch (Exception)
            {
                return strError;
            }
            return strError; ;

        }

        /// <summary>
        /// Only KillPopUp runs without the interval wait. Every other command waits.
        /// </summary>
        public bool getWaitBool(string strFunctionName)
        {
            bool returnValue = true;
            if (strFunctionName == "KillPopUp")
            {
                returnValue = false;
            }
            return returnValue;
        }
    }
}
