/*
 * Downloads received UBL invoices from a web API into an import directory, lists them with
 * supplier data read from the XML, and imports the selected ones into the database through the
 * settings, series and import helpers. The caller sets the four SQL properties before showing the
 * form. The Shown handler opens one connection, loads the parameters into parImp and starts the
 * download, and each later action reads parImp again. The list is always rebuilt from the import
 * directory, not from API results. After a successful import the invoice is acknowledged to the
 * API and moved to the archive directory. The _busy and _cancel flags coordinate the two async
 * loops with closing of the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using belmeLin;

namespace torteDor
{
    /// <summary>
    /// Přijetí UBL faktur z API poskytovatele.
    ///
    /// Faktury, ktere jeste v importnim adresari nejsou, se stahnou
    /// a ulozi se jako ProviderDocumentId.xml do importniho adresare.
    /// Vybrane faktury se zpracuji tlacitkem Spracovať (posle se potvrzeni
    /// a soubor se presune do DOF/ArchivPath); tlacitkem Znovu načítať se seznam znovu nacte z API.
    /// Pokud API neni nastavene nebo se nezdari, zobrazi se jen
    /// faktury ulozene v importnim adresari.
    ///
    /// Soubory stazene z API se dedupuji i proti souborum presunutym v archivu (DOF:ArchivPath);
    /// takove faktury se v API jen dodatecne potvrdi. Faktury uz potvrzene v API se nestahuji.
    /// </summary>
	public class formReceive : Form
	{
		private IContainer components;

		private GroupBox gbAtt;

		private GroupBox gbEdoc;

		private OpenFileDialog ofdAtt;

		private ListBox lbAtt;

		private Button bSaveAtt;

		private StatusStrip statusStrip1;

		private ToolStripStatusLabel tsslInfo;

		private Button bSett;

		private ListView lvFa;

		private ColumnHeader chFileName;

		private ColumnHeader chDocId;

		private ColumnHeader chDocOder;

		private ColumnHeader chDocDic;

		private Button bCancel;

		private Button bLoad;

		private Button bReload;

        /// <summary>
        /// Opened once in the Shown handler and disposed in Dispose. Every database call and dialog
        /// on this form reuses it, so it must stay open while the form lives.
        /// </summary>
        private SqlConnection _sCon;

        /// <summary>
        /// Import parameters read from the database: paths, file mask, API credentials, PeppolId
        /// and document series. They are loaded on Shown and reloaded after the settings dialog;
        /// each action reads the current value.
        /// </summary>
        private ParametryImportu parImp;

        /// <summary>
        /// True while loadeFaFromAPI or bLoad_Click runs. It blocks a second run, disables the main
        /// buttons and makes FormClosing ask before closing.
        /// </summary>
        private bool _busy;

        /// <summary>
        /// Set when the user confirms closing during a run. Both loops test it before each item,
        /// and after the loop they call Close again, which then succeeds because _busy is false by
        /// then.
        /// </summary>
        private bool _cancel;

        private SaveFileDialog sfdAtt;

        private Button bShowLog;

        private Button bRemAtt;

        private Button bRemFa;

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
		public formReceive()
		{
			// The designer fills lbAtt with sample items, so the list is cleared right after the
			// controls are built.
			InitializeComponent();
			lbAtt.Items.Clear();
			lbAtt.MultiColumn = false;
			lbAtt.SelectionMode = SelectionMode.One;
			ofdAtt.Title = "Vyberte prílohu";
			ofdAtt.FileName = string.Empty;
			ofdAtt.Filter = "Podporované prílohy (*.pdf;*.png;*.jpg;*.jpeg;*.csv;*.xlsx;*.ods)|*.pdf;*.png;*.jpg;*.jpeg;*.csv;*.xlsx;*.ods|PDF (*.pdf)|*.pdf|Obrázky (*.png;*.jpg;*.jpeg)|*.png;*.jpg;*.jpeg|Tabuľky (*.csv;*.xlsx;*.ods)|*.csv;*.xlsx;*.ods";
			ofdAtt.FilterIndex = 1;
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
            chDocOder.Text = "Dodávateľ";
            chDocOder.Width = 250;
            chDocDic.Text = "DIČ dodávateľa";
            chDocDic.Width = 105;
            // Hooked here rather than in InitializeComponent, so the busy check applies to every
            // close, including the Close calls the async loops make after a cancel.
            FormClosing += formReceive_FormClosing;
            FormSizeStore.Attach(this);
			// Runs with nothing selected, so Save starts disabled.
			updateAttButtons();
		}

        private void bSett_Click(object sender, EventArgs e)
        {
            // The dialog edits parameters through the shared connection. The form only rereads
            // them afterwards.
            using (efaParam efaParam = new efaParam ())
            {
                efaParam.SqlConn = this._sCon;
                efaParam.ShowDialog();
            } 
            try
            {   
                // Reloaded whatever the dialog returned, so new paths or credentials take effect
                // on the next reload or processing. If loading fails, the previous parImp object
                // stays in use.
                parImp = efaConfigObj.GetParamsFromDB(new ParametryImportu(), _sCon);
            }
            catch (Exception ex)
            {
                MessageBox.Show (ex.Message, "Chyba načítania parametrov", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void formReceive_Shown(object sender, EventArgs e)
        {

            // One connection is opened for the life of the form and shared with the settings
            // dialog, the series dialog and the import. It is closed here when opening fails, else
            // in Dispose.
            _sCon = new SqlConnection(gdata.GetConnStringData(this.SqlName, this.SqlDb, this.SqlLogin, this.SqlPass));
            try
            {
                // If Open or the parameter load throws, the connection is closed and the form
                // closes before it ever shows the list.
                this._sCon.Open();
                parImp = new ParametryImportu();
                parImp = efaConfigObj.GetParamsFromDB(parImp, _sCon);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Chyba pripojenia k MS SQL Serveru", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this._sCon.Close();
                Close();
                return;
            }
            // parImp must be loaded before this line, because the title shows its BaseUrl.
            this.Text = "Spracovanie eFaktúr on " + this.SqlName + " API " + this.parImp.BaseUrl;
            // This is an async void call and is not awaited, so Shown returns while the download
            // continues on the UI thread between awaits.
            loadeFaFromAPI(parImp);
        }

        private void formReceive_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Pokud se stahuje nebo zpracovava, zeptame se na preruseni.
            if (!_busy)
            {
                return;
            }
            // Closing is always refused while busy. The real close happens later, when a loop sees
            // _cancel, clears busy and calls Close.
            e.Cancel = true;
            // The question is asked only once. Further close attempts during the same run are
            // refused silently until the current invoice finishes.
            if (!_cancel && MessageBox.Show(
                "Prebieha sťahovanie alebo spracovanie faktúr. Prerušiť?\n\nRozpracovaná faktúra sa ešte dokončí.",
                "Príjem faktúr", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                _cancel = true;
                tsslInfo.Text = "Prerušujem…";
            }
        }

        // Stazeni prijatych faktur z API do importniho adresare.
        // ListView se plni az po stazeni faktur. Pri nedostupnosti API se zobrazi jen doklady
        // jiz ulozene v importnim adresari.
        private async void loadeFaFromAPI(ParametryImportu pImp)
        {
            // Guards against reentry from the reload button or a repeated Shown while a download
            // or processing run is in progress.
            if (_busy)
            {
                return;
            }
            string importPath;
            string pathErr = checkImportPath(pImp, out importPath);
            // Without a usable import directory nothing can be saved. loadeFaFromImport then runs
            // the same check again, fails it and leaves the list empty.
            if (pathErr != null)
            {
                MessageBox.Show(pathErr + "\n\nNastavte dočasný priečinok pre import v Nastavení.",
                    "Príjem faktúr", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                loadeFaFromImport(pImp);
                return;
            }
            string baseUrl = pImp.BaseUrl;
            string clientId = pImp.ClientId;
            string clientSec = pImp.ClientSec;
            // All three settings are required. Missing credentials fall back to showing only files
            // that are already downloaded.
            if (!efaCoreAPI.IsValidBaseUrl(baseUrl) || string.IsNullOrEmpty(clientId) || string.IsNullOrEmpty(clientSec))
            {
                MessageBox.Show("Nie je nastavený prístup k API pošťáka.\n\nV Nastavení vyplňte BaseUrl (SAPI-SK), Klient ID a Klient Sec." +
                    "\nZobrazia sa len faktúry už uložené v importnom priečinku.", "Príjem faktúr", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                loadeFaFromImport(pImp);
                return;
            }
            // A null archive path only disables the dedup against the archive. Downloading still
            // works.
            string archivPath = getArchivPath(pImp); // pri chybe/nenastaveni se dedup proti archivu preskoci.

            // cntExist counts three cases: already acknowledged in the API, already in the
            // archive, and already in the import directory. For 5 listed invoices with one of each
            // and 2 downloads, the status reads total 5, new 2, existing 3, errors 0, plus late
            // acknowledgements 1 if the archive acknowledgement succeeded.
            int cntNew = 0;
            int cntExist = 0;
            int cntErr = 0;
            int cntAck = 0;
            int total = 0;
            List<string> errors = new List<string>();
            string fatalErr = null;
            // Busy is set before the first await, so the buttons are disabled and closing is
            // guarded for the whole network run.
            setBusyState(true);
            try
            {
                // Disposing the client at the end of the using block also ends the download
                // session. A failure to get a token or the list lands in the outer catch as
                // fatalErr.
                using (efaCoreAPI api = new efaCoreAPI(baseUrl, clientId, clientSec))
                {
                    tsslInfo.Text = "Prihlasujem sa k " + api.BaseUrl + " …";
                    await api.GetAccessTokenAsync(false);
                    tsslInfo.Text = "Načítavam zoznam doručených faktúr…";
                    List<efaReceivedDocInfo> list = await api.ReceiveListAsync(pImp.PeppolId, 50);
                    total = list.Count;
                    for (int i = 0; i < list.Count; i++)
                    {
                        // Cancel is checked only between documents, so a download that has started
                        // always finishes and is saved.
                        if (_cancel)
                        {
                            break;
                        }
                        efaReceivedDocInfo info = list[i];
                        if (isAcknowledged(info.Status))
                        {
                            // Faktura uz byla v API potvrzena jako zpracovana.
                            cntExist++;
                            continue;
                        }
                        // The file name comes from the provider ID, not the invoice number.
                        // bLoad_Click later sends the file name without its extension back as the
                        // ID to acknowledge.
                        string doc_fileName = safeFileName(info.ProviderDocumentId) + ".xml";
                        string file = Path.Combine(importPath, doc_fileName);
                        // Uz zpracovana a presunuta do archivu - jen dodatecne potvrzeni.
                        if (archivPath != null && File.Exists(Path.Combine(archivPath, doc_fileName)))
                        {
                            cntExist++;
                            try
                            {
                                await api.AcknowledgeAsync(info.ProviderDocumentId, pImp.PeppolId);
                                cntAck++;
                            }
                            catch (Exception ex)
                            {
                                cntErr++;
                                errors.Add(info.ProviderDocumentId + ": potvrdenie spracovania zlyhalo – " + ex.Message);
                            }
                            continue;
                        }
                        // An existing import file is kept as it is, even if it was edited or
                        // failed to import earlier. Only the Odstrániť button removes it so that
                        // it can be downloaded again.
                        if (File.Exists(file))
                        {
                            cntExist++;
                            continue;
                        }
                        tsslInfo.Text = string.Format("Sťahujem {0}/{1}: {2}", i + 1, list.Count,
                            (string.IsNullOrEmpty(info.DocumentId) ? info.ProviderDocumentId : info.DocumentId));
                        // A failure on one document is collected and counted, and the loop moves
                        // on to the next document.
                        try
                        {
                            efaReceivedDocument doc = await api.GetReceivedDocumentAsync(info.ProviderDocumentId, pImp.PeppolId);
                            saveReceivedDocument(doc, file);
                            cntNew++;
                        }
                        catch (Exception ex)
                        {
                            cntErr++;
                            string idList = string.IsNullOrEmpty(info.DocumentId) ? "" : info.DocumentId + " / ";
                            errors.Add(idList + info.ProviderDocumentId + ": " + ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                fatalErr = ex.Message;
            }
            finally
            {
                // Busy is cleared in finally, so a fatal error does not leave the buttons
                // disabled. The cancel and dispose checks below depend on busy already being
                // false.
                setBusyState(false);
            }
            // Close succeeds now because _busy is false. The list is not refreshed, since the form
            // is going away.
            if (_cancel)
            {
                Close();
                return;
            }
            // The form can be disposed while an await is pending. Touching controls after that
            // would throw, so the method stops here.
            if (this.IsDisposed)
            {
                return;
            }
            // Plneni listu vzdy z obsahu importniho adresare (nove + drive ulozene + predchozi chyby).
            loadeFaFromImport(pImp);
            if (fatalErr != null)
            {
                tsslInfo.Text = "Stiahnutie faktúr z API sa nepodarilo.";
                MessageBox.Show(fatalErr + "\n\nZobrazia sa len faktúry už uložené v importnom priečinku.",
                    "Chyba príjmu faktúr", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            tsslInfo.Text = string.Format("Doručené: {0}, novo stiahnuté: {1}, už stiahnuté skôr: {2}, chyba: {3}",
                total, cntNew, cntExist, cntErr)
                + (cntAck > 0 ? ", dodatočne potvrdené: " + cntAck : "");
            if (cntErr > 0)
            {
                // Only the first 10 messages are shown, and an ellipsis marks that more were
                // collected.
                MessageBox.Show("Niektoré faktúry sa nepodarilo stiahnuť alebo potvrdiť (" + cntErr + "):\n\n" +
                    string.Join("\n", errors.Take(10)) + (errors.Count > 10 ? "\n…" : ""),
                    "Príjem faktúr", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        // Vraci null, kdyz je importni adresar dostupny (pripadne ho vytvori), jinak text chyby k zobrazeni.
        private static string checkImportPath(ParametryImportu pImp, out string importPath)
        {
            // importPath is always assigned, and stays null whenever an error text is returned.
            importPath = null;
            string raw = pImp == null ? null : pImp.DofImportPath;
            // A lone backslash is treated the same as an empty setting.
            if (string.IsNullOrWhiteSpace(raw) || raw.Trim() == "\\")
            {
                return "Nie je nastavený dočasný priečinok pre import prijatých faktúr.";
            }
            try
            {
                // GetFullPath resolves a relative setting against the current directory. It throws
                // for malformed paths, and the catch turns that into the returned message.
                raw = Path.GetFullPath(raw.Trim());
                if (!Directory.Exists(raw))
                {
                    // A missing directory is created, so a valid but new path passes the check.
                    Directory.CreateDirectory(raw);
                }
            }
            catch (Exception ex)
            {
                return "Priečinok pre import prijatých faktúr nie je dostupný:\n" + raw + "\n\n" + ex.Message;
            }
            importPath = raw;
            return null;
        }

        // Vraci null, kdyz je archivni adresar DOF pouzitelny (pripadne ho vytvori), jinak text chyby k zobrazeni.
        private string checkDofArchivPath(string importPath, out string archivPath)
        {
            // Reads the field parImp rather than a parameter, so the archive path comes from the
            // current settings while importPath comes from the caller.
            archivPath = getArchivPath(parImp);
            if (archivPath == null)
            {
                return "Nie je nastavený archívny priečinok prijatých faktúr (DOF).";
            }
            try
            {
                // Trailing backslashes and letter case are ignored in the comparison, so C:\Imp\
                // and c:\imp count as the same folder. Archiving into the import folder would
                // leave processed files listed.
                if (string.Equals(archivPath.TrimEnd('\\'), importPath.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase))
                {
                    return "Archívny priečinok DOF je rovnaký ako importný priečinok:\n" + archivPath;
                }
                if (!Directory.Exists(archivPath))
                {
                    Directory.CreateDirectory(archivPath);
                }
            }
            catch (Exception ex)
            {
                return "Archívny priečinok DOF nie je dostupný:\n" + archivPath + "\n\n" + ex.Message;
            }
            return null;
        }

        // Vrati archivni adresar DOF, nebo null kdyz neni nastaven/nedostupny
        private static string getArchivPath(ParametryImportu pImp)
        {
            // A lone backslash and a blank value both mean the setting is missing. Malformed paths
            // also return null, so callers see no difference between unset and invalid.
            string raw = pImp == null ? null : pImp.DofArchivPath;
            if (string.IsNullOrWhiteSpace(raw) || raw.Trim() == "\\")
            {
                return null;
            }
            try
            {
                return Path.GetFullPath(raw.Trim());
            }
            catch (Exception)
            {
                return null;
            }
        }

        // ACKNOWLEDGED = jiz potvrzena jako zpracovana -> bez stahovani.
        private static bool isAcknowledged(string status)
        {
            // Two status spellings are accepted, in any letter case. A null status matches neither
            // and counts as not acknowledged.
            return string.Equals(status, "ACKNOWLEDGED", StringComparison.OrdinalIgnoreCase)
                || string.Equals(status, "ACKED", StringComparison.OrdinalIgnoreCase);
        }

        // ID pouzite jako nazev souboru - nahrazeni nepovolenych znaku a omezeni delky
        private static string safeFileName(string id)
        {
            // A null ID becomes an empty builder, which ends in the GUID branch below.
            StringBuilder stringBuilder = new StringBuilder(id ?? string.Empty);
            char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
            // Each character that Windows forbids in file names becomes an underscore. For
            // example, A/B:7. becomes A_B_7. after this loop and A_B_7 after the trim below.
            for (int i = 0; i < stringBuilder.Length; i++)
            {
                if (Array.IndexOf(invalidFileNameChars, stringBuilder[i]) >= 0)
                {
                    stringBuilder[i] = '_';
                }
            }
            // Trailing dots and spaces are trimmed because Windows does not allow a file name to
            // end with them.
            string name = stringBuilder.ToString().Trim().TrimEnd('.');
            if (name.Length > 150)
            {
                // The name is cut to 150 characters and not trimmed again after the cut.
                name = name.Substring(0, 150);
            }
            if (name.Length != 0)
            {
                return name;
            }
            // A name that is empty after cleaning gets a random GUID, so the same document gets a
            // new name on every download and the import-directory dedup does not match it.
            return Guid.NewGuid().ToString();
        }

        // Ulozeni UBL payload jako UTF-8 souboru.
        // Pokud API vrati text, vlastni serializace po nacteni zaruci spravnou deklaraci kodovani.
        private static void saveReceivedDocument(efaReceivedDocument doc, string file)
        {
            byte[] data;
            // Raw bytes are written unchanged when the API supplies them.
            if (doc.PayloadBytes != null)
            {
                data = doc.PayloadBytes;
            }
            else
            {
                try
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    // The document is not allowed to fetch external resources while it is parsed.
                    // Whitespace is kept, so the saved text matches what was received.
                    xmlDocument.XmlResolver = null;
                    xmlDocument.PreserveWhitespace = true;
                    xmlDocument.LoadXml(doc.PayloadText);
                    if (xmlDocument.FirstChild is XmlDeclaration xmlDeclaration)
                    {
                        // Save writes the bytes in the encoding named by the declaration. Forcing
                        // UTF-8 keeps the declaration consistent with the bytes. A document
                        // without a declaration is also saved as UTF-8.
                        xmlDeclaration.Encoding = "UTF-8";
                    }
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        xmlDocument.Save(memoryStream);
                        data = memoryStream.ToArray();
                    }
                }
                catch (XmlException)
                {
                    // Text that is not well-formed XML is still stored, as UTF-8 without a BOM.
                    // loadeFaFromImport then lists it as a red error row.
                    data = new UTF8Encoding(false).GetBytes(doc.PayloadText);
                }
            }
            // The data is written to a .tmp file first, so a failed write never leaves a partial
            // file under the .xml name that the listing and dedup look for.
            string tmpFile = file + ".tmp";
            File.WriteAllBytes(tmpFile, data);
            // File.Move throws when the target exists, so any old file is deleted first.
            if (File.Exists(file))
            {
                File.Delete(file);	// remove possible existing soubor
            }
            File.Move(tmpFile, file);
        }

        // Načte list prijatých faktúr z importního adresáře
        // (lvFa: Tag = cesta k souboru, Name = cesta k souboru pro snazší vyhledávání).
        private void loadeFaFromImport(ParametryImportu pImp)
        {
            Cursor = Cursors.WaitCursor;
            lvFa.BeginUpdate();
            try
            {
                // Both lists are cleared before the path check, so an unusable directory leaves
                // them empty rather than stale.
                lvFa.Items.Clear();
                lbAtt.Items.Clear();
                string importPath;
                string pathErr = checkImportPath(pImp, out importPath);
                if (pathErr != null)
                {
                    return;
                }
                // The mask comes from the parameters, with *.xml as the default. Only the top
                // directory is scanned, and the order is by name, ignoring letter case.
                string mask = string.IsNullOrWhiteSpace(pImp.ImportMaskXml) ? "*.xml" : pImp.ImportMaskXml;
                string[] files = Directory.GetFiles(importPath, mask, SearchOption.TopDirectoryOnly);
                Array.Sort(files, StringComparer.OrdinalIgnoreCase);
                foreach (string file in files)
                {
                    ListViewItem listViewItem = new ListViewItem(Path.GetFileName(file));
                    // Name always holds the path, and bRemFa and bLoad read it, so error rows can
                    // still be deleted or processed. Tag is set only for rows that parse, and
                    // getSelectedFile uses Tag, so error rows show no attachments.
                    listViewItem.Name = file;
                    try
                    {
                        XmlDocument xmlDocument = loadXml(file);
                        XmlElement documentElement = xmlDocument.DocumentElement;
                        // Only the local name of the root element is checked. Any XML with a root
                        // named Invoice or CreditNote, in any namespace, is accepted.
                        if (documentElement == null || (documentElement.LocalName != "Invoice" && documentElement.LocalName != "CreditNote"))
                        {
                            throw new InvalidOperationException("Súbor nie je UBL Invoice ani CreditNote.");
                        }
                        XmlNamespaceManager nsm = createNsm(xmlDocument);
                        // getXmlText returns an empty string for a missing node, which is what the
                        // two fallbacks below test for.
                        string docId = getXmlText(xmlDocument, nsm, "/*/cbc:ID");
                        string supplier = getXmlText(xmlDocument, nsm, "/*/cac:AccountingSupplierParty/cac:Party/cac:PartyLegalEntity/cbc:RegistrationName");
                        if (supplier == string.Empty)
                        {
                            supplier = getXmlText(xmlDocument, nsm, "/*/cac:AccountingSupplierParty/cac:Party/cac:PartyName/cbc:Name");
                        }
                        // The VAT-scheme tax ID is preferred. Otherwise the first PartyTaxScheme
                        // CompanyID in document order is used.
                        string dic = getXmlText(xmlDocument, nsm, "/*/cac:AccountingSupplierParty/cac:Party/cac:PartyTaxScheme[cac:TaxScheme/cbc:ID='VAT']/cbc:CompanyID");
                        if (dic == string.Empty)
                        {
                            dic = getXmlText(xmlDocument, nsm, "/*/cac:AccountingSupplierParty/cac:Party/cac:PartyTaxScheme/cbc:CompanyID");
                        }
                        listViewItem.SubItems.Add(docId);
                        listViewItem.SubItems.Add(supplier);
                        listViewItem.SubItems.Add(dic);
                        listViewItem.Tag = file;
                        if (documentElement.LocalName == "CreditNote")
                        {
                            listViewItem.ToolTipText = "Dobropis";
                        }
                    }
                    catch (Exception ex)
                    {
                        // Error rows keep the same four columns, with the exception message in the
                        // supplier column.
                        listViewItem.SubItems.Add("(chyba)");
                        listViewItem.SubItems.Add(ex.Message);
                        listViewItem.SubItems.Add(string.Empty);
                        listViewItem.ForeColor = Color.Red;
                        listViewItem.ToolTipText = ex.Message;
                        listViewItem.Tag = null;
                    }
                    lvFa.Items.Add(listViewItem);
                }
            }
            catch (Exception ex)
            {
                // Only directory-level failures, such as a bad mask or an unreadable folder, reach
                // here. Per-file failures become red rows.
                MessageBox.Show(ex.Message, "Chyba načítania prijatých faktúr", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                lvFa.EndUpdate();
                Cursor = Cursors.Default;
                // Runs in finally, because the selection and the attachment list have just been
                // cleared.
                updateAttButtons();
            }
        }

        // Blokace UI podle toho, jestli se prave stahuje/zpracovava.
        private void setBusyState(bool busy)
        {
            _busy = busy;
            UseWaitCursor = busy;
            // These four controls are switched together. updateAttButtons reads _busy, so it is
            // called after _busy is set.
            bLoad.Enabled = !busy;
            bSett.Enabled = !busy;
            bReload.Enabled = !busy;
            lvFa.Enabled = !busy;
            updateAttButtons();
        }

        internal static XmlNamespaceManager createNsm(XmlDocument xmlDocument)
        {
            XmlNamespaceManager nsm = new XmlNamespaceManager(xmlDocument.NameTable);
            // Only the cac and cbc prefixes are registered, and every XPath on this form relies on
            // them.
            nsm.AddNamespace("cac", ublAttDocument.NS_CAC);
            nsm.AddNamespace("cbc", ublAttDocument.NS_CBC);
            return nsm;
        }

        internal static string getXmlText(XmlDocument xmlDoc, XmlNamespaceManager nsm, string xpath)
        {
            XmlNode xmlNode = xmlDoc.SelectSingleNode(xpath, nsm);
            if (xmlNode != null)
            {
                // Inner text is trimmed, so values that are only whitespace count as missing.
                return xmlNode.InnerText.Trim();
            }
            return string.Empty;
        }

        private void listView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Fires both when a row is selected and when it is deselected. With no usable
            // selection, loadAttachments just clears the list.
            loadAttachments(getSelectedFile());
        }

        private string getSelectedFile()
        {
            if (lvFa.SelectedItems.Count == 0)
            {
                return null;
            }
            // Also returns null when the file was removed from disk after the list was built, so
            // later actions skip a missing file.
            string file = lvFa.SelectedItems[0].Tag as string;		// V chybnych radcich je null
            if (!string.IsNullOrEmpty(file) && File.Exists(file))
            {
                return file;
            }
            return null;
        }

        // Načte seznam příloh z UBL XML vybraného dokladu
        // a vybere přílohu selectId, jinak první.
        private void loadAttachments(string file, string selectId = null)
        {
            lbAtt.BeginUpdate();
            try
            {
                lbAtt.Items.Clear();
                if (file == null)
                {
                    return;
                }
                XmlDocument xmlDocument = loadXml(file);
                // Attachment names come from ublAttDocument, and the same strings are later passed
                // back as IDs to save or remove.
                foreach (string name in ublAttDocument.GetAttachmentList(xmlDocument))
                {
                    lbAtt.Items.Add(name);
                }
                if (lbAtt.Items.Count > 0)
                {
                    // Restores the attachment that was selected before, if it is still present.
                    // Otherwise the first one is selected.
                    int index = selectId == null ? -1 : lbAtt.Items.IndexOf(selectId);
                    lbAtt.SelectedIndex = index >= 0 ? index : 0;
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
            // Save needs a parsed invoice that still exists and at least one attachment. It is
            // also disabled during runs.
            bool hasFile = !_busy && getSelectedFile() != null;
            bSaveAtt.Enabled = hasFile && lbAtt.Items.Count > 0;
        }

        internal static XmlDocument loadXml(string file)
        {
            XmlDocument xmlDocument = new XmlDocument
            {
                XmlResolver = null,
                PreserveWhitespace = true
            };
            xmlDocument.Load(file);
            return xmlDocument;
        }

        internal static void saveXml(XmlDocument xmlDoc, string file)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // The document is serialized to memory and then written with WriteAllBytes. No
                // temp file is used, so a failed write can leave the original file damaged.
                xmlDoc.Save(memoryStream);
                File.WriteAllBytes(file, memoryStream.ToArray());
            }
        }

        private void bRemAtt_Click(object sender, EventArgs e)
        {
            string selectedFile = getSelectedFile();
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
            if (MessageBox.Show("Naozaj odobrať prílohu?\n\n" + attId, "Odobratie prílohy", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.OK)
            {
                return;
            }
            Cursor = Cursors.WaitCursor;
            try
            {
                // The XML is reread from disk rather than taken from a cached copy, so the edit
                // starts from the current file.
                XmlDocument xmlDoc = loadXml(selectedFile);
                ublAttDocument.RemoveAttachment(xmlDoc, attId);
                saveXml(xmlDoc, selectedFile);
            }
            catch (Exception ex)
            {
                Cursor = Cursors.Default;
                MessageBox.Show(ex.Message, "Chyba odobratia prílohy", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
            // Reloads from disk even after a failure, so the list shows what the file actually
            // contains.
            loadAttachments(selectedFile);
        }

        // Odstraní XML soubor vybrané faktury z importního adresáře (a jeho ListView item).
        private void bRemFa_Click(object sender, EventArgs e)
        {
            if (lvFa.SelectedItems.Count == 0)
            {
                return;
            }
            ListViewItem listViewItem = lvFa.SelectedItems[0];
            // The path comes from Name, which is set for error rows as well, so broken files can
            // be deleted.
            string filePath = listViewItem.Name;
            string docNumber = ((listViewItem.SubItems.Count > 1) ? listViewItem.SubItems[1].Text : string.Empty);
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }
            if (MessageBox.Show(
                "Odstrániť XML súbor faktúry?\n\nČíslo dokladu: " + docNumber + "\nSúbor: " + Path.GetFileName(filePath),
                "Odstránenie faktúry", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.OK)
            {
                return;
            }
            Cursor = Cursors.WaitCursor;
            try
            {
                // A file that has already disappeared is simply skipped. The list reload below
                // drops its row.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception ex)
            {
                Cursor = Cursors.Default;
                MessageBox.Show(ex.Message, "Chyba odstránenia súboru", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
            loadeFaFromImport(parImp);
        }

        private void bSaveAtt_Click(object sender, EventArgs e)
        {
            string selectedFile = getSelectedFile();
            string attId = lbAtt.SelectedItem as string;
            if (selectedFile == null)
            {
                return;
            }
            if (attId == null)
            {
                MessageBox.Show("Vyberte prílohu, ktorú chcete uložiť.", "Uloženie prílohy", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            byte[] content;
            string fileName;
            string documentType;
            try
            {
                // Returns the decoded content, plus the stored file name and the document type
                // used below to pick an extension.
                content = ublAttDocument.GetAttachment(loadXml(selectedFile), attId, out fileName, out documentType);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Chyba načítania prílohy", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            // Any directory part of the stored name is dropped, and the rest is cleaned like a
            // downloaded ID. The attachment ID is used when no file name was stored.
            string saveName = safeFileName((string.IsNullOrEmpty(fileName) ? attId : Path.GetFileName(fileName)));
            string ext = Path.GetExtension(saveName);
            // The extension is taken from the document type only when the name has none.
            if (string.IsNullOrEmpty(ext))
            {
                ext = ublAttDocument.GetExtension(documentType);
                saveName += ext;
            }
            sfdAtt.Title = "Uložiť prílohu";
            sfdAtt.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            sfdAtt.FileName = saveName;
            // For ext .pdf this gives "Súbor PDF (*.pdf)|*.pdf|Všetky súbory (*.*)|*.*". Without
            // an extension only the all-files filter is offered.
            sfdAtt.Filter = (string.IsNullOrEmpty(ext) ? "Všetky súbory (*.*)|*.*" : ("Súbor " + ext.TrimStart(new char[] { '.' }).ToUpperInvariant() + " (*" + ext + ")|*" + ext + "|Všetky súbory (*.*)|*.*"));
            sfdAtt.FilterIndex = 1;
            sfdAtt.DefaultExt = ext.TrimStart('.');
            sfdAtt.AddExtension = true;
            sfdAtt.OverwritePrompt = true;
            sfdAtt.RestoreDirectory = true;
            if (sfdAtt.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }
            try
            {
                File.WriteAllBytes(sfdAtt.FileName, content);
                tsslInfo.Text = "Príloha uložená: " + sfdAtt.FileName;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Chyba uloženia prílohy", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        // Zpracování vybraných faktur + potvrzeni zpracovani do API a presun do archivu.
        // Pro kazdy soubor se zavola import UBL (s logem) -> pri chybe import vraci true, zpracovani pokracuje dal.
        // Po uspechu: potvrzeni (ACK) do API
        // → soubor se presune do archivniho adresare (DOF:ArchivPath).
        // Faktury, ktere se nepodari zpracovat, zustanou v importnim adresari (podrobnosti v logu).
        private async void bLoad_Click(object sender, EventArgs e)
        {
            // Shares _busy with the download, so a processing run and a download never overlap.
            if (_busy)
            {
                return;
            }
            // Takes the paths of the selected rows from Name, including error rows. Those then
            // fail in the import step and are reported.
            List<string> files = (from ListViewItem l in lvFa.SelectedItems select l.Name into f where !string.IsNullOrEmpty(f) select f).ToList();
            if (files.Count == 0)
            {
                MessageBox.Show("Vyberte faktúru, ktorú chcete spracovať.", "Spracovanie faktúr", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            string importPath;
            string pathErr = checkImportPath(parImp, out importPath);
            if (pathErr != null)
            {
                MessageBox.Show(pathErr, "Spracovanie faktúr", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // DOF:ArchivPath je povinny pred zpracovanim
            string archivPath;
            // An archive directory is required. Without one, processed files would stay in the
            // import directory and could be imported a second time.
            string archivErr = checkDofArchivPath(importPath, out archivPath);
            if (archivErr != null)
            {
                MessageBox.Show(archivErr + "\n\nNastavte archívny priečinok DOF v Nastavení.",
                    "Spracovanie faktúr", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Zjisteni ICO zpracovavane firmy.
            string mojeIc;
            try
            {
                // The company ID is read once per run and passed to each import.
                mojeIc = ublDocCore.GetMojeIc(_sCon).Trim();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Chyba zistenia IČO firmy", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (mojeIc == "")
            {
                MessageBox.Show("Nepodarilo sa zistiť IČO spracovávanej firmy.", "Spracovanie faktúr", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The credentials are checked before anything is written to the database, so an import
            // never happens when it could not be acknowledged.
            if (!efaCoreAPI.IsValidBaseUrl(parImp.BaseUrl) || string.IsNullOrEmpty(parImp.ClientId) || string.IsNullOrEmpty(parImp.ClientSec))
            {
                MessageBox.Show("Nie je nastavený prístup k API pošťáka – spracovanie nie je možné potvrdiť." +
                    "\n\nV Nastavení vyplňte BaseUrl (SAPI-SK), Klient ID a Klient Sec.",
                    "Spracovanie faktúr", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Pro potvrzeni staci ProviderDocumentId = nazev souboru: ten se ukladal jako safeFileName(ProviderDocumentId).
            // Ciselna rada dokladu - uzivatel ji potvrdi nebo zmeni, predvyplnena je z parametru.
            string radaDof;
            using (formDrada formDrada = new formDrada())
            {
                formDrada.SqlConn = _sCon;
                formDrada.Rada = parImp.DoklRadaDof;
                // Cancelling the dialog, or confirming an empty series, stops the run before busy
                // is set.
                if (formDrada.ShowDialog(this) != DialogResult.OK || string.IsNullOrWhiteSpace(formDrada.Rada))
                {
                    tsslInfo.Text = "Spracovanie faktúr zrušené.";
                    return;
                }
                radaDof = formDrada.Rada;
            }
            // Denni log importu
            string logName = "importUbl_" + DateTime.Today.ToString("yyyyMMdd") + ".log";
            int cntOk = 0;
            int cntErr = 0;
            int cntMoveErr = 0;
            int cntAckErr = 0;
            List<string> errors = new List<string>();
            // Everything from here to the finally block runs with the UI locked. The finally block
            // disposes the client and clears busy even after an exception.
            setBusyState(true);
            efaCoreAPI api = null;
            try
            {
                api = new efaCoreAPI(parImp.BaseUrl, parImp.ClientId, parImp.ClientSec);
                for (int i = 0; i < files.Count; i++)
                {
                    if (_cancel)
                    {
                        break;
                    }
                    string file = files[i];
                    string fileName = Path.GetFileName(file);
                    tsslInfo.Text = string.Format("Spracovávam {0}/{1}: {2}", i + 1, files.Count, fileName);
                    // The status strip is repainted right away because the import call blocks the
                    // UI thread until it returns.
                    statusStrip1.Refresh();		// Aktualizace informaci (napr. kolikata faktura se zpracovava) behem importu.
                    if (!File.Exists(file))
                    {
                        cntErr++;
                        errors.Add(fileName + ": súbor neexistuje");
                        continue;
                    }
                    bool failed;
                    try
                    {
                        // This is a synchronous database import that the code treats as failed
                        // when it returns true. An exception is handled the same way, with its
                        // message collected.
                        failed = ublDocCore.ImportUblFile(new FileInfo(file), logName, _sCon, parImp, null, mojeIc,false, radaDof);				// vraci true pri chybe
                        if (failed)
                        {
                            errors.Add(fileName + ": chyba importu (podrobnosti v logu)");
                        }
                    }
                    catch (Exception ex)
                    {
                        failed = true;
                        errors.Add(fileName + ": " + ex.Message);
                    }
                    
                    if (!failed)
                    {
                        // cntOk counts successful imports, even if the acknowledgement or move
                        // below fails. For 3 files, with one failing import and one failed
                        // acknowledgement, the result reads 2 processed, 1 error and 1 not
                        // acknowledged.
                        cntOk++;
                        tsslInfo.Text = string.Format("Potvrdzujem spracovanie {0}/{1}: {2}", i + 1, files.Count, fileName);
                        // Nejdrive potvrzeni do API, pak presun souboru.
                        try
                        {
                            // The acknowledgement is sent first. If it fails, the file is still
                            // archived, and the next API load finds it in the archive and
                            // acknowledges it then.
                            await api.AcknowledgeAsync(Path.GetFileNameWithoutExtension(file), parImp.PeppolId);
                        }
                        catch (Exception ex)
                        {
                            cntAckErr++;
                            errors.Add(fileName + ": zapísané, ALE potvrdenie spracovania zlyhalo – " + ex.Message);
                        }

                        try
                        {
                            // A failed move leaves an imported file in the import directory. It
                            // stays in the list and could be selected and imported again.
                            moveToArchiv(file, archivPath);
                        }
                        catch (Exception ex)
                        {
                            cntMoveErr++;
                            errors.Add(fileName + ": zapísané, ALE presun do archívu zlyhal – " + ex.Message);
                        }
                    }
                    else
                    {
                        cntErr++;
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches a failure outside the per-file handling, such as creating the API
                // client. It ends the loop without a counter.
                errors.Add(ex.Message);
            }
            finally
            {
                if (api != null)
                {
                    api.Dispose();
                }
                setBusyState(false);
            }
            if (_cancel)
            {
                Close();
                return;
            }
            // Zpracovane doklady zmizi z listu (presunute do archivu).
            loadeFaFromImport(parImp);
            string result = string.Format("Spracované: {0}\nChyba: {1}", cntOk, cntErr);
            if (cntAckErr > 0)
            {
                result += "\nZapísané, ale nepotvrdené u pošťáka: " + cntAckErr + " (potvrdí sa pri ďalšom načítaní z API)";
            }
            if (cntMoveErr > 0)
            {
                result += "\nZapísané, ale nepresunuté do archívu: " + cntMoveErr;
            }
            tsslInfo.Text = result.Replace("\n", ", ");
            if (errors.Count > 0)
            {
                result = result + "\n\n" + string.Join("\n", errors.Take(10)) + (errors.Count > 10 ? "\n…" : "");
            }
            // The log path is built from the import directory, which is where the day's log is
            // expected.
            result = result + "\n\nLog: " + Path.Combine(importPath, logName);
            MessageBox.Show(result, "Spracovanie faktúr", MessageBoxButtons.OK,
                (errors.Count > 0) ? MessageBoxIcon.Exclamation : MessageBoxIcon.Asterisk);
        }

        // Presune soubor do archivního adresáře DOF (při kolizi názvu přidává _2, _3...)
        // vraci cestu, kam byl soubor přesunut.
        internal static string moveToArchiv(string file, string archivPath)
        {   // _2, _3...
            string baseName = Path.GetFileNameWithoutExtension(file);
            string extension = Path.GetExtension(file);
            string destFileName = Path.Combine(archivPath, baseName + extension);
            // The first free name is used. If X.xml and X_2.xml already exist, the file becomes
            // X_3.xml, so earlier archived copies are never overwritten.
            for (int i = 2; File.Exists(destFileName); i++)
            {
                destFileName = Path.Combine(archivPath, baseName + "_" + i + extension);
            }
            File.Move(file, destFileName);
            return destFileName;
        }

        private void bReload_Click(object sender, EventArgs e)
        {
            // Downloads only documents that are missing, then rebuilds the list from the import
            // directory. Ignored while a run is busy.
            loadeFaFromAPI(parImp);
        }

        // Otevření denního logu importu (importUbl_yyyyMMdd.log) v přidružené aplikaci, jinak v Poznámkovém bloku.
        private void bShowLog_Click(object sender, EventArgs e)
        {
            string pathRaw = (parImp == null) ? null : parImp.DofImportPath;
            if (string.IsNullOrWhiteSpace(pathRaw) || pathRaw.Trim() == "\\")
            {
                // Without an import directory setting, the log is looked for in the current
                // directory.
                pathRaw = Directory.GetCurrentDirectory();
            }
            pathRaw = pathRaw.Trim();
            string logFile = Path.Combine(pathRaw, "importUbl_" + DateTime.Today.ToString("yyyyMMdd") + ".log");
            try
            {
                if (!File.Exists(logFile))
                {
                    if (!Directory.Exists(pathRaw))
                    {
                        MessageBox.Show("Priečinok s logom neexistuje:\n" + pathRaw, "Log importu", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        return;
                    }
                    // Dnesny log zatim neni - pripadne se nabidne posledni dostupny.
                    string lastLog = Directory.GetFiles(pathRaw, "importUbl_*.log", SearchOption.TopDirectoryOnly)
                                    .OrderBy(f => Path.GetFileName(f), StringComparer.OrdinalIgnoreCase) // yyyyMMdd v nazvu = chronologicke razeni.
                                    .LastOrDefault();
                    if (lastLog == null)
                    {
                        MessageBox.Show("V priečinku zatiaľ nie je žiadny log importu:\n" + pathRaw, "Log importu", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                    if (MessageBox.Show("Dnešný log importu ešte neexistuje.\n\nZobraziť posledný log?\n" + Path.GetFileName(lastLog), "Log importu", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    {
                        return;
                    }
                    logFile = lastLog;
                }
                // Opens the log in whatever program Windows associates with .log files.
                Process.Start(new ProcessStartInfo(logFile)
                {
                    UseShellExecute = true
                });		// ShellExecute otevre .log v aplikaci nastavene ve Windows.
            }
            catch (Exception ex)
            {
                try
                {
                    // If the shell open fails, Notepad is tried with the quoted path. If that
                    // fails too, the first error is shown.
                    Process.Start("notepad.exe", "\"" + logFile + "\"");
                }
                catch (Exception)
                {
                    MessageBox.Show(ex.Message + "\n\n" + logFile, "Chyba zobrazenia logu", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            // The shared SQL connection from Shown is released here together with the form's
            // components.
            if (disposing && _sCon != null)
            {
                _sCon.Dispose();
            }
            base.Dispose(disposing);
        }

		/// <summary>
		/// Builds and lays out the controls and wires the handlers for the buttons, the list
		/// selection and Shown, which opens the connection. The sample items in lbAtt are replaced
		/// in the constructor.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(formReceive));
			gbAtt = new GroupBox();
			lbAtt = new ListBox();
			bSaveAtt = new Button();
			gbEdoc = new GroupBox();
			bReload = new Button();
			bCancel = new Button();
			bLoad = new Button();
			lvFa = new ListView();
			chFileName = new ColumnHeader();
			chDocId = new ColumnHeader();
			chDocOder = new ColumnHeader();
			chDocDic = new ColumnHeader();
			bSett = new Button();
			ofdAtt = new OpenFileDialog();
			statusStrip1 = new StatusStrip();
			tsslInfo = new ToolStripStatusLabel();
			sfdAtt = new SaveFileDialog();
			bShowLog = new Button();
			bRemAtt = new Button();
			bRemFa = new Button();
			gbAtt.SuspendLayout();
			gbEdoc.SuspendLayout();
			statusStrip1.SuspendLayout();
			SuspendLayout();
			// 
			// gbAtt
			// 
			gbAtt.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			gbAtt.Controls.Add(lbAtt);
			gbAtt.Controls.Add(bSaveAtt);
			gbAtt.Controls.Add(bRemAtt);
			gbAtt.Location = new Point(5, 257);
			gbAtt.Name = "gbAtt";
			gbAtt.Size = new Size(775, 95);
			gbAtt.TabIndex = 2;
			gbAtt.TabStop = false;
			gbAtt.Text = "Prílohy k prijatej faktúre  ";
			// 
			// lbAtt
			// 
			lbAtt.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			lbAtt.FormattingEnabled = true;
			lbAtt.Items.AddRange(new object[] { "a", "b", "c", "d" });
			lbAtt.Location = new Point(7, 20);
			lbAtt.Name = "lbAtt";
			lbAtt.Size = new Size(666, 69);
			lbAtt.TabIndex = 0;
			// 
			// bSaveAtt
			// 
			bSaveAtt.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			bSaveAtt.Enabled = false;
			bSaveAtt.ImeMode = ImeMode.NoControl;
			bSaveAtt.Location = new Point(679, 20);
			bSaveAtt.Name = "bSaveAtt";
			bSaveAtt.Size = new Size(88, 32);
			bSaveAtt.TabIndex = 1;
			bSaveAtt.Text = "Uložiť";
			bSaveAtt.UseVisualStyleBackColor = true;
			bSaveAtt.Click += bSaveAtt_Click;
			// 
			// bRemAtt
			// 
			bRemAtt.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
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
			gbEdoc.Controls.Add(bShowLog);
			gbEdoc.Controls.Add(bReload);
			gbEdoc.Controls.Add(bCancel);
			gbEdoc.Controls.Add(bLoad);
			gbEdoc.Controls.Add(lvFa);
			gbEdoc.Controls.Add(bSett);
			gbEdoc.Controls.Add(bRemFa);
			gbEdoc.Location = new Point(5, 1);
			gbEdoc.Name = "gbEdoc";
			gbEdoc.Size = new Size(775, 250);
			gbEdoc.TabIndex = 3;
			gbEdoc.TabStop = false;
			gbEdoc.Text = " Zoznam prijatých faktúr na spracovanie";
			// 
			// bReload
			// 
			bReload.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			bReload.BackgroundImageLayout = ImageLayout.Stretch;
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
			// bLoad
			// 
			bLoad.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			bLoad.ImeMode = ImeMode.NoControl;
			bLoad.Location = new Point(679, 19);
			bLoad.Name = "bLoad";
			bLoad.Size = new Size(88, 32);
			bLoad.TabIndex = 0;
			bLoad.Text = "Spracovať";
			bLoad.UseVisualStyleBackColor = true;
			bLoad.Click += bLoad_Click;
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
			// bRemFa
			// 
			bRemFa.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			bRemFa.ImeMode = ImeMode.NoControl;
			bRemFa.Location = new Point(679, 174);
			bRemFa.Name = "bRemFa";
			bRemFa.Size = new Size(88, 32);
			bRemFa.TabIndex = 6;
			bRemFa.Text = "Odstrániť";
			bRemFa.UseVisualStyleBackColor = true;
			bRemFa.Click += bRemFa_Click;
			// 
			// ofdAtt
			// 
			ofdAtt.FileName = "openFileDialog1";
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
			// bShowLog
			// 
			bShowLog.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			bShowLog.BackgroundImageLayout = ImageLayout.Stretch;
			bShowLog.Location = new Point(681, 130);
			bShowLog.Name = "bShowLog";
			bShowLog.Size = new Size(88, 29);
			bShowLog.TabIndex = 3;
			bShowLog.Text = "Zobraziť log";
			bShowLog.UseVisualStyleBackColor = true;
			bShowLog.Click += bShowLog_Click;
			// 
			// formReceive
			// 
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(784, 377);
			Controls.Add(statusStrip1);
			Controls.Add(gbEdoc);
			Controls.Add(gbAtt);
			Icon = (Icon)resources.GetObject("$this.Icon");
			MaximizeBox = false;
			MinimizeBox = false;
			MinimumSize = new Size(800, 416);
			Name = "formReceive";
			StartPosition = FormStartPosition.CenterScreen;
			Text = "formReceive";
			Shown += formReceive_Shown;
			gbAtt.ResumeLayout(false);
			gbEdoc.ResumeLayout(false);
			statusStrip1.ResumeLayout(false);
			statusStrip1.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
