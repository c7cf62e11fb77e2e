using System.Collections;

namespace FenvoNex.Plugin.Types
{
	/// <summary>
	/// A loaded plug-in and the file it came from.
	/// </summary>
	public class AvailablePlugin
	{
		public IPlugin Instance;
		public string AssemblyPath;
	}

	public class AvailablePlugins : CollectionBase
	{
		public void Add(AvailablePlugin aPlugin)
		{
			List.Add(aPlugin);
		}

		/// <summary>
		/// The plug-in with this name or file, or null.
		/// </summary>
		public AvailablePlugin Find(string strPluginNameOrPath)
		{
			foreach (AvailablePlugin aPlugin in List)
			{
				if (aPlugin.Instance.Name == strPluginNameOrPath || aPlugin.AssemblyPath == strPluginNameOrPath)
				{
					return aPlugin;
				}
			}
			return null;
		}
	}
}
