/*
 * Implements the settings submenu in the menu scene, hidden when first built, using Menu's
 * navigation and drawing. Each frame it rebuilds the labels from GameSettings and the audio master
 * volume. Left/right toggles a player's control method or steps the volume. On confirm it starts
 * key setup for a keyboard player, toggles full screen, or saves the settings and returns to the
 * main menu.
 */
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Win32;
using Gamelib;

namespace Assypeli
{
    public class SettingsMenu : Menu
    {
        private string[] originalEntries;
        /// <summary>
        /// Volume on a 0..10 scale; the audio master volume is this value times 0.1.
        /// </summary>
        private float soundVolume = 0;
        /// <summary>
        /// Created hidden and disabled in the menu scene, with priority 4, and started only from
        /// entries 0 and 1.
        /// </summary>
        private KeyboardSetter keySetter;

        public SettingsMenu(int pSceneIndex, params string[] pEntries) : base(pSceneIndex, pEntries)
        {
            Visible = false;
            originalEntries = pEntries;
            keySetter = new KeyboardSetter();
            keySetter.Visible = false;
            keySetter.Enabled = false;
            keySetter.AddToScene(Main.SCENE_MENU);
            keySetter.Priority = 4;
        }

        protected override void UpdateKeyHits()
        {
            // Re-read every frame, so a master volume of 0.7 shows as 7 even if it was changed
            // elsewhere.
            soundVolume = App.AudioPlayer.MasterVolume * 10;
            entries[0] = "Player 1 control: "+GameSettings.PlayerControlMethod[0].ToString();
            entries[1] = "Player 2 control: " + GameSettings.PlayerControlMethod[1].ToString();
            entries[2] = "Sound volume: " + soundVolume.ToString();
            entries[3] = GameSettings.IsFullScreen ? "Full screen" : "Windowed";
            switch (selection)
            {
                case 0:
                    // Either direction toggles, since there are only two control methods.
                    if (App.Input.KeyHit(Keys.Left) || App.Input.KeyHit(Keys.Right) || App.Input.DPadRightHit() || App.Input.DPadLeftHit())
                    {
                        App.AudioPlayer.PlaySound(SwitchSound);
                        GameSettings.PlayerControlMethod[0] = GameSettings.PlayerControlMethod[0] == ControlMethod.Keyboard ? ControlMethod.Gamepad : ControlMethod.Keyboard;
                    }
                    entries[0] = "< Player 1 control: " + GameSettings.PlayerControlMethod[0].ToString() + " >";
                    break;
                case 1:
                    if (App.Input.KeyHit(Keys.Left) || App.Input.KeyHit(Keys.Right) || App.Input.DPadRightHit() || App.Input.DPadLeftHit())
                    {
                        App.AudioPlayer.PlaySound(SwitchSound);
                        GameSettings.PlayerControlMethod[1] = GameSettings.PlayerControlMethod[1] == ControlMethod.Keyboard ? ControlMethod.Gamepad : ControlMethod.Keyboard;
                    }
                    entries[1] = "< Player 2 control: " + GameSettings.PlayerControlMethod[1].ToString() + " >";
                    break;
                case 2:
                    if (App.Input.KeyHit(Keys.Left) || App.Input.DPadLeftHit())  
                    {
                        App.AudioPlayer.PlaySound(SwitchSound);
                        // Steps down to a floor of 0; the Right branch below caps at 10.
                        soundVolume = soundVolume > 0 ? soundVolume - 1 : 0; 
                    }
                    if (App.Input.KeyHit(Keys.Right) || App.Input.DPadRightHit())
                    {
                        App.AudioPlayer.PlaySound(SwitchSound);
                        soundVolume = soundVolume < 10 ? soundVolume + 1 : 10; 
                    }
                    entries[2] = "< Sound volume: " + soundVolume + " >";
                    break;
            }
            // Written back every frame, whether or not the value changed.
            App.AudioPlayer.MasterVolume = soundVolume * 0.1f;

            if (App.Input.KeyReleased(Keys.Space) || App.Input.KeyReleased(Keys.Enter) || App.Input.ButtonReleased(Buttons.A, PlayerIndex.One) || App.Input.ButtonReleased(Buttons.A, PlayerIndex.Two))
            {
                switch (selection)
                {
                    case 0:
                        // Key setup starts only for a keyboard player; confirming on a gamepad
                        // player does nothing.
                        if (GameSettings.PlayerControlMethod[0] == ControlMethod.Keyboard) keySetter.Start(0, this, 0);
                        break;
                    case 1:
                        if (GameSettings.PlayerControlMethod[1] == ControlMethod.Keyboard) keySetter.Start(1, this, 1);
                        break;
                    case 2: break;
                    case 3:
                        GameSettings.IsFullScreen = !GameSettings.IsFullScreen;
                        Main.SetWindowMode(GameSettings.IsFullScreen); 
                        break;
                    case 4:
                        Visible = false;
                        Enabled = false;
                        // Settings are saved only when leaving through this entry.
                        GameSettings.WriteSettings();
                        // Re-enables and shows the Menu object at index 0 of the menu scene after
                        // this menu hides itself.
                        App.SceneManager.GetScene(Main.SCENE_MENU).GetObject(typeof(Menu), 0).Enabled = true;
                        App.SceneManager.GetScene(Main.SCENE_MENU).GetObject(typeof(Menu), 0).Visible = true;
                        App.Input.Flush();
                        break;
                }
            }
        }
    }
}
