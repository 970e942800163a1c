using System.Collections.Generic;
using FistVR;
using UnityEngine;

namespace SosigGunScale
{
    /// <summary>
    /// Gives sosig guns that have no recoil profile a shared neutral (zero-recoil) one.
    /// Guns that already have a profile are left untouched.
    /// </summary>
    internal static class RecoilProfileFix
    {
        private static SosigWeaponRecoilProfile s_neutral;

        /// <summary>
        /// Returns true when the weapon lacked a profile, whether or not one was given. Returns
        /// false when the mod is inactive, no weapon is found, or a profile already exists.
        /// </summary>
        internal static bool Apply(SosigWeaponPlayerInterface swpi)
        {
            if (!Plugin.IsActive) return false;

            var w = swpi.W != null ? swpi.W : swpi.GetComponent<SosigWeapon>();
            if (w == null || w.RecoilP != null) return false;

            if (!Plugin.FixMissingRecoilProfile.Value) return true; // handled, just leave it as it is

            // One instance is created lazily and shared by every gun. DontUnloadUnusedAsset keeps
            // it through unused-asset unloads.
            if (s_neutral == null)
            {
                s_neutral = ScriptableObject.CreateInstance<SosigWeaponRecoilProfile>();
                s_neutral.name = "SosigGunScale_NeutralRecoil";
                s_neutral.hideFlags = HideFlags.DontUnloadUnusedAsset;
                s_neutral.RecoilPerShot = Vector4.zero;
                s_neutral.RecoilRecoveryMults = Vector3.one;
                s_neutral.PlayerAltGripMult = 1f;
            }

            w.RecoilP = s_neutral;

            string id = GunScaler.GetItemId(swpi);
            // Each ItemID is recorded once per session, so it is logged at most once.
            if (s_logged.Add(id) && Plugin.LogMeasurements.Value)
            {
                Plugin.Log.LogInfo("[Compat] " + id + " has no recoil profile; gave it a neutral (zero-recoil) one.");
            }
            return true;
        }

        private static readonly HashSet<string> s_logged = new HashSet<string>();
    }
}
