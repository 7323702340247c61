namespace com.selvano.common.library.reader {

/// <summary>An exception that occur when the parsing of a file has failed
/// 
/// </summary> 
public sealed class InvalidBookException : System.Exception
{
	/// <summary>Bad book format</summary>
	public const string BAD_FORMAT = "BadFormat";
	/// <summary>Book not supported</summary>
	public const string BOOK_NOT_SUPPORTED = "BookNotSupported";
	/// <summary>Corrupted book</summary>
	public const string CORRUPTED = "Corrupted";
	/// <summary>The time of use of the book has expired</summary>
	public const string EXPIRED = "Expired";
	/// <summary>Invalid PID</summary>
	public const string INVALID_PID = "PID";
	/// <summary>Multipart book</summary>
	public const string MULTIPART = "Multipart";
	/// <summary>The use of the book is not yet active</summary>
	public const string NOT_YET_ACTIVE = "NotYetActive";
	/// <summary>PalmDoc wrong format detected</summary>
	public const string PALMDOC_WRONG_FORMAT = "PalmDocWrongFormat";
	/// <summary>Unknown security</summary>
	public const string SECURITY_NOT_HANDLED = "SecurityNotHandled";
	/// <summary>Unknown error</summary>
	public const string UNKNOWN_ERROR = "UNKNOWN";
	/// <summary>Wrong password</summary>
	public const string WRONG_PASSWORD = "Password";
	
	/// <summary>Build an instance of InvalidBookException</summary>
	public InvalidBookException():base(){}
	
	/// <summary>Build an instance of InvalidBookException
	/// 
	/// </summary>
	/// <param name="reason">error message</param>
	public InvalidBookException(System.String reason):base(reason){}
	
	/// <summary>Build an instance of InvalidBookException
	/// 
	/// </summary>
	/// <param name="reason">error message</param>
	/// <param name="innerException">the causal chain</param>
	public InvalidBookException(System.String reason, System.Exception innerException):base(reason, innerException){}
}
}
