using System;
using System.Windows.Forms;
using System.IO;

namespace belmeLin
{
   /// <summary>
   /// Object for writing log file.
   /// </summary>
   public class AxLog
   {
      /// <summary>
      /// Log file name - current date.
      /// </summary>
      private static string logFile
      {
         // One file per calendar day, in the working directory current at the time of the call.
         // Changing that directory, or passing midnight, sends output to another file.
         get { return Environment.CurrentDirectory + "\\\\" + DateTime.Now.ToString("yyyyMMdd") + ".log"; }
      }
      /// <summary>
      /// Write to log file.
      /// </summary>
      /// <param name="strData">Data for log file</param>
      /// <returns>Return always true.</returns>
      public static bool LogFileWriteSTR(string strData)
      {
         // A null file name selects the dated default.
         return AxLog.LogFileWriteSTR(strData, null, null);
      }
      /// <summary>
      /// Write to log file.
      /// </summary>
      /// <param name="strData">Data for log file</param>
      /// <param name="logFileName">Log file name.</param>
      /// <returns>Return always true.</returns>
      public static bool LogFileWriteSTR(string strData, string logFileName)
      {
         return AxLog.LogFileWriteSTR(strData, logFileName, null);
      }
      /// <summary>
      /// Write to log file.
      /// </summary>
      /// <param name="strData">Data for log file</param>
      /// <param name="logFileName">Log file name.</param>
      /// <param name="lLog">Display.</param>
      /// <returns>Return always true.</returns>
      public static bool LogFileWriteSTR(string strData, string logFileName, ListBox lLog)
      {
         if (logFileName == null)
         {
            logFileName = AxLog.logFile;
         }
         // AppendText creates the file if it is missing.
         using (StreamWriter sw = File.AppendText(logFileName))
         {
            // One timestamp serves both the file and the list box, so the two lines match.
            DateTime dt = DateTime.Now;
            sw.WriteLine(dt.ToString("yyyyMMdd HHmmss") + " " + strData);
            // lLog is a Windows Forms control, so this overload must run on the thread that owns
            // it.
            if (lLog != null)
            {
               lLog.Items.Add(dt.ToString("yyyyMMdd HHmmss") + " " + strData);
               lLog.Refresh();
            }
            sw.Close();
         }
         return true;
      }
      /// <summary>
      /// Clear actual log file.
      /// </summary>
      /// <returns>Return always true.</returns>
      public static bool LogFileClear()
      {
         return LogFileClear(null);
      }
      /// <summary>
      /// Clear actual dat file.
      /// </summary>
      /// <param name="logFileName">Name of the log file.</param>
      /// <returns>Return always true.</returns>
      public static bool LogFileClear(string logFileName)
      {
         if (logFileName == null)
         {
            logFileName = AxLog.logFile;
         }
         // A missing file is not an error.
         if (File.Exists(logFileName))
         {
            File.Delete(logFileName);
         }
         return true;
      }
   }
}
