/*
 * Serves as the base menu and as the main menu itself. The constructor loads the shared font and
 * switch sound, sets up per-entry arrays, and registers the menu and an orthographic camera in the
 * given scene. Update eases each entry's colour and scale toward its selected or unselected target
 * and moves the selection with wrap-around. It then calls the virtual UpdateKeyHits, whose base
 * version drives the main menu: play a chosen level in split screen, open settings, open the
 * editor, or exit. DrawHud draws a background and each entry with a glow and an outline, plus the
 * selected entry's subtitle.
 */
using System;
using Gamelib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Assypeli.Editor;
using Microsoft.Xna.Framework.Audio;

namespace Assypeli
{
    public class Menu : GameObject
    {
        protected SpriteFont spriteFont;
        public string[] entries;
        public string[] subtitles;
        protected int selection;
        protected Color baseTextColor, selectedTextColor;
        protected Color[] entryColor;
        protected float[] entryIndent;
        protected Camera camera;
        /// <summary>
        /// Index into Main.Levels of the level offered by the Play entry.
        /// </summary>
        private int currentSelectedLevel = 0;

        /// <summary>
        /// Static, so every menu shares one sound, loaded by whichever menu is constructed first.
        /// </summary>
        public static SoundEffect SwitchSound;

        public Menu(int pSceneIndex, params string[] pEntries)
        {
            if (SwitchSound == null)
            {
                SwitchSound = App.Content.Get<SoundEffect>(@"sounds\menu\menuswitch");
            }

            Visible = true;
            Enabled = true;
            // Red blended 85% toward black for idle entries; the selected colour keeps more red at
            // 55%.
            baseTextColor = Color.Lerp(Color.Red, Color.Black, 0.85f);
            selectedTextColor = Color.Lerp(Color.Red, Color.Black, 0.55f);
            spriteFont = App.Content.Get<SpriteFont>(@"fonts\menu");
            entries = pEntries;
            // These arrays run parallel to entries; DrawHud reads subtitles[i] for the selected
            // entry, so a subclass replacing subtitles must keep the same length.
            subtitles = new string[pEntries.Length];
            entryColor = new Color[pEntries.Length];
            entryIndent = new float[pEntries.Length];
            for (int i = 0; i < pEntries.Length; i++)
            {
                entryColor[i] = baseTextColor;
                entryIndent[i] = 0;
                subtitles[i] = "";
            }
            AddToScene(pSceneIndex);
            camera = new Camera(1, new Rectangle(0, 0, 320, 320), 0.01f, 1000);
            camera.AddToScene(pSceneIndex);
            // Centres the camera on its 320×320 viewport at (160, 160).
            camera.Transform.Position = new Vector3(camera.ViewPort.Width / 2, camera.ViewPort.Height / 2, 1);
            camera.Type = CameraType.Orthographic;
        }

        public override void Update(float dt)
        {
            for (int i = 0; i < entryColor.Length; i++)
            {
                // Each frame closes one eighth of the remaining gap, so a newly selected entry's
                // scale goes 1 → 1.025 → about 1.047 and approaches 1.2.
                entryColor[i] = Color.Lerp(entryColor[i], selection == i ? selectedTextColor : baseTextColor, 1f / 8);
                entryIndent[i] = MathHelper.Lerp(entryIndent[i], selection == i ? 1.2f : 1f, 1f / 8);
            }
            if (App.Input.KeyHit(Keys.Up) || App.Input.DPadUpHit())
            {
                // Wraps: Up on the first entry selects the last, Down on the last selects the
                // first.
                selection = selection > 0 ? selection - 1 : entries.Length - 1;
                App.AudioPlayer.PlaySound(SwitchSound);
            }
            if (App.Input.KeyHit(Keys.Down) || App.Input.DPadDownHit())
            {
                selection = selection < entries.Length - 1 ? selection + 1 : 0;
                App.AudioPlayer.PlaySound(SwitchSound);
            }
            // Runs after the selection change so overrides see this frame's selection.
            UpdateKeyHits();
        }

        protected virtual void UpdateKeyHits()
        {
            if (Main.Levels.Count > 0)
            {
                if (selection == 0)
                {
                    int change = App.Input.KeyHit(Keys.Left) ? -1 : App.Input.KeyHit(Keys.Right) ? 1 : 0;
                    currentSelectedLevel += change;
                    // Wraps around the level list, e.g. with 3 levels, -1 becomes 2 and 3 becomes
                    // 0.
                    currentSelectedLevel = currentSelectedLevel < 0 ? (Main.Levels.Count - 1) : currentSelectedLevel > (Main.Levels.Count - 1) ? 0 : currentSelectedLevel;
                    if (change != 0)
                    {
                        App.AudioPlayer.PlaySound(SwitchSound);
                    }
                }
                if (selection == 0)
                {
                    entries[0] = "Play < " + Main.Levels[currentSelectedLevel] + " >";
                }
                else
                {
                    entries[0] = "Play " + Main.Levels[currentSelectedLevel];
                }
            }

            // Confirm accepts a key release on Space or Enter, or an A button release on either of
            // the first two gamepads.
            if (App.Input.KeyReleased(Keys.Space) || App.Input.KeyReleased(Keys.Enter) || App.Input.ButtonReleased(Buttons.A, PlayerIndex.One) || App.Input.ButtonReleased(Buttons.A, PlayerIndex.Two))
            {
                switch (selection)
                {
                    case 0:
                        if (Main.Levels.Count > 0)
                        { 
                            // Any existing Level is deleted before a new one is created and added
                            // to the game scene.
                            if (Level.GetPointer() != null)
                            {
                                Level.GetPointer().Delete();
                            }
                            Level level = new Level();
                            level.AddToScene(Main.SCENE_GAME);
                            Level.PlayerCount = 2;
                            App.SceneManager.ActivateScene(Main.SCENE_GAME);
                            App.SceneManager.DeactivateScene(Main.SCENE_MENU);

                            // Takes the first two Player objects in the game scene and makes both
                            // active and visible.
                            Player player_one = (Player)App.SceneManager.GetScene(Main.SCENE_GAME).GetObject(typeof(Player), 0);
                            Player player_two = (Player)App.SceneManager.GetScene(Main.SCENE_GAME).GetObject(typeof(Player), 1);

                            player_one.Enabled = true;
                            player_one.Visible = true;
                            player_two.Enabled = true;
                            player_two.Visible = true;

                            // Splits the screen into two 320×400 viewports side by side, camera 0
                            // on the left and camera 1 on the right; render targets are recreated
                            // after the viewport change.
                            App.SceneManager.GetScene(Main.SCENE_GAME).GetCamera(0).ViewPort = new Viewport(0, 0, 320, 400);
                            App.SceneManager.GetScene(Main.SCENE_GAME).GetCamera(1).ViewPort = new Viewport(320, 0, 320, 400);

                            App.SceneManager.GetScene(Main.SCENE_GAME).GetCamera(0).RecreateRenderTarget();
                            App.SceneManager.GetScene(Main.SCENE_GAME).GetCamera(1).RecreateRenderTarget();
                            App.SceneManager.GetScene(Main.SCENE_GAME).GetCamera(1).Visible = true;

                            ((Level)App.SceneManager.GetScene(Main.SCENE_GAME).GetObject(typeof(Level), 0)).Load("levels/" + Main.Levels[currentSelectedLevel] + ".lvl");

                            player_one.ShowCharacterMenu();
                            player_two.ShowCharacterMenu();

                            break;
                        }
                        // With no levels, confirming Play does nothing.
                        break;
                    case 1:
                        // Settings swaps places with this menu inside the same scene rather than
                        // changing scenes.
                        Visible = false;
                        Enabled = false;
                        App.SceneManager.GetScene(Main.SCENE_MENU).GetObject(typeof(SettingsMenu), 0).Enabled = true;
                        App.SceneManager.GetScene(Main.SCENE_MENU).GetObject(typeof(SettingsMenu), 0).Visible = true;
                        break;
                    case 2:
                        App.SceneManager.DeactivateScene(Main.SCENE_MENU);
                        App.SceneManager.ActivateScene(Main.SCENE_EDITOR);
                        break;
                    case 3:
                        Main.ExitGame();
                        break;
                }
            }
        }

        protected override void DrawHud()
        {
            App.Renderer.DrawTexture(App.Content.Get<Texture2D>(@"textures\menu\menu"), new Rectangle(0,0,1280,720), new Rectangle(0,0,1280,720), Color.White);
            // Rows are 64 pixels apart from y = 300, so entry 2 is centred at y = 428.
            float step = 64f;
            for (int i = 0; i < entries.Length; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    // Eight copies offset 3 pixels around a circle form a glow. Its alpha is
                    // (scale − 1) × 0.6, which is 0 for an idle entry at scale 1 and 0.12 at the
                    // selected scale of 1.2.
                    Vector2 offset = new Vector2((float)Math.Cos(j * MathHelper.Pi / 4), (float)Math.Sin(j * MathHelper.Pi / 4));
                    App.Renderer.DrawString(spriteFont, entries[i], new Vector2(640, 300 + i * step) + offset * 3, Color.White * (entryIndent[i] - 1) * 0.6f, entryIndent[i], new Vector2(0.5f));
                }
                for (int j = 0; j < 4; j++)
                {
                    // Four copies offset 1 pixel in the axis directions form a red outline; the
                    // subtitle gets the same outline in black.
                    Vector2 offset = new Vector2((float)Math.Cos(j * MathHelper.Pi / 2), (float)Math.Sin(j * MathHelper.Pi / 2));
                    App.Renderer.DrawString(spriteFont, entries[i], new Vector2(640, 300 + i * step) + offset, Color.Red * 0.75f, entryIndent[i], new Vector2(0.5f));
                    if (i == selection)
                    {
                        // Subtitles sit 20 pixels below their entry at scale 0.4.
                        App.Renderer.DrawString(spriteFont, subtitles[i], new Vector2(640, 320 + i * step) + offset, Color.Black, 0.4f, new Vector2(0.5f, 0));
                    }
                }
                // The coloured text is drawn last so it sits on top of the glow and outline.
                App.Renderer.DrawString(spriteFont, entries[i], new Vector2(640, 300 + i * step), entryColor[i], entryIndent[i], new Vector2(0.5f));
                if (i == selection)
                {
                    App.Renderer.DrawString(spriteFont, subtitles[i], new Vector2(640, 320 + i * step), Color.White, 0.4f, new Vector2(0.5f, 0));
                }
            }
        }
    }
}
