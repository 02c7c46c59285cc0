// Stand-in for the Gamelib engine layer's sound player, written on MonoGame's SoundEffect from the
// calls in src/.
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Gamelib
{
    public class AudioPlayer
    {
        /// <summary>
        /// 0..1; every sound, looped instances included, follows it.
        /// </summary>
        public float MasterVolume
        {
            get { return SoundEffect.MasterVolume; }
            set { SoundEffect.MasterVolume = MathHelper.Clamp(value, 0f, 1f); }
        }

        public void PlaySound(SoundEffect pSound)
        {
            pSound.Play();
        }

        /// <summary>
        /// Plays a sound heard from a point in the world; pitch is -1..1.
        /// </summary>
        public void PlaySound(SoundEffect pSound, Vector2 pPosition, float pVolume, float pPitch, float pRange, int pFalloff)
        {
            float volume = MathHelper.Clamp(pVolume * CalculateVolume(pPosition, pRange, pFalloff), 0f, 1f);
            if (volume > 0)
            {
                pSound.Play(volume, MathHelper.Clamp(pPitch, -1f, 1f), 0f);
            }
        }

        /// <summary>
        /// 1 at the centre of the nearest view of an active scene, falling to 0 at pRange world
        /// pixels from it, as (1 - distance / range) to the power of pFalloff.
        /// </summary>
        public static float CalculateVolume(Vector2 pPosition, float pRange, int pFalloff)
        {
            float nearest = float.MaxValue;
            foreach (Camera camera in App.SceneManager.ActiveScenes.SelectMany(s => s.Objects.OfType<Camera>()))
            {
                nearest = Math.Min(nearest, Vector2.Distance(pPosition, new Vector2(camera.Transform.Position.X, camera.Transform.Position.Y)));
            }
            return nearest >= pRange ? 0f : (float)Math.Pow(1 - nearest / pRange, pFalloff);
        }
    }
}
