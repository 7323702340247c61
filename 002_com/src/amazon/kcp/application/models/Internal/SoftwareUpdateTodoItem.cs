using System;

using com.amazon.foundation.util;
using com.amazon.kcp.util;

namespace com.amazon.kcp.application.models.Internal
{
	/// <summary>
	/// <para>Item designed to launch software update on device.</para>
	/// </summary>
	/// <remarks>
	/// <para>Item designed to launch software update on device.</para>
	/// </remarks>
	public class SoftwareUpdateTodoItem : TodoItem
	{
		/// <summary>
		/// Stored when setDescription receives null or an empty string.
		/// </summary>
		public static readonly string DEFAULT_UPDATE_DESCRIPTION = "Software Update";

        /// <summary>
        /// Starts as String.Empty rather than null, so setDescription can call Equals on it without
        /// a null check.
        /// </summary>
        private String description = String.Empty;
        private bool forcedUpdate = false;
        /// <summary>
        /// -1 means no version has been set.
        /// </summary>
        private long softwareVersion = -1;

		public override bool Equals(object obj)
		{
			// Expect false if the object is not the expected one.
			if (!(obj is SoftwareUpdateTodoItem))
			{
				return false;
			}
			SoftwareUpdateTodoItem compared = (SoftwareUpdateTodoItem)obj;

            return  base.Equals(obj)
                && Utils.areEqual(description, compared.description)
                && forcedUpdate == compared.isForcedUpdate() 
                && softwareVersion == compared.softwareVersion;
		}

		/// <summary>
		/// <para>Gets the description of the software update if available.</para>
		/// </summary>
		/// <remarks>
		/// <para>Gets the description of the software update if available.</para>
		/// </remarks>
		public String getDescription()
		{
			return description;
		}

		public override int GetHashCode()
		{
			int prime = 31;
			int result = base.GetHashCode();
			result = prime * result + (description == null ? 0 : description.GetHashCode());
			result = prime * result + (forcedUpdate ? 1233 : 1241);
			// The cast keeps only the low 32 bits of the version, so versions that differ only
			// above bit 31 hash alike. Equals still tells them apart.
			result = prime * result + (int)softwareVersion;
			return result;
		}

		/// <summary>
		/// <para>Gets the software version of device.</para>
		/// </summary>
		/// <remarks>
		/// <para>Gets the software version of device.</para>
		/// </remarks>
        public long getSoftwareVersion()
		{
			return softwareVersion;
		}

		/// <summary>
		/// <para>Gets the information of current update in forced update or not.</para>
		/// </summary>
		/// <remarks>
		/// <para>Gets the information of current update in forced update or not.</para>
		/// </remarks>
		/// <returns>True if update is a forced one, false otherwise, no forced by default.</returns>
        public bool isForcedUpdate()
		{
			return forcedUpdate;
		}

		/// <summary>
		/// <para>Method designed to set the description of software update if available in todoes.</para>
		/// <para>Set the default update description title if no valid description is given.</para>
		/// </summary>
		/// <remarks>
		/// <para>Method designed to set the description of software update if available in todoes.</para>
		/// <para>Set the default update description title if no valid description is given.</para>
		/// </remarks>
		public void setDescription(String description)
		{
			// Compares against the raw argument before substituting the default. After the
			// description becomes the default, passing null or "" again still re-assigns it and
			// notifies.
			if (!this.description.Equals(description))
			{
                if (!Utils.isNullOrEmpty(description))
				{
					this.description = description;
				}
				else
				{
					this.description = DEFAULT_UPDATE_DESCRIPTION;
				}
				changeEvent.notifyListeners();
			}
		}

		/// <summary>
		/// <para>Set the forced update information of the update.</para>
		/// </summary>
		/// <remarks>
		/// <para>Set the forced update information of the update.</para>
		/// </remarks>
		/// <param name="forcedUpdate">True if specified software update is forced, false otherwise.</param>
        public void setForcedUpdate(bool forcedUpdate)
		{
			if (this.forcedUpdate != forcedUpdate)
			{
				this.forcedUpdate = forcedUpdate;
				changeEvent.notifyListeners();
			}
		}

		/// <summary>
		/// <para>Sets the software version of device.</para>
		/// </summary>
		/// <remarks>
		/// <para>Sets the software version of device.</para>
		/// </remarks>
		/// <param name="softwareVersion">Version of software.</param>
		public void setSoftwareVersion(long softwareVersion)
		{
			if (this.softwareVersion != softwareVersion)
			{
				this.softwareVersion = softwareVersion;
				changeEvent.notifyListeners();
			}
		}
	}
}
