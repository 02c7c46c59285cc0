/*
 * Ties one local player to a camera viewport, a control scheme from GameSettings, a set of weapon
 * slots and a ragdoll character. Each Update drives the character from gamepad or keyboard input
 * and updates the current weapon and the camera. On death it drops the character and counts down
 * one second, then opens the character menu. Respawn, reached from the menu or from StartCampaign,
 * replaces the character at a random spawn point and fills the weapon slots from the menu's
 * selection. Weapon switching goes through ChangeWeapon, which a flag reset in LateUpdate limits
 * to one switch per frame.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Gamelib;
using Microsoft.Xna.Framework.Graphics;

namespace Assypeli
{
    public class Player : GameObject
    {

        #region Controls
        /// <summary>
        /// The count and the column indices into each player's row of
        /// GameSettings.KeyboardControls.
        /// </summary>
        public const int NUM_CONTROLBUTTONS = 7;

        public const int KEYS_THROTTLE = 0;
        public const int KEYS_LEANLEFT = 1;
        public const int KEYS_LEANRIGHT = 2;
        public const int KEYS_WEAPNEXT = 3;
        public const int KEYS_WEAPPREV = 4;
        public const int KEYS_WEAPFIRE = 5;
        public const int KEYS_DROPWEAPON = 6;
        #endregion

        /// <summary>
        /// Filenames of character textures
        /// </summary>
        public static string[] CharacterNames = new string[]{ 
            /*0*/"Chief", "Clarke", "Combine", "Dredd", "Fenix", "Gordon", "Grey", "Helmut", "Hunter", "Legion", "Marine", "Spock", "T800", "Trooper", "Wesley" };

        /// <summary>
        /// The plain integer form of Index, used for settings lookups and to offset HUD and spawn
        /// positions.
        /// </summary>
        private int index;
        public string CharacterTextureName = CharacterNames[1];
        public PlayerIndex Index { get; private set; }
        public int Kills { get; set; }
        public int Deaths { get; set; }
        public float RespawnTimer { get; set; }
        private ControlMethod Controlmethod { get; set; }

        public Ragdoll Character { get; set; }
        private MultiplayerCharacterMenu characterCustomizationMenu;

        /// <summary>
        /// A slot holds null once its weapon has been removed. currentWeapon stays -1 until the
        /// first successful ChangeWeapon.
        /// </summary>
        private WeaponData[] WeaponSlots;
        private int currentWeapon;
        /// <summary>
        /// ChangeWeapon sets this false and LateUpdate sets it back to true, so at most one weapon
        /// change happens per frame.
        /// </summary>
        private bool itsOkToChangeWeapon;

        public bool GameStarted { get; set; }

        public Camera Camera { get; set; }
        public float CameraTargetZoom { get; set; }

        public Player(int pIndex)
        {
            Index = (PlayerIndex)pIndex;

            index = pIndex;
            Controlmethod = GameSettings.PlayerControlMethod[pIndex];
            // Each player gets a 320-pixel-wide half, so player 1's viewport starts at x = 320.
            Camera = new Camera(1f, new Rectangle(320 * pIndex, 0, 320, 400), 1f, 2f);
            Camera.Type = CameraType.FillScreen;
            Camera.AddToScene(Main.SCENE_GAME);
            Camera.Transform.Position = new Vector3(0f, 0f, 1f);

            characterCustomizationMenu = new MultiplayerCharacterMenu(this);
            characterCustomizationMenu.AddToScene(Main.SCENE_GAME);

        }

        /// <summary>
        /// Character must be set first, because ChangeWeapon reads Character.CanShoot. Starting
        /// from -1 makes ChangeWeapon(1) pick the first non-null slot: -1 is clamped to the last
        /// slot, one step forward wraps to 0, and the loop skips any null slots. If the character
        /// cannot shoot at that moment, currentWeapon stays -1.
        /// </summary>
        public void SetWeapons(params short[] pWeapons)
        {
            WeaponSlots = new WeaponData[pWeapons.Length];

            for (int i = 0; i < pWeapons.Length; i++)
            {
                WeaponSlots[i] = new WeaponData(pWeapons[i]);
            }

            currentWeapon = -1;

            itsOkToChangeWeapon = true;
            ChangeWeapon(1);
        }

        /// <summary>
        /// Switches the weapon to another one. 1 for next weapon, -1 for previous weapon
        /// </summary>
        private void ChangeWeapon(int pNext)
        {
            if (Character.CanShoot && itsOkToChangeWeapon)
            {
                itsOkToChangeWeapon = false;
                // Worked: with 3 slots, currentWeapon 2 and pNext 1, selection goes to 3 and wraps
                // to 0, and if slot 0 is null it moves on to 1. The loop ends on the first
                // non-null slot, or when it comes back round to the starting slot, in which case
                // nothing changes.
                int selection = currentWeapon;
                int oldIndex = currentWeapon;
                selection = selection < 0 ? WeaponSlots.Length - 1 : selection > WeaponSlots.Length - 1 ? 0 : selection;
                do
                {
                    selection += pNext;
                    selection = selection < 0 ? WeaponSlots.Length - 1 : selection > WeaponSlots.Length - 1 ? 0 : selection;
                } while (oldIndex != selection && WeaponSlots[selection] == null);

                if (oldIndex != selection)
                {
                    currentWeapon = selection;
                    Character.SwitchWeapon(WeaponSlots[selection].Index);
                }
            }

        }

        /// <summary>
        /// Takes the current weapon out of its slot and returns it with shooting cleared.
        /// currentWeapon still points at the now-empty slot, which Update and DrawHud skip.
        /// </summary>
        public WeaponData DisableCurrentWeapon()
        {
            WeaponData returnable = WeaponSlots[currentWeapon];
            returnable.isShooting = false;
            WeaponSlots[currentWeapon] = null;
            return returnable;
        }

        public WeaponData GetCurrentWeapon()
        {
            return WeaponSlots[currentWeapon];
        }

        public bool HasEmptyWeaponSlots()
        {
            for (int i = 0; i < WeaponSlots.Length; i++)
            {
                if (WeaponSlots[i] == null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Puts the weapon's data into the first empty slot and switches to it only when the
        /// current slot is empty. With no empty slot it does nothing.
        /// </summary>
        public void CollectWeapon(Weapon pWeapon)
        {
            for (int i = 0; i < WeaponSlots.Length; i++)
            {
                if (WeaponSlots[i] == null)
                {
                    bool switchWep = WeaponSlots[currentWeapon] == null;
                    WeaponSlots[i] = pWeapon.weaponParams;
                    if (switchWep)
                    {
                        currentWeapon = i;
                        Character.SwitchWeapon(WeaponSlots[i].Index);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Called once per Update. Each call moves the camera a quarter of the way toward limb 3's
        /// position scaled by 64, and moves the zoom an eighth of the way toward CameraTargetZoom.
        /// For example, going from X 0 toward 100, successive calls give 25, 43.75 and 57.8.
        /// </summary>
        public void UpdateCamera() 
        {
            Vector2 target = Vector2.Lerp(new Vector2(Camera.Transform.Position.X, Camera.Transform.Position.Y), Character.Limbs[3].Position * 32 * 2, 0.25f); ;
            Camera.Transform.Position = new Vector3(target, MathHelper.Lerp(Camera.Transform.Position.Z, CameraTargetZoom, 0.125f));
        }

        protected override void DrawHud()
        {
            base.DrawHud();

            if (GameStarted)
            {
                if (Character != null)
                {
                    // Each bar is 8 pixels tall, starts 10 pixels into a 640-pixel column per
                    // player and is 620 pixels wide at full value, so health 0.5 gives 310. The
                    // health, jetpack fuel and clip bars stack at y 20, 28 and 36.
                    Rectangle destination = new Rectangle(640 * index + 10, 20, (int)(620 * Character.Health), 8);
                    Texture2D texture = App.Content.Get<Texture2D>("textures\\hud");

                    App.Renderer.DrawTexture(texture, destination, new Rectangle(3, 0, 4, 32), Color.Lime);

                    destination = new Rectangle(640 * index + 10, 28, (int)(620 * Character.JetpackGasoline), 8);
                    // When the jetpack cannot be used, the red colour is multiplied by |sin(UpTime
                    // × 10)|, so the bar pulses.
                    App.Renderer.DrawTexture(texture, destination, new Rectangle(3, 0, 4, 32), Color.Red * (Character.CanUseJetPack ? 1f : Math.Abs((float)Math.Sin(App.UpTime * 10))));

                }

                if (currentWeapon != -1)
                {
                    if (WeaponSlots[currentWeapon] != null)
                    {
                        Rectangle destination = new Rectangle(640 * index + 10, 36, (int)(620 * WeaponSlots[currentWeapon].NormalizedClipState), 8);
                        Texture2D texture = App.Content.Get<Texture2D>("textures\\hud");

                        // While reloading, this bar refills as NormalizedClipState climbs back
                        // toward 1.
                        App.Renderer.DrawTexture(texture, destination, new Rectangle(4, 0, 4, 32), Color.Blue);
                    }
                }

                App.Renderer.DrawString(App.Content.Get<SpriteFont>("fonts\\charactermenu"), string.Format("kills: {0}\ndeaths: {1}", Kills, Deaths), new Vector2(index * 640 + 20, 70f), Color.White, 0.5f);

            }
        }

        public override void Update(float dt)
        {
            // Escape switches straight from the game scene to the menu scene.
            if (App.Input.KeyHit(Keys.Escape))
            {
                App.SceneManager.DeactivateScene(Main.SCENE_GAME);
                App.SceneManager.ActivateScene(Main.SCENE_MENU);
                App.Input.Flush();
            }



            if (Character != null)
            {
                if (WeaponSlots[currentWeapon] != null)
                {
                    WeaponSlots[currentWeapon].Update(dt);
                }

                UpdateCamera();

                // On death the character is unlinked and RespawnTimer is set to -1 as a marker.
                // Returning here skips input handling and base.Update for this frame.
                if (Character.Health <= 0)
                {
                    Character.Player = null;
                    Character = null;
                    RespawnTimer = -1;
                    return;
                }
                int weapControl = 0;

                #region Player input
                switch (Controlmethod)
                {
                    case ControlMethod.Gamepad:
                        
                        // Either stick past ±0.15 on X causes a lean, so both leans can fire in
                        // one frame if the sticks point opposite ways.
                        if (App.Input.RightStick(Index).X < -0.15f || App.Input.LeftStick(Index).X < -0.15f) Character.Lean(-1);
                        if (App.Input.RightStick(Index).X > 0.15f || App.Input.LeftStick(Index).X > 0.15f) Character.Lean(1);
                        
                        if (App.Input.LeftTrigger(Index) > 0.1f) Character.Throttle();
                        if (App.Input.RightTrigger(Index) > 0.15f) Character.Shoot(WeaponSlots[currentWeapon]);
                        
                        // LeftShoulder steps forward and RightShoulder steps back. The change is
                        // applied after the switch block.
                        if (App.Input.ButtonHit(Buttons.LeftShoulder, Index)) weapControl = 1;
                        if (App.Input.ButtonHit(Buttons.RightShoulder, Index)) weapControl = -1;
                        if (App.Input.ButtonHit(Buttons.Y, Index)) Character.DropGun();
                        break;

                    case ControlMethod.Keyboard:
                        
                        // Holding throttle both starts the jetpack and throttles, and letting go
                        // ends the jetpack.
                        if (App.Input.KeyDown(GameSettings.KeyboardControls[index, KEYS_THROTTLE])) { Character.BeginJetPack(); Character.Throttle(); }
                        else Character.EndJetPack();
                        if (App.Input.KeyDown(GameSettings.KeyboardControls[index, KEYS_LEANLEFT])) Character.Lean(-1);
                        if (App.Input.KeyDown(GameSettings.KeyboardControls[index, KEYS_LEANRIGHT])) Character.Lean(1);
                        if (App.Input.KeyDown(GameSettings.KeyboardControls[index, KEYS_WEAPFIRE]))
                        {

                            if (WeaponSlots[currentWeapon] != null)
                            {
                                Character.Shoot(WeaponSlots[currentWeapon]);
                                // isShooting follows the fire key only while not reloading, and it
                                // is cleared whenever the key is up.
                                if (!WeaponSlots[currentWeapon].isReloading)
                                    WeaponSlots[currentWeapon].isShooting = true;
                                else
                                    WeaponSlots[currentWeapon].isShooting = false;
                            }
                        }
                        else if (WeaponSlots[currentWeapon] != null)
                            WeaponSlots[currentWeapon].isShooting = false;
                        if (App.Input.KeyDown(GameSettings.KeyboardControls[index, KEYS_DROPWEAPON])) Character.DropGun();
                        // Next and previous act on key release. If both are released in the same
                        // frame, previous wins because it is assigned last.
                        if (App.Input.KeyReleased(GameSettings.KeyboardControls[index, KEYS_WEAPNEXT])) weapControl = 1;
                        if (App.Input.KeyReleased(GameSettings.KeyboardControls[index, KEYS_WEAPPREV])) weapControl = -1;
                        break;
                    default:
                        break;
                }
                #endregion

                if (weapControl != 0)
                    ChangeWeapon(weapControl);
            }
            else
            {
                // A value of -1 means the character died last frame, so a one-second countdown
                // starts. The countdown can step below zero, for example 0.01 - 0.016 = -0.006,
                // and is clamped to 0 on the next frame, which then opens the character menu. A
                // timer at 0 with no character opens the menu at once.
                if (RespawnTimer == -1) RespawnTimer = 1f;
                else RespawnTimer = RespawnTimer > 0f ? RespawnTimer -= dt : 0f;
                if (RespawnTimer == 0f)
                {
                    ShowCharacterMenu();
                }
            }
            base.Update(dt);
        }

        protected override void LateUpdate(float dt)
        {
            
            // Runs after the frame's Update and allows weapon switching again, so ChangeWeapon
            // acts at most once per frame.
            itsOkToChangeWeapon = true;
            
            base.LateUpdate(dt);
        }

        /// <summary>
        /// CreateCharacter must come first, because Respawn deletes the existing Character before
        /// making a new one.
        /// </summary>
        public void StartCampaign()
        {
            CharacterTextureName = CharacterNames[1];
            CreateCharacter();
            Respawn();
        }

        /// <summary>
        /// Builds a placeholder character while the menu is open, which Respawn later deletes.
        /// Setting GameStarted to false hides the HUD bars.
        /// </summary>
        public void ShowCharacterMenu()
        {
            GameStarted = false;
            CreateCharacter();
            Enabled = false;
            characterCustomizationMenu.Show();
        }


        public void CreateCharacter()
        {
            Controlmethod = GameSettings.PlayerControlMethod[index];
            Level level = Level.GetPointer();
            // Placeholders sit at fixed coordinates 1000 units apart per player, so player 1 goes
            // to (-3000, -4000). The draw priority is 2 here and 1 in Respawn.
            Character = new Ragdoll(level, new Vector2(-4000 + index * 1000, -4000), this, CharacterTextureName);
            Character.AddToScene(Main.SCENE_GAME);
            Character.Priority = 2;
            Character.TextureName = CharacterTextureName;
            CameraTargetZoom = 1f;
        }

        /// <summary>
        /// Character must be non-null here because it is deleted. SetWeapons runs only after the
        /// new Character exists, because ChangeWeapon reads it.
        /// </summary>
        public void Respawn()
        {
            Enabled = true;
            characterCustomizationMenu.Visible = false;
            characterCustomizationMenu.Enabled = false;
            CameraTargetZoom = 1f;
            Level level = Level.GetPointer();
            Character.Delete();
            Character = new Ragdoll(level, level.GetRandomSpawnPoint(), this, CharacterTextureName);
            Character.AddToScene(Main.SCENE_GAME);
            Character.Priority = 1;
            Character.TextureName = CharacterTextureName;
            SetWeapons(characterCustomizationMenu.GetSelectedWeapons());
            GameStarted = true;
        }
    }
}
