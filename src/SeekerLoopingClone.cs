/*
 * Drives a foot soldier attached to an officer. While the officer exists, it walks between its own
 * starting transform and one assigned point, and it switches to firing when the player comes
 * within range. Once the officer object is gone, it either retreats back along the officer's
 * waypoints or charges forward through jittered copies of them. Each Update reads the officer's
 * state, measures the flat distance to the player, runs one step of an integer state machine, then
 * pins the soldier to terrain height and applies the chosen velocity and facing. SetOfficer has to
 * run before the officer disappears, because the retreat and charge states index into the waypoint
 * array it caches.
 */
using UnityEngine;

public class SeekerLoopingClone : MonoBehaviour {
	/// <summary>
	/// State codes must keep the same numbers as in SeekerLoopingOfficer, because Update compares
	/// the officer's GetState result against the local ENDWAYPOINTREACHED.
	/// </summary>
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
	
	GameObject officer;
	GameObject player;
	GameObject runAwayPoint;
	
	Transform[] runAwayPoints;
	
	int currentWaypoint;
	int currentOfficerWaypoint;
	
	public GameObject musketFire;
	public Transform  musketPos;
	
	/// <summary>
	/// With the default reloadTime of 0.5, no shot can happen before Time.time passes 3.5.
	/// </summary>
	float lastShot = 3.0f;
	public float reloadTime = 0.5f;
	public int ammoCount = 20;	
	
	/// <summary>
	/// Index 0 is the clone's own transform, set in Awake, and index 1 is the point given to
	/// SetWaypointClone, so the walk goes back and forth between the two.
	/// </summary>
	Transform[] waypoint = new Transform[2];
	
	Vector3 nextTarget;

	float speed = 1.9f;
	float runSpeed = 10.0f;
	public bool loop = true;
	float range = 25.0f;
	bool isCrouch = false;
	
	int seekState;
	bool doOnce = true;
	/// <summary>
	/// Counts down only while in FIRING and must drop below zero before the first shot, which
	/// delays opening fire by about one second of firing frames.
	/// </summary>
	float waitTime = 1.0f;
	
	public AudioClip musketFireSnd;
	SeekerLoopingOfficer officerComp;
	Terrain terrain;


        public void SetSpeed(float spd)
        {
            speed = spd;
        }

        /// <summary>
        /// The new value only takes effect when the officer is lost, because that is when speed is
        /// overwritten with runSpeed.
        /// </summary>
        public void SetRunSpeed(float spd)
        {
            runSpeed = spd;
        }


	public void Awake () {
		waypoint[0] = this.transform;
		
		this.GetComponent<Animation>()["walk-armed"].speed = 8;
		this.GetComponent<Animation>().CrossFade("walk-armed");
		
		seekState = NEXTWAYPOINT;
	}
	
	public void Start () {		
		// A missing player here leaves player null, and Update then treats that the same as a dead
		// player.
		player = GameObject.Find("SpawnPoint").GetComponent<SpawnPoint>().GetPlayerObject();	

		terrain = (Terrain)FindObjectOfType(typeof(Terrain));
	}

	public int GetState() {
		return seekState;
	}
	public void Update () {
	
		if (!Global.gamePause)  {	// There is no pause at this time
			if (officer != null) {
			// When the officer finishes its route without looping, every clone that still has it
			// switches to firing.
			if (officerComp.GetState() == ENDWAYPOINTREACHED) {
				seekState = FIRING;
			}
			}
			if (player != null) {	// We found player object
					distFromPlayer.x = player.transform.position.x - this.transform.position.x;
					distFromPlayer.z = player.transform.position.z - this.transform.position.z;
			}
			else {					// Player was killed
				// This offset has a magnitude of about 70.7, which is farther than the default
				// range of 25 and the fixed 25-unit charge check, so no distance test can trigger.
				distFromPlayer.x = 50.0f;
				distFromPlayer.z = 50.0f;
				seekState = PLAYERDIED;
				this.GetComponent<Animation>().CrossFade("stand");
			}
			
			switch (seekState) {
			// This will move the clone to the next waypoint
			case NEXTWAYPOINT: 
				
				if (officer == null) {
					// Rounding a value in [0, 2] gives 0 only for values below about 0.5, so
					// roughly a quarter of clones retreat and the rest charge.
					float chanceSurrender = Random.Range(0f, 2f);
					chanceSurrender = Mathf.Round(chanceSurrender);
				
					if (chanceSurrender == 0)
					{
						seekState = RUNAWAY;
						// Moves one officer waypoint back before the first retreat target is read,
						// so the retreat starts behind the officer's current index.
						currentOfficerWaypoint--;
						
						GameObject.Find("SpawnPoint").GetComponent<SpawnPoint>().UpKillAmount();
					}
					else
					{
						seekState = RUNATPLAYER;								
						
						// Each charge target is the officer's waypoint shifted by up to 10 units
						// on x and z. If the officer had already passed every waypoint, the clone
						// fires instead.
						if (currentOfficerWaypoint < runAwayPoints.Length) {	
							nextTarget.x = runAwayPoints[currentOfficerWaypoint].position.x + Random.Range(-10f, 10f);
							nextTarget.z = runAwayPoints[currentOfficerWaypoint].position.z + Random.Range(-10f, 10f);
							Random.seed = (int)Time.time;
						}
						else {
							seekState = FIRING;
						}
					}
					
					// Runs in both branches, so the clone retreats or charges at runSpeed with the
					// run animation. The state change means this block executes only once.
					speed = runSpeed;
					
					this.GetComponent<Animation>().CrossFade("run");
					this.GetComponent<Animation>()["run"].speed = 4;
				}
			
				
				if (currentWaypoint < waypoint.Length &&  (officer != null)) {
					// Copied every walking frame so that, once the officer is gone, the retreat or
					// charge begins from the officer's last known index.
					currentOfficerWaypoint = officer.GetComponent<SeekerLoopingOfficer>().GetCurrentWayPoint();
					
					target.x = waypoint[currentWaypoint].position.x;
					target.z = waypoint[currentWaypoint].position.z;
								
					moveDirection.x = target.x - this.transform.position.x;
					moveDirection.z = target.z - this.transform.position.z;
					
					velocity = this.GetComponent<Rigidbody>().velocity;
					
					// Arriving within 1 unit advances the index. After index 1 it becomes 2, which
					// equals the array length, so with loop on it resets to 0 and heads back to
					// the start.
					if (moveDirection.magnitude < 1.0f) {
						currentWaypoint++;
					}
					else if (distFromPlayer.magnitude < range) {							
						if (isCrouch == true) {
							this.GetComponent<Animation>().CrossFade("crouch-fire");
						}
						else {
							this.GetComponent<Animation>().CrossFade("stand-fire");
						}							
						seekState = FIRING;
					}
					else {				
						velocity = moveDirection.normalized * speed;
						this.GetComponent<Animation>().CrossFade("walk-armed");
					}					
				}	
				else if (loop == true) {					
					currentWaypoint = 0;
				}
				else {
					velocity = Vector3.zero;					
					seekState = ENDWAYPOINTREACHED;
				}
				break;
			
			case FIRING:
				velocity = Vector3.zero;					
				target.x = player.transform.position.x;
				target.z = player.transform.position.z;
		
				// The velocity is reset to zero at the end of this case, so the clone stands
				// still. The player position stored in target is what the facing step at the end
				// of Update turns toward.
				velocity = (player.transform.position - this.transform.position).normalized * speed;	

					
				// Stay at least 3 units away from the player
				if (distFromPlayer.magnitude > 3.0f) {
					
					// Shoot only if the player is alive
					if (GameObject.Find("SpawnPoint").GetComponent<SpawnPoint>().CheckPlayer()) {						
						// Shoot only if the enough time has elapsed and the weapon is not out of ammo
						if (Time.time > reloadTime + lastShot && ammoCount > 0 && doOnce == false && waitTime < 0.0f) {
							// Asks every component on this object that has a Fire method to run
							// it.
							this.SendMessage("Fire");
							this.GetComponent<AudioSource>().PlayOneShot(musketFireSnd);
							Random.seed = (int)Time.time; 
							this.GetComponent<AudioSource>().pitch = Random.Range(0.9f, 1.1f);
							
							if (isCrouch == true) {								
								this.GetComponent<Animation>().CrossFade("crouch-fire");
							}
							else {
								this.GetComponent<Animation>().CrossFade("stand-fire");
							}
							
							
							if (musketFire != null) {
								GameObject clone = Instantiate(musketFire, musketPos.position, this.transform.rotation) as GameObject;
								Destroy(clone, 5.0f);	// Destroy the gunfire
							}
							
							lastShot = Time.time;
							ammoCount--;
						}
						else {
							// The first FIRING frame always lands here because doOnce starts true,
							// and clearing it lets the next frames shoot.
							doOnce = false;
							if (ammoCount <= 0) {	// Stop firing and stay in the stand position
								if (isCrouch == true) {
									this.GetComponent<Animation>().CrossFade("crouch");
								}
								else {
									this.GetComponent<Animation>().CrossFade("stand");
								}
							}
						}
					}
						
				}	
				velocity = Vector3.zero;	
				
				waitTime -= Time.deltaTime;
				break; 
			
			case RUNNING:
				break; 
			
			case PLAYERDIED:	
					Destroy(this.gameObject);
				break;
			
			case OUTOFBULLETS:					

				// Assigns the value before it is decremented, so currentWaypoint gets the old
				// index and currentOfficerWaypoint ends one lower.
				currentWaypoint = currentOfficerWaypoint--;
				seekState = RUNAWAY;
				
				break; 
			
			case RUNAWAY:
					
				// A negative index keeps the previous target, so the clone keeps moving toward it.
				if (currentOfficerWaypoint > -1) {
					target.x = runAwayPoints[currentOfficerWaypoint].position.x;
					target.z = runAwayPoints[currentOfficerWaypoint].position.z;
				}

				moveDirection.x = target.x - this.transform.position.x;
				moveDirection.z = target.z - this.transform.position.z;
				
				velocity = this.GetComponent<Rigidbody>().velocity;					
					
				// Each arrival steps backwards along the officer's route.
				if (moveDirection.magnitude < 1.0f) {
					currentOfficerWaypoint--;
				}
				else {
					velocity = moveDirection.normalized * speed;
				}
					

				// Removes the clone as soon as the index reaches 0, before it walks to the first
				// waypoint. For example, starting at 2, it reaches point 2, then point 1, and is
				// destroyed on that second arrival.
				if (currentOfficerWaypoint <= 0) {
					Destroy (this.gameObject);
				}
						
				break;
			
			case RUNATPLAYER:
				// Unlike walking, the charge stops to fire at a fixed 25 units, whatever range was
				// given.
				if (currentOfficerWaypoint < runAwayPoints.Length) {
					target.x = nextTarget.x;
					target.z = nextTarget.z;
					
					moveDirection.x = target.x - this.transform.position.x;
					moveDirection.z = target.z - this.transform.position.z;
					
					velocity = this.GetComponent<Rigidbody>().velocity;	
					
					// On each arrival the next officer waypoint gets fresh jitter. Passing the
					// last waypoint switches to standing fire.
					if (moveDirection.magnitude < 1.0f) {
						currentOfficerWaypoint++;
						if (currentOfficerWaypoint < runAwayPoints.Length) {
							nextTarget.x = runAwayPoints[currentOfficerWaypoint].position.x + Random.Range(-10f, 10f);
							nextTarget.z = runAwayPoints[currentOfficerWaypoint].position.z + Random.Range(-10f, 10f);
				
							Random.seed = (int)Time.time;
						}
						else {
							seekState = FIRING;
							this.GetComponent<Animation>().CrossFade("stand-fire");
						}
					}
					else if (distFromPlayer.magnitude < 25.0f) {
						seekState = FIRING;
						this.GetComponent<Animation>().CrossFade("stand-fire");
					}
					else {				
						velocity = moveDirection.normalized * speed;
					}					
				}	
				else if (loop == true) {					
					currentOfficerWaypoint = 0;
				}
				else {
					velocity = Vector3.zero;					
					seekState = ENDWAYPOINTREACHED;
				}
				break;
				
			case ENDWAYPOINTREACHED:
				break;
				
			}	/* End of switch */

	
			// Keep the clone parked on terrain level
			if (player != null)	{
				Vector3 newPos = this.transform.position;
		
				// Only the height comes from the terrain, and it is written before the velocity is
				// applied.
				newPos.y = terrain.SampleHeight(this.transform.position);
		
				this.transform.position = newPos;
				
				this.GetComponent<Rigidbody>().velocity = velocity;

				// Levelling the look target to the body's height keeps the rotation turning only
				// around the vertical axis.
				target.y = this.GetComponent<Rigidbody>().position.y;
				this.transform.LookAt(target);
			}
		
		} // End of if (!gamePause)	
		else {
			// While paused, only the terrain height is kept and movement stops. State and timers
			// do not advance.
			Vector3 newPos = this.transform.position;
		
			newPos.y = terrain.SampleHeight(this.transform.position);
		
			this.transform.position = newPos;
			this.GetComponent<Rigidbody>().velocity = Vector3.zero;
		}

	}
	
	/// <summary>
	/// The crouch flag selects crouch animations, and the range sets the walking fire distance.
	/// runAwayPoints is the officer's own array, not a copy, since GetWayPoints returns its field.
	/// </summary>
	public void SetOfficer (GameObject off, float ran, bool crouch) {
		isCrouch = crouch;
		officer = off;
		range = ran;
		
		officerComp = officer.GetComponent<SeekerLoopingOfficer>();
		runAwayPoints = officer.GetComponent<SeekerLoopingOfficer>().GetWayPoints();
	}
	
	/// <summary>
	/// Overwrites index 0 with the current transform as well, so the walk restarts from where the
	/// clone is now.
	/// </summary>
	public void SetWaypointClone (Transform points) {		
		waypoint[0] = this.transform;
		waypoint[1] = points;
		
	}
	
}
