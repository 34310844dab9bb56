namespace torteDor
{
    /// <summary>
    /// Položka přijatého dokumentu (<c>GET /document/receive</c> – seznam ve stavu RECEIVED).
    /// </summary>
    public class efaReceivedDocInfo
    {
        /// <summary>Pošťákovo ID dokumentu – pro <c>GET /document/receive/{providerDocumentId}</c> a potvrzení.</summary>
        public string ProviderDocumentId { get; set; }

        /// <summary>Identifikátor instance dokumentu (metadata).</summary>
        public string DocumentId { get; set; }

        /// <summary>Peppol ID odesílatele.</summary>
        public string SenderParticipantId { get; set; }

        /// <summary>Peppol ID příjemce.</summary>
        public string ReceiverParticipantId { get; set; }

        /// <summary>Stav zpracování (typicky <c>RECEIVED</c>).</summary>
        public string Status { get; set; }

        /// <summary>Datum a čas přijetí pošťákem.</summary>
        public string ReceivedAt { get; set; }
    }

    /// <summary>
    /// Stažený přijatý dokument – metadata + UBL XML (<c>GET /document/receive/{providerDocumentId}</c>).
    /// </summary>
    public class efaReceivedDocument : efaReceivedDocInfo
    {
        /// <summary>UBL XML z prostého textového pole (<c>payloadEncoding</c> != base64) – očištěné o úvodní BOM/whitespace.</summary>
        public string PayloadText { get; set; }

        /// <summary>UBL XML dekódované z Base64 (<c>payloadEncoding</c> = base64) – raw bajty, dekódování na text až později.</summary>
        public byte[] PayloadBytes { get; set; }

        /// <summary>Formát payloadu (<c>payloadFormat</c>) – typicky <c>XML</c>.</summary>
        public string PayloadFormat { get; set; }
    }
}
