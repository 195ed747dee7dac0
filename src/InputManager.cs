/*
 * Polls input once a frame. Update takes a fresh touch snapshot, drains every pending gesture into
 * Gestures, and keeps the last two keyboard states for GetKeyState to compare.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace Glow
{
    /// <summary>
    /// Reads the touch panel, its gestures and the keyboard once a frame.
    /// </summary>
    public class InputManager
    {
        private KeyboardState previousKeyboard;
        private KeyboardState keyboard;

        public TouchCollection TouchLocations { get; private set; }
        public List<GestureSample> Gestures { get; private set; }

        public InputManager()
        {
            Gestures = new List<GestureSample>();
        }

        public void Update(float dt)
        {
            TouchLocations = TouchPanel.GetState();

            Gestures.Clear();

            while (TouchPanel.IsGestureAvailable)
            {
                Gestures.Add(TouchPanel.ReadGesture());
            }

            previousKeyboard = keyboard;
            keyboard = Keyboard.GetState();
        }

        public KeyState GetKeyState(Keys key)
        {
            if (keyboard.IsKeyDown(key))
            {
                // Down in both states is Pressed, down only now is PressedIn, down only before is
                // PressedOut, and up in both is Released. On the first Update the previous state
                // has no keys down, so a key held at start reads PressedIn.
                return previousKeyboard.IsKeyDown(key) ? KeyState.Pressed : KeyState.PressedIn;
            }

            return previousKeyboard.IsKeyDown(key) ? KeyState.PressedOut : KeyState.Released;
        }
    }
}
