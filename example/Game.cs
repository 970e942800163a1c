// The game's and the loader's part, played by the host: the game's physics layers, the plugin added
// as BepInEx adds it, the item manager's enemy rosters, sosig weapons built like prefabs and spawned,
// and a sosig to hold them.
using System.Collections.Generic;
using FistVR;
using SosigGunScale;
using UnityEngine;

public static class Game {
    /// Names the game's two agent layers, lets them collide, then loads the plugin: a new game object
    /// with the Plugin component added, so the engine sends it Awake.
    public static Plugin Start () {
        LayerMask.SetLayerName(13, "AgentMeleeWeapon");
        LayerMask.SetLayerName(14, "AgentBody");
        Physics.IgnoreLayerCollision(13, 14, false);
        return new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    }

    /// The item manager with two enemy templates: soldiers carrying guns, and Rotwieners carrying a launcher.
    public static IM Roster () {
        IM im = new GameObject("IM").AddComponent<IM>();
        im.odicSosigObjsByID[SosigEnemyID.Grunt] = new SosigEnemyTemplate {
            SosigEnemyCategory = SosigEnemyCategory.Soldiers,
            WeaponOptions = Items("Sosiggun_Rifle", "Sosiggun_RPG"),
            WeaponOptions_Secondary = Items("Sosiggun_Pistol"),
        };
        im.odicSosigObjsByID[SosigEnemyID.Rotwiener] = new SosigEnemyTemplate {
            SosigEnemyCategory = SosigEnemyCategory.Rotwieners,
            WeaponOptions = Items("Sosiggun_Spore"),
        };
        return im;
    }

    public static List<FVRObject> Items (params string[] itemIds) {
        var items = new List<FVRObject>();
        foreach (string id in itemIds) items.Add(new FVRObject { ItemID = id });
        return items;
    }

    /// A sosig weapon under an inactive root, as a prefab's copy is before it becomes active: the
    /// interface, weapon, rigidbody and collider on the root, the hold point (RecoilHolder), the muzzle,
    /// and a body mesh reaching rear metres behind the hold point and front metres ahead of it.
    public static SosigWeaponPlayerInterface Weapon (string itemId, SosigWeapon.SosigWeaponType type,
        SosigWeapon.SosiggunAmmoType ammo, float rear, float front) {
        var root = new GameObject(itemId + "(Clone)");
        root.SetActive(false);
        var swpi = root.AddComponent<SosigWeaponPlayerInterface>();
        var w = root.AddComponent<SosigWeapon>();
        root.AddComponent<Rigidbody>();
        var size = new Vector3(0.05f, 0.1f, rear + front);
        root.AddComponent<BoxCollider>().size = size;
        swpi.ObjectWrapper = new FVRObject { ItemID = itemId };
        swpi.W = w;
        w.O = swpi;
        w.Type = type;
        w.AmmoType = ammo;
        var grip = new Vector3(0f, 0.02f, 0.05f);
        w.RecoilHolder = Child(root.transform, "RecoilHolder", grip);
        w.Muzzle = Child(root.transform, "Muzzle", grip + new Vector3(0f, 0f, front));
        Transform body = Child(root.transform, "Body", grip + new Vector3(0f, 0f, (front - rear) / 2f));
        body.gameObject.AddComponent<MeshFilter>().sharedMesh = Box(size);
        body.gameObject.AddComponent<MeshRenderer>();
        return swpi;
    }

    /// Activates the weapon as the game does when it spawns one: Awake runs with the hierarchy in place.
    public static SosigWeaponPlayerInterface Spawn (SosigWeaponPlayerInterface weapon) {
        weapon.gameObject.SetActive(true);
        return weapon;
    }

    public static Mesh Box (Vector3 size) => new Mesh { bounds = new Bounds(Vector3.zero, size) };

    public static Transform Child (Transform parent, string name, Vector3 localPosition) {
        Transform t = new GameObject(name).transform;
        t.SetParent(parent, false);
        t.localPosition = localPosition;
        return t;
    }

    /// An upright sosig 1.7 m tall (head, torso and legs links, each with a box collider), a hand whose
    /// target is ahead of it at chest height, and an inventory slot at its hip.
    public static (Sosig sosig, SosigHand hand, SosigInventory.Slot slot) SpawnSosig (string name) {
        Sosig sosig = new GameObject(name).AddComponent<Sosig>();
        sosig.Links.Add(Link(sosig, "Head", 1.55f, 0.3f));
        sosig.Links.Add(Link(sosig, "Torso", 1.1f, 0.6f));
        sosig.Links.Add(Link(sosig, "Legs", 0.4f, 0.8f));
        var hand = new SosigHand {
            S = sosig,
            Target = Child(sosig.transform, "HandTarget", new Vector3(0.25f, 1.2f, 0.4f)),
            Point_Aimed = Child(sosig.transform, "AimPoint", new Vector3(0f, 1.5f, 10f)),
        };
        var slot = new SosigInventory.Slot {
            I = new SosigInventory { S = sosig },
            Target = Child(sosig.transform, "SlotTarget", new Vector3(-0.2f, 0.9f, -0.1f)),
        };
        return (sosig, hand, slot);
    }

    static SosigLink Link (Sosig sosig, string name, float y, float height) {
        Transform t = Child(sosig.transform, name, new Vector3(0f, y, 0f));
        t.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.3f, height, 0.3f);
        return t.gameObject.AddComponent<SosigLink>();
    }

    /// How far t lies from the target along the target's forward.
    public static float Ahead (Transform t, Transform target) => Vector3.Dot(t.position - target.position, target.forward);

    /// How many pairs of the weapon's colliders and the sosig's link colliders ignore each other, of all pairs.
    public static string IgnoredPairs (FVRPhysicalObject weapon, Sosig sosig) {
        int ignored = 0, pairs = 0;
        foreach (Collider a in weapon.GetComponentsInChildren<Collider>(false))
            foreach (SosigLink link in sosig.Links)
                foreach (Collider b in link.GetComponentsInChildren<Collider>(false)) {
                    pairs++;
                    if (Physics.GetIgnoreCollision(a, b)) ignored++;
                }
        return ignored + " of " + pairs;
    }
}
