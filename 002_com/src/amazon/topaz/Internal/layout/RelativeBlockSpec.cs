/*
 * Places a container as a fixed-size box inside its parent block and keeps the result as the dest
 * rectangle, from which every geometry accessor reads. Under a reflow parent, the container's own
 * bounds are fitted to the screen height and the parent's margins, then aligned by float side.
 * Under another relative block, they are mapped from the parent container's bounds into the
 * parent's dest. createChild always nests another RelativeBlockSpec, and isCompatible compares
 * every computed field before the base checks.
 */
namespace com.amazon.topaz.Internal.layout {
    internal sealed class RelativeBlockSpec : BlockSpec {
        private readonly int bottomMargin;
        private readonly com.amazon.system.drawing.Rectangle dest;
        private readonly int display;
        private readonly BlockSpec parent;
        public readonly RelativeStyles relative;
        private readonly int topMargin;

        /// <summary>
        /// parent must be a ReflowBlockSpec or a RelativeBlockSpec; any other type makes the cast
        /// throw InvalidCastException.
        /// </summary>
        internal RelativeBlockSpec(com.amazon.topaz.Internal.book.Container what, com.amazon.topaz.styles.Style rawStyle, BlockSpec parent, bool popupMode, int screenHeight) : base(what, new CommonStyles(rawStyle, parent.common)) {
            this.parent = parent;
            RelativeStyles parentRelative;
            if (parent is ReflowBlockSpec) {
                parentRelative = ((ReflowBlockSpec)parent).relative;
            } else {
                parentRelative = ((RelativeBlockSpec)parent).relative;
            }

            this.relative = new RelativeStyles(rawStyle, parentRelative, parent is RelativeBlockSpec);
            this.display = this.common.getDisplay(popupMode, true);
            // Margins are computed against the parent's width, and they narrow the span between
            // left and right.
            com.amazon.system.drawing.Rectangle margin = this.common.getMargin(parent.getWidth());
            int left = parent.getLeft() + margin.x;
            int right = parent.getRight() - com.amazon.topaz.Internal.drawing.RectangleUtils.X2(margin);
            com.amazon.system.drawing.Rectangle bounds = what.GetBounds();
            com.amazon.system.drawing.Rectangle box;
            if (parent is RelativeBlockSpec) {
                RelativeBlockSpec relativeParent = (RelativeBlockSpec)parent;
                // When the parent packs, its dest is first widened to the parent container's pack
                // width if narrower, scaling the height by the same ratio; a 100 by 50 dest with
                // pack width 200 becomes 200 by 100. The bounds are repositioned in that packed
                // box, then remapped to the real dest.
                if (relativeParent.relative.pack == 1) {
                    com.amazon.system.drawing.Rectangle packed = new com.amazon.system.drawing.Rectangle(relativeParent.dest);
                    int packWidth = parent.what.GetPackWidth();
                    if (packed.width < packWidth) {
                        packed.height = packed.height * packWidth / packed.width;
                        packed.width = packWidth;
                    }

                    box = com.amazon.topaz.Internal.drawing.RectangleUtils.remap(com.amazon.topaz.Internal.drawing.RectangleUtils.reposition(bounds, parent.what.GetBounds(), packed), packed, relativeParent.dest);
                } else {
                    box = com.amazon.topaz.Internal.drawing.RectangleUtils.remap(bounds, parent.what.GetBounds(), relativeParent.dest);
                }
            } else {
                // A top-level relative block starts from the container's bounds at the left edge,
                // with y set to 0.
                box = new com.amazon.system.drawing.Rectangle(bounds);
                box.x = left;
                box.y = 0;
                // A screen height of 0 turns off the height fit. Example: 600 by 1200 on an 800
                // screen becomes 400 by 800, and a margin.y of 50 shrinks it again to 375 by 750.
                // Integer division truncates.
                if (screenHeight != 0) {
                    if (box.height > screenHeight) {
                        box.width = box.width * screenHeight / box.height;
                        box.height = screenHeight;
                    }

                    if (box.height + margin.y > screenHeight) {
                        int availableHeight = screenHeight - margin.y;
                        box.width = box.width * availableHeight / box.height;
                        box.height = availableHeight;
                    }
                }

                // A box wider than the span has its width clamped, and when pack is 0 the height
                // keeps the aspect ratio; 500 by 200 in a 300 span gives 300 by 120. Only a box
                // that fits is aligned.
                if (box.width > right - left) {
                    if (this.relative.pack == 0) {
                        box.height = box.height * (right - left) / box.width;
                    }

                    box.width = right - left;
                } else if (this.relative.floatside != 1) {
                    if (this.relative.floatside == 2) {
                        box.x = right - box.width;
                    } else {
                        box.x = this.common.computeHorizontalPosition(left, right - com.amazon.topaz.Internal.drawing.RectangleUtils.X2(box));
                    }
                }
            }

            // Nested relative blocks get no top margin of their own, while the bottom margin
            // applies in both cases.
            if (parent is RelativeBlockSpec) {
                this.topMargin = 0;
            } else {
                this.topMargin = margin.y;
            }

            this.bottomMargin = com.amazon.topaz.Internal.drawing.RectangleUtils.Y2(margin);
            this.dest = box;
        }

        /// <summary>
        /// Always nests another relative block with this one as parent; allowJustify is not used.
        /// </summary>
        internal override BlockSpec createChild(com.amazon.topaz.Internal.book.Container c, com.amazon.topaz.styles.Style baseStyle, bool popupMode, bool allowJustify, int screenHeight) {
            return new RelativeBlockSpec(c, baseStyle, this, popupMode, screenHeight);
        }

        public override int getBottomMargin() {
            return this.bottomMargin;
        }

        /// <summary>
        /// Returns a new Rectangle built from dest, so callers can change it without moving this
        /// block.
        /// </summary>
        internal com.amazon.system.drawing.Rectangle getBoundingBox() {
            return new com.amazon.system.drawing.Rectangle(this.dest);
        }

        public override int getDisplay() {
            return this.display;
        }

        internal int getHeight() {
            return this.dest.height;
        }

        public override int getLeft() {
            return this.dest.x;
        }

        public override int getRight() {
            return com.amazon.topaz.Internal.drawing.RectangleUtils.X2(this.dest);
        }

        public override int getTopMargin() {
            return this.topMargin;
        }

        public override int getWidth() {
            return this.dest.width;
        }

        /// <summary>
        /// Checks block type, relative styles, display, margins and dest rectangle in that order,
        /// then the base checks. The first mismatch is logged and returns false.
        /// </summary>
        internal override bool isCompatible(BlockSpec blockSpec) {
            if (!(blockSpec is RelativeBlockSpec)) {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "TOPAZ BLOCK SPEC COMPATIBILITY: Block type mismatch.");
                return false;
            } else {
                RelativeBlockSpec other = (RelativeBlockSpec)blockSpec;
                if (!this.relative.isCompatible(other.relative)) {
                    com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "TOPAZ BLOCK SPEC COMPATIBILITY: Relative style mismatch.");
                    return false;
                } else {
                    if (this.display != other.display) {
                        com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "TOPAZ BLOCK SPEC COMPATIBILITY: Display mismatch.");
                        return false;
                    } else {
                        if (this.topMargin != other.topMargin) {
                            com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "TOPAZ BLOCK SPEC COMPATIBILITY: Top margin mismatch.");
                            return false;
                        } else {
                            if (this.bottomMargin != other.bottomMargin) {
                                com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "TOPAZ BLOCK SPEC COMPATIBILITY: Bottom margin mismatch.");
                                return false;
                            } else {
                                if (!com.amazon.topaz.Internal.drawing.RectangleUtils.Equals(this.dest, other.dest)) {
                                    com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "TOPAZ BLOCK SPEC COMPATIBILITY: Dest rect mismatch.");
                                    return false;
                                } else {
                                    return base.isCompatible(other);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a rectangle from this container's bounds into dest, the same mapping nested
        /// children use.
        /// </summary>
        internal com.amazon.system.drawing.Rectangle remap(com.amazon.system.drawing.Rectangle bounds) {
            return com.amazon.topaz.Internal.drawing.RectangleUtils.remap(bounds, this.what.GetBounds(), this.dest);
        }

        /// <summary>
        /// True only for a block placed directly under a reflow parent with floatside 0.
        /// </summary>
        public override bool shouldAddLine() {
            return (!(this.parent is RelativeBlockSpec)) && this.relative.floatside == 0;
        }
    }
}
