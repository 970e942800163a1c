using System.Collections.Generic;
using FistVR;
using UnityEngine;

namespace SosigGunScale
{
    /// <summary>
    /// Per-gun data for one scaled gun: the stock shift the holding offset must apply to it,
    /// the scale applied, and the holders whose colliders this gun has been told to ignore.
    /// </summary>
    public class ScaledGunMarker : MonoBehaviour
    {
        public SosigWeapon Weapon;
        public string ItemID;
        public float StockShift;
        public float VanillaLength;
        public float AppliedScale = 1f;
        /// <summary>
        /// NonSerialized, so a copy made by Instantiate starts with its own empty set from the
        /// initializer.
        /// </summary>
        [System.NonSerialized] public HashSet<int> IgnoredWith = new HashSet<int>();

        private int m_weaponId;

        private void Awake()
        {
            // Register a shift that is already set before Bind() runs.
            if (Weapon == null) Weapon = GetComponent<SosigWeapon>();
            if (Weapon != null)
            {
                m_weaponId = Weapon.GetInstanceID();
                // Only a positive shift is registered here. Bind registers any value, including
                // zero.
                if (StockShift > 0f) GunScaler.RegisterShift(m_weaponId, StockShift);
            }
        }

        internal void Bind(SosigWeapon w, float stockShift)
        {
            Weapon = w;
            StockShift = stockShift;
            m_weaponId = w.GetInstanceID();
            GunScaler.RegisterShift(m_weaponId, stockShift);
        }

        /// <summary>
        /// m_weaponId stays 0 until a weapon is found, so a marker that never found one unregisters
        /// nothing.
        /// </summary>
        private void OnDestroy()
        {
            if (m_weaponId != 0) GunScaler.UnregisterShift(m_weaponId);
        }
    }

    /// <summary>Parses comma-separated ItemIDs out of a config string.</summary>
    internal sealed class ItemIdList
    {
        private readonly HashSet<string> m_ids = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Same rules as the exclusion list: null means empty, blanks are dropped, and matching
        /// ignores case.
        /// </summary>
        internal void Parse(string raw)
        {
            m_ids.Clear();
            foreach (var part in (raw ?? "").Split(','))
            {
                string trimmed = part.Trim();
                if (trimmed.Length > 0) m_ids.Add(trimmed);
            }
        }

        internal bool Contains(string id)
        {
            return id != null && m_ids.Contains(id);
        }
    }
}
