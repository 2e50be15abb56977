/*
 * Pairs a notification's text with a time stored as a long.
 */
namespace EMMA.ConversationScreen
{
    struct Notification
    {
        public long Time;
        public string Content;
    }
}
