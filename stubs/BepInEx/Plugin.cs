// Stand-in for the BepInEx mod loader (it can't run here): the plugin attributes, the plugin base
// class with its config file and log, and the log source that writes to the console.
using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx {
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute {
        public BepInPlugin (string GUID, string Name, string Version) {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute {
        public BepInProcess (string ProcessName) { this.ProcessName = ProcessName; }
        public string ProcessName { get; }
    }

    public static class Paths {
        /// The folder that plugins' config files go to; the host may point it elsewhere.
        public static string ConfigPath = Path.Combine("BepInEx", "config");
    }

    /// Makes the plugin's config file (named after its GUID) and its log (named after the plugin)
    /// from its [BepInPlugin] attribute when the component is created.
    public abstract class BaseUnityPlugin : MonoBehaviour {
        protected BaseUnityPlugin () {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging {
    public class ManualLogSource {
        public ManualLogSource (string sourceName) { SourceName = sourceName; }

        public string SourceName { get; }

        public void LogInfo (object data) => Log("Info", data);
        public void LogWarning (object data) => Log("Warning", data);
        public void LogError (object data) => Log("Error", data);

        void Log (string level, object data) => Console.WriteLine("[" + level.PadRight(7) + ":" + SourceName + "] " + data);
    }
}
