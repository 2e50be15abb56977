/*
 * On desktop, supplies a TouchManagerWithMouse as the touch manager and reports a fixed portrait
 * orientation.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EMMA.Desktop
{
	class ScreenManager : EMMA.ScreenManager
	{
		public ScreenManager (Game game) : base(game)
		{
		}

		protected override TouchManager newTouchManager ()
		{
			return new TouchManagerWithMouse (Game);
		}

		public override DisplayOrientation GetDisplayOrientation ()
		{
			return DisplayOrientation.Portrait;
		}
	}
}
