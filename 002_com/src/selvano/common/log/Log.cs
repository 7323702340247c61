/*
 * Routes log messages through a process-wide bitmask filter to an installed Logger or to
 * Trace.log, and can keep a rolling copy in memory. Every public log call ends in logInternal,
 * which drops messages whose type bit is not in logFilter, adds a type prefix, and passes the text
 * to outToLogger for thread tagging and output. Because logFilter starts at NO_LOGS, only
 * DEV_FEATURE messages are emitted until setLogFilter is called. The memory copy exists only after
 * keepLogsInMemory or clearLogs creates privBuffer.
 */
using System;
using System.Text;


namespace com.selvano.common.log
{
	public static class Log
	{
		/// <summary>
		/// Character count past which logInternal drops the oldest half (16000 chars) of privBuffer
		/// before appending.
		/// </summary>
		private static int maxBufferSize = 32000;

		// Logs filter value
		private static int logFilter = NO_LOGS; 

		// The buffer that contains the Logs
		private static StringBuilder privBuffer = null;

		// The current logger.
		private static Logger pLogger = null;
		/// <summary>
		/// Feature names registered by addDevFeatureLog; logFeature emits only for names found
		/// here, whatever logFilter holds.
		/// </summary>
		private static string[] enabledDevLog = new string[] { };

		// The log types
		public const int ALL_LOGS = 127;							//type 000.1111111
		public const int DEV = 16;									//type 000.0010000
		public const int DEV_FEATURE = 32;							//type 000.0100000
		public const int DEBUG = 2;									//type 000.0000010
		public const int ERROR = 8;									//type 000.0001000
		public const int NO_LOGS = 0;								//type 000.0000000
		public const int PERF = 64;									//type 000.1000000
		/// <summary>
		/// PERF_LOGS is DEV|DEV_FEATURE|PERF (16+32+64) and PUBLIC_LOGS is DEBUG|WARNING|ERROR
		/// (2+4+8). Passed as a type to log, they match no prefix branch in logInternal, so the
		/// text reaches privBuffer but not the logger.
		/// </summary>
		public const int PERF_LOGS = 112;							//type 000.1110000
		public const int PUBLIC_LOGS = 14;							//type 000.0001110
		public const int TODO = 1;									//type 000.0000001
		public const int WARNING = 4;								//type 000.0000100

		// The names callers use for these types.
		public const int LOG_EXCEPTION = ERROR;
		public const int LOG_ERROR = ERROR;
		public const int LOG_WARNING = WARNING;
		public const int LOG_WARN = WARNING;
		public const int LOG_INFORMATION = DEBUG;
		public const int LOG_INFO = DEBUG;
		public const int LEVEL_ERROR = ERROR;
		public const int LEVEL_INFORMATION = DEBUG;
		public const int TAG_CRITICALERROR = ERROR;
		public const int TAG_PARTLYCRITICALERROR = WARNING;

		// Feature names for logFeature.
		public const string TABLE_FEATURE = "TABLE_FEATURE";
		public const string LINE_SCOLLING = "LINE_SCOLLING";

		/// <summary>
		/// Aliases that map further names onto the ERROR and WARNING bits.
		/// </summary>
		public static class LogLevels
		{
			public const int INTERNAL_ERROR = ERROR;
			public const int LOW_WARNING = WARNING;
		}

		public static class __Fields
		{
			public const int ERROR = Log.ERROR;
			public const int INFO = DEBUG;
		}


		/// <summary>
		/// Grows enabledDevLog by one slot per call and appends the name. The same name may be
		/// registered twice, which only lengthens the search in isDevEnabledForClass.
		/// </summary>
		public static void addDevFeatureLog(string featureName)
		{
			string[] enabledDevLogTmp = enabledDevLog;
			enabledDevLog = new string[enabledDevLogTmp.Length + 1];
			Array.Copy(enabledDevLogTmp, 0, enabledDevLog, 0, enabledDevLogTmp.Length);
			enabledDevLog[enabledDevLog.Length - 1] = featureName;
		}

		public static void clearLogs()
		{
			privBuffer = new StringBuilder();
		}

		/// <summary>
		/// Returns the buffered text and starts a fresh buffer, so each call yields only messages
		/// logged since the previous getLogs, clearLogs or keepLogsInMemory.
		/// </summary>
		public static String getLogs()
		{
            String str = privBuffer.ToString();
			privBuffer = new StringBuilder();
			return str;
		}

		private static bool isDevEnabledForClass(string className)
		{
			for (int t = 0; t < enabledDevLog.Length; t++)
			{
				if (enabledDevLog[t].Equals(className))
				{
					return true;
				}
			}
			return false;
		}

		public static void keepLogsInMemory()
		{
			privBuffer = new StringBuilder();
		}

		// Log data contained in nbOfByte sbytes.
		public static void log(int type, sbyte[] pData)
		{
			// Each signed byte becomes its decimal value plus a space, e.g. {-1, 5} gives "-1 5 ".
			StringBuilder builder = new StringBuilder();
			for (int i = 0; i < pData.Length; i++)
			{
				builder.Append((pData[i] + " ").ToString());
			}

			logInternal(type, builder.ToString());
		}

		// Log a simple test message.
		public static void log(int type, string pMessage)
		{
			logInternal(type, pMessage);
		}

		// Log a test message if the expression is true.
		public static void log(int type, bool pBool, string pMessage)
		{
			if (pBool)
			{
				logInternal(type, pMessage);
			}
		}

		/// <summary>
		/// Logs an error message along with the exception class and message.
		/// </summary>
		public static void log(int type, string pMessage, Exception pThrowable)
		{
			logInternal(type, "Exception occurred: " + pMessage + "\n" + "Exception class:    " + pThrowable.GetType().FullName + "\n" + "Exception message:  " + pThrowable.Message + "\n" + "Exception stack trace:");
		}

		/// <summary>
		/// Logs an error when the condition is false.
		/// </summary>
		public static void logAssert(bool condition)
		{
			logAssert(condition, "Assertion failed");
		}

		public static void logAssert(bool condition, string message)
		{
			// The ERROR filter test lets a failed assertion be skipped entirely when ERROR logging
			// is off.
			if (!condition && (ERROR & logFilter) != 0)
			{
				log(ERROR, message);
				new System.Diagnostics.StackTrace().ToString();
			}
		}


		public static void logFeature(string featureName, string pMessage)
		{
			// Only the registration list gates feature messages, because logInternal handles
			// DEV_FEATURE before it checks logFilter.
			if (isDevEnabledForClass(featureName))
			{
				logInternal(DEV_FEATURE, featureName, pMessage);
			}
		}

		//------------------ Private methods -----------------------------------
		private static void logInternal(int type, string pMessage)
		{
			logInternal(type, null, pMessage);
		}

		// Parse the log and call output if the log type
		private static void logInternal(int type, string className, string pMessage)
		{
			// DEV_FEATURE returns before the filter check and before the buffer append, so feature
			// messages never enter privBuffer.
			if (type == DEV_FEATURE)
			{
				if (className != null)
				{
					outToLogger("DEV_FEATURE--> [" + className + "] " + pMessage);
				}
				else
				{
					outToLogger("DEV_FEATURE-->" + pMessage);
				}
				return;
			}

			if ((type & logFilter) != 0)
			{
				if (type == PERF)
				{
					outToLogger("PERF->" + pMessage);
				}
				else if (type == TODO)
				{
					outToLogger("TODO->" + pMessage);
				}
				else if (type == DEBUG)
				{
					outToLogger("DEBUG>" + pMessage);
				}
				else if (type == ERROR)
				{
					outToLogger("ERROR>" + pMessage);
				}
				else if (type == WARNING)
				{
					outToLogger("WARN->" + pMessage);
				}
				else if (type == DEV)
				{
					if (className != null)
					{
						outToLogger("DEV--> [" + className + "] " + pMessage);
					}
					else
					{
						outToLogger("DEV-->" + pMessage);
					}
				}
				// The buffer keeps the message without its prefix. Example: at 32001 chars, Remove
				// deletes the first 16000 before the new line is appended.
				if (privBuffer != null)
				{
					if (privBuffer.Length > maxBufferSize)
					{
						privBuffer.Remove(0, maxBufferSize / 2);
					}
					privBuffer.Append(pMessage + "\n");
				}
			}
		}

		/// <summary>
		/// For platforms in which we marshaled UX calls to another thread,
		/// decorate the log with the appropriate thread names.  
		/// </summary>
		/// <param name="message"></param>
		private static void outToLogger(string message)
		{
			com.amazon.winphone.util.SynchronizationContextUtilities synchronizationContext = com.amazon.winphone.util.SynchronizationContextUtilities.Instance;

			// Thread tagging happens only when the SynchronizationContextUtilities instance
			// exists. The UX thread gets a fixed tag; other threads get their hex id and name,
			// e.g. id 26 with no name gives "TID:0x1a:> msg".
			if (null != synchronizationContext)
			{
				int threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
				if (synchronizationContext.UxThreadId == threadId)
				{
					message = "TID:UX> " + message;
				}
				else
				{
					string threadName = System.Threading.Thread.CurrentThread.Name;
					if (null == threadName)
					{
						threadName = string.Empty;
					}

					message = string.Format("TID:0x{0:x}:{1}> {2}", threadId, threadName, message);
				}
			}

			if (null != pLogger)
			{
				pLogger.output(message);
			}
			else
			{
				Trace.log(message);
			}
		}

		/// <summary>
		/// Returns the previous filter so a caller can restore it later.
		/// </summary>
		public static int setLogFilter(int value)
		{
			int oldFilterValue = logFilter;
			logFilter = value;
			return oldFilterValue;
		}

		///<summary> Set the message logger. </summary>
		///<param name="logger">The new logger. </param>
		public static void setLogger(Logger logger)
		{
			// The outgoing logger is closed before it is replaced; passing null closes it and
			// sends later output to Trace.log.
			if (null != pLogger)
			{
				pLogger.close();
			}

			pLogger = logger;
		}

	}
}
