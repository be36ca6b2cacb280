/*
 * Every test shares the static scene list, the clock, the random state and Global.gamePause, so
 * the assembly attribute turns off parallel runs and the constructor resets all of them before
 * each test. Each test then drives frames itself, either with Scene.Run for a fixed time or with
 * RunUntil until a condition holds. It checks its asserts against the public fields and state
 * getters of the live copies.
 */
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test loads the example's scene, changes what it needs, runs the frame loop and reads what the
/// game's own classes did. The states are SeekerLoopingOfficer's: 0 walking, 1 firing, 5 running away,
/// 6 charging, 7 standing at the end.
/// </summary>
public class SceneTests {
	readonly SpawnPoint spawn;

	public SceneTests () {
		// Without this, objects from the previous test would stay live and get Start and Update in
		// this test's frames, and Time.time would not start at zero.
		Scene.Clear();
		Global.gamePause = false;
		// Fixes the generator's state, so draws made before any reseed repeat from run to run.
		Random.seed = 1;
		spawn = Example.BuildScene();
	}

	/// <summary>
	/// The condition is checked before each frame, so a condition already true runs no frames. Each
	/// frame adds 1/60 s, so the default 60 s allows about 3600 frames.
	/// </summary>
	static void RunUntil (System.Func<bool> done, float seconds = 60.0f) {
		for (float end = Time.time + seconds; !done() && Time.time < end;) Scene.Frame();
	}

	/// <summary>
	/// Instantiate names copies "MusketFire(Clone)", and a destroyed copy leaves Scene.objects once
	/// its delay has passed. So only flashes still in play at this component's position are
	/// counted.
	/// </summary>
	static int Flashes (Component at) {
		return Scene.objects.Count(o => o.name == "MusketFire(Clone)" && (o.transform.position - at.transform.position).magnitude < 0.01f);
	}

	static float Distance (Component a, GameObject b) {
		return (a.transform.position - b.transform.position).magnitude;
	}

	[Fact]
	public void ShipSailsItsRouteLandsItsBoatsFiringThenLeaves () {
		// The first frame runs SpawnPoint.Start, which instantiates the ship; before it, only the
		// ship prefab exists, and All skips it because it is out of play.
		Scene.Frame();
		SeekerLoopingShip ship = Scene.All<SeekerLoopingShip>().Single();
		Scene.Run(10.0f);
		Assert.True(Distance(ship, spawn.shipWaypoints[4]) < 1.0f);
		Assert.Equal(3, ship.numberOfBoats);
		Assert.InRange(ship.ammoCount, 1, 19);
		Scene.Run(50.0f);
		Assert.Equal(0, ship.numberOfBoats);
		Assert.Equal(3, Scene.All<SeekerLoopingOfficer>().Count);
		Assert.Equal((1, 0), (spawn.killAmount, spawn.score));
		Scene.Run(15.0f);
		// The stub's == treats a destroyed object as null, but the reference and its transform
		// remain, so the next line can still read where the ship stopped.
		Assert.True(ship == null);
		Assert.True(Distance(ship, GameObject.Find("shipleavewaypoint14")) < 1.0f);
		Assert.Equal((1, 1), (spawn.killAmount, spawn.score));
	}

	[Fact]
	public void ShipSailsOnPastThePlayerOnItsRouteAndItsExit () {
		spawn.player.transform.position = new Vector3(-45, 0, 100);
		Scene.Frame();
		SeekerLoopingShip ship = Scene.All<SeekerLoopingShip>().Single();
		Scene.Run(10.0f);
		Assert.True(Distance(ship, spawn.shipWaypoints[4]) < 1.0f);
		spawn.player.transform.position = new Vector3(45, 0, 110);
		Scene.Run(70.0f);
		Assert.True(ship == null);
		Assert.Equal((1, 1), (spawn.killAmount, spawn.score));
	}

	[Fact]
	public void OfficerWalksItsRouteThenFiresUntilOutOfShots () {
		spawn.SpawnBoat();
		SeekerLoopingOfficer officer = Scene.All<SeekerLoopingOfficer>().Single();
		RunUntil(() => officer.GetState() != 0);
		// A waypoint index of 6 is one past the last of the six pier points.
		Assert.Equal((1, 6), (officer.GetState(), officer.GetCurrentWayPoint()));
		Assert.True(Distance(officer, spawn.pierWaypoints[5]) < 8.1f);
		Scene.Run(3.0f);
		Assert.InRange(officer.ammoCount, 1, 19);
		Assert.True(Flashes(officer) > 1);
		Assert.True(officer.GetComponent<AudioSource>().oneShots > 0);
		Scene.Run(10.0f);
		Assert.Equal(0, officer.ammoCount);
		Assert.Equal("stand", officer.GetComponent<Animation>().fadedTo);
		Scene.Run(5.0f);
		Assert.Equal(0, Flashes(officer));
	}

	[Fact]
	public void OfficerNearThePlayerStopsEarly () {
		// Places the player beside the officer's route, between the pier points at z 48 and 30.
		spawn.player.transform.position = new Vector3(0, 0, 40);
		spawn.SpawnBoat();
		SeekerLoopingOfficer officer = Scene.All<SeekerLoopingOfficer>().Single();
		RunUntil(() => officer.GetState() != 0);
		Assert.Equal(1, officer.GetState());
		Assert.True(officer.GetCurrentWayPoint() < 6);
		Assert.InRange(Distance(officer, spawn.player), 14.0f, 15.0f);
	}

	[Fact]
	public void FlagBearerStandsAtTheEndAndThenItsSoldiersFire () {
		spawn.player.transform.position = new Vector3(0, 0, -40);
		// Instantiate copies the prefab's public fields, so setting the field on the prefab before
		// SpawnBoat gives the spawned officer the flag.
		spawn.officerPrefab.GetComponent<SeekerLoopingOfficer>().isFlagMan = true;
		spawn.SpawnBoat();
		SeekerLoopingOfficer officer = Scene.All<SeekerLoopingOfficer>().Single();
		var soldiers = Scene.All<SeekerLoopingClone>();
		RunUntil(() => officer.GetState() != 0 || soldiers.Any(soldier => soldier.GetState() != 0));
		Assert.Equal((7, 6), (officer.GetState(), officer.GetCurrentWayPoint()));
		Assert.All(soldiers, soldier => Assert.Equal(1, soldier.GetState()));
		Vector3 end = officer.transform.position;
		Scene.Run(10.0f);
		// Compares the officer's position and shot count in one tuple: it has not moved and still
		// has 20 shots.
		Assert.Equal((end, 20), (officer.transform.position, officer.ammoCount));
		Assert.All(soldiers, soldier => Assert.InRange(soldier.ammoCount, 0, 19));
	}

	[Fact]
	public void SoldierWalksToItsPointThenFiresCrouching () {
		spawn.crouch = true;
		spawn.SpawnBoat();
		SeekerLoopingClone soldier = Scene.All<SeekerLoopingClone>().First();
		RunUntil(() => soldier.GetState() != 0);
		Assert.Equal(1, soldier.GetState());
		Assert.True(Distance(soldier, spawn.cloneWaypoints[0]) < 2.0f);
		Scene.Run(2.0f);
		Assert.InRange(soldier.ammoCount, 1, 19);
		Assert.True(Flashes(soldier) > 0);
		Assert.True(soldier.GetComponent<AudioSource>().oneShots > 0);
		Assert.Equal("crouch-fire", soldier.GetComponent<Animation>().fadedTo);
	}

	[Fact]
	public void SoldiersWhoseOfficerIsDestroyedRunAwayOrCharge () {
		spawn.SpawnBoat();
		SeekerLoopingOfficer officer = Scene.All<SeekerLoopingOfficer>().Single();
		var soldiers = Scene.All<SeekerLoopingClone>();
		Scene.Run(10.0f);
		// With no delay, the officer leaves the scene at the end of the next frame; 0.1 s is about
		// six frames.
		Object.Destroy(officer.gameObject);
		Scene.Run(0.1f);
		var runaways = soldiers.Where(soldier => soldier.GetState() == 5).ToList();
		var chargers = soldiers.Where(soldier => soldier.GetState() == 6).ToList();
		Assert.Equal((1, 2), (runaways.Count, chargers.Count));
		Assert.Equal(runaways.Count, spawn.killAmount);
		Scene.Run(30.0f);
		Assert.All(runaways, soldier => Assert.True(soldier == null));
		Assert.All(chargers, soldier => Assert.Equal((1, 0), (soldier.GetState(), soldier.ammoCount)));
	}

	[Fact]
	public void NothingMovesOrFiresWhilePausedAndAllGoesOnAfter () {
		spawn.SpawnBoat();
		Scene.Run(15.0f);
		// Positions of all bodies, then each ship's boats and shots; equal strings mean nothing
		// moved and nothing changed.
		string Snapshot () => string.Join(" ", Scene.All<Rigidbody>().Select(body => body.position))
			+ string.Join(" ", Scene.All<SeekerLoopingShip>().Select(ship => (ship.numberOfBoats, ship.ammoCount)));
		string before = Snapshot();
		Global.gamePause = true;
		Scene.Run(5.0f);
		Assert.Equal(before, Snapshot());
		Global.gamePause = false;
		Scene.Run(5.0f);
		Assert.NotEqual(before, Snapshot());
	}

	[Fact]
	public void WhenThePlayerIsDestroyedNobodyFiresAndTheEnemiesAreRemoved () {
		spawn.SpawnBoat();
		Scene.Run(20.0f);
		var soldiers = Scene.All<SeekerLoopingClone>();
		int shots = soldiers.Sum(soldier => soldier.ammoCount);
		// Once the player leaves the scene, spawn.player compares equal to null, so CheckPlayer
		// returns false.
		Object.Destroy(spawn.player);
		Scene.Run(1.0f);
		Assert.False(spawn.CheckPlayer());
		Assert.Equal(shots, soldiers.Sum(soldier => soldier.ammoCount));
		Assert.Empty(Scene.All<SeekerLoopingOfficer>());
		Assert.Empty(Scene.All<SeekerLoopingClone>());
		Assert.Empty(Scene.All<SeekerLoopingShip>());
	}

	[Fact]
	public void WithNoMuzzleFlashPrefabEnemiesFireWithoutFlashUntilOutOfShots () {
		// Instantiate copies this null into every spawned officer and soldier.
		spawn.officerPrefab.GetComponent<SeekerLoopingOfficer>().musketFire = null;
		spawn.clonePrefab.GetComponent<SeekerLoopingClone>().musketFire = null;
		spawn.SpawnBoat();
		SeekerLoopingOfficer officer = Scene.All<SeekerLoopingOfficer>().Single();
		SeekerLoopingClone soldier = Scene.All<SeekerLoopingClone>().First();
		// The condition is not expected to become true, so this runs the full 50 s.
		RunUntil(() => Scene.objects.Any(o => o.name == "MusketFire(Clone)"), 50.0f);
		Assert.DoesNotContain(Scene.objects, o => o.name == "MusketFire(Clone)");
		Assert.Equal((0, 0), (officer.ammoCount, soldier.ammoCount));
		Assert.Equal(20, soldier.GetComponent<AudioSource>().oneShots);
		Assert.Equal("stand", soldier.GetComponent<Animation>().fadedTo);
	}
}
