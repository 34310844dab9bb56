using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace torteDor {

  /// <summary>
  /// Práca s prílohami XML dokladov podľa Peppol BIS 3.0 / EN 16931:
  /// cac:AdditionalDocumentReference s cbc:ID, voliteľným
  /// cbc:DocumentDescription a cac:Attachment/cbc:EmbeddedDocumentBinaryObject
  /// (Base64 + @mimeCode + @filename).
  /// </summary>
  public static class ublAttDocument {
    public const string NS_CAC = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
    public const string NS_CBC = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
    private const string NS_XMLNS = "http://www.w3.org/2000/xmlns/";

    // povolené prípony prílohy a ich MIME typy (Peppol BIS 3.0)
    private static readonly Dictionary<string, string> allowedMime =
      new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
        { ".pdf", "application/pdf" },
        { ".png", "image/png" },
        { ".jpg", "image/jpeg" },
        { ".jpeg", "image/jpeg" },
        { ".csv", "text/csv" },
        { ".xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
        { ".ods", "application/vnd.oasis.opendocument.spreadsheet" }
      };

    // elementy Invoice, ktoré v poradí nasledujú za cac:AdditionalDocumentReference
    private static readonly string[] invoiceFollowing = new string[] {
      "ProjectReference", "AccountingSupplierParty", "AccountingCustomerParty", "PayeeParty",
      "BuyerCustomerParty", "SellerSupplierParty", "TaxRepresentativeParty", "Delivery", "DeliveryTerms",
      "PaymentMeans", "PaymentTerms", "PrepaidPayment", "AllowanceCharge", "TaxExchangeRate",
      "PricingExchangeRate", "PaymentExchangeRate", "PaymentAlternativeExchangeRate", "TaxTotal",
      "WithholdingTaxTotal", "LegalMonetaryTotal", "InvoiceLine"
    };

    // elementy CreditNote, ktoré v poradí nasledujú za cac:AdditionalDocumentReference
    private static readonly string[] creditNoteFollowing = new string[] {
      "StatementDocumentReference", "OriginatorDocumentReference", "AccountingSupplierParty",
      "AccountingCustomerParty", "PayeeParty", "BuyerCustomerParty", "SellerSupplierParty",
      "TaxRepresentativeParty", "Delivery", "DeliveryTerms", "PaymentMeans", "PaymentTerms",
      "TaxExchangeRate", "PricingExchangeRate", "PaymentExchangeRate", "PaymentAlternativeExchangeRate",
      "AllowanceCharge", "TaxTotal", "LegalMonetaryTotal", "CreditNoteLine"
    };

    /// <summary>Pridá do UBL Invoice/CreditNote prílohu vo formáte cac:AdditionalDocumentReference.</summary>
    public static XmlDocument AddBinaryAttachment(XmlDocument xmlDoc, string fullFileName) {
      return AddBinaryAttachment(xmlDoc, fullFileName, null, null);
    }

    /// <summary>
    /// Pridá do UBL Invoice/CreditNote prílohu (cac:AdditionalDocumentReference) z binárneho
    /// súboru.
    /// </summary>
    /// <param name="xmlDoc">UBL dokument Invoice alebo CreditNote.</param>
    /// <param name="fullFileName">Plná cesta k súboru prílohy; akceptované prípony sú
    /// Peppol BIS 3.0 formáty (PDF, PNG, JPG, CSV, ...).</param>
    /// <param name="documentId">cbc:ID prílohy. Ak je prázdne, použije sa názov súboru.</param>
    /// <param name="description">cbc:DocumentDescription prílohy; ak je null alebo prázdny, element sa neuvedie.</param>
    public static XmlDocument AddBinaryAttachment(XmlDocument xmlDoc, string fullFileName,
        string documentId, string description) {
      if (xmlDoc == null || xmlDoc.DocumentElement == null)
        throw new ArgumentNullException("xmlDoc", "XML dokument není načten.");
      if (String.IsNullOrWhiteSpace(fullFileName))
        throw new ArgumentNullException("fullFileName", "Není zadán soubor přílohy.");
      if (!File.Exists(fullFileName))
        throw new FileNotFoundException("Soubor přílohy neexistuje.", fullFileName);

      // Only the local name is checked, so an Invoice or CreditNote root in any namespace is
      // accepted. The root name selects which list of following elements decides where the new
      // block is placed.
      XmlElement root = xmlDoc.DocumentElement;
      string[] following;
      if (root.LocalName == "Invoice")
        following = invoiceFollowing;
      else if (root.LocalName == "CreditNote")
        following = creditNoteFollowing;
      else
        throw new InvalidOperationException("Kořenový element musí být Invoice nebo CreditNote, nalezen: " + root.LocalName);

      string fileName = Path.GetFileName(fullFileName);
      // An extension outside the allowed list throws NotSupportedException before the file is
      // read.
      string mimeCode = GetMimeCode(fileName);   // zistí aj, či je prípona povolená
      // The whole file is loaded into memory and inflated by about a third once encoded as Base64.
      byte[] data = File.ReadAllBytes(fullFileName);
      if (data.Length == 0)
        throw new InvalidOperationException("Soubor přílohy je prázdný: " + fileName);

      // v dokumente nemusí byť deklarovaný CAC/CBC namespace
      string pCac = ensureNamespace(root, NS_CAC, "cac");
      string pCbc = ensureNamespace(root, NS_CBC, "cbc");

      // The ID falls back to the bare file name and is then made unique. For example, if
      // "faktura.pdf" is already taken, the new ID becomes "faktura.pdf_2", and if that is taken
      // too, "faktura.pdf_3".
      string refId = uniqueId(root, String.IsNullOrWhiteSpace(documentId) ? fileName : documentId.Trim());

      XmlElement docRef = xmlDoc.CreateElement(pCac, "AdditionalDocumentReference", NS_CAC);
      XmlElement idEl = xmlDoc.CreateElement(pCbc, "ID", NS_CBC);
      idEl.InnerText = refId;
      docRef.AppendChild(idEl);
      if (!String.IsNullOrWhiteSpace(description)) {
        XmlElement descEl = xmlDoc.CreateElement(pCbc, "DocumentDescription", NS_CBC);
        descEl.InnerText = description.Trim();
        docRef.AppendChild(descEl);
      }
      XmlElement attachment = xmlDoc.CreateElement(pCac, "Attachment", NS_CAC);
      XmlElement binary = xmlDoc.CreateElement(pCbc, "EmbeddedDocumentBinaryObject", NS_CBC);
      binary.SetAttribute("mimeCode", mimeCode);
      binary.SetAttribute("filename", fileName);
      binary.InnerText = Convert.ToBase64String(data);
      attachment.AppendChild(binary);
      docRef.AppendChild(attachment);

      // posudzujú sa len elementy z namespace CAC
      XmlElement lastRef = null, firstFollowingEl = null;
      foreach (XmlNode node in root.ChildNodes) {
        XmlElement el = node as XmlElement;
        if (el == null || el.NamespaceURI != NS_CAC)
          continue;
        if (el.LocalName == "AdditionalDocumentReference")
          lastRef = el;                              // za posledný existujúci AdditionalDocumentReference
        else if (firstFollowingEl == null && Array.IndexOf(following, el.LocalName) >= 0)
          firstFollowingEl = el;                     // pred prvý ďalší segment najvyššej úrovne
      }
      // Appending after the last existing reference keeps all AdditionalDocumentReference blocks
      // together. Otherwise the block goes before the first element that follows it in the schema
      // order, so the result still matches the sequence the UBL schema requires.
      if (lastRef != null)
        root.InsertAfter(docRef, lastRef);
      else if (firstFollowingEl != null)
        root.InsertBefore(docRef, firstFollowingEl);
      else
        root.AppendChild(docRef);                    // nezvyčajný dokument — na záver

      return xmlDoc;
    }

    /// <summary>Vráti zoznam ID (cbc:ID) príloh v XML dokumente, ktoré obsahujú cac:Attachment.</summary>
    public static List<string> GetAttachmentList(XmlDocument xmlDoc) {
      if (xmlDoc == null || xmlDoc.DocumentElement == null)
        throw new ArgumentNullException("xmlDoc", "XML dokument není načten.");
      List<string> list = new List<string>();
      foreach (XmlElement adr in getAttachmentRefs(xmlDoc.DocumentElement))
        list.Add(getRefId(adr));
      return list;
    }

    /// <summary>
    /// Odstráni z UBL dokumentu cac:AdditionalDocumentReference s daným ID prílohy
    /// (cbc:ID).
    /// </summary>
    public static XmlDocument RemoveAttachment(XmlDocument xmlDoc, string attachmentId) {
      if (xmlDoc == null || xmlDoc.DocumentElement == null)
        throw new ArgumentNullException("xmlDoc", "XML dokument není načten.");
      if (String.IsNullOrWhiteSpace(attachmentId))
        throw new ArgumentNullException("attachmentId", "Není zadáno ID přílohy.");
      string id = attachmentId.Trim();
      XmlElement root = xmlDoc.DocumentElement;
      // getAttachmentRefs returns a separate list, so removing from root while looping is allowed.
      // Every attachment block with this ID is removed. An unknown ID is silently ignored and the
      // document comes back unchanged.
      foreach (XmlElement adr in getAttachmentRefs(root)) {
        if (String.Equals(getRefId(adr), id, StringComparison.Ordinal))
          root.RemoveChild(adr);
      }
      return xmlDoc;
    }

    // vráti cac:AdditionalDocumentReference bloky, ktoré obsahujú cac:Attachment
    private static List<XmlElement> getAttachmentRefs(XmlElement root) {
      List<XmlElement> list = new List<XmlElement>();
      foreach (XmlNode node in root.ChildNodes) {
        XmlElement adr = node as XmlElement;
        if (adr == null || adr.NamespaceURI != NS_CAC || adr.LocalName != "AdditionalDocumentReference")
          continue;
        foreach (XmlNode ch in adr.ChildNodes) {
          if (ch.NodeType == XmlNodeType.Element && ch.LocalName == "Attachment" && ch.NamespaceURI == NS_CAC) {
            list.Add(adr);
            break;
          }
        }
      }
      return list;
    }

    /// <summary>
    /// Returns "" when the block has no cbc:ID, so such blocks can never match a non-blank ID.
    /// </summary>
    private static string getRefId(XmlElement adr) {
      foreach (XmlNode ch in adr.ChildNodes) {
        if (ch.NodeType == XmlNodeType.Element && ch.LocalName == "ID" && ch.NamespaceURI == NS_CBC)
          return ch.InnerText.Trim();
      }
      return String.Empty;
    }

    /// <summary>Vráti mimeCode pre názov súboru; pri neakceptovanej prípone vyhodí NotSupportedException.</summary>
    public static string GetMimeCode(string fileName) {
      string ext = Path.GetExtension(fileName ?? String.Empty);
      string mimeCode;
      if (!allowedMime.TryGetValue(ext, out mimeCode))
        throw new NotSupportedException("Typ přílohy '" + ext + "' není v Peppol BIS 3.0 povolen. Povolené: PDF, PNG, JPG, CSV, XLSX, ODS.");
      return mimeCode;
    }

    /// <summary>
    /// Vráti binárny obsah prílohy s daným ID (cbc:ID) z UBL dokumentu; filename
    /// a mimeCode sa vrátia vo výstupných parametroch (prázdne, ak v dokumente nie sú).
    /// </summary>
    /// <exception cref="ArgumentNullException">xmlDoc bez načítaného dokumentu (koreňového elementu)
    /// alebo attachmentId prázdne.</exception>
    /// <exception cref="InvalidOperationException">príloha v dokumente nenájdená, nemá vložený
    /// cbc:EmbeddedDocumentBinaryObject, je prázdna alebo jej Base64 obsah nie je platný.</exception>
    public static byte[] GetAttachment(XmlDocument xmlDoc, string attachmentId,
        out string fileName, out string mimeCode) {
      fileName = String.Empty;
      mimeCode = String.Empty;
      if (xmlDoc == null || xmlDoc.DocumentElement == null)
        throw new ArgumentNullException("xmlDoc", "XML dokument není načten.");
      if (String.IsNullOrWhiteSpace(attachmentId))
        throw new ArgumentNullException("attachmentId", "Není zadáno ID přílohy.");
      string id = attachmentId.Trim();
      // Only the first block with a matching ID is read; later duplicates are ignored. The out
      // parameters stay "" whenever an exception is thrown before the attributes are read.
      foreach (XmlElement adr in getAttachmentRefs(xmlDoc.DocumentElement)) {
        if (!String.Equals(getRefId(adr), id, StringComparison.Ordinal))
          continue;
        XmlElement binary = null;
        foreach (XmlNode ch in adr.ChildNodes) {
          if (ch.NodeType != XmlNodeType.Element || ch.LocalName != "Attachment" || ch.NamespaceURI != NS_CAC)
            continue;
          foreach (XmlNode ch2 in ch.ChildNodes) {
            if (ch2.NodeType == XmlNodeType.Element && ch2.LocalName == "EmbeddedDocumentBinaryObject" && ch2.NamespaceURI == NS_CBC) {
              binary = (XmlElement)ch2;
              break;
            }
          }
          if (binary != null)
            break;
        }
        if (binary == null)
          throw new InvalidOperationException("Příloha '" + id + "' neobsahuje vložený soubor (jde jen o odkaz na externí dokument).");
        fileName = binary.GetAttribute("filename").Trim();
        mimeCode = binary.GetAttribute("mimeCode").Trim();
        // The text is trimmed before decoding so that surrounding whitespace from pretty-printed
        // XML does not count as content.
        string b64 = binary.InnerText.Trim();
        if (b64.Length == 0)
          throw new InvalidOperationException("Příloha '" + id + "' je prázdná.");
        try {
          return Convert.FromBase64String(b64);
        } catch (FormatException) {
          throw new InvalidOperationException("Obsah přílohy '" + id + "' není platný Base64.");
        }
      }
      throw new InvalidOperationException("Příloha '" + id + "' v dokumentu nebyla nalezena.");
    }

    /// <summary>Vráti príponu (vrátane bodky) pre MIME typ prílohy; prázdny reťazec pri neznámom mimeCode.</summary>
    public static string GetExtension(string mimeCode) {
      foreach (KeyValuePair<string, string> pair in allowedMime) {
        if (String.Equals(pair.Value, mimeCode, StringComparison.OrdinalIgnoreCase))
          return pair.Key;
      }
      return String.Empty;
    }

    /// <summary>Skontroluje, či má názov súboru akceptovanú príponu (viď allowedMime).</summary>
    public static bool IsAllowedFile(string fileName) {
      return allowedMime.ContainsKey(Path.GetExtension(fileName ?? String.Empty));
    }

    // zabezpečí deklaráciu XML namespace na koreňovom elemente a vráti jeho prefix pre vytvárané elementy;
    // ak je namespace koreňového elementu default namespace, vráti prázdny reťazec
    private static string ensureNamespace(XmlElement root, string ns, string defaultPrefix) {
      string prefix = root.GetPrefixOfNamespace(ns);
      if (!String.IsNullOrEmpty(prefix))
        return prefix;
      if (root.NamespaceURI == ns)
        return String.Empty;
      XmlAttribute attr = root.OwnerDocument.CreateAttribute("xmlns", defaultPrefix, NS_XMLNS);
      attr.Value = ns;
      root.Attributes.Append(attr);
      return defaultPrefix;
    }

    // ID musí byť medzi AdditionalDocumentReference unikátne; pri kolízii sa pripojí _2, _3, ...
    private static string uniqueId(XmlElement root, string id) {
      HashSet<string> used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
      foreach (XmlNode node in root.ChildNodes) {
        XmlElement adr = node as XmlElement;
        if (adr == null || adr.NamespaceURI != NS_CAC || adr.LocalName != "AdditionalDocumentReference")
          continue;
        foreach (XmlNode ch in adr.ChildNodes) {
          if (ch.NodeType == XmlNodeType.Element && ch.LocalName == "ID" && ch.NamespaceURI == NS_CBC)
            used.Add(ch.InnerText.Trim());
        }
      }
      string result = id;
      int n = 2;
      while (used.Contains(result))
        result = id + "_" + (n++);
      return result;
    }
  }
}
