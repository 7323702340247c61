/*
 * Lays out and draws an inline image inside a text flow. The constructor gets the image record's
 * bytes from the owning book and asks the image factory for an uncached image bounded by a maximum
 * size. It copies the image's width and height onto the element, then derives baseline and descent
 * heights from the alignment style. Drawing first calls loadImage, so pixel data is fetched
 * lazily. Any failure in generation or fetch sets hasLoadingError, which stops drawing. During
 * line layout, redimension regenerates the image to fit the line's metrics, and reposition then
 * shifts it vertically by the same style.
 */
namespace com.selvano.common.library.reader
{
    using System;
    using Exception = System.Exception;
    using OutOfMemoryException = System.OutOfMemoryException;
    using Math = System.Math;
    using Dimension = com.amazon.system.drawing.Dimension;
    using TextProperties = com.selvano.common.parser.TextProperties;
    using Image = com.amazon.system.drawing.Image;
    using ImageFactory = com.amazon.system.drawing.ImageFactory;
    using Graphics = com.amazon.system.drawing.Graphics;
    using ebook = com.selvano.common.library.reader.bookreader.EBook;
    using Log = com.selvano.common.log.Log;
    using LogLevel = com.selvano.common.log.LogLevel;
    using StyleDescriptor = com.selvano.common.parser.styles.StyleDescriptor;

    internal class ImageElement : FlowElement
    {
        private readonly ebook belongingTo;
        /// <summary>
        /// Set when generation or fetch fails and read by draw and loadImage; after construction it
        /// is only ever set to true, never cleared.
        /// </summary>
        private bool hasLoadingError;
        private readonly int imagerecordNumber;
        private Image pImage;
        private readonly ImageFactory pImageFactory;
        private readonly int srcType;
        /// <summary>
        /// Alignment style code. It picks the size bound in redimension, the baseline rule in
        /// updateHeight and the vertical offset in reposition, and getAlignment returns it.
        /// </summary>
        private readonly int style;

        public ImageElement(ImageFactory imageFactory, StyleDescriptor styleDescriptor, 
            ebook currentEBook, int imagerecordNumber, int style, int srcType, Dimension maxDimension, int bookPosition)

        {
            this.pImageFactory = imageFactory;
            this.setStyleDescriptor(styleDescriptor);
            this.belongingTo = currentEBook;
            this.imagerecordNumber = imagerecordNumber;
            this.style = style;
            this.srcType = srcType;
            this.setLastSubElementBookPosition(bookPosition);
            // On failure the width and height are not taken from an image and updateHeight is
            // skipped.
            if (!generateImage(maxDimension))
            {
                this.hasLoadingError = true;
                return;
            }
            this.updateHeight();
            this.hasLoadingError = false;
        }

        public override void draw(Graphics graphics, int offsetX, int offsetY)
        {
            this.loadImage();
            // Failed and zero-sized images are both skipped; the image is placed at the element's
            // own x and y, shifted by the caller's origin.
            if (!this.hasLoadingError && ((this.pImage.getHeight() != 0) && (this.pImage.getWidth() != 0)))
            {
                graphics.drawImage(this.pImage, offsetX + this.getX(), offsetY + this.getY());
            }
        }

        /// <summary>
        /// Returns false and leaves pImage null when the book has no bytes for the record, when the
        /// factory returns null, or when any exception is thrown. On success the element takes the
        /// new image's width and height. Each call replaces the previous image.
        /// </summary>
        private bool generateImage(Dimension maxDimension)
        {
            sbyte[] imageBytes = this.belongingTo.getImageBytes(this.imagerecordNumber);
            if (imageBytes == null)
            {
                this.pImage = null;
                return false;
            }
            try
            {
                this.pImage = this.pImageFactory.getNotCachedImage(imageBytes, maxDimension, this.srcType);
                if (this.pImage == null)
                {
                    Log.log(LogLevel.Error, "Image not generated");
                    return false;
                }
                this.setWidth(this.pImage.getWidth());
                this.setHeight(this.pImage.getHeight());
            }
            catch (OutOfMemoryException e)
            {
                Log.log(LogLevel.Error, "OutOfMemoryError", e);
                this.pImage = null;
                return false;
            }
            catch (Exception exception2)
            {
                Log.log(LogLevel.Error, "Exception", exception2);
                this.pImage = null;
                return false;
            }
            return true;
        }

        public override int getAlignment()
        {
            return this.style;
        }

        public int getImageRecordIndex()
        {
            return this.imagerecordNumber;
        }

        public override bool isImageElement()
        {
            return true;
        }

        internal bool isImageGenerated()
        {
            return this.pImage != null;
        }

        /// <summary>
        /// pImage is dereferenced directly, so this needs isImageGenerated to be true.
        /// </summary>
        public bool isImageSelectable()
        {
            return this.pImage.isSelectable();
        }

        public override bool isSelectable()
        {
            return true;
        }

        /// <summary>
        /// Fetches pixel data at most once. It does nothing after an earlier error, when there is
        /// no image, or when the image is already fetched. A false return from fetch, or running
        /// out of memory during it, marks the element as failed.
        /// </summary>
        public void loadImage()
        {
            if (!this.hasLoadingError && ((this.pImage != null) && !this.pImage.isFetched()))
            {
                try
                {
                    this.hasLoadingError = !this.pImage.fetch();
                }
                catch (OutOfMemoryException)
                {
                    Log.log(LogLevel.Error, "OutOfmemory Exception during creation of image");
                    this.hasLoadingError = true;
                }
            }
        }

        /// <summary>
        /// The current width is kept as the maximum width; only the height bound depends on the
        /// style and the line's metrics.
        /// </summary>
        public void redimension(int currentBaselineHeight, int currentDescentHeight, int currentLineHeight)
        {
            int ascentLimit;
            switch (this.style)
            {
                // These styles may use the full line height.
                case 0x17:
                case 0x1b:
                case 0x1c:
                    this.generateImage(new Dimension(this.getWidth(), currentLineHeight));
                    break;

                case 0x18:
                    // Takes the smaller of two height limits for an image centred on the font's
                    // middle, as updateHeight places it. Example: baseline 20, descent 6, font
                    // baseline position 12, font height 16 gives an ascent limit of (20-12)*2+16 =
                    // 32 and a descent limit of (6+12)*2-16 = 20, so the image may be at most 20
                    // high.
                    ascentLimit = ((currentBaselineHeight - this.getTextProperties().getFont().getBaselinePosition()) << 1) +
                          this.getTextProperties().getFont().getHeight();
                    int height = ((currentDescentHeight + this.getTextProperties().getFont().getBaselinePosition()) << 1) -
                                 this.getTextProperties().getFont().getHeight();
                    int fittedHeight = (ascentLimit > height) ? height : ascentLimit;
                    this.generateImage(new Dimension(this.getWidth(), fittedHeight));
                    break;

                case 0x1d:
                    // Above the baseline this style takes exactly the font's baseline position, so
                    // its height may only add the line's descent to that.
                    this.generateImage(new Dimension(this.getWidth(),
                        this.getTextProperties().getFont().getBaselinePosition() + currentDescentHeight));
                    break;

                default:
                    // Other styles sit wholly above the baseline, because updateHeight makes their
                    // baseline height equal their height, so the line's baseline height bounds
                    // them.
                    this.generateImage(new Dimension(this.getWidth(), currentBaselineHeight));
                    break;
            }
            // A failed regeneration leaves no image and marks the element as failed, so draw skips
            // it.
            if (!this.isImageGenerated())
            {
                this.hasLoadingError = true;
                return;
            }
            this.updateHeight();
            // The condition passed to the log is true when the element's height, baseline height
            // or descent still exceeds the line's value.
            Log.log(LogLevel.Error, ((this.getHeight() > currentLineHeight) || (this.getBaseLineHeight() > currentBaselineHeight)) || (this.getDescentHeight() > currentDescentHeight), "error in the redimension algorithm");
        }

        /// <summary>
        /// Style 0x17 keeps its y, 0x1b is centred in the line height, and 0x1c moves to the bottom
        /// of the line. Every other style is shifted so its baseline meets the line's baseline.
        /// Example: line height 30, image height 10, style 0x1b: y grows by (30-10)&gt;&gt;1 = 10.
        /// </summary>
        public override void reposition(int currentBaselineHeight, int currentDescentHeight, int currentLineHeight)
        {
            int y = this.getY();
            switch (this.style)
            {
                case 0x17:
                    return;

                case 0x1b:
                    this.setY(y + ((currentLineHeight - this.getHeight()) >> 1));
                    return;

                case 0x1c:
                    this.setY(y + (currentLineHeight - this.getHeight()));
                    return;
            }
            this.setY(y + (currentBaselineHeight - this.getBaseLineHeight()));
        }

        /// <summary>
        /// Styles 0x17, 0x1b and 0x1c keep their metrics unchanged because reposition places them
        /// by line height. For 0x18 the image is centred on the font's middle: height 20, font
        /// baseline position 12 and font height 16 give a baseline height of 10+(12-8) = 14 and a
        /// descent of 6. Other styles lie wholly above the baseline with a descent of 0.
        /// </summary>
        private void updateHeight()
        {
            switch (this.style)
            {
                case 0x17:
                case 0x1b:
                case 0x1c:
                    return;

                case 0x18:
                    this.setBaseLineHeight((((this.getHeight() >> 1) + (this.getTextProperties().getFont().getBaselinePosition() - (this.getTextProperties().getFont().getHeight() >> 1)))));
                    this.setDescentHeight((this.getHeight() - this.getBaseLineHeight()));
                    return;

                case 0x1d:
                    this.setBaseLineHeight(this.getTextProperties().getFont().getBaselinePosition());
                    this.setDescentHeight((this.getHeight() - this.getBaseLineHeight()));
                    return;

                default:
                    this.setBaseLineHeight(this.getHeight());
                    this.setDescentHeight((this.getHeight() - this.getBaseLineHeight()));
                    return;
            }
        }
    }
}
