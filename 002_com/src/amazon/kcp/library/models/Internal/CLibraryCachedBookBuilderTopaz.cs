/*
 * Turns book file paths into local book items of type CBookItemTopaz. Each item receives the file
 * system, annotation cache, security info, inflater, image and SAX factories and memory size given
 * to the constructor. buildBooks tries every path; each success moves from the input list to the
 * output list, and each failure stays in the input list. buildCachedBook returns null after
 * logging a warning when construction throws a TopazException or an IOException.
 */
namespace com.amazon.kcp.library.models.Internal
{
    using com.amazon.kcp.application;
    using com.amazon.kcp.library.models;
    using com.amazon.system.drawing;
    using com.amazon.system.io;
    using com.amazon.system.security;
    using com.amazon.system.xml;
    using com.amazon.topaz;
    using com.amazon.topaz.exception;
    using com.selvano.common.log;
    using Com.Amazon.System.Io;
    using System.Collections.Generic;
    using System.IO;

    public class CLibraryCachedBookBuilderTopaz : ILibraryCachedBookBuilder
    {
        private IAnnotationCache annotationCache;
        private Security deviceInfo;
        private IFileConnectionFactory fileSystem;
        private ImageFactoryExtended imageFactory;
        private Com.Amazon.System.Io.InflaterFactory inflaterFactory;
        private readonly long memorySize;
        private SAXParserFactory saxFactory;

        public CLibraryCachedBookBuilderTopaz(IFileConnectionFactory fileSystem, IAnnotationCache annotationCache,
            Security deviceInfo, Com.Amazon.System.Io.InflaterFactory inflaterFactory, ImageFactoryExtended imageFactory,
            SAXParserFactory saxFactory, long memorySize)
        {
            this.annotationCache = annotationCache;
            this.fileSystem = fileSystem;
            this.deviceInfo = deviceInfo;
            this.inflaterFactory = inflaterFactory;
            this.imageFactory = imageFactory;
            this.saxFactory = saxFactory;
            this.memorySize = memorySize;
            // Constructing the builder also registers the image factory with Viewer through a
            // static call.
            Viewer.setImageFactory(this.imageFactory);
        }

        /// <summary>
        /// Walks the list backwards so that RemoveAt(i) cannot shift paths that are still to be
        /// visited. For example, with [a, b, c] where only b fails, c and then a are added to the
        /// output, fileNamePaths ends as [b], and the method returns 2. Built items are added in
        /// reverse path order and after any items already in builtBookList.
        /// </summary>
        public virtual int buildBooks(List<string> fileNamePaths, List<ILocalBookItem> builtBookList)
        {
            int builtCount = 0;
            for (int i = fileNamePaths.Count - 1; i >= 0; i--)
            {
                ILocalBookItem item = this.buildCachedBook(fileNamePaths[i]);
                if (item != null)
                {
                    builtBookList.Add(item);
                    fileNamePaths.RemoveAt(i);
                    builtCount++;
                }
            }
            return builtCount;
        }

        /// <summary>
        /// Returns null only for TopazException and IOException. Any other exception from the
        /// CBookItemTopaz constructor propagates to the caller, and out of buildBooks as well.
        /// </summary>
        public virtual ILocalBookItem buildCachedBook(string fileName)
        {
            try
            {
                return new CBookItemTopaz(fileName, this.fileSystem, this.annotationCache, this.deviceInfo,
                    this.inflaterFactory, this.imageFactory, this.saxFactory, this.memorySize);
            }
            catch (TopazException exception)
            {
                Log.log(Log.WARNING, exception.Message, exception);
                return null;
            }
            catch (System.IO.IOException exception)
            {
                Log.log(Log.WARNING, exception.Message, exception);
                return null;
            }
        }
    }
}
