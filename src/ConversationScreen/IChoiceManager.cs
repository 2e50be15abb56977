/*
 * A choice list is filled with strings, opened, and emptied as it closes, and reports whether it
 * holds any choices.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input.Touch;

namespace EMMA.ConversationScreen
{
    interface IChoiceManager
    {
        bool HasChoices { get; }

        void Open();

        void EmptyAndClose();

        void AddChoices(string[] choices);
    }
}
