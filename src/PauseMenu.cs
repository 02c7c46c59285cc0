/*
 * A two-entry pause menu for the game scene that starts hidden and disabled. Show freezes the
 * level and reveals the menu, and Hide does the reverse. Space acts on the highlighted entry:
 * entry 0 resumes play and entry 1 switches from the game scene to the menu scene. Input is
 * flushed on each of these transitions.
 */
using Gamelib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Assypeli
{
    public class PauseMenu : Menu
    {

        public PauseMenu()
            : base(Main.SCENE_GAME, new string[] { "Continue", "Main menu" })
        {
            Visible = false;
            Enabled = false;
        }

        public void Show()
        {
            Level.GetPointer().Enabled = false;
            Visible = true;
            Enabled = true;
            App.Input.Flush();
        }

        public void Hide()
        {
            Level.GetPointer().Enabled = true;
            App.Input.Flush();
            Visible = false;
            Enabled = false;
        }

        protected override void UpdateKeyHits()
        {
            base.UpdateKeyHits();

            if (App.Input.KeyHit(Keys.Space))
            {
                switch (selection)
                {
                    case 0: Hide(); break;
                    case 1: gotomenu(); break;
                }
            }
        }

        private void gotomenu()
        {
            App.Input.Flush();
            App.SceneManager.DeactivateScene(Main.SCENE_GAME);
            App.SceneManager.ActivateScene(Main.SCENE_MENU);
        }
    }
}
