using System;
using System.IO;
using Gamelib;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Assypeli.Tests
{
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }

    /// <summary>
    /// Starts the real game once, in a new empty working folder, and lets tests run its frames with
    /// chosen keys held.
    /// </summary>
    public class GameFixture : IDisposable
    {
        public Main Game { get; private set; }
        public string Folder { get; private set; }

        public GameFixture()
        {
            Folder = Path.Combine(Path.GetTempPath(), "assypeli-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Environment.CurrentDirectory = Folder;
            Game = new Main();
            Game.RunOneFrame();
        }

        /// <summary>
        /// One 60 Hz update of every active scene with exactly these keys held.
        /// </summary>
        public void Frame(params Keys[] pHeld)
        {
            App.Input.Feed(pHeld);
            App.SceneManager.Update(1 / 60f);
        }

        /// <summary>
        /// A key pressed for one frame and released on the next.
        /// </summary>
        public void Tap(Keys pKey)
        {
            Frame(pKey);
            Frame();
        }

        /// <summary>
        /// From the main menu, with "Play" selected, to both players' character menus.
        /// </summary>
        public void OpenGame()
        {
            App.SceneManager.DeactivateScene(Main.SCENE_GAME);
            App.SceneManager.DeactivateScene(Main.SCENE_EDITOR);
            App.SceneManager.ActivateScene(Main.SCENE_MENU);
            Menu menu = (Menu)App.SceneManager.GetScene(Main.SCENE_MENU).GetObject(typeof(Menu), 0);
            Frame();
            // The selected entry 0 reads "Play < level >".
            for (int i = 0; i < 4 && !menu.entries[0].StartsWith("Play <"); i++)
            {
                Tap(Keys.Down);
            }
            Tap(Keys.Space);
            Frame();
        }

        /// <summary>
        /// Both players confirm "PLAY!" in their character menus.
        /// </summary>
        public void StartGame()
        {
            OpenGame();
            Tap(GameSettings.KeyboardControls[0, (int)GameSettings.KeyBindMap.MENU_SELECT]);
            Tap(GameSettings.KeyboardControls[1, (int)GameSettings.KeyBindMap.MENU_SELECT]);
        }

        public Player Player(int pIndex)
        {
            return (Player)App.SceneManager.GetScene(Main.SCENE_GAME).GetObject(typeof(Player), pIndex);
        }

        public void Dispose()
        {
            Game.Dispose();
            Environment.CurrentDirectory = Path.GetTempPath();
            Directory.Delete(Folder, true);
        }
    }
}
