/*
 * Subscribes to a source's PropertyChanged and forwards changes to one callback. Changes of the
 * chosen property go through a DelayedUpdater, so they are coalesced and reported later on its
 * worker thread with the stored sender. Any other property name is passed on at once on the
 * raising thread with the event's sender.
 */
using System.ComponentModel;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework.DelayedUpdates
{
    public class PropertyChangedThrottler : Disposable
    {
        public delegate void PropertyChangedCallbackHandler(object argSender, string argPropertyName);

        private readonly PropertyChangedCallbackHandler m_callback;
        private readonly DelayedUpdater                 m_delayedUpdater;
        private readonly string                         m_propertyToThrottle;
        private readonly INotifyPropertyChanged         m_sender;

        public PropertyChangedThrottler(INotifyPropertyChanged argSender, string argPropertyToThrottle, [NotNull] DelayedUpdaterSettings argUpdaterSettings, PropertyChangedCallbackHandler argCallback)
        {
            m_sender             = argSender;
            m_callback           = argCallback;
            m_propertyToThrottle = argPropertyToThrottle;
            m_delayedUpdater     = new DelayedUpdater(() => m_callback?.Invoke(m_sender, argPropertyToThrottle), argUpdaterSettings);
            m_sender.PropertyChanged += Sender_PropertyChanged;
        }

        private void Sender_PropertyChanged(object argSender, PropertyChangedEventArgs argE)
        {
            string propertyName = argE.PropertyName;

            // A null or empty name, meaning all properties, only goes through the throttle when it
            // equals m_propertyToThrottle exactly.
            if (propertyName == m_propertyToThrottle)
                m_delayedUpdater.UpdateSoon();
            else
                m_callback?.Invoke(argSender, propertyName);
        }

        protected override void ReleaseManagedResources()
        {
            // Unsubscribing first keeps new UpdateSoon calls from reaching the updater being
            // disposed.
            m_sender.PropertyChanged -= Sender_PropertyChanged;
            m_delayedUpdater.Dispose();
            base.ReleaseManagedResources();
        }
    }
}
