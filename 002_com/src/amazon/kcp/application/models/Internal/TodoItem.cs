using System;

using com.amazon.foundation.util;
using com.amazon.kcp.Internal.webservices;
using com.amazon.kcp.util;
using com.selvano.common.log;

namespace com.amazon.kcp.application.models.Internal
{
	/// <summary>
	/// <para>Item to do on the device or on the server.</para>
	/// </summary>
	/// <remarks>
	/// <para>Item to do on the device or on the server.</para>
	/// </remarks>
	public class TodoItem : WebServiceModel
	{
        /// <summary>
        /// Action values are identity singletons: setAction compares by reference, and getAction
        /// maps the stored wire string back to one of these instances.
        /// </summary>
        public class Action
        {
			public static readonly Action DELETE = new Action("DEL");
			public static readonly Action DOWNLOAD = new Action("GET");
			public static readonly Action SEND = new Action("SND");
			public static readonly Action SET = new Action("SET");
			/// <summary>
			/// UNKNOWN wraps null, so its ToString() returns null. getAction falls back to it when
			/// no known code matches.
			/// </summary>
			public static readonly Action UNKNOWN = new Action(null);
			public static readonly Action UPDATE_ANNOTATION = new Action("UPD_ANOT");
			public static readonly Action UPDATE_LAST_PAGE_READ = new Action("UPD_LPRD");
            public static readonly Action UPLOAD = new Action("UPLOAD");

			private string code;

            /// <summary>
            /// Protected internal, so only this assembly or subclasses can add codes. Outside code
            /// gets the shared instances.
            /// </summary>
            protected internal Action(string code)
			{
				this.code = code;
			}

			public override string ToString()
			{
				return code;
			}
        }

        /// <summary>
        /// Type values are identity singletons, like Action. setType compares by reference, and
        /// getType maps the stored string back to an instance.
        /// </summary>
        public class Type
        {
			public static readonly Type ACCOUNT_SECRETS = new Type("ACSR");
			public static readonly Type BOOK = new Type("EBOK");
			public static readonly Type BOOK_SAMPLE = new Type("EBSP");
			public static readonly Type NAME_UPDATE = new Type("NAMS");
			public static readonly Type PERSONAL = new Type("PSNL");
			public static readonly Type REMOTE_COMMAND = new Type("CMND");
			public static readonly Type SOFTWARE_UPDATE = new Type("KCPU");
			/// <summary>
			/// UNKNOWN wraps null, and getType returns it when the stored string matches no listed
			/// code.
			/// </summary>
			public static readonly Type UNKNOWN = new Type(null);
			public static readonly Type WATERMARKS_SNAPSHOT = new Type("SNAP");


            private string code;

            public Type(string code)
			{
				this.code = code;
			}

			public override string ToString()
			{
				return code;
			}
        }

        /// <summary>
        /// The raw wire codes are stored as strings, so unrecognised server values survive round
        /// trips through the string accessors.
        /// </summary>
        protected internal string action = "";
		protected internal string failureCode;
		protected internal bool incremental;
        protected internal string key = "";
		protected internal int priority;
		protected internal int sequence;
        protected internal string title = "";
        protected internal string type = "";
		protected internal string url = "";
        protected internal string value_ren = "";

		/// <summary>
		/// <para>Compare the item with another one.</para>
		/// </summary>
		/// <remarks>
		/// <para>Compare the item with another one.</para>
		/// </remarks>
		/// <param name="src">Item to compare with.</param>
		/// <returns>Returns true if source and current item action are equal.</returns>
		public bool coreValuesEqual(TodoItem src)
		{

            // Both items are mapped through getType, so two different unknown type strings both
            // become UNKNOWN and compare equal here.
            if (!Utils.areEqual(this.getType(), src.getType()))
			{
				return false;
			}
            if (!Utils.areEqual(this.getKey(), src.getKey()))
			{
				return false;
			}
            // getAction logs an assert for an unrecognised code, so comparing items with unknown
            // actions triggers that assert.
            if (!Utils.areEqual(this.getAction(), src.getAction()))
			{
				return false;
			}

			return true;
		}


		/// <summary>
		/// url is part of equality but is not hashed in GetHashCode. That stays consistent, because
		/// equal items still share a hash.
		/// </summary>
		public override bool Equals(object obj)
		{
			// Expect false if the object is not the expected one.
			if (!(obj is TodoItem))
			{
				return false;
			}
            TodoItem compared = (TodoItem)obj;

            // The string fields are compared through Utils.areEqual, and the counters and the flag
            // by value.
            return  Utils.areEqual(this.getTitle(), compared.getTitle()) &&
                    Utils.areEqual(this.getKey(), compared.getKey()) &&
                    Utils.areEqual(this.getAction(), compared.getAction()) &&
                    Utils.areEqual(this.getType(), compared.getType()) &&
                    Utils.areEqual(this.getValue(), compared.getValue()) &&
                    Utils.areEqual(this.getServerFailureCode(), compared.getServerFailureCode()) &&
                    this.sequence == compared.sequence &&
                    this.priority == compared.priority &&
                    this.incremental == compared.incremental &&
                    Utils.areEqual(this.value_ren, compared.value_ren) &&
                    Utils.areEqual(this.url, compared.url);
        }

        /// <summary>
        /// <para>Gets the action of the item.</para>
        /// <para>The action describes the kind of action that will be processed.</para>
        /// </summary>
        /// <remarks>
        /// <para>Gets the action of the item.</para>
        /// <para>The action describes the kind of action that will be processed.</para>
        /// </remarks>
        /// <returns>Returns the action of item.</returns>
        public Action getAction()
		{
            // Falls back to UNKNOWN when the stored code matches none of the known actions. An
            // empty or null code also ends here.
            Action action = Action.UNKNOWN;
            if (Utils.areEqual(this.action, Action.DOWNLOAD.ToString()))
			{
				action = Action.DOWNLOAD;
            }
            else if (Utils.areEqual(this.action, Action.UPDATE_ANNOTATION.ToString()))
			{
				action = Action.UPDATE_ANNOTATION;
            }
            else if (Utils.areEqual(this.action, Action.UPDATE_LAST_PAGE_READ.ToString()))
			{
				action = Action.UPDATE_LAST_PAGE_READ;
            }
            else if (Utils.areEqual(this.action, Action.DELETE.ToString()))
			{
				action = Action.DELETE;
            }
            else if (Utils.areEqual(this.action, Action.SEND.ToString()))
			{
				action = Action.SEND;
            }
            else if (Utils.areEqual(this.action, Action.SET.ToString()))
			{
				action = Action.SET;
            }
            else if (Utils.areEqual(this.action, Action.UPLOAD.ToString()))
            {
                action = Action.UPLOAD;
			}
            // The assert runs on every unrecognised action. The method still returns UNKNOWN
            // afterwards rather than failing.
            Log.logAssert(action != Action.UNKNOWN, "non-supported action type !");
			return action;
		}

        /// <summary>
        /// <para>Gets the action of the item in string format.</para>
        /// </summary>
        /// <remarks>
        /// <para>Gets the action of the item in string format.</para>
        /// </remarks>
        /// <returns>Returns the action in String.</returns>
        public string getActionString()
        {
            return action;
        }

		/// <summary>
		/// This follows the usual 31-multiplier pattern. Null string fields add 0, and the flag
		/// adds 1231 or 1237.
		/// </summary>
		public override int GetHashCode()
		{
			int prime = 31;
			int result = 1;
            // Hashes the raw stored strings, not the mapped Action/Type objects, so two unknown
            // codes that compare equal via getType can still hash differently.
            result = prime * result + (action == null ? 0 : action.GetHashCode());
            result = prime * result + (type == null ? 0 : type.GetHashCode());
			// Example: starting from result = 1 with a null action and type, this step gives
			// 31*961 + 1231 = 31022 when incremental is true.
			result = (prime * result) + (this.incremental ? 1231 : 1237);
            result = prime * result + (key == null ? 0 : key.GetHashCode());
			result = prime * result + priority;
			result = prime * result + sequence;
            result = prime * result + (title == null ? 0 : title.GetHashCode());
            result = prime * result + (value_ren == null ? 0 : value_ren.GetHashCode());
            result = prime * result + (failureCode == null ? 0 : failureCode.GetHashCode());
			return result;
		}

		/// <summary>
		/// <para>Gets the key item.</para>
		/// </summary>
		/// <remarks>
		/// <para>Gets the key item.</para>
		/// </remarks>
		/// <returns>Returns the key field.</returns>
		public string getKey()
		{
			return key;
		}

		/// <summary>
		/// <para>Gets the priority of execution.</para>
		/// </summary>
		/// <remarks>
		/// <para>Gets the priority of execution.</para>
		/// </remarks>
		/// <returns>Returns priority value.</returns>
        public int getPriority()
		{
			return priority;
		}

		/// <summary>
		/// <para>Gets the sequence of execution.</para>
		/// </summary>
		/// <remarks>
		/// <para>Gets the sequence of execution.</para>
		/// </remarks>
		/// <returns>Returns sequence value.</returns>
        public int getSequence()
		{
			return sequence;
		}

		/// <summary>
		/// <para>Gets the internal failure code of an item, if there is one.</para>
		/// </summary>
		/// <remarks>
		/// <para>Gets the internal failure code of an item, if there is one.</para>
		/// </remarks>
		/// <returns>Returns the failure code of item.</returns>
        public string getServerFailureCode()
		{
			return failureCode;
		}

		/// <summary>
		/// <para>Gets the book's title to which the todo item is assigned.</para>
		/// </summary>
		/// <remarks>
		/// <para>Gets the book's title to which the todo item is assigned.</para>
		/// </remarks>
		/// <returns>The title associated to the item.</returns>
        public string getTitle()
		{
			return title;
		}

		/// <summary>
		/// <para>Gets the type of item.</para>
		/// <para>The type describes the kind of data that will be processed.</para>
		/// </summary>
		/// <remarks>
		/// <para>Gets the type of item.</para>
		/// <para>The type describes the kind of data that will be processed.</para>
		/// </remarks>
		/// <returns>Returns the type of item.</returns>
        public Type getType()
		{
			// Known types return directly from their branch. SOFTWARE_UPDATE assigns type and
			// falls through to the shared return, with the same effect.
			Type type = Type.UNKNOWN;
            if (Utils.areEqual(this.type, Type.BOOK.ToString()))
			{
				return Type.BOOK;
            }
            else if (Utils.areEqual(this.type, Type.BOOK_SAMPLE.ToString()))
			{
				return Type.BOOK_SAMPLE;
            }
            else if (Utils.areEqual(this.type, Type.PERSONAL.ToString()))
			{
				return Type.PERSONAL;
            }
            else if (Utils.areEqual(this.type, Type.NAME_UPDATE.ToString()))
			{
				return Type.NAME_UPDATE;
            }
            else if (Utils.areEqual(this.type, Type.REMOTE_COMMAND.ToString()))
			{
				return Type.REMOTE_COMMAND;
            }
            else if (Utils.areEqual(this.type, Type.ACCOUNT_SECRETS.ToString()))
			{
				return Type.ACCOUNT_SECRETS;
            }
            else if (Utils.areEqual(this.type, Type.WATERMARKS_SNAPSHOT.ToString()))
			{
				return Type.WATERMARKS_SNAPSHOT;
            }
            else if (Utils.areEqual(this.type, Type.SOFTWARE_UPDATE.ToString()))
			{
				type = Type.SOFTWARE_UPDATE;
			}
			return type;
		}


        /// <summary>
        /// <para>Gets the type of item in String.</para>
        /// </summary>
        /// <remarks>
        /// <para>Gets the type of item in String.</para>
        /// </remarks>
        /// <returns>Returns the type of item.</returns>
        public string getTypeString()
        {
            return type;
        }

		/// <summary>
		/// <para>Gets the url associated to the book of the item.</para>
		/// </summary>
		/// <remarks>
		/// <para>Gets the url associated to the book of the item.</para>
		/// </remarks>
		/// <returns>Returns the book download url associated to the item.</returns>
        public string getURL()
		{
			return url;
		}
		/// <summary>
		/// <para>Gets the value attribute of item.</para>
		/// </summary>
		/// <remarks>
		/// <para>Gets the value attribute of item.</para>
		/// </remarks>
		/// <returns>Returns the value of item.</returns>
        public string getValue()
		{
            return value_ren;

		}

		/// <summary>
		/// <para>Is the value of the item incremental from a previous one.</para>
		/// </summary>
		/// <remarks>
		/// <para>Is the value of the item incremental from a previous one.</para>
		/// </remarks>
		/// <returns>True if the value is depending on previous values, false otherwise.</returns>
		public bool isIncremental()
		{
			return incremental;
		}
		/// <summary>
		/// <para>Sets the type of action.</para>
		/// </summary>
		/// <remarks>
		/// <para>Sets the type of action.</para>
		/// </remarks>
		/// <param name="action">New type of action.</param>
		public void setAction(Action action)
		{
			// Compares references against the singletons. An Action passed in that is not one of
			// the listed instances leaves the stored string unchanged.
			if (action == Action.DOWNLOAD)
			{
				this.action = Action.DOWNLOAD.ToString();
			}
			else if (action == Action.UPDATE_ANNOTATION)
			{
				this.action = Action.UPDATE_ANNOTATION.ToString();
			}
			else if (action == Action.UPDATE_LAST_PAGE_READ)
			{
				this.action = Action.UPDATE_LAST_PAGE_READ.ToString();
			}
			else if (action == Action.DELETE)
			{
				this.action = Action.DELETE.ToString();
			}
			else if (action == Action.SEND)
			{
				this.action = Action.SEND.ToString();
            }
            else if (action == Action.SET)
            {
                this.action = Action.SET.ToString();
            }
            else if (action == Action.UPLOAD)
            {
                this.action = Action.UPLOAD.ToString();
			}
		}

        /// <summary>
        /// <para>Sets the action of item in string format.</para>
        /// </summary>
        /// <remarks>
        /// <para>Sets the action of item in string format.</para>
        /// </remarks>
        /// <param name="action">Action to set.</param>
        public void setActionString(string action)
        {
            // Stores the raw code without checking it, so codes that getAction does not know are
            // accepted here.
            this.action = action;
        }

		/// <summary>
		/// <para>Set the incremental passed.</para>
		/// </summary>
		/// <remarks>
		/// <para>Set the incremental passed.</para>
		/// </remarks>
		/// <param name="incremental">True to set the incremental, false otherwise.</param>
		public void setIncremental(bool incremental)
		{
			// Listeners are notified only on a real change, and setting the same value again fires
			// nothing.
			if (this.incremental != incremental)
			{
				this.incremental = incremental;
				changeEvent.notifyListeners();
			}
		}


		/// <summary>
		/// <para>Sets the key item.</para>
		/// </summary>
		/// <remarks>
		/// <para>Sets the key item.</para>
		/// </remarks>
		/// <param name="key">Key to set.</param>
		public void setKey(string key)
		{
			// Unlike the other setters, this one does not notify listeners and accepts null.
			this.key = key;
		}

		/// <summary>
		/// <para>Sets the priority of execution.</para>
		/// </summary>
		/// <remarks>
		/// <para>Sets the priority of execution.</para>
		/// </remarks>
		/// <param name="priority">Priority of execution.</param>
		public void setPriority(int priority)
		{
			if (this.priority != priority)
			{
				this.priority = priority;
				changeEvent.notifyListeners();
			}
		}

		/// <summary>
		/// <para>Sets the sequence of execution.</para>
		/// </summary>
		/// <remarks>
		/// <para>Sets the sequence of execution.</para>
		/// </remarks>
		/// <param name="sequence">Sequence of execution.</param>
		public void setSequence(int sequence)
		{
			if (this.sequence != sequence)
			{
				this.sequence = sequence;
				changeEvent.notifyListeners();
			}
		}

		/// <summary>
		/// <para>Set the failure code of an item returned by server.</para>
		/// </summary>
		/// <remarks>
		/// <para>Set the failure code of an item returned by server.</para>
		/// </remarks>
		/// <param name="code">Code to set.</param>
		public void setServerFailureCode(string code)
		{
			// Does not notify listeners, and null is stored as given.
			failureCode = code;
		}

		/// <summary>
		/// <para>Sets the title of the item.</para>
		/// </summary>
		/// <remarks>
		/// <para>Sets the title of the item.</para>
		/// </remarks>
		/// <param name="title">Title to set.</param>
		public void setTitle(string title)
		{
			// Null is normalised to an empty string, so title is never null after this call, and
			// the ordinal comparison sees "" rather than null.
			if (title == null)
			{
				title = "";
			}
			if (string.CompareOrdinal(this.title, title) != 0)
			{
				this.title = title;
				changeEvent.notifyListeners();
			}
		}

		/// <summary>
		/// <para>Sets the type of item.</para>
		/// </summary>
		/// <remarks>
		/// <para>Sets the type of item.</para>
		/// </remarks>
		/// <param name="type">Type to set.</param>
		public void setType(Type type)
		{
			if (type == Type.BOOK)
			{
				this.type = Type.BOOK.ToString();
			}
			else if (type == Type.BOOK_SAMPLE)
			{
				this.type = Type.BOOK_SAMPLE.ToString();
			}
			else if (type == Type.PERSONAL)
			{
				this.type = Type.PERSONAL.ToString();
			}
			else if (type == Type.NAME_UPDATE)
			{
				this.type = Type.NAME_UPDATE.ToString();
			}
			else if (type == Type.REMOTE_COMMAND)
			{
				this.type = Type.REMOTE_COMMAND.ToString();
			}
			else if (type == Type.ACCOUNT_SECRETS)
			{
				this.type = Type.ACCOUNT_SECRETS.ToString();
			}
			else if (type == Type.WATERMARKS_SNAPSHOT)
			{
				this.type = Type.WATERMARKS_SNAPSHOT.ToString();
			}
			else if (type == Type.SOFTWARE_UPDATE)
			{
				this.type = Type.SOFTWARE_UPDATE.ToString();
			}
			else
			{
				// Any Type not listed above, including UNKNOWN, trips the assert and leaves the
				// stored type string unchanged.
				Log.logAssert(false, "non supported type !");
			}
		}

		/// <summary>
		/// <para>Sets the type of item in String</para>
		/// </summary>
		/// <remarks>
		/// <para>Sets the type of item in String</para>
		/// </remarks>
		/// <param name="type">Type to set.</param>
		public void setTypeString(string type)
		{
			// Raw assignment with no validation and no change notification.
			this.type = type;
		}

		/// <summary>
		/// <para>Sets the URL of the item.</para>
		/// </summary>
		/// <remarks>
		/// <para>Sets the URL of the item.</para>
		/// </remarks>
		/// <param name="url">URL to set.</param>
		public void setURL(string url)
		{
			// Null becomes an empty string, so clearing the URL and setting "" behave the same.
			if (url == null)
			{
				url = "";
			}
			if (string.CompareOrdinal(this.url, url) != 0)
			{
				this.url = url;
				changeEvent.notifyListeners();
			}
		}

		/// <summary>
		/// <para>Sets the value of the item.</para>
		/// </summary>
		/// <remarks>
		/// <para>Sets the value of the item.</para>
		/// </remarks>
		/// <param name="value">Value to set.</param>
		public void setValue(string value)
		{
            // Null is normalised to "", so getValue returns "" rather than null after a set.
            if (value == null)
            {
                value = "";
            }
            if (string.CompareOrdinal(this.value_ren, value) != 0)
            {
                this.value_ren = value;
                changeEvent.notifyListeners();
			}
		}
	}
}
