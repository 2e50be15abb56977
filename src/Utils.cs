using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace EMMA
{
    enum NourState
    {
        Online, Busy, Away
    }

    enum StoryState
    {
        NotLoaded, Loaded, Running, Waiting, Done
    }

    delegate void VoidVoidDeletage();

    delegate void VoidTexture2DDelegate(Texture2D texture);

    /// <summary>
    /// The int identifier is forwarded to the platform's achievement service.
    /// </summary>
    interface IAchievementManager
    {
        void UnlockAchievement(Game game, int identifier);
        void ShowAchievements(Game game);
    }
}
