using System;
using System.Collections.Generic;
using System.Linq;
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.foundation.Internal.net;
using com.amazon.kcp.application.metrics.Internal;
using com.amazon.kcp.application.models.Internal;
using com.amazon.kcp.application.Internal.commands;
using com.amazon.kcp.library.models;
using com.amazon.kcp.store.Internal.commands;
using com.amazon.system.io;
using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;
using com.selvano.common.log;
using com.amazon.system;
using com.amazon.kcp.reader.models;
using com.amazon.winphone.util;
using System.Collections;

namespace com.amazon.kcp.application.Internal {
    /// <summary>
    /// Queue of Todo items on the device.
    /// Holds item until they are processed, then tells the server it's done with them and processes more.
    /// 
    /// For download todo items, it fires off a DownloadContentCommand for us.
    /// </summary>
    class LocalTodoQueue
    {
        /// <summary>
        /// Compared with the title of a NAME_UPDATE download item; a match triggers forced
        /// deregistration.
        /// </summary>
        private const string DEREGISTER_TITLE = "Deregister"; 
        
        /// <summary>
        /// Remote removal runs on its own executor. onTodoItemProcessed reads hasError on each
        /// executor separately, so a removal failure is reported apart from a processing failure.
        /// </summary>
        private CAsynchronousCallbackExecutor removalExecutor = new CAsynchronousCallbackExecutor();
        private CAsynchronousCallbackExecutor executor = new CAsynchronousCallbackExecutor();
        private LightWebConnector webConnector;
        private IKindleApplicationController appController;
        private IFileConnectionFactory fileConnectionFactory;
        private StatefulTodoItemEventProvider itemAddedEvent = new StatefulTodoItemEventProvider();
        private StatefulTodoItemEventProvider itemProcessedEvent = new StatefulTodoItemEventProvider();
        private StatefulTodoItemEventProvider itemErrorEvent = new StatefulTodoItemEventProvider();
        private StatefulTodoItemEventProvider itemProcessingEvent = new StatefulTodoItemEventProvider();
        /// <summary>
        /// Sorted by StatefulTodoItemWrapperComparator, so first() is always the next item to
        /// process.
        /// </summary>
        private TreeSet queue = new TreeSet(new StatefulTodoItemWrapperComparator());
        /// <summary>
        /// The item being processed. It is set by launchInitialCommand, read by the callbacks and
        /// cleared by removeCurrentItem.
        /// </summary>
        private StatefulTodoItemWrapper currentTodoItem;
        private ICallback removeFromRemoteTodoCallback;
        private ICallback todoItemProcessedCallback;
        private IAccountSecretProvider secretsProvider;
        private AuthenticationManager authenticationManager;


        public LocalTodoQueue(IFileConnectionFactory fileConnectionFactory, LightWebConnector webConnector, AuthenticationManager authenticationManager, IKindleApplicationController appController, IAccountSecretProvider secretsProvider)
        {
            this.authenticationManager = authenticationManager;
            this.fileConnectionFactory = fileConnectionFactory;
            this.webConnector = webConnector;
            this.appController = appController;
            this.secretsProvider = secretsProvider;
            // Both callbacks are created once and reused for every item.
            todoItemProcessedCallback = new TodoItemProcessedCallback(this);
            removeFromRemoteTodoCallback = new RemoveFromRemoteTodoCallback(this);
        }

        /// <summary>
        /// Tell the current todoItem (and command) that it should cancel.
        /// </summary>
        public void cancelAllActions()
        {
            // clear, so that iterateTodoItem's next(true) doesn't advance (going fallow)
            clear();

            // Only an executor that is running is cancelled.
            if (executor.isRunning())
            {
                executor.cancel();
            }
            if (removalExecutor.isRunning())
            {
                removalExecutor.cancel();
            }
        }

        //Clear the todo queue without firing any events.
        public void clear()
        {
            queue.clear();
        }

        /// <summary>
        /// Start/continue iterating LocalTodoItems. 
        /// </summary>
        public void execute()
        {
            // execute does nothing while either executor is busy. This makes it safe to call
            // repeatedly, and it is called again after each item finishes so that processing
            // continues.
            if (!executor.isRunning() &&
                    !removalExecutor.isRunning() &&
                    (queue.size() != 0) &&
                    authenticationManager.isAuthenticated())
            {


                Log.log(Log.LOG_INFORMATION, "TODO QUEUE: starting to process the queue, total size " + 
                    queue.size());

                launchInitialCommand();
            }
        }

        public IStatefulTodoItemEventProvider getItemAddedEvent()
        {
            return itemAddedEvent;
        }

        public IStatefulTodoItemEventProvider getItemErrorEvent()
        {
            return itemErrorEvent;
        }

        /// <summary>
        /// Given a todoItem, this returns the corresponding todoItem that's already in the queue if present else
        /// returns null
        /// </summary>
        /// <param name="todoItem">The TodoItem for which we want to check if it's already present in the queue</param>
        /// <returns>The TodoItem in the queue corresponding to the given TodoItem</returns> 
        public TodoItem getItemInQueue(TodoItem todoItem)
        {
            TodoItem todoItemInQueue = null;
            Iterator iterator = queue.iterator();

            while (iterator.hasNext())
            {
                todoItemInQueue = ((StatefulTodoItemWrapper)iterator.next()).getTodoItem();
                if (todoItemInQueue.Equals(todoItem))
                {
                    return todoItemInQueue;
                }
            }
            return null;
        }

        public IStatefulTodoItemEventProvider getItemProcessedEvent()
        {
            return itemProcessedEvent;
        }

        public IStatefulTodoItemEventProvider getItemProcessingEvent()
        {
            return itemProcessingEvent;
        }

        /// <summary>
        /// Insert a todoItem, based on priority.   Lowest number is highest priority.
        /// </summary>
        /// <param name="todoItem"></param>
        public void insert(TodoItem todoItem, bool isFromRemoteQueue)
        {
            // An item already queued is ignored silently, and no added event fires.
            if (!isItemInQueue(todoItem))
            {
                StatefulTodoItemWrapper todoItemWrapper = new StatefulTodoItemWrapper(todoItem, isFromRemoteQueue);

                // Marked QUEUED before insertion so listeners of the added event see that state.
                todoItemWrapper.setState(StatefulTodoItemWrapper.State.QUEUED_STATE);
                queue.add(todoItemWrapper);
                itemAddedEvent.notifyListeners(todoItemWrapper);
            }
        }
        /// <summary>
        /// Returns true if the given todo item is already in the queue
        /// </summary>
        /// <param name="todoItem"></param>
        /// <returns></returns>
        public bool isItemInQueue(TodoItem todoItem)
        {
            return (null != getItemInQueue(todoItem));
        }

        private void launchInitialCommand()
        {
            Log.logAssert(queue.size() != 0, "launchInitialCommand called with an empty queue!");

            // Guards the first() call below; on an empty queue the method only logs an error.
            if (queue.size() == 0)
            {
                Log.log(Log.LOG_ERROR, "Todo queue has size 0 when initial command was launched!");
                return;
            }

            currentTodoItem = (StatefulTodoItemWrapper)queue.first();
            TodoItem.Action action = currentTodoItem.getTodoItem().getAction();
            TodoItem.Type type = currentTodoItem.getTodoItem().getType();
            Log.logAssert(action != TodoItem.Action.UNKNOWN, "Unknown action!");
            Log.logAssert(type != TodoItem.Type.UNKNOWN, "Unknown type!");
            Log.log(Log.LOG_INFORMATION, "Processing todoItem: " +
                                         "key: " + currentTodoItem.getTodoItem().getKey() + ", " +
                                         "action: " + currentTodoItem.getTodoItem().getActionString() + ", " +
                                         "type: " + currentTodoItem.getTodoItem().getTypeString());

            // The saved state decides where to resume. NO_STATE is promoted to QUEUED. FINISHED
            // skips straight to completion. REMOVING_FROM_TODO re-sends only the server-side
            // removal.
            if (currentTodoItem.getState() == StatefulTodoItemWrapper.State.NO_STATE)
            {
                currentTodoItem.setState(StatefulTodoItemWrapper.State.QUEUED_STATE);
            }
            else if (currentTodoItem.getState() == StatefulTodoItemWrapper.State.FINISHED_STATE)
            {
                onTodoItemProcessed();
                return;
            }
            else if (currentTodoItem.getState() == StatefulTodoItemWrapper.State.REMOVING_FROM_TODO_STATE)
            {
                removeFromRemoteTodo();
                return;
            }

            // An item that already carries an error is completed without being run again.
            if (currentTodoItem.getError() != StatefulTodoItemWrapper.Error.NO_ERROR)
            {
                onTodoItemProcessed();
                return;
            }

            Log.logAssert(
                currentTodoItem.getState() == StatefulTodoItemWrapper.State.QUEUED_STATE ||
                currentTodoItem.getState() == StatefulTodoItemWrapper.State.PROCESSING_STATE,
                "Invalid todo item state!");

            // from here we're in a queued or processing state; a fresh executor keeps an earlier
            // item's error from being read as this item's.
            executor = new CAsynchronousCallbackExecutor();
            // Stays null for branches handled inline. In that case the callback below runs
            // immediately instead of waiting on executor.
            CCommand commandToExecute = null;
            if (action == TodoItem.Action.DOWNLOAD &&
                (type == TodoItem.Type.BOOK ||
                 type == TodoItem.Type.BOOK_SAMPLE ||
                 type == TodoItem.Type.PERSONAL))
            {
                Log.log(Log.LOG_INFORMATION, "TODO QUEUE: Downloading a book or sample");
                commandToExecute = new DownloadContentCommand(appController.library(), webConnector, fileConnectionFactory, currentTodoItem, this.authenticationManager, appController);
            }
            else if ((action == TodoItem.Action.UPDATE_ANNOTATION))
            {
                string bookId = currentTodoItem.getTodoItem().getKey();
                bool isSample = (currentTodoItem.getTodoItem().getType() == TodoItem.Type.BOOK_SAMPLE);
                // The sidecar is fetched only if the book is in the local library. Otherwise the
                // item is reported CANCELLED and completes with no command.
                if (appController.library().getLocalLibrary().getBook(bookId, isSample) != null)
                {
                    Log.log(Log.LOG_INFORMATION, "Downloading sidecar");
                    commandToExecute = new DownloadSidecarCommand(appController.library(), webConnector, appController.getAuthenticationManager(),
                        fileConnectionFactory, bookId, currentTodoItem.getTodoItem().getTypeString(), currentTodoItem);
                }
                else
                {
                    currentTodoItem.reportState(StatefulTodoItemWrapper.CompletionStatus.CANCELLED.ToString());
                }
            }
            else if (action == TodoItem.Action.DELETE)
            {
                Log.log(Log.LOG_INFORMATION, "TODO QUEUE: Revoking an item");
                commandToExecute = new com.amazon.kcp.library.Internal.commands.RevokeCommand(appController.library().getLocalLibrary(), currentTodoItem.getTodoItem().getKey());
            }
            else if (action == TodoItem.Action.UPDATE_LAST_PAGE_READ)
            {
                int sequenceNumber = currentTodoItem.getTodoItem().getSequence();
                string bookId = currentTodoItem.getTodoItem().getKey();
                bool isSample = (currentTodoItem.getTodoItem().getType() == TodoItem.Type.BOOK_SAMPLE);
                // If the book is present, the server's last-page-read is applied to it directly;
                // no command is queued.
                ILocalBookItem bookItem = appController.library().getLocalLibrary().getBook(bookId, isSample);
                if (bookItem != null)
                {
                    string title = currentTodoItem.getTodoItem().getTitle();
                    bookItem.updateServerLastPageRead(sequenceNumber, null, 0, title);
                    bookItem.proposeFurthestReadLocation(1);
                }
                else
                {
                    currentTodoItem.reportState(StatefulTodoItemWrapper.CompletionStatus.CANCELLED.ToString());
                }
            }
            else if ((action == TodoItem.Action.DOWNLOAD) &&
                    (type == TodoItem.Type.NAME_UPDATE) &&
                    (currentTodoItem.getTodoItem().getTitle().Equals(DEREGISTER_TITLE)))
            {
                // Forced deregistration clears the authentication, secure storage and account
                // secrets inline, then completes the item through the normal callback.
                MetricsManager.getInstance().reportMetric("LocalTodoQueue", "ForceDeregister");
                Log.log(Log.LOG_INFORMATION, "Deregistration requested via TODO.");
                authenticationManager.removeAuthentication();
                appController.getUpdateManager().clearSecureStorage();
                appController.getAccountSecretProvider().clearSecrets();
            }
            else if ((action == TodoItem.Action.SEND) &&
                (type == TodoItem.Type.REMOTE_COMMAND))
            {
                // Only keys containing SYSLOG:UPLOAD start a command. Any other remote command
                // completes immediately without doing anything.
                if (currentTodoItem.getTodoItem().getKey().IndexOf("SYSLOG:UPLOAD") != -1)
                {
                    Log.log(Log.LOG_INFORMATION, "Uploading metrics");
                    commandToExecute = new SendMetricsCommand(appController, authenticationManager, currentTodoItem.getTodoItem().getKey(), webConnector, currentTodoItem);
                }
            }
            else if ((action == TodoItem.Action.DOWNLOAD) &&
                (type == TodoItem.Type.SOFTWARE_UPDATE))
            {
                SoftwareUpdateTodoItem todoItem = (SoftwareUpdateTodoItem)currentTodoItem.getTodoItem();
                // The update is posted with invokeLater and the item completes at once, without
                // waiting for the update to be processed.
                SynchronizationUtilities.getUtilities().invokeLater(new ProcessUpdateTodoItemRunnable(this, todoItem));
            }
            else if ((action == TodoItem.Action.SET) &&
                (type == TodoItem.Type.ACCOUNT_SECRETS))
            {
                // The value is a comma-separated list. For example, "a,b" clears the existing
                // secrets and then appends "a" and "b". A null value leaves the current secrets
                // untouched.
                string secretsStr = currentTodoItem.getTodoItem().getValue();
                Log.logAssert(secretsStr != null, "retrieved empty account secrets");
                if (secretsStr != null)
                {
                    // Clear the existing set of secrets
                    secretsProvider.clearSecrets();

                    // Split the string of secrets at comma char
                    string[] splitSecrets = StringUtil.split(secretsStr, ',');
                    for (int i = 0; splitSecrets != null && i < splitSecrets.Length; i++)
                    {
                        // foreach secret, add it to the set
                        secretsProvider.appendAccountSecret(splitSecrets[i]);
                    }
                }
            }
            else if ((action == TodoItem.Action.UPLOAD) &&
                (type == TodoItem.Type.WATERMARKS_SNAPSHOT))
            {
                commandToExecute = new library.Internal.commands.UploadWatermarkSnapshotCommand(
                    appController.library().getLocalLibrary(),
                    currentTodoItem.getTodoItem().getURL(),
                    appController.getWebConnector(),
                    this.authenticationManager);
            }
            else
            {
                // An unrecognized item is reported as UNRECOGNIZED_ERROR and sent straight to
                // remote removal, bypassing the callback selection below.
                Log.log(Log.LOG_INFORMATION, "TODO QUEUE: Unknown todo item, removing from server with UNRECOGNIZED and removing locally. " +
                    "Action " + currentTodoItem.getTodoItem().getActionString());
                currentTodoItem.reportState(StatefulTodoItemWrapper.Error.UNRECOGNIZED_ERROR.ToString());
                itemProcessingEvent.notifyListeners(currentTodoItem);
                removeFromRemoteTodo();
                return;
            }

            ICallback callback = null;
            // Items that need removal from the server route completion through
            // removeFromRemoteTodo; others go directly to onTodoItemProcessed.
            if (currentTodoItem.needsRemoteRemoval())
            {
                callback = removeFromRemoteTodoCallback;
            }
            else
            {
                callback = todoItemProcessedCallback;
            }

            if (commandToExecute != null)    // these are the non-async commands
            {
                // PROCESSING_STATE is set only when a command actually runs.
                currentTodoItem.setState(StatefulTodoItemWrapper.State.PROCESSING_STATE);
                itemProcessingEvent.notifyListeners(currentTodoItem);
                executor.execute(commandToExecute, callback);
            }
            else
            {
                itemProcessingEvent.notifyListeners(currentTodoItem);
                // No command ran, so executor.hasError() is false.
                callback.execute();
            }
        }

        private void onTodoItemProcessed()
        {
            // An error in removal is only logged. An error in processing fires the error event and
            // leaves the item's state unchanged. In both cases the item is still taken out of the
            // local queue.
            bool valid = (currentTodoItem != null);
            Log.logAssert(valid, "Invalid current todo item");
            if (valid)
            {
                if (removalExecutor.hasError())
                    Log.log(Log.LOG_INFORMATION, "TODO QUEUE: Error in LocalTodoQueue removal from todo");

                if (executor.hasError())
                {
                    Log.log(Log.LOG_INFORMATION, "TODO QUEUE: Error in LocalTodoQueue onTodoItemProcessed");
                    itemErrorEvent.notifyListeners(currentTodoItem);
                }
                else
                {
                    Log.log(Log.LOG_INFORMATION, "TODO QUEUE: Success in LocalTodoQueue onTodoItemProcessed");
                    currentTodoItem.setState(StatefulTodoItemWrapper.State.FINISHED_STATE);
                    itemProcessedEvent.notifyListeners(currentTodoItem);
                }

                // Removal must come before execute so that queue.first() returns the next item;
                // otherwise the same one would be picked again.
                removeCurrentItem();

                // queue up more items
                execute();
            }
        }

        /// <summary>
        /// Removes the first item from the queue.
        /// </summary>
        public void pop()
        {
            // Removes the head of the queue, whether or not it is currentTodoItem.
            queue.remove(queue.first());
        }

        /// <summary>
        /// Removes the current todo item from the queue.
        /// </summary>
        private void removeCurrentItem()
        {
            if (currentTodoItem != null)
            {
                // Found through the comparator, which returns 0 for an equal wrapper.
                queue.remove(currentTodoItem);
                currentTodoItem = null;
            }
        }

        private void removeFromRemoteTodo()
        {
            // Expects both executors to be idle before starting removal.
            Log.logAssert(!executor.isRunning(), "Executor should not be running");
            Log.logAssert(!removalExecutor.isRunning(), "Removal executor should also not be running");

            bool valid = (currentTodoItem != null);
            Log.logAssert(valid, "Invalid current todo item");

            // After a processing error, only SERVER_ERROR and CDE_ERROR items are still removed
            // from the server. Every other error finishes locally and the server entry is left in
            // place.
            if (executor.hasError())
            {
                Log.log(Log.LOG_INFORMATION, "Error: LocalTodoQueue error on processing TODO item");

                if (currentTodoItem.getError() != StatefulTodoItemWrapper.Error.SERVER_ERROR &&
                    currentTodoItem.getError() != StatefulTodoItemWrapper.Error.CDE_ERROR)
                {
                    onTodoItemProcessed();
                    return;
                }
            }
            else
            {
                Log.log(Log.LOG_INFORMATION, "Sucess: LocalTodoQueue on book download");
            }

            // The state is recorded first, so that relaunching this item resumes at removal
            // through the REMOVING_FROM_TODO branch.
            currentTodoItem.setState(StatefulTodoItemWrapper.State.REMOVING_FROM_TODO_STATE);
            RemoveTodoCommand removeCommand = new RemoveTodoCommand(authenticationManager, webConnector, currentTodoItem);
            // Completion of the removal always leads to onTodoItemProcessed.
            removalExecutor.execute(removeCommand, todoItemProcessedCallback);
        }

        public int size()
        {
            return queue.size();
        }

        /// <summary>
        /// Tell the current todoItem (and command) that it should stop.
        /// </summary>
        public void stopAllActions()
        {
            // clear, so that iterateTodoItem's next(true) doesn't advance (going fallow)
            clear();

            if (executor.isRunning())
            {
                executor.stop();
            }
            if (removalExecutor.isRunning())
            {
                removalExecutor.stop();
            }
        }

        public TodoItem top()
        {
            // Returns null for an empty queue instead of calling first().
            if (queue.size() != 0)
            {
                return ((StatefulTodoItemWrapper)queue.first()).getTodoItem();
            }
            return null;
        }

        /// <summary>
        /// Bridges the executor's ICallback to the private onTodoItemProcessed.
        /// </summary>
        private class TodoItemProcessedCallback : ICallback
        {
            private LocalTodoQueue todoQueue;
            public TodoItemProcessedCallback(LocalTodoQueue todoQueue)
            {
                this.todoQueue = todoQueue;
            }
            public void execute()
            {
                this.todoQueue.onTodoItemProcessed();
            }
        }

        /// <summary>
        /// Bridges the executor's ICallback to the private removeFromRemoteTodo.
        /// </summary>
        private class RemoveFromRemoteTodoCallback : ICallback
        {
            private LocalTodoQueue todoQueue;
            public RemoveFromRemoteTodoCallback(LocalTodoQueue todoQueue)
            {
                this.todoQueue = todoQueue;
            }
            public void execute()
            {
                this.todoQueue.removeFromRemoteTodo();
            }
        }

        /// <summary>
        /// The comparator used to sort a TreeSet.  The TreeSet is used as a fake queue.
        /// </summary>
        private class StatefulTodoItemWrapperComparator : Comparator
        {
            /// <summary>
            /// Returns 0 only for equal wrappers. Otherwise a lower priority number comes first,
            /// and ties are broken by hash code using &lt;=. For example, priorities 1 and 2 give
            /// -1. Equal priorities with hashes 5 and 9 give -1, and swapping the arguments gives
            /// 1.
            /// </summary>
            public int compare(Object o1, Object o2)
            {
                StatefulTodoItemWrapper todo1 = (StatefulTodoItemWrapper)o1;
                StatefulTodoItemWrapper todo2 = (StatefulTodoItemWrapper)o2;

                if (todo1.Equals(todo2))
                    return 0;

                // Todo 1 comes first
                // 1. If higher priority
                // 2. If same priority and it's hash function result is not greater than todo2
                if (todo1.getTodoItem().getPriority() < todo2.getTodoItem().getPriority() ||
                   ((todo1.getTodoItem().getPriority() == todo2.getTodoItem().getPriority()) &&
                       todo1.GetHashCode() <= todo2.GetHashCode()))
                    return -1;
                else
                    return 1;
            }
        }

        /// <summary>
        /// Processes the update todo item in a separate thread to avoid blocking out other todo items from execution 
        /// </summary>
        private class ProcessUpdateTodoItemRunnable : Runnable
        {
            private SoftwareUpdateTodoItem todoItem;
            private LocalTodoQueue todoQueue;

            public ProcessUpdateTodoItemRunnable(LocalTodoQueue todoQueue, SoftwareUpdateTodoItem todoItem) 
            {
                this.todoQueue = todoQueue;
                this.todoItem = todoItem;
            }

            /// <summary>
            /// Runs on the thread chosen by invokeLater and hands the item to the update manager.
            /// </summary>
            public void run()
            {
                this.todoQueue.appController.getUpdateManager().processUpdateTodoItem(this.todoItem);
            }
        }
    }
}
