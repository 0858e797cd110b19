using System;

namespace IxneVia.Client.CommonUtils.Logging
{
    public class LogItem
    {
        /// <summary>
        /// Identifies an exception by its type and stack trace, so that repeats of one fault share an id.
        /// </summary>
        public static string getExceptionId(Exception ex)
        {
            if (ex == null)
            {
                return string.Empty;
            }
            return ex.GetType().FullName + "|" + ex.StackTrace + "|" + getExceptionId(ex.InnerException);
        }
    }
}
