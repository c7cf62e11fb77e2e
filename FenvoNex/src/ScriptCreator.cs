/*
 * Turns the lines typed in the command window into a generated C# class, compiles it with
 * CSharpCodeProvider and returns an instance of it, and answers command-list and tooltip queries
 * by reflecting over SPBrowser, SPBrowserObject and SPBrowserCollection and by reading the plugin
 * command lists. setVariables has to run first: it sorts the parsed lines into field declarations
 * and executable lines, records each variable's type, and builds the declaration block and the
 * rtnValues load and store snippets. strClassSourceCode then wraps that block and the source held
 * by ScriptCompiler into a complete class. The compile methods build that class in memory, as a
 * named library or as an executable on disk. Nearly all state is static, so every instance reads
 * and changes the same queues, tables and strings.
 */
using System;
using Microsoft.CSharp;
using System.IO;
using System.CodeDom.Compiler;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using FenvoNex.Plugin.Global;


namespace FenvoNex
{
    /// <summary>
    /// ScriptCreator is the class that compiles the script
    /// object, and creates a C# autoamte of everything that
    /// is written in the command window. 
    /// This class is a singleton
    /// </summary>
    public class ScriptCreator
    {
        /// <summary>
        /// Shared instance returned by Create(); it is also stored under the key "singleton" in
        /// referencedScripts.
        /// </summary>
        private static ScriptCreator aSingleton;
        /// <summary>
        /// Maps a script name to its ScriptCreator. Instances made through it still share every
        /// static field, so only compiledScript, compiledScriptFirstPass and scriptOffsetValue
        /// differ between them.
        /// </summary>
        private static Hashtable referencedScripts;
        /// <summary>
        /// Executable lines left once declaration lines are taken out, in source order; it always
        /// has exactly one entry per entry of scriptToLineNB.
        /// </summary>
        public static Queue ScriptWithoutVariables;
        /// <summary>
        /// Names of declared variables in declaration order. That order drives the generated
        /// rtnValues load and store code, and Contains checks on it keep a name from being queued
        /// twice.
        /// </summary>
        public static Queue declaredVars;
        /// <summary>
        /// Lines that reload every declared variable from rtnValues; null until setVariables first
        /// runs, then rebuilt on each run.
        /// </summary>
        public static string strSourceForMacro;
        /// <summary>
        /// Code that clears rtnValues and then adds every declared variable back under its own
        /// name.
        /// </summary>
        public static string strSourceForCompiler;
        /// <summary>
        /// Variable name to type name string, either a full reflected name such as
        /// FenvoNex.SPBrowserObject, the string "object", or the type taken from a declaration
        /// line.
        /// </summary>
        public static Hashtable variablesTypes;
        /// <summary>
        /// Field block for the generated class; after setVariables it always starts with the
        /// browserObject field.
        /// </summary>
        public static string varDeclaration;
        /// <summary>
        /// Set true by getCompiledScript and compileScriptFirstPass even when the compile reported
        /// errors, and false by Create and Clear.
        /// </summary>
        public static bool isScriptCompiled;
        /// <summary>
        /// Class part of the last source built by strClassSourceCode, without the namespace header.
        /// </summary>
        public static string strClassesSourceCode;
        private object compiledScript;
        private object compiledScriptFirstPass;
        /// <summary>
        /// Header line count minus two, computed by strClassSourceCode and passed on with each
        /// compile of that source.
        /// </summary>
        private int scriptOffsetValue;

        /// <summary>
        /// Row index in the parsed command array for each entry of ScriptWithoutVariables, so an
        /// executable line can be traced back to its place in the parsed script.
        /// </summary>
        private static Queue scriptToLineNB;

        private static CompilerParameters loParameters; // are the parameters for the compiler
        
        
        /// <summary>
        /// Touches no static state; the shared queues and tables exist only after a Create overload
        /// has run once.
        /// </summary>
        public ScriptCreator()
		{
		}
        

        /// <summary>
        /// Builds the shared state on the first call and registers this instance with
        /// ScriptCompiler; later calls return the same object and reset nothing.
        /// </summary>
        public static ScriptCreator Create()
        {
            if (aSingleton != null)
            {
                return aSingleton;
            }
            else
            {
                isScriptCompiled = false;
                aSingleton = new ScriptCreator();
                referencedScripts = new Hashtable();
                referencedScripts.Add("singleton",aSingleton);
                ScriptWithoutVariables = new Queue();
                variablesTypes = new Hashtable();
                declaredVars = new Queue();
                scriptToLineNB = new Queue();
                varDeclaration = "";
                ScriptCompiler.Create(aSingleton);
           }
            return aSingleton;
        }

        /// <summary>
        /// Returns the instance stored under strScriptName, creating and registering a new one on
        /// first use, so the name "singleton" returns the shared instance. If neither Create
        /// overload has run yet, it first builds the same shared state Create() builds. Whichever
        /// overload runs first initializes everything and the other reuses it.
        /// </summary>
        public static ScriptCreator Create(string strScriptName)
        {
            if(referencedScripts == null)
            {
                isScriptCompiled = false;
                aSingleton = new ScriptCreator();
                referencedScripts = new Hashtable();
                referencedScripts.Add("singleton",aSingleton);
                ScriptWithoutVariables = new Queue();
                variablesTypes = new Hashtable();
                declaredVars = new Queue();
                scriptToLineNB = new Queue();
                varDeclaration = "";
                ScriptCompiler.Create(aSingleton);
           }
            
            if(!referencedScripts.ContainsKey(strScriptName))
            {
                // The new named instance has its own compiledScript and offset but works on the
                // same static queues and tables as every other instance.
                ScriptCreator aReferencedScript = new ScriptCreator();
                referencedScripts.Add(strScriptName,aReferencedScript);
                return aReferencedScript;
            }
            else
            {
                ScriptCreator aStoredScript = (ScriptCreator) referencedScripts[strScriptName];
                return aStoredScript;
            }
        }

        /// <summary>
        /// Resets the shared state for every instance at once. scriptToLineNB, strSourceForMacro
        /// and strSourceForCompiler keep their contents until setVariables rebuilds them.
        /// </summary>
        public void Clear()
        {
            isScriptCompiled = false;
            ScriptWithoutVariables.Clear();
            variablesTypes.Clear();
            declaredVars.Clear();
            varDeclaration = "";
            scriptOffsetValue = 0;

        }

        //This function sets all the variables needed in
        //the ScriptCreator
        public bool setVariables(Queue originalScriptLines, ref string strErrors )
        {
            // Only the executable lines and their numbers are reset here; declaredVars and
            // variablesTypes persist, so variables from earlier runs stay declared unless Clear
            // was called.
            ScriptWithoutVariables.Clear();
            scriptToLineNB.Clear();

            string tmpNewLine;
            string strErrorLine = "";

            // Starts at -1 and is incremented at the top of each pass, so inside the loop it
            // always equals the row index i.
            int commandIndex = -1;
      
          
            tmpNewLine = "";
            //first we parse the script lines into a multi-column array, column 0 of each row holds the command pattern.
            //The other columns have the rest of the stuff that is in the script line (i.e. variables, function name, the line itself)

            string[,] arrayCommand = FenvoNex.Compiler.SourceParser.parseSource(originalScriptLines);

            for ( int i = 0; i < arrayCommand.GetLength(0) ; i++ ) 
            {
                commandIndex++;
                
                // As the cases below read it, column 1 holds the assigned variable, column 2 the
                // variable the call is made on, column 4 the called function and column 5 the
                // whole line.
                switch (arrayCommand[i,0])
                {
                    // Assignment from a browser call such as x = browser.F(). The variable becomes
                    // a field typed by F's return type, and the line itself is still queued for
                    // execution.
                    case "OA=BROWSER.F()" :
                        // A variable already declared is not declared again, but its line is
                        // still queued with its number.
                        if (!declaredVars.Contains(arrayCommand[i,1]))
                        {
                            string strRtnType;
                            // Reflection on SPBrowser is tried first; the plugin list is consulted
                            // only when no SPBrowser method has that exact name.
                            strRtnType =  getBrowserCmdType(arrayCommand[i,4]);

                            if(strRtnType != "")
                            {
                                declaredVars.Enqueue(arrayCommand[i,1]);
                                tmpNewLine = tmpNewLine + "\n public " + strRtnType + " " + arrayCommand[i,1] + ";";
                                variablesTypes.Add(arrayCommand[i,1],strRtnType);
                                ScriptWithoutVariables.Enqueue(arrayCommand[i,5]);
                                scriptToLineNB.Enqueue(commandIndex);
                            }
                            else 
                            {
                                bool isNonDotZENMERACommand = 
                                    FenvoNex.Plugin.Global.Plugins.SPBrowserCommandList.Contains(arrayCommand[i,4]);
                                if (isNonDotZENMERACommand)
                                {
                                    // Plugin commands carry their return type in
                                    // SPBrowserCommandType, keyed by command name, and that string
                                    // is used as the field type.
                                    strRtnType = (string)FenvoNex.Plugin.Global.Plugins.SPBrowserCommandType[arrayCommand[i,4]];
                                    declaredVars.Enqueue(arrayCommand[i,1]);
                                    tmpNewLine = tmpNewLine + "\n public " + strRtnType + " " + arrayCommand[i,1] + ";";
                                    variablesTypes.Add(arrayCommand[i,1],strRtnType);
                                    ScriptWithoutVariables.Enqueue(arrayCommand[i,5]);
                                    scriptToLineNB.Enqueue(commandIndex);
                                }
                            }
                            // Still empty means neither SPBrowser nor the plugins know the
                            // function. The line is reported, and it is neither declared nor
                            // queued for execution.
                            if(strRtnType == "")
                            {
                                strErrorLine = "Could not identify the function " + arrayCommand[i,4];
                                strErrorLine += "in line: \n";
                                strErrorLine = strErrorLine + arrayCommand[i,5] + "\n";
                                strErrors = strErrors + strErrorLine;
                                // The message is appended to whatever strErrors already holds and
                                // also sent to the UI error display, so one call can collect
                                // errors from many lines.
                                UIControler.Create().setMacroErrors(strErrorLine);
                            }
                       
                        }
                        else
                        {
                            ScriptWithoutVariables.Enqueue(arrayCommand[i,5]);
                            scriptToLineNB.Enqueue(commandIndex);
                        }
                        break;

                    // Assignment from a call on another variable, such as y = x.F(). When x
                    // already has a recorded type, F is looked up on the class that matches that
                    // type.
                    case "OA=OB.F()" :   
                        if (!declaredVars.Contains(arrayCommand[i,1]))
                        {
                            string strRtnType="";
                           
                            string strObjectType = "";
                            
                            if( variablesTypes.Contains(arrayCommand[i,2]) )
                            {
                                // Only the exact type name FenvoNex.SPBrowserObject selects
                                // SPBrowserObject; any other recorded type, not just the
                                // collection type, is looked up on SPBrowserCollection.
                                if( (string)variablesTypes[arrayCommand[i,2]] == "FenvoNex.SPBrowserObject" )
                                {
                                    strRtnType = getBOCmdType(arrayCommand[i,4]);
                                    // The plugin list matters only when reflection finds nothing;
                                    // it decides whether the variable is still declared, with the
                                    // type object.
                                    bool isSPBrowserObjectCommand = FenvoNex.Plugin.Global.Plugins.SPBrowserObjectCommandList.Contains(arrayCommand[i,4]);
                                    if(isSPBrowserObjectCommand)
                                    {
                                        strObjectType = "SPBrowserObject";
                                    }
                                }
                                else
                                {
                                    strRtnType = getBrowserCollectionCmdType(arrayCommand[i,4]);
                                    bool isSPBrowserCollectionCommand = FenvoNex.Plugin.Global.Plugins.SPBrowserCollectionCommandList.Contains(arrayCommand[i,4]);
                                    if(isSPBrowserCollectionCommand)
                                    {
                                        strObjectType = "SPBrowserCollection";
                                    }

                                }

                                if(strRtnType != "")
                                {
                                    declaredVars.Enqueue(arrayCommand[i,1]);
                                    tmpNewLine = tmpNewLine + "\n public " + strRtnType + " " + arrayCommand[i,1] + ";";
                                    variablesTypes.Add(arrayCommand[i,1],strRtnType);
                                    ScriptWithoutVariables.Enqueue(arrayCommand[i,5]);
                                    scriptToLineNB.Enqueue(commandIndex);
                                }
                                else 
                                {
                                    // Plugin commands on these two classes have no recorded return
                                    // type, so the variable is declared as object and later
                                    // reloaded with an (object) cast.
                                    switch(strObjectType)
                                    {
                                        case "SPBrowserObject" :
                                            declaredVars.Enqueue(arrayCommand[i,1]);
                                            tmpNewLine = tmpNewLine + "\n public " + "object " + arrayCommand[i,1] + ";";
                                            variablesTypes.Add(arrayCommand[i,1],"object");
                                            ScriptWithoutVariables.Enqueue(arrayCommand[i,5]);
                                            scriptToLineNB.Enqueue(commandIndex);
                                            break;
                                        case "SPBrowserCollection" :
                                            declaredVars.Enqueue(arrayCommand[i,1]);
                                            tmpNewLine = tmpNewLine + "\n public " + "object " + arrayCommand[i,1] + ";";
                                            variablesTypes.Add(arrayCommand[i,1],"object");
                                            ScriptWithoutVariables.Enqueue(arrayCommand[i,5]);
                                            scriptToLineNB.Enqueue(commandIndex);
                                            break;
                                        // The function is unknown to both the class and the
                                        // plugins, so the line is reported and neither declared
                                        // nor executed.
                                        default:
                                            strErrorLine = "Could not identify the function " + arrayCommand[i,4];
                                            strErrorLine += "in line: \n";
                                            strErrorLine = strErrorLine + arrayCommand[i,5] + "\n";
                                            strErrors = strErrors + strErrorLine;
                                            UIControler.Create().setMacroErrors(strErrorLine);
                                            break;
                                    }
                                     
                                }
                            }
                            else
                            {
                                // x has no recorded type, so the line is tested as a declaration.
                                // A line that is not a macro command and that
                                // isCommand_VariableDeclaration accepts goes into the field block,
                                // with the out values giving its type and name; any other line is
                                // executed.
                                bool bObjectDeclaration = false;
                                string strObjectVarName = "";
                                string strObjectVarType = "";
                                if(!FenvoNex.Compiler.SourceParser.isMacroCommand(arrayCommand[i,5]) && stringCommands.isCommand_VariableDeclaration(arrayCommand[i,5],out  strObjectVarType, out strObjectVarName))
                                {
                                    // The line is copied verbatim after "public", so an accepted
                                    // line such as int n = 5; becomes the field public int n = 5;
                                    // in the generated class.
                                    tmpNewLine = tmpNewLine + "\n public " + arrayCommand[i,5].Trim() + "\n" ;
                                    if (!declaredVars.Contains(strObjectVarName)) declaredVars.Enqueue(strObjectVarName);
                                    // Assigning through the indexer rather than Add means a
                                    // redeclared name replaces its recorded type instead of
                                    // failing on a duplicate key.
                                    variablesTypes[strObjectVarName] = strObjectVarType;
                                    bObjectDeclaration = true;

                                }
                                if (!bObjectDeclaration)
                                {
                                    ScriptWithoutVariables.Enqueue(arrayCommand[i,5]);
                                    scriptToLineNB.Enqueue(commandIndex);
                                }
                            }
                        }
                        else
                        {
                            ScriptWithoutVariables.Enqueue(arrayCommand[i,5]);
                            scriptToLineNB.Enqueue(commandIndex);
                        }
                        break;
                    // Any other pattern gets the same declaration test: accepted declarations
                    // become fields, and every other line is queued for execution along with its
                    // row index.
                    default :
                        bool bDeclaration = false;
                        string strVarName = "";
                        string strVarType = "";
                        if(!FenvoNex.Compiler.SourceParser.isMacroCommand(arrayCommand[i,5]) && stringCommands.isCommand_VariableDeclaration(arrayCommand[i,5],out  strVarType, out strVarName))
                        {
                            tmpNewLine = tmpNewLine + "\n public " + arrayCommand[i,5].Trim() + "\n" ;
                            if (!declaredVars.Contains(strVarName)) declaredVars.Enqueue(strVarName);
                            variablesTypes[strVarName] = strVarType;
                            bDeclaration = true;

                        }
                        if (!bDeclaration)
                        {
                            ScriptWithoutVariables.Enqueue(arrayCommand[i,5]);
                            scriptToLineNB.Enqueue(commandIndex);
                        }
                        break;
                } // end switch
            } //end For
            
            // browserObject is declared first on every run, ahead of the fields collected above,
            // which each begin on a new line.
            varDeclaration = "public FenvoNex.SPBrowserObject browserObject;\n" + tmpNewLine;
            
            // Hands the block to ScriptCompiler as well as keeping it in varDeclaration.
            ScriptCompiler.Create().setVarDeclarations(varDeclaration);
            
            strSourceForMacro = "";
            foreach( string strVarDecl in declaredVars )
            {
                // Each declared variable is reloaded from the rtnValues table with a cast to its
                // recorded type, e.g. "   x = (FenvoNex.SPBrowserObject)rtnValues["x"];".
                strSourceForMacro = strSourceForMacro + "   " + strVarDecl + " = (" + (string) variablesTypes[strVarDecl] + ")rtnValues[\"" + strVarDecl + "\"];";
                strSourceForMacro = strSourceForMacro + "\n";
            }
            
            //this (strSourceForCompiler) String Of variable 
            //needs to be updated because subscripts might have changed a value.

            strSourceForCompiler = ""; 
            // Each declared variable is stored back under its own name; for a variable x this adds
            // the line rtnValues.Add("x",x);.
            strSourceForCompiler = "rtnValues.Clear();";
            foreach( string strVarDecl in declaredVars )
            {
                strSourceForCompiler = strSourceForCompiler + "rtnValues.Add(\"" + strVarDecl + "\"," + strVarDecl + ");\n";
            }
            // Always returns true; unknown functions are reported only through strErrors and the
            // UI.
            return true;
        }

        //compile the macros
        public bool compileMacros()
        {
            // Delegates entirely to ScriptCompiler and always reports success.
            ScriptCompiler.Create().compileMacro();
            return true;
        }


        //creates a C# class out of all the commands executed in the command window.
        public string strClassSourceCode()
        {
            string strClassSourceCode;
            // The order is fixed: namespace header, class header holding the field block, the
            // source held by ScriptCompiler, a waiting statement, the class ending and a last
            // closing brace.
            strClassSourceCode = strSourceBlocks.getHeaderNameSpace(ScriptCompiler.Create().getIncludeDirectives());
            strClassesSourceCode = strSourceBlocks.getHeadersClasses( varDeclaration ) ;
            
          
            // The offset is the line count of everything before the script body minus two; if
            // countLines returns 20 here, scriptOffsetValue becomes 18.
            scriptOffsetValue = stringCommands.countLines(strClassSourceCode + strClassesSourceCode) - 2;

            // strClassesSourceCode is set as a side effect and keeps only the class part, without
            // the namespace header.
            strClassesSourceCode  += ScriptCompiler.Create().getZENMERASource();
            strClassesSourceCode  += strSourceBlocks.getWaitingStatement("1500",true);
            strClassesSourceCode += strSourceBlocks.getEnderClasses();

            strClassSourceCode  += strClassesSourceCode;
            
            strClassSourceCode += "}";
          

            return strClassSourceCode;
        }

        /// <summary>
        /// Builds the same class text as strClassSourceCode but without the namespace header and
        /// the last brace, and changes neither scriptOffsetValue nor strClassesSourceCode.
        /// </summary>
        public string getInnerClassSource()
        {
            string strClassSourceCode;
            strClassSourceCode = strSourceBlocks.getHeadersClasses( varDeclaration ) ;
            strClassSourceCode += ScriptCompiler.Create().getZENMERASource();
            strClassSourceCode  += strSourceBlocks.getWaitingStatement("1500",true);
            strClassSourceCode += strSourceBlocks.getEnderClasses();
            return strClassSourceCode;
        }

        // gets the compiled script, basically the script object 
        // ready to be used.
        public object getCompiledScript(ref string strErrors)
        {

            string strCompileErrors ="";

            // The source is rebuilt on every call, so it reflects the latest setVariables run and
            // ScriptCompiler state. The result is null when compiling or instantiating fails.
            compiledScript = compileObject(strClassSourceCode(),
                                            "compiledScript",
                                            ref strCompileErrors ,
                                            scriptOffsetValue );
            
            
            UIControler.Create().setScriptErrors(strCompileErrors);
            // Marked compiled even when errors came back, so callers have to check strErrors or
            // the null result.
            isScriptCompiled = true;
            strErrors = strCompileErrors;

            return compiledScript;

        }


        /// <summary>
        /// Compiles the caller's source only to collect C# errors; nothing is loaded and no object
        /// is kept.
        /// </summary>
        public void compileScriptFirstPass(string strSourceFirstPass, ref string strErrors)
        {
            string strCompileErrors ="";
           
            updateCompileParameters(false,"");
            // The offset is 19 plus the number of pieces the field block splits into. With two
            // fields taken from browser calls, the block splits into 4 pieces, giving 23.
            int calculatedOffset = 19 + getVarDeclaration().Split('\n').Length;
            //since we are not loading this code at all, 
            //we don't really need to create the object
            internalCompileNoLoad(strSourceFirstPass,
                                  "",
                                   ref strCompileErrors ,
                                   calculatedOffset );
            UIControler.Create().setScriptErrors(strCompileErrors);
            isScriptCompiled = true;
            strErrors = strCompileErrors;
        }

        /// <summary>
        /// Builds the same source as getCompiledScript but asks for a library named after
        /// strDllReference. The object created is not kept, and neither isScriptCompiled nor the UI
        /// is touched.
        /// </summary>
        public void createAutomateDLL(string strDllReference, ref string strErrors)
        {
            string strCompileErrors ="";
            compileAutomate(strClassSourceCode(),
                strDllReference,
                "compiledScript",
                ref strCompileErrors ,
                scriptOffsetValue );
            strErrors = strCompileErrors;

            }


        public bool isCompiled()
        {
            return isScriptCompiled;
        }


        public string getVarDeclaration()
        {
            return varDeclaration;
        }

        /// <summary>
        /// Returns the shared queue itself, so a caller that dequeues from it also empties the
        /// creator's executable lines.
        /// </summary>
        public Queue getScriptWithoutVariables()
        {
            return ScriptWithoutVariables;
        }

        /// <summary>
        /// Returns null until setVariables has run once.
        /// </summary>
        public string getStrMacroVariables()
        {
            return strSourceForMacro;
        }
        public string getStrCompilerVariables()
        {
            return strSourceForCompiler;
        }

        /// <summary>
        /// Parallel to getScriptWithoutVariables: the nth entry is the row index of the nth
        /// executable line.
        /// </summary>
        public Queue getScriptLinesNumbers()
        {
            return scriptToLineNB;
        }

        public Hashtable getVariableTypes()
        {
            return variablesTypes;
        }
        
        
        /// <summary>
        /// Get a list of DotZENMERA commands depending on a type.  Types
        /// are defined as mSPBrowser, mSPBrowserObject, and mSPBrowserCollection.
        /// If the word entered iss browser, the getCommands() is used with the parameter
        /// SPBrowser, if getCommands(word) is in the reference hashTable a call is made to getCommands with
        /// the params mSPBrowserObject or mSPBrowserCollection.
        /// </summary>
        /// <param name="strWord"></param>
        /// <returns></returns>
        public Queue getCommandList(string strWord)
        {
          
            // The word browser matches in any letter case, while a variable name has to match
            // exactly. Unknown words, and variables of any other type such as object, give an
            // empty queue.
            Queue aCommandList = new Queue();
            if(strWord.ToLower() == "browser")
            {
                return getCommands("SPBrowser");
            }
            else if(variablesTypes[strWord] != null)
            {
                if((string)variablesTypes[strWord] == "FenvoNex.SPBrowserObject")
                {
                    return getCommands("SPBrowserObject");
                }
                else if((string)variablesTypes[strWord] == "FenvoNex.SPBrowserCollection")
                {
                    return getCommands("SPBrowserCollection");
                }
            }
            return aCommandList;

        }
        /// <summary>
        /// Gets the Variable type of a word passed into this routine. 
        /// </summary>
        /// <param name="strWord">Variable Name to check against.</param>
        /// <returns>Returns the type if found else empty</returns>
        public string getVariableType(string strWord)
        {
            if(variablesTypes[strWord] != null)
            {
                return (string)variablesTypes[strWord];
            }
            else
            {
                return "";
            }
        }


        /// <summary>
        /// The tooltip routine.  If a variable name in the command window is moused over
        /// a tooltip will be displayed depending on its type.
        /// </summary>
        /// <param name="strWord">The variable to check against.</param>
        /// <returns>A queue of all the possible methods and signatures.</returns>
        public Queue getCommentList(string strWord)
        {
          
            // Same dispatch as getCommandList, returning tooltip text in place of command names.
            Queue aCommandList = new Queue();
            if(strWord.ToLower() == "browser")
            {
                return getComments("SPBrowser");
            }
            else if(variablesTypes[strWord] != null)
            {
                if((string)variablesTypes[strWord] == "FenvoNex.SPBrowserObject")
                {
                    return getComments("SPBrowserObject");
                }
                else if((string)variablesTypes[strWord] == "FenvoNex.SPBrowserCollection")
                {
                    return getComments("SPBrowserCollection");
                }
            }
            return aCommandList;
        }

        /// <summary>
        /// The routine used to get all native dotZENMERA commands along with 
        /// non-native commands that have been added to the Plugins method hashTable.
        /// This routine is called from the intellisense control to populate
        /// the split forms based on the type of variable passed in.
        /// </summary>
        /// <param name="strType">mSPBrowser, SPBrowserObject, or SPBrowserCollection</param>
        /// <returns>a Queue of all the commands that can be represented.</returns>
        public Queue getCommands(string strType)
        {
            Queue aPublicCommandQueue = new Queue();
            // A type name not listed here falls back to SPBrowser's methods but adds no plugin
            // commands, because the switch below leaves the plugin array empty.
            System.Type aType = typeof(SPBrowser);
            if(strType == "SPBrowser") aType = typeof(SPBrowser);
            if(strType == "SPBrowserObject") aType = typeof(SPBrowserObject);
            if(strType == "SPBrowserCollection") aType = typeof(SPBrowserCollection); 
 
            // Only public instance methods declared on the class itself are listed, not inherited
            // ones. Each overload is its own entry, so a name can appear more than once.
            MethodInfo[] aMethodSPBrowser = aType.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public);
            
            int iAddedCommandsCount = 0;
            object[] arrayOfCommandsFromPlugins = new object[0];
            switch(strType)
            {
                case "SPBrowser":
                    arrayOfCommandsFromPlugins = new object[Plugins.SPBrowserCommandList.Count];
                    iAddedCommandsCount = Plugins.SPBrowserCommandList.Count;
                    Plugins.SPBrowserCommandList.CopyTo(arrayOfCommandsFromPlugins,0);
                    break;
                case "SPBrowserObject":
                    arrayOfCommandsFromPlugins = new object[Plugins.SPBrowserObjectCommandList.Count];
                    iAddedCommandsCount = Plugins.SPBrowserObjectCommandList.Count;
                    Plugins.SPBrowserObjectCommandList.CopyTo(arrayOfCommandsFromPlugins,0);
                    break;
                case "SPBrowserCollection":
                    arrayOfCommandsFromPlugins = new object[Plugins.SPBrowserCollectionCommandList.Count];
                    iAddedCommandsCount = Plugins.SPBrowserCollectionCommandList.Count;
                    Plugins.SPBrowserCollectionCommandList.CopyTo(arrayOfCommandsFromPlugins,0);
                    break;
            }

            string[] arrayCommand = new string[aMethodSPBrowser.Length + iAddedCommandsCount];
            for ( int i = 0; i < aMethodSPBrowser.Length; i++) 
            {
                MethodInfo itemCommand = aMethodSPBrowser[i];
                string strBOMethod = "";
                // Attributes are matched by full type name; if several match, the last one read
                // wins.
                object[] attributes = itemCommand.GetCustomAttributes(false);
                foreach(System.Attribute anAttribute in attributes)
                {
                    if(anAttribute.GetType().ToString() == "FenvoNex.BMethod")
                    {
                        BMethod aBMethod = (BMethod)anAttribute;
                        strBOMethod = aBMethod.Comment;
                    }

                }
                // Hidden methods keep their slot as the marker NOT PUBLIC, which is sorted along
                // with the names and filtered out below.
                if (strBOMethod == "NOT PUBLIC")
                {
                    arrayCommand[i] = "NOT PUBLIC";
                }
                else
                {
                    arrayCommand[i] = itemCommand.Name;
                }	
            }

            // Plugin command names fill the slots after the reflected methods.
            for (int i = aMethodSPBrowser.Length; i < aMethodSPBrowser.Length + iAddedCommandsCount; i++)
            {
                arrayCommand[i] = (string)arrayOfCommandsFromPlugins[i - aMethodSPBrowser.Length];
            }

            // After the default string sort, reflected and plugin commands come out interleaved in
            // alphabetical order.
            Array.Sort(arrayCommand);
            for (int i = 0; i < arrayCommand.Length ; i++)
            {
                if(arrayCommand[i] != "NOT PUBLIC")
                {
                    aPublicCommandQueue.Enqueue(arrayCommand[i]);
                }
            }
            return aPublicCommandQueue;
        }
        
        /// <summary>
        /// Routine for showing a tooltip when a word is right clicked in the 
        /// command window directly.
        /// </summary>
        /// <param name="strType">mSPBrowser, SPBrowserObject, or SPBrowserCollection</param>
        /// <returns>A Queue of the comments and signatures</returns>
        public Queue getComments(string strType)
        {
            string strBOMethodSignature, strBOMethodComment;
            Queue Comments = new Queue();
            Hashtable tmpCommentHash = new Hashtable();
            System.Type IBrowserType = typeof(SPBrowser);
            if(strType == "SPBrowser") IBrowserType = typeof(SPBrowser);
            if(strType == "SPBrowserObject") IBrowserType = typeof(SPBrowserObject);
            if(strType == "SPBrowserCollection") IBrowserType = typeof(SPBrowserCollection); 
 
            MethodInfo[] Methods = IBrowserType.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public);
            int iAddedCommandsCount = 0;
            object[] commandsListFromPlugin = new object[0];
            object[] commentsListFromPlugin = new object[0];
            // Plugin comments are paired with plugin commands by position, so each comment list
            // must be at least as long as its command list.
            switch(strType)
            {
                case "SPBrowser":
                    commentsListFromPlugin = new object[Plugins.SPBrowserCommentList.Count];
                    commandsListFromPlugin = new object[Plugins.SPBrowserCommandList.Count];
                    iAddedCommandsCount = Plugins.SPBrowserCommandList.Count;
                    Plugins.SPBrowserCommentList.CopyTo(commentsListFromPlugin,0);
                    Plugins.SPBrowserCommandList.CopyTo(commandsListFromPlugin,0);
                    break;
                case "SPBrowserObject":
                    commentsListFromPlugin = new object[Plugins.SPBrowserObjectCommentList.Count];
                    commandsListFromPlugin = new object[Plugins.SPBrowserObjectCommandList.Count];
                    iAddedCommandsCount = Plugins.SPBrowserObjectCommandList.Count;
                    Plugins.SPBrowserObjectCommentList.CopyTo(commentsListFromPlugin,0);
                    Plugins.SPBrowserObjectCommandList.CopyTo(commandsListFromPlugin,0);
                    break;
                case "SPBrowserCollection":
                    commentsListFromPlugin = new object[Plugins.SPBrowserCollectionCommentList.Count];
                    commandsListFromPlugin = new object[Plugins.SPBrowserCollectionCommandList.Count];
                    iAddedCommandsCount = Plugins.SPBrowserCollectionCommandList.Count;
                    Plugins.SPBrowserCollectionCommentList.CopyTo(commentsListFromPlugin,0);
                    Plugins.SPBrowserCollectionCommandList.CopyTo(commandsListFromPlugin,0);
                    break;
            }


            string[] CommandArray = new string[Methods.Length + iAddedCommandsCount];
            string tmpCommentStr = "";
            for ( int i = 0; i < Methods.Length; i++) 
            {
                MethodInfo Command = Methods[i];
                strBOMethodSignature = "";
                strBOMethodComment = "";
                object[] attributes = Command.GetCustomAttributes(false);
                
                CommandArray[i] = Command.Name;

                foreach(System.Attribute anAttribute in attributes)
                {
                    if(anAttribute.GetType().ToString() == "FenvoNex.BSignature")
                    {
                        BSignature aBSignature = (BSignature)anAttribute;
                        strBOMethodSignature = aBSignature.Signature;
                    }
                    if(anAttribute.GetType().ToString() == "FenvoNex.BMethod")
                    {
                        BMethod aBMethod = (BMethod)anAttribute;
                        strBOMethodComment = aBMethod.Comment;
                    }
                    
                }
                // Tooltip text is the signature, a newline, then the comment; a method with
                // neither attribute still gets a lone newline and is shown.
                tmpCommentStr = strBOMethodSignature + "\n" + strBOMethodComment;
                
                if(strBOMethodComment != "NOT PUBLIC")
                {
                    tmpCommentHash.Add( Command.Name, tmpCommentStr );
                } else
                {
                    // Hidden methods map to an empty string, which the output loop skips.
                    tmpCommentHash.Add( Command.Name, "" );
                }
                    
            }

            for (int i = Methods.Length; i < Methods.Length + iAddedCommandsCount; i++)
            {
                CommandArray[i] = (string)commandsListFromPlugin[i - Methods.Length];
                tmpCommentHash.Add( CommandArray[i],(string)commentsListFromPlugin[i - Methods.Length] );
            }
            
            // After sorting, each name's text is looked up again, so tooltips come out in
            // alphabetical command order.
            Array.Sort(CommandArray);
            for (int i = 0; i < CommandArray.Length ; i++)
            {
                tmpCommentStr = (string) tmpCommentHash[CommandArray[i]];
                // Empty text, whether from hidden methods or empty plugin comments, is left out.
                if(tmpCommentStr != "") Comments.Enqueue(tmpCommentStr);
            }
            return Comments;
        }
        /// <summary>
        /// Gets the return type of a SPBrowserCollection command,
        /// or an empty string if the command is not found.
        /// </summary>
        /// <param name="strCmd">The command name.</param>
        /// <returns>The return type name.</returns>
        public string getBrowserCollectionCmdType(string strCmd)
        {
            System.Type BrowserCollectionType = typeof(SPBrowserCollection);
            MethodInfo[] Methods = BrowserCollectionType.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public);

            for ( int i = 0; i < Methods.Length; i++) 
            {
                MethodInfo Command = Methods[i];
                if(strCmd == Command.Name) 
                { 
                    // Returns the full type name, e.g. "FenvoNex.SPBrowserObject", which is the
                    // form compared against in setVariables and getCommandList.
                    return Command.ReturnType.ToString(); 
                }
            }
            return "";
        }

        /// <summary>
        /// Same lookup on SPBrowserObject: the first declared public instance method with that
        /// exact, case-sensitive name gives the full name of its return type; no match gives an
        /// empty string.
        /// </summary>
        public string getBOCmdType(string strCmd)
        {
            System.Type SPBrowserObjectType = typeof(SPBrowserObject);
            MethodInfo[] Methods = SPBrowserObjectType.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public);

            for ( int i = 0; i < Methods.Length; i++) 
            {
                MethodInfo Command = Methods[i];
                if(strCmd == Command.Name) 
                { 
                    return Command.ReturnType.ToString(); 
                }
            }
            return "";
        }

        /// <summary>
        /// Same lookup on SPBrowser, used for assignments from browser calls.
        /// </summary>
        public string getBrowserCmdType(string strCmd)
        {
            System.Type BrowserType = typeof(SPBrowser);
            MethodInfo[] Methods = BrowserType.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public);

            for ( int i = 0; i < Methods.Length; i++) 
            {
                MethodInfo Command = Methods[i];
                if(strCmd == Command.Name) 
                { 
                    return Command.ReturnType.ToString(); 
                }
            }
            return "";
        }

        /// <summary>
        /// Builds fresh parameters on every call, dropping earlier output and executable settings.
        /// With isExecutable, an output library named ZENMERA plus strDllName plus .dll is
        /// requested, so Foo gives ZENMERAFoo.dll.
        /// </summary>
        private void updateCompileParameters (bool isExecutable, string strDllName)
        {
            loParameters = new CompilerParameters();
            loParameters.GenerateInMemory = true;
            loParameters.GenerateExecutable = false;
            if(isExecutable) { loParameters.OutputAssembly = "ZENMERA" + strDllName + ".dll"; } 

            // Each assembly loaded in the current domain whose file path ends in .exe or .dll
            // becomes a reference, so the generated code can use the application's own types.
            foreach( Assembly anAssembly in AppDomain.CurrentDomain.GetAssemblies() )
            {
                try
                {
                    // An assembly without a usable path is skipped by the empty catch, whether
                    // reading Location throws or Location is empty, as for one compiled in memory,
                    // which makes Substring throw.
                    string coreFilename = anAssembly.Location;
                    if( coreFilename.Substring(coreFilename.Length-4,4).Equals(".exe"))
                    {
                        loParameters.ReferencedAssemblies.Add( anAssembly.Location );
                    }
                    if( coreFilename.Substring(coreFilename.Length-4,4).Equals(".dll"))
                    {
                        loParameters.ReferencedAssemblies.Add( anAssembly.Location );
                    }
                }catch(Exception){}

                
            }
           
        }

        /// <summary>
        /// Switches the current parameters to write an executable to disk, building them first only
        /// if none exist, so references from the last update are kept.
        /// </summary>
        private void updateCompileExecutable(string strExeName)
        {
				if(loParameters == null)
				{
						updateCompileParameters(false, "");
				}
					
          loParameters.GenerateInMemory = false;
          loParameters.GenerateExecutable = true;

          string rootDir = AppDomain.CurrentDomain.BaseDirectory;

          // Warning level 0 keeps warnings out of the compiler results.
          loParameters.WarningLevel = 0;
          // Only the part after the last backslash is kept, so "a\b\c" becomes "c" and the
          // executable is written to the application base directory.
          int iLastSlash = strExeName.LastIndexOf("\\");
          if(iLastSlash != -1 )
          {
              // A trailing backslash, as in a\, leaves the name whole, because nothing follows it.
              if((iLastSlash + 1) < strExeName.Length)
              {
                  strExeName = strExeName.Substring(iLastSlash + 1);
              }
          }
          loParameters.OutputAssembly = rootDir + strExeName + ".exe" ;

        }
        
        //compile method used to compile the object that 
        //is going to get fired and executed by LaunchRunMode()
        //in ScriptInstance.cs (namespace FenvoNex).
        public object compileObject(string strSource, string strObjectName, ref string strCompileErrors, int offset)
        {

            // Clears earlier errors, rebuilds in-memory library parameters, then compiles and
            // instantiates the class.
            strCompileErrors = "";
            updateCompileParameters(false,"");
            return internalCompile(strSource, strObjectName, ref strCompileErrors, offset);
        }

        public object compileAutomate(string strSource, string strDllReference, string strObjectName, ref string strCompileErrors, int offset)
        {

            strCompileErrors = "";
            // Same as compileObject except that the parameters name an output library after
            // strDllReference.
            updateCompileParameters(true,strDllReference);
            
            return internalCompile(strSource, strObjectName, ref strCompileErrors, offset);
        }

        public void createAutomateExe(string strSource, string strExeName)
        {

            string strCompileErrors = "";
            // Cuts the name at the first .txt in any letter case and drops everything after it, so
            // Run.TXT and Run.txt.old both give Run.
            int iTextIndex = strExeName.ToLower().IndexOf(".txt");
            if(iTextIndex != -1)
            {
                strExeName = strExeName.Substring(0,iTextIndex); 
            }

            updateCompileExecutable(strExeName);

            ICodeCompiler comp;
            CSharpCodeProvider codeProvider = new CSharpCodeProvider();
            comp = codeProvider.CreateCompiler();

            // Compiled with the executable parameters. The errors show raw line numbers with no
            // offset and are sent to the UI, not returned.
            CompilerResults cr = comp.CompileAssemblyFromSource(loParameters,strSource);
            if (cr.Errors.HasErrors) 
            {
                for (int x = 0; x < cr.Errors.Count; x++) 
                {
                    int lineNumber = cr.Errors[x].Line;
                    // This heading is repeated before every error.
                    strCompileErrors += "Errors while creating automate: \n";
                    strCompileErrors = strCompileErrors +  "Line Number: " + lineNumber.ToString() + "\n";
                    strCompileErrors = strCompileErrors +  "Error Description: " + cr.Errors[x].ErrorText ;
                    strCompileErrors += "\n";
                   
                }
                UIControler.Create().setScriptErrors(strCompileErrors);
            }
        }
        
        //loads the library that gets created by CSharpCodeProvider in memory
        //and then creates an object out of it.
        private object internalCompile(string strSource, string strObjectName,  ref string strCompileErrors, int offset)
        {
            ICodeCompiler comp;
            CSharpCodeProvider codeProvider = new CSharpCodeProvider();
            comp = codeProvider.CreateCompiler();

            // Uses whatever loParameters was set last, so the calling method has to update the
            // parameters first.
            CompilerResults cr = comp.CompileAssemblyFromSource(loParameters,strSource);
            if (cr.Errors.HasErrors) 
            {
                for (int x = 0; x < cr.Errors.Count; x++) 
                {
                  
                    // Each error gets a banner that labels it as a macro directive error, followed
                    // by text rewritten by getCorrectedError.
                    strCompileErrors = strCompileErrors +  "------------------------------------------------------------------------";
                    strCompileErrors = strCompileErrors +  "------------------------------------------------------------------------\n";
                    strCompileErrors = strCompileErrors +  "Error in the ZENMERA macro directives (## commands)\n";
                    strCompileErrors = strCompileErrors +  "------------------------------------------------------------------------";
                    strCompileErrors = strCompileErrors +  "------------------------------------------------------------------------\n";
                    // This compiler names a command's evaluator class in the error's file, not in its
                    // text: getCorrectedError reads it from the text's end.
                    string strErrorText = cr.Errors[x].ErrorText;
                    string strErrorFile = Path.GetFileName("" + cr.Errors[x].FileName);
                    if (strErrorFile.StartsWith("FenvoNex.evaluator"))
                        strErrorText += "the class or namespace '" + strErrorFile + "'";
                    strCompileErrors = strCompileErrors + "Error Description: " + 
                        ScriptCompiler.Create().getCorrectedError( strErrorText );
                    strCompileErrors = strCompileErrors + "\n";
                    strCompileErrors = strCompileErrors + "\n";
                        
                    
                   
                }
                // Any compile error means no assembly is loaded and null is returned.
                return null;

            }	
					 
            // Get an instance of the newly compiled assembly
            Assembly asm = cr.CompiledAssembly;
           
            // CompiledAssembly above loads the built assembly; CreateInstance then finds the type
            // by full name and calls its public parameterless constructor.
            object compiledObject;

            // The generated class must live in the FenvoNex namespace under the given name; a
            // missing type yields null and a load error message.
            compiledObject = asm.CreateInstance("FenvoNex." + strObjectName);
            if (compiledObject == null) 
            {
                // Replaces strCompileErrors instead of appending, since the compile itself
                // produced no errors.
                strCompileErrors = "Error loading command in memory.";
                return null;
            }
            return compiledObject;
        }

        /// <summary>
        /// Compiles only to report C# errors. Errors on the offset line or earlier are dropped, and
        /// later ones are renumbered relative to the offset.
        /// </summary>
        private void internalCompileNoLoad(string strSource, string strObjectName, ref string strCompileErrors, int offset)
        {
            
            ICodeCompiler comp;
            CSharpCodeProvider codeProvider = new CSharpCodeProvider();
            comp = codeProvider.CreateCompiler();
            CompilerResults cr = comp.CompileAssemblyFromSource(loParameters,strSource);
            
            if (cr.Errors.HasErrors) 
            {
                for (int x = 0; x < cr.Errors.Count; x++) 
                {
                    if (cr.Errors[x].Line > offset)
                    {
                        int lineNumber = cr.Errors[x].Line - offset;
                        string strLineText;

                    
                        strLineText = stringCommands.getLine(strSource, cr.Errors[x].Line);
                    
                  
                        strCompileErrors = strCompileErrors +  "------------------------------------------------------------------------";
                        strCompileErrors = strCompileErrors +  "------------------------------------------------------------------------\n";
                        strCompileErrors = strCompileErrors +  "Error in the C# code (not in the ## macro directives)\n";
                        strCompileErrors = strCompileErrors +  "------------------------------------------------------------------------";
                        strCompileErrors = strCompileErrors +  "------------------------------------------------------------------------\n";
                        strCompileErrors = strCompileErrors +  "Line Text: " + strLineText  + "\n";
                        strCompileErrors = strCompileErrors +  "Line Number: " + lineNumber.ToString() + "\n";
                        strCompileErrors = strCompileErrors +  "Error Description: " + cr.Errors[x].ErrorText ;
                      
                    
                        string strErrorNo;
                        strErrorNo = cr.Errors[x].ErrorNumber;
                        // An error number such as CS0103 gives a strNo of length 6, so a lookup
                        // reference built from its four digits, 0103, is appended; error numbers
                        // of other lengths get none.
                        int iPos = strErrorNo.IndexOf("CS");
                        if( iPos != -1 )
                        {
                            string strNo = strErrorNo.Substring(iPos);
                            if( strNo.Length == 6 )
                            {
                                strCompileErrors = strCompileErrors + "\n";
                                strCompileErrors = strCompileErrors + " Error description on MSDN: ";
                                strCompileErrors = strCompileErrors + "\n";
                                strCompileErrors = strCompileErrors + "http://msdn.microsoft.com/library/en-us/" +
                                    "cscomp/html/vctbsCompilerErrorSC" + strNo.Substring(2) +".asp";
                                strCompileErrors = strCompileErrors + "\n";
                           }
                        }
                    
                        strCompileErrors = strCompileErrors + "\n";
                        strCompileErrors = strCompileErrors + "\n";
                    }

                   
                }
            }	 
        }
        
    }
}
