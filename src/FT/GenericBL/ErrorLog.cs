using System;
using System.IO;

namespace FT.GenericBL
{
    public static class ErrorLog
    {
        /// <summary>Appends a line (time, page, method, message and, when asked, the stack trace) to the day's log file.</summary>
        public static void WriteLog(string strPage, string strMethod, bool blnStackTraceStatus, Exception ex)
        {
            try
            {
                string strFolder = GenericConfigManager.ERROR_LOG_FOLDER;
                Directory.CreateDirectory(strFolder);
                string strLine = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + strPage + "\t" + strMethod + "\t" + ex.Message
                    + (blnStackTraceStatus ? "\t" + ex.StackTrace : string.Empty) + Environment.NewLine;
                File.AppendAllText(Path.Combine(strFolder, "ErrorLog_" + DateTime.Now.ToString("yyyyMMdd") + ".log"), strLine);
            }
            catch
            {
            }
        }
    }
}
