using System.Collections.Generic;
using ISSPlugin;

namespace PluginAbstract
{
    /// <summary>
    /// Base of the plug-ins' detectors: keeps what the host passes to Initialize and reports
    /// actions and statistics back through the host's callbacks.
    /// </summary>
    public abstract class DetectorAbstract : ISSDetector
    {
        protected object settings;
        protected bool isInGameMode;
        protected OnActionEvent onActionCallback;
        protected OnStatisticsEvent onStatisticsCallback;

        private bool statisticsMode;

        public void Initialize(Dictionary<object, int> triggers2ActionIDs, OnStatisticsEvent onStatisticsCallback, OnActionEvent onActionCallback, object settings, bool isInGameMode)
        {
            this.onStatisticsCallback = onStatisticsCallback;
            this.onActionCallback = onActionCallback;
            this.settings = settings;
            this.isInGameMode = isInGameMode;
            Initialize(triggers2ActionIDs);
        }

        protected abstract void Initialize(Dictionary<object, int> triggers2ActionIDs);

        /// <summary>
        /// Statistics events reach the host only while it has statistics mode on.
        /// </summary>
        public virtual void SetStatisticsMode(bool mode)
        {
            statisticsMode = mode;
        }

        protected void FireActionEvent(int action, object trigger)
        {
            onActionCallback(this, trigger, action);
        }

        protected void FireStatisticsEvent(StatisticsEvent statisticsEvent)
        {
            if (statisticsMode && onStatisticsCallback != null)
            {
                onStatisticsCallback(this, statisticsEvent.TimeStamp, statisticsEvent.HID, statisticsEvent.Page, statisticsEvent.GenericName, null, statisticsEvent.IsPress);
            }
        }

        public abstract void Dispose();
    }
}
