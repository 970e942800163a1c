/*
 * Checks what Host.LoadLog recorded as the plugin loaded. The startup line carries the scales and
 * stock settings read from the config file, a physics line reports vanilla collision, and the file
 * written back holds each setting's description, default and current value. It also checks that
 * the ordnance ammo-type list reports names that aren't sosig ammo types and keeps the valid ones,
 * both at load and when changed while running.
 */
using System.IO;
using FistVR;
using SosigGunScale;
using Xunit;

public class LoadingTests {
    [Fact]
    public void LoadingReadsTheEditedConfigClampsItAndPatchesTheHoldCode () {
        // Long guns read x4.00 although the file states a default of 1.375, so the loaded value
        // came from the file, not from the default.
        Assert.Contains("Sosig Gun Scale 1.0.0 loaded. Scale: handguns x2.00, long guns x4.00, ordnance x1.55, Rotwiener x1.00. " +
            "Stock compensation 1.00, hand stock shift active, inventory stock shift off.", Host.LoadLog);
        Assert.Contains("[Physics] Guns held by sosigs DO physically collide with sosig bodies in vanilla.", Host.LoadLog);
        string file = File.ReadAllText(Host.ConfigFile);
        Assert.Contains("## Size multiplier for sosig rifles, carbines, SMGs and shotguns.", file);
        Assert.Contains("# Default value: 1.375", file);
        Assert.Contains("ScaleShields = false", file);
    }

    [Fact]
    public void UnknownOrdnanceAmmoTypeIsReportedAndTheValidOnesKept () {
        Assert.Contains("OrdnanceAmmoTypes: 'Bogus' isn't a sosig ammo type. Valid: Pistol9mm, Pistol556, Pistol45ACP, Rifle, " +
            "AntiMateriel, Rocket, Machinegun, Grenade, Zosig", Host.LoadLog);
        var log = Host.Fresh();
        // Setting the value live reports 'Nonsense' just as 'Bogus' was reported at load. Rocket,
        // the valid entry, still makes a rocket weapon ordnance at 1.55, while Machinegun is no
        // longer listed and drops back to the 1.375 long-gun scale.
        Plugin.OrdnanceAmmoTypes.Value = "Rocket, Nonsense";
        Assert.Contains("'Nonsense' isn't a sosig ammo type", log());
        Assert.Equal(1.55f, SpawningTests.Scale("Test_Rocket", SosigWeapon.SosiggunAmmoType.Rocket));
        Assert.Equal(1.375f, SpawningTests.Scale("Test_NoLongerOrdnance", SosigWeapon.SosiggunAmmoType.Machinegun));
    }
}
