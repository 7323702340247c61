/*
 * Produces a digest header from verb, URL path and body, using a settable key and token.
 */
namespace com.amazon.kcp.application
{
    /**
     * Signs web requests.
     */
    public interface IRequestSigner
    {
        string digestHeaderForRequest(string httpVerb, string urlPath, string body);
        void removeTokenAndKey();
        void setKey(string key);
        void setToken(string adpToken);
    }
}
