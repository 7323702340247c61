/*
 * Runs a sync as a queue of sub-commands, one at a time. The constructor checks the steps bit
 * field and queues up to four commands in a fixed order. authenticatedExecute starts the first one
 * on the executor. Each completion comes back through StepFinishedCallback to handleStepFinished,
 * which drops the finished head, records any error and starts the next. When the queue is empty,
 * the command kills itself.
 */
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;
using com.amazon.kcp.application.Internal.commands;
using com.amazon.kcp.application.metrics.Internal;
using com.amazon.kcp.library.models;
using com.amazon.kcp.util;
using com.selvano.common.log;

namespace com.amazon.kcp.application.Internal
{
	public class SyncCommand : CAuthenticatedCommand
	{
        /// <summary>
        /// Passes the executor's completion signal for the current step to handleStepFinished on
        /// the owning command.
        /// </summary>
        private class StepFinishedCallback : ICallback
        {
            private SyncCommand command;

            public StepFinishedCallback(SyncCommand command)
            {
                this.command = command;
            }
            
            public void execute()
            {
                command.handleStepFinished();
            }
        }

		private IKindleApplicationController applicationController;
		/// <summary>
		/// Holds the pending steps. The running step stays at the head until it finishes, so
		/// handleStepFinished can read it back with getFirst.
		/// </summary>
		private LinkedList stepCommands;
		private ICallback stepFinishedCallback;

        public SyncCommand(IKindleApplicationController appController, IStatusTracker statusTracker, int steps, IAnnotationCache annotationCache, bool throttled, ILocalBookInfo bookInfo, long msLimit, bool userInitiated)
            : base(appController, appController.getAuthenticationManager(), false)
		{
			this.stepCommands = new LinkedList();
			this.applicationController = appController;
			this.stepFinishedCallback = new StepFinishedCallback(this);
			
			//Some key assertions to ensure that the steps bitfields doesn't hold unsupported flags
			//Also asserting incompatible flags in the context of a single-book sync (the only type of sync they allow is LPR_DOWNLOAD)
			Log.logAssert((steps & -60) == 0, 
					"SyncCommand Constructor hasn't been updated to deal with a new sync step.");
			// Because -60 clears every bit except 1, 2, 8, 16 and 32, the check above allows only
			// those flags. A single-book sync may not include bit 2 or the full 41 (1 + 8 + 32)
			// combination, and a global sync may not include bit 16.
			if (bookInfo != null)
			{
				Log.logAssert((steps & 2) != 2 &&
                              (steps & 41) != 41,
						"Can't sync metadata or process todo for a single-book sync"
						);
			}
			else
			{
				Log.logAssert((steps & 16) != 16,
						"Can't downlaod LPR for a global sync"
						);
			}
			Log.logAssert(msLimit >= 0, "time limit can't be negative");
			// A positive limit is accepted only when steps is exactly 1; for example, steps 3 with
			// any positive limit fails the assertion.
			if (msLimit > 0)
			{
				Log.logAssert(steps == 1, "Can only time limit a journal upload.");
			}
	
			if ((steps & 1) == 1)
			{
				Log.logAssert(annotationCache != null, "Annotation cache can't be null");
				// A real null check follows the assertion, so a missing cache just skips the
				// upload. An empty cache queues nothing, and otherwise the upload needs annotation
				// syncing on or bit 32 set.
				if (annotationCache != null)
				{
                    if (!annotationCache.isEmpty())
                    {
                        if (annotationCache.isSyncAnnotationsOn() || (steps & 32) != 0)
                        {
                            UploadJournalCommand uploadJournalCommand = new UploadJournalCommand(applicationController, annotationCache.getJournal(), msLimit);
                            stepCommands.addLast(uploadJournalCommand);
                        }
                    }
				}
			}
			if ((steps & 2) == 2)
			{
				CSyncMetadataCommand syncAnnotationCommand = new CSyncMetadataCommand(applicationController, statusTracker, throttled);
				stepCommands.addLast(syncAnnotationCommand);
			}
            // This step needs all three of bits 1, 8 and 32, so steps 9 (1 + 8) does not queue it.
            if ((steps & 41) == 41)
            {
                ProcessTodoAnnotationsCommand processTodofromMetadataCommand = new ProcessTodoAnnotationsCommand(appController.getTodoManager(), throttled, userInitiated);
                stepCommands.addLast(processTodofromMetadataCommand);
            }
			if ((steps & 16) == 16)
			{
				Log.logAssert(bookInfo != null, "Book can't be null");
				if (bookInfo != null && !Utils.isNullOrEmpty(bookInfo.getAsin()))
				{
					UpdateLocationCommand lprCommand = new UpdateLocationCommand(bookInfo, applicationController, applicationController.getAuthenticationManager(), applicationController.library().getLocalLibrary(), applicationController.getWebConnector());
					stepCommands.addLast(lprCommand);
				}
			}
		}

		protected override void authenticatedExecute()
		{
			setError(false);
			processOneStep();
		}

		private void handleStepFinished()
		{
			ICommand step = (ICommand)stepCommands.getFirst();
			stepCommands.removeFirst();
			// A failed step marks the whole sync as failed but does not stop the remaining steps.
			if (step.hasError())
			{
				MetricsManager.getInstance().reportMetric("SyncCommand", "SyncCommandError", com.amazon.kcp.application.metrics.MetricType.ERROR);
				setError(true);
			}
			processOneStep();
		}

        public override void kill()
		{
			// While a step is running, only the executor is stopped; the base kill runs only when
			// the executor is idle.
			if (executor.isRunning())
			{
				executor.stop();
			}
			else
			{
				base.kill();
			}
		}

		private void processOneStep()
		{
			if (stepCommands.isEmpty() == false)
			{
				ICommand step = (ICommand)stepCommands.getFirst();
				executor.execute(step, stepFinishedCallback);
			}
			else
			{
                kill();
			}
		}
	}
}
