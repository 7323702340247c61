using com.amazon.foundation.Internal.parser.xml;
using com.amazon.kcp.application;
using com.amazon.kcp.auth.Internal.webservices;
using com.amazon.kcp.library.models;
using com.amazon.kcp.library.models.Internal;
using com.amazon.kcp.store;
using com.amazon.kcp.store.events.models.Internal;
using com.amazon.kcp.util;
using com.amazon.kcp.reader.models.Internal;
using com.amazon.kcp.library;
using com.amazon.system.http.Internal;
using com.amazon.system.http;
using com.amazon.kcp.library.metrics.Internal;
using com.amazon.kcp.library.metrics;
using com.amazon.kcp.reader.models;
using com.amazon.system.drawing;
using com.selvano.reader;
using com.amazon.system.drawing.Internal;
using com.amazon.kcp.auth;
using com.amazon.kcp.library.services;
using com.amazon.foundation.Internal;
using com.amazon.kcp.library.models.Internal.extensions;
using com.amazon.kcp.library.models.Internal.provider;
using com.amazon.kcp.sync.delta.Internal;
using com.amazon.kcp.sync.delta;
using com.amazon.kcp.sync.models;
using com.amazon.kcp.sync.models.Internal;
using com.amazon.kcp.store.models.Internal;
using com.amazon.kcp.store.models.Internal.nodes;
using com.amazon.kcp.sync.metrics.Internal;
using com.amazon.kcp.sync.metrics;
using com.amazon.kcp.auth.webipc;
using com.amazon.kcp.library.util;
using com.amazon.kcp.util.notification.progress;
using com.amazon.kcp.application.events;
using com.amazon.kcp.sqlite.models;
using com.amazon.kcp.library.services.recommendation;
using com.amazon.kcp.promotionalvault.models;
using com.amazon.kcp.search.models;
using com.amazon.kcp.store.models;
using com.amazon.kcp.store.events.services;

namespace com.amazon.kcp.application.Internal {
    /// <summary>
    /// A cover counts as usable only if it exists and both its dimensions are positive; for
    /// example, a 0x300 image is invalid.
    /// </summary>
    public class CoverImageUtils {
        public static bool isCoverValid(Image cover) {
            if (cover == null) {
                return false;
            }
            return cover.getHeight() > 0 && cover.getWidth() > 0;
        }
    }
}
