/*
 * A message list adds messages by id, content and optional time, reports when it is fully
 * scrolled, and can be cleared.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace EMMA.ConversationScreen
{
    interface IMessageManager
    {
        bool IsFullScrolled { get; }

        Message Add(int id, string content, DateTime? datetime, int y = 0, bool animate = true);

        void Clean();
    }
}
