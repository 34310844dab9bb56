/*
 * Exercises helper code through xUnit. UblAttDocumentTests loads sample UBL documents from the
 * stubs inbox and adds, lists, reads and removes embedded attachments. It works on files written
 * into a per-instance temporary folder that Dispose deletes. HelperTests checks four things: SQL
 * texts survive a round trip through AxSqlCom's file formats; AxLog appends to and clears a log
 * file; a launch string encoded by the Python erp_launch module decodes back through the nested
 * Program+DecodeParam type reached by reflection; and FormSizeStore restores a form's size by form
 * name from the current user's registry.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using PriroZo;
using belmeLin;
using Xunit;

namespace torteDor.Tests
{
    public class UblAttDocumentTests : IDisposable
    {
        /// <summary>
        /// A folder name built from a new Guid keeps test instances from sharing files. The druhy
        /// subfolder made by the constructor lets a second file named a.pdf exist beside the first.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "torteDorAtt_" + Guid.NewGuid().ToString("N"));

        public UblAttDocumentTests() { Directory.CreateDirectory(Path.Combine(_dir, "druhy")); }

        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>
        /// Writes the given bytes under the temporary folder and returns the full path. With no
        /// bytes it writes an empty file, which TextAndEmptyFilesAreRefused relies on.
        /// </summary>
        private string File(string name, params byte[] data)
        {
            string path = Path.Combine(_dir, name);
            System.IO.File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>
        /// Finds the AdditionalDocumentReference whose first child holds the given ID and returns
        /// the local name of the next element after it. It steps over whitespace and other
        /// non-element siblings, which PreserveWhitespace keeps in the document. Returns null when
        /// no reference has that ID.
        /// </summary>
        private static string NextElement(XmlDocument doc, string id)
        {
            foreach (XmlNode n in doc.DocumentElement.ChildNodes)
                if (n.LocalName == "AdditionalDocumentReference" && n.FirstChild.InnerText == id)
                {
                    XmlNode next = n.NextSibling;
                    while (!(next is XmlElement)) next = next.NextSibling;
                    return next.LocalName;
                }
            return null;
        }

        [Theory]
        [InlineData("FV2026-0102.xml")]
        [InlineData("DB2026-0007.xml")]
        public void AddListGetAndRemoveAttachments(string sample)
        {
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(Path.Combine(StubProcess.RepoDir, "stubs", "inbox", sample));
            string pdf = File("a.pdf", 0x25, 0x50, 0x44, 0x46, 1, 2);
            string png = File("b.png", 0x89, 0x50, 0x4E, 0x47);
            string pdf2 = File(Path.Combine("druhy", "a.pdf"), 9, 9, 9);

            ublAttDocument.AddBinaryAttachment(doc, pdf);
            // The first attachment is expected directly before AccountingSupplierParty.
            Assert.Equal("AccountingSupplierParty", NextElement(doc, "a.pdf"));
            ublAttDocument.AddBinaryAttachment(doc, png);
            // The second reference follows the first, so the references stay together in the order
            // they were added.
            Assert.Equal("AdditionalDocumentReference", NextElement(doc, "a.pdf"));
            // pdf2 has the same file name as pdf, so its ID gets the suffix _2 to stay unique in
            // the list.
            ublAttDocument.AddBinaryAttachment(doc, pdf2);
            Assert.Equal(new[] { "a.pdf", "b.png", "a.pdf_2" }, ublAttDocument.GetAttachmentList(doc));

            string fileName, mime;
            // GetAttachment returns the stored bytes and reports the file name and MIME type
            // through its out parameters.
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, ublAttDocument.GetAttachment(doc, "b.png", out fileName, out mime));
            Assert.Equal("b.png", fileName);
            Assert.Equal("image/png", mime);
            Assert.Equal(new byte[] { 9, 9, 9 }, ublAttDocument.GetAttachment(doc, "a.pdf_2", out fileName, out mime));
            // GetExtension maps the MIME type stored for a.pdf_2 back to a file extension.
            Assert.Equal(".pdf", ublAttDocument.GetExtension(mime));

            // After removal the remaining IDs keep their order, and asking for the removed ID
            // throws.
            ublAttDocument.RemoveAttachment(doc, "a.pdf");
            Assert.Equal(new[] { "b.png", "a.pdf_2" }, ublAttDocument.GetAttachmentList(doc));
            Assert.Throws<InvalidOperationException>(() => ublAttDocument.GetAttachment(doc, "a.pdf", out fileName, out mime));
        }

        [Fact]
        public void TextAndEmptyFilesAreRefused()
        {
            var doc = new XmlDocument();
            doc.Load(Path.Combine(StubProcess.RepoDir, "stubs", "inbox", "DB2026-0007.xml"));
            string before = doc.OuterXml;
            Assert.False(ublAttDocument.IsAllowedFile("poznamka.txt"));
            // A file of a refused type throws NotSupportedException, while an empty file of an
            // allowed type throws InvalidOperationException.
            Assert.Throws<NotSupportedException>(() => ublAttDocument.AddBinaryAttachment(doc, File("poznamka.txt", 1)));
            Assert.Throws<InvalidOperationException>(() => ublAttDocument.AddBinaryAttachment(doc, File("prazdny.pdf")));
            // Comparing OuterXml shows that neither refused call changed the document.
            Assert.Equal(before, doc.OuterXml);
        }
    }

    public class HelperTests
    {
        [Fact]
        public void XFileRoundTripsSqlTexts()
        {
            string dir = Path.Combine(Path.GetTempPath(), "torteDorX_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // The text mixes a one-line query, a CR LF pair and the login SQL, so the round
                // trip must keep line breaks exactly.
                string sql = "SELECT top 1 ide_part00000 FROM dbo.axpart16200 where icood16201 = 'X' ORDER BY nazev16202\r\n"
                    + AxSqlCode.GetSql(AxSqlCode.sCode.scLogIn);
                System.IO.File.WriteAllText(Path.Combine(dir, "in.sql"), sql);
                // Both file types use the same paths; each pass overwrites x.bin and out.sql.
                foreach (var typ in new[] { AxSqlCom.xfType.xfStore, AxSqlCom.xfType.xfCompStore })
                {
                    AxSqlCom.GenXFile(Path.Combine(dir, "in.sql"), Path.Combine(dir, "x.bin"), typ);
                    // The stored file must not read back as the plain text, while both decoding
                    // paths must reproduce it exactly.
                    Assert.NotEqual(sql, System.IO.File.ReadAllText(Path.Combine(dir, "x.bin")));
                    Assert.Equal(sql, AxSqlCom.XFileToString(Path.Combine(dir, "x.bin"), typ));
                    Assert.True(AxSqlCom.XFileToFile(Path.Combine(dir, "x.bin"), Path.Combine(dir, "out.sql"), typ));
                    Assert.Equal(sql, System.IO.File.ReadAllText(Path.Combine(dir, "out.sql")));
                }
                Assert.Contains("axusrght11100", AxSqlCode.GetSql(AxSqlCode.sCode.scLogIn));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void AxLogAppendsAndClears()
        {
            string log = Path.Combine(Path.GetTempPath(), "torteDorLog_" + Guid.NewGuid().ToString("N") + ".log");
            // Each call appends one line. Only the end of the second line is checked, a space
            // followed by the message, so any prefix before the message is left open.
            AxLog.LogFileWriteSTR("prvy", log);
            AxLog.LogFileWriteSTR("druhy", log);
            string[] lines = System.IO.File.ReadAllLines(log);
            Assert.Equal(2, lines.Length);
            Assert.EndsWith(" druhy", lines[1]);
            // LogFileClear deletes the file rather than emptying it.
            AxLog.LogFileClear(log);
            Assert.False(System.IO.File.Exists(log));
        }

        [Fact]
        public void LaunchParameterOfTheErpIsDecoded()
        {
            // The CR LF pair and the comma inside the name value must both survive encoding and
            // decoding unchanged.
            string conn = "MODE=send;name=127.0.0.1,14330;database=erp;uid=sa;pwd=Heslo+1\r\ntime=20261214120000";
            // CR LF of the string travel as '|' to the ERP launcher's encode()
            var psi = new ProcessStartInfo("python3", "-c \"import sys;sys.path.insert(0,sys.argv[1]);import erp_launch;"
                + "print(erp_launch.encode(sys.argv[2].replace('|','\\r\\n')))\" \"" + Path.Combine(StubProcess.RepoDir, "stubs") + "\" \""
                + conn.Replace("\r\n", "|") + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            string hex;
            // Trim drops the newline that print adds after the encoded text.
            using (var p = Process.Start(psi)) { hex = p.StandardOutput.ReadToEnd().Trim(); p.WaitForExit(); }
            // DecodeParam is nested in torteDor.Program and is found by its reflection name with
            // '+'. Its static methods are invoked with a null target.
            Type decode = typeof(efaObj).Assembly.GetType("torteDor.Program+DecodeParam");
            string plain = (string)decode.GetMethod("DecodeParamFX").Invoke(null, new object[] { hex });
            Assert.Equal(conn, plain);
            Assert.Equal("send", decode.GetMethod("GetParam").Invoke(null, new object[] { plain, "MODE" }));
            // The name value keeps its comma, so a comma does not end a value for GetParam.
            Assert.Equal("127.0.0.1,14330", decode.GetMethod("GetParam").Invoke(null, new object[] { plain, "name" }));
        }

        [Fact]
        public void FormSizeIsRememberedPerFormName()
        {
            // A unique form name keeps this test from reading or overwriting sizes saved under
            // real form names.
            string name = "test" + Guid.NewGuid().ToString("N");
            using (var form = new Form { Name = name, MinimumSize = new Size(300, 200) })
            {
                FormSizeStore.Attach(form);
                form.Show();
                // Resizing and closing the first form must leave the size where a second form with
                // the same name can find it.
                form.Size = new Size(640, 480);
                form.Close();
            }
            using (var form = new Form { Name = name, MinimumSize = new Size(300, 200) })
            {
                FormSizeStore.Attach(form);
                // Attach alone, before Show, is expected to apply the saved size.
                Assert.Equal(new Size(640, 480), form.Size);
            }
            // Removes the registry subkey written for this form name, so the test leaves nothing
            // behind.
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\eFakturace\torteDor\" + name);
        }
    }
}
