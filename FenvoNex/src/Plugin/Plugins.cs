/*
 * Discovers plug-in DLLs in a Plugins folder beside the running assembly, creates every public,
 * non-abstract IPlugin type in them, and records each plug-in with the script commands it adds.
 * FindPlugins drives the load and passes each instance to AddPlugin, which fills the shared static
 * lists and tables. ClosePlugins disposes the instances and empties the same collections, after
 * which FindPlugins loads again. All of this state is static and shared by the whole process, and
 * nothing here locks it.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;

namespace FenvoNex.Plugin.Global
{
	/// <summary>
	/// The plug-in registry: the loaded plug-ins and the commands they add to the script language.
	/// HashPluginType gives, for "SPBrowser." or "SPBrowserObject." plus a command name, the name
	/// of the plug-in that AvailablePlugins.Find takes. Each comment list is in step with its
	/// command list.
	/// </summary>
	public class Plugins
	{
		/// <summary>
		/// Keys are a prefix plus a command name. When a later plug-in adds the same key, it
		/// replaces the earlier plug-in's name, but the command lists keep both entries.
		/// </summary>
		public static Hashtable HashPluginType = new Hashtable();
		public static Types.AvailablePlugins AvailablePlugins = new Types.AvailablePlugins();
		public static ArrayList SPBrowserCommandList = new ArrayList();
		public static ArrayList SPBrowserCommentList = new ArrayList();
		/// <summary>
		/// Maps a plain SPBrowser command name to the first space-separated word of its trimmed
		/// signature. For example, a signature "string GetTitle()" gives "string".
		/// </summary>
		public static Hashtable SPBrowserCommandType = new Hashtable();
		public static ArrayList SPBrowserObjectCommandList = new ArrayList();
		public static ArrayList SPBrowserObjectCommentList = new ArrayList();
		public static ArrayList SPBrowserCollectionCommandList = new ArrayList();
		public static ArrayList SPBrowserCollectionCommentList = new ArrayList();

		/// <summary>
		/// Loads, once, every plug-in in the Plugins folder beside FenvoNex.exe.
		/// </summary>
		public static void FindPlugins()
		{
			// The count is the loaded-once check: after any plug-in was added, later calls return
			// at once. If the folder held no plug-ins, every call scans it again.
			if (AvailablePlugins.Count > 0)
			{
				return;
			}
			string strPluginsDir = Path.Combine(Path.GetDirectoryName(typeof(Plugins).Assembly.Location), "Plugins");
			if (!Directory.Exists(strPluginsDir))
			{
				return;
			}
			// A failure in one DLL is logged, and the loop goes on with the next file. This covers
			// a load error, a type-load error, or an exception from a constructor or Initialize.
			// Plug-ins already added from that same file stay registered.
			foreach (string strFileName in Directory.GetFiles(strPluginsDir, "*.dll"))
			{
				try
				{
					foreach (Type aType in Assembly.LoadFrom(strFileName).GetTypes())
					{
						// Interfaces are abstract, so they are skipped. Activator.CreateInstance
						// needs a public parameterless constructor; without one it throws into the
						// catch below.
						if (aType.IsPublic && !aType.IsAbstract && typeof(IPlugin).IsAssignableFrom(aType))
						{
							AddPlugin(strFileName, (IPlugin)Activator.CreateInstance(aType));
						}
					}
				}
				catch (Exception e)
				{
					ErrorLog.ErrorRoutine(false, e);
				}
			}
		}

		private static void AddPlugin(string strFileName, IPlugin aPlugin)
		{
			// Initialize runs before registration, so a plug-in whose Initialize throws is never
			// added to any list.
			aPlugin.Initialize();
			Types.AvailablePlugin anAvailablePlugin = new Types.AvailablePlugin();
			anAvailablePlugin.AssemblyPath = strFileName;
			anAvailablePlugin.Instance = aPlugin;
			AvailablePlugins.Add(anAvailablePlugin);

			if (aPlugin.theSPBrowserFunctions != null)
			{
				foreach (ISPBrowserFunction aFunction in aPlugin.theSPBrowserFunctions)
				{
					SPBrowserCommandList.Add(aFunction.FunctionName);
					SPBrowserCommentList.Add(aFunction.FunctionSignature + "\n" + aFunction.FunctionComment);
					// Trim, then Split(' ')[0], takes the first word. An empty signature gives ""
					// rather than failing.
					SPBrowserCommandType[aFunction.FunctionName] = aFunction.FunctionSignature.Trim().Split(' ')[0];
					HashPluginType["SPBrowser." + aFunction.FunctionName] = aPlugin.Name;
				}
			}
			if (aPlugin.theSPBrowserObjectFunctions != null)
			{
				foreach (ISPBrowserObjectFunction aFunction in aPlugin.theSPBrowserObjectFunctions)
				{
					SPBrowserObjectCommandList.Add(aFunction.FunctionName);
					SPBrowserObjectCommentList.Add(aFunction.FunctionSignature + "\n" + aFunction.FunctionComment);
					HashPluginType["SPBrowserObject." + aFunction.FunctionName] = aPlugin.Name;
				}
			}
			if (aPlugin.theSPBrowserCollectionFunctions != null)
			{
				foreach (ISPBrowserCollectionFunction aFunction in aPlugin.theSPBrowserCollectionFunctions)
				{
					SPBrowserCollectionCommandList.Add(aFunction.FunctionName);
					SPBrowserCollectionCommentList.Add(aFunction.FunctionSignature + "\n" + aFunction.FunctionComment);
					// Keyed with the same "SPBrowser." prefix as the plain commands. A collection
					// command and a plain command of the same name therefore share one entry, and
					// the last one added wins.
					HashPluginType["SPBrowser." + aFunction.FunctionName] = aPlugin.Name;
				}
			}
		}

		/// <summary>
		/// Disposes the plug-ins and empties the registry.
		/// </summary>
		public static void ClosePlugins()
		{
			// Every instance is disposed before anything is cleared. An exception from one Dispose
			// leaves the lists and tables untouched, while the earlier plug-ins are already
			// disposed.
			foreach (Types.AvailablePlugin anAvailablePlugin in AvailablePlugins)
			{
				anAvailablePlugin.Instance.Dispose();
			}
			// Emptying AvailablePlugins resets the loaded-once check in FindPlugins, so its next
			// call rescans the folder.
			AvailablePlugins.Clear();
			HashPluginType.Clear();
			SPBrowserCommandList.Clear();
			SPBrowserCommentList.Clear();
			SPBrowserCommandType.Clear();
			SPBrowserObjectCommandList.Clear();
			SPBrowserObjectCommentList.Clear();
			SPBrowserCollectionCommandList.Clear();
			SPBrowserCollectionCommentList.Clear();
		}
	}
}
