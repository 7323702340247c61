/*
 * Collects error state names as string constants for reporting errors. The private constructor
 * stops instances, so the class only holds values.
 */
namespace com.amazon.kcp.application{public sealed class ErrorState
{public const string BUY_ERROR="BuyError";
public const string CONNECTION_ERROR="ConnectionError";
public const string CREDENTIALS_REQUIRED="CredentialsRequired";
public const string CUSTOMER_NOT_FOUND="CustomerNotFound";
public const string DEVICE_ALREADY_REGISTERED="DeviceAlreadyRegistered";
public const string DOWNLOAD_CONTENT_ERROR="DownloadContentError";
public const string DUPLICATE_DEVICE_NAME="DuplicateDeviceName";
/// <summary>
/// The value "ErrorMessage" does not follow the constant's name.
/// </summary>
public const string ERROR_STATE="ErrorMessage";
public const string FILE_NOT_FOUND="FileNotFoundError";
public const string FILE_STREAM_WRITE_ERROR="FileStreamWriteError";
public const string FILE_SYSTEM_FULL="FileSystemFull";
public const string INSUFFICIENT_FUNDS="InsufficientFunds";
public const string INTERNAL_ERROR="InternalError";
public const string INVALID_ARGUMENT="InvalidArgument";
public const string INVALID_ASIN="InvalidAsin";
public const string INVALID_NODE="InvalidNode";
public const string INVALID_ORDER="InvalidOrder";
public const string OPEN_BOOK_ERROR="OpenBookError";
/// <summary>
/// This is the only value with a space, "Server Error", and it does not mirror its constant name.
/// </summary>
public const string SERVER_ERROR="Server Error";
public const string UNBUY_ERROR="UnBuyError";
public const string UNKNOWN_ERROR="UnknownError";
private ErrorState(){}}}
