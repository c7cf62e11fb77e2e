using System;

namespace FenvoNex
{
	/// <summary>
	/// The comment of a script command, which the command lists show; "NOT PUBLIC" hides the
	/// command from them.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class BMethod : Attribute
	{
		private string strComment;

		public BMethod(string comment, bool flag)
		{
			strComment = comment;
		}

		public string Comment
		{
			get { return strComment; }
		}
	}

	/// <summary>
	/// The signature of a script command as the command lists show it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class BSignature : Attribute
	{
		private string strSignature;

		public BSignature(string signature)
		{
			strSignature = signature;
		}

		public string Signature
		{
			get { return strSignature; }
		}
	}
}
