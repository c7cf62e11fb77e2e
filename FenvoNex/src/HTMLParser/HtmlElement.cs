namespace FenvoNex.HTMLParser
{
	/// <summary>
	/// An Element Node like 'a', 'img', etc. Not case sensitive.
	/// </summary>
	public class HtmlElement : HtmlNode
	{
		protected string mName;
		protected HtmlAttributeCollection mAttributes = new HtmlAttributeCollection();

		public HtmlElement(string name)
		{
			// The name is stored and printed exactly as given.
			mName = name;
		}
		/// <summary>
		/// The name of an element. e.g. 'a'
		/// </summary>
		public string Name
		{
			get { return mName; }
			set { mName = value; }
		}
		/// <summary>
		/// Returns the attribute collection.
		/// </summary>
		public HtmlAttributeCollection Attributes
		{
			get { return mAttributes; }
		}
		/// <summary>
		/// While printing an tag's content is not included because it is
		/// stored in extra child's node.
		/// </summary>
		public override string ToString()
		{
			// do only print is elements basic properties: the 'open' + 'close' 
			// braces. The contents is not included because it is stored separately.
			string res = "<" + mName;
			// Attributes print in collection order, each after one space. Children and the closing
			// tag are left out, e.g. <a href="x">.
			foreach(HtmlAttribute attr in Attributes)
			{
				res += " " + attr.ToString();
			}
			res += ">";
			return res;
		}
	}
}
