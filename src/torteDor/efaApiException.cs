using System;


namespace torteDor
{
    /// <summary>
    /// Chyba volání pošťákova API. <see cref="Status"/> je HTTP status (0, pokud vznikla ještě před odesláním).
    /// </summary>
    public class efaApiException : Exception
    {
        /// <summary>HTTP status kód (0 – chyba před vrácením odpovědi, např. síť nebo vypršení času).</summary>
        public int Status { get; private set; }

        /// <summary>Strojový kód z chybové obálky (<c>error.code</c>).</summary>
        public string Code { get; private set; }

        /// <summary>Kategorie chyby z chybové obálky (<c>error.category</c>).</summary>
        public string Category { get; private set; }

        /// <summary>Příznak, zda je chyba dočasná a operaci lze opakovat (<c>error.retryable</c>).</summary>
        public bool Retryable { get; private set; }

        /// <summary>Korelační ID chyby (<c>error.correlation_id</c>) pro dohledání v pošťákových logách.</summary>
        public string CorrelationId { get; private set; }

        /// <summary>Surové JSON detaily chyby (<c>error.details</c>) serializované zpět na string, pokud existovaly.</summary>
        public string Details { get; private set; }

        /// <summary>Vytvoří výjimku API s volitelně detailnějšími informacemi z chybové obálky.</summary>
        public efaApiException(int status, string message, string code = null, string category = null, bool retryable = false, string correlationId = null, string details = null)
            : base(message)
        {
            // Retryable is taken as given, and createApiException has already computed it from the
            // status and the error envelope.
            Status = status;
            Code = code;
            Category = category;
            Retryable = retryable;
            CorrelationId = correlationId;
            Details = details;
        }

        /// <summary>Vytvoří výjimku obalující lokální chybu (např. vypršení času, problém sítě) před vrácením odpovědi z pošťáka.</summary>
        public efaApiException(string message, Exception inner) : base(message, inner)
        {
            // No response exists here, so status stays 0 and the failure is treated as retryable,
            // since it comes from a timeout or network error.
            Status = 0;
            Retryable = true;
        }
    }
}
