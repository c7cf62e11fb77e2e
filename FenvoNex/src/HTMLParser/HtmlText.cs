namespace FenvoNex.HTMLParser
{
	/// <summary>
	/// A Text Node without 'open' and 'close' braces. It is contained within
	/// an HtmlElement's 'Nodes' list.
	/// </summary>
	public class HtmlText : HtmlNode
	{
		protected string mText;
		
		/// <param name="text"> The text of the node.</param>
		public HtmlText(string text)
		{
			mText = text;
		}
		/// <summary>
		/// Sets and returns the text of this text node.
		/// </summary>
		public string Text
		{
			get { return mText;}
			set { mText=value;}
		}
		/// <summary>
		/// Prints the text node.
		/// </summary>
		public override string ToString()
		{
			// Returns the text as stored, so a node built with null prints as null, not as an
			// empty string.
			return Text;
		}
	}
}
