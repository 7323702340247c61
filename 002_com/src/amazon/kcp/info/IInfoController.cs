/*
 * Sub-app controller for the info pages: about, legal, help, support and feedback.
 */
namespace com.amazon.kcp.info
{
    public interface IInfoController : com.amazon.kcp.application.ISubAppController
	{
       com.amazon.kcp.info.pages.IInfoPage showInfo();
		void showAbout();
		void showConditions();
		void showLegal();
		void showHelp();
		void getSupport();
		void sendFeedback();
		void showAboutKindle();
	}
}
