/*
 * Acts as the BepInEx entry point: Awake publishes the plugin instance and logger as statics,
 * binds every config entry, applies all Harmony patches in the assembly and logs a one-line
 * summary of the active settings. The config entries are static fields that other classes read
 * directly at the moment they scale or classify a weapon, so a change applies to later work
 * without a restart. Several string settings are parsed into lookup sets and re-parsed whenever
 * they change: exclusions here, and the ID lists and ordnance ammo types in WeaponClassifier.
 * IsActive is the common gate, false until config is bound and false for the whole session if
 * patching threw.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using FistVR;
using HarmonyLib;
using UnityEngine;

namespace SosigGunScale
{
    /// <summary>
    /// The process attribute limits loading to that executable, and the same Guid constant
    /// identifies both the plugin and the Harmony instance created in Awake.
    /// </summary>
    [BepInPlugin(Guid, PluginName, Version)]
    [BepInProcess("h3vr.exe")]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "h3vr.sosiggunscale";
        public const string PluginName = "Sosig Gun Scale";
        public const string Version = "1.0.0";

        /// <summary>
        /// Both statics are set at the start of Awake, so any code that can run before Awake must
        /// tolerate them being null.
        /// </summary>
        internal static Plugin Instance;
        internal static ManualLogSource Log;

        /// <summary>
        /// Reported in the startup message as active or unavailable; the hand flag is always
        /// reported, while the slot flag only matters when ShiftInInventorySlots is on.
        /// </summary>
        internal static bool HandHoldPatched;
        internal static bool SlotHoldPatched;

        // ------------------------------------------------------------ settings

        internal static ConfigEntry<bool> Enabled;

        internal static ConfigEntry<bool> ScaleGuns;
        internal static ConfigEntry<bool> ScaleMeleeWeapons;
        internal static ConfigEntry<bool> ScaleGrenades;
        internal static ConfigEntry<bool> ScaleShields;
        /// <summary>
        /// Parsed into s_excluded by ParseExclusions and consulted through IsExcluded rather than
        /// read as a raw string.
        /// </summary>
        internal static ConfigEntry<string> ExcludedItemIDs;
        internal static ConfigEntry<bool> ScaleParticleEffects;

        /// <summary>
        /// Each multiplier is restricted to 0.25–4 by the shared range built in BindConfig, so a
        /// typed value such as 10 is held at 4.
        /// </summary>
        internal static ConfigEntry<float> HandgunMultiplier;
        internal static ConfigEntry<float> LongGunMultiplier;
        internal static ConfigEntry<float> OrdnanceMultiplier;
        internal static ConfigEntry<float> RotweinerMultiplier;
        internal static ConfigEntry<float> OtherWeaponMultiplier;

        /// <summary>
        /// Thresholds and forced ID lists used by WeaponClassifier.Classify; the ID lists take
        /// precedence over every automatic rule.
        /// </summary>
        internal static ConfigEntry<float> HandgunMaxLength;
        internal static ConfigEntry<string> OrdnanceAmmoTypes;
        internal static ConfigEntry<int> OrdnanceMinRounds;
        internal static ConfigEntry<float> AntiMaterielMinEnergyKJ;
        internal static ConfigEntry<string> HandgunItemIDs;
        internal static ConfigEntry<string> LongGunItemIDs;
        internal static ConfigEntry<string> OrdnanceItemIDs;
        internal static ConfigEntry<string> RotweinerItemIDs;

        /// <summary>
        /// Holding settings: StockCompensation is kept between 0 and 1, and MaxStockShift caps the
        /// resulting forward push in meters.
        /// </summary>
        internal static ConfigEntry<float> StockCompensation;
        internal static ConfigEntry<float> MaxStockShift;
        internal static ConfigEntry<bool> ShiftInInventorySlots;
        internal static ConfigEntry<bool> IgnoreCollisionsWithHolder;

        internal static ConfigEntry<bool> FixMissingRecoilProfile;
        internal static ConfigEntry<bool> LogClassification;
        internal static ConfigEntry<bool> LogMeasurements;

        /// <summary>
        /// Set only when PatchAll throws, and never cleared, so the mod stays inactive for the rest
        /// of the session even if Enabled is toggled.
        /// </summary>
        private static bool s_patchFailed;
        /// <summary>
        /// Case-insensitive, so an entry typed as "sosiggun_m60" matches an ItemID spelled
        /// "Sosiggun_M60".
        /// </summary>
        private static readonly HashSet<string> s_excluded = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>True when the mod is enabled and its patches were applied.</summary>
        internal static bool IsActive
        {
            // Enabled is null until BindConfig runs, so anything asking this earlier sees false
            // instead of a null reference.
            get { return Enabled != null && Enabled.Value && !s_patchFailed; }
        }

        /// <summary>
        /// Log must be assigned before BindConfig, because BindConfig parses the ordnance ammo
        /// types and that parse writes warnings through Plugin.Log.
        /// </summary>
        private void Awake()
        {
            Instance = this;
            Log = Logger;
            BindConfig();

            try
            {
                // PatchAll applies every Harmony patch class found in this assembly under the
                // plugin's Guid.
                new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);
            }
            catch (Exception e)
            {
                // On failure, the early return also skips the summary and the layer diagnostic,
                // and s_patchFailed makes IsActive false.
                Log.LogError("Harmony patching failed; the mod will do nothing this session.\n" + e);
                s_patchFailed = true;
                return;
            }

            // The inventory shift is shown as "off" whenever ShiftInInventorySlots is disabled,
            // whatever the state of its patch flag.
            Log.LogInfo(string.Format(
                "{0} {1} loaded. Scale: handguns x{2:0.00}, long guns x{3:0.00}, ordnance x{4:0.00}, Rotwiener x{5:0.00}. Stock compensation {6:0.00}, hand stock shift {7}, inventory stock shift {8}.",
                PluginName, Version,
                HandgunMultiplier.Value, LongGunMultiplier.Value, OrdnanceMultiplier.Value, RotweinerMultiplier.Value,
                StockCompensation.Value,
                HandHoldPatched ? "active" : "UNAVAILABLE (game code changed?)",
                ShiftInInventorySlots.Value ? (SlotHoldPatched ? "active" : "UNAVAILABLE") : "off"));

            // Only logs the vanilla physics layer relation; nothing here changes collision
            // settings.
            if (LogMeasurements.Value)
            {
                LogLayerCollision();
            }
        }

        /// <summary>
        /// Binds every entry and wires its change handlers; all entries must exist before Awake's
        /// summary reads their values.
        /// </summary>
        private void BindConfig()
        {
            Enabled = Config.Bind("General", "Enabled", true,
                "Master switch. Changes apply to guns spawned after the change.");

            ScaleGuns = Config.Bind("General", "ScaleGuns", true, "Scale sosig firearms.");
            ScaleMeleeWeapons = Config.Bind("General", "ScaleMeleeWeapons", false, "Scale sosig melee weapons (knives, bats, swords...).");
            ScaleGrenades = Config.Bind("General", "ScaleGrenades", false, "Scale sosig grenades.");
            ScaleShields = Config.Bind("General", "ScaleShields", false, "Scale sosig shields.");
            ExcludedItemIDs = Config.Bind("General", "ExcludedItemIDs", "",
                "Comma-separated ItemIDs that should never be scaled (the debug log prints each gun's ItemID).");
            // The handler is attached before the first parse, and any later edit to the setting
            // rebuilds the whole exclusion set from scratch.
            ExcludedItemIDs.SettingChanged += (s, e) => ParseExclusions();
            ParseExclusions();
            ScaleParticleEffects = Config.Bind("General", "ScaleParticleEffects", true,
                "Make the gun's own particle effects (muzzle flash, smoke) scale with it. Unity doesn't do this by default.");

            // One range object is shared by all five multipliers; BepInEx clamps out-of-range
            // values to it.
            var multRange = new AcceptableValueRange<float>(0.25f, 4f);
            HandgunMultiplier = Config.Bind("Scale", "HandgunMultiplier", 1.30f, new ConfigDescription(
                "Size multiplier for sosig pistols, revolvers and machine pistols. 1 = vanilla. All multipliers apply to weapons spawned after the change.", multRange));
            LongGunMultiplier = Config.Bind("Scale", "LongGunMultiplier", 1.375f, new ConfigDescription(
                "Size multiplier for sosig rifles, carbines, SMGs and shotguns.", multRange));
            OrdnanceMultiplier = Config.Bind("Scale", "OrdnanceMultiplier", 1.55f, new ConfigDescription(
                "Size multiplier for sosig launchers, machine guns, miniguns and anti-materiel rifles.", multRange));
            RotweinerMultiplier = Config.Bind("Scale", "RotweinerMultiplier", 1.00f, new ConfigDescription(
                "Size multiplier for the Rotwiener creatures' launchers (prick, barfer, flamer, spore...). 1 = leave them alone.", multRange));
            OtherWeaponMultiplier = Config.Bind("Scale", "OtherWeaponMultiplier", 1.35f, new ConfigDescription(
                "Size multiplier for melee weapons, grenades and shields, if their Scale... switch in General is on.", multRange));

            // Range 0–2; a value of 0 means no gun can be classed as a handgun by length.
            HandgunMaxLength = Config.Bind("Classification", "HandgunMaxLength", 0.22f, new ConfigDescription(
                "A gun firing pistol ammo counts as a handgun if its vanilla length (meters, printed in the log) is at most this. Longer pistol-caliber guns (Uzi, MP5, Vector...) count as long guns.",
                new AcceptableValueRange<float>(0f, 2f)));
            // The valid names are read from the game's enum at runtime, so the help text always
            // matches the ammo types the parser accepts.
            OrdnanceAmmoTypes = Config.Bind("Classification", "OrdnanceAmmoTypes", "Rocket, Machinegun, Grenade",
                "Sosig ammo types that always count as ordnance. Valid: " + string.Join(", ", Enum.GetNames(typeof(SosigWeapon.SosiggunAmmoType))) + ". Remove Grenade to treat grenade launchers as long guns.");
            // Re-parse on change; the initial parse happens once at the end of BindConfig.
            OrdnanceAmmoTypes.SettingChanged += (s, e) => WeaponClassifier.ParseOrdnanceAmmoTypes(OrdnanceAmmoTypes.Value);
            OrdnanceMinRounds = Config.Bind("Classification", "OrdnanceMinRounds", 90,
                "A full-auto rifle-caliber gun holding at least this many rounds per load counts as a machine gun (ordnance).");
            AntiMaterielMinEnergyKJ = Config.Bind("Classification", "AntiMaterielMinEnergyKJ", 9f,
                "A sniper rifle whose projectile has at least this much muzzle energy (kJ, printed in the log) counts as an anti-materiel rifle (ordnance). For reference, .308 is about 3.5 kJ and .50 BMG about 18 kJ.");

            HandgunItemIDs = Config.Bind("Classification", "HandgunItemIDs", "", "Comma-separated ItemIDs always treated as handguns. These four lists override the automatic sorting.");
            LongGunItemIDs = Config.Bind("Classification", "LongGunItemIDs", "", "Comma-separated ItemIDs always treated as long guns.");
            OrdnanceItemIDs = Config.Bind("Classification", "OrdnanceItemIDs", "SosiggunFutureMeatleStorm, Sosiggun_M60, Sosiggun_MF_MG", "Comma-separated ItemIDs always treated as ordnance.");
            RotweinerItemIDs = Config.Bind("Classification", "RotweinerItemIDs", "", "Comma-separated ItemIDs always treated as Rotwiener creature weapons.");
            // Each forced-ID config string is tied to one of WeaponClassifier's shared lists,
            // which is parsed now and re-parsed on every change.
            BindIdList(HandgunItemIDs, WeaponClassifier.HandgunIds);
            BindIdList(LongGunItemIDs, WeaponClassifier.LongGunIds);
            BindIdList(OrdnanceItemIDs, WeaponClassifier.OrdnanceIds);
            BindIdList(RotweinerItemIDs, WeaponClassifier.RotweinerIds);

            StockCompensation = Config.Bind("Holding", "StockCompensation", 1.0f, new ConfigDescription(
                "How much of the extra stock length gets pushed forward so the stock doesn't sink into the sosig holding it. 1 = the back of the gun stays exactly where it is on a vanilla gun (the grip moves forward instead). 0 = the gun grows evenly around its grip (stock pokes further back).",
                new AcceptableValueRange<float>(0f, 1f)));
            // Range 0–2 meters.
            MaxStockShift = Config.Bind("Holding", "MaxStockShift", 0.5f, new ConfigDescription(
                "Safety cap, in meters, on how far forward a gun can be pushed by StockCompensation.",
                new AcceptableValueRange<float>(0f, 2f)));
            ShiftInInventorySlots = Config.Bind("Holding", "ShiftInInventorySlots", false,
                "Also apply the stock shift to guns a sosig is carrying in an inventory slot (not in its hands).");
            IgnoreCollisionsWithHolder = Config.Bind("Holding", "IgnoreCollisionsWithHolder", true,
                "Stop a scaled gun from physically bumping into the sosig carrying it (in hands or inventory). This prevents a bigger gun from shoving its own sosig around.");

            FixMissingRecoilProfile = Config.Bind("Compatibility", "FixMissingRecoilProfile", true,
                "Some sosig guns (e.g. the Meat Fortress ones) have no recoil profile, which makes the game throw errors when a player fires one two-handed, and can break other mods that rewrite sosig firing. This gives those guns a zero-recoil profile, which behaves the same as having none. Independent of scaling.");
            LogClassification = Config.Bind("Debug", "LogClassification", true,
                "Write one line per weapon type to the BepInEx log saying which class it was sorted into, why, and its multiplier, plus the list of Rotwiener creature weapons found. Handy while setting up the classes; turn off once you're happy to keep the console quiet.");
            LogMeasurements = Config.Bind("Debug", "LogMeasurements", false,
                "Write detailed per-weapon diagnostics to the BepInEx log: size, grab points, firing setup, holder info, recoil-profile fixes and the physics layer check. Only needed when troubleshooting.");

            // Runs once here so the ordnance set is filled before any weapon is classified, since
            // the change handler only fires on later edits.
            WeaponClassifier.ParseOrdnanceAmmoTypes(OrdnanceAmmoTypes.Value);
        }

        /// <summary>
        /// Parses immediately and then subscribes, so the list reflects the current value at every
        /// point after binding.
        /// </summary>
        private static void BindIdList(ConfigEntry<string> entry, ItemIdList list)
        {
            list.Parse(entry.Value);
            entry.SettingChanged += (s, e) => list.Parse(entry.Value);
        }

        /// <summary>
        /// A null setting is treated as empty; entries are split on commas, trimmed and blanks
        /// dropped, e.g. " A, ,B " yields {A, B}.
        /// </summary>
        private static void ParseExclusions()
        {
            // Cleared first so that entries removed from the setting stop being excluded.
            s_excluded.Clear();
            foreach (var part in (ExcludedItemIDs.Value ?? "").Split(','))
            {
                string trimmed = part.Trim();
                if (trimmed.Length > 0) s_excluded.Add(trimmed);
            }
        }

        /// <summary>
        /// A null itemId is never excluded.
        /// </summary>
        internal static bool IsExcluded(string itemId)
        {
            return itemId != null && s_excluded.Contains(itemId);
        }

        /// <summary>
        /// Reads each switch at call time, so toggling one affects weapons handled afterwards.
        /// </summary>
        internal static bool ShouldScaleType(SosigWeapon.SosigWeaponType type)
        {
            switch (type)
            {
                case SosigWeapon.SosigWeaponType.Gun:    return ScaleGuns.Value;
                case SosigWeapon.SosigWeaponType.Melee:  return ScaleMeleeWeapons.Value;
                case SosigWeapon.SosigWeaponType.Grenade:return ScaleGrenades.Value;
                case SosigWeapon.SosigWeaponType.Shield: return ScaleShields.Value;
                // Any weapon type outside these four cases is never scaled.
                default: return false;
            }
        }

        /// <summary>
        /// Diagnostic only: reports whether Unity's collision matrix lets the weapon layer and the
        /// body layer collide.
        /// </summary>
        private static void LogLayerCollision()
        {
            int weaponLayer = LayerMask.NameToLayer("AgentMeleeWeapon");
            int bodyLayer = LayerMask.NameToLayer("AgentBody");
            // NameToLayer returns -1 for an unknown layer name, and passing that to the physics
            // query would be meaningless, so the check stops here.
            if (weaponLayer < 0 || bodyLayer < 0)
            {
                Log.LogInfo("[Physics] Couldn't find the AgentMeleeWeapon / AgentBody layers.");
                return;
            }
            // GetIgnoreLayerCollision returns true when collisions are ignored, hence the
            // negation.
            bool collides = !Physics.GetIgnoreLayerCollision(weaponLayer, bodyLayer);
            Log.LogInfo("[Physics] Guns held by sosigs " + (collides
                ? "DO physically collide with sosig bodies in vanilla."
                : "do NOT physically collide with sosig bodies in vanilla."));
        }
    }
}
