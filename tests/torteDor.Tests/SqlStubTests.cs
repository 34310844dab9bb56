using System.Data.SqlClient;
using Xunit;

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
                efaConfigObj.StoreParamsToDB(p, con);
                var r = efaConfigObj.GetParamsFromDB(new ParametryImportu(), con);
                Assert.Equal("D1", r.DoklRadaDof);
                Assert.Equal("D2", r.DoklRadaDofZalohy);
                Assert.Equal("100", r.StrediskoDOF);
                Assert.Equal("/tmp/a\\", r.DofArchivPath);
                Assert.Equal("/tmp/i\\", r.DofImportPath);
                Assert.Equal("/tmp/oa\\", r.OdfArchivPath);
                Assert.Equal("/tmp/oe\\", r.OdfExportPath);
                Assert.Equal(3, r.ShodaSkkIs);
                Assert.Equal("http://127.0.0.1:1/sapi", r.BaseUrl);
                Assert.Equal("klient", r.ClientId);
                Assert.Equal("tajne", r.ClientSec);
                Assert.Equal("0245:2020123456", r.PeppolId);
            }
        }
    }
}
