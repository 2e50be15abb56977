/*
 * A conversation screen whose notification hooks do nothing, so notifications are neither queued
 * nor dismissed.
 */
namespace EMMA.ConversationScreen
{
    class NoNotificationConversationScreen : ConversationScreen
    {
        public NoNotificationConversationScreen() : base() { }

        protected override void queueNotification(int id, string text, long inMs)
        {
            // NOOP
        }
        
        protected override void dismissNotifications()
        {
            // NOOP
        }
    }
}
