using System;
using System.Collections;

namespace FenvoNex.HTMLParser
{
	/// <summary>
	/// Stores a collection of attributes. e.g. 'name="a" id="b"' -> two attributes
	/// </summary>
	public class HtmlAttributeCollection 
		: System.Collections.CollectionBase
	{
		public int Add(HtmlAttribute attribute) 
		{
			// Returns the new item's index. CollectionBase rejects null.
			return List.Add(attribute);
		}

		public HtmlAttribute this[int index]
		{
			get { return (HtmlAttribute)List[index]; }
			set { List[index] = value; }
		}

		public HtmlAttribute FindByName(string name)
		{
			// An unknown name does not give null: IndexOf returns -1 and the indexer throws
			// ArgumentOutOfRangeException.
			return this[IndexOf(name)];
		}

		/// <param name="name"> The attribute name to search.
		/// Not case sensitive.</param>
		public int IndexOf(string name)   
		{
			// When names repeat, the first match wins.
			for (int ii=0; ii < List.Count; ii++)
			{
				// Comparison is not case sensitive
				if (this[ii].Name.ToLower().Equals(name.ToLower()))
					return ii;
			}
			return -1;
		}
		/// <summary>
		/// Returns an attribute.
		/// </summary>
		/// <param name="name"> The attribute name to return.
		/// Not case sensitive.</param>
		public HtmlAttribute this[string name]
		{
			get { return FindByName(name); }
		}
	}
}
