/*
 * One log entry, stamped with local time when it is constructed. Every constructor sets the type
 * to Info unless a type is passed in.
 */
using System;

namespace ValraRia.Model
{
    public class Log
    {
        public Log()
        {
            CreatedDate = DateTime.Now;
            // LogText starts as an empty string rather than null, while LogDetail stays null here.
            LogText = string.Empty;
            LogType = LogType.Info;
        }

		public Log(string text, string detail = null)
		{
			CreatedDate = DateTime.Now;
			LogText = text;
			LogType = LogType.Info;
			LogDetail = detail;
		}

		public Log(string text, LogType type, string detail = null)
		{
			CreatedDate = DateTime.Now;
			LogText = text;
			LogType = type;
			LogDetail = detail;
		}

		public DateTime CreatedDate { set; get; }
        public string LogText { set; get; }
		public string LogDetail { set; get; }
        public LogType LogType { set; get; }
    }
}
