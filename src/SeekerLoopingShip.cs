/*
 * Sails a ship along five waypoints. When the route ends with loop off, the ship holds position,
 * fires at the player, and asks SpawnPoint for a new boat each time a countdown runs out. After
 * numberOfBoats boats it swaps in a six-point exit route found by object name, sails it in
 * MOVEOFF, and on finishing destroys itself and adds one to the score. A player within 15 units
 * sends it briefly through FIRING, which keeps it moving. Facing turns smoothly toward the target
 * rather than snapping. With loop left true, neither the holding state nor the end of the exit
 * route is ever reached.
 */
using UnityEngine;

public class SeekerLoopingShip : MonoBehaviour {
	const int NEXTWAYPOINT = 0;
	const int FIRING = 1;
	const int RUNNING = 2;
	const int PLAYERDIED = 3;
	const int OUTOFBULLETS = 4;
	const int RUNAWAY = 5;
	const int RUNATPLAYER = 6;
	const int ENDWAYPOINTREACHED = 7;
	const int MOVEOFF = 8;

	Vector3 target = Vector3.zero; 
	Vector3 velocity;
	
	float startTime;
	float spawnTime;
	float elapsedTime;
	
	Vector3 moveDirection = Vector3.zero; 
	Vector3 distFromPlayer = Vector3.zero;

	
	GameObject player;

	int currentWaypoint;
	
	int seekState;
	
	public int numberOfBoats = 3;
	public float smooth;

	float lastShot = -10.0f;
	public float reloadTime = 0.5f;
	public int ammoCount = 20;
	
	Terrain terrain;
	
	Transform[] waypoint = new Transform[5];

	/// <summary>
	/// Overridden by SetSpeed.
	/// </summary>
	float speed = 20.0f;
	public bool loop = true;
	bool doOnce = true;

        public void SetSpeed(float spd)
        {
            speed = spd;
        }


	public void Awake () {
		// The countdown shrinks by the time since startTime on every frame, so it speeds up. At 60
		// frames per second the subtracted total is about 30·t², which reaches 8000 after roughly
		// 16.3 seconds.
		spawnTime = 8000.0f;
		elapsedTime = startTime = Time.time;
		seekState = NEXTWAYPOINT;
		terrain = (Terrain)FindObjectOfType(typeof(Terrain));
	}

	public void Start () {		

		player = GameObject.Find("SpawnPoint").GetComponent<SpawnPoint>().GetPlayerObject();

		// Faces the first waypoint at spawn. SetWaypoint must have been called before Start, since
		// slot 0 is not filled anywhere else.
		target.x = waypoint[currentWaypoint].position.x;
		target.z = waypoint[currentWaypoint].position.z;
		
		target.y = this.GetComponent<Rigidbody>().position.y;
		this.transform.LookAt(target);
	}
	public void Update () {
	
		if (!Global.gamePause) {	// There is no pause at this time
			if (player != null) {	// We found player object
				distFromPlayer.x = player.transform.position.x - this.transform.position.x;
				distFromPlayer.z = player.transform.position.z - this.transform.position.z;
			}
			else {					// Player was killed
				distFromPlayer.x = 50.0f;
				distFromPlayer.z = 50.0f;
				// Unity performs the destruction at the end of the frame, so the rest of this
				// Update still runs once.
				Destroy(this.gameObject);
			}
			
			switch (seekState) {
			// This will move the ship to the next waypoint
			case NEXTWAYPOINT: 

				if (currentWaypoint < waypoint.Length) {
					target.x = waypoint[currentWaypoint].position.x;
					target.z = waypoint[currentWaypoint].position.z;
								
					moveDirection.x = target.x - this.transform.position.x;
					moveDirection.z = target.z - this.transform.position.z;
					
					velocity = this.GetComponent<Rigidbody>().velocity;
					
					// Arriving within 1 unit moves on to the next waypoint without any random
					// offset.
					if (moveDirection.magnitude < 1.0f) {
						currentWaypoint++;
					}
					else if (distFromPlayer.magnitude < 15.0f) {							
						seekState = FIRING;
					}
					else {				
						velocity = moveDirection.normalized * speed;
					}					
				}	
				else if (loop == true) {					
					currentWaypoint = 0;
				}
				else {
					velocity = Vector3.zero;					
					startTime = Time.time;	// The first boat's countdown starts on arrival
					seekState = ENDWAYPOINTREACHED;
				}
				break;
			
			case FIRING:
				// The ship does not stop for the player: it steers on and goes back to sailing,
				// the exit points once they are set (six of them) or else the route
				velocity = moveDirection.normalized * speed;
				seekState = (waypoint.Length == 6) ? MOVEOFF : NEXTWAYPOINT;
				break; 
			
			case RUNNING:
				break; 
			
			case PLAYERDIED:											
				break;
			
			case OUTOFBULLETS:					
				break; 
			
			case RUNAWAY:
				break;
			
			case RUNATPLAYER:
				break;
				
			case ENDWAYPOINTREACHED:
		
				// After a time interval, spawn a new crewmen at the pier
				elapsedTime = Time.time - startTime;
				spawnTime -= elapsedTime;
				if (spawnTime < 0.0f && numberOfBoats > 0) {
					spawnTime = 8000.0f;
					startTime = Time.time;
					// startTime is reset so the next countdown measures elapsed time from this
					// spawn.
					GameObject.Find("SpawnPoint").GetComponent<SpawnPoint>().SpawnBoat();	
					numberOfBoats--;
				}
				
				// Shoot only if the player is alive
				if (GameObject.Find("SpawnPoint").GetComponent<SpawnPoint>().CheckPlayer()) {
						
					// Shoot only if the enough time has elapsed and the weapon is not out of ammo
					if (Time.time > reloadTime + lastShot && ammoCount > 0 && doOnce == false) {
						// Passes the player's transform as the argument to the Fire handlers on
						// this object.
						this.SendMessage("Fire", player.transform);
						lastShot = Time.time;
						ammoCount--;
					}
					else {
						doOnce = false;
					}
				}
						
				// A value of 0 set in the Inspector triggers departure on the first frame of this
				// state, without spawning any boat.
				if (numberOfBoats == 0) {
					GameObject.Find("SpawnPoint").GetComponent<SpawnPoint>().UpKillAmount();
					seekState = MOVEOFF;
					waypoint = new Transform[6];
					waypoint[0] = GameObject.Find("shipleavewaypoint1").transform;
					// Slots 0 and 1 are the same point, so after reaching it the index moves on
					// again on the next frame.
					waypoint[1] = waypoint[0];
					waypoint[2] = GameObject.Find("shipleavewaypoint11").transform;
					waypoint[3] = GameObject.Find("shipleavewaypoint12").transform;
					waypoint[4] = GameObject.Find("shipleavewaypoint13").transform;
					waypoint[5] = GameObject.Find("shipleavewaypoint14").transform;
					currentWaypoint = 0;
				}
				break;
				
				case MOVEOFF:
					if (currentWaypoint < waypoint.Length) {
					target.x = waypoint[currentWaypoint].position.x;
					target.z = waypoint[currentWaypoint].position.z;
								
					moveDirection.x = target.x - this.transform.position.x;
					moveDirection.z = target.z - this.transform.position.z;
					
					velocity = this.GetComponent<Rigidbody>().velocity;
					
					if (moveDirection.magnitude < 1.0f) {
						currentWaypoint++;
					}
					else if (distFromPlayer.magnitude < 15.0f) {							
						seekState = FIRING;
					}
					else {				
						velocity = moveDirection.normalized * speed;
					}					
				}	
				else if (loop == true) {					
					currentWaypoint = 0;
				}
				else {
					velocity = Vector3.zero;					
					// The destruction is deferred to the end of the frame, so the score call that
					// follows still runs.
					Destroy(this.gameObject);
					GameObject.Find("SpawnPoint").GetComponent<SpawnPoint>().IncreaseScore(1);
				}
				break;
			
			}	/* End of switch */

	
			// Keep the ship parked on terrain level
				Vector3 newPos = this.transform.position;
				
				newPos.y = terrain.SampleHeight(this.transform.position);
				
				this.transform.position = newPos;
				
				this.GetComponent<Rigidbody>().velocity = velocity;

				// Zeroing y keeps the turn horizontal. Slerping by smooth·deltaTime covers only
				// that fraction of the remaining angle each frame, for example 1/30 with smooth 2
				// at 60 fps.
				Vector3 lookDirection = target - this.transform.position;
				lookDirection.y = 0;
				var rotation = Quaternion.LookRotation (lookDirection);
        		transform.rotation = Quaternion.Slerp(this.transform.rotation, rotation, smooth * Time.deltaTime);
		
		} // End of if (!gamePause)	
		else {
			Vector3 newPos = this.transform.position;
		
			newPos.y = terrain.SampleHeight(this.transform.position);
		
			this.transform.position = newPos;
			
			this.GetComponent<Rigidbody>().velocity = Vector3.zero;
		}
	}	/* End of Update() */
	
	/// <summary>
	/// Fills the five-slot route, and the points array needs at least five entries.
	/// </summary>
	public void SetWaypoint (GameObject[] points) {
		waypoint[0] = points[0].transform;
		waypoint[1] = points[1].transform;
		waypoint[2] = points[2].transform;
		waypoint[3] = points[3].transform;
		waypoint[4] = points[4].transform;
	}
}
