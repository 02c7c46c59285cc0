/*
 * Runs a tile-based level editor. Each frame, Update reads keyboard and mouse input and maps the
 * cursor into world space. Depending on the current mode, it paints two tile layers, places or
 * removes decals, or places, picks and removes entities. Brush settings live in fields: tile index
 * and rotation, decal frame and transform, entity type and its five parameter slots. Update edits
 * them, and Draw and DrawHud read them for the cursor preview and help text. Draw renders the tile
 * layers and decals once with color textures and once with normal maps. WriteFile and ReadFile
 * store the whole level as line-based text, and ReadFile clears the current level first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Assypeli;
using System.Diagnostics;
using System.IO;
using Gamelib;
using Assypeli.Editor;

namespace Assypeli.Editor
{
    public class LevelEditor : GameObject
    {
        /// <summary>
        /// Shown and enabled at construction and again whenever Escape is hit. Its LevelName is the
        /// name used by the F12 quick save and printed in the HUD.
        /// </summary>
        private EditorMenu menu;

        /// <summary>
        /// Chosen with F2 to F5. It decides which brush Update edits and which preview Draw and
        /// DrawHud show.
        /// </summary>
        private EditMode editingMode;

        /// <summary>
        /// Cursor position in world units, recomputed on every unfrozen frame and optionally
        /// snapped to the 32-unit grid. Every placement, pick, removal and preview uses it.
        /// </summary>
        private Vector2 MouseWorldPosition;

        /// <summary>
        /// Created with a 1280x720 rectangle and given a 640x360 viewport. The mouse position is
        /// halved in Update, matching that 2:1 ratio.
        /// </summary>
        private Camera camera;
        /// <summary>
        /// WASD moves this point, not the camera. The camera eases toward it each frame, which
        /// smooths the panning.
        /// </summary>
        private Vector2 cameraTarget;
        private SpriteFont guiFont;
        private bool drawHelp; // toggle for help text
        /// <summary>
        /// F6 toggles it. While it is false, Update sets the renderer's ambient color to zero
        /// instead of ambientScale.
        /// </summary>
        private bool lightsOn;
        /// <summary>
        /// Gray level of the ambient color while lights are on: 0.6 gives (0.6, 0.6, 0.6).
        /// </summary>
        private float ambientScale;

        /// <summary>
        /// Opened with T in the floor and wall modes. It is created hidden and disabled and
        /// receives this editor in its constructor.
        /// </summary>
        private TexturePicker texturePicker;

        // Tilemap variables
        private int width;
        private int height;
        /// <summary>
        /// Row-major grid of width x height cells, 32 world units per cell. Each Point holds the
        /// tile index in X (0 to 63, taken from a 16-wide tile grid) and the quarter-turn rotation
        /// in Y (0 to 3). Width and height are always equal, since ClearLevel sets both from one
        /// size.
        /// </summary>
        private Point[] floorLayer;
        /// <summary>
        /// Same layout as floorLayer, except that X = -1 marks an empty cell that DrawTiles skips.
        /// ClearLevel fills every cell with (-1, 0), and right-dragging in wall mode restores it.
        /// </summary>
        private Point[] wallLayer;
        /// <summary>
        /// Decals are placed freely rather than on the grid. DrawTiles draws them above the floor
        /// and below the wall layer.
        /// </summary>
        private List<Decal> decals;
        private string levelName;
        /// <summary>
        /// Quarter turns from 0 to 3, wrapping in both directions. The floor and wall brushes share
        /// it, and it is multiplied by π/2 when drawn.
        /// </summary>
        private int tileRotation;
        /// <summary>
        /// Tile brush index, shared by floor and wall modes. Z and X wrap it between 0 and 63, and
        /// Alt+click copies a cell's index into it.
        /// </summary>
        public int selectedTileIndex;
        /// <summary>
        /// Decal frame index from 0 to 63. It is turned into a 32x32 source rectangle in the decal
        /// atlas, read 8 frames per row.
        /// </summary>
        private int selectedDecal;
        /// <summary>
        /// Radians. Held arrows change it by 0.03 per frame, Shift plus an arrow tap by π/4, and R
        /// sets it to zero.
        /// </summary>
        private float decalRotation;
        /// <summary>
        /// The mouse wheel keeps it between 0.1 and 3, and E resets it to 1.
        /// </summary>
        private float decalScale;

        // Entity variables
        private List<LevelEntityContainer> entities;
        /// <summary>
        /// Entity brush type. Z and X cycle its underlying value through 0 to 3 with wrap-around,
        /// and Alt+click copies it from a placed entity.
        /// </summary>
        private LevelEntityType selectedEntity;
        /// <summary>
        /// Five untyped slots whose meaning depends on selectedEntity. A light uses position,
        /// radius, a float in slot 2, an int in slot 3 and a Vector3 color in slot 4. A dynamic
        /// object uses position, rotation, frame type and scale. Readers cast inside try/catch
        /// because switching type leaves the previous type's values in place.
        /// </summary>
        private object[] selectedEntityParams;

        // The tilesets need to match with the [set].png filenames.
        public static string[] TilesetNames = { "set0" };
        /// <summary>
        /// Indexes into TilesetNames. The name selects both textures\levels\&lt;name&gt; and its
        /// normal map under textures\levels\normalmaps. Only ReadFile assigns these, so they stay 0
        /// until a level is loaded.
        /// </summary>
        private int floorTileSet;
        private int wallTileSet;

        /// <summary>
        /// While it is above zero, Update skips panning, editing and saving and only counts it down
        /// by dt, though Escape still works. Nothing in this class raises it above zero.
        /// </summary>
        public float freezeTimer;

        #region InitializeAndClear
        /// <summary>
        /// Creates the menu, camera, lists and texture picker before calling ClearLevel, which
        /// moves the camera and clears those lists. It ends with the editor disabled and the menu
        /// shown and enabled.
        /// </summary>
        public LevelEditor()
        {
            this.lightsOn = true;
            this.ambientScale = 0.6f;
            this.decalScale = 1.0f;

            // Registered in the editor scene, as are the camera, the texture picker and every
            // entity created later.
            this.AddToScene(Main.SCENE_EDITOR);

            this.editingMode = EditMode.Floor;

            this.guiFont = App.Content.Get<SpriteFont>("fonts\\editorgui");

            this.menu = new EditorMenu(this);

            this.camera = new Camera(1, new Rectangle(0, 0, 1280, 720), .1f, 1000);
            this.camera.ViewPort = new Viewport(0, 0, 640, 360);
            this.camera.RecreateRenderTarget();
            this.camera.AddToScene(Main.SCENE_EDITOR);
            // Camera and target both start at (160, 90), so the first frame does not ease in from
            // elsewhere. The camera's Z starts at 2, but Update eases it toward 1.
            this.camera.Transform.Position = new Vector3(160, 90, 2);
            this.cameraTarget = new Vector2(160, 90);

            this.camera.Type = CameraType.EDITOR;

            this.decals = new List<Decal>();

            this.entities = new List<LevelEntityContainer>();
            this.selectedEntity = LevelEntityType.LightSource;
            // Default light brush: origin, radius 100, 4.0 in slot 2, 8 in slot 3 and white. The
            // boxed types matter: slot 2 must be a float and slot 3 an int, or the casts in Update
            // fall back to their defaults.
            this.selectedEntityParams = new object[5] {Vector2.Zero, 100.0f, 4.0f, 8, Vector3.One };

            this.Priority = 1;

            this.texturePicker = new TexturePicker(this);
            this.texturePicker.AddToScene(Main.SCENE_EDITOR);
            this.texturePicker.Visible = false;
            this.texturePicker.Enabled = false;

            // Starts with an empty 8x8 map, which covers 256x256 world units.
            this.ClearLevel(8);

            this.menu.Visible = true;
            this.menu.Enabled = true;
            this.Enabled = false;
        }

        /// <summary>
        /// Resets to an empty pSize x pSize grid. Every floor cell gets tile 0 at rotation 0, every
        /// wall cell is emptied, decals and entities are removed, and the tile and entity brushes
        /// return to their defaults. cameraTarget, the decal brush and the tileset indices are left
        /// as they were. ReadFile relies on this method to size the layer arrays before filling
        /// them.
        /// </summary>
        public void ClearLevel(int pSize)
        {
            this.tileRotation = 0;
            this.selectedTileIndex = 0;
            this.camera.Transform.Position = new Vector3(160, 90, 2);

            this.width = pSize;
            this.height = pSize;

            // Entities were added to the editor scene when created, so each one gets Delete before
            // the list is emptied.
            foreach (LevelEntityContainer c in this.entities)
            {
                c.Delete();
            }
            this.entities.Clear();

            this.floorLayer = new Point[pSize * pSize];
            this.wallLayer = new Point[pSize * pSize];
            this.decals.Clear();

            for (int i = 0; i < pSize * pSize; i++)
            {
                this.floorLayer[i] = new Point(0, 0);
                // -1 in X is the empty-cell marker. DrawTiles draws only wall cells whose X is
                // greater than -1.
                this.wallLayer[i] = new Point(-1, 0);
            }

            this.selectedEntity = LevelEntityType.LightSource;
            // Same defaults as the constructor, keeping the slot types float, float, int and
            // Vector3.
            this.selectedEntityParams = new object[5] { Vector2.Zero, 100.0f, 4.0f, 8, Vector3.One };
        }

        #endregion InitializeAndClear

        /// <summary>
        /// Escape is handled first and also works while frozen. Clearing Enabled does not end this
        /// call, so the rest of the frame still runs. On an unfrozen frame the order is camera,
        /// cursor, global keys, the per-mode switch, then the F12 save. base.Update runs in both
        /// branches.
        /// </summary>
        public override void Update(float dt) 
        {
            // while esc pressed, exit
            if ( App.Input.KeyHit(Keys.Escape) )
            {
                this.Enabled = false;
                this.menu.Visible = true;
                this.menu.Enabled = true;
            }

            if (freezeTimer <= 0f)
            {
                // always looking at target
                this.camera.Transform.Position = Vector3.Lerp(this.camera.Transform.Position, new Vector3(this.cameraTarget, 1f), 0.125f);
                // The ambient color is (0.6, 0.6, 0.6) with lights on and black with them off.
                App.Renderer.AmbientColor = Vector3.One * ((this.lightsOn) ? ambientScale : 0f);

                Main.SetMouseVisibility(true);

                // Halves the mouse position to viewport pixels, then shifts by half the 640x360
                // viewport so the screen center becomes the origin, then adds the camera position.
                // For example, mouse (640, 360) becomes (320, 180), then (0, 0), then the camera's
                // (160, 90). The camera's Z enters the matrix but is dropped, because the result
                // is a Vector2.
                MouseWorldPosition = Vector2.Transform(App.Input.MousePos() * 0.5f, Matrix.CreateTranslation(-320, -180, 0) * Matrix.CreateTranslation(this.camera.Transform.Position));

                if (App.Input.KeyDown(Keys.LeftControl))
                {
                    // Snaps to the center of the 32-unit cell: X = 70 gives 70 - 6 + 16 = 80. C#'s
                    // % keeps the sign of the dividend, so X = -10 gives -10 + 10 + 16 = 16.
                    MouseWorldPosition = new Vector2(MouseWorldPosition.X - MouseWorldPosition.X % 32 + 16, MouseWorldPosition.Y - MouseWorldPosition.Y % 32 + 16);
                }
                // WASD pans the view
                if (App.Input.KeyDown(Keys.W))
                {
                    // 3 world units per frame for each held key. Only the target moves, and the
                    // lerp above follows it.
                    this.cameraTarget.Y -= 3;
                }

                if (App.Input.KeyDown(Keys.S))
                {
                    this.cameraTarget.Y += 3;
                }

                if (App.Input.KeyDown(Keys.A))
                {
                    this.cameraTarget.X -= 3;
                }

                if (App.Input.KeyDown(Keys.D))
                {
                    this.cameraTarget.X += 3;
                }

                // Switching modes keeps the brush settings, so floor and wall mode share the same
                // tile index and rotation.
                if (App.Input.KeyHit(Keys.F1)) { this.drawHelp = !this.drawHelp; }
                if (App.Input.KeyHit(Keys.F2)) { this.editingMode = EditMode.Floor; }
                if (App.Input.KeyHit(Keys.F3)) { this.editingMode = EditMode.Wall; }
                if (App.Input.KeyHit(Keys.F4)) { this.editingMode = EditMode.Decal; }
                if (App.Input.KeyHit(Keys.F5)) { this.editingMode = EditMode.Entity; }
                if (App.Input.KeyHit(Keys.F6)) { this.lightsOn = !this.lightsOn; }


                switch (this.editingMode)
                {
                    #region FloorEditing
                    case EditMode.Floor:
                        // Tilepicker
                        if (App.Input.KeyHit(Keys.T))
                        {
                            this.texturePicker.BeginPick(App.Content.Get<Texture2D>("textures\\levels\\" + TilesetNames[this.floorTileSet]));
                        }

                        // Rotating brush
                        if (App.Input.KeyHit(Keys.Left))
                        {
                            // Left wraps from 0 to 3. Right and the middle mouse button wrap from
                            // 3 to 0.
                            this.tileRotation = (this.tileRotation > 0) ? this.tileRotation - 1 : 3;
                        }
                        if (App.Input.KeyHit(Keys.Right))
                        {
                            this.tileRotation = (this.tileRotation < 3) ? this.tileRotation + 1 : 0;
                        }
                        if (App.Input.MouseHit(MouseButton.MOUSE_MIDDLE))
                        {
                            this.tileRotation = (this.tileRotation < 3) ? this.tileRotation + 1 : 0;
                        }

                        // value change
                        if (App.Input.KeyHit(Keys.Z))
                        {
                            // Z and X step through 64 tile indices, wrapping between 0 and 63.
                            // With 16 tiles per row in the tileset, that covers four rows.
                            this.selectedTileIndex = (this.selectedTileIndex > 0) ? this.selectedTileIndex - 1 : 63;
                        }
                        if (App.Input.KeyHit(Keys.X))
                        {
                            this.selectedTileIndex = (this.selectedTileIndex < 63) ? this.selectedTileIndex + 1 : 0;
                        }

                        // mouse down
                        if (App.Input.MouseDown(MouseButton.MOUSE_LEFT))
                        {
                            // PosToIndex flattens the world position into a row-major tile index
                            // with this.width as the row length. A position left or right of the
                            // map gets -1 and one above or below it an index past either end of
                            // the array; the try/catch below drops those writes.
                            int n = (MouseWorldPosition.X >= 0 && MouseWorldPosition.X < this.width * 32) ? Calculator.PosToIndex(MouseWorldPosition, this.width) : -1;
                            // Alt acts as an eyedropper: the cell's tile and rotation become the
                            // brush. The write below then stores the same values back, so the cell
                            // is unchanged. If n is out of range, the catch leaves the brush as it
                            // was.
                            if (App.Input.KeyDown(Keys.LeftAlt))
                            {
                                try
                                {
                                    this.selectedTileIndex = this.floorLayer[n].X;
                                    this.tileRotation = this.floorLayer[n].Y;
                                }
                                catch
                                {
                                }
                            }

                            // Runs on every frame the button is held, so dragging paints a stroke.
                            // A write outside the array throws IndexOutOfRangeException, which is
                            // swallowed.
                            try
                            {
                                this.floorLayer[n] = new Point(this.selectedTileIndex, this.tileRotation);
                            }
                            catch
                            {
                                // out of bounds...
                            }
                        }

                        break;
                    #endregion FloorEditing

                    #region WallEditing
                    // Works like floor mode but writes wallLayer and adds right-button erasing.
                    case EditMode.Wall:
                        // Tilepicker
                        if (App.Input.KeyHit(Keys.T))
                        {
                            this.texturePicker.BeginPick(App.Content.Get<Texture2D>("textures\\levels\\" + TilesetNames[this.floorTileSet]));
                        }

                        // Rotating brush
                        if (App.Input.KeyHit(Keys.Left))
                        {
                            this.tileRotation = (this.tileRotation > 0) ? this.tileRotation - 1 : 3;
                        }
                        if (App.Input.KeyHit(Keys.Right))
                        {
                            this.tileRotation = (this.tileRotation < 3) ? this.tileRotation + 1 : 0;
                        }
                        if (App.Input.MouseHit(MouseButton.MOUSE_MIDDLE))
                        {
                            this.tileRotation = (this.tileRotation < 3) ? this.tileRotation + 1 : 0;
                        }

                        // value change
                        if (App.Input.KeyHit(Keys.Z))
                        {
                            this.selectedTileIndex = (this.selectedTileIndex > 0) ? this.selectedTileIndex - 1 : 63;
                        }
                        if (App.Input.KeyHit(Keys.X))
                        {
                            this.selectedTileIndex = (this.selectedTileIndex < 63) ? this.selectedTileIndex + 1 : 0;
                        }

                        // mouse down
                        if (App.Input.MouseDown(MouseButton.MOUSE_LEFT))
                        {
                            // The same cell lookup as floor mode. A cursor left or right of the
                            // map gives -1, and the catch then drops the write.
                            int n = (MouseWorldPosition.X >= 0 && MouseWorldPosition.X < this.width * 32) ? Calculator.PosToIndex(MouseWorldPosition, this.width) : -1;
                            if (App.Input.KeyDown(Keys.LeftAlt))
                            {
                                try
                                {
                                    this.selectedTileIndex = this.wallLayer[n].X;
                                    this.tileRotation = this.wallLayer[n].Y;
                                }
                                catch
                                {
                                }
                            }
                            try
                            {
                                this.wallLayer[n] = new Point(this.selectedTileIndex, this.tileRotation);
                            }
                            catch
                            {
                                // out of bounds...
                            }
                        }
                        // While the right button is held, every cell the cursor crosses goes back
                        // to the empty marker (-1, 0).
                        if (App.Input.MouseDown(MouseButton.MOUSE_RIGHT))
                        {
                            int n = (MouseWorldPosition.X >= 0 && MouseWorldPosition.X < this.width * 32) ? Calculator.PosToIndex(MouseWorldPosition, this.width) : -1;
                            try
                            {
                                this.wallLayer[n] = new Point(-1, 0);
                            }
                            catch
                            {
                                // out of bounds...
                            }
                        }

                        break;
                    #endregion WallEditing

                    #region DecalEditing
                    // Unlike the tile modes, placement and removal here happen once per click
                    // (MouseHit), not on every frame the button is held.
                    case EditMode.Decal:
                        // mousewheel scale
                        this.decalScale = MathHelper.Clamp(this.decalScale + App.Input.ScrollWheelDelta * .001f, .1f, 3f);

                        // value change
                        if (App.Input.KeyHit(Keys.Z))
                        {
                            // Z and X cycle the 64 decal frames, wrapping between 0 and 63.
                            this.selectedDecal = (this.selectedDecal > 0) ? this.selectedDecal - 1 : 63;
                        }
                        if (App.Input.KeyHit(Keys.X))
                        {
                            this.selectedDecal = (this.selectedDecal < 63) ? this.selectedDecal + 1 : 0;
                        }
                        // Rotating decal
                        if (App.Input.KeyDown(Keys.LeftShift))
                        {
                            // With Shift, each arrow tap turns the decal by π/4 (45°). If both
                            // arrows are hit in the same frame, Left wins.
                            int curVal = (App.Input.KeyHit(Keys.Left)) ? -1 : ((App.Input.KeyHit(Keys.Right)) ? 1 : 0);
                            this.decalRotation += MathHelper.PiOver4 * curVal;
                        }
                        else
                        {
                            // Without Shift, held arrows rotate continuously by 0.03 radians
                            // (about 1.7°) per frame.
                            int curVal = (App.Input.KeyDown(Keys.Left)) ? -1 : ((App.Input.KeyDown(Keys.Right)) ? 1 : 0);
                            this.decalRotation += 0.03f * curVal;
                        }
                        if (App.Input.KeyHit(Keys.R))
                        {
                            this.decalRotation = 0f;
                        }
                        if (App.Input.KeyHit(Keys.E))
                        {
                            this.decalScale = 1f;
                        }

                        // mouse down
                        if (App.Input.MouseHit(MouseButton.MOUSE_LEFT))
                        {
                            // IndexToPos with a row length of 8, scaled by 32, gives the top-left
                            // pixel of the frame's 32x32 cell in the decal atlas.
                            Vector2 i = Calculator.IndexToPos(this.selectedDecal, 8) * 32;
                            // The decal takes the cursor position, scale and rotation as they are
                            // now, with a white tint. Later brush changes do not alter it.
                            this.decals.Add(new Decal(new Rectangle((int)Math.Floor(i.X), (int)Math.Floor(i.Y), 32, 32), MouseWorldPosition, this.decalScale, Color.White, this.decalRotation));
                        }
                        if (App.Input.MouseHit(MouseButton.MOUSE_RIGHT))
                        {
                            // crappy decal removal by a point withing a given radius from its' position...
                            for (int i = this.decals.Count - 1; i > -1; i--)
                            {
                                if (Vector2.Distance(MouseWorldPosition, this.decals[i].Position) < this.decals[i].Scale * 16f)
                                {
                                    this.decals.RemoveAt(i);
                                    break;
                                }
                            }
                        }
                        break;
                    #endregion DecalEditing

                    #region EntityEditing
                    // Order within entity mode: the selected type's slots are normalized, then Z
                    // and X may switch the type, then clicks place, pick or remove.
                    case EditMode.Entity:
                        switch (this.selectedEntity)
                        {
                            case LevelEntityType.LightSource:
                                // The brush position follows the cursor every frame. The preview
                                // moves with it, and a placed entity appears where the cursor is.
                                this.selectedEntityParams[0] = MouseWorldPosition;
                                int lightCol;
                                
                                // The casts unbox, so a slot holding null or another type throws
                                // and the fallback is used. One example is the string "SpawnPoint"
                                // left in slot 3 by the spawn brush. The value is written back
                                // afterwards, so the slot holds the right type by the end of the
                                // frame.
                                try
                                {
                                    lightCol = (int)this.selectedEntityParams[3];
                                }
                                catch
                                {
                                    lightCol = 2;
                                }
                                
                                
                                if (App.Input.KeyDown(Keys.LeftShift))
                                {
                                    // Shift plus the wheel moves slot 3 by delta / 50 using
                                    // integer division. A delta of 120 adds 2, and a delta below
                                    // 50 adds nothing. The result stays between 1 and 128.
                                    lightCol += App.Input.ScrollWheelDelta / 50;
                                    lightCol = (int)MathHelper.Clamp((float)lightCol, 1f, 128f);
                                }
                                this.selectedEntityParams[3] = lightCol;

                                float lightFall;
                                try
                                {
                                    lightFall = (float)this.selectedEntityParams[2];
                                }
                                catch
                                {
                                    lightFall = 0f;
                                }
                                // Ctrl plus the wheel changes slot 2 by delta × 0.01, so 120 adds
                                // 1.2, and the result stays between 0.1 and 128. The clamp runs
                                // only while Ctrl is held, so a fallback of 0 stays 0 until then.
                                if (App.Input.KeyDown(Keys.LeftControl))
                                {
                                    lightFall += App.Input.ScrollWheelDelta * 0.01f;
                                    lightFall = MathHelper.Clamp(lightFall, 0.1f, 128f);
                                }
                                this.selectedEntityParams[2] = lightFall;

                                // The digit keys are read once here. Every held digit gets the
                                // same change, so holding 1, 2 and 3 together shifts all three
                                // channels equally.
                                bool rDown = App.Input.KeyDown(Keys.D1), gDown = App.Input.KeyDown(Keys.D2), bDown = App.Input.KeyDown(Keys.D3);
                                Vector3 col;

                                try
                                {
                                    col = (Vector3)this.selectedEntityParams[4];
                                }
                                catch
                                {
                                    col = Vector3.One;
                                }

                                if (App.Input.KeyDown(Keys.D1) || App.Input.KeyDown(Keys.D2) || App.Input.KeyDown(Keys.D3))
                                {
                                    // Each channel step is delta × 0.0001, so 120 adds 0.012. Each
                                    // channel is then kept between 0 and 1.
                                    float a = (App.Input.ScrollWheelDelta * 0.0001f);
                                    col.X += (rDown) ? a : 0f;
                                    col.Y += (gDown) ? a : 0f;
                                    col.Z += (bDown) ? a : 0f;

                                    col.X = MathHelper.Clamp(col.X, 0f, 1f);
                                    col.Y = MathHelper.Clamp(col.Y, 0f, 1f);
                                    col.Z = MathHelper.Clamp(col.Z, 0f, 1f);
                                }

                                this.selectedEntityParams[4] = col;

                                float lightRadius;
                                try
                                {
                                    lightRadius = (float)this.selectedEntityParams[1];
                                }
                                catch
                                {
                                    lightRadius = 1f;
                                }
                                // The plain wheel changes the radius only when Ctrl, Shift and the
                                // digit keys are all up, so one wheel movement never drives two
                                // values. The clamp to 0.1–1024 runs every frame, so an
                                // out-of-range radius copied from a picked entity is pulled into
                                // range here.
                                if (!(App.Input.KeyDown(Keys.LeftControl) || App.Input.KeyDown(Keys.LeftShift) || rDown || gDown || bDown))
                                {
                                    lightRadius += App.Input.ScrollWheelDelta * 0.01f;
                                }
                                lightRadius = MathHelper.Clamp(lightRadius, 0.1f, 1024f);
                                this.selectedEntityParams[1] = lightRadius;
                                break;

                            case LevelEntityType.Spawnpoint:
                                // The spawn brush overwrites slots 1 to 3 every frame, putting a
                                // string in slot 3, and leaves slot 4 as it was.
                                this.selectedEntityParams[0] = MouseWorldPosition;
                                this.selectedEntityParams[1] = 0f;
                                this.selectedEntityParams[2] = 0f;
                                this.selectedEntityParams[3] = "SpawnPoint";
                                break;

                            case LevelEntityType.DynamicObject:
                                this.selectedEntityParams[0] = MouseWorldPosition;

                                float rotation;
                                try
                                {
                                    rotation = (float)this.selectedEntityParams[1];
                                }
                                catch
                                {
                                    rotation = 0f;
                                }

                                // Left wins over Right. Both speeds use KeyDown, so with Shift
                                // held the object turns another π/4 on every frame an arrow stays
                                // down, not once per tap as with decals.
                                int rotateVal = (App.Input.KeyDown(Keys.Left)) ? -1 : ((App.Input.KeyDown(Keys.Right)) ? 1 : 0); 
                                if (App.Input.KeyDown(Keys.LeftShift))
                                {
                                    rotation += MathHelper.PiOver4 * rotateVal;
                                }
                                else
                                {
                                    rotation += 0.03f * rotateVal;
                                }
                                // R zeroes the rotation after this frame's arrow change has been
                                // applied.
                                if (App.Input.KeyHit(Keys.R))
                                {
                                    rotation = 0f;
                                }
                                this.selectedEntityParams[1] = rotation;

                                int type;
                                try
                                {
                                    type = (int)this.selectedEntityParams[2];
                                }
                                catch
                                {
                                    type = 0;
                                }

                                // Up and Down step the object type through LevelObject.Frames,
                                // wrapping at both ends. With 5 entries, Up from 4 gives 0 and
                                // Down from 0 gives 4.
                                if (App.Input.KeyHit(Keys.Up))
                                {
                                    type = (type < LevelObject.Frames.Length - 1) ? type + 1 : 0;
                                }
                                if (App.Input.KeyHit(Keys.Down))
                                {
                                    type = (type > 0) ? type - 1 : LevelObject.Frames.Length - 1;
                                }

                                this.selectedEntityParams[2] = type;

                                float objScale;
                                try
                                {
                                    objScale = (float)this.selectedEntityParams[3];
                                }
                                catch
                                {
                                    objScale = 1f;
                                }

                                // The wheel changes the object's scale by delta × 0.001. Unlike
                                // the decal scale, there is no clamp here. E resets it to 1.
                                objScale += App.Input.ScrollWheelDelta * 0.001f;
                                if (App.Input.KeyHit(Keys.E))
                                {
                                    objScale = 1f;
                                }

                                this.selectedEntityParams[3] = objScale;

                                break;

                            default:
                                break;
                        }

                        // value change
                        if (App.Input.KeyHit(Keys.Z))
                        {
                            // Z and X run after the per-type block, so the new type's slots are
                            // normalized on the next frame. The value wraps through 0 to 3.
                            int current = (int)this.selectedEntity;
                            current = (current > 0) ? current - 1 : 3;
                            this.selectedEntity = (LevelEntityType)current;
                        }
                        if (App.Input.KeyHit(Keys.X))
                        {
                            int current = (int)this.selectedEntity;
                            current = (current < 3) ? current + 1 : 0;
                            this.selectedEntity = (LevelEntityType)current;
                        }


                        // mouse down
                        if (App.Input.MouseHit(MouseButton.MOUSE_LEFT))
                        {
                            // Alt+click copies the type and all five slots from the newest entity
                            // within 32 units of the cursor. If none is that close, the brush is
                            // unchanged.
                            if (App.Input.KeyDown(Keys.LeftAlt))
                            {
                                for (int n = this.entities.Count - 1; n > -1; n--)
                                {
                                    if (Vector2.Distance(MouseWorldPosition, this.entities[n].GetPosition()) < 32f)
                                    {
                                        this.selectedEntity = this.entities[n].Type;
                                        this.selectedEntityParams[0] = this.entities[n].Parameters[0];
                                        this.selectedEntityParams[1] = this.entities[n].Parameters[1];
                                        this.selectedEntityParams[2] = this.entities[n].Parameters[2];
                                        this.selectedEntityParams[3] = this.entities[n].Parameters[3];
                                        this.selectedEntityParams[4] = this.entities[n].Parameters[4];
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // Creates an entity from the current slots and registers it in the
                                // editor scene. The list keeps placement order, which the
                                // newest-first searches rely on.
                                this.entities.Add(LevelEntityContainer.Create(this.selectedEntity, this.selectedEntityParams[0], this.selectedEntityParams[1], this.selectedEntityParams[2], this.selectedEntityParams[3], this.selectedEntityParams[4]));
                                this.entities.Last().AddToScene(Main.SCENE_EDITOR);
                            }
                        }

                        if (App.Input.MouseHit(MouseButton.MOUSE_RIGHT))
                        {
                            // crappy entity removal by a point withing a given radius from its' position...
                            for (int i = this.entities.Count - 1; i > -1; i--)
                            {
                                if (Vector2.Distance(MouseWorldPosition, this.entities[i].GetPosition()) < 32f)
                                {
                                    this.entities[i].Delete();
                                    this.entities.RemoveAt(i);
                                    break;
                                }
                            }
                        }
                        break;
                    #endregion EntityEditing
                }

                if (App.Input.KeyHit(Keys.F12))
                {
                    // F12 saves under the menu's level name in any mode, but only on unfrozen
                    // frames.
                    this.WriteFile(this.menu.LevelName);
                }
            }
            else
            {
                // This branch runs only while the timer is positive, so dt is always subtracted. A
                // result below zero is kept, and the next frame takes the editing branch.
                this.freezeTimer = (this.freezeTimer > 0f) ? this.freezeTimer - dt : 0f;
            }

            base.Update(dt);
        }

        #region Rendering
        /// <summary>
        /// base.Draw runs first. Pass 0 draws the colored tiles, the decals and the brush preview.
        /// Pass 2 draws the tiles with normal-map textures, while decals keep the decal texture.
        /// Any other pass draws nothing here.
        /// </summary>
        protected override void Draw(int pPass)
        {
            base.Draw(pPass);

            // Textures are fetched by path on every call. The tileset name selects both the color
            // texture and the normal map of the same name.
            Texture2D map0 = App.Content.Get<Texture2D>("textures\\levels\\" + TilesetNames[this.floorTileSet]), map0normal = App.Content.Get<Texture2D>("textures\\levels\\normalmaps\\" + TilesetNames[this.floorTileSet]);
            Texture2D map1 = App.Content.Get<Texture2D>("textures\\levels\\" + TilesetNames[this.floorTileSet]), map1normal = App.Content.Get<Texture2D>("textures\\levels\\normalmaps\\" + TilesetNames[this.floorTileSet]);
            switch (pPass)
            {
                #region Base
                // base
                case 0:
                    this.DrawTiles(map0, map1);

                    switch (this.editingMode)
                    {
                        // Draw tile preview on mouse
                        case EditMode.Floor:
                        case EditMode.Wall:
                            // The preview snaps the cursor to its cell's corner and adds 16 to
                            // reach the center, whether or not Ctrl is held. For positive
                            // coordinates it sits on the cell a click would paint. The source is a
                            // 32x32 cell from a 16-wide grid, turned by quarter turns.
                            Vector2 tIndex = Calculator.IndexToPos(this.selectedTileIndex, 16) * 32;
                            Vector2 mouseGridHack = new Vector2(MouseWorldPosition.X - MouseWorldPosition.X % 32, MouseWorldPosition.Y - MouseWorldPosition.Y % 32);
                            App.Renderer.DrawTexture(map0, mouseGridHack + new Vector2(16), new Rectangle((int)Math.Floor(tIndex.X), (int)Math.Floor(tIndex.Y), 32, 32), Color.White, (float)(Math.PI / 2) * this.tileRotation, 1f, new Vector2(.5f));
                            break;
                        case EditMode.Decal:
                            tIndex = Calculator.IndexToPos(this.selectedDecal, 8) * 32;
                            // Drawn at the cursor with the brush's current rotation and scale,
                            // matching what a click would place.
                            App.Renderer.DrawTexture(App.Content.Get<Texture2D>("textures\\levels\\decals"), MouseWorldPosition, new Rectangle((int)Math.Floor(tIndex.X), (int)Math.Floor(tIndex.Y), 32, 32), Color.White, this.decalRotation, this.decalScale, new Vector2(.5f));
                            break;
                        case EditMode.Entity:
                            switch (this.selectedEntity)
                            {
                                case LevelEntityType.LightSource:
                                    try
                                    {
                                        // Draws the light brush through the renderer's light path
                                        // so its effect shows before placing. While the slots
                                        // still hold another type's values, for example on the
                                        // frame the type changed, the unboxing throws and the
                                        // catch skips the preview.
                                        App.Renderer.DrawLight(new Renderer.PointLight((Vector2)this.selectedEntityParams[0], (float)this.selectedEntityParams[1], (float)this.selectedEntityParams[2], (int)this.selectedEntityParams[3], (Vector3)this.selectedEntityParams[4]));
                                    }
                                    catch
                                    {
                                    }

                                    break;

                                case LevelEntityType.Spawnpoint:
                                    break;

                                case LevelEntityType.DynamicObject:
                                    try
                                    {
                                        // LevelObject.Frames indexed by slot 2 supplies the source
                                        // rectangle, slot 1 the rotation and slot 3 the scale. A
                                        // bad slot type or an index outside Frames throws and is
                                        // swallowed.
                                        App.Renderer.DrawTexture(App.Content.Get<Texture2D>("textures\\levels\\levelobjects"), (Vector2)this.selectedEntityParams[0], LevelObject.Frames[(int)this.selectedEntityParams[2]], Color.White, (float)this.selectedEntityParams[1], (float)this.selectedEntityParams[3], new Vector2(.5f));
                                    }
                                    catch
                                    {
                                    }
                                    break;

                                default:
                                    break;
                            }
                            break;

                        default:
                            break;
                    }
                    break;
                #endregion

                // normal maps
                case 2:
                    // Same tile layout as pass 0, but with the normal-map textures.
                    this.DrawTiles(map0normal, map1normal);
                    break;

                    // default catch
                default:
                    break;

            }
        }

        /// <summary>
        /// The status line always shows both tileset names, the menu's level name and the mode.
        /// With help toggled on, a key list for the current mode follows. Entity help includes
        /// values read from the brush slots, and those casts sit in try/catch for the same reason
        /// as the preview.
        /// </summary>
        protected override void DrawHud()
        {
            App.Renderer.DrawString(this.guiFont, string.Format("Layer0 tileset: {0} Layer1 tileset: {1} Level name: {2}\nMode: {3}\nF1 to show help\nF12 quick save ",
                TilesetNames[this.floorTileSet],
                TilesetNames[this.wallTileSet],
                this.menu.LevelName,
                this.editingMode.ToString()),
                new Vector2(10, 10), Color.White);

            if (this.drawHelp)
            {
                switch (this.editingMode)
                {
                    case EditMode.Decal:
                        App.Renderer.DrawString(this.guiFont, string.Format(
                            "WASD                Move camera\n" +
                            "Mouse wheel         Scale\n" +
                            "Mouse1 / Mouse2     Place / remove decal\n" +
                            "Arrows, left shift  Rotate \n"+
                            "R                   Reset rotation\n" +
                            "E                  Reset scale"),
                            new Vector2(10, 80), Color.White);
                        break;

                        case EditMode.Floor:
                        case EditMode.Wall:
                        App.Renderer.DrawString(this.guiFont, string.Format(
                            "WASD                Move camera\n" +
                            "T                   Select texture\n" +
                            "F2                  Layer 0\n" +
                            "F3                  Layer 1\n" +
                            "F4                  Edit decals\n" +
                            "F5                  Edit entities\n" +
                            "F6                  Toggle lighting on/off\n" +
                            "Mouse1 / Mouse2     Place / remove texture\n" +
                            "Alt + Mouse1        pick texture\n" +
                            "Mouse3 / Arrows     Rotate texture\n"),
                            new Vector2(10, 80), Color.White);
                        break;

                    case EditMode.Entity:
                        switch (this.selectedEntity)
                        {
                            case LevelEntityType.LightSource:
                                try
                                {
                                    // The printed values come from the slots: {0} from slot 2, {1}
                                    // from slot 1 and {2} from slot 3 as an int. The three color
                                    // channels follow with two decimals.
                                    Vector3 col = (Vector3)this.selectedEntityParams[4];
                                    App.Renderer.DrawString(this.guiFont, string.Format(
                                        "Point light\n\nIntensity {0}\nRadius {1}\nFalloff {2}\n\nColor {3}, {4}, {5}\n\n" +
                                        "Mousewheel                     Radius\n" + 
                                        "Right ctrl + mousewheel        Intensity\n" + 
                                        "Right shift + mousewheel       Falloff\n" + 
                                        "Mousewheel + 1/2/3             R/G/B\n" + 
                                        "Alt + Mouse1                   pick light" +
                                        "F6                             Toggle lighting mode\n" +
                                        "Z/X                            Switch entity type\n" +
                                        "Left ctrl                      Snap to grid",
                                        ((float)this.selectedEntityParams[2]).ToString("0.00"),
                                        ((float)this.selectedEntityParams[1]).ToString("0.00"),
                                        ((int)this.selectedEntityParams[3]).ToString(),
                                        col.X.ToString("0.00"),
                                        col.Y.ToString("0.00"),
                                        col.Z.ToString("0.00")),
                                        new Vector2(10, 80), Color.White);
                                }
                                catch
                                {
                                }

                                break;

                            case LevelEntityType.Spawnpoint:
                                try
                                {
                                    App.Renderer.DrawString(this.guiFont, string.Format(
                                        "Spawn point\n" +
                                        "Mouse1/Mouse2                  Add/Remove\n"+
                                        "Z/X                            Switch entity type\n" +
                                        "Left ctrl                      Snap to grid"),
                                        new Vector2(10, 80), Color.White);
                                }
                                catch
                                {
                                }
                                break;

                            case LevelEntityType.DynamicObject:
                                try
                                {
                                    // The type name comes from LevelObject.ObjectNames indexed by
                                    // slot 2, and the scale from slot 3. Either cast or the index
                                    // can throw, and the catch then skips the text.
                                    App.Renderer.DrawString(this.guiFont, string.Format(
                                        "Dynamic Object\n\n" +
                                        "Type {0}\n" +
                                        "Scale {1}\n\n" +
                                        "Arrow keys                     Switch/Rotate object\n" +
                                        "Mouse wheel                    Scale object\n" +
                                        "\n" +
                                        "Z/X                            Switch entity type\n" +
                                        "R                              Reset rotation\n" +
                                        "E                              Reset scale\n" +
                                        "Left ctrl                      Snap to grid\n" +
                                        "Alt + Mouse1                   Pick object\n",
                                        LevelObject.ObjectNames[(int)this.selectedEntityParams[2]],
                                        (float)this.selectedEntityParams[3]),
                                        new Vector2(10, 80), Color.White);
                                }
                                catch
                                {
                                }
                                break;

                            default:
                                break;
                        }
                        break;

                    default:
                        break;
                }
            }

            base.DrawHud();
        }

        #region Drawing a bunch of stuff

        /// <summary>
        /// Draws the floor tiles, then every decal, then the non-empty wall tiles, so decals sit
        /// above the floor and under walls. Each cell is drawn centered at its grid position × 32 +
        /// 16, with origin 0.5 and rotation Y × π/2. Cell 9 at width 8 sits at grid (1, 1),
        /// centered at (48, 48). Taking the textures as arguments lets the color and normal-map
        /// passes share this layout.
        /// </summary>
        private void DrawTiles(Texture2D pTexture0, Texture2D pTexture1)
        {
            for (int i = 0; i < this.floorLayer.Length; i++)
            {
                Vector2 index = Calculator.IndexToPos(i, this.width);
                Vector2 textureIndex = Calculator.IndexToPos(this.floorLayer[i].X, 16) * 32;
                // Floor tiles are tinted Silver, darker than the White used for wall tiles.
                App.Renderer.DrawTexture(pTexture0, (index * 32) + new Vector2(16), new Rectangle((int)Math.Floor(textureIndex.X), (int)Math.Floor(textureIndex.Y), 32, 32), Color.Silver, (float)(Math.PI / 2) * this.floorLayer[i].Y, 1f, new Vector2(.5f));
            }
            foreach (Decal d in this.decals)
            {
                App.Renderer.DrawTexture(App.Content.Get<Texture2D>("textures\\levels\\decals"), d.Position, d.Frame, d.Color, d.Rotation, d.Scale, new Vector2(.5f));
            }

            for (int i = 0; i < this.floorLayer.Length; i++)
            {
                Vector2 index = Calculator.IndexToPos(i, this.width);
                Vector2 textureIndex = Calculator.IndexToPos(this.floorLayer[i].X, 16) * 32;
                // Only wall cells with X above -1 are drawn, so empty cells show the floor
                // beneath.
                if (this.wallLayer[i].X > -1)
                {
                    textureIndex = Calculator.IndexToPos(this.wallLayer[i].X, 16) * 32;
                    App.Renderer.DrawTexture(pTexture1, (index * 32) + new Vector2(16), new Rectangle((int)Math.Floor(textureIndex.X), (int)Math.Floor(textureIndex.Y), 32, 32), Color.White, (float)(Math.PI / 2) * this.wallLayer[i].Y, 1f, new Vector2(.5f));
                }
            }
        }

        #endregion Drawing a bunch of stuff

        #endregion Rendering

        #region FileHandling

        // I'm sure saving/loading could be done way better...
        public void WriteFile(string filename)
        {
            // The path is relative to the working directory and lowercased. ReadFile lowercases
            // too, so a level round-trips by name. A null name makes ToLower throw.
            using StreamWriter writer = new StreamWriter("levels/" + filename.ToLower() + ".lvl");
            
            // WIDTH
            writer.WriteLine(string.Format("{0}|{1}", this.width, this.height));
            
            // Tilesets
            writer.WriteLine(TilesetNames[this.floorTileSet]);
            // ReadFile matches these two names against TilesetNames and keeps the old index when a
            // name is not found.
            writer.WriteLine(TilesetNames[this.wallTileSet]);

            // layer0
            string line = "";
            // Each layer becomes one line of "index|rotation*" per cell, in array order, with a
            // trailing '*'. For example, two cells (3,1) and (0,0) are written as "3|1*0|0*".
            // ReadFile depends on that order and separator.
            for (int i = 0; i < this.width * this.height; i++)
            {
                line += string.Format("{0}|{1}*", this.floorLayer[i].X, this.floorLayer[i].Y);
            }

            writer.WriteLine(line);

            // layer1
            line = "";
            for (int i = 0; i < this.width * this.height; i++)
            {
                line += string.Format("{0}|{1}*", this.wallLayer[i].X, this.wallLayer[i].Y);
            }

            writer.WriteLine(line);

            // Decal count
            writer.WriteLine(this.decals.Count);

            // Decals
            foreach (Decal d in this.decals)
            {
                line = "";
                // Twelve fields in this order: position X and Y, rotation, scale, frame X, Y,
                // width and height, then color R, G, B and A. ReadFile parses them by position, so
                // both sides must keep this order. Floats are formatted with the current culture.
                line += string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}|{9}|{10}|{11}", d.Position.X, d.Position.Y, d.Rotation, d.Scale, d.Frame.X, d.Frame.Y, d.Frame.Width, d.Frame.Height, d.Color.R, d.Color.G, d.Color.B, d.Color.A);
                writer.WriteLine(line);
            }

            // Entity count
            writer.WriteLine(this.entities.Count);

            // Entities
            foreach (LevelEntityContainer le in this.entities)
            {
                line = "";
                // Each line holds the enum name followed by every parameter's ToString, separated
                // by '|'. ReadFile switches on the name, so a file only loads while the enum
                // member names match. The count written before these lines tells ReadFile how many
                // to read.
                line += le.Type.ToString();
                for (int i = 0; i < le.Parameters.Length; i++)
                {
                    line += "|";
                    line += le.Parameters[i].ToString();
                }

                writer.WriteLine(line);
            }

            writer.Close();
        }

        /// <summary>
        /// Reads lines in the order WriteFile writes them: size, two tileset names, two layer
        /// lines, the decal count and lines, then the entity count and lines. Only the layer cells
        /// are guarded. A bad number in the counts, decals or entities throws, and so does a file
        /// that ends early, because ReadLine returns null and the next Split fails.
        /// </summary>
        public void ReadFile(string filename)
        {
            using StreamReader reader = new StreamReader("levels/" + filename.ToLower() + ".lvl");
            
            // size
            string[] lineArray = reader.ReadLine().Split('|');
            // Only the first size field is used, so the level is square and the height field is
            // ignored. ClearLevel also removes the current decals and entities before the new ones
            // are added.
            this.ClearLevel(Convert.ToInt32(lineArray[0]));

            // Tilesets
            string floor = reader.ReadLine();
            string wall = reader.ReadLine();

            // If a name is not in TilesetNames, the matching index keeps its previous value.
            for (int i = 0; i < TilesetNames.Length; i++)
            {
                if (floor == TilesetNames[i])
                {
                    this.floorTileSet = i;
                }
                if (wall == TilesetNames[i])
                {
                    this.wallTileSet = i;
                }
            }


            // layer0
            string[] arr0 = reader.ReadLine().Split('*');
            // Split leaves an empty last element after the trailing '*'. Converting it throws
            // FormatException, which the catch swallows. Entries beyond the array are dropped the
            // same way, and cells the line does not reach keep ClearLevel's defaults.
            for (int i = 0; i < arr0.Length; i++)
            {
                try
                {
                    //skips last iteration...
                    string[] ind = arr0[i].Split('|');
                    this.floorLayer[i] = new Point(Convert.ToInt32(ind[0]), Convert.ToInt32(ind[1]));
                }
                catch
                {
                }
            }

            // layer1
            string[] arr1 = reader.ReadLine().Split('*');
            // Same parsing for walls. Cells the line does not reach stay empty as (-1, 0).
            for (int i = 0; i < arr1.Length; i++)
            {
                try
                {
                    //skips last iteration...
                    string[] ind = arr1[i].Split('|');
                    this.wallLayer[i] = new Point(Convert.ToInt32(ind[0]), Convert.ToInt32(ind[1]));
                }
                catch
                {
                }
            }

            // decal count
            int decalCount = Convert.ToInt32(reader.ReadLine());

            // decals
            for (int i = 0; i < decalCount; i++)
            {
                string[] decal = reader.ReadLine().Split('|');
                // Fields are read by the positions WriteFile uses. Field 3 is passed as the scale
                // and field 2 as the rotation, which the Decal constructor takes after the color.
                this.decals.Add(new Decal(new Rectangle(Convert.ToInt32(decal[4]), Convert.ToInt32(decal[5]), Convert.ToInt32(decal[6]), Convert.ToInt32(decal[7])), new Vector2(Convert.ToSingle(decal[0]), Convert.ToSingle(decal[1])), Convert.ToSingle(decal[3]), new Color(Convert.ToByte(decal[8]), Convert.ToByte(decal[9]), Convert.ToByte(decal[10]), Convert.ToByte(decal[11])), Convert.ToSingle(decal[2])));
            }

            // entity count
            int entityCount = Convert.ToInt32(reader.ReadLine());
            
            // Entities
            for (int i = 0; i < entityCount; i++)
            {
                LevelEntityType type = LevelEntityType.LightSource;
                string[] entity = reader.ReadLine().Split('|');
                // Slot 0 starts out holding the type name. Each recognized case overwrites all
                // five slots before the entity is created.
                object[] parameters = new object[5] { entity[0], null, null, null, null };
                switch (entity[0])
                {
                    case "LightSource":
                        type = LevelEntityType.LightSource;
                        // The Vector2 and Vector3 slots are rebuilt from their ToString text by
                        // Gamelib.Converter.
                        parameters[0] = Gamelib.Converter.V2FromString(entity[1]);
                        parameters[1] = Convert.ToSingle(entity[2]);
                        parameters[2] = Convert.ToSingle(entity[3]);
                        parameters[3] = Convert.ToInt32(entity[4]);
                        parameters[4] = Gamelib.Converter.V3FromString(entity[5]);
                        break;

                    case "Spawnpoint":
                        type = LevelEntityType.Spawnpoint;
                        parameters[0] = Gamelib.Converter.V2FromString(entity[1]);
                        parameters[1] = Convert.ToSingle(entity[2]);
                        parameters[2] = Convert.ToSingle(entity[3]);
                        // Spawn slots 3 and 4 are not read from the file: slot 3 is set to
                        // "SpawnPoint" and slot 4 to the type name.
                        parameters[3] = "SpawnPoint";
                        parameters[4] = entity[0];
                        break;

                    case "DynamicObject":
                        parameters[0] = Gamelib.Converter.V2FromString(entity[1]);
                        parameters[1] = Convert.ToSingle(entity[2]);
                        parameters[2] = Convert.ToInt32(entity[3]);
                        parameters[3] = Convert.ToSingle(entity[4]);
                        parameters[4] = entity[0];
                        type = LevelEntityType.DynamicObject;
                        break;

                    default:
                        break;
                }

                // Loaded entities are added to the list and the editor scene in file order, just
                // like placed ones.
                this.entities.Add(LevelEntityContainer.Create(type, parameters[0], parameters[1], parameters[2], parameters[3], parameters[4]));
                this.entities.Last().AddToScene(Main.SCENE_EDITOR);
            }

            reader.Close();
        }
        #endregion FileHandling

    }
}
