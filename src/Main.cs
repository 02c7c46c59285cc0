using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Gamelib;

namespace Assypeli
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Main : Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        private static Game instance;
        public const int SCENE_MENU = 0;
        public const int SCENE_GAME = 1;
        public const int SCENE_EDITOR = 2;
        public static List<string> Levels = new List<string>();

        public static void PopulateLevelList()
        {
            bool done = false;
            do
            {
                try
                {
                    // Listing throws when the levels folder is missing. The catch then writes the
                    // bundled levels and the loop tries again, so the loop ends only once a
                    // listing succeeds.
                    string[] lvls = System.IO.Directory.GetFiles("levels/", "*.lvl");
                    // The list is replaced only after the listing succeeds. It holds bare names,
                    // so "levels/arena.lvl" becomes "arena".
                    Levels = new List<string>();
                    for (int i = 0; i < lvls.Length; i++)
                    {
                        Levels.Add(System.IO.Path.GetFileNameWithoutExtension(lvls[i]));
                    }
                    done = true;
                }
                catch
                {
                    // Default levels are written only when listing throws. An existing but empty
                    // folder leaves Levels empty.
                    System.IO.Directory.CreateDirectory("levels");

                    byte[] arena = stdLevels.arena;
                    using (var stream = System.IO.File.OpenWrite("levels/arena.lvl"))
                    {
                        for (int i = 0; i < arena.Length; i++)
                        {
                            stream.Write(arena, i, 1);
                        }
                    }
                    arena = stdLevels.core;
                    using (var stream = System.IO.File.OpenWrite("levels/core.lvl"))
                    {
                        for (int i = 0; i < arena.Length; i++)
                        {
                            stream.Write(arena, i, 1);
                        }
                    }
                    arena = stdLevels.level0;
                    using (var stream = System.IO.File.OpenWrite("levels/level0.lvl"))
                    {
                        for (int i = 0; i < arena.Length; i++)
                        {
                            stream.Write(arena, i, 1);
                        }
                    }
                }
            } while (!done);
        }

        /// <summary>
        /// Copies in 8 KB chunks until Read returns 0. Neither stream is closed, flushed or
        /// rewound; the caller owns both.
        /// </summary>
        public static void CopyStream(System.IO.Stream input, System.IO.Stream output)
        {
            byte[] buffer = new byte[8 * 1024];
            int len;
            while ((len = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, len);
            }
        }

        public Main()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "Content";
        }
        public void setGraphics(bool val)
        {
            graphics.IsFullScreen = val;
            // IsFullScreen has no effect until ApplyChanges is called.
            graphics.ApplyChanges();
        }
        public static void ExitGame()
        {
            // The static helpers go through instance, which is set in Initialize. Calling them
            // earlier throws a NullReferenceException.
            instance.Exit();
        }
        //Hiiri on näkyvissä jos val=true
        public static void SetMouseVisibility(bool val)
        {
            instance.IsMouseVisible = val;
        }
        public static void SetWindowMode(bool val)
        {
            ((Assypeli.Main)instance).setGraphics(val);
        }
        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // Set first so the static helpers work while the scenes and menus below are built.
            instance = this;
            // High solver iteration counts and continuous collision make contacts more accurate
            // and cost more CPU per step.
            FarseerPhysics.Settings.PositionIterations = 64;
            FarseerPhysics.Settings.VelocityIterations = 64;
            FarseerPhysics.Settings.ContinuousPhysics = true;

            App.Initialize(GraphicsDevice, Content);
            
            App.SceneManager.RemoveScene(0);
            // Scenes are added in the same order as SCENE_MENU, SCENE_GAME and SCENE_EDITOR (0, 1,
            // 2). Keep the two in step.
            App.SceneManager.AddScene("Menu");
            App.SceneManager.AddScene("Game");
            App.SceneManager.AddScene("Editor");
            
            //Päämenun luominen
            Menu menu = new Menu(SCENE_MENU, new string[] { "Play", "Settings", "Level editor", "Exit" });
            // Subtitles pair with menu items by index, so both arrays need the same length and
            // order.
            menu.subtitles = new string[] {"Play selected level. Left and right to change level. Hit space or enter to select",
            "Customize game settings.",
                "Create and edit levels.",
                "To Windows"};

            Menu sMenu = new SettingsMenu(SCENE_MENU, new string[] { "P1 controls", "P2 controls", "Sound volume", "Full screen", "Back" });
            sMenu.subtitles = new string[] { "Left and right to change control method, space to map keys.",
                "Left and right to change control method, space to map keys.",
                "Left and right to adjust volume.",
                "Switch between windowed and full screen",
                "Save and return to main."};
            sMenu.Enabled = false;
            sMenu.Visible = false;

            new Assypeli.Editor.LevelEditor();
            
            //Pelaajien luominen
            for (int i = 0; i < 2; i++)
            {
                Player player = new Player(i);
                player.AddToScene(new int[] { SCENE_GAME });
                player.Priority = 0;
            }

            GameSettings.LoadSettings();

            // XNA calls LoadContent from here, so the sounds load after the scenes exist.
            base.Initialize();
            App.SceneManager.DeactivateScene(SCENE_GAME);
            App.SceneManager.ActivateScene(SCENE_MENU);
            // On first run this writes the default level files.
            PopulateLevelList();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            Weapon.LoadSounds();
            spriteBatch = new SpriteBatch(GraphicsDevice);
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// game-specific content.
        /// </summary>
        protected override void UnloadContent()
        {
        }
        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            App.Update(gameTime);
            this.Window.Title = "Killspace v. 1.0.0.1";
            base.Update(gameTime);
        }

        /// <summary>
        /// Kutsutaan kun peli halutaan piirtää. 
        /// </summary>
        /// <param name="gameTime">Päivitysaika.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Tyhjennetään pelikenttä
            GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0, 0);
            App.Render();
            base.Draw(gameTime);
        }
    }
}
