using System.Collections.Generic;
using FistVR;
using UnityEngine;

namespace SosigGunScale {
    /// A held object is moved by the engine, not by the physics solver, so an
    /// enlarged gun pushes the sosig away instead of the sosig stopping it.
    internal static class HolderCollision {
        internal static void OnHeldBy (SosigWeapon w, Sosig s) {
            if (!Plugin.IgnoreCollisionsWithHolder.Value) return;
            // The marker may sit on the physical object or on the weapon itself.
            ScaledGunMarker marker = w.O != null ? w.O.GetComponent<ScaledGunMarker>() : null;
            if (marker == null) marker = w.GetComponent<ScaledGunMarker>();
            if (marker == null) return;
            // The same sosig can grab the same instance many times; register it only once.
            if (!marker.IgnoredWith.Add(s.GetInstanceID())) return;

            Apply(w, s);
            // Apply again after a short delay for colliders that appear later.
            if (Plugin.Instance != null)
                Plugin.Instance.StartCoroutine(ApplyLater(w, s, 1.5f));
        }

        static System.Collections.IEnumerator ApplyLater (SosigWeapon w, Sosig s, float delay) {
            yield return new WaitForSeconds(delay);
            // Destroyed Unity objects compare equal to null, so a gun or sosig destroyed during
            // the wait is skipped.
            if (w != null && s != null) Apply(w, s);
        }

        static void Apply (SosigWeapon w, Sosig s) {
            if (w.O == null || s.Links == null) return;
            // Only colliders active right now; colliders activated later are caught only if they
            // are active by the delayed pass.
            Collider[] guns = w.O.GetComponentsInChildren<Collider>(false);
            var sos = new List<Collider>();
            for (int i = 0; i < s.Links.Count; i++) {
                SosigLink link = s.Links[i];
                if (link == null) continue;
                sos.AddRange(link.GetComponentsInChildren<Collider>(false));
            }
            for (int g = 0; g < guns.Length; g++) {
                Collider gun = guns[g];
                if (gun == null || !gun.enabled) continue;
                for (int c = 0; c < sos.Count; c++) {
                    Collider other = sos[c];
                    // Disabled colliders and a collider paired with itself are skipped.
                    if (other == null || !other.enabled || other == gun) continue;
                    Physics.IgnoreCollision(gun, other, true);
                }
            }
        }
    }
}
