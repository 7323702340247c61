/*
 * Holds the inputs of one sync operation, namely its type, the book, a deadline and a status
 * tracker, along with a mutable command and result that are filled in as the sync proceeds.
 * Equality and hashing use only the book's ASIN, the deadline and the type. As a result, two
 * parameter sets for the same book, type and deadline compare equal even when their trackers,
 * commands or results differ.
 */
using com.amazon.foundation.Internal;
using com.amazon.kcp.application.Internal;
using com.amazon.kcp.library.models;

namespace com.amazon.kcp.application.sync.Internal
{
    public class SyncParameters
    {
        private readonly ILocalBookInfo bookInfo;
        private SyncCommand command;
        private readonly System.DateTime deadline;
        private SyncResult result;
        private readonly IStatusTracker statusTracker;
        private readonly SyncType type;

        /// <summary>
        /// Copies every field, including command and result; the reference fields point to the same
        /// objects as the source.
        /// </summary>
        public SyncParameters(SyncParameters parameters)
        {
            this.type = parameters.type;
            this.bookInfo = parameters.bookInfo;
            this.deadline = parameters.deadline;
            this.statusTracker = parameters.statusTracker;
            this.command = parameters.command;
            this.result = parameters.result;
        }

        public SyncParameters(SyncType type, ILocalBookInfo bookInfo, System.DateTime deadline, IStatusTracker statusTracker)
        {
            this.type = type;
            this.bookInfo = bookInfo;
            this.deadline = deadline;
            this.statusTracker = statusTracker;
            // New parameters start as NOT_STARTED, and the command is left at its default until
            // setCommand is called.
            this.result = SyncResult.NOT_STARTED;
        }

        /// <summary>
        /// The first test is reference identity, so an instance always equals itself. Books are
        /// compared by ASIN rather than by instance, so a null bookInfo and a bookInfo with a null
        /// ASIN count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (this != obj)
            {
                if (obj == null)
                {
                    return false;
                }
                if (this.GetType() != obj.GetType())
                {
                    return false;
                }
                SyncParameters other = (SyncParameters)obj;
                string asin = bookInfo != null ? bookInfo.getAsin() : null;
                string otherAsin = other.bookInfo != null ? other.bookInfo.getAsin() : null;
                if (asin == null)
                {
                    if (otherAsin != null)
                    {
                        return false;
                    }
                }
                else if (!asin.Equals(otherAsin))
                {
                    return false;
                }
                if (!this.deadline.Equals(other.deadline))
                {
                    return false;
                }
                if (type == null)
                {
                    if (other.type != null)
                    {
                        return false;
                    }
                }
                else if (!type.Equals(other.type))
                {
                    return false;
                }
            }
            return true;
        }

        public ILocalBookInfo getBookInfo()
        {
            return bookInfo;
        }

        public SyncCommand getCommand()
        {
            return command;
        }

        public System.DateTime getDeadline()
        {
            return deadline;
        }

        public override int GetHashCode()
        {
            int prime = 31;
            int result = 1;
            // Matches Equals: a null bookInfo and a null ASIN both contribute 0. The result is
            // 31*(31*(31+asinHash)+deadlineHash)+typeHash, and it wraps silently on overflow in an
            // unchecked context.
            result = prime * result + ((bookInfo == null) ? 0 : (bookInfo.getAsin() == null) ? 0 : bookInfo.getAsin().GetHashCode());
            result = prime * result + deadline.GetHashCode();
            result = prime * result + ((type == null) ? 0 : type.GetHashCode());
            return result;
        }

        public SyncResult getResult()
        {
            return result;
        }

        public IStatusTracker getStatusTracker()
        {
            return statusTracker;
        }

        public SyncType getType()
        {
            return type;
        }

        /// <summary>
        /// DateTime.MinValue is the marker for "no deadline".
        /// </summary>
        public bool isDeadlineValid()
        {
            return deadline != System.DateTime.MinValue;
        }

        /// <summary>
        /// Parameters are invalid without a type, without a book when the type requires one, or
        /// with a real deadline on a type that is not user-cancelable; for example, a set deadline
        /// with isUserCancelable() false returns false.
        /// </summary>
        public bool isValid()
        {
            if (type == null)
            {
                return false;
            }
            if (type.isBookRequired() && bookInfo == null)
            {
                return false;
            }
            if (isDeadlineValid() && !type.isUserCancelable())
            {
                return false;
            }
            return true;
        }

        public void setCommand(SyncCommand command)
        {
            this.command = command;
        }

        public void setResult(SyncResult result)
        {
            this.result = result;
        }
    }
}
