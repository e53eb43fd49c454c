/*
 * Runs each citizen's state machine. Citizens wander between buildings on the NavMesh, angry
 * citizens fetch and plant bombs, player-recruited agents investigate flagged buildings, and
 * targetted citizens are shot. Static fields (building list, first agent, citizenKilled) are
 * shared by all citizens and reset in OnLevelWasLoaded. Each frame Update checks whether the
 * citizen is on screen, and a per-status noticeStrength counter moves it into and out of Spotted.
 * ReachedBuilding handles arrivals by status, and deaths and recruitments call
 * PropagateTraitorness, which angers another citizen and ends the game when no civilians remain.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class Citizen : MonoBehaviour
{
	/// <summary>
	/// Seconds of heavy sweating after a bomb is planted.
	/// </summary>
	const int sweatDuration = 5;
	
	/// <summary>
	/// Filled by the first Start after a level load and nulled in OnLevelWasLoaded, so each level
	/// refills it.
	/// </summary>
	public static List<Building> buildings;
	
	[System.Serializable]
	public class Emotions
	{
		public Sprite happy;
		public Sprite happyFake;
		public Sprite scared;
		public Sprite sad;
		public Sprite angry;
		public Sprite agent;
		
		public Sprite GetRandom()
		{
			switch (Random.Range(0,3)) {
				case 0: return happy;
				case 1: return sad;
				case 2: return angry;
			}
			
			return happy;
		}
	}
	public Emotions emotions;
	
	[System.Serializable]
	public class BodyStuff
	{
		public Sprite normal;
		public Sprite agent;
	}
	public BodyStuff bodyStuff;
	
	NavMeshAgent navAgent;
	
	public bool targetted;
	
	public string debug = "NoPath";
	
	Transform target;
	
	float nextKillAttempt;
	public float minKillDelay = 1f;
	public float maxKillDelay = 2f;
	
	public ParticleSystem sweat;
	
	Building targetBuilding;
	Building lastBuilding;
	
	Transform carryPos;
	Transform hidePos;
	Carryable carriedObject;
	
	/// <summary>
	/// The first Start that finds this empty recruits one random citizen as the level's first
	/// agent.
	/// </summary>
	static Citizen firstAgent;
	
	SpriteRenderer face;
	SpriteRenderer body;
	
	public float dot;
	public Vector3 screenpoint;
	
	bool lookedAt;
	/// <summary>
	/// Rises each frame toward 1 at a rate set by the current status. Reaching 1 moves the citizen
	/// into or out of Spotted and resets the counter to 0.
	/// </summary>
	float noticeStrength;
	
	public enum Status
	{
		WalkAround,
		Spotted,
		PlantBomb,
		Dead,
		Investigate,
		CatchGuy,
	}
	
	
	public Status status;
	public bool isTraitor;
	public bool isAngry;
	public bool isAgent;
	
	public float angerLevel;
	
	/// <summary>
	/// Set by the first death. Until then, walking citizens are never spotted, and killing a
	/// non-agent counts as a threat eliminated.
	/// </summary>
	static bool citizenKilled;
	
	float sweatUntilTime;
	
	
	/// <summary>
	/// Clears the shared static state so the new level rebuilds the building list, picks a new
	/// first agent and restarts the false-alarm timer.
	/// </summary>
	public void OnLevelWasLoaded(int level)
	{
		buildings = null;
		firstAgent = null;
		GUI.falseAlarmNextTime = 0;
		citizenKilled = false;
	}
	
	public void Awake()
	{
		face = transform.FindChild("head").GetComponent<SpriteRenderer>();
		body = transform.FindChild("body").GetComponent<SpriteRenderer>();
		
		navAgent = GetComponent<NavMeshAgent>();
		target = transform.FindChild("target");
		// ClickTarget forwards mouse-over events on the child collider to this object's
		// OnMouseOver.
		GetComponentInChildren<ClickTarget>().listener = gameObject;
		
		carryPos = transform.FindChild("head/CarryPos");
		hidePos = transform.FindChild("body/HidePos");
		carriedObject = GetComponentInChildren<Carryable>();
		// The carried item hangs from the head anchor. Spotted moves a bomb to hidePos, and
		// Unspotted moves it back.
		carriedObject.transform.parent = carryPos;
		carriedObject.transform.localPosition = Vector3.zero;
		
		face.sprite = emotions.GetRandom();
		
		sweat.emissionRate = 0;
	}
	
	public void Start()
	{
		if (buildings == null) {
			buildings = new List<Building>(GameObject.FindObjectsOfType<Building>());
		}
		
		PlaceRandomly();
		
		if (!firstAgent) {
			var list = GameObject.FindObjectsOfType<Citizen>();
			firstAgent = list[Random.Range(0, list.Length)];
			firstAgent.BecomeAgent();
		}
	}
	
	void PlaceRandomly()
	{
		transform.position = GetWalkTarget();
	}
	
	void BecomeAngry()
	{
		isAngry = true;
	}
	
	void BecomeAgent()
	{
		
		// Keeps the automatic recruitment in Start silent, so only later recruitments play the
		// sound and message.
		if (Time.timeSinceLevelLoad > 1) {
			CentralSound.main.Play(CentralSound.main.samples.agentRecruited);
			GUI.main.ShowWellDone("Agent recruited!");
		}
		
		face.sprite = emotions.agent;
		body.sprite = bodyStuff.agent;
		
		isAgent = true;
		
		navAgent.speed = 30;
		navAgent.angularSpeed = 300;
		navAgent.acceleration = 30;
		
		GotoNewWalkTarget();
		
		FindNewAgentTask();
		
		var agents = GameObject.FindObjectsOfType<Citizen>().Count(c => c.isAgent);
		var angrees = GameObject.FindObjectsOfType<Citizen>().Count(c => c.isAngry && c.status != Status.Dead);
		Debug.Log(angrees + " <> " + agents);
		// Too many agents angers another citizen at once. With 4 agents and 1 angry citizen, 1+1
		// <= 4/2 holds, and delay 0 makes PropagateTraitorness skip its wait.
		if (angrees+1 <= agents/2f) {
			StartCoroutine(PropagateTraitorness(0));
		}
		
		GUI.main.UpdateCitizenCount();
	}
	
	public void Update()
	{
		sweat.emissionRate = 0;
		
		if (status == Status.Dead) {
			return;
		}
		
		// The sweat rate is reset every frame: 2 while the post-planting timer runs, 1 while an
		// item is visible.
		if (Time.time < sweatUntilTime) {
			sweat.emissionRate = 2;
		} else if (carriedObject.isActive) {
			sweat.emissionRate = 1;
		}
		
		if (isAngry) {
			// Anger grows by 0.5 to 2 per second, about 1.25 on average. A newly angry citizen
			// therefore reaches the bomb threshold of 5 in roughly four seconds.
			angerLevel += Time.deltaTime * Random.Range(0.5f, 2);
		}
		
		screenpoint = Camera.main.WorldToViewportPoint(transform.position);
		lookedAt = screenpoint.x >= 0 && screenpoint.x <= 1 && screenpoint.y >= 0 && screenpoint.y <= 1;
		
		
		target.gameObject.SetActive(targetted);
		if (targetted) {
			// The first targetted frame schedules a kill 1 to 2 seconds later.
			if (nextKillAttempt <= 0) {
				nextKillAttempt = Time.time + Random.Range(minKillDelay, maxKillDelay);
			}
			
			if (Time.time >= nextKillAttempt) {
				AttemptKill();
			}
		}
		
		if (status == Status.WalkAround) {
			WalkingAround();
			
			if (isAngry && angerLevel >= 5) {
				GoPlantBomb();
			}
			
			// Walking citizens can be spotted only after someone has died. At 1 to 2 per second,
			// this takes half a second to a second on screen.
			if (lookedAt && citizenKilled) {
				if (noticeStrength >= 1) {
					noticeStrength = 0;
					Spotted();
				} else {
					noticeStrength += Time.deltaTime * Random.Range(1f, 2f);
				}
			}
		}
		
		if (status == Status.PlantBomb) {
			PlantingBomb();
			
			if (lookedAt) {
				if (noticeStrength >= 1) {
					noticeStrength = 0;
					Spotted();
				} else {
					// A bomb carrier is noticed more slowly, at most 0.7 per second, so it needs
					// at least about 1.4 seconds in view.
					noticeStrength += Time.deltaTime * Random.Range(0f, 0.7f);
				}
			}
		}
		
		if (status == Status.Spotted) {
			// A spotted citizen resumes once it has been off screen for about 0.5 to 0.7 seconds.
			if (!lookedAt) {
				if (noticeStrength >= 1) {
					noticeStrength = 0;
					Unspotted();
				} else {
					noticeStrength += Time.deltaTime * Random.Range(1.5f, 2f);
				}
			}
		}
		
		if (status == Status.Investigate) {
			Investigating();
			
			if (lookedAt) {
				if (noticeStrength >= 1) {
					noticeStrength = 0;
					Spotted();
				} else {
					// Only agents investigate, and Spotted leaves an agent's status unchanged.
					noticeStrength += Time.deltaTime * Random.Range(1f, 1f);
				}
			}
		}
	}
	
	/// <summary>
	/// Status is set before the target search. With no eligible building the citizen walks again,
	/// and because anger stays at or above 5, the next Update retries. An invalid path keeps the
	/// old one.
	/// </summary>
	void GoPlantBomb()
	{
		Debug.Log("Planting bomb.. going to next building", this);
		
		status = Status.PlantBomb;
		
		var path = new NavMeshPath();
		targetBuilding = GetBombTarget();
		if (!targetBuilding) {
			status = Status.WalkAround;
			return;
		}
		var pos = targetBuilding.transform.position;
		Debug.DrawLine(transform.position, pos, Color.green, 2);
		navAgent.CalculatePath(pos, path);
		if (path.status != NavMeshPathStatus.PathInvalid) {
			navAgent.SetPath(path);
		}
	}
	
	/// <summary>
	/// Returns the nearest building that is not alarmed, not destroyed and not the last one
	/// visited, or null if none qualifies.
	/// </summary>
	Building GetBombTarget()
	{
		return buildings
				.Where(building => (!building.alarmOn && !building.destroyed && building != lastBuilding))
				.OrderBy(building => Vector3.Distance(transform.position, building.transform.position))
				.FirstOrDefault();
	}
	
	/// <summary>
	/// Uses the same filter as GetBombTarget but picks at random, or returns null.
	/// </summary>
	Building GetWalkBuildingTarget()
	{
		Building[] list = buildings
			.Where(building => (!building.alarmOn && !building.destroyed && building != lastBuilding))
			.ToArray();
		
		return list.Length > 0 ? list[Random.Range(0, list.Length)] : null;
	}
	
	/// <summary>
	/// Non-agents stop and become Spotted, with a fake happy face if they were planting, or walking
	/// after a death. Agents keep their status. A carried bomb is tucked into hidePos either way.
	/// </summary>
	void Spotted()
	{
		if (!isAgent) {
			switch (status) {
				case Status.WalkAround: {
					if (citizenKilled) {
						face.sprite = emotions.happyFake;
					}
					break;
				}
				case Status.PlantBomb: {
					face.sprite = emotions.happyFake;
					break;
				}
				
				case Status.Dead: {
					break;
				}
			}
			
			status = Status.Spotted;
			navAgent.Stop(false);
		}
		
		if (carriedObject.isBomb) {
			carriedObject.transform.parent = hidePos;
			carriedObject.transform.localPosition = Vector3.zero;
		}
	}
	
	/// <summary>
	/// Reverses Spotted: non-agents walk again with a random face, navigation resumes and the item
	/// returns to the head.
	/// </summary>
	void Unspotted()
	{
		if (!isAgent) {
			status = Status.WalkAround;
		}
		
		if (!isAgent) {
			face.sprite = emotions.GetRandom();
		}
		
		navAgent.Resume();
		
		carriedObject.transform.parent = carryPos;
		carriedObject.transform.localPosition = Vector3.zero;
	}
	
	void WalkingAround()
	{
		// While the citizen is more than 4 units from the target building with a live or pending
		// path, nothing changes.
		if (targetBuilding && Vector3.Distance(targetBuilding.transform.position, transform.position) > 4) {
			if (navAgent.hasPath) {
				debug = "HasPath";
				return;
			} else if (navAgent.pathPending) {
				debug = "PathPending";
				return;
			}
		}
		
		// Being within 5 units counts as arriving, and a new walk target is chosen either way.
		if (targetBuilding && Vector3.Distance(transform.position, targetBuilding.transform.position) < 5) {
			ReachedBuilding();
		}
		
		GotoNewWalkTarget();
	}
	
	/// <summary>
	/// Handles arrival according to status. The checks run in sequence, and the PlantBomb branch
	/// calls Unspotted, which returns a non-agent to WalkAround.
	/// </summary>
	void ReachedBuilding()
	{
		lastBuilding = targetBuilding;

		if (status == Status.WalkAround) {
			// The shared GUI.falseAlarmNextTime throttles false alarms across all citizens.
			// Otherwise, one arrival in four plays a random sound.
			if (!isAgent && Time.time > GUI.falseAlarmNextTime && GUI.controlsEnabled) {
				GUI.falseAlarmNextTime = Time.time + Random.Range(GUI.falseAlarmMinSeconds, GUI.falseAlarmMaxSeconds);
				targetBuilding.TriggerAlarm();
				Debug.Log("False alarm... " + Vector3.Distance(transform.position, targetBuilding.transform.position));
			} else if (Random.Range(0,4) == 0) {
				CentralSound.main.PlayRandom(transform.position);
			}
			
			// One non-agent arrival in three picks up a new random item. Otherwise the item is
			// cleared.
			if (!isAgent && Random.Range(0,3) == 0) {
				carriedObject.SpawnRandom();
			} else {
				carriedObject.Clear();
			}
		}
		
		if (status == Status.PlantBomb) {
			// On the first arrival there is no bomb yet, so the citizen becomes a traitor, takes a
			// bomb and walks on. Because anger is still at least 5, Update calls GoPlantBomb
			// again, retargeting the nearest eligible building. The next arrival plants the bomb.
			if (carriedObject.isActive && carriedObject.isBomb) {
				PlantBombInBuilding();
			} else {
				isTraitor = true;
				carriedObject.SpawnBomb();
				CentralSound.main.Play(CentralSound.main.samples.gniffel, transform.position);
				Unspotted();
				
				GotoNewBuilding();
			}
		}
		
		// If no other flagged building exists, Investigating sees the cleared alarm and returns
		// the agent to walking.
		if (status == Status.Investigate) {
			targetBuilding.Clear();
			CentralSound.main.Play(CentralSound.main.samples.allClear, transform.position);
			FindNewAgentTask();
		}
	}
	
	void FindNewAgentTask()
	{
		// This local variable hides the field, which changes only in InvestigateBuilding.
		// Buildings already handled by another agent are not excluded.
		var targetBuilding = GameObject.FindObjectsOfType<Building>()
			.Where(b => b.investigate)
			.OrderBy(b => Vector3.Distance(b.transform.position, transform.position))
			.FirstOrDefault();
		
		
		if (targetBuilding) {
			InvestigateBuilding(targetBuilding);
		}
	}
	
	void GotoNewWalkTarget()
	{
		// On a failed coin flip, targetBuilding keeps its previous value, so the citizen heads for
		// that same building, or for a random NavMesh point when none is set.
		var closeToBuilding = Random.Range(0,2) == 0;
		if (closeToBuilding) {
			targetBuilding = GetWalkBuildingTarget();
		}
		
		var pos = targetBuilding ? targetBuilding.transform.position : GetWalkTarget();
		
		var path = new NavMeshPath();
		navAgent.CalculatePath(pos, path);
		if (path.status != NavMeshPathStatus.PathInvalid) {
			navAgent.SetPath(path);
		}
	}
	
	void GotoNewBuilding()
	{
		targetBuilding = GetWalkBuildingTarget();

		if (!targetBuilding) {
			Unspotted();
			status = Status.WalkAround;
			return;
		}
		
		var pos = targetBuilding.transform.position;
		
		var path = new NavMeshPath();
		navAgent.CalculatePath(pos, path);
		if (path.status != NavMeshPathStatus.PathInvalid) {
			navAgent.SetPath(path);
		}
	}
	
	/// <summary>
	/// Picks a point within 400 units of the world origin on the XZ plane and snaps it to the
	/// nearest Default-layer NavMesh point within 1000. For example, insideUnitCircle (0.5, -0.25)
	/// gives (200, 0, -100). When a path from the current position exists, its last corner becomes
	/// the target. If sampling fails, the raw point is returned.
	/// </summary>
	Vector3 GetWalkTarget()
	{
		var x = (Vector3)(Random.insideUnitCircle * 400);
		x.z = x.y;
		x.y = 0;
		
		var walkable = 1 << NavMesh.GetNavMeshLayerFromName("Default");
		NavMeshHit hit;
		if (NavMesh.SamplePosition(x, out hit, 1000, walkable)) {
			x = hit.position;
			var path = new NavMeshPath();
			if (!NavMesh.CalculatePath(transform.position, x, -1, path)) {
				return x;
			} else {
				Debug.DrawLine(x, path.corners[path.corners.Length-1], Color.magenta, 2);
				x = path.corners[path.corners.Length-1];
			}

			return x;
		}

		return x;
	}
	
	void PlantingBomb()
	{
		if (!isAgent) {
			face.sprite = emotions.scared;
		}
		
		// After Spotted, this method still runs the arrival check in the same frame.
		if (targetBuilding.destroyed || targetBuilding.alarmOn) {
			Spotted();
		}
		
		// No separate distance test is made here: within 4 units, or once the path has ended, the
		// citizen counts as arrived.
		if (targetBuilding && Vector3.Distance(targetBuilding.transform.position, transform.position) > 4) {
			if (navAgent.hasPath) {
				debug = "HasPath";
				return;
			} else if (navAgent.pathPending) {
				debug = "PathPending";
				return;
			}
		}
		
		if (targetBuilding) {
			ReachedBuilding();
		}
		
		debug = "BombTargetReached";
	}
	
	void Investigating()
	{
		// If another agent has cleared the alarm or the building was destroyed, the agent falls
		// back to walking.
		if (targetBuilding.destroyed || !targetBuilding.alarmOn) {
			status = Status.WalkAround;
		}
		
		if (targetBuilding && Vector3.Distance(targetBuilding.transform.position, transform.position) > 4) {
			if (navAgent.hasPath) {
				debug = "HasPath";
				return;
			} else if (navAgent.pathPending) {
				debug = "PathPending";
				return;
			}
		}
		
		if (targetBuilding) {
			ReachedBuilding();
		}
		
		debug = "InvestigateTargetReached";
	}
	
	void PlantBombInBuilding()
	{
		Debug.Log("Planting bomb... " + Vector3.Distance(transform.position, targetBuilding.transform.position), targetBuilding);
		carriedObject.Clear();
		targetBuilding.PlantBomb();
		
		// Resetting anger to 0 stops GoPlantBomb until anger rebuilds, while isAngry stays true.
		angerLevel = 0;
		Unspotted();
		
		sweatUntilTime = Time.time + sweatDuration;
	}
	
	
	public void OnMouseOver()
	{
		// A left-click marks the citizen for a kill, and a right-click recruits a living
		// non-agent.
		if (Input.GetMouseButton(0) && !targetted && status != Status.Dead) {
			if (!isAgent) {
				face.sprite = emotions.scared;
			}
			targetted = true;
			CentralSound.main.PlayAffirmativePerson(CentralSound.main.transform.position);
		}
		
		if (Input.GetMouseButton(1) && !isAgent && status != Status.Dead) {
			BecomeAgent();
		}
	}
	
	void AttemptKill()
	{
		CentralSound.main.Play(CentralSound.main.samples.gunShot, CentralSound.main.transform.position);
		Die();
	}
	
	void Die()
	{
		// Every living citizen starts a scared face, including this one, because its status is not
		// yet Dead. Agents leave ScaredSequence at once.
		foreach (var otherCitizen in FindObjectsOfType<Citizen>().Where(c => c.status != Status.Dead)) {
			StartCoroutine(otherCitizen.ScaredSequence());
		}
		
		if (!isAgent) {
			face.sprite = emotions.scared;
		}
		transform.Translate(Vector3.up * 2);
		var p = transform.position;
		
		transform.Rotate(p, -90, Space.World);
		
		// Each FaceCamera switches to rotate mode, renders once and is disabled, so the fallen
		// pose stays fixed.
		foreach (var fc in GetComponentsInChildren<FaceCamera>()) {
			fc.rotate = true;
			fc.OnWillRenderObject();
			fc.enabled = false;
		}
		
		status = Status.Dead;
		targetted = false;
		target.gameObject.SetActive(false);
		
		navAgent.Stop(true);
		
		// Killing a traitor counts as a threat eliminated, and so does the level's first kill of a
		// non-agent. Later kills count as agent or citizen losses.
		if (isTraitor || (!citizenKilled && !isAgent)) {
			GUI.main.ShowWellDone("Threat eliminated!");
		} else if (isAgent) {
			GUI.main.ShowWellDone("Agent eliminated!");
		} else {
			GUI.main.ShowWellDone("Citizen eliminated!");
		}
		citizenKilled = true;
		
		
		GUI.main.UpdateCitizenCount();
		
		// Every death angers another citizen within 0 to 2 seconds.
		StartCoroutine(PropagateTraitorness(2));
	}
	
	IEnumerator ScaredSequence()
	{
		if (isAgent) {
			yield break;
		}
		var done = Time.time + Random.Range(0.5f, 2f);
		while (Time.time < done) {
			face.sprite = emotions.scared;
			yield return null;
		}
		
		if (status != Status.Dead) {
			face.sprite = emotions.happyFake;
		}
	}
	
	IEnumerator PropagateTraitorness(float delay=2)
	{
		Debug.Log("New traitor!");
		
		// With delay 0, Random.Range(0f, 0f) is 0, so the wait loop is skipped.
		var done = Time.time + Random.Range(0f, delay);
		while (Time.time < done) {
			yield return null;
		}
		
		// The chosen citizen may already be angry.
		var citizens = GameObject.FindObjectsOfType<Citizen>()
			.Where(c => c.status != Status.Dead && !c.isTraitor && !c.isAgent)
			.ToArray();
		
		if (citizens.Length > 0) {
			citizens[Random.Range(0,citizens.Length)].BecomeAngry();
		}
		
		var remainingCitizens = GameObject.FindObjectsOfType<Citizen>()
			.Where(c => c.status != Status.Dead && !c.isAgent)
			.ToArray();
		
		// When every living citizen is an agent, the game ends.
		if (remainingCitizens.Length <= 0) {
			EndGame();
			yield break;
		}
	}
	
	void EndGame()
	{
		GUI.main.ShowEndScreen();
	}
	
	public static Citizen GetClosestAgent(Vector3 position)
	{
		var agent = GameObject.FindObjectsOfType<Citizen>()
				.Where(c => c.status != Status.Dead && c.isAgent && c.status != Status.Investigate && c.status != Status.CatchGuy)
				.OrderBy(c => Vector3.Distance(c.transform.position, position))
				.FirstOrDefault();
		
		return agent;
	}
	
	/// <summary>
	/// An invalid path leaves the current one in place.
	/// </summary>
	public void InvestigateBuilding(Building building)
	{
		CentralSound.main.PlayAffirmativeBuilding(transform.position);
		Debug.Log("Checking building.. ", this);
		
		status = Status.Investigate;
		
		var path = new NavMeshPath();
		targetBuilding = building;
		var pos = targetBuilding.transform.position;
		Debug.DrawLine(transform.position, pos, Color.green, 2);
		navAgent.CalculatePath(pos, path);
		if (path.status != NavMeshPathStatus.PathInvalid) {
			navAgent.SetPath(path);
		}
	}
}
