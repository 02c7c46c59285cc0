/*
 * Provides the in-editor menu for naming, creating, opening and saving levels, or leaving the
 * editor. Each frame Menu.Update moves the selection and then calls the UpdateKeyHits override
 * here. That override rewrites the entry labels, applies left/right changes for the selected
 * entry, and runs the selected action on Space or Enter release against the LevelEditor passed to
 * the constructor. Most actions end in toContext, which hands control back to the editor and hides
 * this menu. Exit switches scenes instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gamelib;
using Microsoft.Xna.Framework.Input;

namespace Assypeli.Editor
{
    class EditorMenu : Menu
    {
        /// <summary>
        /// Holds the typed name without the cursor mark; entry 0 only shows it with a trailing
        /// underscore while selected.
        /// </summary>
        public string LevelName;
        /// <summary>
        /// Index into Main.Levels of the level offered by the Open entry; it wraps at both ends
        /// when changed with left/right.
        /// </summary>
        public int openLevelName = 0;
        /// <summary>
        /// Size passed to ClearLevel for a new level, kept within 8 to 64 by UpdateKeyHits.
        /// </summary>
        private int LevelSize;
        private LevelEditor context;

        public EditorMenu(LevelEditor pContext) : base(Main.SCENE_EDITOR, "newlevel", "New", "Open", "Save", "Exit")
        {
            subtitles = new string[5] {
                "Type a name for your level. This will be used when saving the level.", 
                "Create a new level. Left and right to set size. Use shift to adjust just one step at once",
                "Open selected level for editing. Left and right to select level.", 
                "Save level. Existing file of same name will be overwritten!", 
                "Back to main menu."
            };
            context = pContext;
            // entries[0] still holds "newlevel" from the base constructor here, so that becomes
            // the default level name.
            LevelName = entries[0];
            LevelSize = 32;
        }

        protected override void UpdateKeyHits()
        {
            // Resetting the label every frame removes the underscore cursor as soon as the
            // selection leaves entry 0.
            entries[0] = LevelName;
            int change;
            switch (selection)
            {
                case 0:
                    // The label is built before ReadKeyBoard runs, so a character typed this frame
                    // appears in the label one frame later.
                    entries[0] = LevelName + "_";
                    ReadKeyBoard(ref LevelName);
                    break;
                case 1:
                    change = 0;
                    // With shift held, KeyHit gives one step per press; without it, KeyDown steps
                    // once per frame while held, so holding Right for 10 frames from 32 gives 42.
                    if (App.Input.KeyDown(Keys.RightShift) || App.Input.KeyDown(Keys.LeftShift))
                    {
                        change = App.Input.KeyHit(Keys.Left) ? -1 : App.Input.KeyHit(Keys.Right) ? 1 : 0;
                    }
                    else
                    {
                        change = App.Input.KeyDown(Keys.Left) ? -1 : App.Input.KeyDown(Keys.Right) ? 1 : 0;
                    }
                    LevelSize += change;
                    // Clamps to 8..64, e.g. 7 becomes 8 and 65 becomes 64.
                    LevelSize = LevelSize < 8 ? 8 : LevelSize > 64 ? 64 : LevelSize;
                    break;

            }
            if (selection == 1)
            {
                entries[1] = "New level < " + LevelSize + " > tiles";
            }
            else
            {
                entries[1] = "New level " + LevelSize + " tiles";
            }

            // Main.Levels is only indexed when it has entries; with none, the Open entry shows a
            // placeholder and its action does nothing.
            if (Main.Levels.Count > 0)
            {
                if (selection == 2)
                {
                    entries[2] = "Open < " + Main.Levels[openLevelName] + " >";
                    if (App.Input.KeyHit(Keys.Left))
                    {
                        App.AudioPlayer.PlaySound(SwitchSound);
                        // Wraps around: Left at index 0 jumps to the last level, Right at the last
                        // level goes back to 0.
                        openLevelName = openLevelName > 0 ? openLevelName - 1 : Main.Levels.Count - 1;
                    }
                    if (App.Input.KeyHit(Keys.Right))
                    {
                        App.AudioPlayer.PlaySound(SwitchSound);
                        openLevelName = openLevelName < Main.Levels.Count - 1 ? openLevelName + 1 : 0;
                    }
                }
                else
                {
                    entries[2] = "Open " + Main.Levels[openLevelName];
                }
            }
            else
            {
                entries[2] = "-no levels found-";
            }
            
            // Actions fire on key release, not on press.
            if (App.Input.KeyReleased(Keys.Space) || App.Input.KeyReleased(Keys.Enter))
            {
                switch (selection)
                {
                    case 0:
                        break;
                    case 1:
                        context.ClearLevel(LevelSize);
                        toContext();
                        break;
                    case 2:
                        if (Main.Levels.Count > 0)
                        {
                            // Copying the opened level's name into LevelName makes a later Save
                            // write back under the same name.
                            LevelName = Main.Levels[openLevelName];
                            context.ReadFile(Main.Levels[openLevelName]);
                            toContext();
                        }
                        break;
                    case 3:
                        context.WriteFile(LevelName);
                        // The level list is rebuilt after saving so a newly saved name appears in
                        // the Open entry.
                        Main.PopulateLevelList();
                        toContext();
                        break;
                    case 4:
                        Main.PopulateLevelList();
                        App.SceneManager.ActivateScene(Main.SCENE_MENU);
                        App.SceneManager.DeactivateScene(Main.SCENE_EDITOR);
                        Main.SetMouseVisibility(false);
                        // Returning here skips the Escape check below once the editor scene has
                        // been switched off.
                        return;
                }
            }
            // Escape closes the menu and returns to the editor without any action.
            if (App.Input.KeyHit(Keys.Escape))
            {
                toContext();
            }
        }

        /// <summary>
        /// Hands control back to the editor: input is flushed, the editor is enabled, and this menu
        /// is hidden and disabled.
        /// </summary>
        private void toContext()
        {
            App.Input.Flush();
            context.Enabled = true;
            Visible = false;
            Enabled = false;
        }

        /// <summary>
        /// Appends keys pressed this frame but not in the previous frame's set, so a held key types
        /// only once. Letters and top-row digits are added, Back removes the last character, and
        /// every other key is ignored.
        /// </summary>
        private void ReadKeyBoard(ref string data)
        {
            Keys[] keys = App.Input.GetPressedKeys();
            Keys[] oldkeys = App.Input.GetOldPressedKeys();
            for (int i = 0; i < keys.Length; i++)
            {
                if (!oldkeys.Contains(keys[i]))
                {
                    switch (keys[i])
                    {
                        case Keys.A:
                        case Keys.B:
                        case Keys.C:
                        case Keys.D:
                        case Keys.E:
                        case Keys.F:
                        case Keys.G:
                        case Keys.H:
                        case Keys.I:
                        case Keys.J:
                        case Keys.K:
                        case Keys.L:
                        case Keys.M:
                        case Keys.N:
                        case Keys.O:
                        case Keys.P:
                        case Keys.Q:
                        case Keys.R:
                        case Keys.S:
                        case Keys.T:
                        case Keys.U:
                        case Keys.V:
                        case Keys.W:
                        case Keys.X:
                        case Keys.Y:
                        case Keys.Z:
                            // Keys.A.ToString() is "A", so names are always stored in lower case.
                            data += keys[i].ToString().ToLower();
                            break;
                        case Keys.D0:
                        case Keys.D1:
                        case Keys.D2:
                        case Keys.D3:
                        case Keys.D4:
                        case Keys.D5:
                        case Keys.D6:
                        case Keys.D7:
                        case Keys.D8:
                        case Keys.D9:
                            // Digit keys are named like "D7", so dropping the first character
                            // leaves "7".
                            data += keys[i].ToString().ToLower().Substring(1);
                            break;
                        case Keys.Back:
                            // Back on an empty name leaves it unchanged.
                            if (data.Length > 0)
                            {
                                List<char> datalist = data.ToList();
                                datalist.RemoveAt(datalist.Count - 1);
                                data = new string(datalist.ToArray());
                            }
                            break;
                        default:
                            break;
                    }

                }
            }
        }
    }
}
