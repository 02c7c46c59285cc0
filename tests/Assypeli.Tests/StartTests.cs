/*
 * Tests what the game does on startup and on its main menu. Deleting the levels folder and listing
 * levels again must write three levels back, arena byte for byte. Entry 0 of the main menu shows
 * the chosen level: Left and Right step through the levels and wrap around, and Up and Down wrap
 * through the entries.
 */
using System.IO;
using System.Linq;
using Gamelib;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Assypeli.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        private readonly GameFixture game;

        public StartTests(GameFixture pGame)
        {
            game = pGame;
        }

        [Fact]
        public void FirstStartWritesAndListsTheBundledLevels()
        {
            // Directory.Delete throws if the folder is absent, so this test relies on the folder
            // already existing in the fixture's working directory.
            Directory.Delete("levels", true);

            Main.PopulateLevelList();

            // Sorted first, because the test does not depend on the order of the list.
            Assert.Equal(new[] { "arena", "core", "level0" }, Main.Levels.OrderBy(l => l));
            Assert.Equal(stdLevels.arena, File.ReadAllBytes("levels/arena.lvl"));
            Assert.True(new FileInfo("levels/level0.lvl").Length > 0);
        }

        [Fact]
        public void MainMenuSelectionWrapsAndLeftRightPicksTheLevel()
        {
            Menu menu = (Menu)App.SceneManager.GetScene(Main.SCENE_MENU).GetObject(typeof(Menu), 0);
            game.Frame();
            string first = "Play < " + Main.Levels[0] + " >";
            Assert.Equal(first, menu.entries[0]);

            game.Tap(Keys.Right);
            Assert.Equal("Play < " + Main.Levels[1] + " >", menu.entries[0]);
            game.Tap(Keys.Left);
            // From index 1, the first Left gives index 0 and the second wraps to the last level.
            game.Tap(Keys.Left);
            Assert.Equal("Play < " + Main.Levels.Last() + " >", menu.entries[0]);
            game.Tap(Keys.Right);

            // Up from the first entry lands on the last, and Down from there on the first again.
            game.Tap(Keys.Up);
            Assert.Equal("Play " + Main.Levels[0], menu.entries[0]);
            game.Tap(Keys.Down);
            Assert.Equal(first, menu.entries[0]);
        }
    }
}
