// Stand-in for the game's own classes (Assembly-CSharp, namespace FistVR): the game is the host and
// can't run here. Plain data with the fields the plugin reads; FVRPhysicalObject.Awake does the
// plain game work, and the plugin patches it.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace FistVR {
    public class FVRObject {
        public string ItemID;
    }

    public class FVRInteractiveObject : MonoBehaviour {
        public Transform PoseOverride;
    }

    public class FVRPhysicalObject : FVRInteractiveObject {
        public enum FVRPhysicalObjectSize { Small, Medium, Large, Massive }

        public FVRObject ObjectWrapper;
        public FVRPhysicalObjectSize Size;
        public Transform StockPos;
        public FVRInteractiveObject Foregrip;
        public Rigidbody RootRigidbody;

        /// <summary>
        /// In this stub Awake only sets RootRigidbody to the Rigidbody on the weapon's own object,
        /// so it stays null when there is none, whereas the game's own FVRPhysicalObject.Awake does
        /// more setup besides.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void Awake () {
            RootRigidbody = GetComponent<Rigidbody>();
        }
    }

    public class SosigWeaponPlayerInterface : FVRPhysicalObject {
        public SosigWeapon W;
        public GameObject HoloSight;
    }

    public class SosigWeapon : MonoBehaviour {
        public enum SosigWeaponType { Gun, Melee, Grenade, Shield }
        public enum SosiggunAmmoType { Pistol9mm, Pistol556, Pistol45ACP, Rifle, AntiMateriel, Rocket, Machinegun, Grenade, Zosig }

        public SosigWeaponType Type;
        public SosiggunAmmoType AmmoType;
        public Transform RecoilHolder;
        public Transform Muzzle;
        public List<Vector3> MuzzleOffsetSets = new List<Vector3>();
        public bool HasMuzzleOffsetSet;
        public GameObject Laser;
        public bool isFullAuto;
        public int ShotsPerLoad;
        public GameObject Projectile;
        public int ProjectilesPerShot = 1;
        public float ProjectileSpread;
        public SosigWeaponRecoilProfile RecoilP;
        public FVRPhysicalObject O;
        public Sosig SosigWithInventory;
    }

    public class SosigWeaponRecoilProfile : ScriptableObject {
        public Vector4 RecoilPerShot;
        public Vector3 RecoilRecoveryMults;
        public float PlayerAltGripMult;
    }

    public class BallisticProjectile : MonoBehaviour {
        public float Mass;
        public float MuzzleVelocityBase;
    }
}
