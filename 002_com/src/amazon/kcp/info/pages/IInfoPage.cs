using com.amazon.kcp.application;

namespace com.amazon.kcp.info.pages
{
    /// <summary>
    /// Contract for the info page the info sub-application shows.
    /// </summary>
    public interface IInfoPage : IBasePage
    {
    }
}
