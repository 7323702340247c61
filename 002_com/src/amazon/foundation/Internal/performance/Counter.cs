/*
 * Keeps a named integer counter that does nothing unless the PERFORMANCE_COUNTERS flag is set.
 * With the flag set, the constructor registers the counter with Profiler and keeps the returned
 * id; without it, name is null and id is 0. Every read and write locks on the instance, and
 * getValue runs the updateValue hook under that lock before reading.
 */
using System.Threading;
using com.amazon.kcp.Internal;

namespace com.amazon.foundation.Internal.performance
{
	/// <summary>
	/// An individual counter.
	/// </summary>
	public class Counter
	{
		private readonly sbyte id;
		private readonly string name;
		private int value = 0;

		public Counter(string name)
		{
			if (KCPConditionalLinking.PERFORMANCE_COUNTERS)
			{
				this.name = name;
				this.id = Profiler.registerCounter(this);
			}
			else
			{
				this.name = null;
				this.id = 0;
			}
		}

		public sbyte getID()
		{
			return id;
		}

		public string getName()
		{
			return name;
		}

		public int getValue()
		{
            bool lockTaken = false;
		    Counter temp = null;

			if (KCPConditionalLinking.PERFORMANCE_COUNTERS)
			{
                try
                {
                    // Passing lockTaken lets the finally block call Exit only when Enter actually
                    // took the lock.
                    Monitor.Enter(temp = this, ref lockTaken);
				    updateValue();
                    return value;
                }
                finally
                {
                    if (lockTaken) Monitor.Exit(temp);
                }
			}
			else
			{
				// With counters disabled, the value is always 0 whatever increment or setValue
				// were called with.
				return 0;
			}
		}

		public void increment()
		{
            bool lockTaken = false;
		    Counter temp = null;

			if (KCPConditionalLinking.PERFORMANCE_COUNTERS)
			{                
				try
                {
                    Monitor.Enter(temp = this, ref lockTaken);
                    value++;
                }
                finally
                {
                    if (lockTaken) Monitor.Exit(temp);
                }
			}
		}

		public void increment(int amount)
		{
            bool lockTaken = false;
		    Counter temp = null;

			if (KCPConditionalLinking.PERFORMANCE_COUNTERS)
			{                
                try
                {
                    Monitor.Enter(temp = this, ref lockTaken);
                    // A negative amount decreases the value; in the default unchecked context an
                    // overflow wraps around rather than throwing.
                    value += amount;
                }
                finally
                {
                    if (lockTaken) Monitor.Exit(temp);
                }
			}
		}

		public void setValue(int newValue)
		{
            bool lockTaken = false;
		    Counter temp = null;

			if (KCPConditionalLinking.PERFORMANCE_COUNTERS)
			{                
				try
                {
                    Monitor.Enter(temp = this, ref lockTaken);
				    this.value = newValue;
                }
                finally
                {
                    if (lockTaken) Monitor.Exit(temp);
                }
			}
		}

		/// <summary>
		/// The body is empty, so getValue returns the stored value as it stands.
		/// </summary>
		protected internal void updateValue()
        {
		}
	}

}
