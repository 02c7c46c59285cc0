/*
 * Lets the level editor pick a tile from a texture. BeginPick shows the texture and hides and
 * disables the parent editor. While picking, a mouse click inside the top-left 512×512 area is
 * turned into an index, and EndPick restores the parent and passes it that index.
 */
using Gamelib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Assypeli;

namespace Assypeli.Editor
{
    class TexturePicker : GameObject
    {
        private bool isPicking;
        private Texture2D pickTexture;
        public int LastPickedIndex;
        private GameObject parentObject;

        public TexturePicker(GameObject pParent)
        {
            parentObject = pParent;
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            if (isPicking)
            {
                Vector2 mousePos = App.Input.MousePos();
                // Clicks outside the 512×512 area are ignored and picking continues.
                if (mousePos.X < 512 && mousePos.Y < 512)
                {
                    if (App.Input.MouseHit(0))
                    {
                        // The index comes from Calculator.PosToIndex and is handed to the editor
                        // as selectedTileIndex in EndPick.
                        LastPickedIndex = Calculator.PosToIndex(mousePos, 16, 32);
                        EndPick();
                    }
                }

            }
        }

        public void BeginPick(Texture2D pTexture)
        {
            isPicking = true;
            Visible = true;
            Enabled = true;
            pickTexture = pTexture;
            parentObject.Enabled = false;
            parentObject.Visible = false;
        }

        public void EndPick()
        {
            isPicking = false;
            Visible = false;
            Enabled = false;
            parentObject.Enabled = true;
            parentObject.Visible = true;
            ((LevelEditor)parentObject).freezeTimer = 0.25f;
            ((LevelEditor)parentObject).selectedTileIndex = LastPickedIndex;
        }

        protected override void DrawHud()
        {
            if (pickTexture != null)
            {
                // Draws the texture's top-left 512×512 region at the screen origin, matching the
                // area that accepts clicks.
                App.Renderer.DrawTexture(pickTexture, new Rectangle(0, 0, 512, 512), new Rectangle(0, 0, 512, 512), Color.White);
            }
            base.DrawHud();
        }
    }
}
