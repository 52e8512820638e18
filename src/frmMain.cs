using System;
using System.Drawing;
using System.Windows.Forms;

namespace _0_ГЛР_DORRERA_24
{
	// Главное окно: отчётный период, субъект, лесничество и кнопки отчётов
	internal class frmMain : Form
	{
		internal ComboBox cmbox_ПериодОтчета;
		internal TextBox txt_КодСубъектаРФ;
		internal TextBox txt_КодЛесничества;
		internal Button btn_4ГЛР;
		internal Button btn_8ГЛР;
		internal Button btn_14ГЛР;
		internal Button btn_17ГЛР;

		public frmMain()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			cmbox_ПериодОтчета = new ComboBox();
			txt_КодСубъектаРФ = new TextBox();
			txt_КодЛесничества = new TextBox();
			btn_4ГЛР = new Button();
			btn_8ГЛР = new Button();
			btn_14ГЛР = new Button();
			btn_17ГЛР = new Button();
			Label lbl_Период = new Label();
			Label lbl_Субъект = new Label();
			Label lbl_Лесничество = new Label();

			lbl_Период.Text = "Отчётный период";
			lbl_Период.SetBounds(12, 15, 200, 20);
			cmbox_ПериодОтчета.SetBounds(220, 12, 200, 21);
			lbl_Субъект.Text = "Код субъекта РФ";
			lbl_Субъект.SetBounds(12, 45, 200, 20);
			txt_КодСубъектаРФ.SetBounds(220, 42, 200, 20);
			lbl_Лесничество.Text = "Код лесничества (* - все)";
			lbl_Лесничество.SetBounds(12, 75, 200, 20);
			txt_КодЛесничества.SetBounds(220, 72, 200, 20);

			btn_4ГЛР.Text = "4-ГЛР";
			btn_4ГЛР.SetBounds(12, 110, 95, 30);
			btn_4ГЛР.Click += btn_4ГЛР_Click;
			btn_8ГЛР.Text = "8-ГЛР";
			btn_8ГЛР.SetBounds(115, 110, 95, 30);
			btn_8ГЛР.Click += btn_8ГЛР_Click;
			btn_14ГЛР.Text = "14-ГЛР";
			btn_14ГЛР.SetBounds(218, 110, 95, 30);
			btn_14ГЛР.Click += btn_14ГЛР_Click;
			btn_17ГЛР.Text = "17-ГЛР";
			btn_17ГЛР.SetBounds(321, 110, 95, 30);
			btn_17ГЛР.Click += btn_17ГЛР_Click;

			Text = "Формы ГЛР";
			ClientSize = new Size(432, 155);
			Controls.AddRange(new Control[] { lbl_Период, cmbox_ПериодОтчета, lbl_Субъект, txt_КодСубъектаРФ, lbl_Лесничество, txt_КодЛесничества, btn_4ГЛР, btn_8ГЛР, btn_14ГЛР, btn_17ГЛР });
		}

		private void btn_4ГЛР_Click(object sender, EventArgs e)
		{
			L_Отчёты.L_Форма_4_ФГИС_лесн(txt_КодСубъектаРФ.Text, txt_КодЛесничества.Text);
		}

		private void btn_8ГЛР_Click(object sender, EventArgs e)
		{
			L_Отчёты.L_Форма_8_ФГИС_лесн(txt_КодСубъектаРФ.Text, txt_КодЛесничества.Text);
		}

		private void btn_14ГЛР_Click(object sender, EventArgs e)
		{
			L_Отчёты.L_Форма_14_ФГИС_лесн(txt_КодСубъектаРФ.Text, txt_КодЛесничества.Text);
		}

		private void btn_17ГЛР_Click(object sender, EventArgs e)
		{
			L_Отчёты.L_Форма_17_ФГИС_лесн(txt_КодСубъектаРФ.Text, txt_КодЛесничества.Text);
		}
	}
}
