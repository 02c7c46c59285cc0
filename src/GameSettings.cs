using System;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework.Input;
using Gamelib;

namespace Assypeli
{
    /// <summary>
    /// Control method and keyboard keys of both players and the screen mode. LoadSettings and
    /// WriteSettings keep them, with the master volume, in one text file in the working folder.
    /// </summary>
    public static class GameSettings
    {
        /// <summary>
        /// Second index of KeyboardControls. The game keys are Player.KEYS_* (0-6); the menu keys
        /// of the character menu follow them.
        /// </summary>
        public enum KeyBindMap
        {
            MENU_UP = Player.NUM_CONTROLBUTTONS,
            MENU_DOWN,
            MENU_LEFT,
            MENU_RIGHT,
            MENU_SELECT
        }

        public const string FILENAME = "settings.cfg";

        /// <summary>
        /// Both players fit on one keyboard: player 1 on the left side, player 2 on the arrows and
        /// the keys beside them. No key is shared between the two, and neither uses Escape, which
        /// leaves the game. A player's menu select key is none of his game keys, so the press that
        /// starts him does not also fire, jet or switch weapons.
        /// </summary>
        private static readonly Keys[,] defaultKeys = new Keys[,]
        {
            // Jetpack, lean left, lean right, next weapon, previous weapon, fire, drop weapon,
            // menu up, menu down, menu left, menu right, menu select.
            { Keys.W, Keys.A, Keys.D, Keys.E, Keys.Q, Keys.F, Keys.R,
              Keys.W, Keys.S, Keys.A, Keys.D, Keys.Space },
            { Keys.Up, Keys.Left, Keys.Right, Keys.PageDown, Keys.PageUp, Keys.RightControl, Keys.Delete,
              Keys.Up, Keys.Down, Keys.Left, Keys.Right, Keys.Enter }
        };

        public static ControlMethod[] PlayerControlMethod = new ControlMethod[] { ControlMethod.Keyboard, ControlMethod.Keyboard };
        public static Keys[,] KeyboardControls = (Keys[,])defaultKeys.Clone();
        public static bool IsFullScreen = false;

        /// <summary>
        /// Sets the defaults, then reads what the settings file holds, if there is one, and applies
        /// the volume and the screen mode.
        /// </summary>
        public static void LoadSettings()
        {
            PlayerControlMethod[0] = ControlMethod.Keyboard;
            PlayerControlMethod[1] = ControlMethod.Keyboard;
            Array.Copy(defaultKeys, KeyboardControls, defaultKeys.Length);
            IsFullScreen = false;

            if (File.Exists(FILENAME))
            {
                // One "name=value" per line; lines with other names are skipped.
                foreach (string line in File.ReadAllLines(FILENAME))
                {
                    string[] pair = line.Split('=');
                    switch (pair[0])
                    {
                        // The last character of the name is the player's number, 1 or 2.
                        case "control1":
                        case "control2":
                            PlayerControlMethod[pair[0][7] - '1'] = (ControlMethod)Enum.Parse(typeof(ControlMethod), pair[1]);
                            break;
                        case "keys1":
                        case "keys2":
                            string[] keys = pair[1].Split(',');
                            for (int i = 0; i < keys.Length; i++)
                            {
                                KeyboardControls[pair[0][4] - '1', i] = (Keys)Enum.Parse(typeof(Keys), keys[i]);
                            }
                            break;
                        case "volume":
                            App.AudioPlayer.MasterVolume = float.Parse(pair[1], CultureInfo.InvariantCulture);
                            break;
                        case "fullscreen":
                            IsFullScreen = bool.Parse(pair[1]);
                            break;
                    }
                }
            }
            // The window starts windowed, so only full screen needs applying.
            if (IsFullScreen)
            {
                new FullScreenSetter().AddToScene(Main.SCENE_MENU);
            }
        }

        /// <summary>
        /// Applies the screen mode in the first frame. LoadSettings runs in Main.Initialize, before
        /// the window is shown, and a window switched to full screen then stays at 800x480.
        /// </summary>
        private class FullScreenSetter : GameObject
        {
            public override void Update(float dt)
            {
                Main.SetWindowMode(IsFullScreen);
                Delete();
            }
        }

        public static void WriteSettings()
        {
            string[] keys = new string[2];
            for (int player = 0; player < 2; player++)
            {
                string[] names = new string[KeyboardControls.GetLength(1)];
                for (int i = 0; i < names.Length; i++)
                {
                    names[i] = KeyboardControls[player, i].ToString();
                }
                keys[player] = string.Join(",", names);
            }
            File.WriteAllLines(FILENAME, new string[]
            {
                "# keys: jetpack, lean left, lean right, next weapon, previous weapon, fire, drop weapon, menu up, menu down, menu left, menu right, menu select",
                "control1=" + PlayerControlMethod[0],
                "control2=" + PlayerControlMethod[1],
                "keys1=" + keys[0],
                "keys2=" + keys[1],
                "volume=" + App.AudioPlayer.MasterVolume.ToString(CultureInfo.InvariantCulture),
                "fullscreen=" + IsFullScreen
            });
        }
    }
}
