/*
 * Moves a ParametryImportu object to and from the database through two stored procedures. It also
 * builds a PEPPOL identifier from a DIC value with a direct SQL query. Both directions go through
 * the object's property getters and setters, so the path and credential normalizing in
 * ParametryImportu applies on every save and load.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace torteDor
{
    static class efaConfigObj
    {        
        /// <summary>
        /// Ulozi parametry obrazovky do DB
        /// </summary>
        /// <param name="paImp">objekt obsahujici parametry pro praci modulu</param>
        /// <param name="sCon">SqlConnection do DB</param>
        /// <returns></returns>
        public static bool StoreParamsToDB(ParametryImportu paImp, SqlConnection sCon){
            // Returns false for a null object. Otherwise it reports only whether the procedure
            // returned a DataTable; the table's content is not checked.
            bool returnValue = false;
            if (paImp != null){
                belmeLin.gdata.AxSqlParamColl par = new belmeLin.gdata.AxSqlParamColl();
                // ukladane parametry
                par.AddParam("dofrada", paImp.DoklRadaDof);
                par.AddParam("dofradazal", paImp.DoklRadaDofZalohy);
                par.AddParam("dofstr", paImp.StrediskoDOF);
                // The path getters add a trailing backslash before the value is sent, so saved
                // paths end in one.
                par.AddParam("dofarchiv", paImp.DofArchivPath);
                par.AddParam("dofmask", paImp.ImportMaskXml);
                par.AddParam("odfarchiv", paImp.OdfArchivPath);
                par.AddParam("odfexport", paImp.OdfExportPath);
                par.AddParam("Dofimport", paImp.DofImportPath);
                // These parameters are sent as fixed 0 or empty values, not taken from the object.
                par.AddParam("adresa", 0);
                par.AddParam("skkcislo", "");
                par.AddParam("skkaltcislo", "");
                par.AddParam("skkplu", "");
                par.AddParam("skkean", "");
                par.AddParam("shoda", paImp.ShodaSkkIs);
                par.AddParam("skkname", "");
                par.AddParam("baseUrl", paImp.BaseUrl);
                par.AddParam("clientID", paImp.ClientId);
                par.AddParam("clientSec", paImp.ClientSec);
                par.AddParam("switch", 0);
                // provedu ulozeni vstupnich hodnot
                DataTable dt = belmeLin.gdata.GetDataTableFromSP(sCon, null, "sp_efa_paramsave", par);
                if (dt != null){
                    returnValue = true;
                }
            }
            return returnValue;
        }
        /// <summary>
        /// Nacteni parametru z DB.
        /// </summary>
        /// <param name="paImp"></param>
        /// <param name="sCon"></param>
        /// <returns></returns>
        public static ParametryImportu GetParamsFromDB(ParametryImportu paImp, SqlConnection sCon) {
            if (paImp != null) {
                belmeLin.gdata.AxSqlParamColl par = new belmeLin.gdata.AxSqlParamColl();
                par.AddParam("switch", 0);
                // nactu ulozene hodnoty
                DataTable dt = belmeLin.gdata.GetDataTableFromSP(sCon, null, "sp_efa_paramload", par);
                // Each returned row is applied in turn, so with several rows the last one wins. A
                // null or empty result leaves the object unchanged. PeppolId is queried only while
                // it is still empty, so a value already set survives the load.
                if (dt != null && dt.Rows.Count > 0) {
                    foreach (DataRow row in dt.Rows) {
                        paImp.DoklRadaDof = row["DofRada"].ToString().Trim();
                        paImp.DoklRadaDofZalohy = row["DofRadaZal"].ToString().Trim();
                        paImp.StrediskoDOF = row["DofStr"].ToString().Trim();
                        paImp.DofArchivPath = row["dofarchiv"].ToString().Trim();
                        paImp.ImportMaskXml = row["dofmask"].ToString().Trim();
                        paImp.OdfArchivPath = row["odfarchiv"].ToString().Trim();
                        paImp.OdfExportPath = row["odfexport"].ToString().Trim();
                        paImp.DofImportPath = row["Dofimport"].ToString().Trim();
                        // The unboxing cast needs shoda to hold an Int32. DBNull or another
                        // numeric type throws InvalidCastException, which reaches the caller.
                        paImp.ShodaSkkIs = (int)row["shoda"];
                        paImp.BaseUrl = row["baseurl"].ToString().Trim();
                        paImp.ClientId = row["clientid"].ToString().Trim();
                        paImp.ClientSec = row["clientsec"].ToString().Trim();
                        // PEPPOL ID se nedrzi v konfiguraci torteDor,
                        // dopocita se z DIC vlastni firmy
                        if (paImp.PeppolId == "")
                            paImp.PeppolId = GetPeppolID(sCon);
                    }
                }
            }
            return paImp;            
        }

        /// <summary>
        /// Reads the DIC of the partner referenced by the first option row with module '1201' and
        /// builds the ID from its first two letters. "SK1234567890" gives "0245:1234567890" with
        /// the prefix dropped. "CZ12345678" gives "9929:CZ12345678" with the prefix kept. Any other
        /// or missing DIC gives an empty string.
        /// </summary>
        public static string GetPeppolID(SqlConnection sCon) {
            string peppolid = "";
            string sql = @"
declare @dic varchar(25)
select @dic = (select dic16207 from dbo.axpart16200 where ide_part00000 = (select top 1 DOUBLE17556 from dbo.axoption17500 where modname17501 = '1201'))

select (case SUBSTRING(@dic,1,2)
	when 'SK' then '0245:'+RTRIM(substring(@dic,3,25))
	when 'CZ' then '9929:'+RTRIM(substring(@dic,1,25))
	else '' end) as peppolId
			";
            DataTable dt = belmeLin.gdata.GetDataTableFromSQL(sCon, null, sql, null);
            if (dt != null && dt.Rows.Count > 0) {
                peppolid = dt.Rows[0]["peppolId"].ToString().Trim();
                // A DIC of just "SK" yields the bare "0245:". This is turned into an empty string,
                // so callers see a single "no ID" value.
                if (peppolid.EndsWith(":"))
                    peppolid = "";
            }
            return peppolid;
        }
    }
}
