/*
 * Lets a page follow one command at a time: connecting a command registers idle and kill callbacks
 * on its events, and switching or disconnecting removes them. The page owns a private status
 * tracker, handed out through getStatusTracker, in which a state and substate can be reported.
 * When the connected command goes idle with an error and a state has been reported, the page logs
 * it, records an error metric, shows an alert and clears the state. Subclasses override
 * onCommandIdle and onCommandKilled to react.
 */
using System;
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;
using com.amazon.kcp.application.metrics.Internal;
using com.amazon.kcp.application.metrics;
using com.amazon.kcp.util;
using com.amazon.system.util;
using com.selvano.common.library.reader;
using com.selvano.common.log;

namespace com.amazon.kcp.application.Internal
{
    public abstract class CBasePage : IBasePage
    {
        /// <summary>
        /// Creates only the tracker; applicationController and both callbacks stay null, so pages
        /// built this way have no controller for reportError.
        /// </summary>
        protected CBasePage()
        {
            statusTracker = new StatusTracker();
        }

        public CBasePage(IKindleApplicationController applicationController)
        {
            statusTracker = new StatusTracker();

            this.applicationController = applicationController;
            // Each callback is created once and reused, so the same instance can later be found by
            // isRegistered and removed.
            commandIdleAction = new Callback(this);
            commandKilledAction = new KillActionCallback(this);
        }

        /// <summary>
        /// Unregisters from the old command before storing the new one, so the page reacts only to
        /// its current command. Passing null simply detaches.
        /// </summary>
        public void connectToCommand(ICommand command)
        {
            if (this.command != null)
            {
                unregisterEvents(this.command);
            }

            this.command = command;

            if (this.command != null)
            {
                registerEvents(this.command);
            }
        }

        /// <summary>
        /// Unregisters but keeps the command reference, so getCommand still returns it afterwards.
        /// </summary>
        public virtual void disconnectPage()
        {
            if (command != null)
            {
                unregisterEvents(command);
            }
        }

        protected ICommand getCommand()
        {
            return command;
        }

        public virtual IStatusTracker getStatusTracker()
        {
            return statusTracker;
        }

        protected virtual void onCommandIdle()
        {
            // Both conditions must hold. An error without a reported state produces nothing, and a
            // reported state without an error is kept rather than cleared.
            if (command.hasError() && statusTracker.hasState())
            {
                Log.log(Log.LOG_ERROR, "Command error: " + statusTracker.getState() + ":" + statusTracker.getSubstate());
                reportError();
            }
        }

        protected virtual void onCommandKilled()
        {
        }

        private void registerEvents(ICommand command)
        {
            command.getIdleEvent().register(commandIdleAction);
            command.getKillEvent().register(commandKilledAction);
        }

        /// <summary>
        /// Alerts and records a metric only when the state is non-empty. The substate is added as
        /// ErrorMessage only when it is non-empty too; otherwise the metric gets null event data.
        /// The state is cleared in every case, so one report yields at most one alert.
        /// </summary>
        protected void reportError()
        {
            if (!Utils.isNullOrEmpty(statusTracker.getState()))
            {
                Map eventData = null;
                if (!Utils.isNullOrEmpty(statusTracker.getSubstate()))
                {
                    eventData = new HashMap();
                    eventData.put("ErrorMessage", statusTracker.getSubstate());
                }

                MetricsManager.getInstance().reportMetric("CBasePageError", statusTracker.getState(), MetricType.ERROR, eventData);

                applicationController.showAlert(statusTracker.getState(), statusTracker.getSubstate());
            }
            statusTracker.clearState();
        }

        private void unregisterEvents(ICommand command)
        {
            // Registration is checked first, so a second detach, such as disconnectPage followed
            // by connectToCommand, skips callbacks that are already removed.
            if (command.getIdleEvent().isRegistered(commandIdleAction))
            {
                command.getIdleEvent().unregister(commandIdleAction);
            }
            if (command.getKillEvent().isRegistered(commandKilledAction))
            {
                command.getKillEvent().unregister(commandKilledAction);
            }
        }

        /// <summary>
        /// An internal state tracker.
        /// </summary>	
        private class StatusTracker : AbstractStatusTracker
        {
            /// <summary>
            /// Clears only the state part; progress and max from the base class are untouched.
            /// </summary>
            public void clearState()
            {
                _hasState = false;
                state = null;
                substate = null;
            }

            public string getState()
            {
                return state;
            }
            public string getSubstate()
            {
                return substate;
            }
            public bool hasState()
            {
                return _hasState;
            }

            /// <summary>
            /// Reports state
            /// </summary>
            public override void reportState(String state, String substate)
            {
                this.state = state;
                this.substate = substate;
                // The flag is set even when both strings are null or empty. In that case
                // reportError shows nothing but still clears the state.
                _hasState = true;
            }

            private string state;
            private string substate;
            private bool _hasState;
        }

        /// <summary>
        /// Adapts the page's onCommandIdle to the ICallback that the command's idle event expects.
        /// </summary>
        private class Callback : ICallback
        {
            public Callback(CBasePage page)
            {
                this.page = page;
            }

            public void execute()
            {
                page.onCommandIdle();
            }

            private CBasePage page;
        }
        /// <summary>
        /// Adapts the page's onCommandKilled to the ICallback that the command's kill event
        /// expects.
        /// </summary>
        private class KillActionCallback : ICallback
        {
            public KillActionCallback(CBasePage page)
            {
                this.page = page;
            }

            public void execute()
            {
                page.onCommandKilled();
            }

            private CBasePage page;
        }


        protected IKindleApplicationController applicationController;
        private ICallback commandIdleAction;
        private ICallback commandKilledAction;
        private ICommand command;
        private readonly StatusTracker statusTracker;
    }
}
