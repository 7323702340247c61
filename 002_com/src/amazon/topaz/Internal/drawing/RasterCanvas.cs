/*
 * Canvas that draws into an off-screen WritableImage buffer. Each drawing call passes its target
 * through drawZoom and then scales it down by getCoordShift into buffer pixels. drawMeta does not
 * paint; it queues debug outlines, which getBuffer paints onto the buffer and then discards.
 * setSize creates the buffer. The draw, clear and query methods check for a missing buffer, but
 * setColor and setBackgroundColor use it directly, so setSize must come first.
 */
namespace com.amazon.topaz.Internal.drawing {
    public class RasterCanvas : Canvas {
        private WritableImage _buffer;
        private bool _debug;
        /// <summary>
        /// Used by drawMeta to fetch a word's alt text.
        /// </summary>
        private com.amazon.topaz.Internal.binxml.Dictionary _dict;
        /// <summary>
        /// Pending MetaTarget outlines, waiting for the next getBuffer call.
        /// </summary>
        private com.amazon.foundation.util.Internal.ArrayList _mdqueue;
        /// <summary>
        /// Maps a debug type string to whether outlines of that type are shown.
        /// </summary>
        private com.amazon.foundation.util.Internal.HashMap _showDebug;
        public RasterCanvas(com.amazon.topaz.Internal.binxml.Dictionary dict) {
            _dict = dict;
            _buffer = null;
            _debug = false;
            _showDebug = new com.amazon.foundation.util.Internal.HashMap();
            _mdqueue = new com.amazon.foundation.util.Internal.ArrayList();
        }
        /// <summary>
        /// Uses buffer format 2 when no format is given.
        /// </summary>
        public RasterCanvas(com.amazon.topaz.Internal.binxml.Dictionary dict, int width, int height) : this(dict, width, height, 2) {
        }
        public RasterCanvas(com.amazon.topaz.Internal.binxml.Dictionary dict, int width, int height, int format) : this(dict) {
            setSize(width, height, format);
        }
        public void clear() {
            if (_buffer != null && _buffer.getBufferedImage() != null) {
                _buffer.clear();
            }
        }
        /// <summary>
        /// Needs an underlying image as well as the buffer, whereas draw, invert and shade only
        /// check that the buffer is not null.
        /// </summary>
        public override void clearRect(com.amazon.system.drawing.Rectangle target) {
            if (_buffer != null && _buffer.getBufferedImage() != null) {
                target = drawZoom(target);
                com.amazon.system.drawing.Rectangle shifted = shiftRect(target);
                _buffer.clearRect(shifted);
            }
        }
        public override void draw(com.amazon.system.drawing.Color color, com.amazon.system.drawing.Rectangle target) {
            if (_buffer != null) {
                target = drawZoom(target);
                com.amazon.system.drawing.Rectangle shifted = shiftRect(target);
                _buffer.fill(shifted, color);
            }
        }
        public override void draw(com.amazon.topaz.Internal.book.IImage image, com.amazon.system.drawing.Rectangle target) {
            if (image != null) {
                target = drawZoom(target);
                // Image drawing passes the coordinate shift on through ScaledRectangle instead of
                // calling shiftRect.
                ScaledRectangle scaled = new ScaledRectangle(target, getCoordShift());
                image.draw(_buffer, scaled, color);
            }
        }
        /// <summary>
        /// If fetching the alt text fails, it stays empty and the outline is still queued.
        /// </summary>
        public override void drawMeta(com.amazon.topaz.Internal.book.Word word, com.amazon.system.drawing.Rectangle target) {
            if (_debug && showDebug(TopazStrings.CANVAS_TYPE_WORD)) {
                string altText = TopazStrings.EMPTY;
                try {
                    altText = word.getAltText(_dict);
                } catch (System.IO.IOException) {
                } catch (com.amazon.topaz.exception.TopazException) {
                }
                drawMeta(TopazStrings.CANVAS_TYPE_WORD, altText, target);
            }
        }
        /// <summary>
        /// The colour comes from a hash of the type string, so each type always gets the same
        /// colour. The multiply-add may wrap around in int arithmetic. For a one-character type "a"
        /// (97) the hash is 12347 * (1 + 97*29) = 34744458, and the red channel is 34744458 &amp;
        /// 127 = 10. Green and blue take the hash divided by 7 and by 19, each kept to 0-127.
        /// </summary>
        public override void drawMeta(string type, string text, com.amazon.system.drawing.Rectangle target) {
            if (_debug && showDebug(type)) {
                target = drawZoom(target);
                int hash = 12347;
                int i;
                for (i = 0; i < type.Length; i++) {
                    hash += hash * type[i] * 29;
                }
                com.amazon.system.drawing.Color metaColor = new com.amazon.system.drawing.Color(hash & 127, hash / 7 & 127, hash / 19 & 127);
                _mdqueue.@add(new RasterCanvas.MetaTarget(metaColor, target));
            }
        }
        /// <summary>
        /// Paints each queued outline on the buffer's graphics in its colour, restores the previous
        /// colour, and empties the queue, so each outline is painted once. Needs a buffer whenever
        /// the queue is not empty.
        /// </summary>
        public WritableImage getBuffer() {
            if (_mdqueue.size() != 0) {
                com.amazon.system.drawing.GraphicsExtended graphics = _buffer.getGraphics();
                int savedColor = graphics.getARGBColor();
                com.amazon.foundation.util.Iterator iterator = _mdqueue.iterator();
                while (iterator.hasNext()) {
                    RasterCanvas.MetaTarget meta = (RasterCanvas.MetaTarget)iterator.next();
                    graphics.setARGBColor(meta.color.getRGB());
                    com.amazon.system.drawing.Rectangle rect = meta.rect;
                    graphics.drawRect(rect.x, rect.y, rect.width, rect.height);
                }
                _mdqueue.clear();
                graphics.setARGBColor(savedColor);
            }
            return _buffer;
        }
        public bool getDebug() {
            return _debug;
        }
        /// <summary>
        /// Both size queries return 0 until a buffer with an image exists.
        /// </summary>
        public override int getScreenHeight() {
            if (_buffer != null && _buffer.getBufferedImage() != null) {
                return _buffer.getHeight();
            }
            return 0;
        }
        public override int getScreenWidth() {
            if (_buffer != null && _buffer.getBufferedImage() != null) {
                return _buffer.getWidth();
            }
            return 0;
        }
        public override void invert(com.amazon.system.drawing.Color color, com.amazon.system.drawing.Rectangle target) {
            if (_buffer != null) {
                target = drawZoom(target);
                com.amazon.system.drawing.Rectangle shifted = shiftRect(target);
                _buffer.Invert(shifted, color);
            }
        }
        public override void setBackgroundColor(com.amazon.system.drawing.Color backgroundColor) {
            base.setBackgroundColor(backgroundColor);
            _buffer.setBackground(this.backgroundColor);
        }
        public override void setColor(com.amazon.system.drawing.Color color) {
            base.setColor(color);
            _buffer.setColor(color.color);
        }
        public void setDebug(bool d) {
            _debug = d;
        }
        public void setSize(com.amazon.system.drawing.Rectangle rect) {
            setSize(rect.width, rect.height);
        }
        /// <summary>
        /// Keeps the current buffer's format; without a buffer it uses format 2.
        /// </summary>
        public void setSize(int width, int height) {
            if (_buffer == null || _buffer.getBufferedImage() == null) {
                setSize(width, height, 2);
                return;
            }
            setSize(width, height, _buffer.getFormat());
        }
        /// <summary>
        /// Calls setSubpixel(6) on every call and raises both sides to at least 5, so (3,100,2)
        /// becomes 5x100. The buffer is replaced only when size or format differ, so repeating the
        /// same size keeps its pixels. A new buffer gets the current colour and background and is
        /// cleared.
        /// </summary>
        public void setSize(int width, int height, int format) {
            setSubpixel(6);
            if (width < 5) {
                width = 5;
            }
            if (height < 5) {
                height = 5;
            }
            if (_buffer == null || _buffer.getBufferedImage() == null || width != _buffer.getWidth() || height != _buffer.getHeight() || format != _buffer.getFormat()) {
                _buffer = new WritableImage(width, height, format);
                _buffer.setColor(color.color);
                _buffer.setBackground(backgroundColor);
                clear();
            }
        }
        public override void shade(com.amazon.system.drawing.Color color, com.amazon.system.drawing.Rectangle target) {
            if (_buffer != null) {
                target = drawZoom(target);
                com.amazon.system.drawing.Rectangle shifted = shiftRect(target);
                _buffer.Blend(shifted, color);
            }
        }
        /// <summary>
        /// Divides each value by 2^shift using an arithmetic shift, then adds 1 to width and height
        /// so that partly covered pixels are included. With a shift of 6, (128,64,100,30) becomes
        /// (2,1,2,1).
        /// </summary>
        private com.amazon.system.drawing.Rectangle shiftRect(com.amazon.system.drawing.Rectangle rect) {
            return new com.amazon.system.drawing.Rectangle(rect.x >> getCoordShift(), rect.y >> getCoordShift(), (rect.width >> getCoordShift()) + 1, (rect.height >> getCoordShift()) + 1);
        }
        /// <summary>
        /// An unseen type is recorded as true and shown. A type is hidden only when the map already
        /// holds false for it.
        /// </summary>
        public bool showDebug(string type) {
            object value = _showDebug.@get(type);
            if (value == null) {
                _showDebug.put(type, true);
                return true;
            }
            return (bool)value;
        }
        private class MetaTarget {
            public com.amazon.system.drawing.Color color;
            public com.amazon.system.drawing.Rectangle rect;
            public MetaTarget(com.amazon.system.drawing.Color c, com.amazon.system.drawing.Rectangle r) {
                color = c;
                rect = r;
            }
        }
    }
}
