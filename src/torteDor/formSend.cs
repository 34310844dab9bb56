/*
 * Lists the UBL invoice and credit-note XML files found in the configured export folder. The user
 * can add or remove attachments inside the selected file, and can send that file through
 * efaCoreAPI. When the API returns a document ID, the file is moved to the archive folder. On
 * Shown, the form opens the SQL connection from the four Sql properties and reads the import
 * parameters into parImp; loadeFaFromExport then fills lvFa, whose rows keep the parsed efaObj in
 * Tag and the full path in Name. The attachment and send handlers find their target through
 * getSelectedFile, so rows that failed to parse and files that have disappeared are ignored. While
 * a send is awaiting, _busy disables the controls and FormClosing holds back closing until the
 * send has finished.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using belmeLin;

namespace torteDor
{
    /// <summary>
    /// Odoslanie vydaných UBL faktúr cez API poskytovateľa.
    ///
    /// Faktúry exportované z ERP do priečinka OdfExportPath sa zobrazia v zozname;
    /// k vybranej faktúre sa dajú pridať alebo odobrať prílohy a tlačidlom Odoslať
    /// sa odošle pošťákovi. Po úspešnom odoslaní sa súbor presunie do OdfArchivPath,
    /// pri chybe zostane v exportnom priečinku.
    /// </summary>
	public class formSend : Form
	{
        // Peppol BIS Billing 3.0 - typy dokladov a proces.
        private const string DOCTYPE_INVOICE = "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2::Invoice##urn:cen.eu:en16931:2017#compliant#urn:fdc:peppol.eu:2017:poacc:billing:3.0::2.1";
        /// <summary>
        /// Used instead of the invoice type when the root element of the file is CreditNote.
        /// </summary>
        private const string DOCTYPE_CREDITNOTE = "urn:oasis:names:specification:ubl:schema:xsd:CreditNote-2::CreditNote##urn:cen.eu:en16931:2017#compliant#urn:fdc:peppol.eu:2017:poacc:billing:3.0::2.1";
        /// <summary>
        /// The same process identifier is sent for both invoices and credit notes.
        /// </summary>
        private const string PROCESS_BILLING = "urn:fdc:peppol.eu:2017:poacc:billing:01:1.0";

		private IContainer components;

		private GroupBox gbAtt;

		private GroupBox gbEdoc;

		private OpenFileDialog ofdAtt;

		private ListBox lbAtt;

		private Button bAddAtt;

		private Button bRemAtt;

		private StatusStrip statusStrip1;

		private ToolStripStatusLabel tsslInfo;

		private Button bSett;

		private ListView lvFa;

		private ColumnHeader chFileName;

		private ColumnHeader chDocId;

		private ColumnHeader chDocOder;

		private ColumnHeader chDocDic;

		private Button bCancel;

		private Button bSend;

		private Button bReload;

        /// <summary>
        /// Created and opened in formSend_Shown and kept for the life of the form; it is also
        /// handed to the settings dialog and disposed in Dispose.
        /// </summary>
        private SqlConnection _sCon;

        /// <summary>
        /// Parameters read from the database: export and archive folders, file mask, Peppol ID and
        /// API credentials. They are read again after the settings dialog closes.
        /// </summary>
        private ParametryImportu parImp;

        /// <summary>
        /// True while bSend_Click is awaiting the API; read by FormClosing, updateAttButtons and a
        /// repeated click on the send button.
        /// </summary>
        private bool _busy;

        /// <summary>
        /// Set when the user agrees to abort during a send; bSend_Click then closes the form once
        /// the running send has finished.
        /// </summary>
        private bool _cancel;

        /// <summary>
        /// SQL server name.
        /// </summary>
        public string SqlName {get;set;}
        /// <summary>
        /// SQL database name.
        /// </summary>
        public string SqlDb {get;set;}
        /// <summary>
        /// SQL login name.
        /// </summary>
        public string SqlLogin {get;set;}
        /// <summary>
        /// SQL login password.
        /// </summary>
        public string SqlPass {get;set;}
        /// <summary>
        /// efa Mode information.
        /// </summary>
        public string efaMode {get;set;}

        /// <summary>
        /// Constructor.
        /// </summary>
		public formSend()
		{
			InitializeComponent();
			lbAtt.Items.Clear();
			lbAtt.MultiColumn = false;
			lbAtt.SelectionMode = SelectionMode.One;
			ofdAtt.Title = "Vyberte prílohu";
			ofdAtt.FileName = string.Empty;
			ofdAtt.Filter = "Podporované prílohy (*.pdf;*.png;*.jpg;*.jpeg;*.csv;*.xlsx;*.ods)|*.pdf;*.png;*.jpg;*.jpeg;*.csv;*.xlsx;*.ods|PDF (*.pdf)|*.pdf|Obrázky (*.png;*.jpg;*.jpeg)|*.png;*.jpg;*.jpeg|Tabuľky (*.csv;*.xlsx;*.ods)|*.csv;*.xlsx;*.ods";
			ofdAtt.FilterIndex = 1;
			// Several files can be picked at once; bAddAtt_Click adds either all of them or none.
			ofdAtt.Multiselect = true;
			ofdAtt.CheckFileExists = true;
            // Formatovanie ListView - ktore sloupce se vidi atd.
            lvFa.View = View.Details;
            lvFa.FullRowSelect = true;
            lvFa.MultiSelect = false;
            lvFa.GridLines = true;
            lvFa.ShowItemToolTips = true;
            chFileName.Text = "Súbor";
            chFileName.Width = 220;
            chDocId.Text = "Číslo dokladu";
            chDocId.Width = 150;
            chDocOder.Text = "Odberateľ";
            chDocOder.Width = 250;
            chDocDic.Text = "DIČ odberateľa";
            chDocDic.Width = 105;
            FormClosing += formSend_FormClosing;
            FormSizeStore.Attach(this);
			// Nothing is selected yet, so both attachment buttons start disabled.
			updateAttButtons();
		}

        private void bSett_Click(object sender, EventArgs e)
        {
            // The settings dialog works through the shared connection, and parameters are read
            // back from the database afterwards so that the list and the next send use the new
            // values.
            using (efaParam efaParam = new efaParam ())
            {
                efaParam.SqlConn = this._sCon;
                efaParam.ShowDialog();
            }
            try
            {
                parImp = efaConfigObj.GetParamsFromDB(new ParametryImportu(), _sCon);
            }
            catch (Exception ex)
            {
                MessageBox.Show (ex.Message, "Chyba načítania parametrov", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // The list is reloaded even if reading failed; in that case parImp keeps its previous
            // value.
            loadeFaFromExport(parImp, true);
        }

        private void formSend_Shown(object sender, EventArgs e)
        {
            // The connection is built here rather than in the constructor, so the Sql properties
            // must be set before the form is shown.
            _sCon = new SqlConnection(gdata.GetConnStringData(this.SqlName, this.SqlDb, this.SqlLogin, this.SqlPass));
            try
            {
                this._sCon.Open();
                parImp = new ParametryImportu();
                parImp = efaConfigObj.GetParamsFromDB(parImp, _sCon);
            }
            catch (Exception ex)
            {
                // Without a connection or parameters the form cannot work, so it closes itself
                // right away.
                MessageBox.Show(ex.Message, "Chyba pripojenia k MS SQL Serveru", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this._sCon.Close();
                Close();
                return;
            }
            this.Text = "Odosielanie eFaktúr on " + this.SqlName + " API " + this.parImp.BaseUrl;
            loadeFaFromExport(parImp, true);
        }

        private void formSend_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Pokud se odesila, zeptame se na preruseni.
            if (!_busy)
            {
                return;
            }
            // Closing is refused every time while busy; the real close happens in bSend_Click
            // after the send completes and _busy is cleared.
            e.Cancel = true;
            // The question is asked only once; after the user has agreed, further close attempts
            // are refused without a prompt.
            if (!_cancel && MessageBox.Show(
                "Prebieha odosielanie faktúry. Prerušiť?\n\nRozpracovaná faktúra sa ešte dokončí.",
                "Odoslanie faktúr", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                _cancel = true;
                tsslInfo.Text = "Prerušujem…";
            }
        }

        // Vrati plnou cestu k priecinku OdfExportPath / OdfArchivPath, nebo null kdyz neni nastaven.
        private static string getOdfPath(string raw)
        {
            // A lone backslash counts as unset, the same as an empty value. A relative value is
            // resolved against the current directory by Path.GetFullPath, so " export " becomes
            // the current directory plus \export.
            if (string.IsNullOrWhiteSpace(raw) || raw.Trim() == "\\")
            {
                return null;
            }
            return Path.GetFullPath(raw.Trim());
        }

        // Načte seznam vydaných faktur z exportního adresáře
        // (lvFa: Tag = efaObj, Name = cesta k souboru).
        private void loadeFaFromExport(ParametryImportu pImp, bool warn)
        {
            Cursor = Cursors.WaitCursor;
            lvFa.BeginUpdate();
            string exportPath = null;
            try
            {
                lvFa.Items.Clear();
                // The attachment list belongs to the previous selection, so it is cleared along
                // with the rows.
                lbAtt.Items.Clear();
                exportPath = getOdfPath(pImp == null ? null : pImp.OdfExportPath);
                if (exportPath == null || !Directory.Exists(exportPath))
                {
                    tsslInfo.Text = exportPath == null ? "Nie je nastavený priečinok pre export vydaných faktúr." : "Priečinok pre export neexistuje: " + exportPath;
                    return;
                }
                // Uses the mask from settings, or every .xml file when none is set; only the top
                // folder is searched.
                string mask = string.IsNullOrWhiteSpace(pImp.ImportMaskXml) ? "*.xml" : pImp.ImportMaskXml;
                string[] files = Directory.GetFiles(exportPath, mask, SearchOption.TopDirectoryOnly);
                // A case-insensitive ordinal sort gives a stable order, so a.xml, B.xml and c.xml
                // appear in that order whatever their case.
                Array.Sort(files, StringComparer.OrdinalIgnoreCase);
                foreach (string file in files)
                {
                    efaObj efaObj = new efaObj();
                    efaObj.fileInfo = new FileInfo(file);
                    efaObj.fileName = Path.GetFileName(file);
                    ListViewItem listViewItem = new ListViewItem(efaObj.fileName);
                    // The full path is kept in Name, so each row still identifies its file when
                    // Tag is null.
                    listViewItem.Name = file;
                    try
                    {
                        XmlDocument xmlDocument = formReceive.loadXml(file);
                        XmlElement documentElement = xmlDocument.DocumentElement;
                        // The root is matched by local name only, so any namespace prefix is
                        // accepted, but other document types are rejected.
                        if (documentElement == null || (documentElement.LocalName != "Invoice" && documentElement.LocalName != "CreditNote"))
                        {
                            throw new InvalidOperationException("Súbor nie je UBL Invoice ani CreditNote.");
                        }
                        XmlNamespaceManager nsm = formReceive.createNsm(xmlDocument);
                        efaObj.docNumber = formReceive.getXmlText(xmlDocument, nsm, "/*/cbc:ID");
                        efaObj.docOdberatel = formReceive.getXmlText(xmlDocument, nsm, "/*/cac:AccountingCustomerParty/cac:Party/cac:PartyLegalEntity/cbc:RegistrationName");
                        // Falls back to the trading name when there is no legal registration name.
                        if (efaObj.docOdberatel == string.Empty)
                        {
                            efaObj.docOdberatel = formReceive.getXmlText(xmlDocument, nsm, "/*/cac:AccountingCustomerParty/cac:Party/cac:PartyName/cbc:Name");
                        }
                        // Only the tax scheme whose ID is VAT is read, so other tax registrations
                        // of the customer are skipped.
                        efaObj.docOdberatelDic = formReceive.getXmlText(xmlDocument, nsm, "/*/cac:AccountingCustomerParty/cac:Party/cac:PartyTaxScheme[cac:TaxScheme/cbc:ID='VAT']/cbc:CompanyID");
                        listViewItem.SubItems.Add(efaObj.docNumber);
                        listViewItem.SubItems.Add(efaObj.docOdberatel);
                        listViewItem.SubItems.Add(efaObj.docOdberatelDic);
                        listViewItem.Tag = efaObj;
                        if (documentElement.LocalName == "CreditNote")
                        {
                            listViewItem.ToolTipText = "Dobropis";
                        }
                    }
                    catch (Exception ex)
                    {
                        // A file that can't be parsed still gets a red row showing the error, but
                        // its null Tag keeps it out of the attachment and send actions.
                        listViewItem.SubItems.Add("(chyba)");
                        listViewItem.SubItems.Add(ex.Message);
                        listViewItem.SubItems.Add(string.Empty);
                        listViewItem.ForeColor = Color.Red;
                        listViewItem.ToolTipText = ex.Message;
                        listViewItem.Tag = null;
                    }
                    lvFa.Items.Add(listViewItem);
                }
                // The count includes red rows, which can't be sent.
                tsslInfo.Text = "Faktúr na odoslanie: " + lvFa.Items.Count;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Chyba načítania vydaných faktúr", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                lvFa.EndUpdate();
                Cursor = Cursors.Default;
                updateAttButtons();
            }
            if (warn && exportPath == null)
            {
                MessageBox.Show("Nie je nastavený priečinok pre export vydaných faktúr.\n\nNastavte ho v Nastavení.",
                    "Odoslanie faktúr", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        // Blokace UI podle toho, jestli se prave odesila.
        private void setBusyState(bool busy)
        {
            // _busy is set before updateAttButtons so that the attachment buttons follow the new
            // state. lvFa is disabled so the selection can't change under a running send.
            _busy = busy;
            UseWaitCursor = busy;
            bSend.Enabled = !busy;
            bSett.Enabled = !busy;
            bReload.Enabled = !busy;
            lvFa.Enabled = !busy;
            updateAttButtons();
        }

        private void listView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A null file, from no selection or a failed row, only empties the attachment list.
            loadAttachments(getSelectedFile());
        }

        private string getSelectedFile()
        {
            if (lvFa.SelectedItems.Count == 0)
            {
                return null;
            }
            efaObj efaObj = lvFa.SelectedItems[0].Tag as efaObj;		// V chybnych radcich je null
            // File.Exists also rejects rows whose file was moved or deleted after the list was
            // loaded, for example after archiving.
            if (efaObj != null && File.Exists(efaObj.fileInfo.FullName))
            {
                return efaObj.fileInfo.FullName;
            }
            return null;
        }

        // Načte seznam příloh z UBL XML vybraného dokladu.
        private void loadAttachments(string file)
        {
            lbAtt.BeginUpdate();
            try
            {
                lbAtt.Items.Clear();
                if (file == null)
                {
                    return;
                }
                // The attachments are read from inside the XML file on disk, so changes saved by
                // the add and remove handlers show up here.
                foreach (string name in ublAttDocument.GetAttachmentList(formReceive.loadXml(file)))
                {
                    lbAtt.Items.Add(name);
                }
                if (lbAtt.Items.Count > 0)
                {
                    // The last entry is preselected so the remove button has a target without an
                    // extra click.
                    lbAtt.SelectedIndex = lbAtt.Items.Count - 1;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Chyba načítania príloh", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                lbAtt.EndUpdate();
                updateAttButtons();
            }
        }

        private void updateAttButtons()
        {
            // Both buttons stay off during a send, and removing also needs at least one listed
            // attachment.
            bool hasFile = !_busy && getSelectedFile() != null;
            bAddAtt.Enabled = hasFile;
            bRemAtt.Enabled = hasFile && lbAtt.Items.Count > 0;
        }

        // Pridanie vybraných súborov ako príloh do XML faktúry; pri chybe sa súbor nemení.
        private void bAddAtt_Click(object sender, EventArgs e)
        {
            string selectedFile = getSelectedFile();
            if (selectedFile == null)
            {
                return;
            }
            if (ofdAtt.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }
            // Every chosen file is checked first; if any one is refused, nothing is added.
            string[] refused = ofdAtt.FileNames.Where(f => !ublAttDocument.IsAllowedFile(f)).ToArray();
            if (refused.Length > 0)
            {
                MessageBox.Show("Nepovolený typ prílohy (povolené: PDF, PNG, JPG, CSV, XLSX, ODS):\n\n" +
                    string.Join("\n", refused.Select(Path.GetFileName)), "Pridanie prílohy", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            Cursor = Cursors.WaitCursor;
            try
            {
                // All chosen files are added to one in-memory document, which is written with a
                // single save at the end.
                XmlDocument xmlDoc = formReceive.loadXml(selectedFile);
                foreach (string fileName in ofdAtt.FileNames)
                {
                    ublAttDocument.AddBinaryAttachment(xmlDoc, fileName);
                }
                formReceive.saveXml(xmlDoc, selectedFile);
            }
            catch (Exception ex)
            {
                Cursor = Cursors.Default;
                MessageBox.Show(ex.Message, "Chyba pridania prílohy", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
            // The list is reloaded after both success and failure, so it shows what is actually in
            // the file.
            loadAttachments(selectedFile);
        }

        private void bRemAtt_Click(object sender, EventArgs e)
        {
            string selectedFile = getSelectedFile();
            // The text of the list entry is passed to RemoveAttachment as the attachment
            // identifier.
            string attId = lbAtt.SelectedItem as string;
            if (selectedFile == null)
            {
                return;
            }
            if (attId == null)
            {
                MessageBox.Show("Vyberte prílohu, ktorú chcete odobrať.", "Odobratie prílohy", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            try
            {
                XmlDocument xmlDoc = formReceive.loadXml(selectedFile);
                ublAttDocument.RemoveAttachment(xmlDoc, attId);
                formReceive.saveXml(xmlDoc, selectedFile);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Chyba odobratia prílohy", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            loadAttachments(selectedFile);
        }

        // Odoslanie vybranej faktúry pošťákovi; po úspechu sa súbor presunie do archívu (OdfArchivPath).
        private async void bSend_Click(object sender, EventArgs e)
        {
            // Ignores a second click that arrives while an earlier send is still awaiting.
            if (_busy)
            {
                return;
            }
            string file = getSelectedFile();
            if (file == null)
            {
                MessageBox.Show("Vyberte faktúru, ktorú chcete odoslať.", "Odoslanie faktúr", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            // The API access settings are checked before anything touches the file or the archive
            // folder.
            if (!efaCoreAPI.IsValidBaseUrl(parImp.BaseUrl) || string.IsNullOrEmpty(parImp.ClientId) || string.IsNullOrEmpty(parImp.ClientSec))
            {
                MessageBox.Show("Nie je nastavený prístup k API pošťáka.\n\nV Nastavení vyplňte BaseUrl (SAPI-SK), Klient ID a Klient Sec.",
                    "Odoslanie faktúr", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            string archivPath;
            try
            {
                archivPath = getOdfPath(parImp.OdfArchivPath);
                // A missing archive folder is created here; if that fails, the send stops before
                // any network call.
                if (archivPath != null && !Directory.Exists(archivPath))
                {
                    Directory.CreateDirectory(archivPath);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Odoslanie faktúr", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (archivPath == null)
            {
                MessageBox.Show("Nie je nastavený archívny priečinok vydaných faktúr (ODF).\n\nNastavte ho v Nastavení.",
                    "Odoslanie faktúr", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            string fileName = Path.GetFileName(file);
            setBusyState(true);
            try
            {
                // The raw file text is what gets sent and hashed; the parsed document is used only
                // to read metadata.
                string xml = File.ReadAllText(file);
                XmlDocument xmlDocument = formReceive.loadXml(file);
                XmlNamespaceManager nsm = formReceive.createNsm(xmlDocument);
                bool creditNote = xmlDocument.DocumentElement.LocalName == "CreditNote";
                string docUuid = formReceive.getXmlText(xmlDocument, nsm, "/*/cbc:UUID");
                // Rovnaky subor da rovnaky kluc, takze opakovane odoslanie je jedno doruceni.
                string idempotencyKey = efaCoreAPI.UuidFromText(xml);
                // DocumentId takes the UBL UUID when there is one; a file without cbc:UUID is sent
                // with DocumentId equal to idempotencyKey.
                efaSapiDocument doc = new efaSapiDocument
                {
                    DocumentId = docUuid != "" ? docUuid : idempotencyKey,
                    DocumentTypeId = creditNote ? DOCTYPE_CREDITNOTE : DOCTYPE_INVOICE,
                    ProcessId = PROCESS_BILLING,
                    SenderParticipantId = parImp.PeppolId,
                    ReceiverParticipantId = ublDocCore.endpointId(xmlDocument, nsm, "/*/cac:AccountingCustomerParty/cac:Party"),
                    CreationDateTimeUtc = DateTime.UtcNow,
                    Xml = xml
                };
                tsslInfo.Text = "Odosielam " + fileName + " …";
                efaSendResult result;
                using (efaCoreAPI api = new efaCoreAPI(parImp.BaseUrl, parImp.ClientId, parImp.ClientSec))
                {
                    result = await api.SendDocumentAsync(doc, idempotencyKey);
                }
                // A success response without an ID counts as failure, so the file stays in the
                // export folder and is not archived.
                if (string.IsNullOrEmpty(result.DocumentId))
                {
                    throw new efaApiException(0, "Pošťák nevrátil ID dokumentu (stav " + result.Status + ").");
                }
                // The file is archived only after the API has returned an ID; an exception here is
                // reported the same way as a failed send.
                formReceive.moveToArchiv(file, archivPath);
                tsslInfo.Text = "Odoslané: " + fileName + ", ID pošťáka: " + result.DocumentId + ", stav: " + result.Status;
            }
            catch (Exception ex)
            {
                tsslInfo.Text = "Odoslanie " + fileName + " zlyhalo.";
                MessageBox.Show(ex.Message + "\n\nSúbor zostáva v exportnom priečinku.", "Chyba odoslania faktúry", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                setBusyState(false);
            }
            // _busy is already false at this point, so this Close passes through FormClosing
            // without another prompt.
            if (_cancel)
            {
                Close();
                return;
            }
            // Stops here if the form was disposed while the send was awaiting.
            if (this.IsDisposed)
            {
                return;
            }
            // Reloading overwrites the status label with the invoice count, so the send result is
            // saved first and put back afterwards.
            string info = tsslInfo.Text;
            loadeFaFromExport(parImp, false);
            tsslInfo.Text = info;
        }

        private void bReload_Click(object sender, EventArgs e)
        {
            loadeFaFromExport(parImp, true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            // The connection opened in formSend_Shown is released together with the form.
            if (disposing && _sCon != null)
            {
                _sCon.Dispose();
            }
            base.Dispose(disposing);
        }

		private void InitializeComponent()
		{
			gbAtt = new GroupBox();
			lbAtt = new ListBox();
			bAddAtt = new Button();
			bRemAtt = new Button();
			gbEdoc = new GroupBox();
			bReload = new Button();
			bCancel = new Button();
			bSend = new Button();
			lvFa = new ListView();
			chFileName = new ColumnHeader();
			chDocId = new ColumnHeader();
			chDocOder = new ColumnHeader();
			chDocDic = new ColumnHeader();
			bSett = new Button();
			ofdAtt = new OpenFileDialog();
			statusStrip1 = new StatusStrip();
			tsslInfo = new ToolStripStatusLabel();
			gbAtt.SuspendLayout();
			gbEdoc.SuspendLayout();
			statusStrip1.SuspendLayout();
			SuspendLayout();
			// 
			// gbAtt
			// 
			gbAtt.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			gbAtt.Controls.Add(lbAtt);
			gbAtt.Controls.Add(bAddAtt);
			gbAtt.Controls.Add(bRemAtt);
			gbAtt.Location = new Point(5, 257);
			gbAtt.Name = "gbAtt";
			gbAtt.Size = new Size(775, 95);
			gbAtt.TabIndex = 2;
			gbAtt.TabStop = false;
			gbAtt.Text = "Prílohy k vydanej faktúre  ";
			// 
			// lbAtt
			// 
			lbAtt.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			lbAtt.FormattingEnabled = true;
			lbAtt.Location = new Point(7, 20);
			lbAtt.Name = "lbAtt";
			lbAtt.Size = new Size(666, 69);
			lbAtt.TabIndex = 0;
			// 
			// bAddAtt
			// 
			bAddAtt.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			bAddAtt.Enabled = false;
			bAddAtt.ImeMode = ImeMode.NoControl;
			bAddAtt.Location = new Point(679, 20);
			bAddAtt.Name = "bAddAtt";
			bAddAtt.Size = new Size(88, 32);
			bAddAtt.TabIndex = 1;
			bAddAtt.Text = "Pridať";
			bAddAtt.UseVisualStyleBackColor = true;
			bAddAtt.Click += bAddAtt_Click;
			// 
			// bRemAtt
			// 
			bRemAtt.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			bRemAtt.Enabled = false;
			bRemAtt.ImeMode = ImeMode.NoControl;
			bRemAtt.Location = new Point(679, 56);
			bRemAtt.Name = "bRemAtt";
			bRemAtt.Size = new Size(88, 32);
			bRemAtt.TabIndex = 2;
			bRemAtt.Text = "Odobrať";
			bRemAtt.UseVisualStyleBackColor = true;
			bRemAtt.Click += bRemAtt_Click;
			// 
			// gbEdoc
			// 
			gbEdoc.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			gbEdoc.Controls.Add(bReload);
			gbEdoc.Controls.Add(bCancel);
			gbEdoc.Controls.Add(bSend);
			gbEdoc.Controls.Add(lvFa);
			gbEdoc.Controls.Add(bSett);
			gbEdoc.Location = new Point(5, 1);
			gbEdoc.Name = "gbEdoc";
			gbEdoc.Size = new Size(775, 250);
			gbEdoc.TabIndex = 3;
			gbEdoc.TabStop = false;
			gbEdoc.Text = " Zoznam vydaných faktúr na odoslanie";
			// 
			// bReload
			// 
			bReload.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			bReload.Location = new Point(679, 95);
			bReload.Name = "bReload";
			bReload.Size = new Size(88, 29);
			bReload.TabIndex = 2;
			bReload.Text = "Znovu načítať";
			bReload.UseVisualStyleBackColor = true;
			bReload.Click += bReload_Click;
			// 
			// bCancel
			// 
			bCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			bCancel.DialogResult = DialogResult.Cancel;
			bCancel.ImeMode = ImeMode.NoControl;
			bCancel.Location = new Point(679, 57);
			bCancel.Name = "bCancel";
			bCancel.Size = new Size(88, 32);
			bCancel.TabIndex = 1;
			bCancel.Text = "Zrušiť";
			bCancel.UseVisualStyleBackColor = true;
			// 
			// bSend
			// 
			bSend.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			bSend.ImeMode = ImeMode.NoControl;
			bSend.Location = new Point(679, 19);
			bSend.Name = "bSend";
			bSend.Size = new Size(88, 32);
			bSend.TabIndex = 0;
			bSend.Text = "Odoslať";
			bSend.UseVisualStyleBackColor = true;
			bSend.Click += bSend_Click;
			// 
			// lvFa
			// 
			lvFa.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			lvFa.Columns.AddRange(new ColumnHeader[] { chFileName, chDocId, chDocOder, chDocDic });
			lvFa.HideSelection = false;
			lvFa.Location = new Point(7, 19);
			lvFa.Name = "lvFa";
			lvFa.Size = new Size(666, 225);
			lvFa.TabIndex = 5;
			lvFa.UseCompatibleStateImageBehavior = false;
			lvFa.SelectedIndexChanged += listView1_SelectedIndexChanged;
			// 
			// bSett
			// 
			bSett.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			bSett.ImeMode = ImeMode.NoControl;
			bSett.Location = new Point(679, 212);
			bSett.Name = "bSett";
			bSett.Size = new Size(88, 32);
			bSett.TabIndex = 4;
			bSett.Text = "Nastavenie";
			bSett.UseVisualStyleBackColor = true;
			bSett.Click += bSett_Click;
			// 
			// statusStrip1
			// 
			statusStrip1.Items.AddRange(new ToolStripItem[] { tsslInfo });
			statusStrip1.Location = new Point(0, 355);
			statusStrip1.Name = "statusStrip1";
			statusStrip1.Size = new Size(784, 22);
			statusStrip1.TabIndex = 4;
			statusStrip1.Text = "statusStrip1";
			// 
			// tsslInfo
			// 
			tsslInfo.Name = "tsslInfo";
			tsslInfo.Size = new Size(16, 17);
			tsslInfo.Text = "...";
			// 
			// formSend
			// 
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(784, 377);
			Controls.Add(statusStrip1);
			Controls.Add(gbEdoc);
			Controls.Add(gbAtt);
			MaximizeBox = false;
			MinimizeBox = false;
			MinimumSize = new Size(800, 416);
			Name = "formSend";
			StartPosition = FormStartPosition.CenterScreen;
			Text = "formSend";
			Shown += formSend_Shown;
			gbAtt.ResumeLayout(false);
			gbEdoc.ResumeLayout(false);
			statusStrip1.ResumeLayout(false);
			statusStrip1.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
