/*
 * Maps each sCode value to one fixed T-SQL text and runs nothing itself. Callers must bind the
 * named parameters (@idevf, @loginmeno, @tabname, @recide) when they execute the text. Every query
 * reads with (nolock) hints and joins through comma lists plus where conditions, and most keep
 * only rows whose sto00000 is 0.
 */
using System.Linq;

namespace PriroZo
{
   /// <summary>
   /// SqlCode.
   /// </summary>
   public class AxSqlCode
   {
      /// <summary>
      /// Kody SQL.
      /// </summary>
      public enum sCode { scVFhlavicka, scLogIn, scZakSeznam, scHistZaznamu, scLogInUnLock };
      /// <summary>
      /// Get SQl.
      /// </summary>
      /// <param name="sCo">sCode.</param>
      /// <returns>string.</returns>
      public static string GetSql(sCode sCo)
      {
         // Stays empty when sCo has no case below, so an out-of-range enum value gives an empty
         // command text instead of an exception.
         string SQLtx = "";
         switch (sCo)
         {
            case sCode.scVFhlavicka:
               // dokl006110 is built as area, space, series, dash, last digit of rok22201, dash,
               // then the operation number padded to seven digits. For example, a year ending in 3
               // with cisoper22202 = 42 gives "-3-0000042" after the series, and only the last
               // seven digits survive for longer numbers. castka071406 sums the six zakl and dph
               // columns.
               SQLtx = "\r\n" +
      "select vf.ide_skvf00000,ok.okruh16101+' '+ra.rada15401+'-'+right(cast(vf.rok22201 as varchar(4)) ,1)+'-'+right('00000000'+cast(cisoper22202 as varchar(8)),7) as dokl006110,\r\npa.adod1_16203,pa.adod2_16204, pa.adod3_16205,pa.adod4_16206,vf.doklad22207,vf.text22217, vf.datvys22203, vf.datzdp22205,\r\n" +
      "(vf.zakl0_22220+vf.zakl1_22221+vf.zakl2_22222+vf.dph0_22223+vf.dph1_22224+vf.dph2_22225) as castka071406,\r\n" +
      "st.cstr17001,vf.realizovano22209\r\n" +
      "from\r\n" +
      "\tskvf22200 vf (nolock),\r\n" +
      "\taxdrady15400 ra (nolock),\r\n" +
      "\taxokruh16100 ok (nolock),\r\n" +
      "\taxpart16200 pa (nolock),\r\n" +
      "\taxpsc16700 ps (nolock),\r\n" +
      "\taxstred17000 st (nolock)\r\n" +
      "where\r\n" +
      "ra.ide_drady00000 = vf.ide_drady00000 and ok.ide_okruh00000 = ra.ide_okruh00000 and\r\n" +
      "pa.ide_part00000 = vf.ide_part00000 and pa.ide_psc00000 = ps.ide_psc00000 and vf.sto00000 = 0 and\r\n" +
      "vf.ide_stred00000 = st.ide_stred00000 and vf.ide_skvf00000 = @idevf order by vf.rok22201,ra.rada15401,vf.cisoper22202";
               break;
            case sCode.scLogIn:
               // Lists the firms on which the login @loginmeno holds ide_right00000 = 0, ordered
               // by firm number. The line starting with "--" is an SQL comment, so its firm filter
               // is inactive.
               SQLtx = "\r\n" +
                  "select fi.cisfirmy10201,fi.nazev10202\r\n" +
                  "from\r\n dbo.axfirmy10200 fi (nolock),\r\n dbo.axuser10800 us (nolock),\r\n dbo.axusrght11100 ur (nolock)\r\n" +
                  "where\r\n" +
                  "fi.sto00000 = 0 and us.sto00000 =0\r\n" +
                  "and (fi.ide_firmy00000 = ur.ide_firmy00000) and (ur.ide_user00000 = us.ide_user00000)\r\n" +
                  "and (ur.ide_right00000 = 0) and (us.login_name10811 = @loginmeno)\r\n" + 
                  "-- and fi.ide_firmy00000 = 0\r\n" + 
                  "order by fi.cisfirmy10201";
               break;
            case sCode.scZakSeznam:
               // Takes no parameters and has no order by. The text ends inside the where clause,
               // so anything appended continues the and-list. The castka071406 column is commented
               // out, so unlike scVFhlavicka the result does not have it.
               SQLtx = "\r\n" +
                  "--\r\n-- Select ze zakázek\r\n--\r\n\r\n" +
                  "select za.ide_skzak00000,ok.okruh16101+' '+ra.rada15401+'-'+right(cast(za.rok22001 as varchar(4)) ,1)+'-'+right('00000000'+cast(za.cisoper22002 as varchar(8)),7) as dokl006110,\r\n" +
                  "pa.adod1_16203,pa.adod4_16206,za.doklad22007,za.text22017, za.datvys22003, za.datpln22005,\r\n" +
                  "--0 as castka071406,\r\n" +
                  "st.cstr17001,st.nazev17002, za.realizovano22006\r\n" +
                  "from\r\n" +
                  "\t skzak22000 za (nolock),\r\n" +
                  "\t axdrady15400 ra (nolock),\r\n" +
                  "\t axokruh16100 ok (nolock),\r\n" +
                  "\t axpart16200 pa (nolock),\r\n" +
                  "\t axpsc16700 ps (nolock),\r\n" +
                  "\t axstred17000 st (nolock)\r\n" +
                  "where\r\n" +
                  "\tra.ide_drady00000 = za.ide_drady00000 and ok.ide_okruh00000 = ra.ide_okruh00000 and\r\n" +
                  "    pa.ide_part00000 = za.ide_part00000 and pa.ide_psc00000 = ps.ide_psc00000 and za.sto00000 = 0 and\r\n" +
                  "\tst.ide_stred00000 = za.ide_stred00000\r\n\t";

               break;
            
            case sCode.scHistZaznamu:
            // Reads the change log of one record, newest first. The stored table name is lowered
            // and right-trimmed before it is compared with @tabname. The left join takes user
            // names from the kostka_syst database and shows '?' when no user matches.
            SQLtx = "\r\n" +
                  "select up.dtb00000 as datzmeny014082, isnull(us.prezent_name10812,'?') as jmeno014081, up.colname14002, up.oldvalue14003,up.newvalue14004\r\n" +
                  "from\r\n" +
                  " axupdlog14000 up (nolock) left outer join kostka_syst..axuser10800 us on up.ide_rfb00000 = us.ide_user00000\r\n" +
                  "where rtrim(Lower(up.tblname14001)) = @tabname and up.pkvalue00000 = @recide\r\n" +
                  "order by up.dtb00000 desc\r\n" +
                  "";
            break;
            case sCode.scLogInUnLock:
            // Same columns as scLogIn but for every firm with sto00000 = 0, with no user filter,
            // no rights filter and no parameter.
            SQLtx = "\r\n" +
                  "select fi.cisfirmy10201,fi.nazev10202\r\n" +
                  "from\r\n" +
                  " dbo.axfirmy10200 fi (nolock)\r\n" +
                  "where\r\n" +
                  "fi.sto00000 = 0\r\n" +
                  "order by fi.cisfirmy10201\r\n" +
                  "";
            break;
         }
         return SQLtx;
      }
   }
}
