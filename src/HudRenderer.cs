/*
 * Declares a sprite batch and a screen size field, and its empty constructor assigns neither.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics;


namespace Assypeli
{
    public class HudRenderer
    {
        SpriteBatch spriteBatch;
        Vector2 screenSize;


        public HudRenderer()
        {
        }
    }
}
