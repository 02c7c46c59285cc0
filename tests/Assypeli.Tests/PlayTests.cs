/*
 * Tests the path from the main menu's Play into a match. Opening the game activates the game scene
 * with two side-by-side cameras and both players still in their character menus. Each player's own
 * select key, or a gamepad's A button, starts only that player. The HUD is then checked in the
 * rendered back buffer, and Escape goes back to the menu.
 */
using Gamelib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Assypeli.Tests
{
    [Collection("Game")]
    public class PlayTests
    {
        private readonly GameFixture game;

        public PlayTests(GameFixture pGame)
        {
            game = pGame;
        }

        [Fact]
        public void PlayShowsBothCharacterMenusThenStartsBothPlayersOnTheLevel()
        {
            game.OpenGame();

            Scene scene = App.SceneManager.GetScene(Main.SCENE_GAME);
            Assert.True(scene.Active);
            Assert.False(App.SceneManager.GetScene(Main.SCENE_MENU).Active);
            // The first camera's viewport starts at X 0 and the second's at 320, so each player
            // gets his own half.
            Assert.Equal(0, scene.GetCamera(0).ViewPort.X);
            Assert.Equal(320, scene.GetCamera(1).ViewPort.X);
            Assert.False(game.Player(0).GameStarted);
            Assert.False(game.Player(1).GameStarted);

            // Each player confirms "PLAY!" with his own select key.
            game.Tap(GameSettings.KeyboardControls[0, (int)GameSettings.KeyBindMap.MENU_SELECT]);
            game.Tap(GameSettings.KeyboardControls[1, (int)GameSettings.KeyBindMap.MENU_SELECT]);

            for (int i = 0; i < 2; i++)
            {
                // Once started, each player has a spawned character with full health, 1, placed
                // inside the range checked here.
                Assert.True(game.Player(i).GameStarted);
                Assert.InRange(game.Player(i).Character.Position.X, 0, 64);
                Assert.InRange(game.Player(i).Character.Position.Y, 0, 64);
                Assert.Equal(1f, game.Player(i).Character.Health);
            }

            // Each half of the window shows its player's health (lime) and fuel (red) bars.
            App.Render();
            // The array matches a 1280 by 720 back buffer read row by row, so pixel (620, 24) is
            // at index 24 * 1280 + 620 = 31340.
            Color[] pixels = new Color[1280 * 720];
            App.Screen.Device.GetBackBufferData(pixels);
            // Two columns fall in the left half and two in the right, so both players' bars are
            // checked.
            foreach (int x in new[] { 20, 620, 660, 1260 })
            {
                Assert.Equal(Color.Lime, pixels[24 * 1280 + x]);
                Assert.Equal(Color.Red, pixels[32 * 1280 + x]);
            }

            // Escape takes the game back to the menu, which is where the next test in the
            // collection expects to start.
            game.Tap(Keys.Escape);
            Assert.True(App.SceneManager.GetScene(Main.SCENE_MENU).Active);
            Assert.False(scene.Active);
        }

        [Fact]
        public void APadsAConfirmsOnlyItsOwnPlayersMenu()
        {
            game.OpenGame();

            // Both menus have "PLAY!" selected; the second player presses and lets go of A.
            App.Input.Feed();
            App.Input.Feed(PlayerIndex.Two, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.A));
            App.SceneManager.Update(1 / 60f);
            App.Input.Feed();
            App.Input.Feed(PlayerIndex.Two, new GamePadState());
            App.SceneManager.Update(1 / 60f);

            // Player one's menu stays open, which shows that a pad's A button reaches only its own
            // player.
            Assert.False(game.Player(0).GameStarted);
            Assert.True(game.Player(1).GameStarted);
            game.Tap(Keys.Escape);
        }
    }
}
