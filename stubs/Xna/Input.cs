// Stand-in for XNA's input (Microsoft.Xna.Framework.Input): the keyboard is the keys held in the game window,
// the gamepad is a device stand-in with no pad connected (buttons released, sticks at zero).
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>The keys the game reads, with the Windows virtual-key values.</summary>
    public enum Keys
    {
        Back = 8, Enter = 13, Escape = 27, Left = 37, Up = 38, Right = 39, Down = 40,
        A = 65, L = 76, M = 77, P = 80, Q = 81, F4 = 115, LeftAlt = 164, RightAlt = 165
    }

    public enum ButtonState { Released, Pressed }

    public struct KeyboardState
    {
        readonly HashSet<Keys> _down;

        internal KeyboardState(HashSet<Keys> down) { _down = down; }

        public bool IsKeyDown(Keys key) { return _down != null && _down.Contains(key); }
        public bool IsKeyUp(Keys key) { return !IsKeyDown(key); }
    }

    public static class Keyboard
    {
        static readonly HashSet<Keys> _held = new HashSet<Keys>();
        // keys pressed since the last frame: a press and release between two frames is still seen once
        static readonly HashSet<Keys> _pressed = new HashSet<Keys>();

        public static KeyboardState GetState()
        {
            HashSet<Keys> down = new HashSet<Keys>(_held);
            down.UnionWith(_pressed);
            return new KeyboardState(down);
        }

        /// <summary>Called by the game window when a key goes down.</summary>
        internal static void KeyDown(Keys key) { _held.Add(key); _pressed.Add(key); }

        /// <summary>Called by the game window when a key goes up.</summary>
        internal static void KeyUp(Keys key) { _held.Remove(key); }

        internal static void EndFrame() { _pressed.Clear(); }
    }

    public struct GamePadButtons
    {
        public ButtonState A { get { return ButtonState.Released; } }
        public ButtonState B { get { return ButtonState.Released; } }
        public ButtonState Back { get { return ButtonState.Released; } }
        public ButtonState Start { get { return ButtonState.Released; } }
    }

    public struct GamePadThumbSticks
    {
        public Vector2 Left { get { return Vector2.Zero; } }
        public Vector2 Right { get { return Vector2.Zero; } }
    }

    public struct GamePadState
    {
        public GamePadButtons Buttons { get { return new GamePadButtons(); } }
        public GamePadThumbSticks ThumbSticks { get { return new GamePadThumbSticks(); } }
    }

    public static class GamePad
    {
        public static GamePadState GetState(PlayerIndex playerIndex) { return new GamePadState(); }
    }
}
