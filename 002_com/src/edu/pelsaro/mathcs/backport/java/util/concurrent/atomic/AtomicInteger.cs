namespace edu.pelsaro.mathcs.backport.java.util.concurrent.atomic
{
    using System;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// A port of the java.util.concurrent.atomic.AtomicInteger class. See Sun's Javadoc
    /// for behavior.
    /// </summary>
    /// <since>1.5</since>
    public class AtomicInteger
    {
        /// <summary>
        /// Standard java SerialVersionUID
        /// </summary>
        private const long serialVersionUID = 6214790243416807050L;

        /// <summary>
        /// Standard java volatile value
        /// </summary>
        private volatile int value_ren;

        /// <summary>
        /// Simple constructor which does nothing.
        /// </summary>
        public AtomicInteger()
        {
        }

        /// <summary>
        /// Simple constructor which sets the initial value.
        /// </summary>
        /// <param name="initialValue">initial value</param>
        public AtomicInteger(int initialValue)
        {
            // The default constructor leaves the value at 0.
            this.value_ren = initialValue;
        }

        /// <summary>
        /// Atomically adds the given value to the current value.
        /// </summary>
        /// <param name="delta">the value to add</param>
        /// <returns>the updated value</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int addAndGet(int delta)
        {
            // Each mutator locks this instance. Atomicity holds only among the synchronized
            // members; get() reads the volatile field without the lock.
            return this.value_ren = this.value_ren + delta;
        }

        /// <summary>
        /// Atomically sets the value to the given updated value if the current value <tt>==</tt> the expected value.
        /// </summary>
        /// <param name="expect">the expected value</param>
        /// <param name="update">the new value</param>
        /// <returns>true if successful. False return indicates that the actual value was not equal to the expected value.</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool compareAndSet(int expect, int update)
        {
            // The comparison is done on the plain int value, and the test and the write happen
            // together under the lock.
            if (this.value_ren == expect)
            {
                this.value_ren = update;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Atomically decrements by one the current value.
        /// </summary>
        /// <returns>the updated value</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int decrementAndGet()
        {
            return this.value_ren = this.value_ren - 1;
        }

        /// <summary>
        /// Returns the value of this <tt>AtomicInteger</tt> as a double.
        /// </summary>
        /// <returns>the numeric value represented by this object after conversion to type <code>double</code>.</returns>
        public double doubleValue()
        {
            // The int is widened to double with no loss of precision.
            return this.@get();
        }

        /// <summary>
        /// Returns the value of this <tt>AtomicInteger</tt> as a float.
        /// </summary>
        /// <returns>the numeric value represented by this object after conversion to type <code>float</code>.</returns>
        public float floatValue()
        {
            // Converting to float can round values whose size is above 2^24.
            return this.@get();
        }

        /// <summary>
        /// Gets the current value.
        /// </summary>
        /// <returns>the current value</returns>
        public int get()
        {
            // The read is not locked. The volatile field still gives the latest value.
            return this.value_ren;
        }

        /// <summary>
        /// Atomically adds the given value to the current value.
        /// </summary>
        /// <param name="delta">the value to add</param>
        /// <returns>the previous value</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int getAndAdd(int delta)
        {
            int priorValue = this.value_ren;
            this.value_ren += delta;
            return priorValue;
        }

        /// <summary>
        /// Atomically decrements by one the current value.
        /// </summary>
        /// <returns>The previous value</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int getAndDecrement()
        {
            // The postfix decrement returns the value from before the change.
            return this.value_ren--;
        }

        /// <summary>
        /// Atomically increments by one the current value.
        /// </summary>
        /// <returns>the previous value</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int getAndIncrement()
        {
            return this.value_ren++;
        }

        /// <summary>
        /// Atomically sets to the given value and returns the old value.
        /// </summary>
        /// <param name="newValue">the new value</param>
        /// <returns>the previous value</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int getAndSet(int newValue)
        {
            int priorValue = this.value_ren;
            this.value_ren = newValue;
            return priorValue;
        }

        /// <summary>
        /// Atomically increments by one the current value.
        /// </summary>
        /// <returns>the updated value</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int incrementAndGet()
        {
            return this.value_ren = this.value_ren + 1;
        }

        /// <summary>
        /// Returns the value of this <tt>AtomicInteger</tt> as an <tt>int</tt>.
        /// </summary>
        /// <returns>the numeric value represented by this object after conversion to type <code>int</code>.</returns>
        public int intValue()
        {
            return this.@get();
        }

        /// <summary>
        /// Eventually sets to the given value.
        /// </summary>
        /// <param name="newValue">the new value</param>
        /// <since>1.6</since>
        /// <seealso href="/java/util/concurrent/atomic/AtomicInteger.html#set(int)">set(int)</seealso>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void lazySet(int newValue)
        {
            // This does the same as set(): a locked volatile write, with no weaker ordering.
            this.value_ren = newValue;
        }

        /// <summary>
        /// Returns the value of this <tt>AtomicInteger</tt> as a long
        /// </summary>
        /// <returns>the numeric value represented by this object after conversion to type <code>long</code>.</returns>
        public long longValue()
        {
            return this.@get();
        }

        /// <summary>
        /// Sets to the given value.
        /// </summary>
        /// <param name="newValue">the new value</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void set(int newValue)
        {
            this.value_ren = newValue;
        }

        /// <summary>
        /// Returns the String representation of the current value.
        /// </summary>
        /// <returns>the String representation of the current value.</returns>
        public override string ToString()
        {
            return Convert.ToString(this.get());
        }

        /// <summary>
        /// Atomically sets the value to the given updated value if the current value <tt>==</tt> the expected value.
        /// May fail spuriously and does not provide ordering guarantees, so is only rarely an appropriate alternative to <tt>compareAndSet</tt>.
        /// </summary>
        /// <param name="expect">the expected value</param>
        /// <param name="update">the new value</param>
        /// <returns>true if successful.</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool weakCompareAndSet(int expect, int update)
        {
            // This is the same as compareAndSet. It never fails spuriously here.
            if (this.value_ren == expect)
            {
                this.value_ren = update;
                return true;
            }
            return false;
        }
    }
}
