using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Does the engine's part: builds the scene as the engine would load it, then runs its frames until the
/// ship has left and the crews have fired, printing what the scene holds every ten game seconds.
/// </summary>
public static class Example {
	static readonly string[] states = { "NEXTWAYPOINT", "FIRING", "RUNNING", "PLAYERDIED", "OUTOFBULLETS", "RUNAWAY", "RUNATPLAYER", "ENDWAYPOINTREACHED" };

	public static void Main () {
		SpawnPoint spawn = BuildScene();
		while (Time.time < 90.0f) {
			Scene.Run(10.0f);
			Console.WriteLine($"t={Time.time:F0}s kills {spawn.killAmount} score {spawn.score}");
			foreach (SeekerLoopingShip ship in Scene.All<SeekerLoopingShip>()) {
				Console.WriteLine($"  ship {ship.transform.position} boats {ship.numberOfBoats} shots {ship.ammoCount}");
			}
			foreach (SeekerLoopingOfficer officer in Scene.All<SeekerLoopingOfficer>()) {
				Console.WriteLine($"  officer {officer.transform.position} point {officer.GetCurrentWayPoint()} {states[officer.GetState()]} shots {officer.ammoCount}");
			}
			foreach (SeekerLoopingClone soldier in Scene.All<SeekerLoopingClone>()) {
				Console.WriteLine($"  soldier {soldier.transform.position} {states[soldier.GetState()]} shots {soldier.ammoCount}");
			}
		}
	}

	/// <summary>
	/// The player stands at the origin of a flat terrain. The ship sails in to the pier's north, the
	/// officers' route runs from the pier towards the player, and the soldiers' points lie within range.
	/// </summary>
	public static SpawnPoint BuildScene () {
		new GameObject("Terrain").AddComponent<Terrain>();
		SpawnPoint spawn = new GameObject("SpawnPoint").AddComponent<SpawnPoint>();
		spawn.player = new GameObject("Player");
		GameObject musketFire = Scene.Prefab("MusketFire");

		SeekerLoopingShip ship = Enemy<SeekerLoopingShip>("Ship");
		ship.loop = false;
		ship.smooth = 2.0f;
		spawn.shipPrefab = ship.gameObject;

		SeekerLoopingOfficer officer = Enemy<SeekerLoopingOfficer>("Officer");
		officer.musketFire = musketFire;
		officer.musketPos = officer.transform;
		officer.gunFire = new AudioClip();
		spawn.officerPrefab = officer.gameObject;

		SeekerLoopingClone soldier = Enemy<SeekerLoopingClone>("Soldier");
		soldier.musketFire = musketFire;
		soldier.musketPos = soldier.transform;
		soldier.musketFireSnd = new AudioClip();
		spawn.clonePrefab = soldier.gameObject;

		spawn.shipWaypoints = Points("shipwaypoint", -120, 160, -90, 130, -60, 110, -30, 95, 0, 85);
		spawn.pierWaypoints = Points("pierwaypoint", 0, 55, 5, 48, -5, 42, 5, 36, -5, 30, 0, 25);
		spawn.cloneWaypoints = Points("clonewaypoint", -8, 23, 0, 24.5f, 8, 23);
		// The exit points that the ship finds by name: shipleavewaypoint1, then 11 to 14
		Points("shipleavewaypoint", 30, 100);
		Points("shipleavewaypoint1", 60, 120, 100, 150, 150, 180, 200, 200);
		return spawn;
	}

	static T Enemy<T> (string name) where T : Component, new() {
		GameObject prefab = Scene.Prefab(name);
		prefab.AddComponent<Rigidbody>();
		prefab.AddComponent<Animation>();
		prefab.AddComponent<AudioSource>();
		return prefab.AddComponent<T>();
	}

	/// <summary>
	/// Ground points named name1, name2, ... at the given x, z pairs.
	/// </summary>
	static GameObject[] Points (string name, params float[] xz) {
		return Enumerable.Range(0, xz.Length / 2).Select(i => {
			GameObject point = new GameObject(name + (i + 1));
			point.transform.position = new Vector3(xz[2 * i], 0, xz[2 * i + 1]);
			return point;
		}).ToArray();
	}
}
