using System.Drawing;
using System.Windows.Forms;

namespace _0_ГЛР_DORRERA_24
{
	// Окно хода выполнения: какой отчёт заполняется
	internal class L_Выполнение_ПБ : Form
	{
		internal Label LabelFile;

		public L_Выполнение_ПБ()
		{
			LabelFile = new Label();
			LabelFile.SetBounds(12, 12, 360, 40);
			Text = "Выполнение";
			ClientSize = new Size(384, 64);
			Controls.Add(LabelFile);
		}
	}
}
