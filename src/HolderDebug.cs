/*
 * Logs how a scaled gun compares with the first sosig seen holding it, once per item ID and only
 * when measurement logging is on. The entry gives the sosig's height, the gun's vanilla and scaled
 * length as multiples of that height, and the hand's aim point. Guns without a ScaledGunMarker are
 * not logged.
 */
using System.Collections.Generic;
using FistVR;
using UnityEngine;

namespace SosigGunScale {
    internal static class HolderDebug {
        static readonly HashSet<string> s_logged = new HashSet<string>();

        /// A sosig's height varies with its chassis, so report the first held gun
        /// along with the holder's height to judge relative scale.
        internal static void LogFirstHold (SosigHand hand, SosigWeapon w) {
            if (!Plugin.LogMeasurements.Value || w.O == null) return;
            var marker = w.O.GetComponent<ScaledGunMarker>();
            // A null ItemID uses the shared "?" key, so only one such gun is ever logged.
            if (marker == null || !s_logged.Add(marker.ItemID ?? "?")) return;

            Sosig s = hand.S;
            float minY = float.MaxValue, maxY = float.MinValue;
            if (s.Links != null) {
                foreach (SosigLink link in s.Links) {
                    if (link == null) continue;
                    foreach (Collider col in link.GetComponentsInChildren<Collider>(false)) {
                        Bounds b = col.bounds;
                        if (b.min.y < minY) minY = b.min.y;
                        if (b.max.y > maxY) maxY = b.max.y;
                    }
                }
            }
            // Height is the vertical world-space span of all active link colliders. With no
            // colliders, maxY never exceeds minY and the height is 0.
            float sosigHeight = maxY > minY ? maxY - minY : 0f;

            // The aim point relative to the first link, along the second link's axes.
            string aim = "n/a";
            if (hand.Point_Aimed != null && s.Links != null && s.Links.Count > 1 && s.Links[0] != null && s.Links[1] != null) {
                Transform frame = s.Links[1].transform;
                Vector3 d = hand.Point_Aimed.position - s.Links[0].transform.position;
                aim = $"({Vector3.Dot(d, frame.right):0.000},{Vector3.Dot(d, frame.up):0.000},{Vector3.Dot(d, frame.forward):0.000})";
            }

            // Ratios fall back to 0 when the height is 0. For example, a 1.0 m gun on a 2.0 m
            // sosig reads 0.50x, and at scale 1.5 it reads now 0.75x.
            Plugin.Log.LogInfo($"[Holder] {marker.ItemID} first held by '{s.name.Replace("(Clone)", "").Trim()}': " +
                $"sosig height {sosigHeight:0.000} m, vanilla gun length {marker.VanillaLength:0.000} m " +
                $"({(sosigHeight > 0 ? marker.VanillaLength / sosigHeight : 0):0.00}x sosig height, now {(sosigHeight > 0 ? marker.VanillaLength * marker.AppliedScale / sosigHeight : 0):0.00}x), " +
                $"aim point from head {aim}");
        }
    }
}
