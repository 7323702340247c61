/*
 * Writes profiler samples as comma-separated rows. logDataStore first rewrites the header row if
 * the number of registered counters has changed. CompileMeasurements then replays the store's
 * samples in order, pairing start and end samples into OperationMeasurement nodes nested per
 * thread, and each node writes one row. A row holds the operation name, its formatted tag, start,
 * end and exclusive values per counter, and the chain of enclosing operation names.
 */
using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;
using System;
using System.Collections.Generic;

using System.IO;

namespace com.amazon.foundation.Internal.performance
{
    internal class ProfilerDataStoreLogger
    {
        /// <summary>
        /// Header column pieces; each counter adds three columns named with the -start, -end and
        /// -excl suffixes.
        /// </summary>
        private static string COMMA = ",";
        private static string END_SUFFIX = "-end,";
        private static string EXCLUSIVE_SUFFIX = "-excl,";

        private static string FIRST_TWO_COLUMNS = "Operation, Data,";

        private static string LEVEL_PREFIX = "Level";

        private static string NEWLINE = "\n";

        private static string START_SUFFIX = "-start,";
        /// <summary>
        /// Counters are read by ids 1 through getNumItems in writeToLog; measurers are looked up by
        /// the absolute value of a sample's measurer id.
        /// </summary>
        private readonly ByteIDProvider counters;

        private readonly ByteIDProvider measurers;

        /// <summary>
        /// Counter count when the header was last written. It starts at 0, so the first call writes
        /// a header only if at least one counter exists.
        /// </summary>
        private int numCountersLastTime;

        private readonly StreamWriter xout;

        public ProfilerDataStoreLogger(StreamWriter xout, ByteIDProvider counters, ByteIDProvider measurers)
        {
            this.xout = xout;
            this.counters = counters;
            this.measurers = measurers;
        }

        /// <summary>
        /// After this, further writes to the closed StreamWriter throw ObjectDisposedException.
        /// </summary>
        public void close()
        {
            xout.Close();
        }

        /// <summary>
        /// Returns one measurement per start sample, in start order. Each sample advances
        /// dataPointIndex by its measurer's counter count, so a sample's counter values occupy that
        /// many consecutive data points. For example, counter counts of 2 and then 3 give data
        /// points 0-1 and 2-4.
        /// </summary>
        private OperationMeasurement[] CompileMeasurements(ProfilerDataStore dataStore)
        {
            OperationMeasurement[] measurements = new OperationMeasurement[dataStore.getNumMeasurements()];
            ArrayList unthreaded = new ArrayList();
            // One open-measurement stack per thread, indexed by the sample's thread value; a
            // negative thread value means the sample is unthreaded.
            Stack<OperationMeasurement>[] threadStacks = new Stack<OperationMeasurement>[dataStore.getNumThreads()];
            for (int index = 0; index < threadStacks.Length; index++)
                threadStacks[index] = new Stack<OperationMeasurement>();
            int numSamples = dataStore.getNumSamples();
            int measurementIndex = 0;
            int dataPointIndex = 0;
            for (int sample = 0; sample < numSamples; sample++)
            {
                OperationMeasurement measurement = null;
                sbyte thread = dataStore.getSampleThread(sample);
                Stack<OperationMeasurement> stack = null;
                sbyte measurerId = dataStore.getSampleMeasurer(sample);
                // The sign of the id marks a start (positive) or an end (negative). Math.Abs
                // throws OverflowException for -128.
                SimpleOperationMeasurer measurer = (SimpleOperationMeasurer)measurers.itemForId(Math.Abs(measurerId));
                if (thread >= 0)
                    stack = threadStacks[thread];
                if (measurerId > 0)
                {
                    // Start sample: the innermost open measurement on the same thread becomes the
                    // parent. Unthreaded starts get no parent.
                    OperationMeasurement parent = null;
                    if ((stack != null) && stack.Count > 0)
                        parent = stack.Peek();
                    // Tags are stored per measurement, so they are read by measurementIndex rather
                    // than by sample index.
                    int tag = dataStore.getMeasurementTag(measurementIndex);
                    measurement = new OperationMeasurement(dataStore, counters, measurer, parent, tag, dataPointIndex);
                    measurements[measurementIndex] = measurement;
                    if (stack != null)
                        stack.Push(measurement);
                    else
                        unthreaded.add(measurement);
                    measurementIndex++;
                }
                else if (measurerId >= 0)
                {
                    throw new IllegalStateException();
                }
                else
                {
                    if (stack != null)
                    {
                        // A threaded end closes the innermost open measurement of that thread; Pop
                        // on an empty stack throws InvalidOperationException.
                        measurement = stack.Pop();
                    }
                    else
                    {
                        // An unthreaded end matches the most recently started open measurement
                        // with the same measurer, scanning backwards from the end of the list.
                        for (int position = unthreaded.count - 1; position >= 0; position--)
                        {
                            OperationMeasurement candidate = (OperationMeasurement)unthreaded.get(position);
                            if (candidate.measurer == measurer)
                            {
                                measurement = candidate;
                                unthreaded.remove(position);
                                break;
                            }
                        }
                        if (measurement == null)
                            throw new IllegalStateException();
                    }
                    // The end sample's counter values begin at the current data point.
                    measurement.setFirstFinishedDataPointIndex(dataPointIndex);
                }
                // Advances by the counter count of the measurement's measurer, so the start and
                // end samples of one operation take equal room.
                dataPointIndex += measurement.measurer.instrument.getNumCounters();
            }
            return measurements;
        }

        public void logDataStore(ProfilerDataStore dataStore)
        {
            // The header is written again whenever the counter count differs from the previous
            // call, so later rows line up with the new columns.
            int numCounters = counters.getNumItems();
            if (numCounters != numCountersLastTime)
            {
                OutputTitleRow();
                numCountersLastTime = numCounters;
            }
            // Rows come out in start order, so a parent's row precedes its children's rows.
            foreach (OperationMeasurement measurement in CompileMeasurements(dataStore))
            {
                measurement.writeToLog(xout);
            }
        }

        /// <summary>
        /// Writes the header: two fixed columns, three columns per counter in iterator order, and
        /// then fifteen columns named Level0 to Level14.
        /// </summary>
        private void OutputTitleRow()
        {
            xout.Write(FIRST_TWO_COLUMNS);
            Iterator iterator = counters.iterator();
            while (iterator.hasNext())
            {
                Counter counter = (Counter)iterator.next();
                xout.Write(counter.getName());
                xout.Write(START_SUFFIX);
                xout.Write(counter.getName());
                xout.Write(END_SUFFIX);
                xout.Write(counter.getName());
                xout.Write(EXCLUSIVE_SUFFIX);
            }
            for (int level = 0; level < 15; level++)
            {
                xout.Write(LEVEL_PREFIX);
                xout.Write(Convert.ToString(level));
                xout.Write(COMMA);
            }
            xout.Write(NEWLINE);
        }

        /// <summary>
        /// Node in the tree of timed operations. It records where its start and end counter values
        /// sit in the data store, and which measurements started inside it on the same thread.
        /// </summary>
        private class OperationMeasurement
        {
            private readonly ArrayList children;

            private readonly ByteIDProvider counters;

            private readonly int data;

            private readonly ProfilerDataStore dataStore;

            /// <summary>
            /// Stays -1 until an end sample is seen. An operation with no end reports -1 as its end
            /// value and 0 as its inclusive delta.
            /// </summary>
            private int firstFinishedDataPointIndex;

            private readonly int firstStartedDataPointIndex;

            public readonly SimpleOperationMeasurer measurer;

            private readonly OperationMeasurement parent;

            public OperationMeasurement(ProfilerDataStore dataStore, ByteIDProvider counters, SimpleOperationMeasurer measurer, OperationMeasurement parent, int data, int firstStartedDataPointIndex)
            {
                this.dataStore = dataStore;
                this.counters = counters;
                this.measurer = measurer;
                this.parent = parent;
                this.data = data;
                this.firstStartedDataPointIndex = firstStartedDataPointIndex;
                children = new ArrayList();
                firstFinishedDataPointIndex = -1;
                if (this.parent != null)
                    this.parent.AddChild(this);
            }

            public void AddChild(OperationMeasurement child)
            {
                children.add(child);
            }

            /// <summary>
            /// Inclusive delta minus each child's inclusive delta for the same counter. For
            /// example, a parent change of 100 with children of 30 and 20 gives 50.
            /// </summary>
            public int exclusiveDeltaFor(int counterIndex)
            {
                Counter counter = measurer.instrument.getCounter(counterIndex);
                int delta = inclusiveDeltaFor(counterIndex);
                Iterator iterator = children.iterator();
                while (iterator.hasNext())
                {
                    OperationMeasurement child = (OperationMeasurement)iterator.next();
                    delta -= child.inclusiveDeltaFor(counter);
                }
                return delta;
            }

            public int getCounterValueAtEnd(int counterIndex)
            {
                // counterIndex indexes this measurer's own counters and is added to the stored
                // data point offset.
                if (counterIndex < 0)
                    throw new System.ArgumentException();
                if (firstFinishedDataPointIndex >= 0)
                    return dataStore.getDataPoint(firstFinishedDataPointIndex + counterIndex);
                return -1;
            }

            public int getCounterValueAtStart(int counterIndex)
            {
                if (counterIndex < 0)
                    throw new System.ArgumentException();
                return dataStore.getDataPoint(firstStartedDataPointIndex + counterIndex);
            }

            /// <summary>
            /// If this measurer tracks the counter, returns its own change. Otherwise it sums its
            /// children's changes, recursing down to measurers that do track the counter, and
            /// yields 0 when none do.
            /// </summary>
            public int inclusiveDeltaFor(Counter counter)
            {
                int index = measurer.instrument.indexOfCounter(counter);
                if (index >= 0)
                    return inclusiveDeltaFor(index);
                int delta = 0;
                Iterator iterator = children.iterator();
                while (iterator.hasNext())
                {
                    OperationMeasurement child = (OperationMeasurement)iterator.next();
                    delta += child.inclusiveDeltaFor(counter);
                }
                return delta;
            }

            public int inclusiveDeltaFor(int counterIndex)
            {
                if (counterIndex < 0)
                    throw new System.ArgumentException();
                if (firstFinishedDataPointIndex >= 0)
                    return dataStore.getDataPoint(firstFinishedDataPointIndex + counterIndex) - dataStore.getDataPoint(firstStartedDataPointIndex + counterIndex);
                return 0;
            }

            public void setFirstFinishedDataPointIndex(int firstFinishedDataPointIndex)
            {
                // The end index may be set only once; a second call throws IllegalStateException.
                if (this.firstFinishedDataPointIndex != -1)
                    throw new IllegalStateException("Attempted to initalize already-initialized object.");
                this.firstFinishedDataPointIndex = firstFinishedDataPointIndex;
            }

            /// <summary>
            /// Writes one row. For each counter id from 1, it writes start, end and exclusive
            /// values, or three empty columns if this measurer lacks that counter. It then writes
            /// the operation names from the outermost ancestor down to this one.
            /// </summary>
            public void writeToLog(StreamWriter xout)
            {
                xout.Write(measurer.GetName());
                xout.Write(COMMA);
                xout.Write(measurer.GetFormatter().format(data));
                int numCounters = counters.getNumItems();
                for (int id = 1; id <= numCounters; id++)
                {
                    Counter counter = (Counter)counters.itemForId((sbyte)id);
                    int index = measurer.instrument.indexOfCounter(counter);
                    if (index >= 0)
                    {
                        xout.Write(COMMA);
                        xout.Write(Convert.ToString(getCounterValueAtStart(index)));
                        xout.Write(COMMA);
                        xout.Write(Convert.ToString(getCounterValueAtEnd(index)));
                        xout.Write(COMMA);
                        xout.Write(Convert.ToString(exclusiveDeltaFor(index)));
                    }
                    else
                    {
                        xout.Write(COMMA);
                        xout.Write(COMMA);
                        xout.Write(COMMA);
                    }
                }
                // Walking up the parents pushes the innermost name first, so popping writes the
                // outermost name first.
                Stack<OperationMeasurement> ancestors = new Stack<OperationMeasurement>();
                OperationMeasurement current = this;
                while (current != null)
                {
                    ancestors.Push(current);
                    current = current.parent;
                }
                while (ancestors.Count > 0)
                {
                    current = ancestors.Pop();
                    xout.Write(COMMA);
                    xout.Write(current.measurer.GetName());
                }
                xout.Write(NEWLINE);
            }
        }
    }
}
