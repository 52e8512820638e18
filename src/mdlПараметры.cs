using System.IO;
using Microsoft.VisualBasic.CompilerServices;

namespace _0_ГЛР_DORRERA_24
{
	[StandardModule]
	internal static class mdlПараметры
	{
		// Строка подключения к БД, {0} - путь к файлу БД
		public static string strConnBD = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0}";
		// БД программы - ГЛР.db в рабочей папке
		public static string strBD = Path.Combine(Directory.GetCurrentDirectory(), "ГЛР.db");

		// Открытые в EXCEL книга и лист
		public static object myWB;
		public static object myWS;
	}
}
