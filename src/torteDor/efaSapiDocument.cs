using System;


namespace torteDor
{
    /// <summary>
    /// Pohled na dokument pro volajícího kódu: UBL XML + metadata pro odeslání.
    /// </summary>
    public class efaSapiDocument
    {
        /// <summary>Identifikátor instance dokumentu (typicky UUID).</summary>
        public string DocumentId { get; set; }

        /// <summary>Identifikátor typu dokumentu (document type id).</summary>
        public string DocumentTypeId { get; set; }

        /// <summary>Identifikátor procesu (BIS).</summary>
        public string ProcessId { get; set; }

        /// <summary>Peppol ID odesílatele.</summary>
        public string SenderParticipantId { get; set; }

        /// <summary>Peppol ID příjemce.</summary>
        public string ReceiverParticipantId { get; set; }

        /// <summary>Datum a čas vytvoření dokumentu (UTC).</summary>
        public DateTime CreationDateTimeUtc { get; set; }

        /// <summary>Vlastní UBL XML dokumentu.</summary>
        public string Xml { get; set; }
    }
}
