/*
 * Holds two helpers. IniFile reads and writes keys of one INI file through the Windows
 * profile-string API. gdata builds SQL Server connection strings, fills DataTables from a
 * stored-procedure call or ad-hoc SQL, picks unused random key values, and turns XML node text
 * into string parameters. The usual flow creates an AxSqlParamColl, fills it with AddParam or
 * AddParamToSP, and passes it with a connection and optional transaction to GetDataTableFromSP or
 * GetDataTableFromSQL. Those methods copy the parameters onto their own command and leave the
 * collection as it was.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace belmeLin
{
   /// <summary>
   /// INI directive processing.
   /// </summary>
   public class IniFile
   {
      /// <summary>
      /// INI file path.
      /// </summary>
      public string path;
      /// <summary>
      /// Path INI file.
      /// </summary>
      /// <param name="INIPath">INI file path.</param>
      public IniFile(string INIPath)
      {
         // Stored unchanged and passed to the API on every call; the file is neither opened nor
         // checked here.
         this.path = INIPath;
      }
      /// <summary>
      /// IniFile.
      /// </summary>
      /// <param name="section">Section.</param>
      /// <param name="key">Key.</param>
      /// <param name="val">Value.</param>
      /// <param name="filePath">File path.</param>
      /// <returns>return const long.</returns>
      [DllImport("kernel32")]
      private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
      /// <summary>
      /// IniFile.
      /// </summary>
      /// <param name="section">Section.</param>
      /// <param name="key">Key.</param>
      /// <param name="def">Path INI file.</param>
      /// <param name="retVal">Path INI file.</param>
      /// <param name="size">Velikost.</param>
      /// <param name="filePath">File path.</param>
      /// <returns>return int.</returns>
      [DllImport("kernel32")]
      private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
      /// <summary>
      /// IniWriteValue.
      /// </summary>
      /// <param name="Section">Section.</param>
      /// <param name="Key">Key.</param>
      /// <param name="Value">Value.</param>
      public void IniWriteValue(string Section, string Key, string Value)
      {
         // The API result is ignored, so a failed write raises no error.
         WritePrivateProfileString(Section, Key, Value, this.path);
      }
      /// <summary>
      /// IniReadValue.
      /// </summary>
      /// <param name="Section">Section.</param>
      /// <param name="Key">Key.</param>
      /// <returns>Returns string.</returns>
      public string IniReadValue(string Section, string Key)
      {
         // A value longer than 254 characters comes back truncated, because the API writes at most
         // size-1 characters plus the terminating null. A missing section or key returns the empty
         // default.
         StringBuilder temp = new StringBuilder(255);
         GetPrivateProfileString(Section, Key, "", temp, 255, this.path);
         return temp.ToString();
      }
   }

    /// <summary>
    /// Static helpers only; apart from the sAppID constant it keeps no state, so its methods can be
    /// called in any order.
    /// </summary>
    class gdata
   {
      /// <summary>
      /// Application ID.
      /// </summary>
      public const string sAppID = "NET";

      public static string GetConnStringData(string sServer, string sDb, string sJmeno, string sHeslo)
      {
         string rc = "";
         if (sJmeno.IndexOf("\\") > 0)
         {
            rc = "Data Source=" + sServer + ";Initial Catalog=" + sDb + ";Persist Security Info=True;User ID=" + sJmeno + ";Integrated Security=True;Application Name=ApexWeb-NET;";
         }
         else
         {
            rc = "Data Source=" + sServer + ";Initial Catalog=" + sDb + ";Persist Security Info=True;User ID=" + sJmeno + ";Password=" + sHeslo + ";Application Name=ApexWeb-NET;";
         }
         return rc;
      }

      /// <summary>
      /// Uses the same login rule as GetConnStringData, but the catalog is always kostka_syst, the
      /// database the scHistZaznamu query in AxSqlCode reads user names from.
      /// </summary>
      public static string GetConnStringSyst(string sServer, string sJmeno, string sHeslo)
      {
         string rc = "";
         if (sJmeno.IndexOf("\\") > 0)
         {
            rc = "Data Source=" + sServer + ";Initial Catalog=kostka_syst;Persist Security Info=True;User ID=" + sJmeno + ";Integrated Security=True;Application Name=ApexWeb-NET;";
         }
         else
         {
            rc = "Data Source=" + sServer + ";Initial Catalog=kostka_syst;Persist Security Info=True;User ID=" + sJmeno + ";Password=" + sHeslo + ";Application Name=ApexWeb-NET;";
         }
         return rc;
      }

      public static string GetConnStringBonus(string sServer, string sDb, string sJmeno, string sHeslo)
      {
         string rc = "";

         // The caller's sDb, sJmeno and sHeslo are always replaced, so only sServer decides. A
         // server name beginning with "kostka" in any case takes the first fixed set; any other
         // name takes the second.
         if (sServer.ToLower().StartsWith("kostka")) //test
         {
            sDb = "axbonus";
            sJmeno = "Axbonusmgr";
            sHeslo = "PASSWORD_PLACEHOLDER_TEST";
         }
         else // prod
         {
            sDb = "AxBonus";
            sJmeno = "axbonusmgr";
            sHeslo = "PASSWORD_PLACEHOLDER_PROD";
         }

         if (sJmeno.IndexOf("\\") > 0)
         {
            rc = "Data Source=" + sServer + ";Initial Catalog=" + sDb + ";Persist Security Info=True;User ID=" + sJmeno + ";Integrated Security=True;Application Name=ApexWeb-NET;";
         }
         else
         {
            rc = "Data Source=" + sServer + ";Initial Catalog=" + sDb + ";Persist Security Info=True;User ID=" + sJmeno + ";Password=" + sHeslo + ";Application Name=ApexWeb-NET;";
         }
         return rc;
      }


      /// <summary>
      /// GetDataTableFromSP.
      /// </summary>
      /// <param name="sConn">Connection.</param>
      /// <param name="sTrn">Transakce.</param>
      /// <param name="sSpName">StoreProcedure name.</param>
      /// <param name="axSqlParam">AxSqlParamColl.</param>
      /// <returns>Retyrn data table.</returns>
      public static DataTable GetDataTableFromSP(SqlConnection sConn, SqlTransaction sTrn, string sSpName, AxSqlParamColl axSqlParam)
      {
         DataTable dt = new DataTable();

         // Builds a comma list of parameter names in collection order. For example, @id then @od
         // give "exec name @id,@od", so values bind to the procedure's parameters by position and
         // must be added in the procedure's order.
         string sParStr = "";
         foreach (SqlParameter sPar in axSqlParam.sqlColl)
         {
            sParStr = sParStr + sPar.ParameterName + ",";
         }
         if (sParStr.Length > 0)
         {
            sParStr = sParStr.Substring(0, sParStr.Length-1);
         }

         SqlDataAdapter da = new SqlDataAdapter("exec " + sSpName + " " + sParStr, sConn);
         if (sTrn != null)
         {
            da.SelectCommand.Transaction = sTrn;
         }

         // Copies each parameter rather than moving it, since a SqlParameter cannot belong to two
         // collections at once. axSqlParam must not be null here, unlike in GetDataTableFromSQL.
         foreach (SqlParameter sPar in axSqlParam.sqlColl)
         {
            da.SelectCommand.Parameters.AddWithValue(sPar.ParameterName, sPar.Value);
         }

         // ADO.NET does not send a parameter whose Value is null, while DBNull.Value sends SQL
         // NULL.
         foreach (SqlParameter param in da.SelectCommand.Parameters)
         {
            if (param.Value == null)
            {
               param.Value = DBNull.Value;
            }
         }
         
         try
         {
            // Allows 60 seconds instead of the default 30.
            da.SelectCommand.CommandTimeout = 60;
            // Fill opens a closed connection and closes it again afterwards, and leaves an already
            // open one open. sTrn, when given, must belong to sConn.
            da.Fill(dt);
         }
         catch(Exception ex)
         {
            // Writes the message to AxLog's daily default file, then rethrows the same exception
            // with its stack kept.
            AxLog.LogFileWriteSTR(ex.Message);
            throw;
         }
         finally
         {
            // Disposes only the adapter and its command; the connection stays with the caller.
            da.Dispose();
         }
         return dt;
      }
      /// <summary>
      /// GetDataTableFromSQL.
      /// </summary>
      /// <param name="sConn">Connection.</param>
      /// <param name="sTrn">Transakce.</param>
      /// <param name="sSql">SQL in NVARCHAR.</param>
      /// <param name="axSqlParam">AxSqlParamColl.</param>
      /// <returns>Retyrn data table.</returns>
      public static DataTable GetDataTableFromSQL(SqlConnection sConn, SqlTransaction sTrn, string sSql, AxSqlParamColl axSqlParam)
      {
         DataTable dt = new DataTable();

         // sSql runs as given, so every parameter it names must be in axSqlParam; a null
         // axSqlParam means no parameters are added.
         SqlDataAdapter da = new SqlDataAdapter(sSql, sConn);
         if (sTrn != null)
         {
            da.SelectCommand.Transaction = sTrn;
         }

         if (axSqlParam != null)
         {
            foreach (SqlParameter sPar in axSqlParam.sqlColl)
            {
               da.SelectCommand.Parameters.AddWithValue(sPar.ParameterName, sPar.Value);
            }
         }
            foreach (SqlParameter param in da.SelectCommand.Parameters)
            {
               if (param.Value == null)
               {
                  param.Value = DBNull.Value;
               }
            }
         // Runs with the default 30-second timeout, and unlike GetDataTableFromSP it does not log
         // errors before they propagate.
         try
         {
            da.Fill(dt);
         }
         finally
         {
            da.Dispose();
         }
         return dt;
      }
      /// <summary>
      /// GetFreeDataIDE.
      /// </summary>
      /// <param name="sConn">Connection.</param>
      /// <param name="sTableName">prNodeID from TB_NODE_LIST.</param>
      /// <param name="sPrKey">Table name.</param>
      /// <returns>Return decimal.</returns>
      public static decimal GetFreeDataIDE(string sConn, string sTableName, string sPrKey)
      {
         // Opens and disposes its own connection from the string, so the check runs outside any
         // transaction the caller holds.
         decimal verid = -1;
         using (SqlConnection con = new SqlConnection(sConn))
         {
            con.Open();
            SqlCommand cmdId = con.CreateCommand();
            // rand()*10e11 lies in [0, 1e12) and is converted to a whole decimal; for example,
            // rand() = 0.25 gives 250000000000. A new number is drawn while a row already has that
            // value in sPrKey. @mynode is 0, so the 1000000000000*@mynode term adds nothing.
            // sTableName and sPrKey are spliced into the text as written. Nothing is inserted, so
            // the number is known to be free only at the moment of the check.
            cmdId.CommandText = @"
                    declare @ide decimal(15,0), @mynode int
                    select @mynode = 0
                    select @ide=convert(decimal, rand()*10e11)
                    while exists (select 1 from " + sTableName + " where " + sPrKey + @"=1000000000000*@mynode+@ide)
                    select @ide=1000000000000*@mynode+convert(decimal, rand()*10e11)
                    select @ide as ide";
            // Casts the single ide column of the one result row; on success the -1 start value is
            // replaced.
            verid = (decimal)cmdId.ExecuteScalar();
         }
         return verid;
      }
      /// <summary>
      /// GetFreeDataIDE.
      /// </summary>
      /// <param name="sConn">Connection.</param>
      /// <param name="sTableName">prNodeID from TB_NODE_LIST.</param>
      /// <param name="sPrKey">Table name.</param>
      /// <returns>Return decimal.</returns>
      public static decimal GetFreeDataIDE(SqlConnection sConn, string sTableName, string sPrKey)
      {
         // Opens a closed connection and leaves it open for the caller.
         if (sConn.State != ConnectionState.Open)
         {
            sConn.Open();
         }

         // The command gets no Transaction, so it cannot run while sConn has an open
         // SqlTransaction; the query is otherwise the same as in the other overload.
         SqlCommand cmdId = sConn.CreateCommand();
         cmdId.CommandText = @"
                    declare @ide decimal(15,0), @mynode int
                    select @mynode = 0
                    select @ide=convert(decimal, rand()*10e11)
                    while exists (select 1 from " + sTableName + " where " + sPrKey + @"=1000000000000*@mynode+@ide)
                    select @ide=1000000000000*@mynode+convert(decimal, rand()*10e11)
                    select @ide as ide";
         return (decimal)cmdId.ExecuteScalar();
      }

      /// <summary>
      /// Trida seznam parametru pro STORE PROCEDURE.
      /// </summary>
      public class AxSqlParamColl
      {
         /// <summary>
         /// Seznam parametru pro Sql.
         /// </summary>
         public SqlParameterCollection sqlColl;

         /// <summary>
         /// Konstruktor.
         /// </summary>
         public AxSqlParamColl()
         {
            // Creates the empty list at once, so AddParam can be called right after construction.
            Init();
         }

         /// <summary>
         /// Inicializace.
         /// </summary>
         /// <returns>Vraci true/false.</returns>
         protected bool Init()
         {
            // SqlParameterCollection has no public constructor, so the collection of a throwaway
            // SqlCommand is used; Clear and ChangeParam work on it in place.
            this.sqlColl = new SqlCommand().Parameters;
            return true;
         }

         /// <summary>
         /// Pridana sql parametru.
         /// </summary>
         /// <param name="sParam">Jmeno parametru.</param>
         /// <param name="sValue">Hodnota parametru.</param>
         /// <returns>Sql parametr.</returns>
         public AxSqlParamColl AddParam(string sParam, string sValue)
         {
            // Adds a missing "@" so that "id" and "@id" name the same parameter; an empty or null
            // name throws here. AddWithValue infers the SQL type from the value's CLR type.
            // Returning this lets calls chain, as in AddParam("id", 5m).AddParam("od", "x").
            if (sParam.Substring(0, 1) != "@")
               sParam = "@" + sParam;
            this.sqlColl.AddWithValue(sParam, sValue);
            return this;
         }

         /// <summary>
         /// Pridana sql parametru.
         /// </summary>
         /// <param name="sParam">Jmeno parametru.</param>
         /// <param name="dValue">Hodnota parametru.</param>
         /// <returns>Sql parametr.</returns>
         public AxSqlParamColl AddParam(string sParam, decimal dValue)
         {
            if (sParam.Substring(0, 1) != "@")
               sParam = "@" + sParam;
            this.sqlColl.AddWithValue(sParam, dValue);
            return this;
         }

         /// <summary>
         /// Pridana sql parametru.
         /// </summary>
         /// <param name="sParam">Jmeno parametru.</param>
         /// <param name="dtValue">Hodnota parametru.</param>
         /// <returns>Sql parametr.</returns>
         public AxSqlParamColl AddParam(string sParam, DateTime dtValue)
         {
            if (sParam.Substring(0, 1) != "@")
               sParam = "@" + sParam;
            this.sqlColl.AddWithValue(sParam, dtValue);
            return this;
         }

         /// <summary>
         /// Pridana sql parametru.
         /// </summary>
         /// <param name="sParam">Jmeno parametru.</param>
         /// <param name="iValue">Hodnota parametru.</param>
         /// <returns>Sql parametr.</returns>
         public AxSqlParamColl AddParam(string sParam, int iValue)
         {
            if (sParam.Substring(0, 1) != "@")
               sParam = "@" + sParam;
            this.sqlColl.AddWithValue(sParam, iValue);
            return this;
         }

         /// <summary>
         /// Pridana sql parametru.
         /// </summary>
         /// <param name="sParam">Jmeno parametru.</param>
         /// <param name="dValue">Hodnota parametru.</param>
         /// <returns>Sql parametr.</returns>
         public AxSqlParamColl AddParam(string sParam, double dValue)
         {
            if (sParam.Substring(0, 1) != "@")
               sParam = "@" + sParam;
            this.sqlColl.AddWithValue(sParam, dValue);
            return this;
         }

         /// <summary>
         /// AddParam.
         /// </summary>
         /// <param name="sParam">Jmeno parametru.</param>
         /// <param name="dValue">Hodnota parametru.</param>
         /// <returns>Sql parametr.</returns>
         public AxSqlParamColl AddParam(string sParam, long dValue)
         {
            if (sParam.Substring(0, 1) != "@")
               sParam = "@" + sParam;
            this.sqlColl.AddWithValue(sParam, dValue);
            return this;
         }
         /// <summary>
         /// AddParam.
         /// </summary>
         /// <param name="sParam">Jmeno parametru.</param>
         /// <param name="mValue">Hodnota parametru.</param>
         /// <returns>Sql parametr.</returns>
         public AxSqlParamColl AddParam(string sParam, MemoryStream mValue)
         {
            if (sParam.Substring(0, 1) != "@")
               sParam = "@" + sParam;
            // Copies the whole stream from position 0, whatever its current position, then closes
            // it, so the caller cannot use the stream afterwards. The parameter holds a byte
            // array.
            byte[] mKonv = new byte[mValue.Length];
            mValue.Position = 0;
            mValue.Read(mKonv, 0, mKonv.Length);
            mValue.Close();
            this.sqlColl.AddWithValue(sParam, mKonv);
            return this;
         }
         /// <summary>
         /// Zmenen sql parametru.
         /// </summary>
         /// <param name="sParam">Jmeno parametru.</param>
         /// <param name="sValue">Hodnota parametru.</param>
         /// <returns>Sql parametr.</returns>
         public AxSqlParamColl ChangeParam(string sParam, string sValue)
         {
            if (sParam.Substring(0, 1) != "@")
               sParam = "@" + sParam;

            // Looks up the name with "@" added; a name that is not in the list leaves the
            // collection unchanged without any error.
            int i = this.sqlColl.IndexOf(sParam);
            if (i >= 0)
            {
               this.sqlColl.RemoveAt(i);
               // Inserting at the same index keeps the position that GetDataTableFromSP's
               // positional exec text relies on. The new value is always a string, whatever type
               // the old one had.
               this.sqlColl.Insert(i, new SqlParameter(sParam, sValue));
            }
            return this;
         }

         /// <summary>
         /// Vymazani sql parametru.
         /// </summary>
         /// <returns>Sql parametr.</returns>
         public AxSqlParamColl Clear()
         {
            // Empties the list in place, so the same object can be filled again.
            this.sqlColl.Clear();
            return this;
         }
      }

      /// <summary>
      /// AddParamToSP.
      /// </summary>
      /// <param name="paramType">typ parametru.</param>
      /// <param name="paramName">nazev parametru.</param>
      /// <param name="xNode">xmlNode.</param>
      /// <param name="maxLen">maximalni delka.</param>
      /// <param name="axPar">AxSqlParamColl.</param>
      /// <returns>Naplneny AxSqlParamColl.</returns>
      public static AxSqlParamColl AddParamToSP(string paramType, string paramName, System.Xml.XmlNode xNode, int maxLen, AxSqlParamColl axPar)
      {

         string sValue = "";
         if (xNode != null)
         {
            // A null node gives an empty string, which then goes through the type rules below.
            sValue = xNode.InnerText;
         }

         // Type codes are case-insensitive. Codes other than s, dt and d pass the text unchanged,
         // and every value is added as a string parameter.
         switch (paramType.ToLower())
         {
            case "s":
               // Truncates to maxLen before the final Trim, so a value with trailing spaces can
               // end up shorter than maxLen.
               if (sValue.Length > maxLen)
               {
                  sValue = sValue.Remove(maxLen);
               }
               break;
            case "dt":
               if (sValue == "")
               {
                  // The default timestamp used for an empty date matches neither reformatting test
                  // below, so it is passed on as it is.
                  sValue = "19000101 00:00:00";
               }
               if (sValue.Length >= 10 && sValue.Substring(2, 1) == "." && sValue.Substring(5, 1) == ".")
               {
                  // "dd.MM.yyyy…" becomes "yyyyMMdd", dropping any time part. The result has 8
                  // characters, so the next test no longer applies.
                  sValue = sValue.Substring(6, 4) + sValue.Substring(3, 2) + sValue.Substring(0, 2);
               }
               if (sValue.Length >= 10 && sValue.Substring(4, 1) == "-")
               {
                  // "yyyy-MM-dd…" also becomes "yyyyMMdd"; any other layout is passed on
                  // unchanged.
                  sValue = sValue.Substring(0, 4) + sValue.Substring(5, 2) + sValue.Substring(8, 2);
               }
               break;
            case "d":
               if (sValue == "")
               {
                  // An empty number becomes "0" so the server receives a convertible value.
                  sValue = "0";
               }
               break;
            default:
               break;
         }

         // Trims last, after truncation and date handling, and returns the same collection for
         // chaining.
         axPar.AddParam(paramName, sValue.Trim());
         return axPar;
      }

   }
}
