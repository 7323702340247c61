/*
 * Runs a book's navigation, rendering and settings changes on one shared background thread and
 * hands their results back to the UI thread in order. A UI-thread call wraps a BookBehavior call
 * in an Operation. The Operation raises cancellation on a chain of cancelers, counts itself in
 * operationsInFlight and queues itself on the single-thread executor. Each enqueue also posts, at
 * most once until it runs, a runnable that queues render, state-update and notification-push
 * operations behind it. On the worker, operations collect listener runnables in
 * queuedNotifications and updateStateOperation appends a fresh State to stateQueue; both reach the
 * UI thread through the ordered eventThreadWork queue, where swapStateRunnable replaces
 * uiThreadState. waitForQueuedWork lets the UI getters drain that queue and block until no
 * operation is in flight, so state read after a call reflects that call.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

using edu.pelsaro.mathcs.backport.java.util.concurrent;
using com.amazon.foundation.Internal;
using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;
using com.amazon.system;
using com.amazon.system.drawing;
using com.amazon.winphone.util;
using com.selvano.common.log;

namespace com.amazon.kcp.reader.models.Internal
{
    /// <summary>
    /// Worker class for performing non-UI blocking tasks for use by the Book class.
    /// All public methods must only be called from the event (UI) thread, unless
    /// otherwise documented.  Registered listeners to events in this class will
    /// also always be called on the event thread (even though the workerThread
    /// may have fired the event).
    /// <para>
    /// Navigation operations are sent from the UI thread to the background worker thread.
    /// The background worker starts off by cancelling all other navigation operations,
    /// performs the navigation operation, and then enqueues the resulting state back to
    /// the UI thread.  The UI Event thread then swaps it in as the uiThreadState.
    /// </para>
    /// <para>
    /// What the worker hands back to the UI thread is kept in order in eventThreadWork and run there
    /// by a posted runnable, or sooner by waitForQueuedWork: the getters of the UI state first wait
    /// for the operations already sent, so a program that reads the state right after a call sees
    /// its outcome.
    /// </para>
    /// </summary>
    public class BookBackgroundWorker
    {
        /// <summary>
        /// Feature tag passed to every Log.logFeature call in this class, so the worker's trace
        /// lines can be filtered together.
        /// </summary>
        public static String FEATURE_NAME = "PRERENDERING";

        /// <summary>
        /// Executor to run operations on a worker background thread.
        /// </summary>
        private static readonly ExecutorService backgroundThreadExecutor = Executors.newSingleThreadExecutor();
        
        /// <summary>
        /// Horizontal margin in pixels; setSize subtracts it once on each side before passing the
        /// width to the behavior.
        /// </summary>
        public const int MARGIN_X = 8;
        /// <summary>
        /// Vertical margin in pixels, subtracted twice from the height in setSize, e.g. a height of
        /// 800 becomes 740.
        /// </summary>
        public const int MARGIN_Y = 30;

        /// <summary>
        /// Operation class for executing something on a worker thread
        /// </summary>
        public class Operation : Runnable
        {
            /// <summary>
            /// Receives the canceler the operation should poll and returns whether the work
            /// completed; run uses that result only to choose the log line.
            /// </summary>
            public delegate Boolean PerformOperationCallback<T>(T cancelRequester);

            /// <summary>
            /// Owner whose counters, signal, notification list and thread checks this operation
            /// uses.
            /// </summary>
            private readonly BookBackgroundWorker bgWorker;
            /// <summary>
            /// Used only in log messages.
            /// </summary>
            private readonly String name;
            /// <summary>
            /// Canceler raised on enqueue and reset when the operation starts; null means enqueuing
            /// cancels nothing.
            /// </summary>
            private readonly ICancelable cancels;
            /// <summary>
            /// Canceler polled before and after the work; it is also what the callback receives, so
            /// long work can stop early.
            /// </summary>
            private readonly ICancelRequester canceledBy;
            /// <summary>
            /// Runnable queued for the UI thread when the operation was not cancelled; null for
            /// operations that push their own notifications or none.
            /// </summary>
            private readonly Runnable notificationRunnable;
            /// <summary>
            /// Left null by the five-argument constructor; run calls it unguarded, so an operation
            /// built that way goes through the catch block.
            /// </summary>
            private PerformOperationCallback<ICancelRequester> performOperation;

            /// <summary>
            /// Rejects a missing name or canceledBy up front, since run logs the name and polls
            /// canceledBy unconditionally.
            /// </summary>
            public Operation(BookBackgroundWorker bgWorker, String name, ICancelable cancels, ICancelRequester canceledBy, Runnable notificationRunnable)
            {
                if (name == null || canceledBy == null)
                {
                    throw new NullReferenceException();
                }

                this.name = name;
                this.cancels = cancels;
                this.canceledBy = canceledBy;
                this.notificationRunnable = notificationRunnable;
                this.bgWorker = bgWorker;
            }

            /// <summary>
            /// The constructor every operation in this class uses, supplying the work as a
            /// callback.
            /// </summary>
            public Operation(BookBackgroundWorker bgWorker, String name, ICancelable cancels, ICancelRequester canceledBy, Runnable notificationRunnable, PerformOperationCallback<ICancelRequester> operation)
                : this(bgWorker, name, cancels, canceledBy, notificationRunnable)
            {
                performOperation = operation;
            }

            /// <summary>
            /// UI-thread only; the same Operation object may be queued several times, and each
            /// queued copy runs separately.
            /// </summary>
            public void enqueue()
            {
                bgWorker.assertUIThread("Operation.enqueue");

                // Raising cancellation before queuing lets work already waiting on the executor
                // see the request and skip itself.
                if (cancels != null)
                {
                    cancels.requestCancel(); // Cancel all relevant requests
                }

                // Counted before the executor can run it, so waitForQueuedWork never sees zero
                // while this operation is pending.
                Interlocked.Increment(ref bgWorker.operationsInFlight);
                // The executor is static and single-threaded, so operations from every worker
                // instance run one at a time, in the order they were queued.
                backgroundThreadExecutor.execute(this); // Queue up this one

                // Queues the render pipeline behind this operation, so a navigation is followed by
                // a redraw, a state update and a push of its notifications.
                bgWorker.requestRender(); // make sure we're going to render

                Log.logFeature(FEATURE_NAME, "BOOK BACKGROUND WORKER: Enqueuing " + name);
            }

            /// <summary>
            /// Runs on the executor thread; its only ways back to the UI thread are
            /// enqueueNotification and, through the callback, invokeLater.
            /// </summary>
            public void run()
            {
                bgWorker.assertWorkerThread("Operation.run");
                Log.logFeature(FEATURE_NAME, "BOOK BACKGROUND WORKER: Dequeuing " + name);

                // The reset comes before the cancelRequested check below. When cancels and
                // canceledBy are the same canceler, as for the navigation operations, this
                // operation's own reset is therefore already applied when that check runs.
                if (cancels != null)
                {
                    cancels.reset(); // no more work, don't cancel
                }

                Boolean ok = false;
                // A cancelled operation skips both the work and its notification and only logs as
                // cancelled.
                if (!canceledBy.cancelRequested())
                {
                    try
                    {
                        // An exception is logged and leaves ok false.
                        ok = performOperation(canceledBy);
                    }
                    catch (Exception ex)
                    {
                        Log.log(Log.ERROR, "BookBackgroundWorker had issue performing an operation", ex);
                    }
                    // The notification is queued whenever the operation was not cancelled, even if
                    // the callback returned false or threw.
                    if (!canceledBy.cancelRequested() && notificationRunnable != null)
                    {
                        // This only adds the runnable to queuedNotifications; it reaches the UI
                        // thread when a later pushNotificationsOperation runs.
                        bgWorker.enqueueNotification(notificationRunnable); // completed normally, come back to UI for update or notification
                    }
                }

                // The log line reports a false result as a failure unless cancellation was
                // requested by then.
                if (ok)
                {
                    Log.logFeature(FEATURE_NAME, "BOOK BACKGROUND WORKER: Completed " + name);
                }
                else if (canceledBy.cancelRequested())
                {
                    Log.logFeature(FEATURE_NAME, "BOOK BACKGROUND WORKER: Canceled " + name);
                }
                else
                {
                    Log.log(Log.ERROR, "BOOK BACKGROUND WORKER: Failed " + name);
                }

                // Counted down after everything this operation handed back is queued.
                Interlocked.Decrement(ref bgWorker.operationsInFlight);
                // Wakes a UI thread blocked in waitForQueuedWork so it rechecks the in-flight
                // count.
                bgWorker.workSignal.Set();
            }
        }

        /// <summary>
        /// Snapshot of the navigation state that the UI thread reads through uiThreadState; the
        /// behavior produces one per getState call.
        /// </summary>
        public class State
        {
            /// <summary>
            /// Read by goBack to decide whether to enqueue the go-back operation at all.
            /// </summary>
            public Boolean backAvailable;
            /// <summary>
            /// Returned by getFontSize after queued work is drained.
            /// </summary>
            public Int32 fontSize;
            /// <summary>
            /// Returned by getPosition after queued work is drained.
            /// </summary>
            public Int32 position;

            // constructors

            public State()
            {
                fontSize = 0;
                position = 0;
                backAvailable = false;
            }

            /// <summary>
            /// Copies the three fields; other must not be null.
            /// </summary>
            public State(State other)
            {
                // Field-by-field copy, so later changes to other do not show up here.
                fontSize = other.fontSize;
                position = other.position;
                backAvailable = other.backAvailable;
            }

            // longhand methods

            public virtual void clear()
            {
                // Resets to the same values as the default constructor.
                fontSize = 0;
                position = 0;
                backAvailable = false;
            }

            /// <summary>
            /// Called by dispose on the current UI state; subclasses can override it.
            /// </summary>
            public virtual void dispose()
            {
                // do nothing for now
            }

            /// <summary>
            /// Used in the "Updated UI state" log line, e.g. "F: 12 P: 3400 B: True".
            /// </summary>
            public virtual String toString()
            {
                return "F: " + fontSize +
                       " P: " + position +
                       " B: " + backAvailable;
            }
        }

        /// <summary>
        /// Same shape as Operation.PerformOperationCallback with ICancelRequester as its argument.
        /// </summary>
        public delegate Boolean performOperation(ICancelRequester cancelRequester);

        /// <summary>
        /// Book behavior for navigation.
        /// </summary>
        public interface BookBehavior
        {
            /// <summary>
            /// Returns null for nothing to report, the empty string after an in-book move, or a
            /// link string that executeActiveArea routes to a listener event.
            /// </summary>
            String executeActiveArea(Object activeArea, ICancelRequester cancelRequester);

            /// <summary>
            /// Current position as the behavior sees it.
            /// </summary>
            Int32 getCurrentPosition();
            Int32 getFontSize();

            /// <summary>
            /// Called synchronously on the UI thread by gotoPeldatraUserLocation, unlike the
            /// navigation calls, which run on the worker.
            /// </summary>
            Int32 getPositionFromLocation(Int32 location);

            /// <summary>
            /// May return null, which updateStateOperation treats as a failed update; also called
            /// once from the constructor with a fresh SimpleCanceler.
            /// </summary>
            State getState(ICancelRequester cancelRequester);

            Boolean goBack(ICancelRequester cancelRequester);
            /// <summary>
            /// The Boolean-returning methods run on the worker thread and should poll
            /// cancelRequester so superseded work stops early.
            /// </summary>
            Boolean gotoPosition(Int32 position, Boolean saveCurrentLocation, ICancelRequester cancelRequester);
            Boolean gotoStartReadingLocation(Boolean saveCurrentLocation, ICancelRequester cancelRequester);
            Boolean gotoTOC(Boolean saveCurrentLocation, ICancelRequester cancelRequester);

            Boolean isBackAvailable();

            Boolean nextLine(ICancelRequester cancelRequester);
            Boolean nextPage(ICancelRequester cancelRequester);
            Boolean preRenderNextPage(ICancelRequester cancelRequester);
            Boolean preRenderPreviousPage(ICancelRequester cancelRequester);
            Boolean prevLine(ICancelRequester cancelRequester);
            Boolean prevPage(ICancelRequester cancelRequester);

            /// <summary>
            /// Receives the UI state that swapStateRunnable has just replaced.
            /// </summary>
            void recycleState(State toRecycle);
            Boolean refresh(ICancelRequester cancelRequester);
            Boolean render(ICancelRequester cancelRequester);
            Boolean setColors(Color textColor, Color backgroundColor, ICancelRequester cancelRequester);
            Boolean setFontSize(Int32 newSize, ICancelRequester cancelRequester);
            Boolean setSize(Int32 newWidth, Int32 newHeight, ICancelRequester cancelRequester);
        }

        /// <summary>
        /// Other constants for Book Behaviors
        /// </summary>
        public static class BookBehaviorConstants
        {
            //
            // ==== For executeActiveArea ====
            //
            /** The type of an undefined active area. */
            public const Int32 ACTIVE_AREA_NONE = 0;

            /** The type of an active area representing an internal link. */
            public const Int32 ACTIVE_AREA_INTERNAL_LINK = 1;

            /** The type of an active area representing a link to display book details. */
            public const Int32 ACTIVE_AREA_SHOW_DETAILS = 2;

            /** The type of an active area representing a link to show a purchase page. */
            public const Int32 ACTIVE_AREA_SHOW_BUY = 3;

            /** The type of an active area representing an external link. */
            public const Int32 ACTIVE_AREA_EXTERNAL_LINK = 4;
        }

        /// <summary>
        /// Fired on the UI thread after a navigation or an in-book link is pushed through.
        /// </summary>
        private readonly EventProvider positionChangedEventProvider;
        /// <summary>
        /// Fired after render and prerender operations that were not cancelled.
        /// </summary>
        private readonly EventProvider currentPageRenderedEventProvider;
        /// <summary>
        /// The only provider here that carries a string, the link returned by executeActiveArea.
        /// </summary>
        private readonly StringEventProvider followExternalLinkEventProvider;
        /// <summary>
        /// Fired when an active area returns a book-details link.
        /// </summary>
        private readonly EventProvider showBookDetailsEventProvider;
        /// <summary>
        /// Fired when an active area returns a buy link.
        /// </summary>
        private readonly EventProvider showBookBuyEventProvider;

        /// <summary>
        /// Queued notification messages to send to the UI Thread, only accessed on workerThread
        /// </summary>
        private readonly List queuedNotifications;

        /// <summary>
        /// Deliver state to be asynchronously sent to the UI, and yet still be serialized with navigation
        /// operations on the workerThread.  Written on the workerThread and read on the UI thread.
        /// </summary>
        private List stateQueue;

        /// <summary>
        /// Supplies isEventThread, used by the thread assertions and waitForQueuedWork, and
        /// invokeLater, which posts the drain runnable to the UI thread.
        /// </summary>
        private readonly Utilities synchronizationUtilities;
        /// <summary>
        /// The book behind all work; its navigation and render calls run on the worker thread.
        /// </summary>
        private readonly BookBehavior                  bookBehavior;

        /// <summary>
        /// IMPL NOTE: Cancellation is strategically applied so work isn't repeated unnecessarily, i.e.,
        /// always use cancelRequester.cancelRequested() as well as the right thread assertion for good measure.
        /// </summary>
        private readonly ChainingCanceler globalCanceler;
        /// <summary>
        /// Raised and reset by every navigation operation; each is built with renderCanceler as its
        /// previous link.
        /// </summary>
        private readonly ChainingCanceler navCanceler;
        /// <summary>
        /// Polled by render, updateState, pushNotifications and refresh; raised by refresh and by
        /// the settings changes.
        /// </summary>
        private readonly ChainingCanceler	 renderCanceler;
        /// <summary>
        /// Raised by render and by the next-page prerender, and polled by both prerender
        /// operations.
        /// </summary>
        private readonly ChainingCanceler	 prerenderNextPageCanceler;
        /// <summary>
        /// The tail of the chain; raised only by prerenderPreviousPageOperation.
        /// </summary>
        private readonly CountingCanceler 	 prerenderPreviousPageCanceler;

        //
        // OPERATIONS
        //
        private readonly Operation	 goBackOperation;
        /// <summary>
        /// Operations used repeatedly are built once and re-enqueued; the targeted navigations,
        /// settings changes and active areas build a new Operation per call.
        /// </summary>
        private readonly Operation	 nextPageOperation;
        private readonly Operation	 nextLineOperation;
        private readonly Operation	 prevPageOperation;
        private readonly Operation	 prevLineOperation;
        /// <summary>
        /// First operation the render pipeline queues; enqueuing it raises cancellation on the
        /// prerender canceler.
        /// </summary>
        private readonly Operation	 renderOperation;
        private readonly Operation	 prerenderNextPageOperation;
        private readonly Operation	 prerenderPreviousPageOperation;
        /// <summary>
        /// Enqueued three times per render pipeline, once after each render step, so the UI state
        /// follows each of them.
        /// </summary>
        private readonly Operation	 updateStateOperation;
        /// <summary>
        /// Also enqueued after each render step; it moves collected notifications to the UI thread.
        /// </summary>
        private readonly Operation	 pushNotificationsOperation;
        /// <summary>
        /// Cancels and is cancelled by renderCanceler and sends no notification.
        /// </summary>
        private readonly Operation	 refreshOperation;

        //
        // UI STATE
        //
        private State uiThreadState;

        // For notification pushing

        private readonly Runnable positionChangedNotificationRunnable;
        /// <summary>
        /// Shared by the three render steps, so each one that completes queues its own
        /// page-rendered notification.
        /// </summary>
        private readonly Runnable currentPageRenderedNotificationRunnable;
        /// <summary>
        /// Queued only by executeActiveArea.
        /// </summary>
        private readonly Runnable showBookDetailsNotificationRunnable;
        /// <summary>
        /// Queued only by executeActiveArea.
        /// </summary>
        private readonly Runnable showBookBuyNotificationRunnable;

        //
        // TEMPORARY STATE VARIABLES
        //
        // Background thread storage locations
        //
        private State stateToRecycle;
        /// <summary>
        /// Written and read only by swapStateRunnable on the UI thread; updateStateOperation uses
        /// a local instead.
        /// </summary>
        private State newState;
        /// <summary>
        /// True from the moment a render pipeline is posted until it has been enqueued; it keeps a
        /// burst of enqueues from posting more than one pipeline.
        /// </summary>
        private Boolean renderRequested;

        /// <summary>
        /// Operations enqueued and not yet run through, and the runnables handed back to the UI
        /// thread and not yet run there; workSignal is set whenever either changes.
        /// </summary>
        private int operationsInFlight;
        /// <summary>
        /// FIFO of runnables for the UI thread, filled from both threads and drained only on the UI
        /// thread.
        /// </summary>
        private readonly ConcurrentQueue<Runnable> eventThreadWork = new ConcurrentQueue<Runnable>();
        /// <summary>
        /// Auto-reset, so each Set releases one WaitOne; set on every hand-back and at the end of
        /// every operation.
        /// </summary>
        private readonly AutoResetEvent workSignal = new AutoResetEvent(false);
        /// <summary>
        /// Posted to the UI thread by each invokeLater; every run drains the whole queue, so a
        /// later post may find it empty.
        /// </summary>
        private readonly Runnable runEventThreadWorkRunnable;
        /// <summary>
        /// Guards against re-entry when a listener run inside waitForQueuedWork calls a getter that
        /// waits again.
        /// </summary>
        private Boolean waitingForQueuedWork;

        // change UI state runnable
        private readonly Runnable swapStateRunnable;

        /// <summary>
        /// Posted by requestRender and run on the UI thread, where it queues the render pipeline.
        /// </summary>
        private readonly Runnable enqueueRenderOperationsRunnable;

        /// <summary>
        /// Must run on the thread that will act as the UI thread; it reads the initial state
        /// synchronously through the behavior.
        /// </summary>
        public BookBackgroundWorker(BookBehavior behavior, Utilities synchronizationUtilities)
        {
            positionChangedEventProvider = new EventProvider();
            // Wraps runEventThreadWork as a Runnable so it can be posted to the UI thread.
            runEventThreadWorkRunnable = new WorkerThread(runEventThreadWork);
            currentPageRenderedEventProvider = new EventProvider();
            followExternalLinkEventProvider = new StringEventProvider();
            showBookDetailsEventProvider = new EventProvider();
            showBookBuyEventProvider = new EventProvider();
            queuedNotifications = new ArrayList();
            // Used as a FIFO: updateStateOperation appends and swapStateRunnable removes index 0.
            stateQueue = new CircularArrayList();


            this.bookBehavior = behavior;
            this.synchronizationUtilities = synchronizationUtilities;

            // Initialize UI State
            uiThreadState = bookBehavior.getState(new SimpleCanceler());

            // Initialize Cancelers and operation chaining

            prerenderPreviousPageCanceler = new CountingCanceler();

            // Each canceler is built with the next lower one as its previous link, giving the
            // order global, nav, render, prerender-next, prerender-previous.
            prerenderNextPageCanceler = new ChainingCanceler(
                new CountingCanceler(), // itself
                prerenderPreviousPageCanceler // previous
            );

            // Render links down to the prerender cancelers.
            renderCanceler = new ChainingCanceler(
                new CountingCanceler(), // itself
                prerenderNextPageCanceler // previous
            );

            // Navigation links down to the render canceler.
            navCanceler = new ChainingCanceler(
                new CountingCanceler(), // itself
                renderCanceler // previous
            );

            // Head of the chain; dispose raises it, and the settings operations poll it.
            globalCanceler = new ChainingCanceler(
                new CountingCanceler(), // itself
                navCanceler // previous
            );

            // Create some Runnables

            positionChangedNotificationRunnable = new WorkerThread(delegate
                {
                    // Each notification runnable asserts it is on the UI thread, where listeners
                    // are promised to run.
                    assertUIThread("positionChangedNotificationRunnable");
                    // Runs when the drain on the UI thread reaches it, after any state swap queued
                    // before it.
                    positionChangedEventProvider.notifyListeners();
                });

            currentPageRenderedNotificationRunnable = new WorkerThread(delegate
                {
                    // Same pattern for the page-rendered event.
                    assertUIThread("currentPageRenderedNotificationRunnable");
                    currentPageRenderedEventProvider.notifyListeners();
                });

            showBookDetailsNotificationRunnable = new WorkerThread(delegate
                {
                    // Same pattern for the book-details event.
                    assertUIThread("showBookDetailsNotificationRunnable");
                    showBookDetailsEventProvider.notifyListeners();
                });

            showBookBuyNotificationRunnable = new WorkerThread(delegate
                {
                    // Same pattern for the buy event.
                    assertUIThread("showBookBuyNotificationRunnable");
                    showBookBuyEventProvider.notifyListeners();
                });


            // Initialize main operations

            goBackOperation = new Operation(
                this,
                "goBack",
                navCanceler,
                navCanceler,
                positionChangedNotificationRunnable,
                delegate(ICancelRequester cancelRequester) { return bookBehavior.goBack(cancelRequester); });

            // Like goBackOperation, each navigation raises and polls navCanceler and notifies
            // position listeners on completion.
            nextPageOperation = new Operation(
                this,
                "nextPage",
                navCanceler,
                navCanceler,
                positionChangedNotificationRunnable,
                delegate(ICancelRequester cancelRequester) { return bookBehavior.nextPage(cancelRequester); });

            // Line step forward, same cancel pattern.
            nextLineOperation = new Operation(
                this,
                "nextLine",
                navCanceler,
                navCanceler,
                positionChangedNotificationRunnable,
                delegate(ICancelRequester cancelRequester) { return bookBehavior.nextLine(cancelRequester); });

            // Page step back, same cancel pattern.
            prevPageOperation = new Operation(
                this,
                "prevPage",
                navCanceler,
                navCanceler,
                positionChangedNotificationRunnable,
                delegate(ICancelRequester cancelRequester) { return bookBehavior.prevPage(cancelRequester); });

            // Line step back, same cancel pattern.
            prevLineOperation = new Operation(
                this,
                "prevLine",
                navCanceler,
                navCanceler,
                positionChangedNotificationRunnable,
                delegate(ICancelRequester cancelRequester) { return bookBehavior.prevLine(cancelRequester); });

            // Raises prerenderNextPageCanceler but polls renderCanceler, so a new render request
            // cancels pending prerenders without affecting itself.
            renderOperation = new Operation(
                this,
                "render",
                prerenderNextPageCanceler,                             // cancels prerendering
                renderCanceler,
                currentPageRenderedNotificationRunnable,
                delegate(ICancelRequester cancelRequester) { return bookBehavior.render(cancelRequester); });

            // Raises and polls prerenderNextPageCanceler, so a later prerender or render
            // supersedes it.
            prerenderNextPageOperation = new Operation(
                this,
                "prerenderNextPage",
                prerenderNextPageCanceler,
                prerenderNextPageCanceler,
                currentPageRenderedNotificationRunnable,
                delegate(ICancelRequester cancelRequester) { return bookBehavior.preRenderNextPage(cancelRequester); });

            // Raises only prerenderPreviousPageCanceler but polls prerenderNextPageCanceler, so it
            // is skipped when that canceler is raised.
            prerenderPreviousPageOperation = new Operation(
                this,
                "prerenderPrevPage",
                prerenderPreviousPageCanceler,
                prerenderNextPageCanceler,
                currentPageRenderedNotificationRunnable,
                delegate(ICancelRequester cancelRequester) { return bookBehavior.preRenderPreviousPage(cancelRequester); });

            // Captures the behavior's state after the preceding step; it raises no cancellation,
            // so enqueuing it does not disturb the render just queued.
            updateStateOperation = new Operation(
                this,
                "updateState",
                null,             // don't cancel
                renderCanceler,
                null,             // no notifcations
                delegate(ICancelRequester cancelRequester)
                {
                    // Polls renderCanceler, so the update is skipped when a newer render or
                    // settings change is pending.
                    State producedState = bookBehavior.getState(cancelRequester);
                    // Null counts as a failed update; nothing is added or posted, and the UI keeps
                    // its current state.
                    if (producedState == null)
                    {
                        // if for some reason the canceler is cancelled and state fails, we
                        // just could not complete the state update operation
                        return false;
                    }
                    else
                    {
                        // Locked because swapStateRunnable removes entries on the UI thread while
                        // this adds on the worker.
                        lock (stateQueue)
                        {
                            // Added before invokeLater, so the swap posted next always finds an
                            // entry.
                            stateQueue.add(producedState);
                        }

                        // Exactly one swap is posted per added state, which keeps stateQueue and
                        // the swaps in step.
                        invokeLater(swapStateRunnable);
                        return true;
                    }
                });

            // Moves notifications collected since the last push to the UI thread, behind the state
            // swap queued just before it.
            pushNotificationsOperation = new Operation(
                this,
                "pushNotifications",
                null,             // don't cancel other ops
                renderCanceler,
                null,             // no notifcations
                delegate(ICancelRequester cancelRequester)
                {
                    // Rechecked here because cancellation can be raised after run's own check;
                    // when cancelled, queuedNotifications is kept for a later push.
                    if (!cancelRequester.cancelRequested())
                    {
                        // Runs on the worker, the only thread that touches queuedNotifications.
                        pushQueuedNotifications();
                    }
                    // Reports failure if cancellation arrived during the push, even though the
                    // notifications were already handed over.
                    return !cancelRequester.cancelRequested();
                });

            // Raises and polls renderCanceler and sends no notification of its own.
            refreshOperation = new Operation(
                this,
                "refresh",
                renderCanceler,
                renderCanceler,
                null,
                delegate(ICancelRequester cancelRequester) { return bookBehavior.refresh(cancelRequester); });

            //
            // Runnables
            //

            swapStateRunnable = new WorkerThread(delegate
                {
                    // Runs once for each state added by updateStateOperation, in the order they
                    // were added.
                    assertUIThread("swapStateRunnable");

                    // Same lock as the writer in updateStateOperation.
                    lock (stateQueue)
                    {
                        // Removes the oldest state, matching this swap to the add that posted it.
                        newState = stateQueue.remove(0) as State;
                    }

                    // The replaced state is handed to the behavior below.
                    stateToRecycle = uiThreadState;

                    // From here on getState and the getters return the new snapshot.
                    uiThreadState = newState;

                    // Guards the recycle call; the constructor could have stored a null state.
                    if (stateToRecycle != null)
                    {
                        bookBehavior.recycleState(stateToRecycle);
                    }

                    // Logs the state just installed.
                    Log.logFeature(FEATURE_NAME, "Updated UI state: " + newState.toString());
                });

            // Queues render, prerender-next and prerender-previous, each followed by a state
            // update and a notification push.
            enqueueRenderOperationsRunnable = new WorkerThread(delegate
                                                                   {
                                                                       // The assertion text uses a different name from the
                                                                       // field.
                                                                       assertUIThread("kickoffRenderRunnable");

                                                                       // Enqueue the rendering of the current page first.
                                                                       renderOperation.enqueue();
                                                                       // Placed right after render so the UI state reflects
                                                                       // the visible page before any prerender runs.
                                                                       updateStateOperation.enqueue();
                                                                       // Pushes notifications from the navigation and the
                                                                       // render together.
                                                                       pushNotificationsOperation.enqueue();

                                                                       // Raises prerenderNextPageCanceler itself, which
                                                                       // also tells earlier prerenders of the next page to
                                                                       // stop.
                                                                       prerenderNextPageOperation.enqueue();
                                                                       updateStateOperation.enqueue();
                                                                       pushNotificationsOperation.enqueue();

                                                                       // Queued last; raising prerenderPreviousPageCanceler
                                                                       // here touches only earlier previous-page
                                                                       // prerenders.
                                                                       prerenderPreviousPageOperation.enqueue();
                                                                       updateStateOperation.enqueue();
                                                                       pushNotificationsOperation.enqueue();

                                                                       // Cleared only after the nine enqueues; each enqueue
                                                                       // calls requestRender, and clearing earlier would
                                                                       // make them post another pipeline.
                                                                       renderRequested = false;
                                                                   });
        }

        /// <summary>
        /// Reports through Log.logAssert when the caller is not on the event thread.
        /// </summary>
        private void assertUIThread(String methodName)
        {
            Log.logAssert(synchronizationUtilities.isEventThread(), methodName + " was called on a non-UI thread!");
        }

        /// <summary>
        /// Reports through Log.logAssert when the caller is on the event thread.
        /// </summary>
        private void assertWorkerThread(String methodName)
        {
            Log.logAssert(!synchronizationUtilities.isEventThread(), methodName
                + " was called on the UI thread!");
        }

        /// <summary>
        /// Must be called on the UI thread; operations queued after this are expected to see the
        /// global cancel.
        /// </summary>
        public void dispose()
        {
            assertUIThread("dispose");

            // The outcome of the operations already sent (the last position read among them)
            // reaches the listeners before the rest is cancelled.
            waitForQueuedWork();

            // Raised after the wait, so the operations already sent have finished before
            // cancellation is requested.
            globalCanceler.requestCancel();

            // Disposes only the current UI state; states still in stateQueue are left as they are.
            uiThreadState.dispose();
        }

        /// <summary>
        /// Called only from work on the worker thread; the list is unsynchronized because the
        /// single-thread executor is its only user.
        /// </summary>
        protected void enqueueNotification(Runnable notificationRunnable)
        {
            assertWorkerThread("BookBackgroundWorker.enqueueNotification");

            // Held until a pushNotificationsOperation moves it to the UI thread.
            queuedNotifications.add(notificationRunnable);
        }

        /// <summary>
        /// UI-thread only; activeArea is captured and passed to the behavior on the worker.
        /// </summary>
        public void executeActiveArea(Object activeArea)
        {
            assertUIThread("executeActiveArea");

            // notificationRunnable is null because the callback queues its own notification,
            // chosen by the returned string.
            new Operation(
                this,
                "executeActiveArea",
                navCanceler,
                navCanceler,
                null,
                new Operation.PerformOperationCallback<ICancelRequester>(delegate(ICancelRequester cancelRequester)
                    {
                        // Runs on the worker and polls navCanceler like the other navigations.
                        String returnValue = bookBehavior.executeActiveArea(activeArea, cancelRequester);

                        // Null means nothing happened and no notification is queued.
                        if (returnValue != null)
                        {
                            // An empty string is treated as an in-book move and notifies position
                            // listeners.
                            if (System.String.Empty.Equals(returnValue))
                            {
                                enqueueNotification(positionChangedNotificationRunnable);
                            }
                            else if (returnValue.StartsWith("https://store.example/gp/g7g/fws/anchor/detailPageEbook.xml"))
                            {
                                // A match on this prefix raises the book-details event and ignores
                                // the rest of the string.
                                enqueueNotification(showBookDetailsNotificationRunnable);
                            }
                            else if (returnValue.StartsWith("https://store.example/gp/g7g/fws/anchor/buyEbook.xml"))
                            {
                                // A match on this prefix raises the buy event.
                                enqueueNotification(showBookBuyNotificationRunnable);
                            }
                            else
                            {
                                // Any other string goes to the external-link listeners, with the
                                // string captured in the runnable.
                                enqueueNotification(new WorkerThread(delegate
                                {
                                    // Runs on the UI thread after the push; unlike the other
                                    // notification runnables it makes no thread assertion.
                                    followExternalLinkEventProvider.notifyListeners(returnValue);
                                }));
                            }
                        }

                        // Always false, so the return value plays no part in which notification
                        // was queued.
                        return false;
                    })).enqueue();
        }

        /// <summary>
        /// Providers are returned directly; add listeners on the UI thread.
        /// </summary>
        public EventProvider getCurrentPageRenderedEvent()
        {
            return currentPageRenderedEventProvider;
        }

        public StringEventProvider getFollowExternalLinkEvent()
        {
            return followExternalLinkEventProvider;
        }

        /// <summary>
        /// Drains queued work first, so a font size set just before is visible here.
        /// </summary>
        public Int32 getFontSize()
        {
            assertUIThread("getFontSize");
            waitForQueuedWork();

            return uiThreadState.fontSize;
        }

        /// <summary>
        /// Returns the fixed constant; setSize uses this when computing the content width.
        /// </summary>
        public Int32 getMarginX()
        {
            return MARGIN_X;
        }

        public Int32 getMarginY()
        {
            return MARGIN_Y;
        }

        /// <summary>
        /// Blocks until all operations sent so far, and the render pipeline they trigger, have
        /// finished.
        /// </summary>
        public Int32 getPosition()
        {
            assertUIThread("getPosition");
            waitForQueuedWork();

            return uiThreadState.position;
        }

        public EventProvider getPositionChangedEvent()
        {
            return positionChangedEventProvider;
        }

        public EventProvider getShowBookBuyEvent()
        {
            return showBookBuyEventProvider;
        }

        public EventProvider getShowBookDetailsEvent()
        {
            return showBookDetailsEventProvider;
        }

        /// <summary>
        /// Gets the state as last delivered to the UI thread.
        /// </summary>
        public State getState()
        {
            // Has no UI-thread assertion; on another thread the wait returns at once and the
            // current UI state is returned.
            waitForQueuedWork();
            // Returns the live object, not a copy; a later swap passes it to
            // bookBehavior.recycleState.
            return uiThreadState;
        }

        /// <summary>
        /// Returns true when the go-back was enqueued, not when it completed.
        /// </summary>
        public Boolean goBack()
        {
            assertUIThread("goBack");
            // Waits so backAvailable reflects navigations already sent.
            waitForQueuedWork();

            // If the state we are aware of at the UI thread tells us we CANNOT go back... then don't.
            if (uiThreadState.backAvailable)
            {
                goBackOperation.enqueue();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Given a location, takes the user to that location
        /// </summary>
        /// <param name="location">the integer canonical location (position in bytes) to get to</param>
        public void gotoPeldatraUserLocation(Int32 location, Boolean saveCurrentLocation)
        {
            // The location is converted synchronously on the UI thread, then handled like
            // gotoPosition.
            assertUIThread("gotoPeldatraUserLocation");

            // Converts the location through the behavior before delegating to gotoPosition.
            gotoPosition(bookBehavior.getPositionFromLocation(location), saveCurrentLocation);
        }

        /// <summary>
        /// Builds a new operation per call, logged as "setPosition".
        /// </summary>
        public void gotoPosition(Int32 position, Boolean saveCurrentLocation)
        {
            assertUIThread("gotoPosition");

            // Like the fixed navigation operations, it raises navCanceler, so earlier queued
            // navigations are skipped.
            new Operation(this, "setPosition", navCanceler, navCanceler, positionChangedNotificationRunnable, delegate
                                                                                                                  (
                                                                                                                      ICancelRequester
                                                                                                                          cancelRequester
                                                                                                                      )
                                                                                                                  {
                                                                                                                      // The closure captures position and
                                                                                                                      // saveCurrentLocation for use on the worker.
                                                                                                                      return
                                                                                                                          bookBehavior
                                                                                                                              .
                                                                                                                              gotoPosition
                                                                                                                              (
                                                                                                                                  position
                                                                                                                                  ,
                                                                                                                                  saveCurrentLocation
                                                                                                                                  ,
                                                                                                                                  cancelRequester
                                                                                                                              )
                                                                                                                              ;
                                                                                                                  }
            ).enqueue();
        }

        /// <summary>
        /// New operation per call, using the same canceler and notification pattern as the other
        /// navigations.
        /// </summary>
        public void gotoStartReadingLocation(Boolean saveCurrentLocation)
        {
            assertUIThread("gotoStartReadingLocation");

            new Operation(
                this,
                "gotoStartReadingLocation",
                navCanceler,
                navCanceler,
                positionChangedNotificationRunnable,
                delegate(ICancelRequester cancelRequester)
                {
                    // Runs on the worker with the captured flag.
                    return bookBehavior.gotoStartReadingLocation(saveCurrentLocation, cancelRequester);
                }).enqueue();
        }

        /// <summary>
        /// New operation per call, same navigation pattern.
        /// </summary>
        public void gotoTOC(Boolean saveCurrentLocation)
        {
            assertUIThread("gotoTOC");

            new Operation(
                this,
                "gotoTOC",
                navCanceler,
                navCanceler,
                positionChangedNotificationRunnable,
                delegate(ICancelRequester cancelRequester) { return bookBehavior.gotoTOC(saveCurrentLocation, cancelRequester); }).enqueue();
        }

        /// <summary>
        /// Drains queued work first, like goBack, so the answer reflects navigations already sent.
        /// </summary>
        public Boolean isBackAvailable()
        {
            assertUIThread("isBackAvailable");
            waitForQueuedWork();

            return uiThreadState.backAvailable;
        }

        /// <summary>
        /// Fire-and-forget: no wait, and the result arrives later through the position event.
        /// </summary>
        public void nextLine()
        {
            assertUIThread("nextLine");

            nextLineOperation.enqueue();
        }

        /// <summary>
        /// Same fire-and-forget pattern as nextLine.
        /// </summary>
        public void nextPage()
        {
            assertUIThread("nextPage");

            nextPageOperation.enqueue();
        }

        /// <summary>
        /// The assertion names this method "prevPage".
        /// </summary>
        public void previousPage()
        {
            assertUIThread("prevPage");

            prevPageOperation.enqueue();
        }

        /// <summary>
        /// Same fire-and-forget pattern.
        /// </summary>
        public void prevLine()
        {
            assertUIThread("prevLine");

            prevLineOperation.enqueue();
        }

        /// <summary>
        /// Worker-thread only; it hands over the notifications in the order they were collected.
        /// </summary>
        private void pushQueuedNotifications()
        {
            assertWorkerThread("BookBackgroundWorker.pushQueuedNotifications");

            // Each entry becomes one invokeLater, so listeners run in collection order after
            // anything handed back earlier.
            Iterator iterator = queuedNotifications.iterator();

            while (iterator.hasNext())
            {
                invokeLater(iterator.next() as Runnable);
            }

            // Cleared after the loop so every collected runnable is handed over exactly once.
            queuedNotifications.clear();
        }

        /// <summary>
        /// Enqueuing raises renderCanceler, so pending render work yields to the refresh.
        /// </summary>
        public void refresh()
        {
            assertUIThread("refresh");
            refreshOperation.enqueue();
        }

        /// <summary>
        /// UI-thread only; it is called from Operation.enqueue.
        /// </summary>
        protected void requestRender()
        {
            assertUIThread("BookBackgroundWorker.requestRender");

            // Collapses several enqueues in one burst into a single render pipeline.
            if (!renderRequested)
            {
                renderRequested = true;
                // Posting the pipeline instead of enqueuing it directly puts the render work
                // behind whatever operations the current UI code is still queuing.
                invokeLater(enqueueRenderOperationsRunnable);
            }
        }

        /// <summary>
        /// Hands a runnable back to the UI thread, after those handed back before it.
        /// </summary>
        private void invokeLater(Runnable runnable)
        {
            // Safe from either thread: the worker calls this from updateState and
            // pushNotifications, and the UI thread calls it from requestRender.
            eventThreadWork.Enqueue(runnable);
            // Wakes waitForQueuedWork so it drains without waiting for an operation to finish.
            workSignal.Set();
            // Posts a drain to the UI thread in case nobody is blocked in waitForQueuedWork.
            synchronizationUtilities.invokeLater(runEventThreadWorkRunnable);
        }

        /// <summary>
        /// Runs on the UI thread from the posted drain runnable or from waitForQueuedWork.
        /// </summary>
        private void runEventThreadWork()
        {
            Runnable runnable;
            // Entries added while draining, for example by a runnable that enqueues operations,
            // are picked up by the same loop.
            while (eventThreadWork.TryDequeue(out runnable))
            {
                // Runs in enqueue order; an exception here ends this drain and leaves the rest for
                // the next one.
                runnable.run();
            }
        }

        /// <summary>
        /// On the UI thread, runs what the worker hands back until no operation is left to run and
        /// nothing is left to hand back. Elsewhere, and within a listener it runs, it returns at
        /// once.
        /// </summary>
        public void waitForQueuedWork()
        {
            // The flag makes calls from listeners run by this loop return at once; off the UI
            // thread nothing is drained.
            if (waitingForQueuedWork || !synchronizationUtilities.isEventThread())
            {
                return;
            }
            waitingForQueuedWork = true;
            try
            {
                // Drains first so that runnables already queued, such as a pending render
                // pipeline, can enqueue their operations before the count is checked.
                runEventThreadWork();
                // In-flight is read first: once it is 0, all the work of those operations is queued.
                while (Volatile.Read(ref operationsInFlight) > 0 || !eventThreadWork.IsEmpty)
                {
                    // Woken by each finished operation and each hand-back. Example: nextPage then
                    // getPosition counts 1 in flight, the drain queues the render pipeline for 10,
                    // and the loop ends at 0 with the queue empty.
                    workSignal.WaitOne();
                    runEventThreadWork();
                }
            }
            finally
            {
                // Cleared even if a runnable throws, so later getters can wait again.
                waitingForQueuedWork = false;
            }
        }

        /// <summary>
        /// UI-thread only; it raises renderCanceler and is stopped only through globalCanceler,
        /// which dispose raises.
        /// </summary>
        public void setColors(Color textColor, Color backgroundColor)
        {
            assertUIThread("setColors");

            // Sends no notification; listeners learn of the change through the render pipeline the
            // enqueue triggers.
            new Operation(this, "setColors", renderCanceler, globalCanceler, null, new Operation.PerformOperationCallback<ICancelRequester>(
                                                                                        delegate(
                                                                                            ICancelRequester
                                                                                                cancelRequester)
                                                                                        {
                                                                                            return bookBehavior.
                                                                                                       setColors
                                                                                                       (textColor
                                                                                                        ,
                                                                                                        backgroundColor
                                                                                                        ,
                                                                                                        cancelRequester);
                                                                                        })).
                enqueue();
        }

        /// <summary>
        /// Same cancel pattern as setColors; the new size reaches uiThreadState through the
        /// following updateStateOperation.
        /// </summary>
        public void setFontSize(Int32 newSize)
        {
            assertUIThread("setFontSize");

            // A new operation per call; newSize is captured for the worker.
            new Operation(this, "setFontSize", renderCanceler, globalCanceler, null, new Operation.PerformOperationCallback<ICancelRequester>(
                                                                                          delegate(ICancelRequester
                                                                                                       cancelRequester)
                                                                                          {
                                                                                              return
                                                                                                  bookBehavior.
                                                                                                      setFontSize(
                                                                                                          newSize,
                                                                                                          cancelRequester);
                                                                                          })).enqueue();
        }

        /// <summary>
        /// Sizes are given with margins included; the behavior receives the inner area.
        /// </summary>
        public void setSize(Int32 newWidth, Int32 newHeight)
        {
            assertUIThread("setSize");

            new Operation(this, "setSize", renderCanceler, globalCanceler, null, new Operation.PerformOperationCallback<ICancelRequester>(
                                                                                     delegate(ICancelRequester
                                                                                                  cancelRequester)
                                                                                     {
                                                                                         // Subtracts both margins on each axis, e.g. 480 by
                                                                                         // 800 becomes 464 by 740.
                                                                                         return bookBehavior.setSize(
                                                                                             newWidth - 2 * getMarginX(),
                                                                                             newHeight - 2 * getMarginY(),
                                                                                             cancelRequester);
                                                                                     })).enqueue();
        }
    }
}
