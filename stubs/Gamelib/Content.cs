// Stand-in for the Gamelib engine layer's content loader, written on MonoGame from the calls in
// src/. It loads plain files from the game's Content folder instead of compiled content.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Gamelib
{
    public class Content
    {
        /// <summary>
        /// Glyph sheets hold characters 32..127 in 16 columns and 6 rows of equal cells, each with
        /// a transparent border of one pixel that keeps scaled glyphs from picking up their
        /// neighbours.
        /// </summary>
        private const int FONT_COLUMNS = 16, FONT_ROWS = 6;

        private Dictionary<string, object> cache = new Dictionary<string, object>();
        private string root;

        internal Content(ContentManager pManager)
        {
            root = Path.Combine(AppContext.BaseDirectory, pManager != null ? pManager.RootDirectory : "Content");
        }

        /// <summary>
        /// Loads once and then returns the same object. Paths use either separator and have no
        /// extension: textures and fonts are .png, sounds .wav and particle systems .txt.
        /// </summary>
        public T Get<T>(string pPath)
        {
            string path = Path.Combine(root, pPath.Replace('\\', '/'));
            object item;
            if (!cache.TryGetValue(path, out item))
            {
                item = Load(typeof(T), path);
                cache[path] = item;
            }
            return (T)item;
        }

        private object Load(Type pType, string pPath)
        {
            if (pType == typeof(Texture2D))
            {
                return LoadTexture(pPath + ".png");
            }
            if (pType == typeof(SoundEffect))
            {
                return SoundEffect.FromFile(pPath + ".wav");
            }
            if (pType == typeof(SpriteFont))
            {
                return LoadFont(pPath + ".png");
            }
            if (pType == typeof(ParticleSystemInfo))
            {
                return ParticleSystemInfo.Parse(File.ReadAllLines(pPath + ".txt"));
            }
            throw new ContentLoadException("No loader for " + pType.Name + ": " + pPath);
        }

        /// <summary>
        /// SpriteBatch blends premultiplied colours, so the alpha is multiplied in on load.
        /// </summary>
        private Texture2D LoadTexture(string pFile)
        {
            Texture2D texture = Texture2D.FromFile(App.Screen.Device, pFile);
            Color[] data = new Color[texture.Width * texture.Height];
            texture.GetData(data);
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = Color.FromNonPremultiplied(data[i].R, data[i].G, data[i].B, data[i].A);
            }
            texture.SetData(data);
            return texture;
        }

        private SpriteFont LoadFont(string pFile)
        {
            Texture2D sheet = LoadTexture(pFile);
            int cellWidth = sheet.Width / FONT_COLUMNS, cellHeight = sheet.Height / FONT_ROWS;
            int width = cellWidth - 2, height = cellHeight - 2;
            List<Rectangle> glyphs = new List<Rectangle>(), cropping = new List<Rectangle>();
            List<char> characters = new List<char>();
            List<Vector3> kerning = new List<Vector3>();
            for (int i = 0; i < FONT_COLUMNS * FONT_ROWS; i++)
            {
                glyphs.Add(new Rectangle(i % FONT_COLUMNS * cellWidth + 1, i / FONT_COLUMNS * cellHeight + 1, width, height));
                cropping.Add(new Rectangle(0, 0, width, height));
                characters.Add((char)(32 + i));
                kerning.Add(new Vector3(0, width, 0));
            }
            return new SpriteFont(sheet, glyphs, cropping, characters, height, 0, kerning, '?');
        }
    }
}
