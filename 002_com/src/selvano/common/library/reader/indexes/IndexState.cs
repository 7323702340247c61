/*
 * Tracks a place in an index as a record number and an entry number; a new or reset state points
 * at record 1, entry 0. IndexStateSearchResult pairs a copy of such a state with a match type, and
 * IndexException is an IOException subtype carrying a message. Two states are equal when both
 * numbers match.
 */
using System.IO;
namespace com.selvano.common.library.reader.indexes
{
    public class IndexStateSearchResult
    {
        public int matchType;
        public IndexState state;

        public IndexStateSearchResult(IndexState state, int matchType)
        {
            // Stores a copy, so later changes to the caller's state do not alter the result; a
            // null state throws when cloneIndexState is called on it.
            this.state = state.cloneIndexState();
            this.matchType = matchType;
        }
    }

    public class IndexState
    {
        public int entryIndex;
        public int recordIndex;
        
        public IndexState()
        {
            recordIndex = 1;
        }
        
        public IndexState(int recordIndex, int entryIndex)
        {
            this.recordIndex = 1;
            this.recordIndex = recordIndex;
            this.entryIndex = entryIndex;
        }
        
        public IndexState cloneIndexState()
        {
            // Starts from the parameterless constructor, then overwrites both fields with this
            // state's values.
            return new IndexState{recordIndex = recordIndex, entryIndex = entryIndex};
        }

	    public override bool Equals (object other)
	    {
	        return other is IndexState && recordIndex == ((IndexState) other).recordIndex && entryIndex == ((IndexState) other).entryIndex;
	    }

	    public override int GetHashCode ()
	    {
	        // Equal states hash alike, but swapped pairs such as (1,2) and (2,1) also give the
	        // same hash.
	        return recordIndex^entryIndex;
	    }

	    public void reset() 
            {
		    recordIndex = 1;
		    entryIndex = 0;
	    }
	    
	    /// <summary>
	    /// Copies both numbers, so the two states stay separate objects afterwards.
	    /// </summary>
	    public void set(IndexState other) 
            {
		    recordIndex = other.recordIndex;
		    entryIndex = other.entryIndex;
	    }

        public void set(int recordIndex, int entryIndex) 
        {
            this.recordIndex = recordIndex;
            this.entryIndex = entryIndex;
        }
    }

    internal sealed class IndexException : System.IO.IOException
    {
        internal IndexException(string message)
            : base(message)
        {
        }
    }
}
