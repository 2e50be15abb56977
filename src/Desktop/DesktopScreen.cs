/*
 * A screen that draws into a SpriteBatch supplied by its caller and is initialized, updated and
 * unloaded.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EMMA.Desktop
{
    interface DesktopScreen
    {
        void Draw(GameTime gameTime, SpriteBatch spriteBatch);

        void Update(GameTime gameTime);

        void Initialize(EMMA.ScreenManager manager);

        void UnloadContent();
    }
}
