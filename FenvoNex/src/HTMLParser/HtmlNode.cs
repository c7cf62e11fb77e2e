namespace FenvoNex.HTMLParser
{
	/// <summary>
	/// Abstract base class that stores a list of child nodes.
	/// </summary>
	public abstract class HtmlNode
	{
		/// <summary>
		/// Each node owns its own empty child list. Nodes has no setter, so children change only
		/// through this collection.
		/// </summary>
		protected HtmlNodeCollection mNodes = new HtmlNodeCollection();

		protected HtmlNode()
		{
		}
		/// <summary>
		/// A collection of child nodes such as a text node or an element node.
		/// </summary>
		public HtmlNodeCollection Nodes
		{
			get { return mNodes; }
		}

		/// <summary>
		/// Abstract for printing purpose.
		/// </summary>
		public abstract override string ToString();
	}
}
