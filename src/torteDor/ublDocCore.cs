/*
 * Imports one UBL Invoice or CreditNote XML file into the accounting database through stored
 * procedures. ImportUblFile loads the file, checks the root element, and checks that the
 * customer's company ID matches the processing company. It then gathers header, supplier, payment
 * and VAT-summary values and sends them in a single sp_impisdoc_dof call. Only if that call
 * reports no error does it send each line, each document-level allowance or charge, and the
 * prepaid amount, all keyed by the same DokladID so they attach to that header. Every step logs to
 * a file and an optional ListBox, and a true result means some error was logged. GetMojeIc
 * supplies the company ID that callers pass in as MojeIc.
 */
using belmeLin;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using static belmeLin.gdata;

namespace torteDor
{
    // Import UBL 2.1 dokladů (Invoice a CreditNote) do systému Helios Orange.
    // Hlavička dokladu (Invoice i CreditNote) -> sp_impisdoc_dof, řádky -> sp_impisdoc_pol,
    // zálohy (PrepaidAmount) -> sp_impisdoc_zal.
    //
    // DUZP dle hierarchie BT-7 > DescriptionCode 3/35/432 (BT-8)
    //   > BT-72 > InvoicePeriod EndDate (BT-74), dále pak vystavení.
    // Dále:
    //   - PaymentID (BT-83) -> VarSym,
    //   - PartyLegalEntity/CompanyLegalForm (BT-30) -> dodZapisOR,
    //   - AccountingSupplierParty/Contact -> kontakt dodavatele,
    //   - globální slevy a poplatky (AllowanceCharge na úrovni dokladu) -> řádek poznámky,
    //   - řádky Invoice i CreditNote se zpracovávají společně,
    //   - akceptuje se i RadaDof z importu.

    internal static class ublDocCore
    {
        // UBL namespaces
        private const string NS_CAC =
            "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";

        /// <summary>
        /// Every XPath below uses the cac and cbc prefixes bound to these two URIs, so elements in
        /// any other namespace are not found and read as empty or zero.
        /// </summary>
        private const string NS_CBC =
            "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";

        // Parametry importu položek
        private const string sError = "CHYBA:";

        /// <summary>
        /// Fixes the number of VAT summary slots. The header procedure always receives exactly this
        /// many Zakl/Dph/Sazba/IsDph/TuRch parameter groups, numbered 1 to 6.
        /// </summary>
        private const int MAX_DPH = 6;
        private static readonly decimal IDE_PART = 0m;
        /// <summary>
        /// Sent unchanged as the "rada" parameter of every line written by writeLine.
        /// </summary>
        private const string RADA_SKK = "01";
        /// <summary>
        /// This value and NEZAKLADAT_SKK go to sp_impisdoc_pol as nazevskk and nezakskk on every
        /// line.
        /// </summary>
        private const int NAZEV_SKK = 0;
        private const int NEZAKLADAT_SKK = 1;
        private const bool SUMARNE = false;

        /// <summary>
        /// Import jednoho souboru UBL dokladu.
        /// Vrací True v případě chyby (stejná konvence jako importDoklImp.imp).
        /// radaDof - explicitní číslo rady dokladu (z parametru volání); má přednost
        /// před radou v nastavení i rozhodováním dle kódu dokladu.
        /// </summary>
        public static bool ImportUblFile(FileInfo fi, string logFile, SqlConnection sCon, ParametryImportu parCfgDefault,
            ListBox lOut, string MojeIc, bool testMode, string radaDof = null)
        {
            // Collects the error state across all procedure calls. Once set it stays true, so a
            // later successful call cannot clear an earlier failure.
            bool afRet = false;

            // Resolved before the existence check so that even a missing-file error goes to the
            // final log location.
            logFile = getLogFile(logFile, parCfgDefault);

            // A null FileInfo is logged with an empty path and returns true without touching the
            // database.
            if (fi == null || !System.IO.File.Exists(fi.FullName)) {
                writeLog("CHYBA: Soubor " + (fi == null ? "" : fi.FullName) + " neexistuje.", logFile, lOut);
                return true;
            }

            string filePath = fi.FullName;
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, DTD references to external resources are not fetched while
            // loading.
            xmlDoc.XmlResolver = null; // bez načítání externích entit

            string loadError = null;
            // A load exception is kept instead of returned at once, so the separator and file
            // header lines are still written to the log before the error.
            try {
                xmlDoc.Load(filePath);
            }
            catch (Exception exLoad) {
                loadError = exLoad.Message;
            }

            string fileIdLog = null;
            // The document ID is read only for the log heading. If it is missing or empty, the
            // heading falls back to the file name.
            if (loadError == null && xmlDoc.DocumentElement != null) {
                XmlNamespaceManager nsQuick = new XmlNamespaceManager(xmlDoc.NameTable);
                nsQuick.AddNamespace("cbc", NS_CBC);
                fileIdLog = txt(xmlDoc, nsQuick, "/*/cbc:ID");
            }

            writeLog(new string('-', 60), logFile, lOut);
            writeLog("Importuji doklad: " + (string.IsNullOrEmpty(fileIdLog) ? fi.Name : fileIdLog), logFile, lOut);
            writeLog("Soubor " + filePath, logFile, lOut);

            if (loadError != null) {
                writeLog("CHYBA: " + loadError, logFile, lOut);
                return true;
            }

            XmlElement doc = xmlDoc.DocumentElement;
            // Only the local name is compared, so a root element named Invoice or CreditNote in
            // any namespace passes. The namespaced lookups later then decide what is actually
            // found.
            if (doc == null || (doc.LocalName != "Invoice" && doc.LocalName != "CreditNote")) {
                writeLog("CHYBA: Soubor není UBL Invoice ani CreditNote.", logFile, lOut);
                return true;
            }
            // This flag chooses the type-code element, the line and quantity element names, and
            // whether the prepayment series rule can apply.
            bool je_dobropis = (doc.LocalName == "CreditNote");

            XmlNamespaceManager ns = new XmlNamespaceManager(xmlDoc.NameTable);
            ns.AddNamespace("cac", NS_CAC);
            ns.AddNamespace("cbc", NS_CBC);

            // par is the same object as parCfgDefault, so any change made through it would also
            // affect the caller's settings.
            ParametryImportu par = parCfgDefault; // doklad lze dále přeřadit podle kódu typu dokladu

            string docId = txt(xmlDoc, ns, "/*/cbc:ID");
            string docTypeCode = txt(xmlDoc, ns, (je_dobropis ? "/*/cbc:CreditNoteTypeCode"
                : "/*/cbc:InvoiceTypeCode"));
            if (je_dobropis)
                writeLog("      Doklad " + docId + " je dobropis (CreditNote " + docTypeCode + ").",
                logFile, lOut);

            // If UUID is missing, the file name without extension is used. Hyphens are then
            // removed. Anything over 25 characters becomes its first 8 plus last 12 characters: a
            // hyphenated 36-character UUID becomes 32 characters and then 20.
            string id_guid = txt(xmlDoc, ns, "/*/cbc:UUID");
            if (id_guid == "")
                id_guid = System.IO.Path.GetFileNameWithoutExtension(filePath);
            id_guid = id_guid.Replace("-", "");
            if (id_guid.Length > 25)
                id_guid = id_guid.Substring(0, 8) + id_guid.Substring(id_guid.Length - 12, 12);

            // Only the first top-level Note is used. An empty or missing note is replaced so the
            // header always has a text, which is later cut to 100 characters.
            string textDof = txt(xmlDoc, ns, "/*/cbc:Note");
            if (textDof == "")
                textDof = "(neuvedeno)";

            string kodMeny = txt(xmlDoc, ns, "/*/cbc:DocumentCurrencyCode");
            string kodMenyDph = txt(xmlDoc, ns, "/*/cbc:TaxCurrencyCode");
            // Chosen before the exchange rate so that kurs can divide the tax amount in the tax
            // currency by this document-currency total.
            XmlElement taxTotal = getTaxTotal(xmlDoc, ns, kodMeny);

            // The rate stays 1 unless a different TaxCurrencyCode is given and both tax amounts
            // are non-zero. For example, 21.00 in the document currency and 525.00 in the tax
            // currency give 525 / 21 = 25, rounded to six decimals.
            decimal kurs = 1m;
            if (kodMenyDph != "" && kodMenyDph != kodMeny) {
                decimal castkaDph = taxTotal == null ? 0m : dec(taxTotal, ns, "cbc:TaxAmount");
                decimal castkaDphDoc = 0m;
                // Scans every top-level TaxTotal. The last one whose TaxAmount carries the tax
                // currency wins.
                foreach (XmlElement tt in xmlDoc.SelectNodes("/*/cac:TaxTotal", ns)) {
                    XmlElement taxAmount = tt.SelectSingleNode("cbc:TaxAmount", ns) as XmlElement;
                    if (taxAmount != null && taxAmount.GetAttribute("currencyID") == kodMenyDph)
                        castkaDphDoc = toDec(taxAmount.InnerText);
                }
                if (castkaDph != 0m && castkaDphDoc != 0m)
                    kurs = Math.Round(castkaDphDoc / castkaDph, 6);
            }

            // A missing or unparsable issue date becomes today's date. The VAT-date fallbacks in
            // getDatDph then inherit that value.
            DateTime docDatVyd = date(xmlDoc, ns, "/*/cbc:IssueDate", DateTime.Today);
            DateTime datDph = getDatDph(xmlDoc, ns, docDatVyd, out string datDphZdroj, out string datDphVarovani);
            writeLog("      DUZP " + datDph.ToString("dd.MM.yyyy") + " – " + datDphZdroj, logFile, lOut);
            if (datDphVarovani != null)
                writeLog("      UPOZORNĚNÍ: " + datDphVarovani, logFile, lOut);
            // The receipt date is always the import day; the document is not read for it.
            DateTime datDoj = DateTime.Today;

            // The year 1900 acts as a "not found" marker. If neither DueDate nor
            // PaymentMeans/PaymentDueDate parses, that marker date itself is sent as DatSpl.
            DateTime datSpl = date(xmlDoc, ns, "/*/cbc:DueDate", new DateTime(1900, 1, 1));
            if (datSpl.Year == 1900)
                datSpl = date(xmlDoc, ns, "/*/cac:PaymentMeans/cbc:PaymentDueDate", new DateTime(1900, 1, 1));

            // The buyer ID is taken from PartyLegalEntity/CompanyID first, then
            // PartyIdentification/ID. It must belong to the processing company.
            string userId = txt(xmlDoc, ns,
                "/*/cac:AccountingCustomerParty/cac:Party/cac:PartyLegalEntity/cbc:CompanyID");
            if (userId == "")
                userId = txt(xmlDoc, ns,
                    "/*/cac:AccountingCustomerParty/cac:Party/cac:PartyIdentification/cbc:ID");

            // Spaces are removed on both sides before comparing, and a null MojeIc counts as
            // empty. So an empty MojeIc accepts only documents whose customer ID is also empty.
            if (noSpace(MojeIc) != noSpace(userId)) {
                writeLog("CHYBA: U dokladu " + docId + " neodpovídá IČ " + userId +
                    " zpracovávané firmě. (IČ " + (MojeIc ?? "").Trim() + ")", logFile, lOut);
                return true;
            }

            string docUcetCislo = "", docUcetIban = "", docUcetBankaKod = "",
                docUcetBankaBic = "", docKonSym = "", docSpeSym = "",
                docVarSym = "", docUhrada = "";
            // Only the first PaymentMeans element is read. Account, bank, payment method and
            // payment reference come from it alone.
            XmlNode pmNode = xmlDoc.SelectSingleNode("/*/cac:PaymentMeans", ns);
            if (pmNode != null) {
                docUhrada = mapPaymentMeans(txt(pmNode, ns, "cbc:PaymentMeansCode"));

                string payeeAcc = noSpace(txt(pmNode, ns, "cac:PayeeFinancialAccount/cbc:ID"));
                docUcetBankaBic = txt(pmNode, ns,
                    "cac:PayeeFinancialAccount/cac:FinancialInstitutionBranch/cbc:ID");
                // A value shaped like an IBAN is stored both as IBAN and, for 24-character CZ/SK
                // IBANs, split into account number and bank code. Anything else is sent as the
                // account number, with no IBAN.
                if (isIban(payeeAcc)) {
                    docUcetIban = payeeAcc;
                    splitCzSkIban(payeeAcc, out docUcetCislo, out docUcetBankaKod);
                }
                else
                    docUcetCislo = payeeAcc;

                string paymentId = noSpace(txt(pmNode, ns, "cbc:PaymentID"));
                // PaymentID becomes the variable symbol only if it consists of digits alone.
                // Otherwise the digits of the document ID are used below.
                if (paymentId != "" && paymentId.All(char.IsDigit))
                    docVarSym = paymentId;
            }
            // Keeps only the last ten digits. For example, ID "INV-12-3456789012" gives the digits
            // 123456789012, and the result is 3456789012.
            if (docVarSym == "") {
                docVarSym = new string(docId.Where(char.IsDigit).ToArray());
                if (docVarSym.Length > 10)
                    docVarSym = docVarSym.Substring(docVarSym.Length - 10);
            }

            // Údaje dodavatele
            string dodUserId = txt(xmlDoc, ns,
                "/*/cac:AccountingSupplierParty/cac:Party/cac:PartyIdentification/cbc:ID");
            // The supplier's EndpointID is sent as "scheme:value", or as the bare value when it
            // has no schemeID.
            string dodFirmId = endpointId(xmlDoc, ns,
                "/*/cac:AccountingSupplierParty/cac:Party");
            string dodIco = txt(xmlDoc, ns,
                "/*/cac:AccountingSupplierParty/cac:Party/cac:PartyLegalEntity/cbc:CompanyID");
            // If PartyLegalEntity/CompanyID is missing, the supplier's company ID falls back to
            // PartyIdentification/ID.
            if (dodIco == "")
                dodIco = dodUserId;
            string dodName = txt(xmlDoc, ns,
                "/*/cac:AccountingSupplierParty/cac:Party/cac:PartyLegalEntity/cbc:RegistrationName");
            if (dodName == "")
                dodName = txt(xmlDoc, ns,
                    "/*/cac:AccountingSupplierParty/cac:Party/cac:PartyName/cbc:Name");

            string dodUlice = txt(xmlDoc, ns,
                "/*/cac:AccountingSupplierParty/cac:Party/cac:PostalAddress/cbc:StreetName");
            string dodDum = txt(xmlDoc, ns,
                "/*/cac:AccountingSupplierParty/cac:Party/cac:PostalAddress/cbc:BuildingNumber");
            string dodMesto = txt(xmlDoc, ns,
                "/*/cac:AccountingSupplierParty/cac:Party/cac:PostalAddress/cbc:CityName");
            string dodPsc = txt(xmlDoc, ns,
                "/*/cac:AccountingSupplierParty/cac:Party/cac:PostalAddress/cbc:PostalZone");
            string dodStatZkr = txt(xmlDoc, ns,
                "/*/cac:AccountingSupplierParty/cac:Party/cac:PostalAddress/cac:Country/cbc:IdentificationCode");
            // No source for the country name is read, so dodStatNaz is always sent empty.
            string dodStatNaz = "";

            string dodDic = "", dodDrcSk = "";
            // A scheme whose ID is VAT (any case) fills dodDic; any other scheme fills dodDrcSk.
            // When several match, the last one read wins.
            foreach (XmlNode pts in xmlDoc.SelectNodes(
                "/*/cac:AccountingSupplierParty/cac:Party/cac:PartyTaxScheme", ns)) {
                if (txt(pts, ns, "cac:TaxScheme/cbc:ID").ToUpper() == "VAT")
                    dodDic = txt(pts, ns, "cbc:CompanyID");
                else
                    dodDrcSk = txt(pts, ns, "cbc:CompanyID");
            }

            string dodZapisOR = txt(xmlDoc, ns,
                "/*/cac:AccountingSupplierParty/cac:Party/cac:PartyLegalEntity/cbc:CompanyLegalForm");

            string konJmeno = txt(xmlDoc, ns,
                "/*/cac:AccountingSupplierParty/cac:Party/cac:Contact/cbc:Name");
            string konTel = txt(xmlDoc, ns,
                "/*/cac:AccountingSupplierParty/cac:Party/cac:Contact/cbc:Telephone");
            string konEmail = txt(xmlDoc, ns,
                "/*/cac:AccountingSupplierParty/cac:Party/cac:Contact/cbc:ElectronicMail");
            // An empty contact name becomes "--". Telephone and e-mail are sent as read, possibly
            // empty.
            if (konJmeno == "")
                konJmeno = "--";

            // These arrays are parallel, one slot per VAT subtotal. Slots left unfilled stay zero
            // or false and are still sent as parameters.
            decimal[] polZakDph = new decimal[MAX_DPH];
            decimal[] polDph = new decimal[MAX_DPH];
            decimal[] polSazba = new decimal[MAX_DPH];
            bool[] polIsDph = new bool[MAX_DPH];
            bool[] polTuRch = new bool[MAX_DPH];
            if (taxTotal != null) {
                XmlNodeList taxSubtotals = taxTotal.SelectNodes("cac:TaxSubtotal", ns);
                int idx = taxSubtotals.Count;
                // Subtotals beyond the sixth are logged as an error and ignored, but afRet is not
                // set, so the import continues.
                if (idx > MAX_DPH) {
                    idx = MAX_DPH;
                    writeLog(sError + " Doklad " + docId + " má více než " + MAX_DPH + " sazeb DPH", logFile, lOut);
                }
                for (int i = 0; i < idx; i++) {
                    XmlNode sub = taxSubtotals[i];
                    string taxCategoryId = txt(sub, ns, "cac:TaxCategory/cbc:ID").ToUpper();
                    polZakDph[i] = dec(sub, ns, "cbc:TaxableAmount");
                    polDph[i] = dec(sub, ns, "cbc:TaxAmount");
                    polSazba[i] = dec(sub, ns, "cac:TaxCategory/cbc:Percent");
                    // Category O clears the IsDph flag and category AE sets TuRch. The ID is
                    // compared after upper-casing.
                    polIsDph[i] = (taxCategoryId != "O");
                    polTuRch[i] = (taxCategoryId == "AE");
                }
            }
            else {
                // A document with no usable TaxTotal is logged as an error but still imported,
                // with all VAT slots zero and afRet unchanged.
                writeLog(sError + " Doklad " + docId + " nemá rekapitulaci DPH (cac:TaxTotal).", logFile, lOut);
            }

            // Rounding, payable and prepaid amounts read as 0 when absent. A zero prepaid amount
            // skips the advance step at the end.
            decimal docZaokDph = dec(xmlDoc, ns, "/*/cac:LegalMonetaryTotal/cbc:PayableRoundingAmount");
            decimal docCelkem = dec(xmlDoc, ns, "/*/cac:LegalMonetaryTotal/cbc:PayableAmount");
            decimal docCelkemDoklZal = dec(xmlDoc, ns, "/*/cac:LegalMonetaryTotal/cbc:PrepaidAmount");

            // Číslo rady dokladu - z importu (explicitní parametr), jinak z nastavení
            // nebo rozhodnutím dle kódu typu dokladu.
            string radaCis = string.IsNullOrWhiteSpace(radaDof) ? par.DoklRadaDof : radaDof.Trim();
            // Invoice type code 386 (prepayment invoice) switches to the advance-invoice series
            // unless radaDof is given explicitly. Credit notes never switch.
            if (!je_dobropis && docTypeCode == "386" && string.IsNullOrWhiteSpace(radaDof))
                radaCis = par.DoklRadaDofZalohy;

            AxSqlParamColl axParam = new AxSqlParamColl();

            // An explicit radaDof (trimmed) wins. Otherwise the configured series is used, except
            // that an Invoice with type code 386 switches to the configured advance-invoice
            // series.
            axParam.AddParam("RadaCislo", radaCis);
            // TrimString both trims and cuts each value to the stated length. Values passed
            // without it go to the procedure at full length.
            axParam.AddParam("Doklad", TrimString(docId, 25));
            axParam.AddParam("Textdof", TrimString(textDof, 100));
            axParam.AddParam("DokladID", id_guid);
            axParam.AddParam("DatDoj", datDoj);
            axParam.AddParam("DatVys", docDatVyd);
            axParam.AddParam("DatDph", datDph);
            axParam.AddParam("DatSpl", datSpl);
            axParam.AddParam("Uhrada", docUhrada);
            axParam.AddParam("UcetCislo", TrimString(docUcetCislo, 34));
            axParam.AddParam("UcetIban", docUcetIban);
            axParam.AddParam("UcetBankaKod", TrimString(docUcetBankaKod, 4));
            axParam.AddParam("UcetBankaBic", TrimString(docUcetBankaBic, 20));
            axParam.AddParam("KonSym", TrimString(docKonSym, 4));
            axParam.AddParam("SpeSym", TrimString(docSpeSym, 25));
            axParam.AddParam("VarSym", TrimString(docVarSym, 10));
            axParam.AddParam("Mena", TrimString(kodMeny, 3));
            axParam.AddParam("Kurs", kurs);
            axParam.AddParam("dodUserID", dodUserId);
            axParam.AddParam("dodFirmID", dodFirmId);
            axParam.AddParam("dodIco", TrimString(dodIco, 20));
            axParam.AddParam("dodName", TrimString(dodName, 50));
            axParam.AddParam("dodUlice", TrimString(dodUlice, 50));
            axParam.AddParam("dodDum", dodDum);
            axParam.AddParam("dodMesto", TrimString(dodMesto, 50));
            axParam.AddParam("dodPsc", dodPsc);
            axParam.AddParam("dodStatZkr", dodStatZkr);
            axParam.AddParam("dodStatNaz", dodStatNaz);
            axParam.AddParam("dodDic", dodDic);
            axParam.AddParam("dodDrcSk", dodDrcSk);
            axParam.AddParam("dodZapisOR", dodZapisOR);
            axParam.AddParam("konJmeno", konJmeno);
            axParam.AddParam("konTel", konTel);
            axParam.AddParam("konEmail", konEmail);

            // Emits Zakl1..Zakl6 and the related groups, so i = 0 becomes suffix "1". Boolean
            // flags are sent as 1 or 0.
            for (int i = 0; i < MAX_DPH; i++) {
                string ni = (i + 1).ToString();
                axParam.AddParam("Zakl" + ni, polZakDph[i]);
                axParam.AddParam("Dph" + ni, polDph[i]);
                axParam.AddParam("Sazba" + ni, polSazba[i]);
                axParam.AddParam("IsDph" + ni, polIsDph[i] ? 1 : 0);
                axParam.AddParam("TuRch" + ni, polTuRch[i] ? 1 : 0);
            }

            axParam.AddParam("zaok", docZaokDph);
            axParam.AddParam("celkem", docCelkem);
            axParam.AddParam("stredisko", par.StrediskoDOF);
            axParam.AddParam("idepartin", 0m);

            decimal ide;
            // The header procedure must succeed before any line is written. On error the method
            // returns at once, so the header ide returned here is not used further.
            if (execSp(sCon, "sp_impisdoc_dof", axParam, logFile, lOut, out ide))
                afRet = true;
            if (afRet)
                return afRet;

            // Řádky faktury (InvoiceLine nebo CreditNoteLine)
            string lineElem = je_dobropis ? "cac:CreditNoteLine" : "cac:InvoiceLine";
            // CreditNote documents use CreditNoteLine with CreditedQuantity; invoices use
            // InvoiceLine with InvoicedQuantity. All other line fields are read the same way.
            string qtyElem = je_dobropis ? "cbc:CreditedQuantity" : "cbc:InvoicedQuantity";
            int line_no = 1;
            foreach (XmlNode line in xmlDoc.SelectNodes("/*/" + lineElem, ns)) {
                // Lines are numbered in document order as four-digit strings: the first becomes
                // "0001". The counter continues into the allowance and charge rows below.
                string poradi = line_no.ToString("0000");
                XmlElement qtyNode = line.SelectSingleNode(qtyElem, ns) as XmlElement;
                // A missing quantity becomes 0 and a missing unitCode becomes "--". Quantity
                // passes through double here and is converted back to decimal for the procedure.
                double pocetMj = qtyNode == null ? 0d : (double)toDec(qtyNode.InnerText);
                string mjPol = qtyNode == null ? "" : qtyNode.GetAttribute("unitCode").Trim();
                if (mjPol == "")
                    mjPol = "--";

                // Item/Name is used first; if it is empty, Item/Description.
                string nazevPol = txt(line, ns, "cac:Item/cbc:Name");
                if (nazevPol == "")
                    nazevPol = txt(line, ns, "cac:Item/cbc:Description");
                decimal dphProc = dec(line, ns, "cac:Item/cac:ClassifiedTaxCategory/cbc:Percent");

                // LineExtensionAmount je cena celkem za řádek, jednotková cena = LineExtensionAmount / množství
                double lineExt = (double)dec(line, ns, "cbc:LineExtensionAmount");
                // Turns the line total into a unit price rounded to four decimals. For example,
                // 100 for 3 units gives 33.3333. A zero quantity divides by 1, so the unit price
                // equals the line total.
                lineExt = Math.Round(lineExt / (pocetMj == 0 ? 1 : pocetMj), 4);

                string gtinPol = txt(line, ns, "cac:Item/cac:StandardItemIdentification/cbc:ID");
                string sellerItemId = txt(line, ns, "cac:Item/cac:SellersItemIdentification/cbc:ID");
                string altcisloPol = "";
                string pluPol = "";
                string buyerItemId = txt(line, ns, "cac:Item/cac:BuyersItemIdentification/cbc:ID");
                string manufactItemId = txt(line, ns, "cac:Item/cac:ManufacturersItemIdentification/cbc:ID");
                string catalogItemId = txt(line, ns, "cac:Item/cac:CatalogueItemIdentification/cbc:ID");
                // Each stock-card field gets the identifier chosen by its setting. An unknown or
                // empty setting uses the last argument, for example the seller's item ID for the
                // item number and the buyer's ID for the alternate number and PLU.
                string cislopol = selectCislo(par.KartaCisloIs, gtinPol, sellerItemId, altcisloPol, pluPol, buyerItemId, manufactItemId, catalogItemId, sellerItemId);
                string altCislo = selectCislo(par.KartaAltCisloIs, gtinPol, sellerItemId, altcisloPol, pluPol, buyerItemId, manufactItemId, catalogItemId, buyerItemId);
                string pluCislo = selectCislo(par.KartaPluIs, gtinPol, sellerItemId, altcisloPol, pluPol, buyerItemId, manufactItemId, catalogItemId, buyerItemId);
                gtinPol = selectCislo(par.KartaEanIs, gtinPol, sellerItemId, altcisloPol, pluPol, buyerItemId, manufactItemId, catalogItemId, gtinPol);
                int evidVcs = 0;

                // The line is flagged "V" when the chosen item number or the seller's item ID is
                // listed in VnpIs, or the name contains any listed text.
                string polPolozky = (CheckIsVnp(cislopol, par.VnpIs) || CheckIsVnp(sellerItemId, par.VnpIs) || CheckIsVnpNazev(nazevPol, par.VnpIs)) ? "V" : "";

                // A failed line sets afRet but does not stop the loop, so the remaining lines are
                // still sent.
                if (writeLine(sCon, par, id_guid, cislopol, altCislo, pluCislo, gtinPol, nazevPol, mjPol, dphProc, evidVcs,
                    poradi, (decimal)pocetMj, (decimal)lineExt, polPolozky, logFile, lOut, out ide)) {
                    afRet = true;
                }
                // writeLine sets ide from the procedure. A value of -2 causes the same line to be
                // written again as a note row of type "P", with PredObrat as its alternate number.
                line_no++;

                // Při návratovém ide -2 se řádek zapíše ještě jako poznámka s předmětem obratu
                if (ide == -2 && writeLine(sCon, par, id_guid, "", par.PredObrat, "", "", nazevPol,
                        mjPol, dphProc, 0, poradi, (decimal)pocetMj, (decimal)lineExt, "P", logFile, lOut, out _))
                    afRet = true;
            }


            // Globální slevy a poplatky (AllowanceCharge na úrovni dokladu)
            foreach (XmlNode ac in xmlDoc.SelectNodes("/*/cac:AllowanceCharge", ns)) {
                // ChargeIndicator is compared case-insensitively with "true". Anything else,
                // including a missing value, is treated as an allowance and its amount is negated:
                // an allowance of 50 becomes a row priced -50.
                bool chargeIndicator = txt(ac, ns, "cbc:ChargeIndicator").ToLower() == "true";
                decimal castka = dec(ac, ns, "cbc:Amount");
                if (!chargeIndicator)
                    castka = -castka;
                decimal dphProc = dec(ac, ns, "cac:TaxCategory/cbc:Percent");
                string popis = txt(ac, ns, "cbc:AllowanceChargeReason");
                if (popis == "")
                    popis = (chargeIndicator ? "Poplatek" : "Sleva");
                // The row gets the next free number after the item lines, quantity 1 and unit
                // "--". It is written as a type "P" row with no item number.
                string poradiAc = line_no.ToString("0000");
                line_no++;

                // Řádek poznámky typu "P" - množství 1, cena = částka slevy (záporná) nebo poplatku
                if (writeLine(sCon, par, id_guid, "", par.PredObrat, "", "", popis, "--",
                    dphProc, 0, poradiAc, 1, castka, "P", logFile, lOut, out _))
                    afRet = true;
            }

            // Zálohová částka
            if (docCelkemDoklZal != 0) {
                // The header parameter collection is reused after clearing. The prepaid total goes
                // in as castka, with castkadph -1 and dph 0.
                axParam.Clear();
                axParam.AddParam("DokladID", id_guid);
                axParam.AddParam("doklad", "");
                axParam.AddParam("varsym", "");
                axParam.AddParam("castka", (double)docCelkemDoklZal);
                axParam.AddParam("castkadph", -1);
                axParam.AddParam("dph", 0);
                axParam.AddParam("mena", kodMeny);

                if (execSp(sCon, "dbo.sp_impisdoc_zal", axParam, logFile, lOut, out _))
                    afRet = true;
            }

            // True if any procedure reported an error flag in the header, line, allowance or
            // prepayment steps.
            return afRet;
        }

        /// <summary>IČ zpracovávané firmy (parametr 1201) dle nastavení Helios Orange.</summary>
        public static string GetMojeIc(SqlConnection sCon)
        {
            // Returns the company ID from the first row of the company record that option 1201
            // points to, or an empty string when the query returns no rows. The DIC column is
            // selected but not read.
            string moje_ico = "";

            string sql = "select icood16201, dic16207 from dbo.axpart16200 where ide_part00000 = " +
                             "(select top 1 DOUBLE17556 from dbo.axoption17500 o where o.modname17501 = '1201')";

            DataTable t = GetDataTableFromSQL(sCon, null, sql, null);
            if (t != null && t.Rows.Count > 0)
                moje_ico = t.Rows[0]["icood16201"].ToString();

            return moje_ico;
        }

        /// <summary>Zápis položky (POL_CIS nebo POL_POZ) prostřednictvím sp_impisdoc_pol.</summary>
        private static bool writeLine(SqlConnection sCon, ParametryImportu par, string docIde, string cispol, string altCislo,
                string plu, string ean, string nazev, string mj, decimal dph, int evidvcs, string poradi, decimal pocet, decimal cena,
                string typ, string logFile, ListBox lOut, out decimal ideUni)
        {
            // A new parameter set is built on every call. The procedure matches the row to its
            // document header through DokladID.
            AxSqlParamColl axParam = new AxSqlParamColl();
            axParam.AddParam("DokladID", docIde);
            axParam.AddParam("rada", RADA_SKK);
            axParam.AddParam("cispol", TrimString(cispol, 35));
            axParam.AddParam("altcislo", TrimString(altCislo, 20));
            axParam.AddParam("plu", TrimString(plu, 15));
            axParam.AddParam("ean", TrimString(ean, 30));
            axParam.AddParam("nazev", nazev);
            axParam.AddParam("mj", mj);
            axParam.AddParam("zaruka", "");
            axParam.AddParam("dph", dph);
            axParam.AddParam("evidvcs", evidvcs);
            axParam.AddParam("poradi", poradi);
            axParam.AddParam("pocet", pocet);
            axParam.AddParam("cena", cena);
            // The price date is sent as a fixed yyyyMMdd string for every row.
            axParam.AddParam("datceny", "19000101");
            axParam.AddParam("typ", typ);
            axParam.AddParam("shoda", par.ShodaSkkIs);
            axParam.AddParam("nazevskk", NAZEV_SKK);
            axParam.AddParam("nezakskk", NEZAKLADAT_SKK);

            // The ide reported by the procedure is passed back to the caller, which acts on the
            // value -2.
            return execSp(sCon, "sp_impisdoc_pol", axParam, logFile, lOut, out ideUni);
        }

        /// <summary>
        /// Spuštění storované procedury a zápis jejich výsledku do logu.
        /// Pokud vrací data(typ výsledku doklad) - vrací také primární klíč v poli ide
        /// </summary>
        private static bool execSp(SqlConnection sCon, string spName, AxSqlParamColl axParam, string logFile, ListBox lOut, out decimal ide)
        {

            // ide starts at -1 and keeps that value when the result has no rows, no "ide" column,
            // or only null or non-positive ide values.
            bool afRet = false;
            ide = -1;

            DataTable spRet = GetDataTableFromSP(sCon, null, spName, axParam);
            if (spRet != null && spRet.Rows.Count > 0) {
                bool hasIde = spRet.Columns.Contains("ide");
                foreach (DataRow rs in spRet.Rows) {
                    // The first positive ide in the result rows is kept. Later rows still log
                    // their messages but cannot replace it.
                    if (hasIde && ide <= 0 && rs["ide"] != DBNull.Value)
                        ide = Convert.ToDecimal(rs["ide"]);

                    // Every result row must have dta00000, popis and flag columns. Each row is
                    // logged, and flag "1" marks it as an error and makes the method return true.
                    string logMsg = rs["dta00000"].ToString() + " " + rs["popis"].ToString();
                    if (rs["flag"].ToString() == "1") {
                        afRet = true;
                        logMsg = sError + " " + logMsg;
                    }
                    else
                        logMsg = "       " + logMsg;

                    writeLog(logMsg, logFile, lOut);
                }
            }
            return afRet;
        }

        /// <summary>Přičtení částky ke sloupci 6 sazeb DPH (polDph - sazba, polZakDph - součet částek)</summary>
        private static void addToSum(decimal[] polDph, decimal[] polZakDph, decimal dph, decimal castka)
        {
            // Slots holding -1 or less count as free, so callers must fill polDph with -1 before
            // the first call. A rate equal to an existing slot adds to it. When all six slots hold
            // other rates, the amount is not stored anywhere.
            for (int i = 0; i < MAX_DPH; i++) {
                if (polDph[i] == dph) {
                    polZakDph[i] += castka;
                    return;
                }
                else if (polDph[i] <= -1) {
                    polDph[i] = dph;
                    polZakDph[i] = castka;
                    return;
                }
            }
        }

        /// <summary>Výběr sloupce karty skladu pro identifikaci položky</summary>
        private static string selectCislo(string nastaveni, string ean, string c1, string c2, string c3, string buy, string man, string cat, string vychozi)
        {
            // The setting is compared after upper-casing, with null treated as empty. "-" blanks
            // the field, and any other value returns the caller's default.
            switch ((nastaveni ?? "").ToUpper()) {
                case "E": return ean;
                case "1": return c1;
                case "2": return c2;
                case "3": return c3;
                case "B": return buy;
                case "M": return man;
                case "C": return cat;
                case "-": return "";
                default: return vychozi;
            }
        }

        /// <summary>PaymentMeansCode (UNCL4461) → úhrada Helios Orange</summary>
        private static string mapPaymentMeans(string code)
        {
            // Several codes share one target: 30, 42 and 58 become 42; 48, 54 and 55 become 48; 49
            // and 59 become 49. Unlisted codes, including an empty one, are returned unchanged.
            switch (code) {
                case "10": return "10";
                case "20": return "20";
                case "30":
                case "42":
                case "58": return "42";
                case "31": return "31";
                case "48":
                case "54":
                case "55": return "48";
                case "49":
                case "59": return "49";
                case "97": return "97";
                default: return code;
            }
        }

        /// <summary>Test formátu IBAN (2 písmena + 2 číslice, délka 15–34 znaků)</summary>
        private static bool isIban(string s)
        {
            // Checks only the length and the first four characters; no check digits are verified.
            // The argument must not be null, which the noSpace result passed in by the caller
            // guarantees.
            return s.Length >= 15 && s.Length <= 34 &&
                char.IsLetter(s[0]) && char.IsLetter(s[1]) && char.IsDigit(s[2]) && char.IsDigit(s[3]);
        }

        /// <summary>
        /// Rozpad IBAN ČR/SR na číslo účtu (předčíslí + číslo) a kód banky; ostatní IBAN zůstávají celé jako číslo účtu
        /// </summary>
        private static void splitCzSkIban(string iban, out string cisloUctu, out string kodBanky)
        {
            // For a 24-character CZ or SK IBAN, characters 5–8 form the bank code, 9–14 the prefix
            // and 15–24 the number, each stripped of leading zeros. For example,
            // CZ0012340000190000123456 gives bank 1234 and account 19-123456.
            string zeme = iban.Substring(0, 2).ToUpper();
            if ((zeme == "CZ" || zeme == "SK") && iban.Length == 24) {
                kodBanky = iban.Substring(4, 4);
                string predcisli = iban.Substring(8, 6).TrimStart('0');
                string cislo = iban.Substring(14, 10).TrimStart('0');
                // When the prefix is all zeros, only the number is returned, without a hyphen.
                cisloUctu = (predcisli.Length > 0 ? predcisli + "-" + cislo : cislo);
            }
            else {
                cisloUctu = iban;
                kodBanky = "";
            }
        }

        /// <summary>
        /// Vyhledá rekapitulaci DPH – preferuje element v měně dokladu (hlavní TaxTotal).
        /// </summary>
        private static XmlElement getTaxTotal(XmlDocument xmlDoc, XmlNamespaceManager nsm, string docMena)
        {
            // TaxTotal elements without any TaxSubtotal are skipped. The first one whose TaxAmount
            // is in the document currency is returned; otherwise the first remaining one;
            // otherwise null.
            XmlElement takeMe = null;
            foreach (XmlElement tt in xmlDoc.SelectNodes("/*/cac:TaxTotal", nsm)) {
                if (tt.SelectSingleNode("cac:TaxSubtotal", nsm) == null)
                    continue;
                XmlElement taxAmount = tt.SelectSingleNode("cbc:TaxAmount", nsm) as XmlElement;
                if (taxAmount != null && taxAmount.GetAttribute("currencyID") == docMena)
                    return tt;
                if (takeMe == null)
                    takeMe = tt;
            }
            return takeMe;
        }

        /// <summary>
        /// DUZP dle hierarchie: BT-7 (TaxPointDate) > BT-8 (DescriptionCode 3/35/432)
        /// > BT-72 (ActualDeliveryDate) > BT-74 (InvoicePeriod EndDate) > datum vystavení.
        /// </summary>
        private static DateTime getDatDph(XmlDocument xmlDoc, XmlNamespaceManager nsm, DateTime docDatVyd,
            out string zdroj, out string varovani)
        {
            // The year-1900 value marks "date not present" for every date read here.
            DateTime bez = new DateTime(1900, 1, 1);
            varovani = null;

            // 1) BT-7 – Tax Point Date (výslovně odděluje datum plnění a datum fakturace pro DPH)
            DateTime datBT7 = date(xmlDoc, nsm, "/*/cbc:TaxPointDate", bez);
            if (datBT7 != bez) {
                zdroj = "TaxPointDate (BT-7)";
                return datBT7;
            }

            DateTime datDoruceni = date(xmlDoc, nsm, "/*/cac:Delivery/cbc:ActualDeliveryDate", bez);
            DateTime datKondob = date(xmlDoc, nsm, "/*/cac:InvoicePeriod/cbc:EndDate", bez);
            // All three candidates are read up front because both the coded and the uncoded
            // branches need the delivery and period-end dates.
            string kodDuzp = txt(xmlDoc, nsm, "/*/cac:InvoicePeriod/cbc:DescriptionCode");

            // 2) BT-8 – kód DUZP v InvoicePeriod/DescriptionCode
            switch (kodDuzp) {
                // Code 3 returns the issue date even when delivery or period dates are present.
                case "3":   // Date of the invoice
                    zdroj = "DescriptionCode 3 (BT-8) = datum vystavení";
                    return docDatVyd;
                case "35":  // Date of delivery or completion of work
                    if (datDoruceni != bez) {
                        zdroj = "DescriptionCode 35 (BT-8) = datum dodání (ActualDeliveryDate)";
                        return datDoruceni;
                    }
                    if (datKondob != bez) {
                        zdroj = "DescriptionCode 35 (BT-8) = datum dodání, převzat konec období (InvoicePeriod/EndDate)";
                        return datKondob;
                    }
                    zdroj = "DescriptionCode 35 (BT-8) = datum dodání, chybí – převzato datum vystavení";
                    varovani = "Doklad uvádí DUZP = datum dodání (kód 35), ale datum dodání neobsahuje. " +
                        "Použito datum vystavení, zkontrolujte DUZP.";
                    return docDatVyd;
                case "432": // Date of receive of the payment
                    zdroj = "DescriptionCode 432 (BT-8) = datum zaplacení, převzato datum vystavení";
                    varovani = "Doklad uvádí DUZP = datum zaplacení (kód 432), které UBL faktura neobsahuje. " +
                        "Použito datum vystavení, zkontrolujte DUZP.";
                    return docDatVyd;
                case "":
                    break;
                // An unknown code is only reported as a warning. The date and its source then come
                // from the uncoded fallback chain below.
                default:
                    varovani = "Neznámý kód DUZP v InvoicePeriod/DescriptionCode: " + kodDuzp + ".";
                    break;
            }

            // 3) bez kódu (nebo se neznámým kódem): BT-72, pak BT-74, pak datum vystavení
            if (datDoruceni != bez) {
                zdroj = "ActualDeliveryDate (BT-72)";
                return datDoruceni;
            }
            if (datKondob != bez) {
                zdroj = "InvoicePeriod/EndDate (BT-74)";
                return datKondob;
            }

            zdroj = "neuvedeno – převzato datum vystavení";
            return docDatVyd;
        }

        /// <summary>
        /// EndpointID strany dokladu ve tvaru schemeID:hodnota (bez schemeID jen hodnota).
        /// </summary>
        internal static string endpointId(XmlDocument xmlDoc, XmlNamespaceManager nsm, string partyPath)
        {
            // Returns an empty string when the element is missing or its text is blank.
            XmlElement ep = xmlDoc.SelectSingleNode(partyPath + "/cbc:EndpointID", nsm) as XmlElement;
            if (ep == null || ep.InnerText.Trim() == "")
                return "";
            string scheme = ep.GetAttribute("schemeID").Trim();
            if (scheme == "")
                return ep.InnerText.Trim();
            return scheme + ":" + ep.InnerText.Trim();
        }

        /// <summary>Čtení textu z uzlu dle XPath (prázdný řetězec, pokud nenalezen), text s oříznutými mezerami</summary>
        private static string txt(XmlNode ctx, XmlNamespaceManager nsm, string xpath)
        {
            // Missing nodes give an empty string rather than null, which lets callers compare
            // results with "" directly.
            XmlNode node = ctx.SelectSingleNode(xpath, nsm);
            return node == null ? "" : node.InnerText.Trim();
        }

        /// <summary>Čtení decimálního čísla z uzlu dle XPath</summary>
        private static decimal dec(XmlNode ctx, XmlNamespaceManager nsm, string xpath)
        {
            // A missing, empty or unparsable value gives 0.
            return toDec(txt(ctx, nsm, xpath));
        }

        /// <summary>Převod řetězce na decimal (invariantní kultura)</summary>
        private static decimal toDec(string s)
        {
            // NumberStyles.Number accepts a leading sign, a period as the decimal point and commas
            // as group separators. A comma used as the decimal separator does not parse, so the
            // value becomes 0.
            decimal d;
            return decimal.TryParse((s ?? "").Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out d) ? d : 0m;
        }

        /// <summary>Čtení data z uzlu (datum v UBL: yyyy-MM-dd + volitelně TZ)</summary>
        private static DateTime date(XmlNode ctx, XmlNamespaceManager nsm, string xpath, DateTime vychozi)
        {
            // Only the first ten characters are parsed as yyyy-MM-dd, so any time-zone suffix
            // after them is ignored. Shorter or malformed text returns the given default.
            string s = txt(ctx, nsm, xpath);
            DateTime d;
            return (s.Length >= 10 && DateTime.TryParseExact(s.Substring(0, 10), "yyyy-MM-dd",
                CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) ? d : vychozi;
        }

        /// <summary>Odstranění mezer (IČ aj. bez mezer)</summary>
        private static string noSpace(string s)
        {
            // Only ordinary spaces are removed; tabs and other whitespace inside the value remain.
            // Null becomes an empty string.
            return (s ?? "").Replace(" ", "").Trim();
        }

        // Seznam VNP je oddělený čárkami - hledá se celé číslo položky mezi čárkami
        private static bool CheckIsVnp(string cisPol, string sezVnp)
        {
            // An empty list or empty item number never matches.
            if (string.IsNullOrEmpty(sezVnp) || string.IsNullOrEmpty(cisPol))
                return false;

            // Wrapping the list in commas lets every entry be matched as ",item,". For example,
            // list "A1,B2" becomes ",A1,B2,", which matches item B2 but not B. The comparison is
            // case-sensitive.
            if (!sezVnp.StartsWith(","))
                sezVnp = ',' + sezVnp;
            if (!sezVnp.EndsWith(","))
                sezVnp = sezVnp + ',';

            int iInd = sezVnp.IndexOf("," + cisPol + ",");
            return (iInd > -1);
        }

        /// <summary>Test VNP podle výskytu textu ze seznamu v názvu položky</summary>
        private static bool CheckIsVnpNazev(string nazevPol, string sezVnp)
        {
            if (string.IsNullOrEmpty(sezVnp) || string.IsNullOrEmpty(nazevPol))
                return false;

            char[] charSeparators = new char[] { ',' };
            // Empty entries from doubled or edge commas are skipped. Other entries are matched as
            // substrings of the name exactly as written, with any spaces and in a case-sensitive
            // way.
            string[] arrVnp = sezVnp.Split(charSeparators);
            foreach (string iter in arrVnp) {
                if (iter.Length <= 0)
                    continue;

                int iInd = nazevPol.IndexOf(iter);
                if (iInd > -1)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// výřez max. požadované délky řetězce.
        /// </summary>
        private static string TrimString(string sIn, int iLenMax)
        {
            // Null becomes empty, and surrounding whitespace is removed before cutting, so the
            // limit applies to the trimmed text.
            sIn = (sIn ?? "").Trim();

            if (sIn.Length > iLenMax) {
                sIn = sIn.Substring(0, iLenMax);
            }
            return sIn;
        }

        /// <summary>Výpočet cesty k logu (parametr logFile + parametr importu)</summary>
        private static string getLogFile(string logFile, ParametryImportu par)
        {
            // The default name contains the current date as yyyyMMdd. A supplied log path keeps
            // only its file name when an import folder is configured.
            string Nazev = string.IsNullOrWhiteSpace(logFile)
                ? "importUbl_" + DateTime.Today.ToString("yyyyMMdd") + ".log"
                : System.IO.Path.GetFileName(logFile.Trim());
            string sAdrEfa = (par == null ? "" : par.DofImportPath);

            // With no import folder, or a folder of just "\", a supplied log path is used whole.
            // Otherwise the bare default name is returned, which is resolved relative to the
            // current directory.
            if (string.IsNullOrWhiteSpace(sAdrEfa) || sAdrEfa.Trim() == "\\") {
                if (!string.IsNullOrWhiteSpace(logFile))
                    return logFile;
                return Nazev;
            }

            return System.IO.Path.Combine(sAdrEfa.Trim(), Nazev);
        }

        /// <summary>Zápis do souboru logu a do listboxu (stejné rozhraní jako importDoklad.WriteLog)</summary>
        private static void writeLog(string text, string logFile, ListBox lOut)
        {
            // Each call opens, appends a timestamped UTF-8 line, and closes the file, so lines
            // from several imports can be appended to the same log.
            try {
                // vytvoří i dosud nevytvořený log
                System.IO.File.AppendAllText(logFile, DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " " + text + Environment.NewLine,
                    System.Text.Encoding.UTF8);
            }
            catch (Exception) {
                // chyba zápisu logu se ignoruje
            }

            // The ListBox gets the text without the timestamp and is scrolled so the newest entry
            // is visible. This runs even when writing to the file failed.
            if (lOut != null) {
                lOut.Items.Add(text);
                lOut.TopIndex = lOut.Items.Count - 1;
            }
        }

    }
}
