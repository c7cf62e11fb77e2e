using System;
using System.Reflection;

namespace FenvoNex
{
	/// <summary>
	/// Resolves a type name as the generated script sees it: in the namespaces that the script
	/// opens, among the loaded assemblies.
	/// </summary>
	public class CSharpAutoComplete
	{
		private static CSharpAutoComplete aSingleton;
		private static readonly string[] openedNamespaces = { "System", "System.Collections", "System.Threading", "System.Windows.Forms", "FenvoNex" };

		public static CSharpAutoComplete Create()
		{
			if (aSingleton == null)
			{
				aSingleton = new CSharpAutoComplete();
			}
			return aSingleton;
		}

		/// <summary>
		/// The full name of the public type, e.g. "Hashtable" gives "System.Collections.Hashtable";
		/// a name that is no such type comes back unchanged.
		/// </summary>
		public string getFullPathType(string typeName)
		{
			foreach (Assembly anAssembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				foreach (string strNamespace in openedNamespaces)
				{
					Type aType = null;
					try
					{
						aType = anAssembly.GetType(strNamespace + "." + typeName, false);
					}
					catch (Exception)
					{
					}
					if (aType != null && aType.IsPublic)
					{
						return aType.FullName;
					}
				}
			}
			return typeName;
		}
	}
}
