/*
 * Tests GameSettings and the keyboard setter. The first test writes settings, scrambles them in
 * memory and loads the file back. The second checks that the two players' default keys never
 * overlap and never include Escape. The third drives the settings menu to the keyboard setter with
 * taps and checks what it stores. Reset deletes the settings file and loads the defaults again,
 * and the tests call it so that later tests see the defaults.
 */
using System.IO;
using Gamelib;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Assypeli.Tests
{
    [Collection("Game")]
    public class SettingsTests
    {
        private readonly GameFixture fixture;

        public SettingsTests(GameFixture pFixture)
        {
            fixture = pFixture;
        }

        /// <summary>
        /// Back to the defaults with no settings file, for the tests after this one.
        /// </summary>
        private void Reset()
        {
            // File.Delete does not throw when the file is missing, so Reset works whether or not a
            // file was written.
            File.Delete(GameSettings.FILENAME);
            GameSettings.LoadSettings();
            // The master volume lives on App.AudioPlayer and is set back to 1 here directly.
            App.AudioPlayer.MasterVolume = 1;
        }

        [Fact]
        public void WrittenSettingsLoadAgain()
        {
            // Two rows of twelve bindings, one row per player. Keys.A + i and Keys.NumPad0 + i
            // step through twelve consecutive enum values each, so every binding is distinct
            // within and between the rows.
            Keys[,] keys = new Keys[2, 12];
            for (int i = 0; i < 12; i++)
            {
                keys[0, i] = Keys.A + i;
                keys[1, i] = Keys.NumPad0 + i;
            }
            GameSettings.PlayerControlMethod[0] = ControlMethod.Gamepad;
            GameSettings.PlayerControlMethod[1] = ControlMethod.Keyboard;
            // A clone is stored, so the settings hold a separate array from the keys kept for the
            // comparison below.
            GameSettings.KeyboardControls = (Keys[,])keys.Clone();
            GameSettings.IsFullScreen = true;
            App.AudioPlayer.MasterVolume = 0.3f;
            GameSettings.WriteSettings();

            // Everything changed before loading, so each value must come from the file.
            GameSettings.PlayerControlMethod[0] = ControlMethod.Keyboard;
            GameSettings.PlayerControlMethod[1] = ControlMethod.Gamepad;
            GameSettings.KeyboardControls = new Keys[2, 12];
            GameSettings.IsFullScreen = false;
            App.AudioPlayer.MasterVolume = 1;
            GameSettings.LoadSettings();
            try
            {
                Assert.Equal(ControlMethod.Gamepad, GameSettings.PlayerControlMethod[0]);
                Assert.Equal(ControlMethod.Keyboard, GameSettings.PlayerControlMethod[1]);
                // Assert.Equal compares the two 2D arrays element by element.
                Assert.Equal(keys, GameSettings.KeyboardControls);
                Assert.True(GameSettings.IsFullScreen);
                Assert.Equal(0.3f, App.AudioPlayer.MasterVolume);
            }
            finally
            {
                // The reset runs even when an assertion fails, so a failed check cannot leave the
                // written settings behind.
                Reset();
                // Lets the screen mode setter left by the load put the window back.
                fixture.Frame();
            }
        }

        [Fact]
        public void DefaultsShareNoKey()
        {
            Reset();
            Assert.Equal(ControlMethod.Keyboard, GameSettings.PlayerControlMethod[0]);
            Assert.Equal(ControlMethod.Keyboard, GameSettings.PlayerControlMethod[1]);
            Assert.False(GameSettings.IsFullScreen);
            // The second dimension is the number of bindings per player.
            Assert.Equal(12, GameSettings.KeyboardControls.GetLength(1));
            for (int i = 0; i < 12; i++)
            {
                // Every one of the 144 pairs of a player-one key and a player-two key must differ.
                for (int j = 0; j < 12; j++)
                {
                    Assert.NotEqual(GameSettings.KeyboardControls[0, i], GameSettings.KeyboardControls[1, j]);
                }
                Assert.NotEqual(Keys.Escape, GameSettings.KeyboardControls[0, i]);
                Assert.NotEqual(Keys.Escape, GameSettings.KeyboardControls[1, i]);
            }
        }

        [Fact]
        public void KeyboardSetterStoresPressedKeys()
        {
            Reset();
            // The menu scene is made the only active one, as OpenGame does.
            App.SceneManager.DeactivateScene(Main.SCENE_GAME);
            App.SceneManager.DeactivateScene(Main.SCENE_EDITOR);
            App.SceneManager.ActivateScene(Main.SCENE_MENU);
            Scene scene = App.SceneManager.GetScene(Main.SCENE_MENU);
            Menu mainMenu = (Menu)scene.GetObject(typeof(Menu), 0);
            Menu settingsMenu = (Menu)scene.GetObject(typeof(SettingsMenu), 0);
            KeyboardSetter setter = (KeyboardSetter)scene.GetObject(typeof(KeyboardSetter), 0);
            // As the main menu's Settings entry does.
            mainMenu.Enabled = false;
            mainMenu.Visible = false;
            settingsMenu.Enabled = true;
            settingsMenu.Visible = true;
            try
            {
                // The selected entry is drawn between arrows.
                for (int i = 0; i < 5 && !settingsMenu.entries[1].StartsWith("<"); i++)
                {
                    fixture.Tap(Keys.Down);
                }
                Assert.StartsWith("<", settingsMenu.entries[1]);
                // Space on that entry hands input to the keyboard setter and disables the settings
                // menu.
                fixture.Tap(Keys.Space);
                Assert.True(setter.Enabled);
                Assert.False(settingsMenu.Enabled);

                // Escape is not taken; Space last, whose release must not reach the menu.
                Keys[] keys = { Keys.T, Keys.F, Keys.H, Keys.Y, Keys.Escape, Keys.R, Keys.G, Keys.V,
                    Keys.T, Keys.G, Keys.F, Keys.H, Keys.Space };
                foreach (Keys key in keys)
                {
                    fixture.Tap(key);
                }
                // An extra frame lets the setter close and give control back before its state is
                // checked.
                fixture.Frame();
                Assert.False(setter.Enabled);
                Assert.True(settingsMenu.Enabled);
                int n = 0;
                foreach (Keys key in keys)
                {
                    if (key != Keys.Escape)
                    {
                        // The keys land in row 1, the second player's, in the order they were
                        // tapped, with Escape skipped.
                        Assert.Equal(key, GameSettings.KeyboardControls[1, n]);
                        n++;
                    }
                }
                // Player 1 keeps his keys.
                Assert.Equal(Keys.W, GameSettings.KeyboardControls[0, Player.KEYS_THROTTLE]);
            }
            finally
            {
                // The menus are put back as the main menu had them, even after a failed check.
                settingsMenu.Enabled = false;
                settingsMenu.Visible = false;
                mainMenu.Enabled = true;
                mainMenu.Visible = true;
                Reset();
            }
        }
    }
}
