// Loads the plugin once for all tests, as the example does, over a config file that a user has
// edited, and keeps all that the plugin logs.
using System;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using SosigGunScale;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

static class Host {
    public static readonly StringWriter Log = new StringWriter();
    public static readonly string ConfigFile;
    public static readonly string LoadLog;

    static Host () {
        Console.SetOut(Log);
        Paths.ConfigPath = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");
        ConfigFile = Path.Combine(Paths.ConfigPath, Plugin.Guid + ".cfg");
        Directory.CreateDirectory(Paths.ConfigPath);
        File.WriteAllText(ConfigFile, "[Scale]\nHandgunMultiplier = 2\nLongGunMultiplier = 9\n\n[Classification]\n" +
            "OrdnanceAmmoTypes = Rocket, Bogus\n\n[Debug]\nLogMeasurements = true\n");
        Game.Start();
        LoadLog = Log.ToString();
        Game.Roster();
    }

    /// Puts every setting back to its default and returns what the plugin logs from then on.
    public static Func<string> Fresh () {
        foreach (FieldInfo f in typeof(Plugin).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
            if (f.GetValue(null) is ConfigEntryBase entry) entry.BoxedValue = entry.DefaultValue;
        int from = Log.GetStringBuilder().Length;
        return () => Log.ToString().Substring(from);
    }
}
