/*
 * Tracks one building's bomb, alarm and investigation state. Citizen calls PlantBomb and
 * TriggerAlarm to raise the activity sign. The player's left-click sends the nearest free agent
 * through Citizen.InvestigateBuilding, and Clear resets everything when that agent arrives. A
 * planted bomb explodes after 15 seconds, and destroying the last building shows the end screen.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public class Building : MonoBehaviour
{
	public GameObject activitySign;
	public GameObject rubble;
	public GameObject mesh;
	public bool bombPlanted;
	public float bombTime;
	public bool destroyed;
	public bool alarmOn;
	public bool alarmSwitch;
	public float nextAlarmSwitch;
	public AudioSource explode;
	public bool investigate;
	
	
	public void Start()
	{
		activitySign.SetActive(false);
	}
	
	public void Update()
	{
		if (destroyed) {
			return;
		}
		
		if (bombPlanted) {
			bombTime += Time.deltaTime;
		}
		
		// destroyed is set before ExplodeSequence first yields, so the next Update returns early
		// and the sequence starts only once.
		if (bombTime >= 15) {
			StartCoroutine(ExplodeSequence());
		}
	}
	
	public void OnMouseOver()
	{
		// If no agent is free, investigate still stays set, so a later Citizen.FindNewAgentTask
		// can pick the building up.
		if (Input.GetMouseButton(0) && !investigate && activitySign.activeSelf) {
			var agent = Citizen.GetClosestAgent(transform.position);
			investigate = true;
			GUI.main.ShowWellDone("Investigating!");
			activitySign.guiTexture.color = new Color(200, 200, 0);
			if (agent) {
				agent.InvestigateBuilding(this);
			}
		}
	}
	
	System.Collections.IEnumerator ExplodeSequence()
	{
		investigate = false;
		alarmOn = false;
		activitySign.SetActive(false);
		explode.Play();
		destroyed = true;
		
		animation.Play("explode");
		
		transform.FindChild("ClickTarget").gameObject.SetActive(false);
		
		GUI.main.UpdateBuildingCount();
		
		yield return null;
		
		var buildings = GameObject.FindObjectsOfType<Building>();
		// The count includes this building, which is already marked destroyed.
		if (buildings.Count(b => !b.destroyed) <= 0) {
			GUI.main.ShowEndScreen();
		}
	}
	
	public void PlantBomb()
	{
		if (bombPlanted) {
			return;
		}
		bombPlanted = true;
		TriggerAlarm();
	}
	
	public void TriggerAlarm()
	{
		if (destroyed) {
			return;
		}
		activitySign.SetActive(true);
		activitySign.SendMessage("ResetColor");
		alarmOn = true;
		CentralSound.main.Play(CentralSound.main.samples.suspiciousActivity);
	}
	
	public void Clear()
	{
		bombTime = 0;
		activitySign.SetActive(false);
		alarmOn = false;
		bombPlanted = false;
		investigate = false;
		GUI.main.ShowWellDone("Building clear!");
	}
}
