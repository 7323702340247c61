/*
 * Keeps a reading position in a TPZBook and renders it through a main View, an optional popup View
 * stacked on top of it, or a fullscreen image of one container that takes precedence over both.
 * The views are built lazily by initializeViews, and every caller reaches them through getMainView
 * or getTopView. Each navigation call first leaves fullscreen if it is showing; for the line and
 * page steps, that alone is the whole step. Otherwise the call acts on the top view, and if the
 * popup has nowhere to go it closes the popup and retries on the main view. Settings that affect
 * rendering rebuild the Session or style sheet and then call clearCache, which saves each view's
 * location so the views can be recreated at the same place. pushLocation and goBack use a stack of
 * anchors.
 */
namespace com.amazon.topaz
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Runtime.CompilerServices;
   using com.amazon.foundation;
   using com.amazon.foundation.Internal;
   using com.amazon.foundation.util;
   using com.amazon.foundation.util.Internal;
   using com.amazon.system.drawing;
   using com.amazon.topaz.Internal;
   using com.amazon.topaz.Internal.book;
   using com.amazon.topaz.Internal.drawing;
   using com.amazon.topaz.Internal.layout;
   using com.amazon.topaz.styles;
   using com.selvano.common.log;

   public class Viewer
   {
      readonly TPZBook book_;
      /// <summary>
      /// Anchors saved by pushLocation; popLocation removes the most recently added one, so the
      /// list acts as a last-in, first-out stack.
      /// </summary>
      LinkedList navStack_;
      View mainView;
      /// <summary>
      /// Set by clearCache when the main view is dropped; initializeViews rebuilds the view at this
      /// location and then sets this back to null.
      /// </summary>
      View.Location mainViewLocation;
      /// <summary>
      /// Pixel format passed to the renderer, the screen buffers and the fullscreen image; the
      /// single-argument constructor uses 1.
      /// </summary>
      int fmt_;
      int zoom_;            // The zoom value, measured in % (i.e. 100 for 100% == Normal zoom)
      int marginL_;
      int marginR_;
      /// <summary>
      /// Built lazily by initializeViews; setStyleSheet and setFormat set it to null so it is
      /// rebuilt with the new sheet or format.
      /// </summary>
      Renderer renderer;
      Session session_;     // Tracks attributes that affect rendering
      StyleSheet styleSheet_;
      /// <summary>
      /// Containers shown in the popup, kept so initializeViews can rebuild the popup after
      /// clearCache; removePopupView clears them.
      /// </summary>
      List popupItems;
      /// <summary>
      /// Zoom used for popups; 0 means popups use zoom_ instead (see calculatePopupZoom).
      /// </summary>
      int noteZoom_;
      View popupView;
      View.Location popupViewLocation;

      /// <summary>
      /// Shared by all viewers; setImageFactory must be called before createScreenBuffer, which
      /// dereferences it.
      /// </summary>
      static ImageFactoryExtended imageFactory;

      const int POPUP_MARGIN = 10;

      Rectangle win_;

      /// <summary>
      /// Non-null only in fullscreen mode; while set, render draws this image, getLines returns
      /// fsLines_, and navigation calls only close it.
      /// </summary>
      WritableImage fullscreen_;
      /// <summary>
      /// Holds the single Line that fullScreen builds over the fullscreen image.
      /// </summary>
      List fsLines_;

      // ************************ Constructors **************************
      public Viewer(TPZBook b)
         : this(b, 1)
      {
      }

      /// <summary>
      /// A null book throws immediately. Zoom starts at 100, the margins at 0 and the style sheet
      /// empty; win_ stays 0 by 0 until resize gives it a size.
      /// </summary>
      public Viewer(TPZBook b, int format)
      {
         if (b == null)
         {
            throw new NullReferenceException();
         }

         win_ = new Rectangle();
         navStack_ = new com.amazon.foundation.util.Internal.LinkedList();
         styleSheet_ = StyleSheet.EMPTY;
         session_ = new Session.Builder().build();
         fsLines_ = new com.amazon.foundation.util.Internal.ArrayList();

         book_ = b;
         fmt_ = format;
         zoom_ = 100;
         marginL_ = 0;
         marginR_ = 0;
      }

      /// <summary>
      /// Only one popup may exist at a time. initializeViews runs first, so a popup that clearCache
      /// dropped but popupItems can still rebuild is restored and counts as present, and adding
      /// another one then throws.
      /// </summary>
      private void addPopupView(View popup)
      {
         initializeViews();
         if (popupView != null)
         {
            throw new com.amazon.foundation.util.Internal.IllegalStateException();
         }
         popupView = popup;
      }

      private int calculatePopupZoom()
      {
         // If there is not a notezoom, then use the zoom value
         if (noteZoom_ == 0)
         {
            return zoom_;
         }

         return noteZoom_;
      }

      /// <summary>
      /// Drops both views but records their locations; the renderer is kept. The next call that
      /// reaches initializeViews rebuilds the views with the current settings at the saved places.
      /// </summary>
      public void clearCache()
      {
         if (mainView != null)
         {
            mainViewLocation = mainView.createLocation();
            mainView = null;
         }
         if (popupView != null)
         {
            popupViewLocation = popupView.createLocation();
            popupView = null;
         }
      }

      private void closeFullscreen()
      {
         if (fullscreen_ != null)
         {
            fullscreen_ = null;
         }
      }

      /// <summary>
      /// removePopupView also clears popupItems and the saved popup location, so a closed popup is
      /// not rebuilt by initializeViews.
      /// </summary>
      private void closePopup()
      {
         while (hasPopupView())
         {
            removePopupView();
         }
      }

      /// <summary>
      /// The buffer matches the window size and is filled with the session's background color
      /// before it is returned.
      /// </summary>
      public BufferedImageExtended createScreenBuffer()
      {
         BufferedImageExtended buffer = imageFactory.getBufferedImage(win_.width, win_.height, fmt_);
         GraphicsExtended g = buffer.createGraphics();
         g.setBackground(session_.backgroundColor.getRGB());
         g.clearRect(0, 0, win_.width, win_.height); // Clear to the current background color
         return buffer;
      }

      public void fullScreen(Container c)
      {
         fullScreen(c, false);
      }

      /// <summary>
      /// Scales the container to fit the window less a 4-pixel border on each side, optionally
      /// rotated 90 degrees, and centers it. Example: window 600x800, container 800x600, rotation
      /// allowed: it rotates, area is 792x592, stretch 792x594 is too tall so it becomes 789x592,
      /// place becomes 592x789 at (4, 5). Both container dimensions must be nonzero because they
      /// are divisors.
      /// </summary>
      public void fullScreen(Container c, bool allowRotate)
      {
         Rectangle area;
         Rectangle size = c.GetBounds();

         // Do we want to rotate?  Yes if we allow and the container will fit better if turned.
         bool rotate = allowRotate && ((win_.width > win_.height && size.width < size.height) ||
                             (win_.width < win_.height && size.width > size.height));

         // Rotation pays off when the window and the container differ in orientation; the area
         // then swaps the window's width and height.
         if( rotate ) {
            area = new Rectangle(0, 0, win_.height - 8, win_.width - 8);
         }
         else {
            area = new Rectangle(0, 0, win_.width - 8, win_.height - 8);
         }

         // Try to expand whichever dimension is smaller
         Rectangle stretch = new Rectangle(0, 0, area.width, area.width * size.height / size.width);
         // Stretch first uses the full area width and scales the height by the container's aspect
         // ratio; if that overflows, it uses the full height instead. Integer division truncates.
         if (stretch.height > area.height)
         {
            stretch = new Rectangle(0, 0, area.height * size.width / size.height, area.height);
         }

         // Now draw the image in a fake canvas
         RasterCanvas fake = new RasterCanvas(book_.dict, stretch.width, stretch.height, fmt_);
         fake.setColor(session_.textColor);
         fake.setBackgroundColor(session_.backgroundColor);
         fake.clear();
         // The container is drawn off-screen at the stretched size in session colors; screenToBook
         // maps the canvas rectangle into book coordinates.
         c.draw(fake, fake.screenToBook(stretch));

         Rectangle place = new Rectangle(stretch);
         // The canvas is drawn rotated, so its target rectangle takes swapped dimensions before
         // being centered in the window.
         if (rotate)
         {
            int temp = place.width;
            place.width = place.height;
            place.height = temp;
         }
         place.x = (win_.width - place.width) / 2;
         place.y = (win_.height - place.height) / 2;

         // Now draw the fake in the real buffer
         fullscreen_ = new WritableImage(win_.width, win_.height, fmt_);
         fullscreen_.setBackground(session_.backgroundColor);
         fullscreen_.setColor(session_.textColor.color);
         if (rotate)
         {
            fake.getBuffer().rotateCopy().draw(fullscreen_, new ScaledRectangle(place, 0));
         }
         else
         {
            fake.getBuffer().draw(fullscreen_, new ScaledRectangle(place, 0));
         }

         // The lines this contains
         fsLines_.clear();
         // The only line in fullscreen spans the container's first to last ID and carries a
         // go-back action.
         List actions = new com.amazon.foundation.util.Internal.ArrayList();
         actions.add(new GoBackCallback());
         Line l = new Line(c.firstID(), c.lastID(), place, null, false, actions);
         fsLines_.add(l);
      }

      public Color getBackgroundColor()
      {
         return session_.backgroundColor;
      }

      public TPZBook getBook()
      {
         return book_;
      }

      public int getHeight()
      {
         return win_.height;
      }

      public static ImageFactoryExtended getImageFactory()
      {
         return imageFactory;
      }

      /// <summary>
      /// Synchronized on the instance. In fullscreen it returns the stored fsLines_ list itself
      /// rather than lines from the top view.
      /// </summary>
      [MethodImpl(MethodImplOptions.Synchronized)]
      public List getLines(ICancelRequester cancelRequester)
      {
         if (fullscreen_ != null)
         {
            return fsLines_;
         }

         return getTopView().getLines(cancelRequester);
      }

      private View getMainView()
      {
         initializeViews();
         return mainView;
      }

      public String getPageID()
      {
         return book_.getPageID(getPageNum());
      }

      /// <summary>
      /// Always read from the main view, even while a popup is showing.
      /// </summary>
      public int getPageNum()
      {
         return getMainView().getPageNum();
      }

      public Session getSession()
      {
         return session_;
      }

      public int getStartID()
      {
         return getMainView().getLocation();
      }

      public Color getTextColor()
      {
         return session_.textColor;
      }

      private View getTopView()
      {
         // A popup, once present, hides the main view for rendering and navigation.
         initializeViews();
         if (popupView != null)
         {
            return popupView;
         }
         return mainView;
      }

      public BufferedImageExtended getWholeBufferBufferedImage()
      {
         return getTopView().getWholeBuffer();
      }

      public int getWidth()
      {
         return win_.width;
      }

      /// <summary>
      /// With a popup open this returns noteZoom_ as stored, which stays 0 until setZoom is called
      /// during a popup; calculatePopupZoom falls back to zoom_ in that case.
      /// </summary>
      public int getZoom()
      {
         if (hasPopupView())
         {
            return noteZoom_;
         }
         return zoom_;
      }

      /// <summary>
      /// Leaving fullscreen uses up the whole back step. Otherwise the popup is closed, and the
      /// result is false only when no anchor was saved.
      /// </summary>
      public bool goBack()
      {
         if (fullscreen_ != null)
         {
            closeFullscreen();
            return true;
         }
         closePopup();
         return popLocation();
      }

      /// <summary>
      /// The metadata value is a page ID string, resolved to a page number by setPage(String).
      /// </summary>
      public void goToStartReadingLocation()
      {
         setPage(book_.getMetadata(TopazStrings.METADATA_FIRSTTEXTPAGE));
      }

      public void goToTableOfContents()
      {
         setPage(book_.getMetadata(TopazStrings.METADATA_FIRSTTOCPAGE));
      }

      private bool hasPopupView()
      {
         return !(popupView == null);
      }

      /// <summary>
      /// Creates the renderer, the main view and the popup view only when each is missing. A
      /// location saved by clearCache is used once and then cleared; otherwise the main view starts
      /// at 0, 0 and the popup at its first container.
      /// </summary>
      private void initializeViews()
      {
         if (renderer == null)
         {
            renderer = new Renderer(book_, styleSheet_, fmt_);
         }
         if (mainView == null)
         {
            RenderContext context = renderer.CreateRenderContext(session_, zoom_, marginL_, marginR_);
            if (mainViewLocation == null)
            {
               mainView = context.createView(0, 0, 0, 0, true);
            }
            else
            {
               mainView = context.createView(0, 0, mainViewLocation.pageNum, mainViewLocation.location, false);
               mainViewLocation = null;
            }
         }

         // The popup is rebuilt from popupItems after clearCache. showPopup records popupItems once
         // the popup is added, so only a popup that has items recorded is rebuilt here.
         if (popupView == null && popupItems != null)
         {
            // The popup is inset by POPUP_MARGIN on every side and uses noteZoom_, or zoom_ when
            // noteZoom_ is 0.
            RenderContext context = renderer.CreatePopupRenderContext(popupItems, session_, calculatePopupZoom(), POPUP_MARGIN, POPUP_MARGIN);
            if (popupViewLocation == null)
            {
               Container firstContainer = (Container)popupItems.get(0);
               popupView = context.createView(POPUP_MARGIN, POPUP_MARGIN, firstContainer.pageNum(), firstContainer.firstID(), true);
            }
            else
            {
               popupView = context.createView(POPUP_MARGIN, POPUP_MARGIN, popupViewLocation.pageNum, popupViewLocation.location, false);
               popupViewLocation = null;
            }
         }
      }

      private bool isBooknoteContinued()
      {
         if (!hasPopupView())
         {
            return false;
         }
         // True when the open popup still has a further page; a negative location means there is
         // none.
         return getTopView().nextPageLocation(new SimpleCanceler()) >= 0;
      }

      private bool isFullscreen()
      {
         return !(fullscreen_ == null);
      }

      public bool isLocationStackEmpty()
      {
         return navStack_.isEmpty();
      }

      /// <summary>
      /// Returns true if it moved or left fullscreen, and false when neither the popup nor the main
      /// view has a next line. In the second case the popup is already closed.
      /// </summary>
      public bool nextLine(ICancelRequester cancelRequester)
      {
         // Return from fullscreen mode, if necessary.
         if (fullscreen_ != null)
         {
            closeFullscreen();
            return true;
         }

         View topView = getTopView();
         int loc = topView.nextLineLocation(cancelRequester);
         // If there is no where to go to on the current screen, and there is a note screen on top then the note screen is closed and we try to go the next line
         // again.
         if (loc < 0 && hasPopupView())
         {
            removePopupView();
            topView = getTopView();
            loc = topView.nextLineLocation(cancelRequester);
         }

         if (loc < 0)
         {
            return false;
         }

         topView.setLocation(-1, loc, true);
         return true;
      }

      /// <summary>
      /// Same retry pattern as nextLine but by page: a popup with no next page is closed, and the
      /// main view is tried.
      /// </summary>
      public bool nextPage(ICancelRequester cancelRequester)
      {
         // Return from fullscreen mode, if requested.
         if (fullscreen_ != null)
         {
            closeFullscreen();
            return true;
         }

         View topView = getTopView();
         int loc = topView.nextPageLocation(cancelRequester);
         // If we fail to find a page location on this screen and there is a note screen open, then close the note screen
         // and try to navigate again.
         if (loc < 0 && hasPopupView())
         {
            removePopupView();
            topView = getTopView();
            loc = topView.nextPageLocation(cancelRequester);
         }

         if (loc < 0)
         {
            return false;
         }

         topView.setLocation(-1, loc, true);
         return true;
      }

      /// <summary>
      /// closePopup runs before getTopView so the saved anchor is applied to the main view, where
      /// pushLocation recorded it.
      /// </summary>
      private bool popLocation()
      {
         if (navStack_.isEmpty())
         {
            return false;
         }
         Anchor a = (Anchor)navStack_.removeLast();
         closePopup();
         getTopView().setLocation(a.page, a.id, false);
         return true;
      }

      /// <summary>
      /// Fullscreen needs no preparation, so it reports success without rendering.
      /// </summary>
      public bool prepareScreens(ICancelRequester cancelRequester)
      {
         if (fullscreen_ != null)
         {
            return true;
         }
         else
         {
            return getTopView().prerender(cancelRequester);
         }
      }

      /// <summary>
      /// Mirrors nextLine in the backward direction, closing a popup that has no previous line.
      /// </summary>
      public bool prevLine(ICancelRequester cancelRequester)
      {
         // Return from fullscreen mode if necessary
         if (fullscreen_ != null)
         {
            closeFullscreen();
            return true;
         }

         View topView = getTopView();
         int loc = topView.prevLineLocation(cancelRequester);
         // If there is no where to go on the current screen, and there is a note screen on top then the popup is closed and we try to go to the prev line again.
         if (loc < 0 && hasPopupView())
         {
            removePopupView();
            topView = getTopView();
            loc = topView.prevLineLocation(cancelRequester);
         }

         if (loc < 0)
         {
            return false;
         }

          topView.setLocation(-1, loc, true);
          return true;
      }

      /// <summary>
      /// Mirrors nextPage in the backward direction.
      /// </summary>
      public bool prevPage(ICancelRequester cancelRequester)
      {
         // Return from fullscreen mode, if requested.
         if (fullscreen_ != null)
         {
            closeFullscreen();
            return true;
         }

         View topView = getTopView();
         int loc = topView.prevPageLocation(cancelRequester);
         // If we fail to find a page location on this screen and there is a note screen open, then close the note screen
         // and try to navigate again.
         if (loc < 0 && hasPopupView())
         {
            removePopupView();
            topView = getTopView();
            loc = topView.prevPageLocation(cancelRequester);
         }

         if (loc < 0)
         {
            return false;
         }

         topView.setLocation(-1, loc, true);
         return true;
      }

      /// <summary>
      /// Records the main view's page and location, never the popup's, so goBack returns to the
      /// underlying text.
      /// </summary>
      public void pushLocation()
      {
         View.Location loc = getMainView().createLocation();
         navStack_.add(new Anchor(loc.pageNum, loc.location));
      }

      /// <summary>
      /// Clearing all three fields makes the popup gone for good; clearing only popupView, as
      /// clearCache does, lets initializeViews rebuild it.
      /// </summary>
      private void removePopupView()
      {
         if (hasPopupView())
         {
            popupView = null;
            popupItems = null;
            popupViewLocation = null;
         }
      }

      /// <summary>
      /// Fullscreen draws the stored image over the whole window; otherwise the top view renders,
      /// and the result comes from it.
      /// </summary>
      public bool render(GraphicsExtended g, ICancelRequester cancelRequester)
      {
         if (fullscreen_ != null)
         {
            g.drawImage(fullscreen_.getBufferedImage(), 0, 0, win_.width, win_.height, 0, 0);
            return true;
         }
         return getTopView().render(g, false, cancelRequester);
      }

      /// <summary>
      /// Nothing happens when the size is unchanged. Otherwise the session is rebuilt with the new
      /// screen size and the views are recreated at their saved locations.
      /// </summary>
      public void resize(int w, int h)
      {
         if ((w != win_.width) || (h != win_.height))
         {
            win_.width = w;
            win_.height = h;

            Session.Builder builder = new Session.Builder(session_);
            builder.setScreenSize(w, h);
            session_ = builder.build();
            clearCache();
         }
      }

      /// <summary>
      /// Views are rebuilt only if either color differs from the session's current one.
      /// </summary>
      public void setColors(Color textColor, Color backgroundColor)
      {
         if (!textColor.Equals(session_.textColor) || !backgroundColor.Equals(session_.backgroundColor))
         {
            Session.Builder builder = new Session.Builder(session_);
            builder.setTextColor(textColor);
            builder.setBackgroundColor(backgroundColor);
            session_ = builder.build();
            clearCache();
         }
      }

      /// <summary>
      /// A new format needs a new renderer, because the renderer is built with fmt_.
      /// </summary>
      private void setFormat(int format)
      {
         if (format != fmt_)
         {
            clearCache();
            renderer = null;
         }
         fmt_ = format;
      }

      public static void setImageFactory(ImageFactoryExtended tpzImageFactory)
      {
         imageFactory = tpzImageFactory;
      }

      public void setMargins(int left, int right)
      {
         if ((marginL_ != left) || (marginR_ != right))
         {
            marginL_ = left;
            marginR_ = right;
            clearCache();
         }
      }

      public void setPage(int num)
      {
         setPos(new Anchor(num, 0));
      }

      public void setPage(String id)
      {
         setPage(book_.getPageNum(id));
      }

      /// <summary>
      /// On the last page the requested ID is replaced by the page's first ID.
      /// </summary>
      public void setPageAndPosition(int page, int id)
      {
         // Tune page number if we're at the end
         if (page == book_.lastPage())
         {
            id = book_.getPage(page).firstID();
         }
         setPos(new Anchor(page, id));
      }

      /// <summary>
      /// Closes fullscreen and any popup, then clamps the page into 1 to lastPage and replaces ID 0
      /// with the page's first ID. Example: (0, 0) becomes (1, firstID(1)), and a page past the end
      /// becomes lastPage.
      /// </summary>
      private void setPos(Anchor pos)
      {
         if (fullscreen_ != null)
         {
            closeFullscreen();
         }

         closePopup();

         if (pos.page < 1)
         {
            Log.log(Log.LOG_WARN, "TOPAZ SETPOS: Page " + pos.page + " mapped to 1.");
            pos = new Anchor(1, pos.id);
         }

         if (pos.page > book_.lastPage())
         {
            Log.log(Log.LOG_WARN, "TOPAZ SETPOS: Page " + pos.page + " mapped to last in book.");
            pos = new Anchor(book_.lastPage(), pos.id);
         }

         // Zero is an invalid ID, so go to the first ID on the page instead.
         if (pos.id == 0)
         {
            pos = new Anchor(pos.page, book_.firstID(pos.page));
            Log.log(Log.LOG_INFO, "TOPAZ SETPOS: " + pos.page + ":0 -> " + pos.page + ":" + pos.id);
         }

         getTopView().setLocation(pos.page, pos.id, true);
      }

      public void setShowMarkers(bool b)
      {
         if (b != session_.showMarkers)
         {
            Session.Builder builder = new Session.Builder(session_);
            builder.setShowMarkers(b);
            session_ = builder.build();
            clearCache();
         }
      }

      public void setStartID(int id)
      {
         // The page found for the ID is capped at the book's last page before positioning.
         int newPage = System.Math.Min(book_.lastPage(), book_.pageForID(id));
         setPageAndPosition(newPage, id);
      }

      public void setStyleSheet(StyleSheet ss)
      {
         setStyleSheet(ss, false);
      }

      /// <summary>
      /// The two branches differ only in which sheet's rules are added last: with overrideBook
      /// false the caller's sheet comes first and the book's rules are added after it. If addRules
      /// throws, the finally block still installs the partly built sheet and resets views, and the
      /// exception skips setPage.
      /// </summary>
      private void setStyleSheet(StyleSheet ss, bool overrideBook)
      {
         StyleSheet.Builder builder = null;
         try
         {
            if (overrideBook)
            {
               builder = new StyleSheet.Builder(book_.getStyleSheet());
               builder.addRules(ss);
            }
            else
            {
               builder = new StyleSheet.Builder(ss);
               builder.addRules(book_.getStyleSheet());
            }
         }
         finally
         {
            if (builder != null)
            {
               styleSheet_ = builder.build();

               closePopup();
               clearCache();
               renderer = null;
            }
         }
         // Setting the style sheet resets the scale factors so when this happens we need to clear our position memory and go to a fresh start
         setPage(getPageNum());
      }

      public void setUnderlineLinks(bool b)
      {
         if (b != session_.underlineLinks)
         {
            Session.Builder builder = new Session.Builder(session_);
            builder.setUnderlineLinks(b);
            session_ = builder.build();
            clearCache();
         }
      }

      public void setZoom(int z)
      {
         // Ignored in fullscreen. With a popup open, the value goes into noteZoom_ unclamped.
         // Otherwise an unchanged value returns early, and a new one is held to at least
         // POPUP_MARGIN, so 5 becomes 10.
         if (fullscreen_ == null) // fullscreen covers everything
         {
            if (hasPopupView())
            {
               noteZoom_ = z;   // If we have booknotes, set the notezoom instead
            }
            else
            {
               if (z == zoom_)
               {
                  return;
               }
               zoom_ = System.Math.Max(POPUP_MARGIN, z);
            }
            clearCache();
         }
      }

      /// <summary>
      /// Builds a trial popup over the items and keeps it only if it yields lines; an empty
      /// collection adds nothing. The renderer must already exist from an earlier initializeViews,
      /// and an existing popup makes addPopupView throw. The return value is false when
      /// cancellation was requested.
      /// </summary>
      public bool showPopup(Collection items, ICancelRequester cancelRequester)
      {
         closeFullscreen();
         if (!items.isEmpty())
         {
            List itemList = new com.amazon.foundation.util.Internal.ArrayList(items);
            RenderContext renderContext = renderer.CreatePopupRenderContext(itemList, session_, calculatePopupZoom(), POPUP_MARGIN, POPUP_MARGIN);
            Container firstContainer = (Container)itemList.get(0);
            View popup = renderContext.createView(POPUP_MARGIN, POPUP_MARGIN, firstContainer.pageNum(), firstContainer.firstID(), false);
            if (!popup.getLines(cancelRequester).isEmpty())
            {
               addPopupView(popup);
               popupItems = itemList;
            }
         }
         return !cancelRequester.cancelRequested();
      }

      /// <summary>
      /// True only when the first-TOC-page metadata is present and not equal to TopazStrings.EMPTY.
      /// </summary>
      public bool testTOC()
      {
         String id = book_.getMetadata(TopazStrings.METADATA_FIRSTTOCPAGE);
         return id != null && !id.Equals(TopazStrings.EMPTY);
      }
   }
}
