/*
 * Supplies an associate tag, plus fixed link code values and query key names.
 */
namespace com.amazon.kcp.application
{
    public interface IAssociateInformationProvider
    {
        string getAssociateTag();
    }

    public static class IAssociateInformationProviderConstants
    {
        /// <summary>
        /// The constant values are opaque codes and are kept exactly as written.
        /// </summary>
        public const string DETAIL_PAGE_LINK_CODE = "as2";
        public const string LINK_CODE_KEY_NAME = "linkCode";
        public const string STORE_FRONT_LINK_CODE = "bn1";
        public const string TAG_KEY_NAME = "tag";
    }
}
