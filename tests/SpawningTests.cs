/*
 * Checks how spawned sosig weapons are classified, scaled and measured. Each test builds a prefab
 * with Game.Weapon, spawns it with Game.Spawn, and reads back the root's localScale, the
 * ScaledGunMarker left on it, and GunScaler.GetShift, the distance a holder moves the gun forward.
 * Settings are static Plugin entries, so each test starts with Host.Fresh() and then changes them
 * step by step; later assertions in a test depend on the assignments made before them. With the
 * default long-gun scale of 1.375, a 0.9 m rifle with 0.3 m behind its hold point gets a shift of
 * 0.3 × 0.375 = 0.1125 m.
 */
using System;
using System.Text.RegularExpressions;
using FistVR;
using SosigGunScale;
using UnityEngine;
using Xunit;
using static FistVR.SosigWeapon;
using Object = UnityEngine.Object;

public class SpawningTests {
    /// <summary>
    /// A 0.9 m gun with rifle ammo, 0.3 m of it behind the hold point, left unspawned so a test can
    /// change it first.
    /// </summary>
    static SosigWeaponPlayerInterface Rifle (string itemId) => Game.Weapon(itemId, SosigWeaponType.Gun, SosiggunAmmoType.Rifle, 0.3f, 0.6f);

    /// Spawns a weapon of that length, a third of it behind the hold point, and returns its root scale.
    internal static float Scale (string itemId, SosiggunAmmoType ammo, float length = 0.9f,
        Action<SosigWeaponPlayerInterface> setup = null, SosigWeaponType type = SosigWeaponType.Gun) {
        // With the default 0.9 m length this gives 0.3 m behind and 0.6 m ahead; setup runs before
        // spawning, so its changes are what the spawn sees.
        var weapon = Game.Weapon(itemId, type, ammo, length / 3f, length * 2f / 3f);
        setup?.Invoke(weapon);
        // Rounding to four places lets tests compare against exact float literals such as 1.375f
        // or 1.1f.
        return (float)Math.Round(Game.Spawn(weapon).transform.localScale.x, 4);
    }

    /// <summary>
    /// Adds a particle system child at the root's origin with the given scaling mode, so a test can
    /// see which modes get changed on spawn.
    /// </summary>
    static ParticleSystem Effect (Transform parent, ParticleSystemScalingMode mode) {
        var system = Game.Child(parent, "Effect", Vector3.zero).gameObject.AddComponent<ParticleSystem>();
        ParticleSystem.MainModule main = system.main;
        main.scalingMode = mode;
        return system;
    }

    [Fact]
    public void SpawnedRifleIsEnlargedWithItsOffsetsEffectsAndStockShift () {
        Host.Fresh();
        var rifle = Rifle("Test_Scaled");
        // The muzzle offset's x of 0.02 is expected to scale to 0.02 × 1.375 = 0.0275.
        rifle.W.MuzzleOffsetSets.Add(new Vector3(0.02f, 0.01f, 0f));
        ParticleSystem flash = Effect(rifle.transform, ParticleSystemScalingMode.Local);
        ParticleSystem smoke = Effect(rifle.transform, ParticleSystemScalingMode.Shape);
        // The third effect is inactive when the gun spawns, yet it is switched to Hierarchy
        // scaling like the active Local one, while the Shape one keeps its mode.
        ParticleSystem later = Effect(rifle.transform, ParticleSystemScalingMode.Local);
        later.gameObject.SetActive(false);
        Game.Spawn(rifle);

        Assert.Equal(1.375f, rifle.transform.localScale.x, 4);
        Assert.Equal(0.0275f, rifle.W.MuzzleOffsetSets[0].x, 4);
        Assert.Equal(ParticleSystemScalingMode.Hierarchy, flash.main.scalingMode);
        Assert.Equal(ParticleSystemScalingMode.Hierarchy, later.main.scalingMode);
        Assert.Equal(ParticleSystemScalingMode.Shape, smoke.main.scalingMode);
        Assert.Equal(0.1125f, GunScaler.GetShift(rifle.W), 4);
        // The marker records the item ID, the scale applied and the vanilla length measured before
        // scaling.
        var marker = rifle.GetComponent<ScaledGunMarker>();
        Assert.Equal("Test_Scaled", marker.ItemID);
        Assert.Equal(1.375f, marker.AppliedScale);
        Assert.Equal(0.9f, marker.VanillaLength, 4);
    }

    [Fact]
    public void MeasurementCountsOnlyTheGunsOwnVisibleMeshes () {
        Host.Fresh();
        var rifle = Rifle("Test_Measured");
        GameObject Behind (string name) {
            GameObject part = Game.Child(rifle.transform, name, new Vector3(0f, 0f, -2f)).gameObject;
            part.AddComponent<MeshFilter>().sharedMesh = Game.Box(new Vector3(0.1f, 0.1f, 0.1f));
            return part;
        }
        // Each part here sits 2 m behind the root and would stretch the length if counted: a
        // disabled renderer, an inactive object, the laser and its beam, the holo sight, and a
        // bare Renderer.
        Behind("Disabled").AddComponent<MeshRenderer>().enabled = false;
        GameObject inactive = Behind("Inactive");
        inactive.AddComponent<MeshRenderer>();
        inactive.SetActive(false);
        rifle.W.Laser = Behind("Laser");
        Game.Child(rifle.W.Laser.transform, "Beam", Vector3.zero).gameObject.AddComponent<MeshRenderer>();
        rifle.HoloSight = Behind("Sight");
        rifle.HoloSight.AddComponent<MeshRenderer>();
        Behind("Trail").AddComponent<Renderer>();
        // A skinned strap reaching 0.5 m behind the hold point, which sits 0.05 m ahead of the root.
        Game.Child(rifle.transform, "Strap", new Vector3(0f, 0f, -0.2f)).gameObject.AddComponent<SkinnedMeshRenderer>()
            .sharedMesh = Game.Box(new Vector3(0.05f, 0.05f, 0.5f));
        // The strap box spans z from -0.45 to 0.05, so the rear grows from 0.3 to 0.5 m behind the
        // hold point and the length to 0.5 + 0.6 = 1.1 m; the shift becomes 0.5 × 0.375 = 0.1875.
        Game.Spawn(rifle);

        Assert.Equal(1.1f, rifle.GetComponent<ScaledGunMarker>().VanillaLength, 4);
        Assert.Equal(0.1875f, GunScaler.GetShift(rifle.W), 4);
    }

    [Fact]
    public void StockShiftIsCompensatedCappedAndOnlyGivenToEnlargedMeasuredGuns () {
        Host.Fresh();
        // Half compensation halves the shift: 0.1125 × 0.5 = 0.05625.
        Plugin.StockCompensation.Value = 0.5f;
        Assert.Equal(0.05625f, GunScaler.GetShift(Game.Spawn(Rifle("Test_Half")).W), 3);
        // Compensation is still 0.5 here, so the 0.05 cap cuts the shift from 0.05625.
        Plugin.MaxStockShift.Value = 0.05f;
        Assert.Equal(0.05f, GunScaler.GetShift(Game.Spawn(Rifle("Test_Capped")).W), 4);
        // A multiplier under 1 shrinks the gun and gives no shift at all.
        Plugin.LongGunMultiplier.Value = 0.5f;
        var shrunk = Game.Spawn(Rifle("Test_Shrunk"));
        Assert.Equal(0.5f, shrunk.transform.localScale.x);
        Assert.Equal(0f, GunScaler.GetShift(shrunk.W));
        Plugin.LongGunMultiplier.Value = 1.5f;
        // Disabling the first mesh renderer found leaves the gun scaled to 1.5 but with no shift,
        // as for a gun that couldn't be measured.
        var meshless = Rifle("Test_Meshless");
        meshless.GetComponentsInChildren<MeshRenderer>(true)[0].enabled = false;
        Assert.Equal(1.5f, Game.Spawn(meshless).transform.localScale.x);
        Assert.Equal(0f, GunScaler.GetShift(meshless.W));
    }

    [Fact]
    public void ClassificationRulesApplyInOrder () {
        var log = Host.Fresh();
        // Each class gets its own multiplier, so every result shows which rule chose it.
        Plugin.HandgunMultiplier.Value = 1.1f;
        Plugin.LongGunMultiplier.Value = 1.2f;
        Plugin.OrdnanceMultiplier.Value = 1.3f;
        Plugin.RotweinerMultiplier.Value = 1.4f;
        Plugin.OtherWeaponMultiplier.Value = 1.5f;
        // Each ID is listed in its own class and every class below it, and the results show the
        // order: Rotwiener IDs, then ordnance, then handgun, then long gun. The ID list also beats
        // Rocket ammo for Test_OnlyLong.
        Plugin.RotweinerItemIDs.Value = "Test_InAll";
        Plugin.OrdnanceItemIDs.Value = "test_inall, Test_NotRot";
        Plugin.HandgunItemIDs.Value = "Test_InAll, Test_NotRot, Test_NotOrd";
        Plugin.LongGunItemIDs.Value = "Test_InAll, Test_NotRot, Test_NotOrd, Test_OnlyLong";
        Assert.Equal(1.4f, Scale("Test_InAll", SosiggunAmmoType.Rifle));
        Assert.Equal(1.3f, Scale("Test_NotRot", SosiggunAmmoType.Rifle));
        Assert.Equal(1.1f, Scale("Test_NotOrd", SosiggunAmmoType.Rifle));
        Assert.Equal(1.2f, Scale("Test_OnlyLong", SosiggunAmmoType.Rocket));

        // A Soldiers template carrying Test_ZosigCarried is registered before any Zosig-ammo
        // weapon spawns; the catalog line logged next counts 5 distinct weapons and lists only the
        // Spore as carried by Rotwiener creatures.
        IM.Instance.odicSosigObjsByID[SosigEnemyID.Heavy] = new SosigEnemyTemplate {
            SosigEnemyCategory = SosigEnemyCategory.Soldiers, WeaponOptions_Tertiary = Game.Items("Test_ZosigCarried") };
        Assert.Equal(1.4f, Scale("Sosiggun_Spore", SosiggunAmmoType.Rocket));
        Assert.Contains("[Catalog] 3 enemy templates, 5 distinct weapons. Carried by Rotwiener creatures: Sosiggun_Spore", log());
        // Zosig ammo alone gives Test_Zosig the Rotwiener scale, while Sosiggun_MF_Test and the
        // Soldiers-carried Test_ZosigCarried get the long-gun scale.
        Assert.Equal(1.4f, Scale("Test_Zosig", SosiggunAmmoType.Zosig));
        Assert.Equal(1.2f, Scale("Sosiggun_MF_Test", SosiggunAmmoType.Zosig));
        Assert.Equal(1.2f, Scale("Test_ZosigCarried", SosiggunAmmoType.Zosig));

        // Ordnance also comes from Machinegun ammo, Massive size, or full auto with 90 or more
        // shots per load. 89 shots, anti-materiel ammo, or a 0.2 m pistol-ammo gun fall through to
        // long gun or handgun.
        Assert.Equal(1.3f, Scale("Test_MG", SosiggunAmmoType.Machinegun));
        Assert.Equal(1.3f, Scale("Test_Massive", SosiggunAmmoType.Rifle, setup: w => w.Size = FVRPhysicalObject.FVRPhysicalObjectSize.Massive));
        Action<SosigWeaponPlayerInterface> Auto (int rounds) => w => { w.W.isFullAuto = true; w.W.ShotsPerLoad = rounds; };
        Assert.Equal(1.3f, Scale("Test_Auto90", SosiggunAmmoType.Rifle, setup: Auto(90)));
        Assert.Equal(1.2f, Scale("Test_Auto89", SosiggunAmmoType.Rifle, setup: Auto(89)));
        Assert.Equal(1.2f, Scale("Test_AutoAntiMateriel", SosiggunAmmoType.AntiMateriel, setup: Auto(100)));
        Assert.Equal(1.1f, Scale("Test_MachinePistol", SosiggunAmmoType.Pistol9mm, 0.2f, Auto(100)));
        Action<SosigWeaponPlayerInterface> Round (float mass, float velocity) => w => {
            w.W.Projectile = new GameObject("Round");
            var round = w.W.Projectile.AddComponent<BallisticProjectile>();
            round.Mass = mass;
            round.MuzzleVelocityBase = velocity;
        };
        // A round of mass 0.05 at velocity 900 makes the gun ordnance; one of mass 0.01 at 850
        // does not.
        Assert.Equal(1.3f, Scale("Test_Fifty", SosiggunAmmoType.Rifle, setup: Round(0.05f, 900f)));
        Assert.Equal(1.2f, Scale("Test_Sniper", SosiggunAmmoType.Rifle, setup: Round(0.01f, 850f)));
        // Length sorts pistol-ammo guns: 0.22 m is a handgun and 0.3 m a long gun. A 0.2 m gun
        // whose mesh renderer is disabled also gets the long-gun scale.
        Assert.Equal(1.1f, Scale("Test_Pistol", SosiggunAmmoType.Pistol45ACP, 0.22f));
        Assert.Equal(1.2f, Scale("Test_Carbine", SosiggunAmmoType.Pistol9mm, 0.3f));
        Assert.Equal(1.2f, Scale("Test_UnseenPistol", SosiggunAmmoType.Pistol9mm, 0.2f,
            w => w.GetComponentsInChildren<MeshRenderer>(true)[0].enabled = false));
        // With ScaleMeleeWeapons on, a melee weapon takes the other-weapon multiplier of 1.5.
        Plugin.ScaleMeleeWeapons.Value = true;
        Assert.Equal(1.5f, Scale("Test_Bat", SosiggunAmmoType.Rifle, type: SosigWeaponType.Melee));
    }

    [Fact]
    public void WeaponsAreLeftAtVanillaSizeWhenOffExcludedOrOfAClassAtOne () {
        Host.Fresh();
        // Turning the plugin off, or turning guns off, leaves the scale at 1; with guns off a
        // melee weapon stays at 1 as well.
        Plugin.Enabled.Value = false;
        Assert.Equal(1f, Scale("Test_Disabled", SosiggunAmmoType.Rifle));
        Plugin.Enabled.Value = true;
        Plugin.ScaleGuns.Value = false;
        Assert.Equal(1f, Scale("Test_GunsOff", SosiggunAmmoType.Rifle));
        Assert.Equal(1f, Scale("Test_Knife", SosiggunAmmoType.Rifle, type: SosigWeaponType.Melee));
        Plugin.ScaleGuns.Value = true;
        // Blank entries are skipped and matching ignores case, so TEST_EXCLUDED excludes
        // Test_Excluded.
        Plugin.ExcludedItemIDs.Value = " ,TEST_EXCLUDED, ";
        Assert.Equal(1f, Scale("Test_Excluded", SosiggunAmmoType.Rifle));
        // The Spore falls in a class whose multiplier is 1 here, so it is left alone and gets no
        // marker.
        var spore = Game.Spawn(Game.Weapon("Sosiggun_Spore", SosigWeaponType.Gun, SosiggunAmmoType.Zosig, 0.2f, 0.4f));
        Assert.Equal(1f, spore.transform.localScale.x);
        Assert.Null(spore.GetComponent<ScaledGunMarker>());
    }

    [Fact]
    public void CopyOfAScaledGunIsNotScaledAgainAndHoldsItsOwnShiftUntilDestroyed () {
        Host.Fresh();
        var rifle = Game.Spawn(Rifle("Test_Copied"));
        // The copy keeps 1.375 rather than 1.375² = 1.890625, and it gets its own SosigWeapon with
        // the same shift.
        var copy = Object.Instantiate(rifle);
        Assert.NotSame(rifle.W, copy.W);
        Assert.Equal(1.375f, copy.transform.localScale.x, 4);
        Assert.Equal(0.1125f, GunScaler.GetShift(copy.W), 4);
        // Once the copy is destroyed, its HoldPoint is the bare RecoilHolder position and the
        // original's shift is untouched. Destroy acts at once in the stub, so no frame has to
        // pass.
        Object.Destroy(copy.gameObject);
        Assert.Equal(copy.W.RecoilHolder.position, GunScaler.HoldPoint(copy.W, false));
        Assert.Equal(0.1125f, GunScaler.GetShift(rifle.W), 4);
    }

    [Fact]
    public void WeaponsWithoutRecoilProfileShareOneNeutralProfile () {
        Host.Fresh();
        // Guns spawned without a recoil profile all get one shared instance whose RecoilPerShot is
        // zero. A profile the prefab already had is kept, and with FixMissingRecoilProfile off the
        // field stays null.
        var first = Game.Spawn(Rifle("Test_NoRecoil"));
        var second = Game.Spawn(Rifle("Test_NoRecoilEither"));
        Assert.NotNull(first.W.RecoilP);
        Assert.Same(first.W.RecoilP, second.W.RecoilP);
        Assert.Equal(Vector4.zero, first.W.RecoilP.RecoilPerShot);
        var own = ScriptableObject.CreateInstance<SosigWeaponRecoilProfile>();
        var kept = Rifle("Test_OwnRecoil");
        kept.W.RecoilP = own;
        Assert.Same(own, Game.Spawn(kept).W.RecoilP);
        Plugin.FixMissingRecoilProfile.Value = false;
        Assert.Null(Game.Spawn(Rifle("Test_RecoilLeft")).W.RecoilP);
    }

    [Fact]
    public void SettingsChangedWhileRunningApplyToLaterSpawns () {
        Host.Fresh();
        // Each settings change shows in the next spawn of that ID: excluded, then not excluded,
        // then added to the ordnance IDs, and finally rifle ammo listed as an ordnance ammo type.
        Plugin.ExcludedItemIDs.Value = "Test_Live";
        Assert.Equal(1f, Scale("Test_Live", SosiggunAmmoType.Rifle));
        Plugin.ExcludedItemIDs.Value = "";
        Assert.Equal(1.375f, Scale("Test_Live", SosiggunAmmoType.Rifle));
        Plugin.OrdnanceItemIDs.Value = "Test_LiveOrdnance";
        Assert.Equal(1.55f, Scale("Test_LiveOrdnance", SosiggunAmmoType.Rifle));
        Plugin.OrdnanceAmmoTypes.Value = "Rifle";
        Assert.Equal(1.55f, Scale("Test_LiveAmmo", SosiggunAmmoType.Rifle));
    }

    [Fact]
    public void LogsOncePerItemAndNamesAnUnwrappedPrefabByItsName () {
        var log = Host.Fresh();
        Plugin.LogMeasurements.Value = true;
        // The unwrapped prefab has no ObjectWrapper to give an item ID. The asserts show it logged
        // under the same name, Test_Logged, as the wrapped spawn, so the class and compat lines
        // appear once for both.
        var unwrapped = Rifle("Test_Logged");
        unwrapped.ObjectWrapper = null;
        Game.Spawn(unwrapped);
        Game.Spawn(Rifle("Test_Logged"));
        string text = log();
        Assert.Single(Regex.Matches(text, Regex.Escape("[Class] Test_Logged: LongGun (default) -> x1.375")));
        // Five measure lines cover both spawns together; the vanilla line gives the length as rear
        // plus front, 0.3 + 0.6 = 0.9.
        Assert.Equal(5, Regex.Matches(text, Regex.Escape("[Measure] Test_Logged")).Count);
        Assert.Contains("[Measure] Test_Logged vanilla: length 0.900 m (rear 0.300, front 0.600), height 0.100, width 0.050", text);
        Assert.Single(Regex.Matches(text, Regex.Escape("[Compat] Test_Logged has no recoil profile")));
    }
}
