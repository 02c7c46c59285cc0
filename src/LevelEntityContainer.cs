using Gamelib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Assypeli
{
    /// <summary>
    /// An entity placed in the level editor. Parameters keep the editor's slot layout: slot 0 is
    /// always the position in editor pixels. A light holds radius, intensity, falloff and colour in
    /// slots 1-4, a dynamic object holds rotation, frame index and scale in slots 1-3.
    /// </summary>
    public class LevelEntityContainer : GameObject
    {
        public LevelEntityType Type { get; private set; }
        public object[] Parameters { get; private set; }

        private LevelEntityContainer(LevelEntityType pType, object[] pParameters)
        {
            Type = pType;
            Parameters = pParameters;
            // Drawn above the editor's tiles (priority 1).
            Priority = 2;
        }

        public static LevelEntityContainer Create(LevelEntityType pType, object p0, object p1, object p2, object p3, object p4)
        {
            return new LevelEntityContainer(pType, new object[] { p0, p1, p2, p3, p4 });
        }

        public Vector2 GetPosition()
        {
            return (Vector2)Parameters[0];
        }

        protected override void Draw(int pPass)
        {
            if (pPass == (int)RenderLayerEnum.DIFFUSE)
            {
                switch (Type)
                {
                    case LevelEntityType.LightSource:
                        App.Renderer.DrawLight(new Renderer.PointLight((Vector2)Parameters[0], (float)Parameters[1], (float)Parameters[2], (int)Parameters[3], (Vector3)Parameters[4]));
                        break;

                    case LevelEntityType.Spawnpoint:
                        // A cross made of the hud's bar frame marks the spawn point.
                        Texture2D hud = App.Content.Get<Texture2D>("textures\\hud");
                        App.Renderer.DrawTexture(hud, (Vector2)Parameters[0], new Rectangle(3, 0, 4, 32), Color.Lime, 0f, 1f, new Vector2(.5f));
                        App.Renderer.DrawTexture(hud, (Vector2)Parameters[0], new Rectangle(3, 0, 4, 32), Color.Lime, MathHelper.PiOver2, 1f, new Vector2(.5f));
                        break;

                    case LevelEntityType.DynamicObject:
                        App.Renderer.DrawTexture(App.Content.Get<Texture2D>("textures\\levels\\levelobjects"), (Vector2)Parameters[0], LevelObject.Frames[(int)Parameters[2]], Color.White, (float)Parameters[1], (float)Parameters[3], new Vector2(.5f));
                        break;

                    default:
                        break;
                }
            }
            base.Draw(pPass);
        }
    }
}
