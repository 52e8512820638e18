using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;

namespace _0_ГЛР_DORRERA_24.My
{
	[StandardModule]
	internal static class MyProject
	{
		// Экземпляры форм по умолчанию: создаются при первом обращении и заново, когда
		// прежний закрыт
		internal static class Forms
		{
			private static frmMain m_frmMain;
			private static L_Выполнение_ПБ m_L_Выполнение_ПБ;

			public static frmMain frmMain
			{
				get { return Экземпляр(ref m_frmMain); }
			}

			public static L_Выполнение_ПБ L_Выполнение_ПБ
			{
				get { return Экземпляр(ref m_L_Выполнение_ПБ); }
			}

			private static T Экземпляр<T>(ref T myForm) where T : Form, new()
			{
				if (myForm == null || myForm.IsDisposed)
				{
					myForm = new T();
				}
				return myForm;
			}
		}
	}
}
