/*
 * A typed list of the child nodes behind HtmlNode.Nodes, which casts items of the untyped
 * CollectionBase list back to HtmlNode.
 */
using System.Collections;

namespace FenvoNex.HTMLParser
{
	/// <summary>
	/// Container for child nodes.
	/// </summary>
	public class HtmlNodeCollection 
		: System.Collections.CollectionBase
	{
		public int Add(HtmlNode node) 
		{
			return List.Add(node);
		}

		public HtmlNode this[int index]
		{
			get { return (HtmlNode)List[index]; }
			set { List[index] = value; }
		}
	}
}
