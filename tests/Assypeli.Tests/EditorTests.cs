using System;
using System.IO;
using Assypeli.Editor;
using Gamelib;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Assypeli.Tests
{
    [Collection("Game")]
    public class EditorTests
    {
        private readonly GameFixture game;

        public EditorTests(GameFixture pGame)
        {
            game = pGame;
        }

        /// <summary>
        /// Opens the editor on a new 16-tile level in wall mode, runs pSteps, and gives back the
        /// wall cells that a save writes; then goes back to the main menu.
        /// </summary>
        private string[] WallsAfter(Action pSteps)
        {
            Scene scene = App.SceneManager.GetScene(Main.SCENE_EDITOR);
            LevelEditor editor = (LevelEditor)scene.GetObject(typeof(LevelEditor), 0);
            GameObject menu = scene.GetObject(typeof(EditorMenu), 0);
            App.SceneManager.DeactivateScene(Main.SCENE_MENU);
            App.SceneManager.ActivateScene(Main.SCENE_EDITOR);
            editor.ClearLevel(16);
            menu.Enabled = false;
            editor.Enabled = true;
            try
            {
                game.Tap(Keys.F3);
                pSteps();
                editor.WriteFile("painttest");
                return File.ReadAllLines("levels/painttest.lvl")[4].Split('*');
            }
            finally
            {
                File.Delete("levels/painttest.lvl");
                editor.Enabled = false;
                menu.Enabled = true;
                App.SceneManager.DeactivateScene(Main.SCENE_EDITOR);
                App.SceneManager.ActivateScene(Main.SCENE_MENU);
            }
        }

        /// <summary>
        /// One frame with the left button held at window pixel (pX, pY) and these keys down.
        /// </summary>
        private static void Click(int pX, int pY, params Keys[] pHeld)
        {
            App.Input.Feed(new MouseState(pX, pY, 0, ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released), pHeld);
            App.SceneManager.Update(1 / 60f);
            App.Input.Feed(new MouseState());
        }

        [Fact]
        public void AfterScrollingAClickPaintsTheTileUnderThePointer()
        {
            string[] walls = WallsAfter(() =>
            {
                // D scrolls the view 3 pixels a frame; the camera then eases onto its target.
                for (int i = 0; i < 20; i++)
                {
                    game.Frame(Keys.D);
                }
                for (int i = 0; i < 150; i++)
                {
                    game.Frame();
                }

                // Window (700, 400) is view (350, 200), 30 and 20 pixels right of and below the
                // view's centre at world (220, 90): world (250, 110) is tile (7, 3).
                Click(700, 400);
            });

            for (int i = 0; i < 16 * 16; i++)
            {
                Assert.Equal(i == 3 * 16 + 7 ? "0|0" : "-1|0", walls[i]);
            }
        }

        [Fact]
        public void AltClickAboveTheMapInWallModeChangesNothing()
        {
            // The window's top edge is 90 world pixels above the map.
            string[] walls = WallsAfter(() => Click(400, 0, Keys.LeftAlt));

            Assert.All(walls[..^1], w => Assert.Equal("-1|0", w));
        }
    }
}
