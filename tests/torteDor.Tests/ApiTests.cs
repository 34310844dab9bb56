/*
 * xUnit tests for efaCoreAPI. EfaCoreApiTests runs a full send, list, download and acknowledge
 * cycle against the ApiStub class fixture. EfaCoreApiScriptedTests starts an HttpListener on a
 * free loopback port that answers each request with the next queued status and body. It also
 * records the method, path and Authorization header of every request. Each scripted test queues
 * its answers in the exact order efaCoreAPI makes its requests, starting with the token request,
 * and Dispose closes the listener.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace torteDor.Tests
{
    public class EfaCoreApiTests : IClassFixture<ApiStub>
    {
        private readonly ApiStub _api;

        public EfaCoreApiTests(ApiStub api) { _api = api; }

        /// <summary>
        /// Sets DocumentId to the content hash, so list entries can be matched back to the XML that
        /// was sent.
        /// </summary>
        private static efaSapiDocument Doc(string xml, string receiver)
        {
            return new efaSapiDocument
            {
                DocumentId = efaCoreAPI.UuidFromText(xml), DocumentTypeId = "urn:test", ProcessId = "urn:test:process",
                SenderParticipantId = "0245:2020123456", ReceiverParticipantId = receiver, CreationDateTimeUtc = DateTime.UtcNow, Xml = xml
            };
        }

        [Fact]
        public async Task SentDocumentsAreListedDownloadedAndAcknowledged()
        {
            // A fresh receiver for each run keeps documents from other runs or tests out of the
            // lists read below.
            string receiver = "0245:" + Guid.NewGuid().ToString("N");
            string sample = File.ReadAllText(Path.Combine(StubProcess.RepoDir, "stubs", "inbox", "DB2026-0007.xml"));
            // Three variants that differ only in the document number, so each one gets its own
            // content-derived key.
            string[] xmls = Enumerable.Range(1, 3).Select(i => sample.Replace("DB2026-0007", "DB2026-100" + i)).ToArray();
            using (var api = new efaCoreAPI(_api.BaseUrl, "demo", "tajne"))
            {
                var sent = new List<efaSendResult>();
                foreach (string xml in xmls)
                    sent.Add(await api.SendDocumentAsync(Doc(xml, receiver), efaCoreAPI.UuidFromText(xml)));
                Assert.All(sent, r => Assert.Equal("DELIVERED", r.Status));
                // rovnaky kluc idempotencie = jedno dorucenie
                var again = await api.SendDocumentAsync(Doc(xmls[0], receiver), efaCoreAPI.UuidFromText(xmls[0]));
                // Resending with the same key must return the first send's provider ID rather than
                // create a fourth document.
                Assert.Equal(sent[0].DocumentId, again.DocumentId);

                List<efaReceivedDocInfo> list = await api.ReceiveListAsync(receiver, 2);
                // The list is expected to hold exactly the three sent documents, in the order they
                // were sent.
                Assert.Equal(sent.Select(r => r.DocumentId), list.Select(i => i.ProviderDocumentId));
                // The list's DocumentId is the value Doc set, which is the hash of that XML.
                Assert.Equal(efaCoreAPI.UuidFromText(xmls[1]), list[1].DocumentId);
                Assert.Equal("0245:2020123456", list[1].SenderParticipantId);

                efaReceivedDocument doc = await api.GetReceivedDocumentAsync(list[1].ProviderDocumentId, receiver);
                // The downloaded payload must match the sent XML byte for byte as UTF-8.
                Assert.Equal(Encoding.UTF8.GetBytes(xmls[1]), doc.PayloadBytes);

                await api.AcknowledgeAsync(list[1].ProviderDocumentId, receiver);
                await api.AcknowledgeAsync(list[1].ProviderDocumentId, receiver);   // 409 = uz potvrdene
                // After acknowledgement the second document is gone from the list, and the other
                // two keep their order.
                list = await api.ReceiveListAsync(receiver, 2);
                Assert.Equal(new[] { sent[0].DocumentId, sent[2].DocumentId }, list.Select(i => i.ProviderDocumentId));
                // cudzi ucastnik dokument nevidi
                var ex = await Assert.ThrowsAsync<efaApiException>(() => api.GetReceivedDocumentAsync(sent[0].DocumentId, "0245:1"));
                Assert.Equal(404, ex.Status);
            }
        }

        [Fact]
        public async Task WrongSecretAndRejectedDocumentRaiseApiException()
        {
            // A wrong secret fails when the token is requested, with a non-retryable 401 whose
            // Code comes from the error response.
            using (var api = new efaCoreAPI(_api.BaseUrl, "demo", "zle"))
            {
                var ex = await Assert.ThrowsAsync<efaApiException>(() => api.GetAccessTokenAsync());
                Assert.Equal(401, ex.Status);
                Assert.Equal("invalid_client", ex.Code);
                Assert.False(ex.Retryable);
            }
            using (var api = new efaCoreAPI(_api.BaseUrl, "demo", "tajne"))
            {
                // Sending a bare Order document with a null key is expected to throw, with
                // REJECTED in the message.
                var ex = await Assert.ThrowsAsync<efaApiException>(() => api.SendDocumentAsync(Doc("<Order/>", "0245:1"), null));
                Assert.Contains("REJECTED", ex.Message);
            }
        }
    }

    /// <summary>
    /// efaCoreAPI branches that the stand-in never produces, against scripted answers of an HttpListener.
    /// </summary>
    public class EfaCoreApiScriptedTests : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Queue<Tuple<int, string>> _answers = new Queue<Tuple<int, string>>();
        private readonly List<string> _requests = new List<string>();
        private readonly string _baseUrl;

        public EfaCoreApiScriptedTests()
        {
            // Binding to port 0 lets the OS pick a free port; the probe is then stopped so
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _baseUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add(_baseUrl + "/");
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext ctx;
                    // Closing the listener makes GetContextAsync throw, which ends this loop.
                    try { ctx = await _listener.GetContextAsync(); } catch (Exception) { return; }
                    lock (_requests) _requests.Add(ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath + " " + ctx.Request.Headers["Authorization"]);
                    // Each request uses up exactly one queued answer, so answers must be queued in
                    // request order before the call.
                    var a = _answers.Dequeue();
                    byte[] body = Encoding.UTF8.GetBytes(a.Item2);
                    ctx.Response.StatusCode = a.Item1;
                    ctx.Response.ContentLength64 = body.Length;
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
            });
        }

        private void Answer(int status, string body) { _answers.Enqueue(Tuple.Create(status, body)); }

        private efaCoreAPI Api() { return new efaCoreAPI(_baseUrl, "demo", "tajne"); }

        private static efaSapiDocument Doc()
        {
            return new efaSapiDocument { SenderParticipantId = "0245:1", ReceiverParticipantId = "0245:2", Xml = "<Invoice/>" };
        }

        [Fact]
        public async Task UnauthorizedIsRetriedOnceWithNewToken()
        {
            // The sequence is token t1, send refused with 401, new token t2, then send accepted;
            // the retried send must carry t2.
            Answer(200, "{\"access_token\":\"t1\",\"expires_in\":900}");
            Answer(401, "");
            Answer(200, "{\"access_token\":\"t2\"}");
            Answer(200, "{\"providerDocumentId\":\"p1\",\"status\":\"DELIVERED\"}");
            using (var api = Api())
            {
                var r = await api.SendDocumentAsync(Doc(), "k");
                Assert.Equal("p1", r.DocumentId);
            }
            // _requests[3] is the fourth request, which is the retried send.
            Assert.EndsWith("Bearer t2", _requests[3]);

            // Here the retry also gets a 401, and the error must surface instead of a further
            // retry, with Code taken from the JSON error body.
            Answer(200, "{\"access_token\":\"t1\"}");
            Answer(401, "");
            Answer(200, "{\"access_token\":\"t2\"}");
            Answer(401, "{\"error\":{\"code\":\"unauthorized\",\"message\":\"zle\"}}");
            using (var api = Api())
            {
                var ex = await Assert.ThrowsAsync<efaApiException>(() => api.AcknowledgeAsync("p1", "0245:1"));
                Assert.Equal(401, ex.Status);
                Assert.Equal("unauthorized", ex.Code);
            }
        }

        [Fact]
        public async Task EmptySuccessBodyAndNonJsonErrorBody()
        {
            // Only one token answer is queued, so both sends made by the same client must reuse
            // that token.
            Answer(200, "{\"access_token\":\"t\"}");
            Answer(202, "");
            Answer(503, "<html>Service Unavailable</html>");
            using (var api = Api())
            {
                // A 202 with an empty body gives no DocumentId and the status code as text;
                // bSend_Click treats this case as a failure.
                var r = await api.SendDocumentAsync(Doc(), null);
                Assert.Null(r.DocumentId);
                Assert.Equal("202", r.Status);
                // A 503 with an HTML body must be retryable and keep the raw body in the message.
                var ex = await Assert.ThrowsAsync<efaApiException>(() => api.SendDocumentAsync(Doc(), null));
                Assert.Equal(503, ex.Status);
                Assert.True(ex.Retryable);
                Assert.Contains("<html>Service Unavailable</html>", ex.Message);
            }
        }

        [Fact]
        public async Task PlainTextPayloadAndWrappedListWithRepeatedPage()
        {
            Answer(200, "{\"access_token\":\"t\"}");
            // The payload is plain text prefixed by a byte-order mark, a space and CRLF; the
            // expected result is PayloadText trimmed to the XML and no PayloadBytes.
            Answer(200, "{\"document\":{\"providerDocumentId\":\"p9\",\"payload\":\"\\uFEFF \\r\\n<Invoice/>\"}}");
            // Two list pages: items carry their ID either under metadata.documentId or as id, and
            // the second page only repeats d1.
            Answer(200, "{\"items\":[{\"metadata\":{\"documentId\":\"d1\"}},{\"id\":\"x\"}],\"next_page_token\":\"n\"}");
            Answer(200, "{\"items\":[{\"metadata\":{\"documentId\":\"d1\"}}],\"next_page_token\":\"n2\"}");
            using (var api = Api())
            {
                var doc = await api.GetReceivedDocumentAsync("p9", "0245:1");
                Assert.Null(doc.PayloadBytes);
                Assert.Equal("<Invoice/>", doc.PayloadText);
                var list = await api.ReceiveListAsync("0245:1", 2);
                // The repeated d1 is not added twice, and because no third answer is queued, the
                // call must stop after the second page.
                Assert.Equal(new[] { "d1", "x" }, list.Select(i => i.ProviderDocumentId));
                // An item whose only ID is metadata.documentId gets it as ProviderDocumentId,
                // which leaves DocumentId null.
                Assert.Null(list[0].DocumentId);
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
