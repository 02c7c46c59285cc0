// Stand-in for the Gamelib engine layer's entry point (App), written on MonoGame from the calls in
// src/. It wires scenes, input, content, audio and drawing together; it is not the original library.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Gamelib
{
    /// <summary>
    /// The graphics device the game draws with.
    /// </summary>
    public class Screen
    {
        public GraphicsDevice Device { get; internal set; }
    }

    public static class App
    {
        public static SceneManager SceneManager { get; private set; }
        public static Content Content { get; private set; }
        public static Input Input { get; private set; }
        public static AudioPlayer AudioPlayer { get; private set; }
        public static Renderer Renderer { get; private set; }
        public static Screen Screen { get; private set; }
        public static Random Random { get; private set; }

        /// <summary>
        /// Seconds since Initialize, advanced by Update.
        /// </summary>
        public static float UpTime { get; private set; }

        /// <summary>
        /// Leaves one empty scene, as the game expects to remove it first.
        /// </summary>
        public static void Initialize(GraphicsDevice pDevice, ContentManager pContent)
        {
            Screen = new Screen { Device = pDevice };
            Random = new Random();
            Content = new Content(pContent);
            Input = new Input();
            AudioPlayer = new AudioPlayer();
            Renderer = new Renderer(pDevice);
            SceneManager = new SceneManager();
            SceneManager.AddScene("Default");
            UpTime = 0;
        }

        public static void Update(GameTime pGameTime)
        {
            float dt = (float)pGameTime.ElapsedGameTime.TotalSeconds;
            UpTime += dt;
            Input.Update();
            SceneManager.Update(dt);
        }

        public static void Render()
        {
            Renderer.Render(SceneManager);
        }
    }
}
