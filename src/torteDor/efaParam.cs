/*
 * Settings dialog that loads import and export parameters from the database, shows them for
 * editing and writes them back. When the form is shown, efaConfigObj.GetParamsFromDB fills a
 * ParametryImportu object, and its values are copied into the text boxes and combo boxes. Save
 * builds a fresh ParametryImportu from the controls, validates the base URL and two series codes,
 * then passes it to efaConfigObj.StoreParamsToDB. Both the load and the save use the connection
 * given through SqlConn, so it is expected to be set before the form is shown.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace torteDor
{
    public partial class efaParam : Form
    {
        /// <summary>
        /// Holds the last loaded parameters. bSave_Click replaces this with a new instance, so any
        /// field not copied from a control keeps that class's defaults.
        /// </summary>
        private ParametryImportu pImp = new ParametryImportu();
        private SqlConnection _sCon; 

        /// <summary>
        /// This property is write-only. The connection is passed unchanged to every load and store
        /// call.
        /// </summary>
        public SqlConnection SqlConn
        {
            set { _sCon = value; }
        }

        #region konstruktory
        public efaParam()
        {
            InitializeComponent();

            cbCisPolIs.Items.Clear();
            cbCisPolIs.Items.Add("Kód predávajúceho (Sellers)");
            cbCisPolIs.Items.Add("Kód kupujúceho (Buyers)");
            cbCisPolIs.Items.Add("Kód výrobcu (Manufacturers)");
            cbCisPolIs.Items.Add("EAN/GTIN (Standard)");
            cbCisPolIs.Items.Add("Podľa katalógu (Catalogue)");
            cbSkkShoda.Items.Clear();
            cbSkkShoda.Items.Add("Zodpovedá číslo položky");
            cbSkkShoda.Items.Add("Zodpovedá alt. číslo položky");
            cbSkkShoda.Items.Add("Zodpovedá EAN");
            cbSkkShoda.Items.Add("Zodpovedá PLU");
            cbSkkShoda.Items.Add("_u20128 začína na číslo položky");
        }
        #endregion

        #region daialog events
        private void groupBox1_Enter(object sender, EventArgs e) { }

        private void efaParam_Shown(object sender, EventArgs e)
        {
            // Loading reuses the click handler by calling it directly with the Shown event's
            // arguments.
            lbIco_Click(sender, e);
        }

        private void lbIco_Click(object sender, EventArgs e)
        {
            if (pImp == null)
            {
                pImp = new ParametryImportu();
            }
            try
            {
                // If this call throws, the error is shown and pImp keeps its previous instance,
                // which is then copied into the controls. If the call returns null, no control is
                // changed.
                pImp = efaConfigObj.GetParamsFromDB(pImp, _sCon);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Chyba načítania parametrov", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            if (pImp != null)
            {
                tbRadaDof.Text = pImp.DoklRadaDof;
                tbRadaDofZal.Text = pImp.DoklRadaDofZalohy;
                tbStredDof.Text = pImp.StrediskoDOF;
                // Maps the stored code to a combo index. Matching ignores case, so "b" selects 1.
                // Null, or any other code such as the "1" that GetCisPolCode writes for index 0,
                // selects 0.
                switch ((pImp.KartaCisloIs ?? "").ToUpper())
                {
                    case "B":
                        cbCisPolIs.SelectedIndex = 1;
                        break;
                    case "M":
                        cbCisPolIs.SelectedIndex = 2;
                        break;
                    case "E":
                        cbCisPolIs.SelectedIndex = 3;
                        break;
                    case "C":
                        cbCisPolIs.SelectedIndex = 4;
                        break;
                    default:
                        cbCisPolIs.SelectedIndex = 0;
                        break;
                }
                tbArchDofPath.Text = pImp.DofArchivPath;
                tbArchOdfPath.Text = pImp.OdfArchivPath;
                tbExpTempPath.Text = pImp.OdfExportPath;
                tbImpTempPath.Text = pImp.DofImportPath;
                // The mask box is always reset to "*.xml", whatever mask was stored.
                tbImportMask.Text = "*.xml";
                // The stored number is used directly as an index. It must be -1 to 4 for the five
                // items, because any other value makes SelectedIndex throw
                // ArgumentOutOfRangeException.
                cbSkkShoda.SelectedIndex = pImp.ShodaSkkIs;
                tbBaseUrl.Text = pImp.BaseUrl;
                tbClientID.Text = pImp.ClientId;
                tbClientSec.Text = pImp.ClientSec;
            }
        }

        #endregion

        /// <summary>
        /// Reverses the mapping in lbIco_Click. Index 0, or no selection (-1), yields "1".
        /// </summary>
        private string GetCisPolCode()
        {
            switch (cbCisPolIs.SelectedIndex)
            {
                case 1 : return "B";
                case 2 : return "M";
                case 3 : return "E";
                case 4 : return "C";
                default: return "1";
            }
        }

        /// <summary>
        /// Maps indexes 0 to 5 to "1", "2", "3", "B", "E" and "-". Index -1 or anything above 5
        /// keeps the initial "1".
        /// </summary>
        private string GetCodeFromCb(ComboBox cb)
        {
            string retVal = "1";
            switch (cb.SelectedIndex)
            {
                case 0: retVal = "1"; break;
                case 1: retVal = "2"; break;
                case 2: retVal = "3"; break;
                case 3: retVal = "B"; break;
                case 4: retVal = "E"; break;
                case 5: retVal = "-"; break;
            }
            return retVal;
        }
        private void bStorno_Click(object sender, EventArgs e) { }

        private void bAdd_Click(object sender, EventArgs e) { }

        /// <summary>
        /// Opens the picker at the current path. Cancelling leaves the text unchanged, and the
        /// three other folder buttons below work the same way.
        /// </summary>
        private void bDofArchivPath_Click(object sender, EventArgs e)
        {
            fbDialog.SelectedPath = tbArchDofPath.Text;
            if (fbDialog.ShowDialog() == DialogResult.OK)
            {
                tbArchDofPath.Text = fbDialog.SelectedPath;
            }
        }

        private void bSave_Click(object sender, EventArgs e)
        {
            pImp = new ParametryImportu();
            // Clears the red mark from an earlier failed save before validating again.
            tbBaseUrl.BackColor = System.Drawing.SystemColors.Window;
            // An empty or blank URL skips validation. Otherwise a URL that fails IsValidBaseUrl is
            // marked red and the method returns before anything is stored.
            if (tbBaseUrl.Text.Trim().Length > 0 && !efaCoreAPI.IsValidBaseUrl(tbBaseUrl.Text))
            {
                tbBaseUrl.BackColor = System.Drawing.Color.Red;
                MessageBox.Show("Neplatná BaseUrl pošťáka.\nZadajte celú adresu, napr. https://epostak.sk/sapi/v1",
                    "Nastavenie", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                tbBaseUrl.Focus();
                return;
            }
            pImp.BaseUrl = tbBaseUrl.Text.Trim();
            pImp.ClientId = tbClientID.Text;
            pImp.ClientSec = tbClientSec.Text;
            // After spaces are removed the series must be exactly two characters, so "A 1" becomes
            // "A1" and passes, while "A12" fails. A failure marks the box red and returns without
            // a message and without saving.
            if (tbRadaDof.Text.Replace(" ", "").Length != 2)
            {
                tbRadaDof.BackColor = System.Drawing.Color.Red;
                return;
            }
            if (tbRadaDofZal.Text.Replace(" ", "").Length != 2)
            {
                tbRadaDofZal.BackColor = System.Drawing.Color.Red;
                return;
            }
            // Given the checks above, Substring(0, 2) keeps the whole space-free string.
            pImp.DoklRadaDof = tbRadaDof.Text.Replace(" ", "").Substring(0, 2);
            pImp.DoklRadaDofZalohy = tbRadaDofZal.Text.Replace(" ", "").Substring(0, 2);
            // The centre code only has spaces stripped; its length is not checked.
            pImp.StrediskoDOF = tbStredDof.Text.Replace(" ", "");
            pImp.KartaCisloIs = GetCisPolCode();
            pImp.DofArchivPath = tbArchDofPath.Text.Trim();
            pImp.DofImportPath = tbImpTempPath.Text.Trim();
            pImp.OdfArchivPath = tbArchOdfPath.Text.Trim();
            pImp.OdfExportPath = tbExpTempPath.Text.Trim();
            pImp.ImportMask = tbImportMask.Text;
            // Stored as a raw index, -1 if nothing is selected, which matches how lbIco_Click
            // reads it back.
            pImp.ShodaSkkIs = cbSkkShoda.SelectedIndex;
            try
            {
                // The form is not closed here, whether the store succeeds or fails.
                efaConfigObj.StoreParamsToDB(pImp, _sCon);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Chyba uloženia parametrov", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void checkBox1_CheckedChanged(object sender, EventArgs e) { }

        private void bDofTempPath_Click(object sender, EventArgs e)
        {
            fbDialog.SelectedPath = tbImpTempPath.Text;
            if (fbDialog.ShowDialog() == DialogResult.OK)
            {
                tbImpTempPath.Text = fbDialog.SelectedPath;
            }
        }

        private void bOdfArchivPath_Click(object sender, EventArgs e)
        {
            fbDialog.SelectedPath = tbArchOdfPath.Text;
            if (fbDialog.ShowDialog() == DialogResult.OK)
            {
                tbArchOdfPath.Text = fbDialog.SelectedPath;
            }
        }

        private void bOdfTempPath_Click(object sender, EventArgs e)
        {
            fbDialog.SelectedPath = tbExpTempPath.Text;
            if (fbDialog.ShowDialog() == DialogResult.OK)
            {
                tbExpTempPath.Text = fbDialog.SelectedPath;
            }
        }
    }
}
