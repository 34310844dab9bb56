namespace torteDor
{
    using Newtonsoft.Json;

    /// <summary>
    /// Odpověď pošťáka na odeslání dokumentu (<c>POST /document/send</c>).
    /// </summary>
    public class efaSendResult
    {
        /// <summary>Pošťákovo ID dokumentu.</summary>
        [JsonProperty("providerDocumentId")]
        public string DocumentId { get; set; }

        /// <summary>Stav: <c>DELIVERED</c> nebo <c>REJECTED</c>.</summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>Časové razítko zpracování pošťákem.</summary>
        [JsonProperty("timestamp")]
        public string Timestamp { get; set; }

        /// <summary>Datum a čas přijetí dokumentu pošťákem (volitelné).</summary>
        [JsonProperty("receivedAt")]
        public string ReceivedAt { get; set; }
    }
}
