/*
 * Builds dynamic props such as crates and barrels from three parallel tables that share one index:
 * display name, sprite cell on the level-object sheet, and density. The constructor sizes a
 * rectangle fixture from the cell's pixel size and the scale, then sets position, rotation and
 * surface properties. Draw lazily loads the shared sheets and renders a black offset shadow
 * followed by the sprite in the diffuse pass, and the normal map in the normal pass.
 */
using Gamelib;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Assypeli
{
    public class LevelObject : PhysicsObject
    {
        /// <summary>
        /// Entries line up by index with Frames and densities; all three tables must keep the same
        /// length and order.
        /// </summary>
        public static string[] ObjectNames =
        {
            "Crate 1", "Crate 2", "Crate 3", "Crate 4", "Crate 5", "Crate 6",
            "Container 1", "Barrel 1", "Barrel 2"
        };

        public static Rectangle[] Frames = 
        {
            new Rectangle(0, 0, 32, 32),
            new Rectangle(32, 0, 32, 32),
            new Rectangle(64, 0, 32, 32),
            new Rectangle(96, 0, 32, 32),
            new Rectangle(128, 0, 32, 32),
            new Rectangle(160, 0, 32, 32),
            new Rectangle(0, 32, 12, 26),
            new Rectangle(12, 32, 14, 22),
            new Rectangle(26, 32, 14, 22)
        };

        private static float[] densities =
        {
            1.1f, 1.1f, 1.1f, 1.1f, 1.1f, 1.1f,
            0.8f, 0.4f, 0.4f
        };

        Rectangle frame;
        float scale;

        protected static Texture2D TextureSheet;
        protected static Texture2D NormalSheet;

        public LevelObject(World pWorld, Vector2 pPosition, float pRotation, int pFrameIndex, float pScale)
            : base(pWorld)
        {
            // An index outside 0 to 8 throws here, before any fixture is made.
            frame = Frames[pFrameIndex];

            // Pixels are divided by 32, so a 32x32 crate at scale 1 becomes a 1 x 1 box and a
            // 14x22 barrel becomes 0.4375 x 0.6875.
            FixtureFactory.CreateRectangle(
                frame.Width / 32.0f * pScale, frame.Height / 32.0f * pScale,
                densities[pFrameIndex],
                Vector2.Zero, Body);
            scale = pScale;
            Position = pPosition;
            Rotation = pRotation;
 
            Body.BodyType = BodyType.Dynamic;
            // The constructor adds only one fixture, so index 0 is the box.
            Body.FixtureList[0].Friction = 0.4f;
            Body.FixtureList[0].Restitution = 0.3f;
        }

        protected override void Draw(int pPass)
        {
            // Loaded on the first draw rather than in the constructor; both sheets are shared by
            // all level objects.
            if (TextureSheet == null)
            {
                TextureSheet = App.Content.Get<Texture2D>("textures\\levels\\levelobjects");
                NormalSheet = App.Content.Get<Texture2D>("textures\\levels\\normalmaps\\levelobjects_n");
            }
            base.Draw(pPass);
            switch (pPass)
            {
                // The shadow is drawn first so that the sprite drawn next covers it wherever the
                // two overlap.
                case (int) RenderLayerEnum.DIFFUSE:
                    //shadow
                    App.Renderer.DrawTexture(
                        TextureSheet,
                        Position + Renderer.SHADOW_OFFSET,
                        frame,
                        Color.Black * Renderer.SHADOW_INTENSITY,
                        Rotation,
                        scale * 2,
                        new Vector2(0.5f));

                    //diffuse
                    App.Renderer.DrawTexture(
                        TextureSheet,
                        Position,
                        frame,
                        Color.White,
                        Rotation,
                        scale * 2,
                        new Vector2(0.5f));
                    break;
                case (int) RenderLayerEnum.NORMAL:
                    // Same frame, rotation and doubled scale as the diffuse draw, so lighting
                    // lines up with the sprite.
                    App.Renderer.DrawNormal(
                        NormalSheet,
                        Position,
                        frame,
                        Color.White,
                        Rotation,
                        new Vector2(scale * 2),
                        new Vector2(0.5f), SpriteEffects.None);
                    break;
                default:
                    break;
            }
        }

    }
}
