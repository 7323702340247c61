using System;
using System.Collections.Generic;
using System.Text;

using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;
using com.amazon.kcp.util;

namespace com.amazon.kcp.application.metrics
{
	/// <summary>
	/// Represents a single data point that has been recorded. 
	/// </summary>
	public class MetricData
	{
		/// <summary>
		/// Maximum length of the event string.
		/// </summary>
		private const int MAX_EVENT_LENGTH = 64;

		/// <summary>
		/// Set of special characters supported in event names.
		/// </summary>
		private static readonly HashSet SUPPORTED_EVENT_SPECIAL_CHARS = new HashSet();

		/// <summary>
		/// Underscore and hyphen are the only characters other than letters and digits that
		/// sanitizeEvent keeps. Every other character becomes an underscore.
		/// </summary>
		static MetricData()
		{
			SUPPORTED_EVENT_SPECIAL_CHARS.add('_');
			SUPPORTED_EVENT_SPECIAL_CHARS.add('-');
		}

		private string domain;
		private string eventName;
		private string freeText;
		private Map keyValueMap;
		private string source;
		private MetricType type;

		public MetricData(string domain, string source, string eventName, MetricType type, Map keyValueMap, string freeText)
		{
			this.domain = domain;
			this.source = source;
			this.eventName = sanitizeEvent(eventName);
			this.type = type;
			this.keyValueMap = keyValueMap;
			this.freeText = freeText;
		}

		/// <summary>
		/// Generates a timestamp for the metric with the format yyMMdd:hhmmss.
		/// </summary>
		/// <returns> A formatted timestamp of the metric data. </returns>
		private string generateMetricTimestamp()
		{
			// The time is taken in UTC, not local time. The result carries a trailing space that
			// separates it from the domain in ToString, e.g. "090203:140202 ".
			DateTime currentCalendar = DateTime.UtcNow;

			int year = (currentCalendar.Year);
			// Drops the first two digits of the year, so 2009 becomes "09".
			string yearString = year.ToString().Substring(2);
			int month = (currentCalendar.Month);
			int day = (currentCalendar.Day);
			int hour = (currentCalendar.Hour);
			int minute = (currentCalendar.Minute);
			int second = (currentCalendar.Second);

			// 090203:140202
			return yearString + Utils.padWithZeros(month, 2) + Utils.padWithZeros(day, 2) + ":" + Utils.padWithZeros(hour, 2) + Utils.padWithZeros(minute, 2) + Utils.padWithZeros(second, 2) + ' ';

		}

		public string getDomain()
		{
			return domain;
		}

		public string getEvent()
		{
			return eventName;
		}

		public string getFreeText()
		{
			return freeText;
		}

		public Map getKeyValueMap()
		{
			return keyValueMap;
		}

		public string getSource()
		{
			return source;
		}

		public MetricType getType()
		{
			return type;
		}

		/// <summary>
		/// Sanitizes the passed in eventStr to not contain any characters that might cause medusa to mishandle the metric in the log.
		/// </summary>
		/// <param name="eventStr"> The string to sanitize. </param>
		/// <returns> A sanitized string. </returns>
		private static string sanitizeEvent(string eventStr)
		{
			// The event name is cut to 64 characters before it is cleaned, e.g. "open book!"
			// becomes "open_book_". A null eventStr throws a NullReferenceException here.
			int eventStrLength = Math.Min(eventStr.Length, MAX_EVENT_LENGTH);
			StringBuilder sanitizedEventStr = new StringBuilder(eventStrLength);

			for (int i = 0; i < eventStrLength; i++)
			{
				char c = eventStr[i];
			
				if (!char.IsLower(c)
					&& !char.IsUpper(c)
					&& !char.IsDigit(c)
					&& !SUPPORTED_EVENT_SPECIAL_CHARS.contains(c))
				{
					c = '_';
				}

				sanitizedEventStr.Append(c);
			}

			return sanitizedEventStr.ToString();
		}

		/// <summary>
		/// Produces the metric data that is to be recorded into a common string format.
		/// Common String Format:
		/// (Timestamp) (Domain): (Status Code) (Source):(Event):(Comma Delimited Key Value List)((Freetext)):
		/// </summary>
		public override string ToString()
		{
			// Each newline is replaced with an underscore, so a metric always stays on one line in
			// the newline-delimited list kept by MetricsManager.
			StringBuilder sb = new StringBuilder();
			//Timestamp
			sb.Append(generateMetricTimestamp());
			//Domain
			sb.Append(getDomain());
			sb.Append(": ");
			//Status Code
			sb.Append(getType().getCode());
			sb.Append(" ");
			//Source
			sb.Append(getSource());
			sb.Append(":");
			//Event
			sb.Append(getEvent());
			sb.Append(":");
			//Key value pairs
			if (getKeyValueMap() != null && !getKeyValueMap().isEmpty())
			{
				Iterator it = keyValueMap.keySet().iterator();

				while (it.hasNext())
				{
					string key = (string) it.next();
					// Pairs are written as key=value in the map's key order and joined by commas.
					// A value that is not a string fails this cast.
					var value = (string) keyValueMap.get(key);
					sb.Append(key);
					sb.Append("=");
					sb.Append(value);

					if (it.hasNext())
						sb.Append(",");
				}

				// Only append a metrics Free Text string if its defined and not empty.
				if (!Utils.isNullOrEmpty(freeText))
				{
					sb.Append(freeText);
				}

				// Free text follows the last value with no separator. With neither pairs nor free
				// text the line ends with the colon after the event.
				sb.Append(":");
			}
			else if (!Utils.isNullOrEmpty(freeText))
			{
				sb.Append(freeText);
				sb.Append(":");
			}

			// medusa will choke/mess up if metric string contains '\n' char.
			return sb.ToString().Replace('\n', '_').Trim();
		}
	}
}
