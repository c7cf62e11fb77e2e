using System;

namespace FenvoNex.HTMLParser
{
	/// <summary>
	/// An Html Attribute without the 'open' and 'close' braces.
	/// e.g. 'src="any"'
	/// </summary>
	public class HtmlAttribute
	{
		protected string mName;
		protected string mValue;

		public HtmlAttribute(string name, string value)
		{
			mName = name;
			// A null value means the attribute has none, so ToString prints only the name, e.g.
			// checked. An empty string prints checked="".
			mValue = value;
		}
		/// <summary>
		/// The name of the attribute. e.g. 'src'
		/// </summary>
		public string Name
		{
			get { return mName; }
			set { mName = value; }
		}
		/// <summary>
		/// The value assigned to the attribute e.g. 'FenvoNex.jpg'.
		/// </summary>
		public string Value
		{
			get { return mValue; }
			set { mValue = value; }
		}
		/// <summary>
		/// The attribute including its value if specified.
		/// e.g. src="someFile"
		/// </summary>
		public override string ToString()
		{
			// the value is optional
			if (mValue == null)
				return mName; 
			else
				return mName + "=\"" + mValue + "\"";
		}
	}
}
