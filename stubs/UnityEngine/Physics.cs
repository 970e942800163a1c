// Stand-in for Unity's UnityEngine assembly (the engine can't run here): colliders, rigidbodies,
// ignored collision pairs and the layer matrix. IgnoreLayerCollision and LayerMask.SetLayerName
// are the host's part: the game's settings name its layers and set their collisions.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public abstract class Collider : Component {
        public bool enabled = true;
        /// The world-aligned box around the collider.
        public abstract Bounds bounds { get; }
    }

    public class BoxCollider : Collider {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        public override Bounds bounds => new Bounds(center, size).ToWorld(transform);
    }

    /// Setting its position or rotation moves its transform.
    public class Rigidbody : Component {
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
    }

    public static class Physics {
        static readonly HashSet<long> s_ignoredPairs = new HashSet<long>();
        static readonly bool[,] s_ignoredLayers = new bool[32, 32];

        static long Pair (Collider a, Collider b) {
            int i = a.GetInstanceID(), j = b.GetInstanceID();
            return i < j ? ((long)i << 32) | (uint)j : ((long)j << 32) | (uint)i;
        }

        public static void IgnoreCollision (Collider collider1, Collider collider2, bool ignore = true) {
            if (ignore) s_ignoredPairs.Add(Pair(collider1, collider2));
            else s_ignoredPairs.Remove(Pair(collider1, collider2));
        }

        public static bool GetIgnoreCollision (Collider collider1, Collider collider2) => s_ignoredPairs.Contains(Pair(collider1, collider2));

        public static void IgnoreLayerCollision (int layer1, int layer2, bool ignore = true) =>
            s_ignoredLayers[layer1, layer2] = s_ignoredLayers[layer2, layer1] = ignore;

        public static bool GetIgnoreLayerCollision (int layer1, int layer2) => s_ignoredLayers[layer1, layer2];
    }

    public struct LayerMask {
        static readonly string[] s_names = new string[32];

        public static void SetLayerName (int layer, string name) => s_names[layer] = name;

        /// -1 for a name that no layer has.
        public static int NameToLayer (string layerName) => Array.IndexOf(s_names, layerName);
    }
}
