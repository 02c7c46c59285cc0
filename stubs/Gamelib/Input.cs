// Stand-in for the Gamelib engine layer's input, written on MonoGame's Keyboard, Mouse and GamePad
// states from the calls in src/. Each query compares this frame's state with the last one.
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Gamelib
{
    public enum MouseButton
    {
        MOUSE_LEFT,
        MOUSE_MIDDLE,
        MOUSE_RIGHT
    }

    public class Input
    {
        private KeyboardState keys, oldKeys;
        private MouseState mouse, oldMouse;
        private GamePadState[] pads = new GamePadState[4], oldPads = new GamePadState[4];

        internal void Update()
        {
            oldKeys = keys;
            oldMouse = mouse;
            keys = Keyboard.GetState();
            mouse = Mouse.GetState();
            for (int i = 0; i < pads.Length; i++)
            {
                oldPads[i] = pads[i];
                pads[i] = GamePad.GetState((PlayerIndex)i);
            }
        }

        /// <summary>
        /// Starts a frame with the given keys held (and mouse state) instead of the devices' own, for
        /// tests.
        /// </summary>
        internal void Feed(params Keys[] pKeys)
        {
            Feed(mouse, pKeys);
        }

        internal void Feed(MouseState pMouse, params Keys[] pKeys)
        {
            oldKeys = keys;
            oldMouse = mouse;
            keys = new KeyboardState(pKeys);
            mouse = pMouse;
            pads.CopyTo(oldPads, 0);
        }

        /// <summary>
        /// Gives one pad a state for the frame that a Feed has just started, for tests.
        /// </summary>
        internal void Feed(PlayerIndex pPlayer, GamePadState pPad)
        {
            pads[(int)pPlayer] = pPad;
        }

        /// <summary>
        /// Makes the last states equal the current ones, so no hit or release counts until the
        /// next change.
        /// </summary>
        public void Flush()
        {
            oldKeys = keys;
            oldMouse = mouse;
            pads.CopyTo(oldPads, 0);
        }

        #region Keyboard

        public bool KeyDown(Keys pKey)
        {
            return keys.IsKeyDown(pKey);
        }

        public bool KeyHit(Keys pKey)
        {
            return keys.IsKeyDown(pKey) && oldKeys.IsKeyUp(pKey);
        }

        public bool KeyReleased(Keys pKey)
        {
            return keys.IsKeyUp(pKey) && oldKeys.IsKeyDown(pKey);
        }

        public Keys[] GetPressedKeys()
        {
            return keys.GetPressedKeys();
        }

        public Keys[] GetOldPressedKeys()
        {
            return oldKeys.GetPressedKeys();
        }

        #endregion

        #region Mouse

        /// <summary>
        /// Window pixels.
        /// </summary>
        public Vector2 MousePos()
        {
            return new Vector2(mouse.X, mouse.Y);
        }

        public bool MouseDown(MouseButton pButton)
        {
            return State(mouse, pButton) == ButtonState.Pressed;
        }

        public bool MouseHit(MouseButton pButton)
        {
            return State(mouse, pButton) == ButtonState.Pressed && State(oldMouse, pButton) == ButtonState.Released;
        }

        public int ScrollWheel { get { return mouse.ScrollWheelValue; } }

        public int ScrollWheelDelta { get { return mouse.ScrollWheelValue - oldMouse.ScrollWheelValue; } }

        private static ButtonState State(MouseState pState, MouseButton pButton)
        {
            switch (pButton)
            {
                case MouseButton.MOUSE_MIDDLE: return pState.MiddleButton;
                case MouseButton.MOUSE_RIGHT: return pState.RightButton;
                default: return pState.LeftButton;
            }
        }

        #endregion

        #region Gamepad

        public bool ButtonHit(Buttons pButton, PlayerIndex pPlayer)
        {
            return pads[(int)pPlayer].IsButtonDown(pButton) && oldPads[(int)pPlayer].IsButtonUp(pButton);
        }

        public bool ButtonReleased(Buttons pButton, PlayerIndex pPlayer)
        {
            return pads[(int)pPlayer].IsButtonUp(pButton) && oldPads[(int)pPlayer].IsButtonDown(pButton);
        }

        /// <summary>
        /// Without a player, any pad's D-pad counts.
        /// </summary>
        public bool DPadUpHit(PlayerIndex? pPlayer = null) { return AnyHit(Buttons.DPadUp, pPlayer); }
        public bool DPadDownHit(PlayerIndex? pPlayer = null) { return AnyHit(Buttons.DPadDown, pPlayer); }
        public bool DPadLeftHit(PlayerIndex? pPlayer = null) { return AnyHit(Buttons.DPadLeft, pPlayer); }
        public bool DPadRightHit(PlayerIndex? pPlayer = null) { return AnyHit(Buttons.DPadRight, pPlayer); }

        private bool AnyHit(Buttons pButton, PlayerIndex? pPlayer)
        {
            if (pPlayer.HasValue)
            {
                return ButtonHit(pButton, pPlayer.Value);
            }
            return Enumerable.Range(0, pads.Length).Any(i => ButtonHit(pButton, (PlayerIndex)i));
        }

        public Vector2 LeftStick(PlayerIndex pPlayer) { return pads[(int)pPlayer].ThumbSticks.Left; }
        public Vector2 RightStick(PlayerIndex pPlayer) { return pads[(int)pPlayer].ThumbSticks.Right; }
        public float LeftTrigger(PlayerIndex pPlayer) { return pads[(int)pPlayer].Triggers.Left; }
        public float RightTrigger(PlayerIndex pPlayer) { return pads[(int)pPlayer].Triggers.Right; }

        #endregion
    }
}
