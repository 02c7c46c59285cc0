/*
 * Tests grenades, a mine and flames against the second player's ragdoll. xUnit builds a new
 * instance for each test, so the constructor puts a fresh Level into the game scene, activates
 * that scene, shows both character menus and runs one frame. Dispose then hands control back to
 * the main menu. The grenade takes a position in the same units as the ragdoll's Position, while
 * the mine and the flame take that position times 64.
 */
using System;
using System.Linq;
using Gamelib;
using Microsoft.Xna.Framework;
using Xunit;

namespace Assypeli.Tests
{
    /// <summary>
    /// Grenades and flames against a player's ragdoll, in a fresh level as the main menu's Play
    /// makes it: both players wait in their character menus with their preview ragdolls.
    /// </summary>
    [Collection("Game")]
    public class ProjectileTests : IDisposable
    {
        private readonly GameFixture game;
        private readonly Level level;
        private readonly Player shooter;
        private readonly Player victim;

        public ProjectileTests(GameFixture pGame)
        {
            game = pGame;
            // Any level already loaded is removed first, so each test starts from an empty world
            // of its own.
            if (Level.GetPointer() != null)
            {
                Level.GetPointer().Delete();
            }
            level = new Level();
            level.AddToScene(Main.SCENE_GAME);
            App.SceneManager.ActivateScene(Main.SCENE_GAME);
            shooter = (Player)App.SceneManager.GetScene(Main.SCENE_GAME).GetObject(typeof(Player), 0);
            victim = (Player)App.SceneManager.GetScene(Main.SCENE_GAME).GetObject(typeof(Player), 1);
            shooter.ShowCharacterMenu();
            victim.ShowCharacterMenu();
            // One frame lets the new level and the menus settle before a test reads a player's
            // Character.
            game.Frame();
        }

        public void Dispose()
        {
            // Back to the main menu, as Escape does.
            App.SceneManager.DeactivateScene(Main.SCENE_GAME);
            App.SceneManager.ActivateScene(Main.SCENE_MENU);
        }

        /// <summary>
        /// Walks the game scene's objects of the same type by index until GetObject returns null.
        /// It compares references, so it reports whether this very object has been removed.
        /// </summary>
        private static bool InGame(GameObject pObject)
        {
            Scene scene = App.SceneManager.GetScene(Main.SCENE_GAME);
            for (int i = 0; scene.GetObject(pObject.GetType(), i) != null; i++)
            {
                if (scene.GetObject(pObject.GetType(), i) == pObject)
                {
                    return true;
                }
            }
            return false;
        }

        [Fact]
        public void ExplosionBesideRagdollHurtsItAndCreditsTheShooter()
        {
            Ragdoll target = victim.Character;
            // With health this low, the blast is expected to kill, and the kill then appears in
            // the shooter's Kills.
            target.Health = 0.05f;
            int kills = shooter.Kills;

            new Grenade(level.World, target.Position + new Vector2(0.3f, 0), 0, shooter);
            game.Frame();

            Assert.True(target.Health < 0.05f);
            Assert.Equal(kills + 1, shooter.Kills);
        }

        [Fact]
        public void GrenadeExplodesAfterItsFuseAndNotBefore()
        {
            Ragdoll target = victim.Character;
            Grenade grenade = new Grenade(level.World, target.Position + new Vector2(0.6f, 0), 1, shooter);

            // Fifty-four frames at 1/60 s each is 0.9 s and the next twelve bring it to 1.1 s, so
            // together they bracket the moment the blast is expected.
            for (int i = 0; i < 54; i++)
            {
                game.Frame();
            }
            Assert.True(InGame(grenade));
            Assert.Equal(1f, target.Health);

            for (int i = 0; i < 12; i++)
            {
                game.Frame();
            }
            Assert.False(InGame(grenade));
            Assert.True(target.Health < 1f);
        }

        [Fact]
        public void MineUnderARagdollExplodesOnce()
        {
            Scene scene = App.SceneManager.GetScene(Main.SCENE_GAME);
            // A snapshot of the existing systems, so that Except below counts only the ones the
            // blast creates.
            ParticleSystem[] before = scene.Objects.OfType<ParticleSystem>().ToArray();

            // The trigger ring reaches many of the ragdoll's limbs in the same step.
            new Mine(level.World, victim.Character.Position * 64, Vector2.Zero, shooter);
            // Many limbs can touch the trigger in this one step, yet exactly two new systems must
            // appear.
            game.Frame();

            // One blast makes one fire and one smoke system.
            Assert.Equal(2, scene.Objects.OfType<ParticleSystem>().Except(before).Count());
        }

        [Fact]
        public void FlameBurnsRagdollWithoutBleeding()
        {
            Ragdoll target = victim.Character;
            // The flame starts 40 pixels to the left of the ragdoll and drifts slowly right into
            // it.
            FlameParticle flame = new FlameParticle(level.World, target.Position * 64 - new Vector2(40, 0), new Vector2(0.1f, 0), 0, 0, shooter);
            // Unlike the grenade and the mine, the flame is put into the scene explicitly.
            flame.AddToScene(Main.SCENE_GAME);

            for (int i = 0; i < 20; i++)
            {
                game.Frame();
            }

            Assert.True(target.Health < 1f);
            // Each limb's UserData is cast to its ParticleSystem. No limb may be emitting, which
            // is how a burn without bleeding is checked.
            Assert.DoesNotContain(target.Limbs, l => ((ParticleSystem)l.UserData).IsEmitting);
        }
    }
}
