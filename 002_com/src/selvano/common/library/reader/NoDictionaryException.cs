#region Mandatory namespaces

using System;
using com.amazon.topaz;

#endregion Mandatory namespaces

namespace com.selvano.common.library.reader
{
    /// <summary>
    /// For exceptions thrown when a dictionary cannot be loaded.
    /// </summary>
    /// <seealso cref="System.Exception" />
    internal sealed class NoDictionaryException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NoDictionaryException" /> class.
        /// </summary>
        /// <param name="s">A <see cref="String"/> that describes the error.</param>
        internal NoDictionaryException(String s) : base(s) { }
    }
}
