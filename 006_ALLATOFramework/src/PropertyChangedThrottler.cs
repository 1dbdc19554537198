/*
 * Forwards PropertyChanged notifications from one source to a callback, and throttles only the one
 * named property through a DelayedUpdater. Other property names go straight to the callback on the
 * thread that raised the event. Changes to the throttled property reach the callback from the
 * updater's worker thread, merged and at most once per minimum interval. Disposal unsubscribes
 * from the source and then disposes the updater.
 */
using System;
using System.ComponentModel;

namespace ALLATO.Framework
{
    public class PropertyChangedThrottler : Disposable
    {
        public delegate void PropertyChangedCallbackHandler(
            object argSender,
            string argPropertyName);

        private readonly PropertyChangedCallbackHandler m_callback;

        private readonly DelayedUpdater m_delayedUpdater;

        private readonly string m_propertyToThrottle;

        private readonly INotifyPropertyChanged m_sender;

        public PropertyChangedThrottler(
            INotifyPropertyChanged         argSender,
            string                         argPropertyToThrottle,
            TimeSpan                       argMinTimeBetweenUpdates,
            PropertyChangedCallbackHandler argCallback)
        {
            m_sender            = argSender;
            m_callback          = argCallback;
            m_propertyToThrottle = argPropertyToThrottle;

            m_delayedUpdater = new DelayedUpdater(
                () =>
                {
                    if (m_callback != null)
                    {
                        // Reports the stored sender and the throttled name rather than the
                        // arguments of any single event, since several events may have merged into
                        // this one call.
                        m_callback(m_sender, argPropertyToThrottle);
                    }
                },
                argMinTimeBetweenUpdates);

            m_sender.PropertyChanged += sender_PropertyChanged;
        }

        private void sender_PropertyChanged(object argSender, PropertyChangedEventArgs argE)
        {
            string propertyName = argE.PropertyName;

            if (propertyName == m_propertyToThrottle)
            {
                m_delayedUpdater.UpdateSoon();
            }
            else
            {
                m_callback?.Invoke(argSender, propertyName);
            }
        }

        protected override void ReleaseManagedResources()
        {
            // Unsubscribing first keeps new events from calling UpdateSoon on an updater that is
            // being disposed.
            m_sender.PropertyChanged -= sender_PropertyChanged;

            m_delayedUpdater.Dispose();

            base.ReleaseManagedResources();
        }
    }
}
