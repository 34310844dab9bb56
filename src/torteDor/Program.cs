/*
 * Opens one of two dialogs from a single encoded command-line argument. Main turns the hex text
 * into a key=value string with DecodeParamFX and reads values from it with GetParam. The
 * ServerName app setting overrides the decoded server name. Database, uid and pwd go to formSend
 * when MODE is "send" and to formReceive otherwise. StringAt and Stuff use 1-based positions like
 * their SQL namesakes, which DecodeParamFX relies on when it cuts its header segments out.
 */
using System;
using System.Configuration;
using System.Text;
using System.Windows.Forms;

namespace torteDor
{
    class Program
    {
        /// <summary>
        /// Bastl main programu.
        /// </summary>
        /// <param name="args">Parametry.</param>
        [STAThread]
        static void Main(string[] args)
        {
            // Any argument count other than one shows the message and exits without opening a
            // form.
            if (args.Length == 1)
            {
                string sUserData = DecodeParam.DecodeParamFX(args[0]);

                string sParamMode = DecodeParam.GetParam(sUserData, "MODE");
                // The setting must exist, because Trim on a missing key throws; an empty setting
                // keeps the decoded "name".
                string sName = ConfigurationManager.AppSettings["ServerName"].Trim();
                string sServerName = DecodeParam.GetParam(sUserData, "name");
                if (sName != "")
                {
                    sServerName = sName;
                }

                // Compared case-insensitively; any other MODE, including a missing one that reads
                // as empty, opens formReceive.
                if (sParamMode.ToLower() == "send")
                {
                    // ShowDialog is modal, and the using block disposes the form once it closes.
                    using (formSend formSend = new formSend())
                    {
                        formSend.SqlName = sServerName;
                        formSend.SqlDb = DecodeParam.GetParam(sUserData, "database");
                        formSend.SqlLogin = DecodeParam.GetParam(sUserData, "uid");
                        formSend.SqlPass = DecodeParam.GetParam(sUserData, "pwd");
                        formSend.efaMode = sParamMode;
                        formSend.ShowDialog();
                    }
                }
                else
                {
                    using (formReceive formReceive = new formReceive())
                    {
                        formReceive.SqlName = sServerName;
                        formReceive.SqlDb = DecodeParam.GetParam(sUserData, "database");
                        formReceive.SqlLogin = DecodeParam.GetParam(sUserData, "uid");
                        formReceive.SqlPass = DecodeParam.GetParam(sUserData, "pwd");
                        formReceive.efaMode = sParamMode;
                        formReceive.ShowDialog();
                    }
                }
            }
            else
            {
                MessageBox.Show("Nastavte parametry připojení.");
            }
        }

        /// <summary>
        /// Staticka utilita na praci s parametrem.
        /// </summary>
        private static class DecodeParam
        {
            /// <summary>
            /// Kontrola null a empty.
            /// </summary>
            /// <param name="sStr">Retezec.</param>
            /// <returns>Vraci true/false.</returns>
            public static bool IsNullEmpty(string sStr)
            {
                return string.IsNullOrEmpty(sStr);
            }

            /// <summary>
            /// Kontrola null a empty.
            /// </summary>
            /// <param name="sStri">Retezec.</param>
            /// <returns>Vraci true/false.</returns>
            public static bool IsNotNullEmpty(string sStri)
            {
                return !IsNullEmpty(sStri);
            }

            /// <summary>
            /// StringAt.
            /// </summary>
            /// <param name="sCo">Co hledat.</param>
            /// <param name="sStr">Retezec.</param>
            /// <param name="iKolik">Nalezeno na pozici.</param>
            /// <returns>Vraci int.</returns>
            public static int StringAt(string sCo, string sStr, int iKolik)
            {
                // Returns the 1-based position of the iKolik-th occurrence of sCo, or -1 when
                // there are fewer. For StringAt("#", "a#b#c", 2), '#' is found at index 1 of
                // "a#b#c" (iRet 2), then at index 1 of "b#c" (iRet 4), giving 4. An iKolik of 0 or
                // less returns 0.
                string sStrk = sStr;
                int iRet = 0;
                for (int i = 1; i <= iKolik; i++)
                {
                    if (sStrk.IndexOf(sCo) != -1)
                    {
                        iRet = iRet + sStrk.IndexOf(sCo) + 1;
                        sStrk = sStrk.Substring(sStrk.IndexOf(sCo) + 1, sStrk.Length - sStrk.IndexOf(sCo) - 1);
                    }
                    else
                    {
                        iRet = -1;
                        break;
                    }
                }

                return iRet;
            }

            /// <summary>
            /// Stuff.
            /// </summary>
            /// <param name="sStr">Retezec.</param>
            /// <param name="iStart">Odkud nahradit.</param>
            /// <param name="iCount">Kolik nahradit.</param>
            /// <param name="sCo">Cim nahradit.</param>
            /// <returns>Vraci zmeneny retezec.</returns>
            public static string Stuff(string sStr, int iStart, int iCount, string sCo)
            {
                // Works like SQL STUFF with a 1-based iStart. Stuff("abcdef", 2, 3, "X") keeps
                // "a", drops "bcd", keeps "ef" and gives "aXef"; out-of-range arguments throw.
                string sOne = sStr.Substring(0, iStart - 1);
                string sTwo = sCo;
                string sThree = sStr.Substring(iStart + iCount - 1, sStr.Length - iStart - iCount + 1);
                return sOne + sTwo + sThree;
            }

            /// <summary>
            /// GetParam.
            /// </summary>
            /// <param name="sStr">Retezec.</param>
            /// <param name="sParam">Co hledat.</param>
            /// <returns>Vraci parametr.</returns>
            public static string GetParam(string sStr, string sParam)
            {
                // Finds the first case-insensitive occurrence of "key=" and returns the text up to
                // the next ';' or the end; a missing key gives "". The match is by substring, so
                // "name=" also matches inside a longer key such as "dbname=" when that comes
                // first.
                string sRet = "";
                sParam += "=";
                if (sStr.ToUpper().IndexOf(sParam.ToUpper()) != -1)
                {
                    sRet = sStr.Substring(sStr.ToUpper().IndexOf(sParam.ToUpper()) + sParam.Length, sStr.Length - sStr.ToUpper().IndexOf(sParam.ToUpper()) - sParam.Length);
                    if (sRet.IndexOf(";") != -1)
                    {
                        sRet = sRet.Substring(0, sRet.IndexOf(";"));
                    }
                }
                return sRet;
            }

            /// <summary>
            /// DecodeParamFX.
            /// </summary>
            /// <param name="mHx">Vstupni retezec.</param>
            /// <returns>Vraci dekodovany retezec.</returns>
            public static string DecodeParamFX(string mHx)
            {
                string sDataDecode = "";
                byte[] bParamList = new byte[1];
                // Each pair of hex digits is one byte, decoded on its own with Windows code page
                // 1250; an odd length or a non-hex pair throws.
                for (int i = 0; i < mHx.Length; i += 2)
                {
                    bParamList[0] = byte.Parse(mHx.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
                    sDataDecode += Encoding.GetEncoding(1250).GetString(bParamList);
                }

                string sWrkId = "", sOrgStr = "", sOrgCh = "", sNewStr = "";
                string sOrgStr2 = "", sOrg0, sOrg1;
                // The first decoded char is the marker. The text from its 1st to its 2nd
                // occurrence, both included, holds the codes, and the text from its 3rd to its 4th
                // holds the chars they stand for. At least four markers are needed, because
                // StringAt returns -1 otherwise.
                sWrkId = sDataDecode.Substring(0, 1);
                sOrgCh = sDataDecode.Substring(StringAt(sWrkId, sDataDecode, 3) - 1, StringAt(sWrkId, sDataDecode, 4) - StringAt(sWrkId, sDataDecode, 3) + 1);
                sOrgStr = sDataDecode.Substring(StringAt(sWrkId, sDataDecode, 1) - 1, StringAt(sWrkId, sDataDecode, 2) - StringAt(sWrkId, sDataDecode, 1) + 1);

                // Takes the first char from 33 upward that does not occur in the decoded text, so
                // that removing it later removes only the filler inserted below.
                for (int i = 33; i <= 255; i++)
                {
                    if (sDataDecode.IndexOf((char)i) == -1)
                    {
                        sOrgStr2 = Convert.ToString((char)i);
                        break;
                    }
                }

                for (int i = 1; i <= 250; i++)
                {
                    sNewStr = sNewStr.Trim() + sOrgStr2.Trim();
                }

                // Both header segments are overwritten with filler and then deleted. Occurrence 1
                // is used twice because, after the first Stuff, the former third marker is the
                // first one left.
                sDataDecode = Stuff(sDataDecode, StringAt(sWrkId, sDataDecode, 1), sOrgStr.Length, sNewStr.Substring(0, sOrgStr.Length - 1));
                sDataDecode = Stuff(sDataDecode, StringAt(sWrkId, sDataDecode, 1), sOrgCh.Length, sNewStr.Substring(0, sOrgCh.Length - 1));

                sDataDecode = sDataDecode.Replace(sOrgStr2, "");
                sOrgCh = sOrgCh.Replace(sWrkId, "");
                sOrgStr = sOrgStr.Replace(sWrkId, "");

                // Once the markers are stripped, the sOrgStr char right after the first
                // sOrgCh.Length chars stands for CR, and the next one for LF.
                sOrg0 = sOrgStr.Substring(sOrgCh.Length, 1);
                sOrg1 = sOrgStr.Substring(sOrgCh.Length + 1, 1);
                sDataDecode = sDataDecode.Replace(sOrg0, Convert.ToString('\x0d'));
                sDataDecode = sDataDecode.Replace(sOrg1, Convert.ToString('\x0a'));
                // The i-th char of sOrgStr is then replaced by the i-th char of sOrgCh throughout.
                // The replacements run in order on the already changed text, so a char produced by
                // one step can be changed again by a later step.
                for (int i = 0; i < sOrgCh.Length; i++)
                {
                    sDataDecode = sDataDecode.Replace(sOrgStr.Substring(i, 1), sOrgCh.Substring(i, 1));
                }

                return sDataDecode;
            }

            /// <summary>
            /// SetUserDataFX.
            /// </summary>
            /// <param name="sFX">Dekodovana data.</param>
            /// <returns>Vraci retrezec.</returns>
            public static string SetUserDataFX(string sFX)
            {
                string sRet = "";
                string sData = DecodeParamFX(sFX);
                // Accepts the decoded data only if its "time" value in yyyyMMddHHmmss form parses
                // and is less than 10 minutes old or in the future; otherwise returns "". A time
                // value shorter than 14 characters throws.
                string time = GetParam(sData, "time");
                if (IsNotNullEmpty(time))
                {
                    DateTime dtm = DateTime.MinValue;
                    // Rebuilt as "yyyy/MM/dd HH:mm:ss" so that DateTime.TryParse can read it.
                    time = time.Substring(0, 4) + "/" + time.Substring(4, 2) + "/" + time.Substring(6, 2) + " " + time.Substring(8, 2) + ":" + time.Substring(10, 2) + ":" + time.Substring(12, 2);
                    if (DateTime.TryParse(time, out dtm) && dtm.AddMinutes(10) > DateTime.Now)
                    {
                        sRet = sData;
                    }
                }

                return sRet;
            }
        }
    }
}
