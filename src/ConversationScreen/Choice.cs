/*
 * A selectable choice reports its index and its on-screen bounds.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace EMMA.ConversationScreen
{
    interface Choice
    {
        int GetIndex();
        Rectangle GetBounds();
    }
}
