/*
 * Sorts sosig weapons into five size classes and maps each class to its configured size
 * multiplier. Classify applies a fixed rule order and the first match wins: non-guns are Other,
 * then come the forced ItemID lists, then Rotwiener detection from enemy rosters and Zosig ammo,
 * and finally the ordnance, handgun and default long-gun rules; each match also sets a
 * human-readable reason. The state is static and shared: Plugin re-parses the ID lists and
 * ordnance ammo set whenever their settings change, and the roster caches are rebuilt lazily from
 * IM's enemy templates whenever their count changes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using FistVR;

namespace SosigGunScale
{
    /// <summary>
    /// Other covers every non-gun weapon; MultiplierFor sends it to OtherWeaponMultiplier.
    /// </summary>
    internal enum WeaponClass
    {
        Handgun,
        LongGun,
        Ordnance,
        Rotweiner,
        Other,
    }

    /// <summary>Sorts sosig weapons into size classes.</summary>
    internal static class WeaponClassifier
    {
        /// <summary>
        /// Filled only by ParseOrdnanceAmmoTypes; it stays empty if every configured name is
        /// invalid.
        /// </summary>
        private static readonly HashSet<SosigWeapon.SosiggunAmmoType> s_ordnanceAmmo = new HashSet<SosigWeapon.SosiggunAmmoType>();
        internal static readonly ItemIdList HandgunIds = new ItemIdList();
        internal static readonly ItemIdList LongGunIds = new ItemIdList();
        internal static readonly ItemIdList OrdnanceIds = new ItemIdList();
        internal static readonly ItemIdList RotweinerIds = new ItemIdList();

        /// <summary>
        /// Rebuilds the set from scratch; names are matched case-insensitively, so "rocket" parses
        /// as Rocket, and invalid names are warned about and skipped without dropping the valid
        /// ones.
        /// </summary>
        internal static void ParseOrdnanceAmmoTypes(string raw)
        {
            s_ordnanceAmmo.Clear();
            foreach (var part in (raw ?? "").Split(','))
            {
                string trimmed = part.Trim();
                if (trimmed.Length == 0) continue;
                try
                {
                    s_ordnanceAmmo.Add((SosigWeapon.SosiggunAmmoType)Enum.Parse(typeof(SosigWeapon.SosiggunAmmoType), trimmed, true));
                }
                catch (ArgumentException)
                {
                    // Guarded because the parser can run before Plugin.Log is assigned.
                    if (Plugin.Log != null)
                        Plugin.Log.LogWarning("OrdnanceAmmoTypes: '" + trimmed + "' isn't a sosig ammo type. Valid: " +
                            string.Join(", ", Enum.GetNames(typeof(SosigWeapon.SosiggunAmmoType))));
                }
            }
        }

        /// <summary>
        /// Any class not listed, in practice Other, falls through to OtherWeaponMultiplier.
        /// </summary>
        internal static float MultiplierFor(WeaponClass c)
        {
            switch (c)
            {
                case WeaponClass.Handgun:   return Plugin.HandgunMultiplier.Value;
                case WeaponClass.LongGun:   return Plugin.LongGunMultiplier.Value;
                case WeaponClass.Ordnance:  return Plugin.OrdnanceMultiplier.Value;
                case WeaponClass.Rotweiner: return Plugin.RotweinerMultiplier.Value;
                default:                    return Plugin.OtherWeaponMultiplier.Value;
            }
        }

        /// <summary>
        /// Forced lists are checked in the order Rotwiener, Ordnance, Handgun, LongGun, so an ID
        /// listed in two lists takes the earlier class. Every path assigns reason before returning.
        /// </summary>
        internal static WeaponClass Classify(SosigWeaponPlayerInterface swpi, SosigWeapon w, string itemId, GunMeasurements m, out string reason)
        {
            if (w.Type != SosigWeapon.SosigWeaponType.Gun)
            {
                // For example a melee weapon gets the reason "melee".
                reason = w.Type.ToString().ToLowerInvariant();
                return WeaponClass.Other;
            }

            if (RotweinerIds.Contains(itemId)) { reason = "listed in RotweinerItemIDs"; return WeaponClass.Rotweiner; }
            if (OrdnanceIds.Contains(itemId)) { reason = "listed in OrdnanceItemIDs"; return WeaponClass.Ordnance; }
            if (HandgunIds.Contains(itemId))  { reason = "listed in HandgunItemIDs"; return WeaponClass.Handgun; }
            if (LongGunIds.Contains(itemId))  { reason = "listed in LongGunItemIDs"; return WeaponClass.LongGun; }

            // Must run before the roster checks; when IM is unavailable it does nothing and the
            // caches may still be null, which the checks below allow for.
            RefreshEnemyRosters();

            // Weapons carried by enemy templates of the Rotwiener category. Checked ahead of the
            // ordnance rules so those can't claim them.
            if (s_rotweinerWeapons != null && s_rotweinerWeapons.Contains(itemId))
            {
                reason = "carried by Rotwiener creatures";
                return WeaponClass.Rotweiner;
            }

            // Zosig-ammo guns that no enemy template carries, other than the Sosiggun_MF_ ones.
            if ((s_anyEnemyWeapons == null || !s_anyEnemyWeapons.Contains(itemId))
                && w.AmmoType == SosigWeapon.SosiggunAmmoType.Zosig
                && !itemId.StartsWith("Sosiggun_MF_", StringComparison.OrdinalIgnoreCase))
            {
                reason = "Zosig ammo type, not on any enemy roster";
                return WeaponClass.Rotweiner;
            }

            // Runs before the size and capacity rules, so a Rocket-ammo gun is ordnance however
            // small it is.
            if (s_ordnanceAmmo.Contains(w.AmmoType)) { reason = "ammo type " + w.AmmoType; return WeaponClass.Ordnance; }
            // Relies on the size enum's ordering, so any size at or above Massive qualifies.
            if (swpi.Size >= FVRPhysicalObject.FVRPhysicalObjectSize.Massive)
            {
                reason = "massive object"; return WeaponClass.Ordnance;
            }

            bool pistolAmmo = IsPistolAmmo(w.AmmoType);

            // With OrdnanceMinRounds at 90, a full-auto rifle-ammo gun with 100 shots per load is
            // ordnance, while one with 30 falls through to the later rules.
            if (w.isFullAuto && !pistolAmmo && w.AmmoType != SosigWeapon.SosiggunAmmoType.AntiMateriel
                && w.ShotsPerLoad >= Plugin.OrdnanceMinRounds.Value)
            {
                reason = string.Format("full-auto, {0} rounds per load", w.ShotsPerLoad);
                return WeaponClass.Ordnance;
            }

            float kj = ProjectileEnergyKJ(w);
            // If Mass is 0.01 and MuzzleVelocityBase is 900, energy is 0.5·0.01·900²/1000 = 4.05,
            // below the default 9, so the gun is not ordnance. A threshold of 0 makes every
            // Rifle-ammo gun reaching this rule ordnance.
            if (w.AmmoType == SosigWeapon.SosiggunAmmoType.Rifle && kj >= Plugin.AntiMaterielMinEnergyKJ.Value)
            {
                reason = string.Format("sniper round with {0:0.0} kJ", kj);
                return WeaponClass.Ordnance;
            }

            // Without a measured mesh the length is not used, so such guns can never be handgun by
            // this rule; with the default 0.22, a 0.20 m pistol is a handgun and a 0.30 m one
            // becomes a long gun.
            if (pistolAmmo && m.HasMesh && m.Length <= Plugin.HandgunMaxLength.Value)
            {
                reason = string.Format("pistol ammo, {0:0.000} m long", m.Length);
                return WeaponClass.Handgun;
            }

            reason = "default";
            return WeaponClass.LongGun;
        }

        internal static bool IsPistolAmmo(SosigWeapon.SosiggunAmmoType t)
        {
            // Exactly these three ammo types count as pistol ammo.
            return t == SosigWeapon.SosiggunAmmoType.Pistol9mm || t == SosigWeapon.SosiggunAmmoType.Pistol556 || t == SosigWeapon.SosiggunAmmoType.Pistol45ACP;
        }

        internal static float ProjectileEnergyKJ(SosigWeapon w)
        {
            // A missing projectile or ballistic component yields 0, which fails any positive
            // energy threshold.
            if (w.Projectile == null) return 0f;
            var bp = w.Projectile.GetComponent<BallisticProjectile>();
            if (bp == null) return 0f;
            return 0.5f * bp.Mass * bp.MuzzleVelocityBase * bp.MuzzleVelocityBase / 1000f;
        }

        // Weapons carried by Rotwiener-category enemy templates, and by any enemy template at all.
        private static HashSet<string> s_rotweinerWeapons;
        private static HashSet<string> s_anyEnemyWeapons; // every weapon on any roster (any creature type)
        /// <summary>
        /// Starting at -1 guarantees the first call rebuilds the caches, even when there are zero
        /// templates.
        /// </summary>
        private static int s_templateCountSeen = -1;

        private static void RefreshEnemyRosters()
        {
            IM im = IM.Instance;
            // Returns without touching the caches, so they keep whatever the last successful
            // rebuild produced, or null.
            if (im == null || im.odicSosigObjsByID == null) return;
            int count = im.odicSosigObjsByID.Count;
            // Rebuild only when the number of enemy templates has changed since the last rebuild.
            if (count == s_templateCountSeen) return;
            s_templateCountSeen = count;

            // New sets are built and swapped in at the end, so readers never see a half-filled
            // cache.
            var rots = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var any = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var kvp in im.odicSosigObjsByID)
            {
                var t = kvp.Value;
                if (t == null) continue;
                // Every template adds to the any-roster set; only Rotwieners-category templates
                // add to the Rotwiener set.
                bool isRot = t.SosigEnemyCategory == SosigEnemyCategory.Rotwieners;
                AddWeapons(t.WeaponOptions, isRot, rots, any);
                AddWeapons(t.WeaponOptions_Secondary, isRot, rots, any);
                AddWeapons(t.WeaponOptions_Tertiary, isRot, rots, any);
            }
            s_rotweinerWeapons = rots;
            s_anyEnemyWeapons = any;

            // Logs once per rebuild rather than once per classification.
            if (Plugin.LogClassification.Value)
            {
                var names = new List<string>(rots);
                names.Sort(StringComparer.OrdinalIgnoreCase);
                var sb = new StringBuilder();
                sb.AppendFormat("[Catalog] {0} enemy templates, {1} distinct weapons. Carried by Rotwiener creatures: ",
                    count, any.Count);
                sb.Append(names.Count > 0 ? string.Join(", ", names.ToArray()) : "(none found)");
                Plugin.Log.LogInfo(sb.ToString());
            }
        }

        /// <summary>
        /// Null lists and null or empty entries are skipped, so a template with a missing option
        /// list is still processed.
        /// </summary>
        private static void AddWeapons(List<FVRObject> list, bool isRot,
            HashSet<string> rots, HashSet<string> any)
        {
            if (list == null) return;
            foreach (var o in list)
            {
                if (o == null || string.IsNullOrEmpty(o.ItemID)) continue;
                any.Add(o.ItemID);
                if (isRot) rots.Add(o.ItemID);
            }
        }
    }
}
