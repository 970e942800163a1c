// Starts the plugin as BepInEx does, spawns sosig weapons as the game does, then has a sosig take
// the rifle in its hand and carry the pistol in its inventory slot.
using System;
using System.Linq;
using FistVR;
using SosigGunScale;
using UnityEngine;
using static FistVR.SosigWeapon;

Game.Start();
// Its Awake sets IM.Instance; the Grunt and Rotwiener templates list the rifle, RPG, pistol and
// spore gun as their weapons.
Game.Roster();

// rear and front are metres behind and ahead of the hold point, so the rifle's body is 0.9 m long
// and its muzzle sits 0.6 m ahead of the grip.
var rifle = Game.Spawn(Game.Weapon("Sosiggun_Rifle", SosigWeaponType.Gun, SosiggunAmmoType.Rifle, 0.3f, 0.6f));
var pistol = Game.Spawn(Game.Weapon("Sosiggun_Pistol", SosigWeaponType.Gun, SosiggunAmmoType.Pistol9mm, 0.05f, 0.15f));
var others = new[] {
    Game.Spawn(Game.Weapon("Sosiggun_RPG", SosigWeaponType.Gun, SosiggunAmmoType.Rocket, 0.5f, 0.6f)),
    Game.Spawn(Game.Weapon("Sosiggun_M60", SosigWeaponType.Gun, SosiggunAmmoType.Rifle, 0.4f, 0.7f)),
    Game.Spawn(Game.Weapon("Sosiggun_Spore", SosigWeaponType.Gun, SosiggunAmmoType.Zosig, 0.2f, 0.4f)),
    Game.Spawn(Game.Weapon("Sosig_Knife", SosigWeaponType.Melee, SosiggunAmmoType.Pistol9mm, 0.1f, 0.2f)),
};
foreach (var weapon in new[] { rifle, pistol }.Concat(others)) Report(weapon.ObjectWrapper.ItemID, weapon);
// Copies a rifle that has already been spawned, to report how a clone of it comes out.
Report("copy of Sosiggun_Rifle", UnityEngine.Object.Instantiate(rifle));

var (sosig, hand, slot) = Game.SpawnSosig("Sosig_Soldier(Clone)");
// A bipod collider that only switches on after the pickup, for the plugin's second pass.
var bipod = Game.Child(rifle.transform, "Bipod", new Vector3(0f, -0.05f, 0.4f)).gameObject.AddComponent<BoxCollider>();
// Stays disabled through the pickup, so the later count covers a collider that only became active
// afterwards.
bipod.enabled = false;
hand.PickUp(rifle.W);
// Hold shifts the rifle by the hand target's position minus its hold point's position.
hand.Hold();
Console.WriteLine($"Rifle in hand: hold point {Game.Ahead(rifle.W.RecoilHolder, hand.Target):0.####} m ahead of the hand target");
// ForceUpdateHold puts the root rigidbody on the target, not the hold point.
hand.ForceUpdateHold();
Console.WriteLine($"Rifle after ForceUpdateHold: root {Game.Ahead(rifle.transform, hand.Target):0.####} m ahead of the hand target");
slot.PlaceObjectIn(pistol.W);
slot.PhysHold();
Console.WriteLine($"Pistol in slot: hold point {Game.Ahead(pistol.W.RecoilHolder, slot.Target):0.####} m ahead of the slot target");

bipod.enabled = true;
Console.WriteLine($"Collider pairs ignored at pickup: rifle {Game.IgnoredPairs(rifle, sosig)}, pistol {Game.IgnoredPairs(pistol, sosig)}");
// Resumes any coroutine whose wait ends within these 2 seconds.
Time.Advance(2f);
Console.WriteLine($"Collider pairs ignored 2 s later: rifle {Game.IgnoredPairs(rifle, sosig)}, pistol {Game.IgnoredPairs(pistol, sosig)}");

static void Report (string label, SosigWeaponPlayerInterface weapon) {
    var marker = weapon.GetComponent<ScaledGunMarker>();
    // A weapon without a ScaledGunMarker reports a stock shift of 0.
    Console.WriteLine($"{label}: root scale x{weapon.transform.localScale.x:0.###}, stock shift {(marker != null ? marker.StockShift : 0f):0.####} m");
}
