using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.kcp.application.metrics;
using com.amazon.kcp.application.metrics.Internal;
using com.amazon.kcp.application.models.Internal;
using com.selvano.common.log;

namespace com.amazon.kcp.application.Internal.commands
{
    public class ProcessTodoAnnotationsCommand : CCommand
	{
        /// <summary>
        /// Log level passed to every Log.log call in this class.
        /// </summary>
        private const int LogLevelInfo = 2;

        /// <summary>
        /// Created once in the constructor, so the same instances are passed to both register and
        /// unregister.
        /// </summary>
        private IStatefulTodoItemCallback itemAddedCallback;
        private IStatefulTodoItemCallback itemErrorCallback;
        private IStatefulTodoItemCallback itemProcessedCallback;
        private IIntCallback syncFinishedCallback;

        private readonly bool throttled;
        private readonly LocalTodoManager todoManager;
        private readonly bool userInitiated;
		
		public ProcessTodoAnnotationsCommand(LocalTodoManager todoManager, bool throttled, bool userInitiated)
		{
			this.todoManager = todoManager;
			this.throttled = throttled;
			this.userInitiated = userInitiated;

			itemAddedCallback = new ItemAddedCallback(this);
			itemProcessedCallback = new ItemProcessedCallback(this);
			itemErrorCallback = new ItemErrorCallback(this);
			syncFinishedCallback = new SyncFinishedCallback(this);
		}

        private void doneProcessingAnnotations()
        {
            Log.log(LogLevelInfo, "Done processing all events in the todo queue, therefore all annotation events. has error = " + hasError());
            kill();
        }

        public override void execute()
        {
            // Callbacks are registered before the sync starts, so events raised while it runs
            // reach this command.
            todoManager.getItemAddedEvent().register(itemAddedCallback);
            todoManager.getItemProcessedEvent().register(itemProcessedCallback);
            todoManager.getItemErrorEvent().register(itemErrorCallback);
            todoManager.getSyncFinishedEvent().register(syncFinishedCallback);

            if (userInitiated)
            {
                todoManager.syncWithRemoteTodo(throttled, CallbackPriority.CBP_HIGH);
            }
            else
            {
                todoManager.syncWithRemoteTodo(throttled, CallbackPriority.CBP_LOW);
            }
        }

        public override void kill()
        {
            // Unregistering first stops the manager from calling back into a command that has been
            // killed.
            unregister();
            base.kill();
        }

        private void onItemAdded(StatefulTodoItemWrapper item)
        {
            Log.log(LogLevelInfo, "Item added, " + todoManager.getQueueSize() + " remain");
        }

        private void onItemError(StatefulTodoItemWrapper item)
        {
            // An item error marks the command as failed but doesn't stop it; the remaining items
            // still run.
            setError(true);

            // The reported item is still counted by getQueueSize here, so a size of 1 means it was
            // the last one; a size of 3 logs "2 remain".
            if (todoManager.getQueueSize() == 1)
            {
                doneProcessingAnnotations();
            }
            else
            {
                Log.log(LogLevelInfo, "Error processing item, " + (todoManager.getQueueSize() - 1) + " remain");
            }
        }

        private void onItemProcessed(StatefulTodoItemWrapper item)
        {
            if (todoManager.getQueueSize() == 1)
            {
                doneProcessingAnnotations();
            }
            else
            {
                Log.log(LogLevelInfo, "Item processed successfully, " + (todoManager.getQueueSize() - 1) + " remain");
            }
        }

        private void onSyncFinished(int value)
        {
            // A value of 1 with items still queued leaves completion to the item events, while 1
            // with an empty queue finishes now. Any other value reports an error metric, sets the
            // error flag and finishes at once, even if items remain.
            if (value == 1)
            {
                if (todoManager.getQueueSize() != 0)
                {
                    Log.log(LogLevelInfo, "Sync finished, " + todoManager.getQueueSize() + " remain");
                    return;
                }
            }
            else
            {
                MetricsManager.getInstance().reportMetric("ProcessTodoAnnotationsCommand", "ProcessTodoAnnotationsError", MetricType.ERROR);
                Log.log(LogLevelInfo, "Sync failed, " + todoManager.getQueueSize() + " remain");
                setError(true);
            }
            doneProcessingAnnotations();
        }

        private void unregister()
        {
            todoManager.getItemAddedEvent().unregister(itemAddedCallback);
            todoManager.getItemProcessedEvent().unregister(itemProcessedCallback);
            todoManager.getItemErrorEvent().unregister(itemErrorCallback);
            todoManager.getSyncFinishedEvent().unregister(syncFinishedCallback);
        }

        /// <summary>
        /// Adapters like this one hold the command and forward each event to its private handler,
        /// because the manager's events take callback objects.
        /// </summary>
        private class ItemAddedCallback : IStatefulTodoItemCallback
        {
            private ProcessTodoAnnotationsCommand command;

            public ItemAddedCallback(ProcessTodoAnnotationsCommand command)
            {
                this.command = command;
            }

            public void execute(StatefulTodoItemWrapper item)
            {
                command.onItemAdded(item);
            }
        }

        private class ItemErrorCallback : IStatefulTodoItemCallback
        {
            private ProcessTodoAnnotationsCommand command;

            public ItemErrorCallback(ProcessTodoAnnotationsCommand command)
            {
                this.command = command;
            }

            public void execute(StatefulTodoItemWrapper item)
            {
                command.onItemError(item);
            }
        }

        private class ItemProcessedCallback : IStatefulTodoItemCallback
        {
            private ProcessTodoAnnotationsCommand command;

            public ItemProcessedCallback(ProcessTodoAnnotationsCommand command)
            {
                this.command = command;
            }

            public void execute(StatefulTodoItemWrapper item)
            {
                command.onItemProcessed(item);
            }
        }

        /// <summary>
        /// Forwards the int result of the sync to onSyncFinished.
        /// </summary>
        private class SyncFinishedCallback : IIntCallback
        {
            private ProcessTodoAnnotationsCommand command;

            public SyncFinishedCallback(ProcessTodoAnnotationsCommand command)
            {
                this.command = command;
            }

            public void execute(int value)
            {
                command.onSyncFinished(value);
            }
        }
	}
}
