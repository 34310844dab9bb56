/*
 * Shows a modal dialog for picking a document series from rows of dbo.axdrady15400 that have
 * sto00000 = 0 and belong to the circuit whose okruh16101 is 'DOF'. The caller sets SqlConn, and
 * optionally Rada, before showing the form. On Load the list is filled and the item matching Rada
 * is preselected. The OK button or a double-click writes the chosen series back to Rada.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace torteDor
{
	public partial class formDrada : Form
	{
		/// <summary>
		/// Must be set before the form loads; when null, Load throws and the error is shown in a
		/// message box.
		/// </summary>
		public SqlConnection SqlConn { get; set; }

		/// <summary>
		/// Holds the series to preselect on input and the chosen series after OK; cancelling leaves
		/// it unchanged.
		/// </summary>
		public string Rada { get; set; }

		public formDrada()
		{
			InitializeComponent();
			AcceptButton = bok;
			CancelButton = bCancel;
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			Load += formDrada_Load;
			lbListDrad.SelectedIndexChanged += delegate { updateButtons(); };
			lbListDrad.DoubleClick += lbListDrad_DoubleClick;
			bok.Click += bok_Click;
		}

		private void formDrada_Load(object sender, EventArgs e)
		{
			lbListDrad.BeginUpdate();
			try
			{
				lbListDrad.Items.Clear();
				if (SqlConn == null)
					throw new InvalidOperationException("Nie je pripojenie k SQL serveru.");

				string SQLPrikaz = "select rada15401, nazev15402 " +
					"from dbo.axdrady15400 ra " +
					"where ra.sto00000 = 0 and ide_okruh00000 = (select top 1 ide_okruh00000 from dbo.axokruh16100 ok where ok.okruh16101 = 'DOF') " +
					"order by rada15401";
				DataTable dt = belmeLin.gdata.GetDataTableFromSQL(SqlConn, null, SQLPrikaz, null);
				if (dt != null)
				{
					foreach (DataRow dr in dt.Rows)
					{
						lbListDrad.Items.Add(new DradaItem
						{
							Rada = dr["rada15401"].ToString().Trim(),
							Nazev = dr["nazev15402"].ToString().Trim()
						});
					}
				}

				// Matching ignores case after trimming, so " ab1 " selects "AB1". With no match
				// the first item is selected; an empty list keeps index -1.
				string current = (Rada ?? string.Empty).Trim();
				int selected = -1;
				for (int i = 0; i < lbListDrad.Items.Count; i++)
				{
					if (string.Equals(((DradaItem)lbListDrad.Items[i]).Rada, current, StringComparison.OrdinalIgnoreCase))
					{
						selected = i;
						break;
					}
				}
				if (selected < 0 && lbListDrad.Items.Count > 0)
					selected = 0;
				lbListDrad.SelectedIndex = selected;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Chyba načítania dokladových radov", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				lbListDrad.EndUpdate();
				updateButtons();
			}

			// The list is cleared first, so this warning also follows a load error.
			if (lbListDrad.Items.Count == 0)
				MessageBox.Show("Nie je založený žiadny dokladový rad pre okruh DOF.", "Výber dokladového radu", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		private void updateButtons()
		{
			bok.Enabled = lbListDrad.SelectedItem is DradaItem;
		}

		private void bok_Click(object sender, EventArgs e)
		{
			DradaItem item = lbListDrad.SelectedItem as DradaItem;
			if (item == null)
			{
				// Setting None cancels the OK result that bok would otherwise apply, which keeps
				// the dialog open.
				DialogResult = DialogResult.None;
				return;
			}
			Rada = item.Rada;
		}

		private void lbListDrad_DoubleClick(object sender, EventArgs e)
		{
			DradaItem item = lbListDrad.SelectedItem as DradaItem;
			if (item == null)
				return;
			Rada = item.Rada;
			DialogResult = DialogResult.OK;
		}

		private class DradaItem
		{
			public string Rada;
			public string Nazev;

			public override string ToString()
			{
				// Trim drops the trailing space when Nazev is empty.
				return (Rada + " " + Nazev).Trim();
			}
		}
	}
}
