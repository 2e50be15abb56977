using EMMA.ConversationScreen;

namespace EMMA.IntroScreen
{
    /// <summary>
    /// The intro's choice manager: the intro chats have no choices, so there is never anything to
    /// show.
    /// </summary>
    class FakeFooter : IChoiceManager
    {
        public bool HasChoices { get { return false; } }

        public void Open()
        {
        }

        public void EmptyAndClose()
        {
        }

        public void AddChoices(string[] choices)
        {
        }
    }
}
