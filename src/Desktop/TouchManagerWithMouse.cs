/*
 * Extends the touch manager so that a mouse and a keyboard act as touch input, with positions
 * shifted by TheGame.PhoneLocation into phone coordinates. Update takes fresh mouse and keyboard
 * snapshots, builds a one-point touch collection, and queues FreeDrag and DragComplete gestures
 * from pointer movement and the wheel. PostUpdate then copies the current states into the old
 * ones. Update must therefore come before PostUpdate in each frame, so that tap, drag and key
 * checks see changes between frames. The touch queries accept either a real touch or the left
 * mouse button.
 */
using EMMA.OptionsScreen;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using System;
using System.Linq;

namespace EMMA.Desktop
{
    class TouchManagerWithMouse : TouchManager
    {
        /// <summary>
        /// Current and previous snapshots; the previous ones are written only in PostUpdate.
        /// </summary>
        MouseState mouseState;
        MouseState oldMouseState;
        KeyboardState keyboardState;
        KeyboardState oldKeyboardState;
        Point mousePosition;
        Point oldMousePosition;
        int wheelValue;
        int oldWheelValue;
        TouchCollection fakeTouchCollection;

        /// <summary>
        /// Needs the game to be TheGame; otherwise reading the location fails on a null reference.
        /// </summary>
        Point shift { get { return (Game as TheGame).PhoneLocation; } }

        public override TouchCollection State
        {
            get
            {
                return fakeTouchCollection;
            }
        }

        public TouchManagerWithMouse(Game game) : base(game)
        {
            mouseState = Mouse.GetState();
            // Old values start equal to the current ones, so the first Update sees no movement and
            // no wheel delta.
            oldMouseState = mouseState;
            mousePosition = new Point(mouseState.X, mouseState.Y) - shift;
            oldMousePosition = mousePosition;
            wheelValue = mouseState.ScrollWheelValue;
            oldWheelValue = wheelValue;

            fakeTouchCollection = new TouchCollection();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            keyboardState = Keyboard.GetState();
            mouseState = Mouse.GetState();
            mousePosition = new Point(mouseState.X, mouseState.Y) - shift;
            // Holds this frame's wheel delta, not the absolute value; one notch (120) gives a
            // 60-pixel drag.
            wheelValue = (mouseState.ScrollWheelValue - oldMouseState.ScrollWheelValue);

            // A single fake touch with id 0 that is Moved while the button is held and Released
            // otherwise; it is never in the Pressed state.
            fakeTouchCollection = new TouchCollection(new TouchLocation[] {
                    new TouchLocation(0, IsTouchDown ? TouchLocationState.Moved : TouchLocationState.Released, mousePosition.ToVector2())
                });

            // Movement while held is a FreeDrag; the frame the button is released, moved or not,
            // ends the drag with DragComplete.
            Point d = mousePosition - oldMousePosition;
            if(d.X != 0 || d.Y != 0 || !IsTouchDown)
            {
                if (IsTouchDown && WasTouchDown)
                {
                    gestures.Add(new GestureSample(GestureType.FreeDrag, TimeSpan.Zero, mousePosition.ToVector2(), Vector2.Zero, d.ToVector2(), Vector2.Zero));
                }
                else if (WasTouchDown)
                {
                    gestures.Add(new GestureSample(GestureType.DragComplete, TimeSpan.Zero, mousePosition.ToVector2(), Vector2.Zero, d.ToVector2(), Vector2.Zero));
                }
            }

            if(wheelValue != 0)
            {
                // The wheel drag ignores the button state, so scrolling works without holding
                // anything.
                gestures.Add(new GestureSample(GestureType.FreeDrag, TimeSpan.Zero, mousePosition.ToVector2(), Vector2.Zero, new Vector2(0, wheelValue / 2), Vector2.Zero));
            }
        }

        public override void PostUpdate(GameTime gameTime)
        {
            base.PostUpdate(gameTime);

            oldKeyboardState = keyboardState;
            oldMouseState = mouseState;
            oldMousePosition = mousePosition;
            oldWheelValue = wheelValue;
        }

        public override bool IsTouchDown
        {
            get
            {
                // True when either a real touch or the left mouse button is down.
                return base.IsTouchDown || mouseState.LeftButton == ButtonState.Pressed;
            }
        }

        public override bool IsTouchDownOn(Rectangle bounds)
        {
            // The mouse counts only while it is down and its shifted position lies inside the
            // bounds.
            return base.IsTouchDownOn(bounds) || (IsTouchDown && bounds.Contains(mousePosition));
        }

        public override bool IsTapped(Rectangle bounds, Rectangle? verification = null, bool mustConsume = true)
        {
            // A real tap from the base class wins; otherwise a mouse tap is accepted. The mouse
            // path ignores mustConsume.
            if (!base.IsTapped(bounds, verification, mustConsume))
            {
                // A mouse tap is the frame in which the button goes down over the bounds; when a
                // verification rectangle is given, it must also contain the pointer.
                if (IsTouchDown && !WasTouchDown && bounds.Contains(mousePosition) && (!verification.HasValue || verification.Value.Contains(mousePosition)))
                {
                    return true;
                }
            }
            else
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Detects a release: true when any key held in the previous frame is up now, for example
        /// Space held last frame and let go this frame.
        /// </summary>
        public bool KeyPress()
        {
            Keys[] pressedKeys = oldKeyboardState.GetPressedKeys();
            foreach(Keys k in pressedKeys)
            {
                if(keyboardState.IsKeyUp(k))
                {
                    return true;
                }
            }

            return false;
        }

        public bool KeyPress(Keys k)
        {
            // Fires on the frame the key goes up, not the frame it goes down.
            return oldKeyboardState.IsKeyDown(k) && keyboardState.IsKeyUp(k);
        }

        public bool ValidationKeyPress()
        {
            // True on the frame Space or Enter is released.
            return KeyPress(Keys.Space) || KeyPress(Keys.Enter);
        }
    }
}
