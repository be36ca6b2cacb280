using UnityEngine;

/// <summary>
/// Sits on the scene object named "SpawnPoint": sends the ship along its route, lands the crews that
/// the ship brings to the pier, and keeps the player, the kills and the score.
/// </summary>
public class SpawnPoint : MonoBehaviour {
	public GameObject player;
	
	public GameObject shipPrefab;
	public GameObject officerPrefab;
	public GameObject clonePrefab;
	
	/// <summary>
	/// The ship's five route points; it is spawned at the first.
	/// </summary>
	public GameObject[] shipWaypoints;
	/// <summary>
	/// The officer's six route points, from the pier where each boat lands.
	/// </summary>
	public GameObject[] pierWaypoints;
	/// <summary>
	/// One soldier lands for each point, and walks to it.
	/// </summary>
	public GameObject[] cloneWaypoints;
	
	public float range = 25.0f;
	public bool crouch = false;
	
	public int killAmount;
	public int score;

	public void Start () {
		GameObject ship = Instantiate(shipPrefab, shipWaypoints[0].transform.position, Quaternion.identity) as GameObject;
		ship.GetComponent<SeekerLoopingShip>().SetWaypoint(shipWaypoints);
	}
	
	public GameObject GetPlayerObject () {
		return player;
	}
	public bool CheckPlayer () {
		return player != null;
	}
	public void UpKillAmount () {
		killAmount++;
	}
	public void IncreaseScore (int amount) {
		score += amount;
	}
	
	public void SpawnBoat () {
		Vector3 pier = pierWaypoints[0].transform.position;
		
		GameObject officer = Instantiate(officerPrefab, pier, Quaternion.identity) as GameObject;
		officer.GetComponent<SeekerLoopingOfficer>().SetWaypoint(pierWaypoints);
		
		for (int i = 0; i < cloneWaypoints.Length; i++) {
			GameObject clone = Instantiate(clonePrefab, pier, Quaternion.identity) as GameObject;
			// The officer must be set before the soldier's first Update
			clone.GetComponent<SeekerLoopingClone>().SetOfficer(officer, range, crouch);
			clone.GetComponent<SeekerLoopingClone>().SetWaypointClone(cloneWaypoints[i].transform);
		}
	}
}
