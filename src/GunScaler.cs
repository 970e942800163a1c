/*
 * Enlarges sosig-held guns when they are created and moves their hold point back along the barrel
 * so the larger stock clears the holder. TryScale runs from the patched Awake and works in this
 * order: it measures the unscaled meshes in the hold point's frame, then asks WeaponClassifier for
 * a class and multiplier. It then scales the root transform, the muzzle offsets and the particle
 * scaling mode, computes a stock shift, and hands that shift to a ScaledGunMarker. The shift table
 * keyed by weapon instance ID is shared state: RegisterShift and UnregisterShift write it, while
 * HoldPoint and GetShift read it from the patched hold code. Class and measurement logs are
 * written for the first instance of each item ID only.
 */
using System.Collections.Generic;
using FistVR;
using UnityEngine;

namespace SosigGunScale {
    public static class GunScaler {
        /// <summary>
        /// Stock shift in metres per SosigWeapon instance ID. Only positive shifts are stored, so a
        /// missing key means no shift.
        /// </summary>
        static readonly Dictionary<int, float> s_shiftByWeapon = new Dictionary<int, float>();
        /// <summary>
        /// Item IDs already seen. HashSet.Add returns true only for the first instance of an item,
        /// and only that instance is logged.
        /// </summary>
        static readonly HashSet<string> s_loggedItemIds = new HashSet<string>();

        internal static void RegisterShift (int weaponId, float shift) {
            // A zero or negative shift removes the entry rather than storing it, so an empty table
            // lets HoldPoint skip the lookup through its Count check.
            if (shift > 0f) s_shiftByWeapon[weaponId] = shift;
            else s_shiftByWeapon.Remove(weaponId);
        }

        internal static void UnregisterShift (int weaponId) => s_shiftByWeapon.Remove(weaponId);

        /// <summary>
        /// Returns 0 for a null weapon or one with no registered shift, and callers treat 0 as no
        /// shift.
        /// </summary>
        internal static float GetShift (SosigWeapon w) =>
            w != null && s_shiftByWeapon.TryGetValue(w.GetInstanceID(), out float s) ? s : 0f;

        /// Replaces the RecoilHolder.position read in the hold code. Shifting back
        /// along the barrel (recoilHolder forward) keeps the stock clear of the holder.
        public static Vector3 HoldPoint (SosigWeapon w, bool isInventorySlot) {
            Transform rh = w.RecoilHolder;
            Vector3 point = rh.position;
            // Inventory slots get the unshifted point unless the ShiftInInventorySlots setting is
            // on.
            if (isInventorySlot && !Plugin.ShiftInInventorySlots.Value) return point;
            // Subtracting forward moves the point toward the stock. For example, a shift of 0.15
            // places it 0.15 m behind the recoil holder along the barrel.
            if (s_shiftByWeapon.Count > 0 && s_shiftByWeapon.TryGetValue(w.GetInstanceID(), out float shift))
                point -= rh.forward * shift;
            return point;
        }

        /// <summary>
        /// Prefers the wrapper's ItemID. With no wrapper or an empty ID, a spawned object named
        /// "Rifle(Clone)" yields "Rifle".
        /// </summary>
        internal static string GetItemId (FVRPhysicalObject o) {
            if (o.ObjectWrapper != null && !string.IsNullOrEmpty(o.ObjectWrapper.ItemID))
                return o.ObjectWrapper.ItemID;
            // Without a wrapper, fall back to the prefab name.
            return o.gameObject.name.Replace("(Clone)", "").Trim();
        }

        /// Called from the patched FVRPhysicalObject.Awake, before vanilla's own
        /// awake code runs. recoilWasMissing is only reported in the measurement log.
        internal static void TryScale (SosigWeaponPlayerInterface swpi, bool recoilWasMissing) {
            if (!Plugin.IsActive) return;
            // A marker means this object was already scaled, so returning here keeps the
            // multiplication below from compounding.
            if (swpi.GetComponent<ScaledGunMarker>() != null) return;

            // Fall back to the component when W isn't assigned.
            SosigWeapon w = swpi.W != null ? swpi.W : swpi.GetComponent<SosigWeapon>();
            if (w == null) return;
            if (!Plugin.ShouldScaleType(w.Type)) return;

            string itemId = GetItemId(swpi);
            if (Plugin.IsExcluded(itemId)) return;

            Transform root = swpi.transform;
            // With no RecoilHolder, the weapon's own transform serves as the measuring frame.
            Transform rh = w.RecoilHolder != null ? w.RecoilHolder : w.transform;

            // Measuring happens before localScale changes below, so every extent is a vanilla
            // value.
            GunMeasurements m = Measure(swpi, w, rh);

            WeaponClass cls = WeaponClassifier.Classify(swpi, w, itemId, m, out string why);
            float scale = WeaponClassifier.MultiplierFor(cls);
            // Add runs even when class logging is off, so this first-instance flag also gates the
            // measurement log at the end of the method.
            bool first = s_loggedItemIds.Add(itemId);
            if (first && Plugin.LogClassification.Value)
                Plugin.Log.LogInfo(Mathf.Abs(scale - 1f) < 0.001f
                    ? $"[Class] {itemId}: {cls} ({why}), left at vanilla size"
                    : $"[Class] {itemId}: {cls} ({why}) -> x{scale:0.###}");

            // Classes with a multiplier of 1 are left at vanilla size.
            if (Mathf.Abs(scale - 1f) < 0.001f) return;

            // Scaling the root enlarges every child transform, mesh and collider with it.
            root.localScale *= scale;

            // Muzzle offsets are in the weapon's local space; scale them up to match
            // the bigger barrel.
            List<Vector3> offsets = w.MuzzleOffsetSets;
            // The list is changed in place, so the weapon's own offsets become scaled. A null list
            // is skipped.
            if (offsets != null)
                for (int i = 0; i < offsets.Count; i++) offsets[i] = offsets[i] * scale;

            if (Plugin.ScaleParticleEffects.Value)
                foreach (ParticleSystem ps in swpi.GetComponentsInChildren<ParticleSystem>(true)) {
                    ParticleSystem.MainModule main = ps.main;
                    // Local mode ignores parent transform scale while Hierarchy follows it, so
                    // switching makes effects grow with the gun. Systems already in another mode
                    // are left alone.
                    if (main.scalingMode == ParticleSystemScalingMode.Local)
                        main.scalingMode = ParticleSystemScalingMode.Hierarchy;
                }

            // Push the gun back out of the holder's arm, capped by MaxStockShift.
            float stockShift = 0f;
            // Only enlarged guns with measured meshes get a shift. For example, scale 1.5, rear
            // extent 0.3 m and compensation 1 give 0.5 * 0.3 * 1 = 0.15 m, which is then clamped
            // between 0 and MaxStockShift.
            if (scale > 1f && m.HasMesh) {
                stockShift = (scale - 1f) * m.RearExtent * Plugin.StockCompensation.Value;
                stockShift = Mathf.Clamp(stockShift, 0f, Plugin.MaxStockShift.Value);
            }

            // The marker keeps the item ID, applied scale and vanilla length for later logging and
            // holder handling. Bind receives the weapon and the computed shift.
            var marker = swpi.gameObject.AddComponent<ScaledGunMarker>();
            marker.ItemID = itemId;
            marker.AppliedScale = scale;
            marker.VanillaLength = m.Length;
            marker.Bind(w, stockShift);

            if (first && Plugin.LogMeasurements.Value)
                LogMeasurement(itemId, swpi, w, rh, m, scale, stockShift, recoilWasMissing);
        }

        /// Summarize the weapon in the hold point's own frame, before anything is scaled.
        static GunMeasurements Measure (SosigWeaponPlayerInterface swpi, SosigWeapon w, Transform rh) {
            // The default leaves HasMesh false and every extent 0, which is what a gun with no
            // qualifying renderer returns.
            var m = default(GunMeasurements);
            Vector3 origin = rh.position;
            // Corners are projected onto these axes relative to the hold point, so forward values
            // are negative behind it and positive ahead of it.
            Vector3 right = rh.right, up = rh.up, fwd = rh.forward;
            float minR = float.MaxValue, maxR = float.MinValue;
            float minU = float.MaxValue, maxU = float.MinValue;
            float minF = float.MaxValue, maxF = float.MinValue;

            // Laser and holo sight meshes don't count toward the gun's own size.
            Transform laserT = w.Laser != null ? w.Laser.transform : null;
            Transform scopeT = swpi.HoloSight != null ? swpi.HoloSight.transform : null;

            var corners = new Vector3[8];
            // Passing false skips inactive objects. Disabled renderers and anything other than
            // mesh or skinned mesh renderers are skipped below, so particle or line renderers add
            // no size.
            foreach (Renderer r in swpi.GetComponentsInChildren<Renderer>(false)) {
                if (!r.enabled) continue;
                if (!(r is MeshRenderer || r is SkinnedMeshRenderer)) continue;
                if (IsUnder(r.transform, laserT)) continue;
                if (IsUnder(r.transform, scopeT)) continue;

                // Moving the eight corners of the local bounds into world space fits a rotated
                // part more closely than its world-aligned bounds would.
                if (r is MeshRenderer) {
                    var mf = r.GetComponent<MeshFilter>();
                    // Local mesh bounds, moved to world space corner by corner.
                    if (mf == null || mf.sharedMesh == null) continue;
                    FillCorners(mf.sharedMesh.bounds, corners);
                    for (int i = 0; i < 8; i++)
                        corners[i] = r.transform.TransformPoint(corners[i]);
                } else {
                    // SMR.bounds is world-aligned and covers the posed mesh.
                    FillCorners(r.bounds, corners);
                }

                for (int i = 0; i < 8; i++) {
                    Vector3 d = corners[i] - origin;
                    float pr = Vector3.Dot(d, right);
                    float pu = Vector3.Dot(d, up);
                    float pf = Vector3.Dot(d, fwd);
                    if (pr < minR) minR = pr; if (pr > maxR) maxR = pr;
                    if (pu < minU) minU = pu; if (pu > maxU) maxU = pu;
                    if (pf < minF) minF = pf; if (pf > maxF) maxF = pf;
                }
                m.HasMesh = true;
            }

            // Clamping at 0 handles geometry lying wholly on one side. A forward range of 0.05 to
            // 0.6 gives rear 0 and front 0.6, while -0.2 to 0.5 gives rear 0.2, front 0.5 and
            // length 0.7.
            if (m.HasMesh) {
                m.RearExtent = Mathf.Max(0f, -minF);
                m.FrontExtent = Mathf.Max(0f, maxF);
                m.Height = maxU - minU;
                m.Width = maxR - minR;
            }
            return m;
        }

        /// <summary>
        /// Bits of the corner index pick the max on each axis: bit 0 for x, bit 1 for y and bit 2
        /// for z.
        /// </summary>
        static void FillCorners (Bounds b, Vector3[] c) {
            Vector3 lo = b.min, hi = b.max;
            c[0] = new Vector3(lo.x, lo.y, lo.z);
            c[1] = new Vector3(hi.x, lo.y, lo.z);
            c[2] = new Vector3(lo.x, hi.y, lo.z);
            c[3] = new Vector3(hi.x, hi.y, lo.z);
            c[4] = new Vector3(lo.x, lo.y, hi.z);
            c[5] = new Vector3(hi.x, lo.y, hi.z);
            c[6] = new Vector3(lo.x, hi.y, hi.z);
            c[7] = new Vector3(hi.x, hi.y, hi.z);
        }

        /// <summary>
        /// Returns true when t is the ancestor itself or any of its descendants. A null ancestor
        /// matches nothing.
        /// </summary>
        static bool IsUnder (Transform t, Transform ancestor) {
            if (ancestor == null) return false;
            for (Transform cur = t; cur != null; cur = cur.parent)
                if (cur == ancestor) return true;
            return false;
        }

        /// A point expressed along the hold point's right/up/forward.
        static string Local (Transform rh, Transform t) {
            // This is called after scaling, so the offsets are in the enlarged frame, as the log
            // text notes.
            if (t == null) return "none";
            Vector3 d = t.position - rh.position;
            return $"({Vector3.Dot(d, rh.right):0.000},{Vector3.Dot(d, rh.up):0.000},{Vector3.Dot(d, rh.forward):0.000})";
        }

        static void LogMeasurement (string itemId, SosigWeaponPlayerInterface swpi, SosigWeapon w, Transform rh,
            GunMeasurements m, float scale, float shift, bool recoilWasMissing) {
            Transform root = swpi.transform;

            bool meshesUnderHoldPoint = false;
            // Unlike Measure, this includes inactive renderers. It ignores a renderer on the hold
            // point itself, so the flag is true only when meshes hang below the hold point.
            foreach (Renderer r in swpi.GetComponentsInChildren<Renderer>(true)) {
                if (IsUnder(r.transform, rh) && r.transform != rh) {
                    meshesUnderHoldPoint = true;
                    break;
                }
            }

            Transform foregrip = null;
            // When the foregrip has a pose override, that point is the one reported.
            if (swpi.Foregrip != null)
                foregrip = swpi.Foregrip.PoseOverride != null ? swpi.Foregrip.PoseOverride : swpi.Foregrip.transform;

            Plugin.Log.LogInfo($"[Measure] {itemId}: {w.Type}/{w.AmmoType}, {(w.isFullAuto ? "full-auto" : "semi-auto")}, {w.ShotsPerLoad} rounds/load, size {swpi.Size}");
            Plugin.Log.LogInfo($"[Measure] {itemId} vanilla: length {m.Length:0.000} m (rear {m.RearExtent:0.000}, front {m.FrontExtent:0.000}), height {m.Height:0.000}, width {m.Width:0.000}");
            Plugin.Log.LogInfo($"[Measure] {itemId} scaled-frame points (divide by {scale:0.00} for vanilla): muzzle {Local(rh, w.Muzzle)}, grip {Local(rh, swpi.PoseOverride)}, foregrip {Local(rh, foregrip)}, stock {Local(rh, swpi.StockPos)}");
            // The root was multiplied by scale, so dividing by scale recovers its pre-scale value.
            Plugin.Log.LogInfo($"[Measure] {itemId} structure: holdPointIsRoot={rh == root}, holdPointParentIsRoot={rh.parent == root}, meshesUnderHoldPoint={meshesUnderHoldPoint}, rootScale {(root.localScale / scale).ToString("F2")} -> x{scale:0.00}, stock shift {shift:0.000} m");

            string offsets = "none (all shots from the muzzle)";
            if (w.MuzzleOffsetSets != null && w.MuzzleOffsetSets.Count > 0) {
                float widest = 0f;
                // Only x and y count, giving each offset's sideways distance from the barrel axis,
                // divided by scale to report the vanilla value. For example, (0.03, 0.04) at scale
                // 2 gives 0.05 / 2 = 0.025 m.
                foreach (Vector3 o in w.MuzzleOffsetSets)
                    widest = Mathf.Max(widest, new Vector2(o.x, o.y).magnitude / scale);
                offsets = $"{w.MuzzleOffsetSets.Count} offsets, used={w.HasMuzzleOffsetSet}, widest {widest:0.000} m from muzzle (vanilla)";
            }

            string projectile = "none";
            if (w.Projectile != null)
                projectile = w.Projectile.name + (w.Projectile.GetComponent<BallisticProjectile>() != null ? "" : " (NOT a BallisticProjectile)");

            // Reports whether the FixMissingRecoilProfile setting was on when the profile was
            // missing.
            string recoil = recoilWasMissing
                ? (Plugin.FixMissingRecoilProfile.Value ? "MISSING (neutral one added)" : "MISSING")
                : "ok";
            Plugin.Log.LogInfo($"[Measure] {itemId} firing: {w.ProjectilesPerShot} projectile(s)/shot, spread {w.ProjectileSpread:0.0} deg, barrel offsets: {offsets}, projectile {projectile} ({WeaponClassifier.ProjectileEnergyKJ(w):0.00} kJ), recoil profile {recoil}");
        }
    }
}
