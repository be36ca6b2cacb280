/*
 * Moves an officer through six waypoints. It stops to fire when the player is within 15 units or
 * when the route ends, and an officer marked as flag man stands instead of firing. Every waypoint
 * after the first gets a random offset of up to 5 units on x and z, chosen when the previous one
 * is reached. Clones read this officer's state, current index and waypoint array through the
 * public getters, so those values drive their behaviour. Each Update measures the distance to the
 * player, runs one state step, and then applies terrain height, velocity and facing except in
 * ENDWAYPOINTREACHED. SetWaypoint must fill all six slots before the officer reaches its first
 * target, because the next slot is read on arrival.
 */
using UnityEngine;

public class SeekerLoopingOfficer : MonoBehaviour {
	const int NEXTWAYPOINT = 0;
	const int FIRING = 1;
	const int RUNNING = 2;
	const int PLAYERDIED = 3;
	const int OUTOFBULLETS = 4;
	const int RUNAWAY = 5;
	const int RUNATPLAYER = 6;
	const int ENDWAYPOINTREACHED = 7;

	Vector3 target = Vector3.zero; 
	Vector3 velocity;
	
	Vector3 moveDirection = Vector3.zero; 
	Vector3 distFromPlayer = Vector3.zero;
	
	GameObject player;

	int currentWaypoint;
	
	int seekState;
	
	public bool isFlagMan;
	
	public GameObject musketFire;
	public Transform  musketPos;
	
	/// <summary>
	/// Awake puts the officer's own transform in slot 0, and SetWaypoint overwrites all six slots.
	/// </summary>
	Transform[] waypoint = new Transform[6];

	float speed = 1.9f;
	public bool loop = true;


	public float reloadTime = 0.5f;
	public int ammoCount = 20;	
	/// <summary>
	/// Starting far in the past removes the reload wait, so the first shot is gated only by doOnce
	/// and waitTime.
	/// </summary>
	float lastShot = -10.0f;
	public AudioClip gunFire;
	
	float waitTime = 1.0f;
	bool doOnce = true;
	Terrain terrain;
	

        public void SetSpeed(float spd)
        {
            speed = spd;
        }

	public void Awake () {
		waypoint[0] = this.transform;
		seekState = NEXTWAYPOINT;
		
		this.GetComponent<Animation>()["walk-armed"].speed = 8;
		this.GetComponent<Animation>().CrossFade("walk-armed");

	}
	public void Start () {		
		player = GameObject.Find("SpawnPoint").GetComponent<SpawnPoint>().GetPlayerObject();
		// The first target has no jitter. Later targets are only picked on arrival.
		target.x = waypoint[currentWaypoint].position.x;
		target.z = waypoint[currentWaypoint].position.z;
		terrain = (Terrain)FindObjectOfType(typeof(Terrain));
	}

	public void Update () {
	
		if (!Global.gamePause)  {	// There is no pause at this time
			if (player != null) {	// We found player object
				distFromPlayer.x = player.transform.position.x - this.transform.position.x;
				distFromPlayer.z = player.transform.position.z - this.transform.position.z;
			}
			else {					// Player was killed
				distFromPlayer.x = 50.0f;
				distFromPlayer.z = 50.0f;
				seekState = PLAYERDIED;
				this.GetComponent<Animation>().CrossFade("stand");
			}
			
			switch (seekState) {
			// This will move the officer to the next waypoint
			case NEXTWAYPOINT: 

				if (currentWaypoint < waypoint.Length) {
					moveDirection.x = target.x - this.transform.position.x;
					moveDirection.z = target.z - this.transform.position.z;
					
					velocity = this.GetComponent<Rigidbody>().velocity;
					
					// Reaching within 1 unit selects the next waypoint. For example, a waypoint at
					// x = 100 gives a target x between 95 and 105.
					if (moveDirection.magnitude < 1.0f) {
						currentWaypoint++;
						if (currentWaypoint < waypoint.Length) {
							target.x = waypoint[currentWaypoint].position.x + Random.Range(-5f, 5f);
							target.z = waypoint[currentWaypoint].position.z + Random.Range(-5f, 5f);
							Random.seed = (int)Time.time;
						}
						else if (isFlagMan) {
							seekState = ENDWAYPOINTREACHED;
							this.GetComponent<Animation>().CrossFade("stand");
						}
						else {
							seekState = FIRING;
							this.GetComponent<Animation>().CrossFade("stand-fire");
						}
					}
					else if (distFromPlayer.magnitude < 15.0f) {
						if (isFlagMan) {
							seekState = ENDWAYPOINTREACHED;
							this.GetComponent<Animation>().CrossFade("stand");
						}
						else {
							seekState = FIRING;
							this.GetComponent<Animation>().CrossFade("stand-fire");
						}

					}
					else {				
						velocity = moveDirection.normalized * speed;
						this.GetComponent<Animation>().CrossFade("walk-armed");
					}					
				}	
				else {
					Debug.Log("end waypoint reached");
					if (loop == true) {					
						currentWaypoint = 0;
					}
					else {
						velocity = Vector3.zero;
						if (isFlagMan) {
							seekState = ENDWAYPOINTREACHED;
							this.GetComponent<Animation>().CrossFade("stand");
						}
						else {
							seekState = FIRING;
							this.GetComponent<Animation>().CrossFade("stand-fire");
						}
					}
				}	
				break;
			
			case FIRING:
				velocity = Vector3.zero;					
				target.x = player.transform.position.x;
				target.z = player.transform.position.z;
				

		
				// The velocity is set to zero at the end of this case, so the officer stands while
				// firing and only turns toward the player through target.
				velocity = (player.transform.position - this.transform.position).normalized * speed;	

					
				// Shoot only if the player is alive
				if (GameObject.Find("SpawnPoint").GetComponent<SpawnPoint>().CheckPlayer()) {
						
					// Shoot only if the enough time has elapsed and the weapon is not out of ammo
					if (Time.time > reloadTime + lastShot && ammoCount > 0 && doOnce == false && waitTime < 0.0f) {
						this.SendMessage("Fire");
						this.GetComponent<Animation>().CrossFade("stand-fire");
						
						// The firing sound and its random pitch are tied to the muzzle effect, so
						// without musketFire the shot is silent.
						if (musketFire != null) {		// Draw gunfire	
							this.GetComponent<AudioSource>().PlayOneShot(gunFire);
							Random.seed = (int)Time.time; 
							this.GetComponent<AudioSource>().pitch = Random.Range(0.9f, 1.1f);
							
							GameObject clone = Instantiate(musketFire, musketPos.position, this.transform.rotation) as GameObject;
							Destroy(clone, 5.0f);	// Destroy the gunfire
						}
					
						lastShot = Time.time;
						ammoCount--;
					}
					else {
						// The first FIRING frame always comes here, and clearing doOnce enables
						// the following frames.
						doOnce = false;
						if (ammoCount <= 0) {	// Stop firing and stay in the stand position
							this.GetComponent<Animation>().CrossFade("stand");
						}
					}
				}
						
				velocity = Vector3.zero;	
				// Must fall below zero before any shot, which gives about one second of delay
				// after entering FIRING.
				waitTime -= Time.deltaTime;
				break; 
			
			case RUNNING:
				break; 
			
			case PLAYERDIED:					
				Destroy(this.gameObject);
				break;
			
			case OUTOFBULLETS:					

				break; 
			
			case RUNAWAY:
				break;
			
			case RUNATPLAYER:
				break;
				
			case ENDWAYPOINTREACHED:
				// Because the shared terrain step below is skipped in this state, a flag man is
				// pinned to the ground and stopped here. Other officers get no movement update in
				// this state.
				if (isFlagMan) {
					this.GetComponent<Animation>().CrossFade("stand");
					Vector3 newPos = this.transform.position;
		
					newPos.y = terrain.SampleHeight(this.transform.position);
			
					this.transform.position = newPos;
					
					this.GetComponent<Rigidbody>().velocity = Vector3.zero;
				}
				break;
			}	/* End of switch */
			// Keep the officer parked on terrain level
			if (player != null && seekState != ENDWAYPOINTREACHED)	{
				Vector3 newPos = this.transform.position;
		
				newPos.y = terrain.SampleHeight(this.transform.position);
		
				this.transform.position = newPos;
				
				this.GetComponent<Rigidbody>().velocity = velocity;

				target.y = this.GetComponent<Rigidbody>().position.y;
				this.transform.LookAt(target);
			}
		}
		else {	// Pause is on
			Vector3 newPos = this.transform.position;
		
			newPos.y = terrain.SampleHeight(this.transform.position);
		
			this.transform.position = newPos;
			
			this.GetComponent<Rigidbody>().velocity = Vector3.zero;
		}
	}	/* End of Update() */
	public int GetState () {
		return seekState;
	}
	/// <summary>
	/// Returns the live array, so clones see any later SetWaypoint changes.
	/// </summary>
	public Transform[] GetWayPoints() {
		return waypoint;
	}
	public int GetCurrentWayPoint() {
		return currentWaypoint;
	}
	/// <summary>
	/// Needs at least six entries, and only the first six are used.
	/// </summary>
	public void SetWaypoint (GameObject[] points) {
		waypoint[0] = points[0].transform;
		waypoint[1] = points[1].transform;
		waypoint[2] = points[2].transform;
		waypoint[3] = points[3].transform;
		waypoint[4] = points[4].transform;
		waypoint[5] = points[5].transform;
	}
}
