using System;
using System.Collections.Generic;
using System.IO;
using Gamelib;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Assypeli
{
    /// <summary>
    /// The level being played: tiles, decals, lights and spawn points read from an editor .lvl
    /// file, and the physics world everything in the game scene lives in. One editor tile (32
    /// pixels) is one metre, which is 64 game pixels, so editor positions are doubled here.
    /// </summary>
    public class Level : GameObject
    {
        /// <summary>
        /// Oldest blood and explosion decals are dropped past this count; the level's own decals
        /// stay.
        /// </summary>
        const int MAX_DECALS = 4000;

        private static Level pointer;

        public static int PlayerCount;

        public World World { get; private set; }

        private int width;
        private Point[] floorLayer;
        private Point[] wallLayer;
        private Texture2D floorTexture, floorNormal, wallTexture, wallNormal;
        private Texture2D decalTexture;

        private List<Decal> decals;
        private int levelDecalCount;
        private List<Renderer.PointLight> lights;
        private List<Vector2> spawnPoints;
        private List<Body> walls;
        private List<GameObject> objects;

        public Level()
        {
            pointer = this;
            World = new World(Vector2.Zero);

            floorLayer = new Point[0];
            wallLayer = new Point[0];
            decals = new List<Decal>();
            lights = new List<Renderer.PointLight>();
            spawnPoints = new List<Vector2>();
            walls = new List<Body>();
            objects = new List<GameObject>();

            decalTexture = App.Content.Get<Texture2D>("textures\\levels\\decals");

            // Under everything else in the game scene.
            Priority = -10;
        }

        /// <summary>
        /// The level that exists now, or null.
        /// </summary>
        public static Level GetPointer()
        {
            return pointer;
        }

        /// <summary>
        /// Reads a level written by LevelEditor.WriteFile and builds it.
        /// </summary>
        public void Load(string pPath)
        {
            StreamReader reader = new StreamReader(pPath);

            // The editor's maps are square; the height field is not read.
            width = Convert.ToInt32(reader.ReadLine().Split('|')[0]);

            string floorSet = reader.ReadLine();
            string wallSet = reader.ReadLine();
            floorTexture = App.Content.Get<Texture2D>("textures\\levels\\" + floorSet);
            floorNormal = App.Content.Get<Texture2D>("textures\\levels\\normalmaps\\" + floorSet);
            wallTexture = App.Content.Get<Texture2D>("textures\\levels\\" + wallSet);
            wallNormal = App.Content.Get<Texture2D>("textures\\levels\\normalmaps\\" + wallSet);

            floorLayer = ReadLayer(reader.ReadLine());
            wallLayer = ReadLayer(reader.ReadLine());

            // A static square metre for each wall tile.
            for (int i = 0; i < wallLayer.Length; i++)
            {
                if (wallLayer[i].X > -1)
                {
                    Body wall = new Body(World);
                    wall.BodyType = BodyType.Static;
                    FixtureFactory.CreateRectangle(1f, 1f, 1f, Vector2.Zero, wall);
                    wall.Position = Calculator.IndexToPos(i, width) + new Vector2(.5f);
                    walls.Add(wall);
                }
            }

            int decalCount = Convert.ToInt32(reader.ReadLine());
            for (int i = 0; i < decalCount; i++)
            {
                string[] decal = reader.ReadLine().Split('|');
                decals.Add(new Decal(
                    new Rectangle(Convert.ToInt32(decal[4]), Convert.ToInt32(decal[5]), Convert.ToInt32(decal[6]), Convert.ToInt32(decal[7])),
                    new Vector2(Convert.ToSingle(decal[0]), Convert.ToSingle(decal[1])) * 2f,
                    Convert.ToSingle(decal[3]) * 2f,
                    new Color(Convert.ToByte(decal[8]), Convert.ToByte(decal[9]), Convert.ToByte(decal[10]), Convert.ToByte(decal[11])),
                    Convert.ToSingle(decal[2])));
            }
            levelDecalCount = decals.Count;

            int entityCount = Convert.ToInt32(reader.ReadLine());
            for (int i = 0; i < entityCount; i++)
            {
                string[] entity = reader.ReadLine().Split('|');
                switch (entity[0])
                {
                    case "LightSource":
                        // Position and radius are in editor pixels.
                        lights.Add(new Renderer.PointLight(
                            Converter.V2FromString(entity[1]) * 2f,
                            Convert.ToSingle(entity[2]) * 2f,
                            Convert.ToSingle(entity[3]),
                            Convert.ToInt32(entity[4]),
                            Converter.V3FromString(entity[5])));
                        break;

                    case "Spawnpoint":
                        spawnPoints.Add(Converter.V2FromString(entity[1]) / 32f);
                        break;

                    case "DynamicObject":
                        LevelObject levelObject = new LevelObject(World, Converter.V2FromString(entity[1]) * 2f, Convert.ToSingle(entity[2]), Convert.ToInt32(entity[3]), Convert.ToSingle(entity[4]));
                        levelObject.AddToScene(Main.SCENE_GAME);
                        AddObject(levelObject);
                        break;

                    default:
                        break;
                }
            }

            reader.Close();
        }

        /// <summary>
        /// Parses one tile layer line, "X|Y*X|Y*...": sheet index and quarter turns per cell.
        /// </summary>
        private Point[] ReadLayer(string pLine)
        {
            string[] cells = pLine.Split('*');
            Point[] layer = new Point[width * width];
            for (int i = 0; i < layer.Length; i++)
            {
                string[] cell = cells[i].Split('|');
                layer[i] = new Point(Convert.ToInt32(cell[0]), Convert.ToInt32(cell[1]));
            }
            return layer;
        }

        /// <summary>
        /// Spawn point in metres, picked at random.
        /// </summary>
        public Vector2 GetRandomSpawnPoint()
        {
            return spawnPoints[App.Random.Next(spawnPoints.Count)];
        }

        /// <summary>
        /// Objects registered here are deleted with the level.
        /// </summary>
        public void AddObject(GameObject pObject)
        {
            objects.Add(pObject);
        }

        public void RemoveObject(GameObject pObject)
        {
            objects.Remove(pObject);
        }

        /// <summary>
        /// Adds a decal on the floor, under the characters. Position is in game pixels.
        /// </summary>
        public void CreateDecal(Rectangle pFrame, Vector2 pPosition, float pScale, Color pColor, float pRotation)
        {
            decals.Add(new Decal(pFrame, pPosition, pScale, pColor, pRotation));
            if (decals.Count > MAX_DECALS)
            {
                decals.RemoveAt(levelDecalCount);
            }
        }

        public override void Update(float dt)
        {
            // Nothing moves while the level is disabled.
            World.Step(dt);
            base.Update(dt);
        }

        protected override void Draw(int pPass)
        {
            switch (pPass)
            {
                case (int)RenderLayerEnum.DIFFUSE:
                    DrawTiles(floorTexture, wallTexture, true);
                    foreach (Renderer.PointLight light in lights)
                    {
                        App.Renderer.DrawLight(light);
                    }
                    break;

                case (int)RenderLayerEnum.NORMAL:
                    DrawTiles(floorNormal, wallNormal, false);
                    break;

                default:
                    break;
            }
            base.Draw(pPass);
        }

        /// <summary>
        /// Floor, then decals, then walls, as the editor draws them but twice as large.
        /// </summary>
        private void DrawTiles(Texture2D pFloor, Texture2D pWall, bool pDecals)
        {
            for (int i = 0; i < floorLayer.Length; i++)
            {
                Vector2 textureIndex = Calculator.IndexToPos(floorLayer[i].X, 16) * 32;
                App.Renderer.DrawTexture(pFloor, Calculator.IndexToPos(i, width) * 64 + new Vector2(32), new Rectangle((int)textureIndex.X, (int)textureIndex.Y, 32, 32), Color.Silver, MathHelper.PiOver2 * floorLayer[i].Y, 2f, new Vector2(.5f));
            }

            if (pDecals)
            {
                foreach (Decal d in decals)
                {
                    App.Renderer.DrawTexture(decalTexture, d.Position, d.Frame, d.Color, d.Rotation, d.Scale, new Vector2(.5f));
                }
            }

            for (int i = 0; i < wallLayer.Length; i++)
            {
                if (wallLayer[i].X > -1)
                {
                    Vector2 textureIndex = Calculator.IndexToPos(wallLayer[i].X, 16) * 32;
                    App.Renderer.DrawTexture(pWall, Calculator.IndexToPos(i, width) * 64 + new Vector2(32), new Rectangle((int)textureIndex.X, (int)textureIndex.Y, 32, 32), Color.White, MathHelper.PiOver2 * wallLayer[i].Y, 2f, new Vector2(.5f));
                }
            }
        }

        public override void OnDelete()
        {
            foreach (Body wall in walls)
            {
                World.RemoveBody(wall);
            }
            walls.Clear();

            // Ragdolls take themselves off the current level's list when deleted, so a copy is
            // walked.
            foreach (GameObject o in objects.ToArray())
            {
                o.Delete();
            }
            objects.Clear();

            // Guns, bullets and the rest in this level's world go with it. Deleted objects drop out
            // of GetObject, so the index only moves past the ones that stay.
            Scene scene = App.SceneManager.GetScene(Main.SCENE_GAME);
            PhysicsObject physicsObject;
            int i = 0;
            while ((physicsObject = (PhysicsObject)scene.GetObject(typeof(PhysicsObject), i)) != null)
            {
                if (physicsObject.World == World)
                {
                    physicsObject.Delete();
                }
                else
                {
                    i++;
                }
            }

            if (pointer == this)
            {
                pointer = null;
            }
            base.OnDelete();
        }
    }
}
