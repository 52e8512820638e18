using System;
using System.Windows.Forms;

namespace _0_ГЛР_DORRERA_24
{
	internal static class Program
	{
		[STAThread]
		private static void Main()
		{
			Application.Run(My.MyProject.Forms.frmMain);
		}
	}
}
