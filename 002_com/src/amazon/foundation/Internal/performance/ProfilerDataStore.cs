namespace com.amazon.foundation.Internal.performance
{
    using System;
    using System.Collections.Generic;

    using Exception = System.Exception;
    using Object = System.Object;
    using Thread = System.Threading.Thread;
    using OutOfMemoryException = System.OutOfMemoryException;
    using ArrayList = System.Collections.ArrayList;

    using com.amazon.foundation.Internal;
    using com.amazon.foundation.util.Internal;

    /// <summary>
    /// Containts the handling of pooling data for profiling performance
    /// </summary>
    internal class ProfilerDataStore
    {
        /// <summary>
        /// The maximum number of threads allowed in the profiler
        /// </summary>
        private const int MAX_NUM_THREADS = 127;

        /// <summary>
        /// tells whether a data points is sampled in order
        /// </summary>
        public static readonly bool SAMPLE_IN_ORDER = true;
        /// <summary>
        /// tells whether a data point is sampled in reversed order
        /// </summary>
        public static readonly bool SAMPLE_IN_REVERSED_ORDER = false;

        /// <summary>
        /// container for storing all the data point
        /// </summary>
        private readonly int[] dataPoints;

        /// <summary>
        /// container for the measurementTags
        /// </summary>
        private readonly int[] measurementTags;

        /// <summary>
        /// the total number of active instruments
        /// </summary>
        private int numActiveInstruments;

        /// <summary>
        /// the total number of datapoints
        /// </summary>
        private int numDataPoints;

        /// <summary>
        /// the total number of measurements in the datastore
        /// </summary>
        private int numMeasurements;

        /// <summary>
        /// the total number of samples in the datastore
        /// </summary>
        private int numSamples;

        /// <summary>
        /// the total number of threads registered in the datastore
        /// </summary>
        private sbyte numThreads;

        /// <summary>
        /// the list of different sample points created in this datasource
        /// </summary>
        private readonly sbyte[] sampleMeasurers;

        /// <summary>
        /// The list of threads   which were used to record samples
        /// </summary>
        private readonly sbyte[] sampleThreads;

        /// <summary>
        /// The threads from whom we recorded that they got registered
        /// </summary>
        private readonly HashMap threadLookup = new HashMap();

        /// <summary>
        /// a list of the different stacks used per thread
        /// </summary>
        private readonly Stack<SimpleOperationMeasurer>[] threadStacks = new Stack<SimpleOperationMeasurer>[MAX_NUM_THREADS];

        /// <summary>
        /// Simple constructor.
        /// Allocates the buffers for the given sizes.
        /// </summary>
        /// <param name="maxNumMeasurements">max number of measurements</param>
        /// <param name="maxNumDataPoints"> max number of data points</param>
        public ProfilerDataStore(int maxNumMeasurements, int maxNumDataPoints)
        {
            // A start and a finish are each recorded as separate samples, so the sample arrays
            // hold twice as many slots as measurements.
            this.dataPoints = new int[maxNumDataPoints];
            this.sampleMeasurers = new sbyte[maxNumMeasurements << 1];
            this.sampleThreads = new sbyte[maxNumMeasurements << 1];
            this.measurementTags = new int[maxNumMeasurements];
        }

        /// <summary>
        /// getter which returns the data point
        /// </summary>
        /// <param name="dataPoint">the data point to return</param>
        /// <returns>the data stored on the given point</returns>
        public int getDataPoint(int dataPoint)
        {
            // No bounds check is done against numDataPoints, so slots past the count can hold
            // stale values from before reset().
            return this.dataPoints[dataPoint];
        }

        /// <summary>
        /// getter which returns the measurement tag
        /// </summary>
        /// <param name="measurement">the measurement for which you would like the tag for</param>
        /// <returns>the tag for the measurement</returns>
        public int getMeasurementTag(int measurement)
        {
            return this.measurementTags[measurement];
        }

        /// <summary>
        /// getter which returns the dataPoints count
        /// </summary>
        /// <returns>the dataPoints count</returns>
        public int getNumDataPoints()
        {
            return this.numDataPoints;
        }

        /// <summary>
        /// getter which returns the total count of measurements
        /// </summary>
        /// <returns>the total count of measurements</returns>
        public int getNumMeasurements()
        {
            return this.numMeasurements;
        }

        /// <summary>
        /// getter which represents the total count of Samples
        /// </summary>
        /// <returns>the total count of Samples</returns>
        public int getNumSamples()
        {
            return this.numSamples;
        }

        /// <summary>
        /// getter which returns the total count of threads
        /// </summary>
        /// <returns> the total count of threads</returns>
        public int getNumThreads()
        {
            return this.numThreads;
        }

        /// <summary>
        /// getter which returns the sample measurer at the given position
        /// </summary>
        /// <param name="sample">the sample measurer to return</param>
        /// <returns>the sample measurer at the given position</returns>
        public sbyte getSampleMeasurer(int sample)
        {
            // A positive value marks the start of an operation. The negated id marks its finish.
            return this.sampleMeasurers[sample];
        }

        /// <summary>
        /// getter which returns the threadID at the given position
        /// </summary>
        /// <param name="sample">the threadID to return</param>
        /// <returns> the threadID comming from the corresponding sample</returns>
        public sbyte getSampleThread(int sample)
        {
            // The value is the profiler's own thread slot number, not a system thread id; -1 means
            // the sample was not nested.
            return this.sampleThreads[sample];
        }

        /// <summary>
        /// getter which returns the id of the currently executing thread, registering the thread if needed
        /// </summary>
        /// <returns>the id of the currently executing thread</returns>
        private sbyte getThreadID()
        {
            var thread = Thread.CurrentThread;
            // The cast to a nullable value gives a null id for a thread that is not yet
            // registered.
            sbyte? id = (sbyte?) threadLookup.get(thread);
            if (id.HasValue)
            {
                return id.Value;
            }
            // Thread slots are sbyte values, so there can be at most MAX_NUM_THREADS slots, which
            // is 127.
            if (this.numThreads == this.threadStacks.Length)
            {
                throw new OutOfMemoryException("Profiler thread store full.");
            }
            sbyte result = this.numThreads;
            // The stack is created only the first time a thread is seen. reset() does not clear
            // old stacks, so a reused slot gets a fresh stack here.
            this.threadStacks[result] = new Stack<SimpleOperationMeasurer>();
            ++this.numThreads;
            // The thread is put in the lookup only after its slot is ready, so a failed
            // registration leaves no half-made entry.
            this.threadLookup.put(thread, result);
            return result;
        }

        /// <summary>
        /// Checks if any measurements are active.
        /// </summary>
        /// <returns>True if any measurements are active, false if not</returns>
        public bool HasActiveMeasurements()
        {
            return this.numActiveInstruments != 0;
        }

        /// <summary>
        /// record a set of counters
        /// </summary>
        /// <param name="counters">a set of counters to record</param>
        /// <param name="inOrder">whether one should record the data in order</param>
        public void recordCounterValues(Counter[] counters, bool inOrder)
        {
            int[] dataPoints = this.dataPoints;
            int numDataPoints = this.numDataPoints;
            // The capacity check comes before any write, so a full buffer throws without storing
            // part of the counters.
            if (numDataPoints + counters.Length > dataPoints.Length)
            {
                throw new OutOfMemoryException("Profiler data point buffer full.");
            }
            int maxDataPoints = numDataPoints + counters.Length;

            // In reverse order the counters are read from last to first. The store order is the
            // same either way: slot numDataPoints + k always gets counters[k]. For example, with 5
            // points and 3 counters, slots 5, 6 and 7 are written in the order 7, 6, 5.
            int startingPosition = inOrder ? numDataPoints : maxDataPoints - 1;
            int stride = inOrder ? 1 : -1;

            int i = startingPosition;
            // Both bounds are checked so the loop can stop in either direction, whatever the
            // stride.
            while ((i >= numDataPoints) && (i < maxDataPoints))
            {
                dataPoints[i] = counters[i - numDataPoints].getValue();
                i += stride;
            }

            this.numDataPoints += counters.Length;
        }

        /// <summary>
        /// record an operation finished
        /// </summary>
        /// <param name="measurer">the operation measurer corresponding to the finished operation</param>
        /// <param name="isNested">isNested is set to true</param>
        public void RecordOperationFinished(SimpleOperationMeasurer measurer, bool isNested)
        {
            // The finish sample is written before the nesting check. If that check throws, the
            // sample stays recorded, but no thread is set for it and the active count is not
            // decreased.
            int index = this.recordSample((sbyte)-measurer.id);
            if (isNested)
            {
                // Never throws since thread is added in recordOperationStarted()
                sbyte threadID = this.getThreadID();
                Stack<SimpleOperationMeasurer> stack = threadStacks[threadID];

                // Check if topStackElement is the measurer being popped.  It should be.
                // If not, the operations were incorrectly nested.
                SimpleOperationMeasurer topStackElement = stack.Peek();
                // Reference equality is used, so the finish must come from the same measurer
                // object that was pushed when the operation started.
                if (measurer != topStackElement)
                {
                    // The measurer stays on the stack when this throws, so later finishes on this
                    // thread will also fail to match.
                    throw new IllegalStateException("Mismatched operation. Expected " + topStackElement.GetName() + ". Got " + measurer.GetName() + ".");
                }
                stack.Pop();
                this.sampleThreads[index] = threadID;
            }
            else
            {
                this.sampleThreads[index] = -1;
            }
            --this.numActiveInstruments;
        }

        /// <summary>
        /// record an operation which was started
        /// </summary>
        /// <param name="measurer">the operation measurer corresponding to the started operation</param>
        /// <param name="data">data which tagg the measurement</param>
        /// <param name="isNested">whether this operation is nested</param>
        public void recordOperationStarted(SimpleOperationMeasurer measurer, int data, bool isNested)
        {
            // The start sample is written before the measurement pool check. If that check throws,
            // the sample stays counted.
            int index = this.recordSample(measurer.id);

            int measurementNum = this.numMeasurements;
            // The tag pool has one slot per measurement. The start fails once it is full.
            if (measurementNum == this.measurementTags.Length)
            {
                throw new OutOfMemoryException("Profiler operation pool full.");
            }

            if (isNested)
            {
                sbyte threadID = this.getThreadID();
                // Nested starts go on this thread's stack, so finishes must come in reverse order
                // of starts.
                this.threadStacks[threadID].Push(measurer);
                this.sampleThreads[index] = threadID;
            }
            else
            {
                this.sampleThreads[index] = -1;
            }

            this.measurementTags[measurementNum] = data;
            ++this.numMeasurements;
            ++this.numActiveInstruments;
        }

        /// <summary>
        /// record a sample
        /// </summary>
        /// <param name="measurerID">the measurer with which one should record the sample</param>
        /// <returns>the link to the newly created sample</returns>
        private int recordSample(sbyte measurerID)
        {
            if (this.numSamples == this.sampleMeasurers.Length)
            {
                throw new OutOfMemoryException("Profiler operation buffer full.");
            }
            int result = this.numSamples;
            this.sampleMeasurers[result] = measurerID;
            ++this.numSamples;
            return result;
        }

        /// <summary>
        /// Reinitialized the datastructure so that the profiler can be reused
        /// </summary>
        public void reset()
        {
            // The thread stacks are not cleared, but their slots are reused and replaced in
            // getThreadID.
            this.numThreads = 0;

            // Clearing the lookup makes every thread register again and get a new slot numbered
            // from 0.
            this.threadLookup.clear();

            this.numSamples = 0;
            this.numMeasurements = 0;
            this.numActiveInstruments = 0;
            // The arrays keep their old contents; only the counters go back to zero, which
            // logically empties the store.
            this.numDataPoints = 0;
        }
    }
}
