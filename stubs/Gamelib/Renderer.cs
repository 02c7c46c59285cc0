// Stand-in for the Gamelib engine layer's renderer, written on MonoGame's SpriteBatch from the calls
// in src/. Plain: each camera draws passes 0 and 1 of the visible objects into its part of the
// window, lights multiply a light map over that, pass 3 goes on top, then every DrawHud draws in
// window pixels. The normal-map pass (2) is not drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gamelib
{
    public enum RenderLayerEnum
    {
        DIFFUSE = 0,
        LIGHT = 1,
        NORMAL = 2,
        TOP = 3
    }

    public class Renderer
    {
        public class PointLight
        {
            public Vector2 Position;
            public float Radius;
            public float Intensity;
            public int Falloff;
            public Vector3 Color;

            public PointLight(Vector2 pPosition, float pRadius, float pIntensity, int pFalloff, Vector3 pColor)
            {
                Position = pPosition;
                Radius = pRadius;
                Intensity = pIntensity;
                Falloff = pFalloff;
                Color = pColor;
            }
        }

        public static readonly Vector2 SHADOW_OFFSET = new Vector2(3, 5);
        public const float SHADOW_INTENSITY = 0.5f;
        public const float SHADOW_SCALE = 1.05f;

        /// <summary>
        /// Light that every point gets; 1 leaves the colours as drawn.
        /// </summary>
        public Vector3 AmbientColor { get; set; }

        /// <summary>
        /// Camera viewports are in this space; the window is a whole multiple of it.
        /// </summary>
        private const int VIEW_WIDTH = 640;

        private static readonly BlendState Multiply2X = new BlendState
        {
            ColorSourceBlend = Blend.DestinationColor,
            ColorDestinationBlend = Blend.SourceColor,
            AlphaSourceBlend = Blend.Zero,
            AlphaDestinationBlend = Blend.One
        };

        private GraphicsDevice device;
        private SpriteBatch batch;
        private Texture2D pixel;
        internal Texture2D Pixel { get { return pixel; } }
        private Dictionary<int, Texture2D> lightTextures = new Dictionary<int, Texture2D>();
        private RenderTarget2D sceneTarget, lightTarget;
        private List<PointLight> lights = new List<PointLight>();

        internal Renderer(GraphicsDevice pDevice)
        {
            device = pDevice;
            AmbientColor = new Vector3(0.6f);
            if (device != null)
            {
                batch = new SpriteBatch(device);
                pixel = new Texture2D(device, 1, 1);
                pixel.SetData(new[] { Color.White });
            }
        }

        #region Drawing calls

        public void DrawTexture(Texture2D pTexture, Rectangle pDestination, Rectangle? pSource, Color pColor)
        {
            batch.Draw(pTexture, pDestination, pSource, pColor);
        }

        public void DrawTexture(Texture2D pTexture, Vector2 pPosition, Rectangle? pSource, Color pColor, float pRotation, float pScale, Vector2 pRelativeOrigin)
        {
            DrawTexture(pTexture, pPosition, pSource, pColor, pRotation, new Vector2(pScale), pRelativeOrigin, SpriteEffects.None);
        }

        public void DrawTexture(Texture2D pTexture, Vector2 pPosition, Rectangle? pSource, Color pColor, float pRotation, Vector2 pScale, Vector2 pRelativeOrigin)
        {
            DrawTexture(pTexture, pPosition, pSource, pColor, pRotation, pScale, pRelativeOrigin, SpriteEffects.None);
        }

        /// <summary>
        /// The origin is relative to the source rectangle: (0.5, 0.5) rotates and places the
        /// sprite about its centre.
        /// </summary>
        public void DrawTexture(Texture2D pTexture, Vector2 pPosition, Rectangle? pSource, Color pColor, float pRotation, Vector2 pScale, Vector2 pRelativeOrigin, SpriteEffects pEffects)
        {
            Rectangle source = pSource ?? pTexture.Bounds;
            batch.Draw(pTexture, pPosition, source, pColor, pRotation, pRelativeOrigin * new Vector2(source.Width, source.Height), pScale, pEffects, 0);
        }

        public void DrawNormal(Texture2D pTexture, Vector2 pPosition, Rectangle? pSource, Color pColor, float pRotation, float pScale, Vector2 pRelativeOrigin)
        {
            DrawTexture(pTexture, pPosition, pSource, pColor, pRotation, new Vector2(pScale), pRelativeOrigin, SpriteEffects.None);
        }

        public void DrawNormal(Texture2D pTexture, Vector2 pPosition, Rectangle? pSource, Color pColor, float pRotation, Vector2 pScale, Vector2 pRelativeOrigin, SpriteEffects pEffects)
        {
            DrawTexture(pTexture, pPosition, pSource, pColor, pRotation, pScale, pRelativeOrigin, pEffects);
        }

        public void DrawString(SpriteFont pFont, string pText, Vector2 pPosition, Color pColor)
        {
            DrawString(pFont, pText, pPosition, pColor, 1f, Vector2.Zero);
        }

        public void DrawString(SpriteFont pFont, string pText, Vector2 pPosition, Color pColor, float pScale)
        {
            DrawString(pFont, pText, pPosition, pColor, pScale, Vector2.Zero);
        }

        /// <summary>
        /// The origin is relative to the measured text: (0.5, 0.5) centres it on the position.
        /// </summary>
        public void DrawString(SpriteFont pFont, string pText, Vector2 pPosition, Color pColor, float pScale, Vector2 pRelativeOrigin)
        {
            batch.DrawString(pFont, pText, pPosition, pColor, 0, pRelativeOrigin * pFont.MeasureString(pText), pScale, SpriteEffects.None, 0);
        }

        /// <summary>
        /// Lights last one frame: they are drawn for the view being drawn and then dropped.
        /// </summary>
        public void DrawLight(PointLight pLight)
        {
            lights.Add(pLight);
        }

        #endregion

        private class View
        {
            public Rectangle Area;
            public Matrix Transform;
            public List<PointLight> Lights;
        }

        internal void Render(SceneManager pScenes)
        {
            int width = device.PresentationParameters.BackBufferWidth, height = device.PresentationParameters.BackBufferHeight;
            float scale = (float)width / VIEW_WIDTH;
            Rectangle window = new Rectangle(0, 0, width, height);
            if (sceneTarget == null || sceneTarget.Width != width || sceneTarget.Height != height)
            {
                sceneTarget?.Dispose();
                lightTarget?.Dispose();
                sceneTarget = new RenderTarget2D(device, width, height, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
                lightTarget = new RenderTarget2D(device, width, height, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
            }

            List<Scene> scenes = pScenes.ActiveScenes.ToList();
            List<View> views = new List<View>();
            List<Tuple<View, List<GameObject>>> tops = new List<Tuple<View, List<GameObject>>>();

            device.SetRenderTarget(sceneTarget);
            device.Clear(Color.Black);
            foreach (Scene scene in scenes)
            {
                List<GameObject> visible = scene.Objects.Where(o => o.Visible && !o.Deleted).OrderBy(o => o.Priority).ToList();
                foreach (Camera camera in scene.Objects.OfType<Camera>().Where(c => c.Visible && !c.Deleted))
                {
                    Rectangle area = Rectangle.Intersect(new Rectangle((int)(camera.ViewPort.X * scale), (int)(camera.ViewPort.Y * scale), (int)(camera.ViewPort.Width * scale), (int)(camera.ViewPort.Height * scale)), window);
                    if (area.Width <= 0 || area.Height <= 0)
                    {
                        continue;
                    }
                    View view = new View { Area = area, Transform = camera.View * Matrix.CreateScale(scale, scale, 1) };
                    device.Viewport = new Viewport(area);
                    lights.Clear();
                    // Views may overlap, so each starts from black over its own area.
                    batch.Begin(SpriteSortMode.Deferred, BlendState.Opaque);
                    batch.Draw(pixel, new Rectangle(0, 0, area.Width, area.Height), Color.Black);
                    batch.End();
                    batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, null, RasterizerState.CullNone, null, view.Transform);
                    foreach (GameObject o in visible)
                    {
                        o.CallDraw((int)RenderLayerEnum.DIFFUSE);
                        o.CallDraw((int)RenderLayerEnum.LIGHT);
                    }
                    batch.End();
                    view.Lights = lights.ToList();
                    views.Add(view);
                    tops.Add(Tuple.Create(view, visible));
                }
            }
            lights.Clear();

            // The light map holds half the light, so the 2x multiply below can brighten up to
            // twice the drawn colour.
            device.SetRenderTarget(lightTarget);
            device.Clear(Color.Black);
            foreach (View view in views)
            {
                device.Viewport = new Viewport(view.Area);
                batch.Begin(SpriteSortMode.Deferred, BlendState.Opaque);
                batch.Draw(pixel, new Rectangle(0, 0, view.Area.Width, view.Area.Height), new Color(AmbientColor * 0.5f));
                batch.End();
                batch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.LinearClamp, null, RasterizerState.CullNone, null, view.Transform);
                foreach (PointLight l in view.Lights)
                {
                    Texture2D tex = LightTexture(Math.Max(1, l.Falloff / 4));
                    Color color = new Color(l.Color * MathHelper.Clamp(l.Intensity / 4f, 0f, 1f) * 0.5f);
                    batch.Draw(tex, l.Position, null, color, 0, new Vector2(tex.Width / 2f), l.Radius * 2 / tex.Width, SpriteEffects.None, 0);
                }
                batch.End();
            }

            device.SetRenderTarget(null);
            device.Viewport = new Viewport(window);
            device.Clear(Color.Black);
            batch.Begin(SpriteSortMode.Deferred, BlendState.Opaque);
            batch.Draw(sceneTarget, window, Color.White);
            batch.End();
            batch.Begin(SpriteSortMode.Deferred, Multiply2X);
            batch.Draw(lightTarget, window, Color.White);
            batch.End();

            foreach (Tuple<View, List<GameObject>> top in tops)
            {
                device.Viewport = new Viewport(top.Item1.Area);
                batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, null, RasterizerState.CullNone, null, top.Item1.Transform);
                foreach (GameObject o in top.Item2)
                {
                    o.CallDraw((int)RenderLayerEnum.TOP);
                }
                batch.End();
            }

            device.Viewport = new Viewport(window);
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, null, RasterizerState.CullNone);
            foreach (Scene scene in scenes)
            {
                foreach (GameObject o in scene.Objects.Where(o => o.Visible && !o.Deleted).OrderBy(o => o.Priority).ToList())
                {
                    o.CallDrawHud();
                }
            }
            batch.End();
        }

        /// <summary>
        /// A round light fading out to its edge as (1 - distance) to the given power.
        /// </summary>
        private Texture2D LightTexture(int pPower)
        {
            Texture2D tex;
            if (!lightTextures.TryGetValue(pPower, out tex))
            {
                const int size = 64;
                Color[] data = new Color[size * size];
                for (int y = 0; y < size; y++)
                {
                    for (int x = 0; x < size; x++)
                    {
                        float d = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(size / 2f)) / (size / 2f);
                        data[y * size + x] = Color.White * (float)Math.Pow(Math.Max(0, 1 - d), pPower);
                    }
                }
                tex = new Texture2D(device, size, size);
                tex.SetData(data);
                lightTextures[pPower] = tex;
            }
            return tex;
        }
    }
}
