/*
 * Drives one player's pre-game menu for picking a character and four weapon slots, drawn in that
 * player's half of the screen. Show fills six lines (character, four weapons, PLAY) from the
 * player's current character and selectedWeapons, and puts the cursor on PLAY. Update moves the
 * cursor with wrap-around, cycles the highlighted value with left and right, and calls Hide, which
 * respawns the player, when select is pressed on PLAY. Changing the character rebuilds the
 * player's character at once, while weapon choices stay in selectedWeapons for GetSelectedWeapons
 * to hand out.
 */
using System;
using System.Linq;
using Gamelib;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Assypeli
{
    class MultiplayerCharacterMenu : GameObject
    {
        /// <summary>
        /// Holds one empty line until Show builds the real six-entry list.
        /// </summary>
        private string[] menuLines = { "" };
        /// <summary>
        /// Indexed by menu line, so entries 1 to 4 are the weapon slots and entry 0 is never
        /// changed by the menu.
        /// </summary>
        private short[] selectedWeapons;
        private int selection;
        Player playerContext;
        int selectedCharIndex;
        int characterMaxValue;
        SpriteFont font;

        public MultiplayerCharacterMenu(Player pContext)
        {
            playerContext = pContext;
            font = App.Content.Get<SpriteFont>("fonts\\charactermenu");
            Priority = 10;
            // Hidden and not updated until Show is called.
            Visible = false;
            Enabled = false;
            selectedWeapons = new short[] { 0, 1, 2, 3, 4 };
        }

        /// <summary>
        /// Call this to show the menu.
        /// </summary>
        public void Show()
        {
            Visible = true;
            Enabled = true;

            //set menu options
            menuLines = new string[6];
            menuLines[0] = playerContext.CharacterTextureName;
            menuLines[5] = "PLAY!";

            // Slots 1 to 4 take their text from selectedWeapons, so a later Show keeps earlier
            // weapon choices.
            for (int i = 1; i < 5; i++)
            {
                menuLines[i] = Weapon.WeaponNames[selectedWeapons[i]];
            }

            //selection = last item (play)
            selection = menuLines.Length - 1;

            // IndexOf returns -1 if the current name is not in CharacterNames; pressing right then
            // gives 0, and pressing left wraps to the last character.
            selectedCharIndex = Player.CharacterNames.ToList().IndexOf(playerContext.CharacterTextureName);
            characterMaxValue = Player.CharacterNames.Length - 1;
            
        }

        /// <summary>
        /// Call this to hide the menu. Internally reset the player at the end.
        /// </summary>
        public void Hide()
        {
            Visible = false;
            Enabled = false;
            // Every Hide respawns the player, including the call Update makes on PLAY.
            playerContext.Respawn();
        }

        public short[] GetSelectedWeapons()
        {
            // Returns the live array, not a copy, so later menu changes show up through the
            // caller's reference.
            return selectedWeapons;
        }

        public override void Update(float dt)
        {
            //back to main menu if escape or Back pressed
            if (App.Input.KeyHit(Keys.Escape) ||
                App.Input.ButtonHit(Buttons.Back, playerContext.Index))
            {
                // Switches from the game scene to the main menu; the rest of this Update still
                // runs afterwards.
                App.SceneManager.DeactivateScene(Main.SCENE_GAME);
                App.SceneManager.ActivateScene(Main.SCENE_MENU);
                App.Input.Flush();
            }

            //ensure camera is at the correct pos
            playerContext.UpdateCamera();

            //figure out the keymap of active player
            Keys up = GameSettings.KeyboardControls[(int)playerContext.Index,
                (int)GameSettings.KeyBindMap.MENU_UP];
            // Bindings come from a table indexed by player index and action, so each player
            // navigates with their own keys.
            Keys down = GameSettings.KeyboardControls[(int)playerContext.Index,
                (int)GameSettings.KeyBindMap.MENU_DOWN];
            Keys left = GameSettings.KeyboardControls[(int)playerContext.Index,
                (int)GameSettings.KeyBindMap.MENU_LEFT];
            Keys right = GameSettings.KeyboardControls[(int)playerContext.Index,
                (int)GameSettings.KeyBindMap.MENU_RIGHT];
            Keys select = GameSettings.KeyboardControls[(int)playerContext.Index,
                (int)GameSettings.KeyBindMap.MENU_SELECT];

            //handle up/down
            //with keyboard or controller
            if (App.Input.KeyHit(down) || App.Input.DPadDownHit(playerContext.Index))
            {
                // Wraps: down from PLAY (5) goes to the character line (0), and up from 0 goes to
                // 5.
                selection = (selection < menuLines.Length - 1) ? selection + 1 : 0;
            }

            if (App.Input.KeyHit(up) || App.Input.DPadUpHit(playerContext.Index))
            {
                selection = (selection > 0) ? selection - 1 : menuLines.Length - 1;
            }



            //handle selections: left right to select, may change character class or weapon
            int selectionOffset = (App.Input.KeyHit(left) || App.Input.DPadLeftHit(playerContext.Index)) ?
                -1 :
                (App.Input.KeyHit(right) || App.Input.DPadRightHit(playerContext.Index)) ? 1 : 0;

            // Left is checked first, so if left and right are both hit in one frame the offset is
            // -1.
            if (selectionOffset != 0)
            {
                switch (selection)
                {
                    case 0:
                        // Example with four characters (max 3): 3 + 1 = 4 wraps to 0, and 0 - 1 =
                        // -1 wraps to 3.
                        selectedCharIndex += selectionOffset;
                        selectedCharIndex = 
                            (selectedCharIndex < 0) ? characterMaxValue :
                            (selectedCharIndex > characterMaxValue) ? 0 : selectedCharIndex;
                        menuLines[0] = Player.CharacterNames[selectedCharIndex];
                        playerContext.CharacterTextureName = menuLines[0];
                        // The old character is deleted and a new one is built from the updated
                        // texture name, so the change is visible while the menu is open.
                        playerContext.Character.Delete();
                        playerContext.CreateCharacter();
                        break;
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                        // Example with N weapon names: a slot value of 0 plus -1 gives -1, which
                        // wraps to N - 1; N - 1 plus 1 gives N, which wraps to 0.
                        selectedWeapons[selection] += (short) selectionOffset;
                        selectedWeapons[selection] = 
                            (selectedWeapons[selection] >= 0) ? 
                            ((selectedWeapons[selection] <= Weapon.WeaponNames.Length - 1) ?
                            selectedWeapons[selection] :
                            (short)0) :
                            (short)(Weapon.WeaponNames.Length - 1);
                        menuLines[selection] = Weapon.WeaponNames[selectedWeapons[selection]];
                        break;
                    default:
                        break;
                }
            }
            
            //if hit : if selection == last item then hide
            if(App.Input.KeyHit(select) || App.Input.ButtonReleased(Buttons.A, playerContext.Index))
            {
                // Only the PLAY line reacts to select; the keyboard acts when the key is hit, the
                // gamepad when A is released.
                if (selection == menuLines.Length - 1)
                {
                    Hide();
                }
            }

            base.Update(dt);
        }

        protected override void Draw(int pPass)
        {
            // Adds a white point light at offset (0, -40) from the character in render pass 1.
            if (pPass == 1)
            {
                App.Renderer.DrawLight(new Renderer.PointLight(playerContext.Character.Position + new Vector2(0, -40), 40, 2, 4, Color.White.ToVector3()));
            }
        }
        
        protected override void DrawHud()
        {
            string text = "";
            // Keyboard users see their bound key names filled into placeholders {0} to {4}; other
            // control methods get fixed DPad and A text.
            if (GameSettings.PlayerControlMethod[(int) playerContext.Index] == ControlMethod.Keyboard)
            {
                //draw text
                text = "Select character and weapons\n\n" +
                                "{0}/{1} : Selection\n" +
                                "{2}/{3}: Change seleected item\n" +
                                "Select 'play' and hit {4} to play!";

                object[] objs = new object[5];
                objs[0] = Gamelib.Converter.KeyName(
                    GameSettings.KeyboardControls[(int)playerContext.Index,
                    (int)GameSettings.KeyBindMap.MENU_UP]);
                objs[1] = Gamelib.Converter.KeyName(
                    GameSettings.KeyboardControls[(int)playerContext.Index,
                    (int)GameSettings.KeyBindMap.MENU_DOWN]);
                objs[2] = Gamelib.Converter.KeyName(
                    GameSettings.KeyboardControls[(int)playerContext.Index,
                    (int)GameSettings.KeyBindMap.MENU_LEFT]);
                objs[3] = Gamelib.Converter.KeyName(
                    GameSettings.KeyboardControls[(int)playerContext.Index,
                    (int)GameSettings.KeyBindMap.MENU_RIGHT]);
                objs[4] = Gamelib.Converter.KeyName(
                    GameSettings.KeyboardControls[(int)playerContext.Index,
                    (int )GameSettings.KeyBindMap.MENU_SELECT]);
                text = String.Format(text, objs);
            }
            else
            {
                text = "Select character and weapons\n\n" +
                "Use DPad to change values\n" +
                "Select 'play' and hit A to play!";
            }

            // Four copies, offset by RadToV2 at quarter-turn angles, are drawn in translucent
            // white under the red text to outline it.
            for (int i = 0; i < 4; i++)
            {
                Vector2 offset = Calculator.RadToV2(i * Calculator.TWOPI / 4);
                App.Renderer.DrawString(font, text,
                    offset + new Vector2(
                        320 + App.Screen.Device.Viewport.Width * 0.5f * (int)playerContext.Index,
                        100),
                        Color.White * 0.75f, 0.5f, new Vector2(0.5f));
            }
            // The x position 320 + half the viewport width × player index puts each player's menu
            // in its own half; with a 1280-wide viewport, player index 1 is drawn at x 960.
            App.Renderer.DrawString(font, text, 
                new Vector2(320 + App.Screen.Device.Viewport.Width * 0.5f * (int)playerContext.Index, 100),
                Color.Red, 0.5f, new Vector2(0.5f));


            for (int i = 0; i < menuLines.Length; i++)
            {
                // The < > markers go only on a selected character or weapon line, never on PLAY (i
                // = 5).
                string menuLineWithText = (i < 5 && i == selection) ? "< " + menuLines[i] + " >" : menuLines[i];


                for (int j = 0; j < 4; j++)
                {
                    Vector2 offset = Calculator.RadToV2(j * Calculator.TWOPI / 4);
                    App.Renderer.DrawString(font, menuLineWithText,
                        offset + new Vector2(320 + App.Screen.Device.Viewport.Width * 0.5f * (int)playerContext.Index,
                            200 + i * 30),
                            ((selection == i) ? Color.White * 0.75f : Color.White * 0.25f), 1f, new Vector2(0.5f));
                }

                // Lines sit 30 apart from y = 200, with the selected line in red and the others in
                // dark red.
                App.Renderer.DrawString(font, menuLineWithText,
                    new Vector2(320 + App.Screen.Device.Viewport.Width * 0.5f * (int)playerContext.Index,
                        200 + i * 30),
                        (selection == i) ? Color.Red : Color.DarkRed, 1f, new Vector2(0.5f));

            }
        }
    }
}
