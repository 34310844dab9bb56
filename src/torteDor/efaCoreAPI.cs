/*
 * Wraps a remote document-exchange HTTP API: it gets and caches a client-credentials bearer token,
 * then uses it to send a document, page through received documents, download one and acknowledge
 * it. Every authenticated call follows one pattern: take the cached token, send through sendAsync,
 * retry once with a forced new token on 401, and turn any other non-success response into
 * efaApiException via createApiException. The token and its expiry are instance state shared by
 * all these calls. The instance owns one HttpClient, released in Dispose. Static helpers validate
 * and normalize the base URL, compute SHA-256 hex checksums and derive a UUID-shaped string from
 * text.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using System.Globalization;


namespace torteDor
{
    /// <summary>
    /// Klient pošťákova API: OAuth 2.0 (client_credentials),
    /// odesílání a přijímání dokumentů (JSON obálka s Base64/textovým payload polem).
    /// </summary>
    internal class efaCoreAPI : IDisposable
    {
        // Obnova tokenu nastane, až zbývá méně než tato časová rezerva do expirace.
        private static readonly TimeSpan RefreshBuffer = TimeSpan.FromSeconds(60);

        /// <summary>
        /// Created once in the constructor with a 120-second timeout and reused for every request
        /// of this instance.
        /// </summary>
        private readonly HttpClient _http;
        /// <summary>
        /// Held without trailing slashes, so paths such as "/auth/token" are appended directly with
        /// no double slash.
        /// </summary>
        private readonly string _baseUrl;
        private readonly string _clientId;
        private readonly string _clientSecret;

        /// <summary>
        /// Null until the first successful token request; afterwards replaced only by a token that
        /// passed validation.
        /// </summary>
        private string _accessToken;
        /// <summary>
        /// MinValue makes the cache count as expired before the first fetch. It is set to fetch
        /// time plus expires_in seconds.
        /// </summary>
        private DateTime _expiresAtUtc = DateTime.MinValue;

        /// <summary>
        /// Konfigurovaný bázový URL pošťáka. Používá se v hlášení o chybě, aby bylo jasné,
        /// na kterou adresu se klient skutečně připojil.
        /// </summary>
        public string BaseUrl { get { return _baseUrl; } }

        /// <summary>
        /// Vytvoří klienta pošťáka. Ověří URL a přihlašovací údaje a povolí TLS 1.2.
        /// </summary>
        /// <param name="baseUrl">URL adresa pošťáka.</param>
        /// <param name="clientId">OAuth client ID.</param>
        /// <param name="clientSecret">OAuth client secret.</param>
        public efaCoreAPI(string baseUrl, string clientId, string clientSecret)
        {
            // Blank settings are rejected before any URL parsing, so the caller gets a message
            // pointing at the missing setting.
            if (string.IsNullOrWhiteSpace(baseUrl))
            {
                throw new ArgumentException("Není nastavena BaseUrl pošťáka (Nastavení).");
            }

            // Whitespace-only values count as missing for both ID and secret.
            if (string.IsNullOrWhiteSpace(clientId) || string.IsNullOrWhiteSpace(clientSecret))
            {
                throw new ArgumentException("Nejsou nastaveny přihlašovací údaje k API pošťáka – Klient ID a Klient Sec (Nastavení).");
            }

            Uri parsed;
            if (!Uri.TryCreate(baseUrl.Trim(), UriKind.Absolute, out parsed)
                || (parsed.Scheme != Uri.UriSchemeHttps && parsed.Scheme != Uri.UriSchemeHttp))
            {
                throw new ArgumentException("Neplatná BaseUrl pošťáka: " + baseUrl);
            }

            // OR-ing adds TLS 1.2 to the process-wide protocol set without removing protocols
            // already enabled, so it affects every ServicePointManager user in the process.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

            _baseUrl = NormalizeBaseUrl(baseUrl);
            // Trimmed so whitespace copied into the settings is not sent in the token request.
            _clientId = clientId.Trim();
            _clientSecret = clientSecret.Trim();
            _http = new HttpClient();
            // The timeout covers sending and buffering the whole response. When it elapses,
            // HttpClient throws TaskCanceledException, which sendAsync maps to efaApiException.
            _http.Timeout = TimeSpan.FromSeconds(120);
        }

        /// <summary>
        /// Normalizuje BaseUrl pro uložení v nastavení (ořez mezer, odstranění koncových lomítek).
        /// </summary>
        public static string NormalizeBaseUrl(string baseUrl)
        {
            return (baseUrl ?? string.Empty).Trim().TrimEnd('/');
        }

        /// <summary>
        /// Ověří, že zadaná BaseUrl je absolutní URL se schématem https nebo http.
        /// </summary>
        public static bool IsValidBaseUrl(string baseUrl)
        {
            Uri parsed;
            // Applies the same URL rule as the constructor, so a URL accepted here also passes the
            // constructor's URL check.
            return !string.IsNullOrWhiteSpace(baseUrl)
                   && Uri.TryCreate(baseUrl.Trim(), UriKind.Absolute, out parsed)
                   && (parsed.Scheme == Uri.UriSchemeHttps || parsed.Scheme == Uri.UriSchemeHttp);
        }

        /// <summary>
        /// Získá (a v cache udrží) přístupový token. Token je znovu vyžádán jen když je
        /// prázdný, vypršel nebo je volán s forceNew (např. po 401).
        /// </summary>
        public async Task<String> GetAccessTokenAsync(Boolean forceNew = false)
        {
            // Reuses the cached token until 60 seconds before expiry. A token with expires_in 900
            // fetched at time t expires at t+900 s and is reused until t+840 s.
            if (!forceNew && _accessToken != null && DateTime.UtcNow < _expiresAtUtc - RefreshBuffer)
            {
                return _accessToken;
            }

            // Credentials go in a JSON body, not form-encoded and not in an Authorization header.
            var body = new Dictionary<String, String>
            {
                { "grant_type", "client_credentials" },
                { "client_id", _clientId },
                { "client_secret", _clientSecret }
            };
            // Token endpoint dostává přihlašovací údaje v JSON body.
            var tokenContent = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            // The token request carries no bearer header. A 401 here is not retried but reported
            // through createApiException.
            using (var request = new HttpRequestMessage(HttpMethod.Post, _baseUrl + "/auth/token"))
            {
                request.Content = tokenContent;

                // sendAsync has already turned timeouts and network failures into efaApiException
                // with status 0, so from here on there is always a real HTTP status.
                using (var response = await sendAsync(request, "Získání tokenu"))
                {
                    var text = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        throw createApiException(response, text, "Získání tokenu selhalo");
                    }

                    JObject json;
                    // A body that is not a JSON object fails the parse and is reported with the
                    // actual HTTP status and the base URL.
                    try { json = JObject.Parse(text); }
                    catch (Exception) { throw new efaApiException((int)response.StatusCode, "Získání tokenu selhalo: neočekávaná odpověď serveru (" + _baseUrl + ")."); }
                    // A missing or empty access_token is rejected before the cache is touched.
                    var token = (String)json["access_token"];
                    if (String.IsNullOrEmpty(token))
                    {
                        throw new efaApiException((int)response.StatusCode, "Získání tokenu selhalo: odpověď neobsahuje access_token.");
                    }

                    // Without expires_in the lifetime defaults to 900 seconds, which with the
                    // 60-second buffer means 840 seconds of reuse.
                    var expiresIn = json["expires_in"] != null ? (int)json["expires_in"] : 900;
                    // The cache changes only after a fully validated response, so a failed refresh
                    // leaves the previous token and expiry as they were.
                    _accessToken = token;
                    _expiresAtUtc = DateTime.UtcNow.AddSeconds(expiresIn);
                    return _accessToken;
                }
            }
        }

        /// <summary>
        /// Odešle dokument příjemci (<c>POST /document/send</c>).
        /// Opakovaná odeslání se stejným <paramref name="idempotencyKey"/> pošťák zpracuje jen jednou.
        /// Po odpovědi 401 se jednou zopakuje s novým tokenem.
        /// </summary>
        /// <param name="doc">Doménový dokument (UBL XML + metadata).</param>
        /// <param name="idempotencyKey">Klíč idempotence; pokud je prázdný, vygeneruje se.</param>
        /// <exception cref="efaApiException">Chyba API (status, code, retryable) nebo odmítnutí dokumentu (REJECTED).</exception>
        public async Task<efaSendResult> SendDocumentAsync(efaSapiDocument doc, String idempotencyKey)
        {
            // Only sender, receiver and XML are required. DocumentId, DocumentTypeId and ProcessId
            // are sent as given, including null.
            if (doc == null)
            {
                throw new ArgumentNullException("doc");
            }

            if (string.IsNullOrWhiteSpace(doc.SenderParticipantId))
            {
                throw new ArgumentException("Není zadáno Peppol ID odesílatele.");
            }

            if (string.IsNullOrWhiteSpace(doc.ReceiverParticipantId))
            {
                throw new ArgumentException("Není zadáno Peppol ID příjemce.");
            }

            if (string.IsNullOrWhiteSpace(doc.Xml))
            {
                throw new ArgumentException("XML dokumentu je prázdné.");
            }

            // A generated key is new on every call. Only a key passed again by the caller lets the
            // server recognize a repeated send.
            if (string.IsNullOrWhiteSpace(idempotencyKey))
            {
                idempotencyKey = Guid.NewGuid().ToString();
            }

            // ToUniversalTime leaves a Utc value unchanged and treats Local or Unspecified values
            // as local time. The timestamp has second precision with a literal Z. The checksum is
            // the lowercase SHA-256 hex of the UTF-8 bytes of the same Xml string sent as payload.
            JObject body = new JObject
            {
                { "metadata", new JObject
                    {
                        { "documentId", doc.DocumentId },
                        { "documentTypeId", doc.DocumentTypeId },
                        { "processId", doc.ProcessId },
                        { "senderParticipantId", doc.SenderParticipantId },
                        { "receiverParticipantId", doc.ReceiverParticipantId },
                        { "creationDateTime", doc.CreationDateTimeUtc.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture) }
                    }
                },
                { "payload", doc.Xml },
                { "payloadFormat", "XML" },
                { "payloadEncoding", "UTF-8" },
                { "checksum", Sha256Hex(doc.Xml) }
            };
            // Serialized once outside the loop, so a retry after 401 sends exactly the same body.
            String json = JsonConvert.SerializeObject(body);

            // 0 on the first try and 1 after a 401, which bounds the loop to two requests.
            int attempt = 0;
            while (true)
            {
                // On the retry the cache is bypassed, because the server has just rejected the
                // cached token.
                String token = await GetAccessTokenAsync(forceNew: (attempt > 0));
                string responseBody;
                efaSendResult result;
                using (var request = new HttpRequestMessage(HttpMethod.Post, _baseUrl + "/document/send"))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    // The participant header is always the document's sender here, not a separate
                    // argument.
                    request.Headers.Add("X-Peppol-Participant-Id", doc.SenderParticipantId);
                    // The same key goes out on the retry, so both attempts count as one logical
                    // send.
                    request.Headers.Add("Idempotency-Key", idempotencyKey);
                    // New content is built on each pass because the request, and the content
                    // attached to it, is disposed at the end of this using block.
                    request.Content = new StringContent(json, Encoding.UTF8, "application/json");

                    using (var response = await sendAsync(request, "Odeslání dokumentu"))
                    {
                        responseBody = await response.Content.ReadAsStringAsync();
                        // Only the first 401 triggers a retry. A second 401 falls through to the
                        // error path and is thrown.
                        if (response.StatusCode == HttpStatusCode.Unauthorized && attempt == 0)
                        {
                            attempt++;
                            // continue leaves both using blocks, so response and request are
                            // disposed before the next pass.
                            continue;
                        }

                        if (!response.IsSuccessStatusCode)
                        {
                            throw createApiException(response, responseBody, "Odeslání selhalo");
                        }

                        result = null;
                        try
                        {
                            // An empty body or one that fails to deserialize leaves result null
                            // instead of failing a send the server accepted.
                            result = string.IsNullOrWhiteSpace(responseBody)
                                   ? null
                                   : JsonConvert.DeserializeObject<efaSendResult>(responseBody);
                        }
                        catch (Exception)
                        {
                            // neočekávané tělo – ber jako prázdné
                        }

                        if (result == null)
                        {
                            // The fallback status is the numeric HTTP code as text, e.g. "202", so
                            // callers can get a number instead of a named status.
                            result = new efaSendResult { Status = ((int)response.StatusCode).ToString() };
                        }

                        // REJECTED is matched case-insensitively and thrown even on a 2xx
                        // response. The exception keeps the default retryable false, and the
                        // message includes the provider ID when present.
                        if (String.Equals(result.Status, "REJECTED", StringComparison.OrdinalIgnoreCase))
                        {
                            throw new efaApiException((int)response.StatusCode,
                                                      "Pošťák dokument odmítl (REJECTED)" +
                                                      (string.IsNullOrEmpty(result.DocumentId) ? "" : ", ID: " + result.DocumentId) + ".");
                        }

                        return result;
                    }
                }
            }
        }

        /// <summary>
        /// Načte seznam přijatých (doposud nestažených) dokumentů (<c>GET /document/receive</c>).
        /// Prochází všechny stránky podle tokenu stránkování z odpovědi až do vyčerpání –
        /// pošťák vrací nejvýše <paramref name="limit"/> dokumentů na stránku.
        /// </summary>
        /// <param name="participantId">Peppol ID klienta (hlavička X-Peppol-Participant-Id).</param>
        /// <param name="limit">Nejvýše N dokumentů na stránku (default 50).</param>
        public async Task<List<efaReceivedDocInfo>> ReceiveListAsync(String participantId, int limit = 50)
        {
            // Documents are kept in the order first seen across pages.
            var result = new List<efaReceivedDocInfo>();
            // Tentýž dokument se může v odpovědích objevit opakovaně – deduplikace podle providerDocumentId.
            var seen = new HashSet<string>(StringComparer.Ordinal);
            string pageToken = null;
            int page = 0;
            // Hard cap of 1000 pages, i.e. at most 1000 requests. After that, what has been
            // collected is returned without error.
            while (page < 1000)
            {
                // limit is not checked and is sent as invariant digits, e.g. 50 gives "limit=50".
                string url = _baseUrl + "/document/receive?limit=" + limit.ToString(CultureInfo.InvariantCulture);
                url += "&status=RECEIVED";   // stahovat jen dokumenty ve stavu RECEIVED
                if (!string.IsNullOrEmpty(pageToken))
                {
                    // The token is escaped so characters such as '&' or '=' in it cannot break the
                    // query string.
                    url += "&pageToken=" + Uri.EscapeDataString(pageToken);
                }
                JToken data = await getJsonAsync(url, participantId, "Načtení seznamu přijatých dokumentů");
                var obj = data as JObject;
                // Accepts a top-level array or an object holding the list under documents, items
                // or data. The first non-null property wins even if it is not an array: with
                // {"documents":{}} items stays null although an items array exists.
                var items = obj != null ? (obj["documents"] ?? obj["items"] ?? obj["data"]) as JArray : data as JArray;
                // Counts only documents newly added on this page; drives the stop condition below.
                int fresh = 0;
                if (items != null)
                {
                    foreach (var item in items)
                    {
                        var it = item as JObject;
                        if (it == null) continue;
                        var info = new efaReceivedDocInfo();
                        fillReceivedInfo(info, it);
                        // Items without a resolvable ID are dropped, and IDs already seen are
                        // skipped.
                        if (!string.IsNullOrEmpty(info.ProviderDocumentId) && seen.Add(info.ProviderDocumentId))
                        {
                            result.Add(info);
                            fresh++;
                        }
                    }
                }
                // If the response was a bare array, obj is null, jsonStr returns null and paging
                // stops after the first page.
                string next = jsonStr(obj, "nextPageToken") ?? jsonStr(obj, "next_page_token") ?? jsonStr(obj, "pageToken");
                // A page that only repeats known IDs stops paging even when it carries a new
                // token, as does a missing token or one equal to the current token.
                if (fresh == 0 || string.IsNullOrEmpty(next) || next == pageToken)
                {
                    break;   // hotovo / bez položek / žádný (nebo opakovaný) token → bez smyčky
                }
                pageToken = next;
                page++;
            }
            return result;
        }

        /// <summary>
        /// Stáhne konkrétní přijatý dokument (<c>GET /document/receive/{providerDocumentId}</c>)
        /// – metadata + UBL XML v payload poli (Base64 nebo prostý text).
        /// </summary>
        /// <param name="providerDocumentId">Pošťákovo ID dokumentu (z položky seznamu).</param>
        /// <param name="participantId">Peppol ID klienta (hlavička X-Peppol-Participant-Id).</param>
        public async Task<efaReceivedDocument> GetReceivedDocumentAsync(String providerDocumentId, String participantId)
        {
            // Blank IDs are rejected before any request is made.
            if (String.IsNullOrWhiteSpace(providerDocumentId))
            {
                throw new ArgumentException("Není zadáno ID přijatého dokumentu.");
            }

            // The trimmed ID is used both in the URL and as the fallback ProviderDocumentId.
            var id = providerDocumentId.Trim();
            String operation = "Stažení dokumentu " + id;
            // EscapeDataString encodes the ID as one path segment, e.g. "a/b" becomes "a%2Fb". A
            // blank body arrives as an empty JObject and passes this check but then fails the
            // payload check.
            var json = await getJsonAsync(_baseUrl + "/document/receive/" + Uri.EscapeDataString(id), participantId, operation) as JObject;
            if (json == null)
            {
                throw new efaApiException(200, operation + ": neočekávaná odpověď serveru.");
            }

            // Handles both a response wrapped in "document" and a flat response object.
            var root = (json["document"] as JObject) ?? json;
            var doc = new efaReceivedDocument();
            fillReceivedInfo(doc, root);
            // If the body names no ID, the requested ID is used, so the result can always be
            // acknowledged.
            if (String.IsNullOrEmpty(doc.ProviderDocumentId))
            {
                doc.ProviderDocumentId = id;
            }

            doc.PayloadFormat = jsonStr(root, "payloadFormat");
            var payload = root["payload"];
            // payload must be a non-blank JSON string. A number, object or null payload is
            // rejected.
            if (payload == null || payload.Type != JTokenType.String || String.IsNullOrWhiteSpace((string)payload))
            {
                throw new efaApiException(200, operation + ": odpověď neobsahuje payload (UBL XML).");
            }

            var encoding = jsonStr(root, "payloadEncoding") ?? String.Empty;
            // Substring match ignoring case, so "base64" and "BASE64" both select decoding. A
            // missing encoding means plain text.
            if (encoding.IndexOf("base64", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                try
                {
                    // Ponechat raw bajty – dekódování na text proběhne až později.
                    doc.PayloadBytes = Convert.FromBase64String((string)payload);
                }
                catch (FormatException)
                {
                    // Invalid Base64 is reported with status 200 and Retryable false, since it
                    // came in a success response.
                    throw new efaApiException(200, operation + ": payload není platný Base64.");
                }
            }
            else
            {
                // Strips only leading BOM characters, spaces, tabs and line breaks. Trailing
                // characters are kept.
                doc.PayloadText = ((string)payload).TrimStart(
                    '\uFEFF', ' ', '\t', '\r', '\n');
            }
            return doc;
        }

        /// <summary>
        /// Potvrdí zpracování přijatého dokumentu (<c>POST /document/receive/{providerDocumentId}/acknowledge</c>).
        /// 409 je brán jako „už potvrzeno“, nikoli jako chyba.
        /// </summary>
        public async Task AcknowledgeAsync(String providerDocumentId, String participantId)
        {
            // Same ID validation as GetReceivedDocumentAsync.
            if (String.IsNullOrWhiteSpace(providerDocumentId))
            {
                throw new ArgumentException("Není zadáno ID přijatého dokumentu.");
            }

            // The ID is trimmed and escaped as a path segment before the "/acknowledge" suffix is
            // appended.
            var id = providerDocumentId.Trim();
            var url = _baseUrl + "/document/receive/" + Uri.EscapeDataString(id) + "/acknowledge";
            String operation = "Potvrzení zpracování dokumentu " + id;
            // Same retry rule as the other calls: one forced new token after the first 401.
            int attempt = 0;
            while (true)
            {
                String token = await GetAccessTokenAsync(forceNew: (attempt > 0));
                using (var request = new HttpRequestMessage(HttpMethod.Post, url))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // The participant header is sent only when participantId is not blank.
                    if (!String.IsNullOrWhiteSpace(participantId))
                    {
                        request.Headers.Add("X-Peppol-Participant-Id", participantId.Trim());
                    }

                    using (var response = await sendAsync(request, operation))
                    {
                        var text = await response.Content.ReadAsStringAsync();
                        if (response.StatusCode == HttpStatusCode.Unauthorized && attempt == 0)
                        {
                            attempt++;
                            continue;
                        }

                        // 409 ends the method normally, including when it arrives on the retry
                        // after a 401.
                        if (response.StatusCode == HttpStatusCode.Conflict)
                        {
                            break; // už potvrzeno – idempotentní chování
                        }

                        if (!response.IsSuccessStatusCode)
                        {
                            throw createApiException(response, text, operation + " selhalo");
                        }

                        // Any 2xx ends the loop. The response body is read but not used.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// ProviderDocumentId resolves as top-level providerDocumentId, then
        /// metadata.providerDocumentId. Only if both are missing does the instance ID take its
        /// place, then "id". With {"providerDocumentId":"p1","metadata":{"documentId":"d1"}} the
        /// result is p1/d1. With {"metadata":{"documentId":"d1"}} it is d1/null, and with
        /// {"id":"x"} it is x/null.
        /// </summary>
        private static void fillReceivedInfo(efaReceivedDocInfo info, JObject o)
        {
            var meta = o["metadata"] as JObject;
            string provId = jsonStr(o, "providerDocumentId") ?? jsonStr(meta, "providerDocumentId");
            string instId = jsonStr(meta, "documentId") ?? jsonStr(o, "documentId");
            if (provId != null)
            {
                info.ProviderDocumentId = provId;
                info.DocumentId = instId; // document instance id (informativní)
            }
            else
            {
                info.ProviderDocumentId = instId ?? jsonStr(o, "id");
                info.DocumentId = null;
            }

            // Metadata values take precedence over top-level ones for both participant IDs.
            info.SenderParticipantId = jsonStr(meta, "senderParticipantId") ?? jsonStr(o, "senderParticipantId");
            info.ReceiverParticipantId = jsonStr(meta, "receiverParticipantId") ?? jsonStr(o, "receiverParticipantId");
            info.Status = jsonStr(o, "status");
            // Dates stay as the server's strings because getJsonAsync turns off date parsing.
            // creationDateTime is used only when receivedAt is missing.
            info.ReceivedAt = jsonStr(o, "receivedAt") ?? jsonStr(meta, "creationDateTime") ?? jsonStr(o, "creationDateTime");
        }

        /// <summary>Bezpečně načte string – chybějící hodnota, JSON-null, objekt a pole dají null.</summary>
        private static string jsonStr(JObject o, string name)
        {
            // A null object, such as absent metadata, gives null so callers can chain fallbacks
            // with ??.
            if (o == null) return null;
            var t = o[name];
            if (t == null || t.Type == JTokenType.Null || t.Type == JTokenType.Object || t.Type == JTokenType.Array)
            {
                return null;
            }

            // Numbers and booleans are converted to text. Blank strings become null, others are
            // trimmed.
            var s = (string)t;
            return string.IsNullOrWhiteSpace(s) ? null : s.Trim();
        }

        /// <summary>
        /// Shared GET helper: token, optional participant header, one retry after 401, then JSON
        /// parsing. The result is whatever token the body holds, or an empty JObject for a blank
        /// body.
        /// </summary>
        private async Task<JToken> getJsonAsync(String url, String participantId, String operation)
        {
            int attempt = 0;
            while (true)
            {
                String token = await GetAccessTokenAsync(forceNew: (attempt > 0));
                using (var request = new HttpRequestMessage(HttpMethod.Get, url))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    if (!String.IsNullOrWhiteSpace(participantId))
                    {
                        request.Headers.Add("X-Peppol-Participant-Id", participantId.Trim());
                    }

                    // Transport failures surface from sendAsync as efaApiException with status 0
                    // before the status checks below.
                    using (var response = await sendAsync(request, operation))
                    {
                        var text = await response.Content.ReadAsStringAsync();
                        if (response.StatusCode == HttpStatusCode.Unauthorized && attempt == 0)
                        {
                            attempt++;
                            continue;
                        }

                        if (!response.IsSuccessStatusCode)
                        {
                            throw createApiException(response, text, operation + " selhalo");
                        }

                        if (String.IsNullOrWhiteSpace(text))
                        {
                            // An empty object lets list callers see no items and the download
                            // caller fail on the missing payload instead of a parse error.
                            return new JObject();
                        }

                        try
                        {
                            using (var reader = new JsonTextReader(new StringReader(text)))
                            {
                                reader.DateParseHandling = DateParseHandling.None; // receivedAt/creationDateTime ponechat jako string, ne DateTime
                                return JToken.ReadFrom(reader);
                            }
                        }
                        catch (JsonException)
                        {
                            // Reported with the actual success status, so Retryable stays false.
                            throw new efaApiException((int)response.StatusCode, operation + ": neočekávaná odpověď serveru (není JSON).");
                        }
                    }
                }
            }
        }

        /// <summary>SHA-256 v hex (např. checksum payloadu).</summary>
        public static String Sha256Hex(String text)
        {
            // 32 hash bytes give 64 lowercase hex characters.
            byte[] bytes = Sha256(text);
            var sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                sb.Append(b.ToString("x2"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Deterministické UUID (36znakový formát, značka verze 5) odvozené z textu (SHA-256 hash).
        /// </summary>
        public static String UuidFromText(String text)
        {
            // The same text always gives the same ID. Only the first 16 of the 32 hash bytes are
            // used.
            byte[] b = Sha256(text);
            // Keeps the low nibble and sets the high nibble to 5, e.g. 0xA7 becomes 0x57.
            b[6] = (byte)((b[6] & 0x0F) | 0x50); // version 5
            // Keeps the low six bits and sets the top two to 10, e.g. 0xFF becomes 0xBF.
            b[8] = (byte)((b[8] & 0x3F) | 0x80); // variant 10xxxxxx
            var sb = new StringBuilder(36);
            for (int i = 0; i < 16; i++)
            {
                // Dashes go before bytes 4, 6, 8 and 10, giving groups of 8-4-4-4-12 hex digits:
                // 32 digits plus 4 dashes, 36 characters.
                if (i == 4 || i == 6 || i == 8 || i == 10)
                {
                    sb.Append('-');
                }

                sb.Append(b[i].ToString("x2"));
            }

            return sb.ToString();
        }

        private static byte[] Sha256(String text)
        {
            using (var hasher = System.Security.Cryptography.SHA256.Create())
            {
                // Null hashes like an empty string, so null and "" give the same digest and UUID.
                return hasher.ComputeHash(Encoding.UTF8.GetBytes(text ?? String.Empty));
            }
        }

        private async Task<HttpResponseMessage> sendAsync(HttpRequestMessage request, String operation)
        {
            try
            {
                // Non-success HTTP statuses are returned, not thrown. Only transport failures
                // reach the handlers below.
                return await _http.SendAsync(request); // HttpCompletionOption.ResponseContentRead – bufferuje obsah
            }
            catch (TaskCanceledException ex)
            {
                // No cancellation token is passed, so this comes from the HttpClient timeout. The
                // two-argument constructor marks it status 0 and retryable.
                throw new efaApiException(operation + ": vypršel časový limit spojení (" + _baseUrl + ").", ex);
            }
            catch (HttpRequestException ex)
            {
                // HttpRequestException hlásí obecné "Nepodařilo se připojit" – skutečnou
                // příčinu (DNS, TLS, connection refused, ...) je nutné hledat v InnerException.
                String detail = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                // The message carries the base URL so the report shows which address was tried.
                throw new efaApiException(operation + ": chyba sítě (" + _baseUrl + ") – " + detail, ex);
            }
        }

        /// <summary>
        /// Builds the exception for a non-success response. It understands a body with an "error"
        /// string, one with an "error" object, and a flat object with detail/title/message fields,
        /// and falls back to the raw body or the reason phrase.
        /// </summary>
        private static efaApiException createApiException(HttpResponseMessage response, String body, String prefix)
        {
            int status = (int)response.StatusCode;
            String message = null;
            String code = null;
            String category = null;
            String correlationId = null;
            String details = null;
            // Default: 429 and any 5xx are retryable, everything else is not. A boolean
            // error.retryable overrides this.
            bool retryable = status == 429 || status >= 500;

            try
            {
                if (!String.IsNullOrWhiteSpace(body))
                {
                    // JObject.Parse throws for non-object JSON such as an array. The catch below
                    // then uses the whole body as the message.
                    JObject json = JObject.Parse(body);
                    JToken err = json["error"];
                    if (err != null && err.Type == JTokenType.String)
                    {
                        // tvar jen s textem
                        message = (String)err;
                    }
                    else if (err != null && err.Type == JTokenType.Object)
                    {
                        message = (String)err["message"];
                        code = (String)err["code"];
                        category = (String)err["category"];
                        correlationId = (String)err["correlation_id"];
                        // Only a real JSON boolean overrides. A string "true" leaves the
                        // status-based default.
                        if (err["retryable"] != null && err["retryable"].Type == JTokenType.Boolean)
                        {
                            retryable = (bool)err["retryable"];
                        }
                        if (err["details"] != null)
                        {
                            // Details of any JSON shape are serialized back to text, so the
                            // exception keeps them verbatim.
                            details = JsonConvert.SerializeObject(err["details"]);
                        }
                    }
                    else
                    {
                        // formát bez obálky { "error": ... }
                        message = (String)json["detail"] ?? (String)json["title"] ?? (String)json["message"];
                        code = (String)json["code"];
                        // An "errors" field, of any shape, becomes the details text.
                        if (json["errors"] != null)
                        {
                            details = JsonConvert.SerializeObject(json["errors"]);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any parse or cast failure, e.g. error.message being an object, also lands here
                // and uses the raw body.
                message = body; // tělo není JSON
            }

            if (String.IsNullOrWhiteSpace(message))
            {
                // Used when the body gave no message, including an empty body.
                message = response.ReasonPhrase;
            }

            if (message != null && message.Length > 500)
            {
                // Long messages are cut to 500 characters plus an ellipsis, e.g. an 800-character
                // body gives 501 characters.
                message = message.Substring(0, 500) + "…";
            }

            var sb = new StringBuilder();
            // Example result: "Odeslání selhalo (HTTP 400) [INVALID]: bad id – {...}
            // (correlation_id: c1)", where each bracketed or trailing part appears only if
            // present.
            sb.Append(prefix).Append(" (HTTP ").Append(status).Append(")");
            if (!String.IsNullOrEmpty(code))
            {
                sb.Append(" [").Append(code).Append("]");
            }

            sb.Append(": ").Append(message);
            if (!String.IsNullOrEmpty(details))
            {
                // Only the message copy is cut at 500 characters. The Details property keeps the
                // full text.
                sb.Append(" – ").Append(details.Length > 500 ? details.Substring(0, 500) + "…" : details);
            }

            if (!String.IsNullOrEmpty(correlationId))
            {
                sb.Append(" (correlation_id: ").Append(correlationId).Append(")");
            }

            return new efaApiException(status, sb.ToString(), code, category, retryable, correlationId, details);
        }

        /// <summary>Uvolní spravovaný HTTP klient.</summary>
        public void Dispose()
        {
            // Disposes the HttpClient the constructor created. Further calls on this instance
            // would use a disposed client.
            _http.Dispose();
        }
    }
}
