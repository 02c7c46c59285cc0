/*
 * Tests on a level file as the editor writes it and as the game loads it, all through the shared
 * game fixture and a "levels" folder in its working directory. The first test makes the editor
 * read "core" and write a copy. It then parses that copy for the grid width, the wall cells and
 * the entity lines. A fresh Level loaded from the copy must match them in static bodies, spawn
 * points and dynamic objects, and must keep a thrown crate out of a wall. The second test saves
 * "arena" twice through the editor, clearing the level between the two saves, and requires each
 * copy to equal the original line for line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assypeli.Editor;
using FarseerPhysics.Dynamics;
using Gamelib;
using Microsoft.Xna.Framework;
using Xunit;

namespace Assypeli.Tests
{
    [Collection("Game")]
    public class LevelTests
    {
        private readonly GameFixture game;

        public LevelTests(GameFixture pGame)
        {
            game = pGame;
        }

        /// <summary>
        /// Looked up in the editor scene on every read rather than cached, so each use gets
        /// whatever LevelEditor that scene holds at the time.
        /// </summary>
        private static LevelEditor Editor
        {
            get { return (LevelEditor)App.SceneManager.GetScene(Main.SCENE_EDITOR).GetObject(typeof(LevelEditor), 0); }
        }

        [Fact]
        public void LevelLoadsTheWallsSpawnPointsAndObjectsTheEditorWrote()
        {
            Editor.ReadFile("core");
            Editor.WriteFile("written");
            string[] lines = File.ReadAllLines("levels/written.lvl");
            int width = Convert.ToInt32(lines[0].Split('|')[0]);
            string[] walls = lines[4].Split('*');
            string[][] entities = lines.Skip(7 + Convert.ToInt32(lines[5])).Select(l => l.Split('|')).ToArray();

            // As the main menu does it: the old level goes, the new one is loaded into scene 1.
            if (Level.GetPointer() != null)
            {
                Level.GetPointer().Delete();
            }
            Level level = new Level();
            level.AddToScene(Main.SCENE_GAME);
            level.Load("levels/written.lvl");
            game.Frame();
            // After one frame, the new level has to be the one Level.GetPointer returns.
            Assert.Same(level, Level.GetPointer());

            // A ray along the middle of each row meets a static body in each wall cell and
            // nowhere else.
            for (int row = 0; row < width; row++)
            {
                // Cells are stored row by row, so with width 20 the cell at row 2, column 5 is
                // walls[45]. A first field of "-1" marks an empty cell.
                List<int> expected = Enumerable.Range(0, width).Where(x => walls[row * width + x].Split('|')[0] != "-1").ToList();
                List<int> hit = new List<int>();
                // The callback returns 1, so the ray is never clipped and reports every fixture
                // along the row, not just the nearest.
                level.World.RayCast((f, p, n, fr) =>
                {
                    if (f.Body.BodyType == BodyType.Static)
                    {
                        // The column is the floor of the body's X, which takes it that a wall body
                        // sits inside its own one-metre cell.
                        hit.Add((int)Math.Floor(f.Body.Position.X));
                    }
                    return 1;
                }, new Vector2(-1, row + .5f), new Vector2(width + 1, row + .5f));
                // A cell can be reported more than once, so duplicates are dropped and the result
                // is sorted before it is compared with the ascending expected list.
                Assert.Equal(expected, hit.Distinct().OrderBy(x => x).ToList());
            }

            // Spawn points come back in metres, one editor tile (32 pixels) to the metre.
            List<Vector2> spawns = entities.Where(e => e[0] == "Spawnpoint").Select(e => Converter.V2FromString(e[1]) / 32f).ToList();
            Assert.NotEmpty(spawns);
            HashSet<Vector2> picked = new HashSet<Vector2>();
            for (int i = 0; i < 200; i++)
            {
                // Two hundred random draws should reach every spawn point. Because the picks go
                // into a set, two identical spawn lines in the file would make the comparison
                // below fail.
                picked.Add(level.GetRandomSpawnPoint());
            }
            Assert.Equal(spawns.OrderBy(v => v.X).ThenBy(v => v.Y), picked.OrderBy(v => v.X).ThenBy(v => v.Y));

            // One LevelObject in the game scene for each dynamic object, at twice its editor
            // position in game pixels.
            List<Vector2> objects = entities.Where(e => e[0] == "DynamicObject").Select(e => Converter.V2FromString(e[1]) * 2f).ToList();
            List<Vector2> made = new List<Vector2>();
            for (int i = 0; App.SceneManager.GetScene(Main.SCENE_GAME).GetObject(typeof(LevelObject), i) != null; i++)
            {
                made.Add(((LevelObject)App.SceneManager.GetScene(Main.SCENE_GAME).GetObject(typeof(LevelObject), i)).Position);
            }
            Assert.Equal(objects.Count, made.Count);
            foreach (Vector2 o in objects)
            {
                // Each expected position must have a made object within one game pixel. Object
                // counts were already matched above.
                Assert.Contains(made, m => Vector2.Distance(m, o) < 1f);
            }

            // A crate thrown from a spawn point at the nearest wall to its left stays this side of
            // it while the level runs.
            Vector2 spawn = spawns[0];
            // Finds the last wall column left of the spawn in its row. Last throws if that row has
            // no wall there. For a spawn at (5.5, 3), columns 0 to 4 of row 3 are checked.
            int wallX = Enumerable.Range(0, (int)spawn.X).Last(x => walls[(int)spawn.Y * width + x].Split('|')[0] != "-1");
            // The position is in game pixels at 64 to the metre. An editor point (160, 96) is (5,
            // 3) in metres and (320, 192) here, matching the doubling used for objects above.
            LevelObject crate = new LevelObject(level.World, spawn * 64f, 0f, 0, 1f);
            crate.Body.LinearVelocity = new Vector2(-10f, 0f);
            for (int i = 0; i < 120; i++)
            {
                // The level is stepped directly instead of through the scene manager.
                level.Update(1 / 60f);
            }
            // wallX + 1 is the right edge of the wall cell, so the crate must end up wholly on the
            // spawn's side of it.
            Assert.True(crate.Body.Position.X > wallX + 1, "the crate went into the wall at x " + wallX + ": " + crate.Body.Position);
        }

        [Fact]
        public void EditorSaveAndOpenKeepTilesDecalsAndEntities()
        {
            string[] original = File.ReadAllLines("levels/arena.lvl");
            Assert.NotEqual("0", original[5]);
            Assert.Contains(original, l => l.StartsWith("Spawnpoint"));
            Assert.Contains(original, l => l.StartsWith("LightSource"));
            Assert.Contains(original, l => l.StartsWith("DynamicObject"));

            Editor.ReadFile("arena");
            Editor.WriteFile("copy");
            // Clearing before the second read means the second copy can only come from what the
            // first copy holds.
            Editor.ClearLevel(8);
            Editor.ReadFile("copy");
            Editor.WriteFile("copy2");

            // Comparing both copies with the original catches anything lost either by a write or
            // by a read that follows a clear.
            Assert.Equal(original, File.ReadAllLines("levels/copy.lvl"));
            Assert.Equal(original, File.ReadAllLines("levels/copy2.lvl"));
        }
    }
}
