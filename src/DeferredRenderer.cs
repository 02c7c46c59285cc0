/*
 * Lights a screen-space image from three full-viewport render targets (diffuse, normal and
 * position) that are bound together as one multiple-render-target set. Each Draw binds that set
 * and loads the camera matrices into the effect. It then goes back to the back buffer and exposes
 * the normal and position maps as textures 1 and 2. Finally it draws one tinted square of the
 * diffuse map for each queued point light, with that light's parameters applied. The light list is
 * emptied at the end of every Draw, so a light lasts one frame, and Camera must be assigned before
 * the first Draw.
 */
using System;
using System.Collections.Generic;
using Gamelib;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Assypeli
{
    public class DeferredRenderer : GameObject
    {

        public Camera Camera { get; set; }

        private List<PointLight> lights;

        /// <summary>
        /// All three targets take their size from the viewport at construction time and keep their
        /// contents between binds.
        /// </summary>
        private RenderTarget2D map_diffuse, map_normal, map_position;
        private RenderTargetBinding[] targetBinding;

        private Effect shader;
        private GraphicsDevice device;
        private SpriteBatch spriteBatch;


        public DeferredRenderer(string pShaderPath)
        {
            device = App.Screen.Device;
            spriteBatch = new SpriteBatch(device);
            shader = App.Content.Get<Effect>(pShaderPath);

            map_diffuse = new RenderTarget2D(App.Screen.Device, App.Screen.Device.Viewport.Width, App.Screen.Device.Viewport.Height, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PreserveContents);
            map_normal = new RenderTarget2D(App.Screen.Device, App.Screen.Device.Viewport.Width, App.Screen.Device.Viewport.Height, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PreserveContents);
            map_position = new RenderTarget2D(App.Screen.Device, App.Screen.Device.Viewport.Width, App.Screen.Device.Viewport.Height, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PreserveContents);

            // The array order sets the slot indices: diffuse is target 0, normal is 1 and position
            // is 2.
            targetBinding = new RenderTargetBinding[] { new RenderTargetBinding(map_diffuse), new RenderTargetBinding(map_normal), new RenderTargetBinding(map_position) };

            lights = new List<PointLight>();
            
        }



        protected override void Draw(int pPass)
        {
            base.Draw(pPass);

            device.SetRenderTargets(targetBinding);

            //Shader setup
            shader.Parameters["World"].SetValue(Matrix.Identity);
            shader.Parameters["View"].SetValue(Camera.View);
            shader.Parameters["Projection"].SetValue(Camera.Projection);

            device.SetRenderTarget(null);

            // Slot 0 is left for the texture that SpriteBatch binds itself, which is the diffuse
            // map drawn below.
            device.Textures[1] = map_normal;
            device.Textures[2] = map_position;

            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
            foreach (PointLight p in lights)
            {

                // Worked: a light projected to (400, 300) with Radius 50 gives pos (350, 250) and
                // a 100 by 100 source rectangle at the same place, so the square is centred on the
                // light.
                Vector3 screenPos = device.Viewport.Project(p.Position, Camera.Projection, Camera.View, Matrix.Identity);
                Vector2 pos = new Vector2(screenPos.X, screenPos.Y) - new Vector2(p.Radius);

                shader.Parameters["LightPosition"].SetValue(p.Position);
                shader.Parameters["LightColor"].SetValue(p.Color);
                // Because the batch is in Immediate mode, each light's parameters take effect
                // before that light's own draw call.
                shader.CurrentTechnique.Passes[0].Apply();

                spriteBatch.Draw(map_diffuse, pos, new Rectangle((int)Math.Floor(pos.X), (int)Math.Floor(pos.Y), (int)Math.Floor(p.Radius * 2), (int)Math.Floor(p.Radius * 2)), new Color(p.Color));
            }
            spriteBatch.End();

            lights.Clear();
        }

        public class PointLight
        {
            public Vector3 Position { get; set; }
            public Vector3 Color { get; set; }
            public float Radius { get; set; }
        }



    }
}
