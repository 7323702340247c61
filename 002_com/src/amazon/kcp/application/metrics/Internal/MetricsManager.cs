using System;
using System.IO;
using System.Text;
using com.selvano.common.log;
using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;
using com.amazon.system.io;
using com.amazon.system.io.Internal;
using com.amazon.kcp.Internal;
using com.amazon.kcp.util;

namespace com.amazon.kcp.application.metrics.Internal
{
	/// <summary>
	/// Remotely observable health attributes of the local user's machine are recorded using metrics.
	/// All interactions with the manager should be done directly from app or CoreApplication.
	/// Contains temporary file path where metrics are stored.
	/// </summary>
	public class MetricsManager
	{
		/// <summary>
		/// The priority is kept next to the formatted line so that eviction can pick entries by
		/// type and serialize can write the type's index.
		/// </summary>
		public class MetricEntry
		{
			public MetricType priority;
			public string lineEntry;
		}

		public static bool debugDisableMetrics = false;

		/// <summary>
		/// This is created eagerly. Call initialize before reporting; until then the domain is
		/// empty and reporting trips the assert.
		/// </summary>
		private static readonly MetricsManager instance = new MetricsManager();

		public const char DELIMITER = '\n';
		/// <summary>
		/// Each add evicts at most one entry once the size passes this cap.
		/// </summary>
		private const int METRICS_MAXIMUM_ENTRIES = 500;

		private IFileConnectionFactory fileConnectionFactory;
		private string domain = "";
		private string metricsCachePath;
		private List metricsList = new LinkedList();
		/// <summary>
		/// Maps a timer key to its start time in DateTime.Now ticks.
		/// </summary>
		private Map timers = new HashMap();

		private MetricsManager()
		{
		}

		/// <summary>
		/// Cancels the timer with the provided key.
		/// If this method is not called, the timer will be cleaned up when the metric is reported.
		/// </summary>
		/// <param name="key"> The key that will be used to identify the timer. </param>
		public void cancelMetricTimer(string key)
		{
			timers.remove(key);
		}

		/// <summary>
		/// Returns the MetricsMananger's internal list of metrics as a string in an MFBS message format.
		/// The returned string is empty if no metrics need transferring.
		/// </summary>
		/// <returns> An empty string if there are no metrics. Otherwise returns the metrics message. </returns>
		public string formatForTransfer()
		{
			if (isEmpty())
			{
				return "";
			}

			// Content-Length counts the characters of metricsText. For example, the lines "a\n"
			// and "bc\n" give 5.
			string metricsText = getMetricsList();

			StringBuilder toReturn = new StringBuilder("");
			toReturn.Append("\nFiles: messages.0\n"
							+ "------------------\n"
							+ "MFBS/1.0 1\n\n"
							+ "Content-Length: ");
			toReturn.Append(metricsText.Length);
			toReturn.Append("\n"
							+ "Content-Name: Content\n"
							+ "Content-Encoding: text\n\n");
			toReturn.Append(metricsText);

			return toReturn.ToString();
		}

		/// <summary>
		/// Returns the MetricsManager singleton.
		/// </summary>
		/// <returns> The MetricsManager object. </returns>
		public static MetricsManager getInstance()
		{
			return instance;
		}

		private string getMetricsList()
		{
			// While this is set, the upload carries a single placeholder line. The recorded
			// metrics are left in place.
			if (debugDisableMetrics)
			{
				MetricData dummyData = new MetricData(domain, "MetricsManager", "MetricUploadSkipped", MetricType.DEBUG, null, null);
				return dummyData.ToString() + '\n';
			}

			StringBuilder result = new StringBuilder("");

			Iterator it = metricsList.iterator();

			while (it.hasNext())
			{
				var entry = (MetricEntry) it.next();
				result.Append(entry.lineEntry + '\n');
			}

			return result.ToString();
		}

		/// <summary>
		/// Initializes the metrics manager.
		/// Retrieves any saved metrics from the metrics file and reads them into the metrics queue.
		/// </summary>
		public void initialize(string metricsDomain, string metricsCachePath, IFileConnectionFactory fileConnectionFactory)
		{
			// The domain is set before the file is parsed, so the MetricsParseError metric
			// reported on failure carries it.
			this.domain = metricsDomain;
			this.metricsCachePath = metricsCachePath;
			this.fileConnectionFactory = fileConnectionFactory;

			string metricsData = null;

			// With a null factory nothing is loaded, and serialize later does nothing.
			if (fileConnectionFactory != null)
			{
				IFileConnection metricsFile = fileConnectionFactory.openFile(metricsCachePath);
				if (metricsFile.exists())
				{
					metricsData = loadDataFromFile(this.metricsCachePath);
				}
			}

			// The Metrics file is never present on the first run.
			// FileConnection.close() seems to leave the file descriptor open on some Linux platforms. As a result the file does not exist even when it should.
			if (!Utils.isNullOrEmpty(metricsData))
			{
				try
				{
					metricsList = this.parseMetricsData(metricsData);
				}
				catch (Exception e)
				{
					// If parsing throws, the assignment never happens. The current list is
					// cleared, and then the error metric is added to it.
					Log.log(Log.ERROR, "Metrics parsing failed. Resetting the local metrics file.", e);
					resetMetrics();
					reportMetric("MetricsManager", "MetricsParseError", MetricType.ERROR);
				}
			}

			// Keeps metricsList non-null for isEmpty and the other callers.
			if (metricsList == null)
			{
				metricsList = new LinkedList();
			}
		}

		public bool isEmpty()
		{
			return metricsList.isEmpty();
		}

		/// <summary>
		/// Loads the the contents of a file as a string.
		/// </summary>
		/// <param name="metricsFileName"> The name of the file to load the data from. </param>
		/// <returns> The string contents of the file. </returns>
		private string loadDataFromFile(string metricsFileName)
		{
			if (fileConnectionFactory != null)
			{
                IFileInputStream input = FileSystemHelper.openFileInputStream(fileConnectionFactory, metricsFileName);

				if (input == null)
				{
					// If the serialized metric file is missing, readUTF will throw an exception so we need to throw out early.
					return null;
				}

				sbyte[] readMetricsFromFile = null;

				long length = 0;
				try
				{
					length = input.size();
					// The whole file is read with a single Read call into a buffer sized from
					// input.size() cast to int.
					readMetricsFromFile = new sbyte[(int) length];
					input.Read((byte[])(Array)readMetricsFromFile, 0, (int) length);
				}
				catch (IOException e)
				{
					Log.log(Log.ERROR, "Problem loading Metrics File", e);
				}
				finally
				{
					try
					{
						input.Close();
					}
					catch (IOException e)
					{
						Log.log(Log.ERROR, "Metrics file close error", e);
					}
				}

                // An empty file yields null, the same as a missing one.
                if (readMetricsFromFile != null && readMetricsFromFile.Length > 0)
				{
					try
					{
						// Decodes the whole file as UTF-8, in place of the readUTF call used elsewhere.
						string metricsString = new UTF8Encoding().GetString((byte[])(Array)readMetricsFromFile, 0, readMetricsFromFile.Length);
						Log.logAssert(!Utils.isNullOrEmpty(metricsString), "Metrics file could not be loaded.");

						return metricsString;
					}
					catch (Exception e)
					{
						Log.log(Log.ERROR, "Error Parsing Metrics File: ", e);
					}

				}
			}

			return null;
		}

		/// <summary>
		/// Processes the raw string represenation of the metrics and returns them as a list of metrics.
		/// Metrics which have unrecognized priorities are saved with the lowest priority. 
		/// The state of metrics on app exit is persisted in a file and read during initialize.
		/// </summary>
		/// <param name="metricsData"> A formatted string of all the serialized, old metrics. </param>
		public List parseMetricsData(string metricsData)
		{
			// Each line is a one-digit index into ORDERED_TYPES followed by the formatted metric,
			// and lines are separated by '\n'. For example, "3abc\n" gives type index 3 and the
			// line "abc". A trailing '\n' ends the loop without producing an empty entry. An empty
			// line in the middle makes Substring(0, 1) throw, which initialize handles by
			// resetting.
			int prevIndex = 0;
			int delimIndex = -1;

			List metricsList = new LinkedList();

			while (delimIndex < metricsData.Length - 1)
			{
				prevIndex = delimIndex + 1;
				delimIndex = metricsData.IndexOf(DELIMITER, prevIndex);

				// Delim index will be -1 if there are no more instances of the delimeter.
				// In that case set it to the end of the string to process the last metric.
				if (delimIndex == - 1)
				{
					delimIndex = metricsData.Length;
				}

				string metricString = metricsData.Substring(prevIndex, delimIndex - prevIndex);

				bool parseSucceeds = true;
				int typeIndex = 0;
				if (!int.TryParse(metricString.Substring(0, 1), out typeIndex))
				{
					Log.log(Log.ERROR, "Could not parse priority from metric line: " + metricString);
					parseSucceeds = false;
				}

				if (parseSucceeds)
				{
					// An index past the end maps to the last entry of ORDERED_TYPES. That is the
					// last type considered for eviction.
					if (typeIndex >= MetricType.ORDERED_TYPES.size())
					{
						typeIndex = MetricType.ORDERED_TYPES.size() - 1;
					}
					MetricEntry entry = new MetricEntry();
					entry.priority = (MetricType) MetricType.ORDERED_TYPES.get(typeIndex);
					entry.lineEntry = metricString.Substring(1, metricString.Length - 1);
					metricsList.add(entry);
				}
			}
			return metricsList;
		}

		/// <summary>
		/// Removes the oldest lowest priority metric.
		/// Since the metrics list is a non generic list, there is no way to do a decent generic sort,
		/// so the foremost metric of the lowest priority is removed linearly.
		/// </summary>
		private void removeLowestPriorityOldestMetric()
		{
			// Types are scanned in ORDERED_TYPES order, and the first (oldest) entry of the
			// earliest type present is removed. Returning right after the removal keeps the
			// iterator from being advanced over a modified list.
			for (int i = 0; i < MetricType.ORDERED_TYPES.size(); i++)
			{
				Iterator it = metricsList.iterator();
				MetricType metricType = (MetricType) MetricType.ORDERED_TYPES.get(i);

				while (it.hasNext())
				{
					MetricEntry entry = (MetricEntry) it.next();
					if (entry.priority == metricType)
					{
						metricsList.remove(entry);
						return;
					}
				}
			}
		}

		/// <summary>
		/// Records a metric.
		/// If the metric list exceeds max allowed entries, the lowest priority metric is removed.
		/// </summary>
		/// <param name="metric"> The metric to record.  </param>
		private void reportMetric(MetricData metric)
		{
			lock (this)
			{
				// DEBUG metrics are recorded only in debug builds. This includes the
				// NoTimerDetected metric from stopMetricTimer.
				if (metric.getType() != MetricType.DEBUG || KCPBuildInfo.DEBUG)
				{
					MetricEntry metricEntry = new MetricEntry()
					{
						priority = metric.getType(),
						lineEntry = metric.ToString()
					};

					Log.log(Log.DEBUG, "Reporting the following metric " + metricEntry.lineEntry);
					metricsList.add(metricEntry);

					// remove an oldest lowest priority metric if at max entries.
					if (metricsList.size() > METRICS_MAXIMUM_ENTRIES)
					{
						removeLowestPriorityOldestMetric();
					}
				}
			}
		}

		/*
		 * Helper methods
		 *
		 * Recommend that the corresponding post helper methods do not get overloaded.
		 */

		/// <summary>
		/// Defaults the reported metric to an INFO metric.
		/// </summary>
		/// <param name="callingClass"> The class where the metric is being recorded. This value will be recorded as metric source. </param>
		/// <param name="evt0"> The event to record in the metric </param>
		public void reportMetric(string callingClass, string evt0)
		{
			reportMetric(callingClass, evt0, MetricType.INFO);
		}

		/// <summary>
		/// Defaults the reported metric to empty key/value pairs and no free text.
		/// </summary>
		/// <param name="callingClass"> The class where the metric is being recorded. This value will be recorded as metric source. </param>
		/// <param name="evt0"> The event to record in the metric </param>
		public void reportMetric(string callingClass, string evt0, MetricType type)
		{

			reportMetric(callingClass, evt0, type, null, null);
		}

		/// <summary>
		/// Defaults the reported metric to no free text.
		/// </summary>
		/// <param name="callingClass"> The class where the metric is being recorded. This value will be recorded as metric source. </param>
		/// <param name="evt0"> The event to record in the metric </param>
		public void reportMetric(string callingClass, string evt0, MetricType type, Map keyValuePairs)
		{

			reportMetric(callingClass, evt0, type, keyValuePairs, null);
		}

		/// <summary>
		/// Creates and records a metric.
		/// </summary>
		/// <param name="callingClass"> The class where the metric is being recorded. This value will be recorded as metric source. </param>
		/// <param name="evt0"> The event to record in the metric </param>
		public void reportMetric(string callingClass, string evt0, MetricType type, Map keyValuePairs, string freeText)
		{
			// This only asserts; the metric is still recorded, even with an empty domain.
			Log.logAssert(!Utils.isNullOrEmpty(domain), "The metrics domain for this device has never been set");

			MetricData metric = new MetricData(domain, callingClass, evt0, type, keyValuePairs, freeText);
			reportMetric(metric);
		}

		/// <summary>
		/// Resets the metrics log.
		/// </summary>
		public void resetMetrics()
		{
			if (metricsList != null)
			{
				metricsList.clear();
			}
		}

		/// <summary>
		/// Stores the records to a serialized file.
		/// </summary>
		public void serialize()
		{
			if (fileConnectionFactory == null)
			{
				return;
			}

            // Each entry is written as its type index, its line, and then '\n', which is the
            // format parseMetricsData reads. A write failure is logged and can leave a partial
            // file.
            System.IO.Stream output = FileSystemHelper.outputStreamFromFile(fileConnectionFactory, metricsCachePath, true);

            if (output == null)
                return;

            Iterator it = metricsList.listIterator();

			try
			{
				while (it.hasNext())
				{
					MetricEntry entry = (MetricEntry) it.next();
					string type = System.Convert.ToString(MetricType.ORDERED_TYPES.indexOf(entry.priority));
					string metricStr = entry.lineEntry;
                    
                    UTF8Encoding u8 = new UTF8Encoding();
					output.Write(u8.GetBytes(type), 0, u8.GetBytes(type).Length);
					output.Write(u8.GetBytes(metricStr), 0, u8.GetBytes(metricStr).Length);
					output.WriteByte((byte)MetricsManager.DELIMITER);
				}
			}
			catch (Exception e)
			{
				Log.log(Log.ERROR, "Error writing to metrics file", e);
			}
			finally
			{
				try
				{
					output.Close();
				}
				catch (IOException e)
				{
					Log.log(Log.ERROR, "Metrics file close error", e);
				}
			}
		}

		/// <summary>
		/// Starts a performance metric timer with the given key.
		/// Support for records metrics with a duration of time in milliseconds that something took to complete.
		/// </summary>
		/// <param name="key"> The key that will be used to identify the timer. </param>
		public void startMetricTimer(string key)
		{
			// A start for a key that is already running is ignored, so the first start time wins.
			if (!timers.containsKey(key))
			{
				timers.put(key, DateTime.Now.Ticks);
			}
		}

		/// <summary>
		/// Stops the timer with the passed in key and records the metric.
		/// </summary>
		/// <param name="callingClass"> The class where the timer is being stopped. </param>
		/// <param name="evt0"> The event to record in the metric. </param>
		/// <param name="key"> The key to identify the timer. </param>
		public void stopMetricTimer(string callingClass, string evt0, string key)
		{
			stopMetricTimer(callingClass, evt0, MetricType.INFO, key);
		}

		/// <summary>
		/// Stops the timer with the passed in key and records the metric.
		/// </summary>
		/// <param name="callingClass"> The class where the timer is being stopped. </param>
		/// <param name="evt0"> The event to record in the metric. </param>
		/// <param name="key"> The key to identify the timer. </param>
		public void stopMetricTimer(string callingClass, string evt0, MetricType type, string key)
		{
			stopMetricTimer(callingClass, evt0, type, null, key);
		}

		/// <summary>
		/// Stops the timer with the passed in key and records the metric.
		/// </summary>
		/// <param name="callingClass"> The class where the timer is being stopped. </param>
		/// <param name="evt0"> The event to record in the metric. </param>
		/// <param name="key"> The key to identify the timer. </param>
		public void stopMetricTimer(string callingClass, string evt0, MetricType type, Map keyValuePairs, string key)
		{
			long timerStartTime = -1;
			// The end time is taken before the map lookup, so the lookup is not counted. Ticks are
			// 100 ns each; for example, 15,000,000 ticks give 1500 ms.
			long timerEndTime = DateTime.Now.Ticks;

			// Retrieve the current time and start time of the timer.
			if (!timers.isEmpty())
			{
				// Removing the entry makes each timer single-use. A second stop with the same key
				// reports NoTimerDetected.
				object startTime = timers.remove(key);
				if (startTime != null)
				{
					timerStartTime = (long) startTime;
				}
			}

			// Initialization.
			if (keyValuePairs == null)
			{
				// A map supplied by the caller is modified in place: the Timer or TimerError key
				// is added to it.
				keyValuePairs = new HashMap();
			}

			if (timerStartTime == -1)
			{
				// Timer has not been started yet.
				keyValuePairs.put("TimerError","NoTimerDetected");
				reportMetric(callingClass, evt0, MetricType.DEBUG, keyValuePairs, null);
			}
			else
			{
				// Calculate time elapsed.
				TimeSpan timeElapsed = new TimeSpan(timerEndTime - timerStartTime);
				keyValuePairs.put("Timer",timeElapsed.TotalMilliseconds.ToString());
				reportMetric(callingClass, evt0, type, keyValuePairs, null);
			}
		}

		/// <summary>
		/// If a metric timer exists it is stopped, if it does not no debug statistic is recorded.
		/// </summary>
		/// <param name="callingClass"> The class where the timer is being stopped. </param>
		/// <param name="evt0"> The event to record in the metric. </param>
		/// <param name="key"> The key to identify the timer. </param>
		public void stopMetricTimerIfExists(string callingClass, string evt0, string key)
		{
			// This check skips the DEBUG NoTimerDetected metric that stopMetricTimer would
			// otherwise report.
			if (timers.containsKey(key))
			{
				stopMetricTimer(callingClass, evt0, key);
			}
		}
	}
}
