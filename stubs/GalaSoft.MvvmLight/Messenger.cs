// Stand-in for MVVM Light (not served by the registry): the messenger that carries notifications
// from the services to the window, and the helper that runs them on the UI dispatcher.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

namespace GalaSoft.MvvmLight.Messaging
{
    public class NotificationMessage
    {
        public NotificationMessage(object sender, string notification)
        {
            Sender = sender;
            Notification = notification;
        }

        public object Sender { get; }
        public string Notification { get; }
    }

    public class NotificationMessage<T>
    {
        public NotificationMessage(T content, string notification)
        {
            Content = content;
            Notification = notification;
        }

        public T Content { get; }
        public string Notification { get; }
    }

    /// <summary>
    /// Delivers each message sent to the recipients registered for its type.
    /// </summary>
    public class Messenger
    {
        private readonly List<KeyValuePair<Type, Delegate>> _recipients = new List<KeyValuePair<Type, Delegate>>();

        public static Messenger Default { get; } = new Messenger();

        public void Register<TMessage>(object recipient, Action<TMessage> action)
        {
            lock (_recipients)
            {
                _recipients.Add(new KeyValuePair<Type, Delegate>(typeof(TMessage), action));
            }
        }

        public void Send<TMessage>(TMessage message)
        {
            List<Delegate> actions;
            lock (_recipients)
            {
                actions = _recipients.Where(r => r.Key == typeof(TMessage)).Select(r => r.Value).ToList();
            }
            foreach (Action<TMessage> action in actions)
            {
                action(message);
            }
        }
    }
}

namespace GalaSoft.MvvmLight.Threading
{
    public static class DispatcherHelper
    {
        public static Dispatcher UIDispatcher { get; private set; }

        /// <summary>
        /// Takes the calling thread's dispatcher as the UI dispatcher.
        /// </summary>
        public static void Initialize()
        {
            UIDispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Runs the action at once on the UI thread, else queues it on the UI dispatcher.
        /// </summary>
        public static void CheckBeginInvokeOnUI(Action action)
        {
            if (UIDispatcher == null)
            {
                throw new InvalidOperationException("DispatcherHelper is not initialised.");
            }
            if (UIDispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                UIDispatcher.BeginInvoke(DispatcherPriority.Normal, action);
            }
        }
    }
}
