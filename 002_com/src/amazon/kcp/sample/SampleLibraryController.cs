/*
 * Sets up the sample library: a CLibrary that builds cached books through two builders
 * (CLibraryCachedBookBuilderMobi and CLibraryCachedBookBuilderTopaz), an archived-items library,
 * and one CLibraryPage that gets this controller. The library, the archived-items library and the
 * library page are all created up front and reused. The only exception is the archived-items page
 * that takes a command and model, which is built fresh on each call. The default page is the
 * library page, and there is no current page, so showCurrentPage returns null. Book lookups by
 * ASIN go to the library model.
 */
using com.amazon.foundation;
using com.amazon.foundation.util.Internal;
using com.amazon.kcp.Internal.webservices;
using com.amazon.kcp.library;
using com.amazon.kcp.library.models;
using com.amazon.kcp.library.models.Internal;
using com.amazon.kcp.library.pages;
using com.amazon.kcp.library.pages.Internal;
using com.amazon.kcp.store;
using com.amazon.kcp.application;
using com.amazon.kcp.application.Internal;
using com.amazon.kcp.store.models.Internal;
using com.amazon.kcp.reader;
using com.amazon.kcp.reader.models.Internal;
using com.amazon.system.drawing;
using com.amazon.system.io;
using com.amazon.system.security;
using com.amazon.foundation.Internal;
using com.amazon.kcp.application.models.Internal;
using com.amazon.kcp.reader.Internal;
using com.amazon.system.io.Internal;
using com.amazon.system.util;
using com.amazon.topaz.Internal.binxml;
using com.amazon.topaz.Internal.book;
using com.amazon.topaz.Internal.layout;
using com.selvano.common.library.reader;
using System.Collections.Generic;
using com.amazon.system.xml;
using Com.Amazon.System.Io;

namespace com.amazon.kcp.sample
{
    public class SampleLibraryController : ILibraryController, ISubAppController
    {
        private SampleApplicationController appController;
        private CArchivedItemsLibrary archivedItemsModel;
        private ImageFactoryExtended imageFactory;
        private Utilities invokeUtilities;
        private CLibrary libraryModel;
        private CLibraryPage libraryPage;

        public SampleLibraryController(SampleApplicationController appController, IFileConnectionFactory fileSystem, FontFactory fontFactory, ImageFactoryExtended imageFactory, com.amazon.system.security.Security security, ApplicationCommands applicationsCommands, InflaterFactory inflaterFactory, SAXParserFactory saxFactory, Utilities utilities)
        {
            // The Mobi builder gets the app controller's annotation cache, while the Topaz builder
            // gets null in that slot. The list order is the order in which CLibrary receives them.
            var builders = new List<ILibraryCachedBookBuilder>()
                               {
                                   new CLibraryCachedBookBuilderMobi(appController.getAnnotationCache(), fileSystem, fontFactory,
                                                                     imageFactory, security, applicationsCommands, null),
                                   new CLibraryCachedBookBuilderTopaz(fileSystem, null/*AnnotationCache*/, security, inflaterFactory,
                                                                      imageFactory, saxFactory, 39452672L)
                               };

            this.imageFactory = imageFactory;
            this.appController = appController;
            this.invokeUtilities = utilities;
            // The first application path is used as the library location. An empty path array
            // makes this index throw IndexOutOfRangeException, and the Dimension is passed with
            // its defaults.
            libraryModel = new CLibrary(this.appController.getDownloadManager(), imageFactory, this.appController.getWebConnector(), 
                builders, this.appController.getDelayedCallbackFactory(), fileSystem, 
                fileSystem.getPathDescriptor().getApplicationPaths()[0], new Dimension());
	        archivedItemsModel = new CArchivedItemsLibrary(this.appController.getDownloadManager(), fileSystem);

	        // The library page is created once and given this controller, so showLibraryPage and
	        // showDefaultPage always return this same instance.
	        libraryPage = new CLibraryPage(this.appController, libraryModel, archivedItemsModel, this.appController.reader(), this);
        }

        public virtual IArchivedItemsLibrary getArchivedItems()
        {
            return archivedItemsModel;
        }

        public virtual IArchivedItemsPage showArchivedItemsPage(ICommand command, IArchivedItemsLibrary model)
        {
            // Each call builds a new page, so callers should not expect to reuse an earlier one.
            CArchivedItemsPage page = new CArchivedItemsPage(this.appController, model, this.imageFactory, this.appController.getFileSystem(), invokeUtilities);
            // The page follows the command refreshing its model.
            page.connectToCommand(command);
            return page;
        }

        public virtual void showArchivedItemsPage()
        {
            // Unlike the overload above, this navigates the existing library page and creates
            // nothing.
            libraryPage.gotoArchivedItems();
        }

        public virtual IBasePage showCurrentPage()
        {
            // Always returns null, because this controller does not track a current page.
            return null;
        }

        public virtual IBasePage showDefaultPage()
        {
            return showLibraryPage();
        }

        public virtual ILibraryPage showLibraryPage()
        {
            return libraryPage;
        }

	    public virtual ILocalBookItem getBookFromAsin(string asin, bool sample)
	    {
	        // The lookup goes straight to CLibrary, and the sample flag picks between a sample and
	        // a full copy of the same ASIN.
	        return libraryModel.getBook(asin, sample);
	    }
	
	    public virtual CLibrary getLocalLibrary()
	    {
	        return libraryModel;
	    }
    }
}
