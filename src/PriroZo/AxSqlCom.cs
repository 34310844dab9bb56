/*
 * Packs a text file into a compact binary form and unpacks it again. GenXFile turns each run of
 * input that matches a word-list entry in all-lower or all-upper case into a two-byte token, and
 * XORs every other byte. XFileToString reverses this, and XFileToFile writes that result back to
 * disk. Both directions take the list from GetSlArray, so entry order is part of the file format:
 * moving, inserting or removing an entry changes what existing files decode to. Only xfCompStore
 * changes behaviour, setting the XOR value to 0; all other xfType values use 85.
 */
using System;
using System.Linq;
using System.IO;

namespace PriroZo
{
   /// <summary>
   /// SqlCom.
   /// </summary>
   public class AxSqlCom
   {
      /// <summary>
      /// xfType.
      /// </summary>
      public enum xfType { xfStore, xfCode, xfCompCode, xfCompStore }

      /// <summary>
      /// Case-insensitive prefix lookup used by GenXFile. It returns the index of the first entry
      /// equal to sKey, else -1 if some entry only starts with sKey, else -2. Null entries are
      /// skipped. Because an exact hit returns at once, a shorter entry wins: "create" at 8 is
      /// emitted before "create " at 21 can be reached, and repeated entries such as "public" are
      /// only ever found at their first index.
      /// </summary>
      private static int SearchDict(string[] sArray, string sKey)
      {
         string sVal = "";
         int rs = -2;
         for (int i = 0; i < sArray.Length; i++)
         {
            sVal = sArray[i];
            if (sVal != null && sVal.Length >= sKey.Length && sVal.Substring(0, sKey.Length).ToLower() == sKey.ToLower())
            {
               if (sVal.Length == sKey.Length)
               {
                  rs = i;
                  break;
               }
               else
               {
                  rs = -1;
               }
            }
         }
         return rs;
      }

      /// <summary>
      /// The array index of each entry is the token value written to files. Entries must be
      /// lowercase for a round trip, because lowercase input is stored as the plain index and
      /// decoded as the entry exactly as listed. Every non-null entry has an index below 128, so
      /// the +128 upper-case flag still fits in a byte below the 255 marker.
      /// </summary>
      private static string[] GetSlArray()
      {
         string[] sArray = { "select ", "update ", "delete from ", "from", "kostka_", "drop table ", "exec", "where",
               "create", "exists", "procedure ", "declare", "varchar", "decimal", "begin", "end",
               "left outer join", "order by", "kostka_syst..", "right(", "alter ", "create ", "grant exec on ", "public",
               "rtrim(", "and", "like ", "public",
               "rtrim(", "when ", "then ", "case ", "into ", "not ", "set ", "while ", "sp_lang ", "integer", 
               "datetime", "primary key",
               "substring", "charindex", "insert", "table", "delete", "datediff", "nullif", "group by", "sum(",
               "inner join", "(nolock)", "replace", "@zero as ", "is not null", "top 1", "is null", "else ", "realizovano", "sto00000",
               "float", "if ", "dateadd", "getdate()", "datepart(", "open", "fetch next", "cursor", "null", "max(", "min(", "isnull(",
               "left outer join", "deallocate", "round(", "distinct", "values(", "exists", "ltrim(", "rtrim(", "between ", "year(", "nullif(",
               "ide_", "str",   "00000", "dbo.", null, null,
               null, null, null, null, null, null,
               null, null, null, null, null, null, null, null,
               null, null, null, null, null, null, null, null,
               null, null, null, null, null, null, null, null,
               null, null, null, null, null, null, null, null, null, null,
               null, null, null, null, null, null, null, null, null, null,
               null, null, null, null, null, null, null, null, null, null};
         return sArray;
      }

      /// <summary>
      /// GenXFile.
      /// </summary>
      /// <param name="sFileName">Vstupni soubor.</param>
      /// <param name="sFileNameOut">Vystupni soubor.</param>
      /// <param name="xfTyp">xfType.</param>
      public static void GenXFile(string sFileName, string sFileNameOut, xfType xfTyp)
      {
         // Deleted first because FileMode.CreateNew below throws when the file exists.
         if (File.Exists(sFileNameOut))
         {
            File.Delete(sFileNameOut);
         }
         byte bXorChr = 85;
         if (xfTyp == xfType.xfCompStore) bXorChr = 0;

         string[] sArray = GetSlArray();

         using (FileStream fsOut = new FileStream(sFileNameOut, FileMode.CreateNew, FileAccess.Write))
         {
            using (BinaryWriter bwOut = new BinaryWriter(fsOut))
            {
               using (FileStream fsIn = new FileStream(sFileName, FileMode.Open, FileAccess.Read))
               {
                  using (BinaryReader brIn = new BinaryReader(fsIn))
                  {
                     // Reads the whole input into memory; Convert.ToInt32 throws for inputs of 2
                     // GB or more.
                     byte[] bArray = brIn.ReadBytes(Convert.ToInt32(fsIn.Length));

                     string sL = "";
                     int iRet = 0;
                     for (int i = 0; i < bArray.Length; i++)
                     {
                        // Each byte becomes the char with the same code 0–255, and (byte)sL[j]
                        // turns it back, so non-ASCII bytes pass through unchanged.
                        sL += Convert.ToChar(bArray[i]).ToString();
                        iRet = SearchDict(sArray, sL);
                        // Nothing starts with the buffered text, so all but the newest char are
                        // written as XORed literals and the newest char starts the next attempt.
                        // For example, "selx" writes "sel" and keeps "x". Chars already written
                        // are not rescanned for a match starting inside them.
                        if (iRet == -2)
                        {
                           for (int j = 0; j < sL.Length - 1; j++)
                           {
                              bwOut.Write(Convert.ToByte((byte)sL[j] ^ bXorChr));
                           }
                           sL = sL.Substring(sL.Length - 1, 1);
                           continue;
                        }
                        else if (iRet == -1)
                        {
                           // Still a proper prefix of some entry, so keep collecting.
                           continue;
                        }
                        // All-upper "SELECT " is written as 255 then 128 (index 0 + 128), and
                        // all-lower "select " as 255 then 0. Mixed "Select " passes neither test
                        // and goes out as seven XORed literal bytes.
                        if (sL == sArray[iRet].ToUpper())
                        {
                           iRet += 128;
                           bwOut.Write(((byte)255));
                           bwOut.Write((byte)iRet);
                           sL = "";
                        }
                        else if (sL == sArray[iRet].ToLower())
                        {
                           bwOut.Write(((byte)255));
                           bwOut.Write((byte)iRet);
                           sL = "";
                        }
                        else
                        {
                           for (int j = 0; j < sL.Length; j++)
                           {
                              bwOut.Write(Convert.ToByte((byte)sL[j] ^ bXorChr));
                           }
                           sL = "";
                        }
                     }
                     // Flushes a prefix still pending at the end of input, such as a trailing
                     // "sel", as literal bytes.
                     if (sL != "")
                     {
                        for (int j = 0; j < sL.Length; j++)
                        {
                           bwOut.Write(Convert.ToByte((byte)sL[j] ^ bXorChr));
                        }
                        sL = "";
                     }
                  }
               }
            }
         }
      }

      /// <summary>
      /// XFileToString.
      /// </summary>
      /// <param name="sFileName">Vstupni soubor.</param>
      /// <param name="xfTyp">xfType.</param>
      /// <returns>Obsah vstupniho souboru.</returns>
      public static string XFileToString(string sFileName, xfType xfTyp)
      {
         // Reverses GenXFile. A 255 byte introduces a token whose next byte is the list index,
         // with 128 or more meaning the entry is upper-cased; every other byte is XORed back. The
         // XOR value depends on xfTyp, so xfCompStore must be used for both GenXFile and this call
         // or for neither.
         string sL = "";
         byte bC;
         string[] sArray = GetSlArray();
         byte bXorChr = 85;
         if (xfTyp == xfType.xfCompStore) bXorChr = 0;

         using (FileStream fsIn = new FileStream(sFileName, FileMode.Open, FileAccess.Read))
         {
            using (BinaryReader brIn = new BinaryReader(fsIn))
            {
               bool bUp = false;
               byte[] bArray = brIn.ReadBytes(Convert.ToInt32(fsIn.Length));
               for (int i = 0; i < bArray.Length; i++)
               {
                  bC = bArray[i];
                  if (bC == 255)
                  {
                     i++;
                     byte byX = bArray[i];
                     if (byX >= 128)
                     {
                        byX -= 128;
                        bUp = true;
                     }
                     else
                     {
                        bUp = false;
                     }
                     if (bUp)
                        sL += sArray[byX].ToUpper();
                     else
                        sL += sArray[byX];
                  }
                  else
                  {
                     // Literal bytes become chars 0–255, which XFileToFile relies on to write each
                     // char back as exactly one byte.
                     sL += Convert.ToChar(bC ^ bXorChr).ToString();
                  }
               }
            }
         }
         return sL;
      }

      /// <summary>
      /// XFileToFile.
      /// </summary>
      /// <param name="sFileName">Vstupni soubor.</param>
      /// <param name="sFileNameOut">Vystupni soubor.</param>
      /// <param name="xfTyp">xfType.</param>
      /// <returns>Vraci true.</returns>
      public static bool XFileToFile(string sFileName, string sFileNameOut, xfType xfTyp)
      {
         if (File.Exists(sFileNameOut))
         {
            File.Delete(sFileNameOut);
         }
         using (FileStream fsOut = new FileStream(sFileNameOut, FileMode.CreateNew, FileAccess.Write))
         {
            using (BinaryWriter bwOut = new BinaryWriter(fsOut))
            {
               string tS = XFileToString(sFileName, xfTyp);
               for (int i = 0; i < tS.Length; i++)
               {
                  // Every char here is at most 255, so the cast restores the byte; no text
                  // encoding or byte-order mark is written.
                  bwOut.Write(Convert.ToByte((byte)tS[i]));
               }
            }
         }
         // Returns true on every path that does not throw.
         return true;
      }

   }
}
