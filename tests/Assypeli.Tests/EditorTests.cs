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

        [Fact]
        public void AfterScrollingAClickPaintsTheTileUnderThePointer()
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
                App.Input.Feed(new MouseState(700, 400, 0, ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released));
                App.SceneManager.Update(1 / 60f);
                App.Input.Feed(new MouseState());

                editor.WriteFile("painttest");
                string[] walls = File.ReadAllLines("levels/painttest.lvl")[4].Split('*');
                for (int i = 0; i < 16 * 16; i++)
                {
                    Assert.Equal(i == 3 * 16 + 7 ? "0|0" : "-1|0", walls[i]);
                }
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

        [Fact]
        public void AltClickAboveTheMapInWallModeChangesNothing()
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
                // The window's top edge is 90 world pixels above the map.
                App.Input.Feed(new MouseState(400, 0, 0, ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released), Keys.LeftAlt);
                App.SceneManager.Update(1 / 60f);
                App.Input.Feed(new MouseState());

                editor.WriteFile("alttest");
                string[] walls = File.ReadAllLines("levels/alttest.lvl")[4].Split('*');
                Assert.All(walls[..^1], w => Assert.Equal("-1|0", w));
            }
            finally
            {
                File.Delete("levels/alttest.lvl");
                editor.Enabled = false;
                menu.Enabled = true;
                App.SceneManager.DeactivateScene(Main.SCENE_EDITOR);
                App.SceneManager.ActivateScene(Main.SCENE_MENU);
            }
        }
    }
}
