using System;
using System.Windows.Forms;

namespace ALVORIA.TI.TAPI2CallOut
{
	/// <summary>
	/// Starts the tool-test window.
	/// </summary>
	public class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			Application.Run(new TestForm());
		}
	}
}
