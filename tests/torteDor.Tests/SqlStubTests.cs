/*
 * Runs the settings and UBL import code against a SQL database served by tds_server.py through the
 * SqlStub class fixture. All tests in a class share one database, so any test that changes shared
 * data restores it. EfaConfigObjTests stores and reloads import settings and checks how PeppolId
 * follows the own company's DIC. UblImportTests copies sample documents from the stubs inbox into
 * the fixture's work folder, optionally replacing text in them. It imports them with
 * ublDocCore.ImportUblFile and reads back the rows written to imp_dof, imp_pol and imp_zal by
 * DokladID. ImportUblFile returns false when a document is imported and true when it is refused,
 * with the reason written to the log file.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Xunit;
using belmeLin;

namespace torteDor.Tests
{
    public class EfaConfigObjTests : IClassFixture<SqlStub>
    {
        private readonly SqlStub _sql;

        public EfaConfigObjTests(SqlStub sql) { _sql = sql; }

        [Fact]
        public void StoreThenLoadGivesBackEverySetting()
        {
            using (var con = new SqlConnection(_sql.ConnString()))
            {
                con.Open();
                var p = new ParametryImportu
                {
                    DoklRadaDof = "D1", DoklRadaDofZalohy = "D2", StrediskoDOF = "100",
                    DofArchivPath = "/tmp/a", DofImportPath = "/tmp/i", OdfArchivPath = "/tmp/oa", OdfExportPath = "/tmp/oe",
                    ShodaSkkIs = 3, BaseUrl = "http://127.0.0.1:1/sapi/", ClientId = "klient", ClientSec = "tajne"
                };
                // Before any store, the loaded invoice series is empty.
                Assert.Empty(efaConfigObj.GetParamsFromDB(new ParametryImportu(), con).DoklRadaDof);
                efaConfigObj.StoreParamsToDB(p, con);
                p.DoklRadaDof = "D2";
                // Storing a second time with a changed series must replace the stored value, as
                // the later read-back of D2 shows.
                efaConfigObj.StoreParamsToDB(p, con);
                var r = efaConfigObj.GetParamsFromDB(new ParametryImportu(), con);
                Assert.Equal("D2", r.DoklRadaDof);
                Assert.Equal("D2", r.DoklRadaDofZalohy);
                Assert.Equal("100", r.StrediskoDOF);
                // Stored paths come back with a backslash appended, and BaseUrl comes back without
                // its trailing slash.
                Assert.Equal("/tmp/a\\", r.DofArchivPath);
                Assert.Equal("/tmp/i\\", r.DofImportPath);
                Assert.Equal("/tmp/oa\\", r.OdfArchivPath);
                Assert.Equal("/tmp/oe\\", r.OdfExportPath);
                Assert.Equal(3, r.ShodaSkkIs);
                Assert.Equal("http://127.0.0.1:1/sapi", r.BaseUrl);
                Assert.Equal("klient", r.ClientId);
                Assert.Equal("tajne", r.ClientSec);
                // PeppolId was never stored. It is derived from the own company's DIC in the
                // database, which PeppolIdFollowsOwnCompanyDic sets and restores to SK2020123456.
                Assert.Equal("0245:2020123456", r.PeppolId);
            }
        }

        /// <summary>
        /// An SK DIC becomes 0245: plus the digits after the prefix, and a CZ DIC becomes 9929:
        /// plus the whole DIC. Another country's prefix, or a prefix with no digits, gives an empty
        /// string.
        /// </summary>
        [Theory]
        [InlineData("SK2020123456", "0245:2020123456")]
        [InlineData("CZ12345678", "9929:CZ12345678")]
        [InlineData("AT12345678", "")]
        [InlineData("SK", "")]
        public void PeppolIdFollowsOwnCompanyDic(string dic, string peppolId)
        {
            using (var con = new SqlConnection(_sql.ConnString()))
            {
                con.Open();
                try
                {
                    SetOwnDic(con, dic);
                    Assert.Equal(peppolId, efaConfigObj.GetPeppolID(con));
                }
                finally
                {
                    // Restores the DIC the other tests expect, because the database is shared by
                    // the whole class.
                    SetOwnDic(con, "SK2020123456");
                }
            }
        }

        private static void SetOwnDic(SqlConnection con, string dic)
        {
            // Changes the DIC of partner row 1, whose value GetPeppolID is expected to turn into
            // the ID.
            var par = new gdata.AxSqlParamColl().AddParam("dic", dic);
            gdata.GetDataTableFromSQL(con, null, "update dbo.axpart16200 set dic16207 = @dic where ide_part00000 = 1", par);
        }
    }

    public class UblImportTests : IClassFixture<SqlStub>
    {
        private readonly SqlStub _sql;

        public UblImportTests(SqlStub sql) { _sql = sql; }

        private ParametryImportu Settings()
        {
            // Series D1 is for ordinary documents and D2 for advance invoices; the fixture's work
            // folder is the import path.
            return new ParametryImportu { DoklRadaDof = "D1", DoklRadaDofZalohy = "D2", StrediskoDOF = "100", DofImportPath = _sql.WorkDir };
        }

        // Kopia vzorovej faktury zo stubs/inbox s nahradami (napr. iny UUID, kod typu).
        private string Sample(string name, params string[] replace)
        {
            string xml = File.ReadAllText(Path.Combine(StubProcess.RepoDir, "stubs", "inbox", name));
            // Replacements come in pairs: each even-indexed string is replaced, throughout the
            // file text, by the string after it.
            for (int i = 0; i < replace.Length; i += 2)
                xml = xml.Replace(replace[i], replace[i + 1]);
            // A random file name keeps copies of the same sample apart in the shared work folder.
            string file = Path.Combine(_sql.WorkDir, Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file, xml);
            return file;
        }

        private bool Import(SqlConnection con, string file, string log, string rada = null)
        {
            // Passes 36123456 as the own company IC, which the import compares with the document,
            // as the cizi case shows. A non-null rada overrides the series chosen from the
            // settings.
            return ublDocCore.ImportUblFile(new FileInfo(file), log, con, Settings(), null, "36123456", false, rada);
        }

        private static DataTable Select(SqlConnection con, string table, string dokladId)
        {
            var par = new gdata.AxSqlParamColl().AddParam("id", dokladId);
            // Ordering by ide keeps line rows in the order they were written.
            return gdata.GetDataTableFromSQL(con, null, "select * from dbo." + table + " where DokladID = @id order by ide", par);
        }

        [Fact]
        public void InvoiceWritesHeaderLinesAllowanceAndPrepayment()
        {
            using (var con = new SqlConnection(_sql.ConnString()))
            {
                con.Open();
                Assert.False(Import(con, Sample("FV2026-0101.xml"), "inv.log"));
                // DokladID is the first 8 and last 12 characters of the document UUID with its
                // dashes removed.
                DataRow h = Select(con, "imp_dof", "3f2b1c4e2a3b4c5d6e7f").Rows[0];
                Assert.Equal("D1", h["RadaCislo"]);
                Assert.Equal("FV2026-0101", h["Doklad"]);
                Assert.Equal("2026000101", h["VarSym"]);
                Assert.Equal("2026-11-30 00:00:00", h["DatDph"]);
                Assert.Equal("2026-12-15 00:00:00", h["DatSpl"]);
                Assert.Equal("42", h["Uhrada"]);
                Assert.Equal("SK3112000000198742637541", h["UcetIban"]);
                Assert.Equal("45678901", h["dodIco"]);
                Assert.Equal("SK2021987654", h["dodDic"]);
                Assert.Equal("0245:2021987654", h["dodFirmID"]);
                // Base 1 at 23 %: 10 × 12.5 = 125, minus the allowance of 5 = 120, with tax 27.6.
                // Base 2 at 5 %: 2 × 30 = 60, with tax 3.
                Assert.Equal(new object[] { 120.0, 27.6, 23.0, 1 }, new[] { h["Zakl1"], h["Dph1"], h["Sazba1"], h["IsDph1"] });
                Assert.Equal(new object[] { 60.0, 3.0, 5.0, 1 }, new[] { h["Zakl2"], h["Dph2"], h["Sazba2"], h["IsDph2"] });
                Assert.Equal(0.0, h["Zakl3"]);
                // The total is 120 + 27.6 + 60 + 3 = 210.6, less the prepayment of 50 = 160.6.
                Assert.Equal(160.6, h["celkem"]);
                Assert.Equal("100", h["stredisko"]);

                DataTable lines = Select(con, "imp_pol", "3f2b1c4e2a3b4c5d6e7f");
                Assert.Equal(3, lines.Rows.Count);
                Assert.Equal(new object[] { "0001", "SKR-M8", 10.0, 12.5, 23.0, "H87", "" }, Line(lines.Rows[0]));
                Assert.Equal(new object[] { "0002", "KAVA-1", 2.0, 30.0, 5.0, "KGM", "" }, Line(lines.Rows[1]));
                // The allowance becomes its own line with no item code, unit --, type P and a
                // negative price, and its reason text becomes the line name.
                Assert.Equal(new object[] { "0003", "", 1.0, -5.0, 23.0, "--", "P" }, Line(lines.Rows[2]));
                Assert.Equal("Zľava za vernosť", lines.Rows[2]["nazev"]);

                DataTable zal = Select(con, "imp_zal", "3f2b1c4e2a3b4c5d6e7f");
                // The prepayment is written as exactly one imp_zal row.
                Assert.Equal(50.0, Assert.Single(zal.Rows.Cast<DataRow>())["castka"]);
            }
        }

        private static object[] Line(DataRow r)
        {
            return new[] { r["poradi"], r["cispol"], r["pocet"], r["cena"], r["dph"], r["mj"], r["typ"] };
        }

        [Fact]
        public void CreditNoteAndAdvanceInvoiceGoToTheirSeries()
        {
            using (var con = new SqlConnection(_sql.ConnString()))
            {
                con.Open();
                Assert.False(Import(con, Sample("DB2026-0007.xml"), "cn.log"));
                DataRow h = Select(con, "imp_dof", "7c1d2e3f0a1b2c3d4e5f").Rows[0];
                Assert.Equal("D1", h["RadaCislo"]);
                // 4 × 5 = 20, plus 23 % tax, gives 24.6.
                Assert.Equal(24.6, h["celkem"]);
                DataRow l = Select(con, "imp_pol", "7c1d2e3f0a1b2c3d4e5f").Rows[0];
                Assert.Equal(new object[] { "0001", "SKR-M8", 4.0, 5.0, 23.0, "H87", "" }, Line(l));

                // 386 = zalohova faktura: rad zaloh, explicitne zadany rad ma prednost
                Assert.False(Import(con, Sample("FV2026-0101.xml", "<cbc:InvoiceTypeCode>380", "<cbc:InvoiceTypeCode>386",
                    "3f2b1c4e-8d7a", "11111111-8d7a"), "adv.log"));
                // Replacing the start of the UUID gives DokladID 111111112a3b4c5d6e7f, so this
                // import does not collide with the earlier one of the same sample.
                Assert.Equal("D2", Select(con, "imp_dof", "111111112a3b4c5d6e7f").Rows[0]["RadaCislo"]);
                Assert.False(Import(con, Sample("FV2026-0101.xml", "<cbc:InvoiceTypeCode>380", "<cbc:InvoiceTypeCode>386",
                    "3f2b1c4e-8d7a", "22222222-8d7a"), "adv.log", "D1"));
                Assert.Equal("D1", Select(con, "imp_dof", "222222222a3b4c5d6e7f").Rows[0]["RadaCislo"]);
            }
        }

        [Fact]
        public void FailingProcedureAbortsImportInsteadOfSuccess()
        {
            using (var con = new SqlConnection(_sql.ConnString()))
            {
                con.Open();
                // Renaming imp_zal makes writing the prepayment fail inside the import. The test
                // expects the SqlException to reach the caller rather than a true or false result.
                gdata.GetDataTableFromSQL(con, null, "alter table dbo.imp_zal rename to imp_zal_off", null);
                try
                {
                    Assert.ThrowsAny<SqlException>(() => Import(con, Sample("FV2026-0101.xml", "3f2b1c4e-8d7a", "33333333-8d7a"), "fail.log"));
                }
                finally
                {
                    // The rename is undone in finally because the other tests of the class use the
                    // same database.
                    gdata.GetDataTableFromSQL(con, null, "alter table dbo.imp_zal_off rename to imp_zal", null);
                }
            }
        }

        [Theory]
        [InlineData("cizi", "CHYBA: U dokladu FV2026-0102 neodpovídá IČ 31999999")]
        [InlineData("rada", "CHYBA: ")]
        [InlineData("znovu", "byl již importován")]
        public void RefusedImportReturnsTrueWithChybaInLog(string pripad, string logText)
        {
            using (var con = new SqlConnection(_sql.ConnString()))
            {
                con.Open();
                string log = pripad + ".log";
                // A new UUID per run keeps each case apart from earlier imports.
                string uuid = Guid.NewGuid().ToString();
                // cizi uses the other sample, whose IC does not match the own IC. The other cases
                // use FV2026-0101 with the UUID replaced.
                string file = Sample(pripad == "cizi" ? "FV2026-0102.xml" : "FV2026-0101.xml", "3f2b1c4e-8d7a-4b6e-9f10-2a3b4c5d6e7f", uuid);
                // znovu first imports the file successfully, so that the second import is refused
                // as already imported.
                if (pripad == "znovu")
                    Assert.False(Import(con, file, log));
                // rada passes series D9, which the import refuses with a CHYBA: message.
                Assert.True(Import(con, file, log, pripad == "rada" ? "D9" : null));
                string text = File.ReadAllText(Path.Combine(_sql.WorkDir, log));
                Assert.Contains(logText, text);
                // For example, 3f2b1c4e-8d7a-4b6e-9f10-2a3b4c5d6e7f gives 3f2b1c4e followed by
                // 2a3b4c5d6e7f.
                string dokladId = uuid.Replace("-", "").Substring(0, 8) + uuid.Replace("-", "").Substring(20);
                // Only the znovu case leaves a header row, the one from its first import.
                Assert.Equal(pripad == "znovu" ? 1 : 0, Select(con, "imp_dof", dokladId).Rows.Count);
            }
        }

        [Fact]
        public void MojeIcIsTheOwnCompanyOfOption1201()
        {
            using (var con = new SqlConnection(_sql.ConnString()))
            {
                con.Open();
                // GetMojeIc must return the same IC that Import passes in.
                Assert.Equal("36123456", ublDocCore.GetMojeIc(con));
            }
        }
    }
}
