using com.amazon.foundation;
using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;
using com.amazon.topaz.Internal;
using com.amazon.topaz.Internal.book;
using com.amazon.topaz.exception;

namespace com.amazon.topaz
{
	
	public abstract class Callback
	{
		
		private readonly string label;
		
		/// <returns> importantly, the Callback must be fully resolved.  If it needs to use any data, it must not keep a pointer to
		/// mutable data at runtime, because the instance may be reused as many times as desired.  If it merely needs the TopazFile,
		/// it may use getSourceFile() and getPartID() successfully. </returns>
		public abstract string run(Viewer viewer);
		
		/// <summary>
		/// A null or empty label falls back to the default label, so getLabel never returns null
		/// while the default is set.
		/// </summary>
		public Callback() : this((string) null)
		{
		}
		
		/// <param name="label"> the string that is displayed to the user on buttons or menu items. </param>
		protected internal Callback(string label) : this(label, TopazStrings.UNSET_CALLBACK_LABEL)
		{
		}

        protected internal Callback(string label, string defaultLabel)
        {
            if (label == null || label.Length == 0)
            {
                this.label = defaultLabel;
            }
            else
            {
                this.label = label;
            }
        }
		
		/// <returns> information regarding this callback.  The default version does not do anything so is a no-op. </returns>
		public virtual Info getInfo()
		{
			return new Info();
		}
		
		public string getLabel()
		{
			return label;
		}
		
		public class Info
		{
			private readonly Map data;
			private readonly string type;
			
			public Info() : this(TopazStrings.EMPTY)
			{
			}
			
			public Info(string type) : this(type, new TreeMap(BinaryTree.getStringComparator()))
			{
			}

            public Info(string type, Map data)
            {
                this.type = type;
                // The data is wrapped as read-only, so callers cannot change the Info through
                // getData.
                this.data = new UnmodifiableMap(data);
            }

			public Map getData()
			{
				return data;
			}

			public string getType()
			{
				return type;
			}
		}
	}
}
