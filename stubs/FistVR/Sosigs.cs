// Stand-in for the game's own classes (Assembly-CSharp, namespace FistVR): the game is the host and
// can't run here. Sosigs, their hands and inventory slots, which take, hold and carry a weapon as
// the game does (the plugin patches these methods), and the item manager's enemy templates.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace FistVR {
    public class Sosig : MonoBehaviour {
        public List<SosigLink> Links = new List<SosigLink>();
    }

    public class SosigLink : MonoBehaviour { }

    public class SosigHand {
        public Sosig S;
        public bool IsHoldingObject;
        public SosigWeapon HeldObject;
        public Transform Target;
        public Transform Point_Aimed;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PickUp (SosigWeapon o) {
            HeldObject = o;
            IsHoldingObject = true;
        }

        /// Moves the held weapon so that its hold point lands on the hand's target.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Hold () {
            if (!IsHoldingObject || HeldObject == null) return;
            HeldObject.O.transform.position += Target.position - HeldObject.RecoilHolder.position;
        }

        /// Snaps the held weapon's root rigidbody onto the hand's target.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ForceUpdateHold () {
            if (!IsHoldingObject || HeldObject == null) return;
            HeldObject.O.RootRigidbody.position = Target.position;
            HeldObject.O.RootRigidbody.rotation = Target.rotation;
        }
    }

    public class SosigInventory {
        public Sosig S;

        public class Slot {
            public SosigInventory I;
            public Transform Target;
            public SosigWeapon HeldObject;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void PlaceObjectIn (SosigWeapon o) {
                HeldObject = o;
                o.SosigWithInventory = I.S;
            }

            /// Moves the carried weapon so that its hold point lands on the slot's target.
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void PhysHold () {
                if (HeldObject == null) return;
                HeldObject.O.transform.position += Target.position - HeldObject.RecoilHolder.position;
            }
        }
    }

    public enum SosigEnemyID { None, Grunt, Heavy, Rotwiener }

    public enum SosigEnemyCategory { Misc, Soldiers, Rotwieners }

    public class SosigEnemyTemplate {
        public SosigEnemyCategory SosigEnemyCategory;
        public List<FVRObject> WeaponOptions;
        public List<FVRObject> WeaponOptions_Secondary;
        public List<FVRObject> WeaponOptions_Tertiary;
    }

    /// The item manager: every enemy template by its id.
    public class IM : MonoBehaviour {
        public static IM Instance;
        public Dictionary<SosigEnemyID, SosigEnemyTemplate> odicSosigObjsByID = new Dictionary<SosigEnemyID, SosigEnemyTemplate>();

        void Awake () {
            Instance = this;
        }
    }
}
