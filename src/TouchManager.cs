/*
 * Collects touch input once per frame and lets screens query and consume it. Update snapshots the
 * touch state and drains pending gestures into a list, and the query methods read that list during
 * the frame. PostUpdate then stores whether a finger was down, so the next frame can compare
 * IsTouchDown with WasTouchDown. Consuming a gesture removes it from the list, so later checks in
 * the same frame no longer see it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EMMA
{
    class TouchManager : GameComponent
    {
        protected List<GestureSample> gestures;
        private TouchCollection touchPanelState;
        private bool wasTouchDown;

        public virtual TouchCollection State
        {
            get
            {
                return touchPanelState;
            }
        }

        public TouchManager(Game game) : base(game)
        {
            gestures = new List<GestureSample>();
            wasTouchDown = false;
        }

        public override void Update(GameTime gameTime)
        {
            touchPanelState = TouchPanel.GetState();

            // Gestures not consumed in the last frame are discarded here.
            gestures.Clear();
            while (TouchPanel.IsGestureAvailable)
            {
                gestures.Add(TouchPanel.ReadGesture());
            }
        }

        public virtual void PostUpdate(GameTime gameTime)
        {
            wasTouchDown = IsTouchDown;
        }

        public virtual bool IsTouchDown
        {
            get
            {
                // A lifted finger stays in the state for one frame, marked Released.
                return touchPanelState.Any(touchLocation => touchLocation.State != TouchLocationState.Released);
            }
        }

        public bool WasTouchDown
        {
            get
            {
                return wasTouchDown;
            }
        }

        public virtual bool IsTouchDownOn(Rectangle bounds)
        {
            return touchPanelState.Where(touchLocation => touchLocation.State != TouchLocationState.Released && bounds.Contains(touchLocation.Position)).Count() > 0;
        }

        /// <summary>
        /// True for the first tap inside bounds, and also inside verification when one is given;
        /// that tap is removed unless mustConsume is false.
        /// </summary>
        public virtual bool IsTapped(Rectangle bounds, Rectangle? verification = null, bool mustConsume = true)
        {
            foreach(GestureSample gesture in Gestures(GestureType.Tap, bounds))
            {
                if(verification != null)
                {
                    if(!((Rectangle)verification).Contains(gesture.Position))
                    {
                        continue;
                    }
                }
                if(mustConsume)
                {
                    ConsumeGesture(gesture);
                }

                return true;
            }

            return false;
        }

        public bool IsTapped(GameElement element, Rectangle? verification = null, bool mustConsume = true)
        {
            return IsTapped(element.Bounds, verification, mustConsume);
        }

        /// <summary>
        /// Returns the live list, so changes to it alter what later queries see.
        /// </summary>
        public List<GestureSample> Gestures()
        {
            return gestures;
        }

        /// <summary>
        /// HasFlag keeps a sample whose type contains every bit of type.
        /// </summary>
        public List<GestureSample> Gestures(GestureType type)
        {
            return gestures.Where(gesture => gesture.GestureType.HasFlag(type)).ToList();
        }

        public List<GestureSample> Gestures(Rectangle bounds)
        {
            return gestures.Where(gesture => bounds.Contains(gesture.Position)).ToList();
        }

        public List<GestureSample> Gestures(GestureType type, Rectangle bounds)
        {
            // Intersect compares samples by value and drops duplicates.
            return Gestures(type).Intersect(Gestures(bounds)).ToList();
        }

        public void ConsumeGesture(GestureSample gesture)
        {
            if(gestures.Contains(gesture))
            {
                gestures.Remove(gesture);
            }
        }

        public void ConsumeGestures()
        {
            gestures.Clear();
        }
    }
}
