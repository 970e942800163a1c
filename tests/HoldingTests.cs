/*
 * Checks where sosigs hold scaled guns and what happens around a pickup. A sosig's hand or
 * inventory slot puts a gun's RecoilHolder at its Target, moved forward along the target by the
 * gun's stock shift, and the gun's colliders are set to ignore the holder's. Each test starts with
 * Host.Fresh(), which also returns a function that reads the log so far. It then spawns weapons
 * and a sosig through Game and changes Plugin settings partway through, to show they take effect
 * on the next pickup or hold.
 */
using System.Text.RegularExpressions;
using FistVR;
using SosigGunScale;
using UnityEngine;
using Xunit;
using static FistVR.SosigWeapon;

public class HoldingTests {
    /// <summary>
    /// Builds a 0.9 m gun by default, 0.3 m of it behind the hold point, and spawns it. At the
    /// default long-gun scale of 1.375 that rear grows by 0.3 × 0.375 = 0.1125 m, which is the
    /// shift the hold tests expect.
    /// </summary>
    static SosigWeaponPlayerInterface Spawn (string itemId, SosiggunAmmoType ammo = SosiggunAmmoType.Rifle, float rear = 0.3f, float front = 0.6f) =>
        Game.Spawn(Game.Weapon(itemId, SosigWeaponType.Gun, ammo, rear, front));

    /// <summary>
    /// Compares positions by the length of their difference, rounded to four decimals, so points
    /// less than about 0.00005 m apart count as equal despite float rounding in the rotations.
    /// </summary>
    static void AssertAt (Vector3 expected, Vector3 actual) => Assert.Equal(0f, (expected - actual).magnitude, 4);

    [Fact]
    public void HandHoldsAScaledGunItsStockShiftFurtherForward () {
        Host.Fresh();
        var rifle = Spawn("Test_HandRifle");
        var spore = Spawn("Sosiggun_Spore", SosiggunAmmoType.Zosig);
        var (_, hand, _) = Game.SpawnSosig("Test_Hand");
        hand.PickUp(rifle.W);
        // Hold is checked through the RecoilHolder and ForceUpdateHold through the gun's root
        // transform; for the scaled rifle both end 0.1125 m along the target's forward.
        hand.Hold();
        AssertAt(hand.Target.position + hand.Target.forward * 0.1125f, rifle.W.RecoilHolder.position);
        hand.ForceUpdateHold();
        AssertAt(hand.Target.position + hand.Target.forward * 0.1125f, rifle.transform.position);
        // Sosiggun_Spore with Zosig ammo isn't enlarged, so it has no shift and both checks land
        // exactly on the target.
        hand.PickUp(spore.W);
        hand.Hold();
        AssertAt(hand.Target.position, spore.W.RecoilHolder.position);
        hand.ForceUpdateHold();
        AssertAt(hand.Target.position, spore.transform.position);
    }

    [Fact]
    public void InventorySlotShiftsOnlyWhenTheSettingIsOn () {
        Host.Fresh();
        var pistol = Spawn("Test_SlotPistol", SosiggunAmmoType.Pistol9mm, 0.05f, 0.15f);
        var (_, _, slot) = Game.SpawnSosig("Test_Carrier");
        slot.PlaceObjectIn(pistol.W);
        // With ShiftInInventorySlots at its fresh value the slot holds the pistol's RecoilHolder
        // right at its target; once the setting is on, the next PhysHold puts it 0.015 m forward.
        slot.PhysHold();
        AssertAt(slot.Target.position, pistol.W.RecoilHolder.position);
        Plugin.ShiftInInventorySlots.Value = true;
        slot.PhysHold();
        AssertAt(slot.Target.position + slot.Target.forward * 0.015f, pistol.W.RecoilHolder.position);
    }

    [Fact]
    public void ScaledGunsIgnoreTheirHoldersCollidersAtPickupAndAgainLater () {
        Host.Fresh();
        var rifle = Spawn("Test_Bumping");
        // The bipod collider is added disabled before pickup and is left out of the first pairing,
        // so at pickup only 3 of the 6 gun-to-sosig pairs are ignored.
        var bipod = Game.Child(rifle.transform, "Bipod", Vector3.zero).gameObject.AddComponent<BoxCollider>();
        bipod.enabled = false;
        var (sosig, hand, slot) = Game.SpawnSosig("Test_Holder");
        hand.PickUp(rifle.W);
        Assert.Equal("3 of 6", Game.IgnoredPairs(rifle, sosig));
        bipod.enabled = true;
        // One second after pickup the now-enabled bipod is still not paired; by two seconds it is,
        // so pairing runs again some time between one and two seconds after pickup.
        Time.Advance(1f);
        Assert.Equal("3 of 6", Game.IgnoredPairs(rifle, sosig));
        Time.Advance(1f);
        Assert.Equal("6 of 6", Game.IgnoredPairs(rifle, sosig));

        var pistol = Spawn("Test_Carried", SosiggunAmmoType.Pistol9mm, 0.05f, 0.15f);
        slot.PlaceObjectIn(pistol.W);
        Assert.Equal("3 of 3", Game.IgnoredPairs(pistol, sosig));
        // The Spore is left unscaled and gets no ignored pairs, and with
        // IgnoreCollisionsWithHolder off even a scaled gun gets none.
        var spore = Spawn("Sosiggun_Spore", SosiggunAmmoType.Zosig);
        hand.PickUp(spore.W);
        Assert.Equal("0 of 3", Game.IgnoredPairs(spore, sosig));
        Plugin.IgnoreCollisionsWithHolder.Value = false;
        var other = Spawn("Test_NotIgnored");
        hand.PickUp(other.W);
        Assert.Equal("0 of 3", Game.IgnoredPairs(other, sosig));
    }

    [Fact]
    public void FirstHoldOfAnItemLogsTheHoldersHeightAndTheGunsLength () {
        var log = Host.Fresh();
        Plugin.LogMeasurements.Value = true;
        var rifle = Spawn("Test_HolderLog");
        // The sosig's name ends in (Clone) but the logged holder name doesn't, and the second
        // pickup of the same gun adds no line, so exactly one match is expected. The ratios trace
        // as 0.9 / 1.7 = 0.53 before scaling and 0.9 × 1.375 / 1.7 = 0.73 after.
        var (_, hand, _) = Game.SpawnSosig("Sosig_Logged(Clone)");
        hand.PickUp(rifle.W);
        hand.PickUp(rifle.W);
        Assert.Single(Regex.Matches(log(), Regex.Escape("[Holder] Test_HolderLog first held by 'Sosig_Logged': sosig height 1.700 m, " +
            "vanilla gun length 0.900 m (0.53x sosig height, now 0.73x), aim point from head (0.000,-0.050,10.000)")));
    }
}
