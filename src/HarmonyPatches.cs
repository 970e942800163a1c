/*
 * Hooks the game so sosig weapons are scaled at creation and held by their shifted point. A prefix
 * on physical-object Awake filters to sosig weapon interfaces, repairs the recoil profile and then
 * calls TryScale. Transpilers on the hand and slot hold methods swap their RecoilHolder.position
 * read for GunScaler.HoldPoint. Postfixes reapply the shift after a forced hold update and pass
 * weapons to HolderCollision when they are picked up or slotted.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using FistVR;
using HarmonyLib;
using UnityEngine;

namespace SosigGunScale {
    [HarmonyPatch(typeof(FVRPhysicalObject), "Awake")]
    static class FVRPhysicalObject_Awake_Patch {
        [HarmonyPrefix]
        static void Prefix (FVRPhysicalObject __instance) {
            // Awake is patched on the base class, so every physical object passes through here,
            // and anything that is not a sosig weapon interface returns at once.
            if (!(__instance is SosigWeaponPlayerInterface swpi)) return;
            try {
                // The recoil fix runs first, and its result is only passed along for logging.
                bool recoilWasMissing = RecoilProfileFix.Apply(swpi);
                GunScaler.TryScale(swpi, recoilWasMissing);
            } catch (Exception e) {
                Plugin.Log.LogError($"Failed to scale {__instance.name}: {e}");
            }
        }
    }

    static class HoldPointTranspiler {
        internal static List<CodeInstruction> Apply (IEnumerable<CodeInstruction> instructions, bool isInventorySlot,
            string where, out bool patched) {
            var code = new List<CodeInstruction>(instructions);
            FieldInfo recoilHolder = typeof(SosigWeapon).GetField("RecoilHolder", BindingFlags.Instance | BindingFlags.Public);
            MethodInfo positionGetter = typeof(Transform).GetProperty("position").GetGetMethod();
            MethodInfo hold = typeof(GunScaler).GetMethod(nameof(GunScaler.HoldPoint), BindingFlags.Static | BindingFlags.Public);

            int n = 0;
            // The loop stops one short of the end so b always exists. A match is a ldfld of
            // RecoilHolder followed directly by a call to Transform.position's getter.
            for (int i = 0; i < code.Count - 1; i++) {
                CodeInstruction a = code[i], b = code[i + 1];
                if (a.opcode != OpCodes.Ldfld || !Equals(a.operand, recoilHolder)) continue;
                if (b.opcode != OpCodes.Callvirt && b.opcode != OpCodes.Call) continue;
                if (!Equals(b.operand, positionGetter)) continue;
                // The SosigWeapon reference loaded for ldfld stays on the stack. Replacing ldfld
                // with a constant pushes the bool, and the call then consumes both as HoldPoint(w,
                // isInventorySlot), returning a Vector3 just as the getter did.
                a.opcode = isInventorySlot ? OpCodes.Ldc_I4_1 : OpCodes.Ldc_I4_0;
                a.operand = null;
                b.opcode = OpCodes.Call;
                b.operand = hold;
                n++;
            }

            // patched is true for any match. Zero or several matches only produce a warning, and
            // every match found is rewritten.
            patched = n > 0;
            if (n != 1)
                Plugin.Log.LogWarning($"{where}: expected 1 RecoilHolder.position read, found {n}. {(n == 0 ? "Stock shift disabled there." : "Patched all of them.")}");
            return code;
        }
    }

    [HarmonyPatch(typeof(SosigHand), "Hold")]
    static class SosigHand_Hold_Patch {
        [HarmonyTranspiler]
        static IEnumerable<CodeInstruction> Transpiler (IEnumerable<CodeInstruction> instructions) =>
            HoldPointTranspiler.Apply(instructions, false, "SosigHand.Hold", out Plugin.HandHoldPatched);
    }

    [HarmonyPatch(typeof(SosigInventory.Slot), "PhysHold")]
    static class SosigInventorySlot_PhysHold_Patch {
        [HarmonyTranspiler]
        static IEnumerable<CodeInstruction> Transpiler (IEnumerable<CodeInstruction> instructions) =>
            HoldPointTranspiler.Apply(instructions, true, "SosigInventory.Slot.PhysHold", out Plugin.SlotHoldPatched);
    }

    [HarmonyPatch(typeof(SosigHand), "ForceUpdateHold")]
    static class SosigHand_ForceUpdateHold_Patch {
        // Reapply the stock shift after the held weapon has been snapped to the hand target.
        [HarmonyPostfix]
        static void Postfix (SosigHand __instance) {
            // Hands with no held object or no target are skipped.
            if (!__instance.IsHoldingObject || __instance.HeldObject == null || __instance.Target == null) return;

            float shift = GunScaler.GetShift(__instance.HeldObject);
            if (shift <= 0f || __instance.HeldObject.O == null) return;

            Rigidbody rb = __instance.HeldObject.O.RootRigidbody;
            if (rb == null) return;
            // Only the position is set, so the rotation stays as the forced update left it.
            rb.position = __instance.Target.position + __instance.Target.forward * shift;
        }
    }

    [HarmonyPatch(typeof(SosigHand), "PickUp")]
    static class SosigHand_PickUp_Patch {
        // The carried object is driven from the holding hand, so its collider moves
        // every frame and pushes whatever it presses into. Ignore it against its holder.
        [HarmonyPostfix]
        static void Postfix (SosigHand __instance, SosigWeapon o) {
            try {
                // Errors are logged rather than thrown, so PickUp's caller is unaffected.
                if (o == null || __instance.S == null) return;
                HolderCollision.OnHeldBy(o, __instance.S);
                HolderDebug.LogFirstHold(__instance, o);
            } catch (Exception e) {
                Plugin.Log.LogError($"SosigHand.PickUp postfix: {e}");
            }
        }
    }

    [HarmonyPatch(typeof(SosigInventory.Slot), "PlaceObjectIn")]
    static class SosigInventorySlot_PlaceObjectIn_Patch {
        // A weapon placed into a slot is carried by the slot, not the hand, so the
        // hand postfix does not fire for it.
        [HarmonyPostfix]
        static void Postfix (SosigWeapon o) {
            try {
                // This postfix has no hand, so the owning sosig is read from the weapon itself.
                if (o != null && o.SosigWithInventory != null)
                    HolderCollision.OnHeldBy(o, o.SosigWithInventory);
            } catch (Exception e) {
                Plugin.Log.LogError($"SosigInventory.Slot.PlaceObjectIn postfix: {e}");
            }
        }
    }
}
