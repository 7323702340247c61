/*
 * A drawing surface made of a top-to-bottom list of equal raster chunks that grows as content is
 * drawn and shrinks through discardOutside. Drawing calls take book-coordinate rectangles (b
 * prefix). Each call first adds chunks above or below until the rectangle is covered, then replays
 * the operation on each overlapped chunk in that chunk's local coordinates. bTopY is the book Y of
 * the first chunk's top and moves when chunks are added or removed at the front. The
 * screen-coordinate (s prefix) draw and getBuffer copy pixel rows back out of the chunks.
 */
using System;
using com.amazon.foundation.util;   
using com.amazon.foundation.util.Internal;
using com.amazon.system.drawing;
using com.amazon.topaz.Internal;
using com.amazon.topaz.Internal.book;
using com.amazon.topaz.Internal.binxml;
using com.amazon.topaz.Internal.layout;
using com.amazon.topaz.Internal.performance;
using com.selvano.common.log;

namespace com.amazon.topaz.Internal.drawing {
    
    public class RollingCanvas : Canvas {
        public delegate void EventProviderCallback<C, O, R>(C c, O o, R r);
        private interface IRenderOperation {
            void doRenderOperation(Canvas chunk, object data, Rectangle bChunkTarget);
        }
        public class RenderOperation<C, O, R> {
           private EventProviderCallback<C, O, R> callback;

            public RenderOperation(EventProviderCallback<C, O, R> callback) {
                this.callback = callback;
            }

            public void doRenderOperation(C chunk, O data, R bChunkTarget) {
                callback(chunk, data, bChunkTarget);
            }
        }
        /// <summary>
        /// Fixes the type arguments to canvas, payload and book rectangle; the inherited
        /// doRenderOperation matches the private interface's signature, which is how this class
        /// satisfies IRenderOperation.
        /// </summary>
        public class RenderOperationImpl : RenderOperation<Canvas, object, Rectangle>, IRenderOperation {
            public RenderOperationImpl(EventProviderCallback<Canvas, object, Rectangle> callback) : base(callback) {}
        }
        private int bChunkHeight;
        /// <summary>
        /// Book Y of the top edge of chunks[0]; it goes negative when chunks are added above zero.
        /// </summary>
        private int bTopY;
        private IRenderOperation clearRectOperation;
        private bool debug;
        private Dictionary dict;
        private IRenderOperation drawColorOperation;
        private IRenderOperation drawImageOperation;
        private IRenderOperation drawMetadataOperation;
        private IRenderOperation drawWordMetadataOperation;
        private int format;
        private IRenderOperation invertOperation;
        private int sBufferWidth;
        private int sChunkHeight;
        private IRenderOperation shadeOperation;
        /// <summary>
        /// Ordered top to bottom; chunk i covers book Y from bTopY + i*bChunkHeight.
        /// </summary>
        private List chunks = new ArrayList();
        public RollingCanvas(Dictionary dict, int sBufferWidth, int sSuggestedChunkHeight, int format) {            
            drawImageOperation = new RenderOperationImpl((chunk, data, bChunkTarget) => { chunk.draw((IImage)data, bChunkTarget); });
            drawMetadataOperation = new RenderOperationImpl((chunk, data, bChunkTarget) => { chunk.drawMeta((string)data, null, bChunkTarget); });
            drawWordMetadataOperation = new RenderOperationImpl((chunk, data, bChunkTarget) => { chunk.drawMeta((Word)data, bChunkTarget); });
            drawColorOperation = new RenderOperationImpl((chunk, data, bChunkTarget) => { chunk.draw((Color)data, bChunkTarget); });
            shadeOperation = new RenderOperationImpl((chunk, data, bChunkTarget) => {
                                                              Color a = (Color)data;
                                                              // A fully opaque shade colour is replaced by one
                                                              // built from its RGB value ANDed with a fixed mask;
                                                              // any other alpha is drawn as given.
                                                              if (a.getAlpha() == 255) {
                                                                  a = new Color(a.getRGB() & 1442840575);
                                                              }
                                                              chunk.draw(a, bChunkTarget);
                                                         });
            invertOperation = new RenderOperationImpl((chunk, data, bChunkTarget) => { chunk.invert((Color)data, bChunkTarget); });
            clearRectOperation = new RenderOperationImpl((chunk, data, bChunkTarget) => { chunk.clearRect(bChunkTarget); });
            this.dict = dict;
            setChunkSize(sBufferWidth, sSuggestedChunkHeight, format);
        }

        private void addChunkAfter() {
            chunks.add(createChunk());
        }

        private void addChunkBefore() {
            // Inserting at the front shifts every index, so bTopY moves up one chunk to keep the
            // other chunks at the same book positions.
            chunks.add(0, createChunk());
            bTopY -= bChunkHeight;
        }

        /// <summary>
        /// Clears the pixels but keeps the chunks and bTopY.
        /// </summary>
        public void clear() {
            for (int a = 0; a < chunks.size(); a++) {
                ((RasterCanvas)chunks.get(a)).clear();
            }
        }

        public override void clearRect(Rectangle bTarget) {
            performRenderOperationOnChunks(clearRectOperation, null, bTarget);
        }

        private Canvas createChunk() {
            // New chunks copy the current colours and zoom and start cleared, so they match the
            // chunks created earlier.
            RasterCanvas a = new RasterCanvas(dict, sBufferWidth, sChunkHeight, format);
            a.setColor(color);
            a.setBackgroundColor(backgroundColor);
            a.setZoomFactor(getZoomFactor());
            a.clear();
            return a;
        }

        /// <summary>
        /// Acts only when the kept range overlaps the buffer. Front chunks whose bottom is above bY
        /// are dropped, and so are back chunks whose top lies below the range's end. Example: bTopY
        /// 0, height 100, five chunks, keep 250 to 400: two front chunks go, leaving bTopY 200, and
        /// the chunk at 400 stays.
        /// </summary>
        public void discardOutside(int bY, int bHeight) {
            if (bY + bHeight >= bTopY && bTopY + chunks.size() * bChunkHeight >= bY) {
                while (bTopY + bChunkHeight < bY) {
                    removeFirstChunk();
                }
                while (bY + bHeight < bTopY + (chunks.size() - 1) * bChunkHeight) {
                    removeLastChunk();
                }
            }
        }

        public override void draw(Color color, Rectangle bTarget) {
            performRenderOperationOnChunks(drawColorOperation, color, bTarget);
        }

        public override void draw(IImage image, Rectangle bTarget) {
            performRenderOperationOnChunks(drawImageOperation, image, bTarget);
        }

        /// <summary>
        /// Copies screen rows from sSourceY onward into g at sOrigTargetY, one chunk at a time. e
        /// is the source row inside the current chunk, and j is the number of rows taken, cut at
        /// the chunk's end and at the remaining target. Example: chunk height 100, buffer top 0,
        /// source 150, height 120: chunk 1 gives 70 rows, chunk 2 gives 50, then the loop returns.
        /// </summary>
        public void draw(com.amazon.system.drawing.GraphicsExtended g, int sSourceY, int sSourceHeight, int sOrigTargetY) {
            int a = bookToScreen(bTopY);
            int b = findChunkIndexForScreenYCoordinate(sSourceY);
            int c = a + b * sChunkHeight;
            Log.logAssert(a <= sSourceY, "RollingCanvas: Start Y is before our buffer.");
            Log.logAssert(a + sChunkHeight * chunks.size() >= sSourceY + sSourceHeight, "RollingCanvas: End Y is after our buffer");
            int d = c;
            int e = sSourceY - c;
            int h = sOrigTargetY;
            int i = b;
            while (i < chunks.size() && e + sSourceHeight > 0) {
                int j = sSourceHeight;
                if (e < 0) {
                    j += e;
                    e = 0;
                }
                int k = e + j;
                if (k > sChunkHeight) {
                    j -= k - sChunkHeight;
                }
                if (e < 0) {
                    return;
                }
                if (j < 0) {
                    return;
                }
                if (h + j > sOrigTargetY + sSourceHeight) {
                    j = sOrigTargetY + sSourceHeight - h;
                    if (j <= 0) {
                        return;
                    }
                }
                com.amazon.system.drawing.BufferedImageExtended l = ((RasterCanvas)chunks.get(i)).getBuffer().getBufferedImage();
                g.drawImage(l, 0, h, sBufferWidth, j, 0, e);
                h += j;
                i++;
                e -= sChunkHeight;
                d += sChunkHeight;
            }
        }

        public override void drawMeta(Word word, Rectangle bTarget) {
            if (debug) {
                performRenderOperationOnChunks(drawWordMetadataOperation, word, bTarget);
            }
        }

        public override void drawMeta(string type, string text, Rectangle bTarget) {
            if (debug) {
                performRenderOperationOnChunks(drawMetadataOperation, type, bTarget);
            }
        }

        /// <summary>
        /// Each front insertion lowers bTopY, so the first loop ends once the target's top is
        /// inside. With bTopY 0, height 100 and target y -150, it adds two chunks and leaves bTopY
        /// at -200.
        /// </summary>
        private void ensureCapacity(Rectangle bTarget) {
            while (bTarget.y < bTopY) {
                addChunkBefore();
            }
            while (bTopY + chunks.size() * bChunkHeight < bTarget.y + bTarget.height) {
                addChunkAfter();
            }
        }

        private int findChunkIndexForBookYCoordinate(int bY) {
            // Valid after ensureCapacity has made bY >= bTopY, so the division gives a
            // non-negative index; bY 250, bTopY -200 and height 100 give 4.
            return (bY - bTopY) / bChunkHeight;
        }

        private int findChunkIndexForScreenYCoordinate(int sY) {
            int a = bookToScreen(bTopY);
            return (sY - a) / sChunkHeight;
        }

        /// <summary>
        /// Multiplies the common factors found by trial division from 2 up to half the larger
        /// input, dividing both as it goes. For 12 and 18, the factor 2 leaves 6 and 9, then 3
        /// leaves 2 and 3, giving 6.
        /// </summary>
        internal static int findGreatestCommonFactor(int a, int b) {
            int c = 1;
            int d = System.Math.Max(a, b);
            int i = 2;
            while (i <= d / 2) {
                while (a % i == 0 && b % i == 0) {
                    a /= i;
                    b /= i;
                    c *= i;
                }
                i++;
            }
            return c;
        }

        /// <summary>
        /// Rounds down to a multiple of screenDPI/gcd, with at least one such step. Book DPI 300
        /// and screen DPI 96 share 12, so the step is 8 and a suggested 100 becomes 96, which is
        /// exactly 300 units at the 300:96 ratio.
        /// </summary>
        private int getAdjustedChunkHeight(int sChunkHeight) {
            ZoomFactor a = getZoomFactor();
            int b = a.getBookDPI();
            int c = a.getScreenDPI();
            int d = findGreatestCommonFactor(b, c);
            int e = c / d;
            return System.Math.Max(1, sChunkHeight / e) * e;
        }

        public RasterImage getBuffer(int sTopY, int sHeight) {
            // Renders the requested screen range into a fresh image of that height, starting at
            // row 0.
            WritableImage a = new WritableImage(sBufferWidth, sHeight, format);
            a.setColor(color.color);
            a.setBackground(backgroundColor);
            com.amazon.system.drawing.GraphicsExtended b = a.getBufferedImage().createGraphics();
            b.setColor(color.color);
            b.setBackground(backgroundColor.color);
            draw(b, sTopY, sHeight, 0);
            return new RasterImage(a.getBufferedImage());
        }

        public override int getScreenHeight() {
            return chunks.size() * sChunkHeight;
        }

        public override int getScreenWidth() {
            return sBufferWidth;
        }

        public override void invert(Color color, Rectangle bTarget) {
            performRenderOperationOnChunks(invertOperation, color, bTarget);
        }

        /// <summary>
        /// Shifts bTarget.y into the first overlapped chunk's local space, then moves it up one
        /// bChunkHeight per following chunk until RectangleUtils.Y2 is no longer positive. With
        /// bTopY 0, height 100 and target y 150, chunk 1 gets y 50 and the next chunk y -50.
        /// </summary>
        private void performRenderOperationOnChunks(IRenderOperation operation, object data, Rectangle bTarget) {
            // The timer is stopped in finally, so it closes even when a chunk operation throws.
            TopazInstrumentation.OPS.ROLLING_CANVAS_DRAW.startCallStackTimer(0);
            try {
                ensureCapacity(bTarget);
                int a = findChunkIndexForBookYCoordinate(bTarget.y);
                int b = bTopY + a * bChunkHeight;
                bTarget.y -= b;
                int c = a;
                while (c < chunks.size() && RectangleUtils.Y2(bTarget) > 0) {
                    Canvas d = (Canvas)chunks.get(c);
                    operation.doRenderOperation(d, data, bTarget);
                    c++;
                    bTarget.y -= bChunkHeight;
                }
            } finally {
                TopazInstrumentation.OPS.ROLLING_CANVAS_DRAW.stopCallStackTimer();
            }
        }

        private void removeFirstChunk() {
            chunks.remove(0);
            bTopY += bChunkHeight;
        }

        private void removeLastChunk() {
            chunks.remove(chunks.size() - 1);
        }

        private void resetChunks() {
            chunks.clear();
            bTopY = 0;
        }

        public override void setBackgroundColor(Color backgroundColor) {
            base.setBackgroundColor(backgroundColor);
            for (int a = 0; a < chunks.size(); a++) {
                ((Canvas)chunks.get(a)).setBackgroundColor(backgroundColor);
            }
        }

        /// <summary>
        /// Chunks are thrown away only when the width, adjusted height or format changes;
        /// bChunkHeight is recomputed on every call, so a new zoom takes effect even when the
        /// screen height stays the same.
        /// </summary>
        public void setChunkSize(int sBufferWidth, int sSuggestedChunkHeight, int format) {
            int a = getAdjustedChunkHeight(sSuggestedChunkHeight);
            Log.log(Log.DEBUG, "Adjusting chunk height " + sSuggestedChunkHeight + " -> " + a);
            if (sBufferWidth != this.sBufferWidth || a != sChunkHeight || format != this.format) {
                sChunkHeight = a;
                this.sBufferWidth = sBufferWidth;
                this.format = format;
                resetChunks();
            }
            bChunkHeight = screenToBook(sChunkHeight);
        }

        public override void setColor(Color color) {
            base.setColor(color);
            for (int a = 0; a < chunks.size(); a++) {
                ((Canvas)chunks.get(a)).setColor(color);
            }
        }

        /// <summary>
        /// The existing chunks hold pixels at the old zoom, so they are dropped first; the current
        /// screen height is then re-adjusted for the new DPIs.
        /// </summary>
        public override void setZoomFactor(ZoomFactor newZoomFactor) {
            base.setZoomFactor(newZoomFactor);
            resetChunks();
            setChunkSize(sBufferWidth, sChunkHeight, format);
        }

        public override void shade(Color color, Rectangle bTarget) {
            performRenderOperationOnChunks(shadeOperation, color, bTarget);
        }

        /// <summary>
        /// Moves the book origin without touching any pixels, so the existing chunks count as
        /// covering a shifted book range.
        /// </summary>
        public void shiftCoordinates(int bDeltaY) {
            bTopY += bDeltaY;
        }
    }
}
