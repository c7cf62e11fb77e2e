using System;

namespace FenvoNex
{
	/// <summary>
	/// Reports the exceptions that the program catches and goes on after.
	/// </summary>
	public class ErrorLog
	{
		public static void ErrorRoutine(bool flag, Exception e)
		{
			Console.Error.WriteLine(e.ToString());
		}
	}
}
