/*
 * Holds one weapon slot's runtime state: the cooldown, the ammo left in the clip and the reload
 * countdown, with limits read from Weapon's static tables by weapon index. Update advances the
 * timers each frame and raises one-frame flags, and reading CanShoot is what spends a round.
 */
using System;

namespace Assypeli
{
    public class WeaponData
    {
        public float firingState;
        public bool isReloading;
        public float reloadState;
        public int ammoState;

        public int weaponIndex;


        public bool isShooting;
        public bool HasFinishedReloading { get; private set; }
        public bool HasReloaded { get; private set; }

        public int Index { get { return weaponIndex; } }

        /// <summary>
        /// While reloading it reports progress rising from 0 to 1; otherwise it gives the fraction
        /// of the clip left, so 15 of 30 rounds gives 0.5.
        /// </summary>
        public float NormalizedClipState
        {
            get
            {
                if (isReloading)
                    return 1.0f - (reloadState / Weapon.reloadTimes[Index]);
                else return (float)ammoState / Weapon.ClipSizes[Index];
            }
        }

        public WeaponData(int pIndex)
        {
            weaponIndex = pIndex;
            // A starting cooldown of 1.0 means the first shot becomes possible only after one
            // second of Update calls.
            firingState = 1.0f;
            isReloading = false;
            reloadState = 0.0f;
            ammoState = Weapon.ClipSizes[pIndex];
        }



        public bool CanShoot
        {
            get
            {
                // Reading this property fires the weapon when it returns true. It takes one round
                // and adds the fire rate to the cooldown, so every read that returns true counts
                // as a shot.
                bool canShoot = !isReloading && firingState <= 0f;

                if (canShoot)
                {
                    ammoState--;
                    firingState += Weapon.fireRates[weaponIndex];
                }

                return canShoot;
            }
        }

        public string AmmoStatus
        {
            get
            {
                return string.Format("{0}/{1}", ammoState, Weapon.ClipSizes[weaponIndex]);
            }
        }

        public void Update(float dt)
        {

            // Both flags are cleared at the start of every Update, so each one is true only for
            // the call that set it.
            HasFinishedReloading = false;
            HasReloaded = false;

            //Weapon reloaded as soon as the firerate has gone to zero
            if (firingState > 0)
            {
                // The cooldown can step below zero, and the overshoot carries into the next shot:
                // -0.006 plus a 0.1 fire rate gives 0.094.
                firingState = firingState > 0 ? firingState - dt : 0;
                HasReloaded = firingState <= 0;
            }

            // An empty clip starts reloading in the same call, and this call's dt already reduces
            // the reload timer below.
            if (ammoState <= 0 && !isReloading)
            {
                isReloading = true;
                reloadState = Weapon.reloadTimes[weaponIndex];
            }

            if (isReloading)
            {
                reloadState = reloadState > 0 ? reloadState - dt : 0;

                if (reloadState <= 0)
                {
                    isReloading = false;
                    // The clip is refilled only when the countdown reaches zero, and it is full
                    // again within that same call.
                    ammoState = Weapon.ClipSizes[weaponIndex];
                    HasFinishedReloading = true;
                }

            }

        }

    }
}
