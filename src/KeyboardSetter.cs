using System.Linq;
using Gamelib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Assypeli
{
    /// <summary>
    /// Asks one player's keys from the settings menu: Start disables the menu, then every binding
    /// of GameSettings.KeyboardControls is asked in turn, and the menu is enabled again at the end.
    /// </summary>
    public class KeyboardSetter : GameObject
    {
        /// <summary>
        /// In the order of the second index of GameSettings.KeyboardControls.
        /// </summary>
        private static string[] bindingNames = new string[] { "Jetpack", "Lean left", "Lean right",
            "Next weapon", "Previous weapon", "Fire", "Drop weapon",
            "Menu up", "Menu down", "Menu left", "Menu right", "Menu select" };

        private int player;
        private Menu parentMenu;
        private int parentEntry;
        private int binding;
        /// <summary>
        /// The key pressed for the current binding; it is stored when released, so its release
        /// does not reach the menu. Keys.None while waiting for a press.
        /// </summary>
        private Keys pressedKey;

        public void Start(int pPlayer, Menu pParent, int pEntry)
        {
            player = pPlayer;
            parentMenu = pParent;
            parentEntry = pEntry;
            binding = 0;
            pressedKey = Keys.None;
            parentMenu.Enabled = false;
            Visible = true;
            Enabled = true;
        }

        public override void Update(float dt)
        {
            if (pressedKey == Keys.None)
            {
                // A key counts when it is down now and was not last frame. Escape leaves the game
                // during play, so it cannot be bound.
                Keys[] oldKeys = App.Input.GetOldPressedKeys();
                foreach (Keys key in App.Input.GetPressedKeys())
                {
                    if (key != Keys.Escape && !oldKeys.Contains(key))
                    {
                        pressedKey = key;
                        break;
                    }
                }
            }
            else if (!App.Input.KeyDown(pressedKey))
            {
                GameSettings.KeyboardControls[player, binding] = pressedKey;
                pressedKey = Keys.None;
                binding++;
                if (binding == bindingNames.Length)
                {
                    Visible = false;
                    Enabled = false;
                    parentMenu.Enabled = true;
                    // Keeps this frame's release from counting in the menu as well.
                    App.Input.Flush();
                }
            }
        }

        protected override void DrawHud()
        {
            SpriteFont font = App.Content.Get<SpriteFont>(@"fonts\menu");
            // Covers the settings menu with its own background and asks, in the menu's style, on
            // the row of the entry being set.
            App.Renderer.DrawTexture(App.Content.Get<Texture2D>(@"textures\menu\menu"), new Rectangle(0, 0, 1280, 720), new Rectangle(0, 0, 1280, 720), Color.White);
            Vector2 position = new Vector2(640, 300 + parentEntry * 64);
            string question = "Player " + (player + 1) + ": key for " + bindingNames[binding];
            string info = "Press the key to use. " + (binding + 1) + " of " + bindingNames.Length + ", now " + Converter.KeyName(GameSettings.KeyboardControls[player, binding]);
            for (int j = 0; j < 4; j++)
            {
                Vector2 offset = Calculator.RadToV2(j * Calculator.TWOPI / 4);
                App.Renderer.DrawString(font, question, position + offset, Color.Red * 0.75f, 1.2f, new Vector2(0.5f));
                App.Renderer.DrawString(font, info, position + new Vector2(0, 20) + offset, Color.Black, 0.4f, new Vector2(0.5f, 0));
            }
            App.Renderer.DrawString(font, question, position, Color.Lerp(Color.Red, Color.Black, 0.55f), 1.2f, new Vector2(0.5f));
            App.Renderer.DrawString(font, info, position + new Vector2(0, 20), Color.White, 0.4f, new Vector2(0.5f, 0));
        }
    }
}
