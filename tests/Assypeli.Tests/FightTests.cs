using System.Linq;
using FarseerPhysics.Dynamics;
using Gamelib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Assypeli.Tests
{
    [Collection("Game")]
    public class FightTests
    {
        private readonly GameFixture game;

        public FightTests(GameFixture pGame)
        {
            game = pGame;
        }

        private static Weapon GunOf(Player pPlayer)
        {
            return App.SceneManager.GetScene(Main.SCENE_GAME).Objects.OfType<Weapon>().Single(w => w.Owner == pPlayer && !w.Deleted);
        }

        /// <summary>
        /// Moves a whole ragdoll, and the gun it holds, so that its body pLimb lands on pTarget.
        /// </summary>
        private static void Move(Ragdoll pRagdoll, Weapon pGun, int pLimb, Vector2 pTarget)
        {
            Vector2 delta = pTarget - pRagdoll.Limbs[pLimb].Position;
            foreach (Body b in pRagdoll.Limbs.Concat(new[] { pGun.Body }))
            {
                b.Position += delta;
                b.LinearVelocity = Vector2.Zero;
            }
        }

        [Fact]
        public void ShotsHitTheOtherPlayerAndCreditTheShooterButNeverHitHim()
        {
            game.StartGame();
            Player shooter = game.Player(0), target = game.Player(1);
            int kills = shooter.Kills, deaths = target.Deaths;
            // A new gun is ready to fire after a second.
            for (int i = 0; i < 60; i++)
            {
                game.Frame();
            }
            // The target's chest is put in the line of fire, most of a metre away.
            Weapon gun = GunOf(shooter);
            Move(target.Character, GunOf(target), 1, gun.Body.Position + Calculator.RadToV2(gun.Body.Rotation) * 0.8f);

            Keys fire = GameSettings.KeyboardControls[0, Player.KEYS_WEAPFIRE];
            for (int i = 0; i < 20 && target.Character.Health == 1f; i++)
            {
                game.Frame(fire);
            }
            game.Frame();
            Assert.True(target.Character.Health < 1f);
            Assert.Equal(1f, shooter.Character.Health);

            // The hit is remembered, so the death by bleeding that follows is the shooter's kill.
            target.Character.Health = 0.0001f;
            game.Frame();
            Assert.Equal(kills + 1, shooter.Kills);
            Assert.Equal(deaths + 1, target.Deaths);
        }

        [Fact]
        public void AnIncapacitatorDartReachesTheOtherPlayerAndMakesHimDropHisGun()
        {
            game.StartGame();
            Player shooter = game.Player(0), target = game.Player(1);
            shooter.SetWeapons(18);
            for (int i = 0; i < 60; i++)
            {
                game.Frame();
            }
            Weapon gun = GunOf(shooter), targetGun = GunOf(target);
            Move(target.Character, targetGun, 1, gun.Body.Position + Calculator.RadToV2(gun.Body.Rotation) * 0.8f);

            // The dart's start force carries it there within half a second.
            Keys fire = GameSettings.KeyboardControls[0, Player.KEYS_WEAPFIRE];
            for (int i = 0; i < 30 && targetGun.Owner != null; i++)
            {
                game.Frame(fire);
            }
            Assert.Null(targetGun.Owner);
        }

        [Fact]
        public void ALimbPulledPastItsJointsBreakpointComesOff()
        {
            game.StartGame();
            Ragdoll ragdoll = game.Player(0).Character;
            Assert.True(ragdoll.CanShoot);

            // The gun hand (limb 9) is torn away from the lower arm (limb 7).
            Vector2 away = Vector2.Normalize(ragdoll.Limbs[9].Position - ragdoll.Limbs[7].Position);
            ragdoll.Limbs[9].ApplyForce(away * 5000f);
            for (int i = 0; i < 30; i++)
            {
                game.Frame();
            }

            Assert.False(ragdoll.CanShoot);
            Assert.True(Vector2.Distance(ragdoll.Limbs[9].Position, ragdoll.Limbs[7].Position) > 0.5f);
        }

        [Fact]
        public void ATentaclePulledOffAHunterComesOff()
        {
            game.OpenGame();
            Player hunter = game.Player(0);
            hunter.CharacterTextureName = "Hunter";
            hunter.Respawn();
            Ragdoll ragdoll = hunter.Character;

            // Limb 16, the first segment of the first tentacle, is torn away from the head (limb 3).
            Vector2 away = Vector2.Normalize(ragdoll.Limbs[16].Position - ragdoll.Limbs[3].Position);
            ragdoll.Limbs[16].ApplyForce(away * 5000f);
            for (int i = 0; i < 30; i++)
            {
                game.Frame();
            }

            Assert.True(Vector2.Distance(ragdoll.Limbs[16].Position, ragdoll.Limbs[3].Position) > 0.5f);
        }

        [Fact]
        public void EmpBesideADroppedGunPassesOverItAndEmptiesTheOtherPlayersClip()
        {
            game.StartGame();
            Player holder = game.Player(0), dropper = game.Player(1);
            Weapon dropped = GunOf(dropper);
            dropper.Character.DropGun();
            game.Frame();
            Assert.Null(dropped.Owner);

            // The pulse's 4 m reach takes in both the gun on the floor and the other player's gun.
            Move(holder.Character, GunOf(holder), 1, dropped.Body.Position + new Vector2(1, 0));
            new EMPParticle(dropped.World, dropped.Position, Vector2.Zero, dropper);
            game.Frame();
            game.Frame();

            Assert.Equal(0, holder.GetCurrentWeapon().ammoState);
        }

        [Fact]
        public void PlayersSpawnedOnOnePointComeApartAndEachMovesAlone()
        {
            game.OpenGame();
            Player first = game.Player(0), second = game.Player(1);
            first.Respawn();
            // Spawn points are picked at random: the second player respawns until he lands on the
            // first one's.
            do
            {
                second.Respawn();
            } while (second.Character.Limbs[0].Position != first.Character.Limbs[0].Position);
            for (int i = 0; i < 90; i++)
            {
                game.Frame();
            }
            Assert.True(Vector2.Distance(first.Character.Limbs[1].Position, second.Character.Limbs[1].Position) > 0.6f);

            foreach (Body b in first.Character.Limbs.Concat(second.Character.Limbs))
            {
                b.LinearVelocity = Vector2.Zero;
            }
            Vector2 start = second.Character.Limbs[1].Position;
            for (int i = 0; i < 30; i++)
            {
                game.Frame(GameSettings.KeyboardControls[0, Player.KEYS_THROTTLE]);
            }
            Assert.True(Vector2.Distance(start, second.Character.Limbs[1].Position) < 0.05f);
        }
    }
}
