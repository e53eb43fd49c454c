// One short test for each job in ../shared/JOBS.md: level 0 as the start builds it, played on input lines as the start reads them.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Tests play whole rounds through Program.Main and then read the scene the last Play left in
/// static state, so they must run one at a time, as the assembly attribute sets.
/// </summary>
public class JobTests
{
	// The key that starts the round: its controls are on at 6.5 s.
	const string start = "5.5 key Space";
	
	/// <summary>
	/// Input lines each begin with a time in seconds, optionally followed by an event. The output
	/// returned is everything Program.Main printed for those lines.
	/// </summary>
	static string Play(params string[] input)
	{
		var output = new StringWriter();
		Console.SetOut(output);
		Console.SetIn(new StringReader(string.Join("\n", input)));
		Program.Main(new[] { "2" });
		return output.ToString();
	}
	
	static string At(float time, string inputEvent)
	{
		// Two decimals in the invariant culture, so a computed time such as 23.456f becomes
		// "23.46", and a culture with a decimal comma cannot change the line.
		return time.ToString("F2", CultureInfo.InvariantCulture) + " " + inputEvent;
	}
	
	static Citizen[] Citizens()
	{
		return GameObject.FindObjectsOfType<Citizen>();
	}
	
	static T Find<T>(string path) where T : Component
	{
		return GameObject.Find(path).GetComponent<T>();
	}
	
	// The name of a citizen at the start of the round: an agent, or the n-th of the others.
	static string CitizenName(bool agent, int n = 0)
	{
		// Plays only to 1 s, before any key, so the scene is built but untouched. Because each
		// Play builds a new scene, names are read first and then used in a later Play.
		Play("1");
		// ElementAt throws when fewer than n + 1 citizens match; J6 asks for up to the sixth
		// non-agent.
		return Citizens().Where(c => c.isAgent == agent).ElementAt(n).name;
	}
	
	// The time of the first output line that matches the pattern, and its group "name".
	static (float time, string name) First(string output, string pattern)
	{
		// Multiline makes ^ match at each line start, so group 1 is the leading time of the first
		// line containing the pattern. A pattern without a "name" group yields an empty name.
		var match = Regex.Match(output, @"^(\d+\.\d+) .*" + pattern, RegexOptions.Multiline);
		// The pattern is the failure message, so a failing test shows which line was missing.
		Assert.True(match.Success, pattern);
		return (float.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture), match.Groups["name"].Value);
	}
	
	// The first false alarm of a round: when it shows, and the building's number.
	static (float time, string name) FirstAlarm()
	{
		// Only the digits are captured, so a line "Sign7 shown" gives the name "7".
		return First(Play(start, "40"), @"Sign(?<name>\d+) shown");
	}
	
	[Fact]
	public void J1_AKeyAfterFiveSecondsStartsTheRound()
	{
		var citizen = CitizenName(false);
		// The key at 2 s is too early, and both clicks come before the controls are on, so by 6 s
		// no agent is added and no citizen is targetted.
		Play("2 key Space", "3 click 1 " + citizen + "/ClickTarget", "4 click 0 " + citizen + "/ClickTarget", "6");
		Assert.False(GUI.controlsEnabled);
		Assert.Single(Citizens(), c => c.isAgent);
		Assert.DoesNotContain(Citizens(), c => c.targetted);
		
		// With the start key at 5.5 s the controls are on at 6.5 s, and by 9 s the timer has gone
		// from 3:00 to at least 2:58.
		var output = Play(start, "9");
		Assert.True(GUI.controlsEnabled);
		Assert.Contains("timer: 3:00", output);
		Assert.Contains("timer: 2:58", output);
		Assert.Contains("buildingCounter: Buildings left: 12", output);
		Assert.Contains("citizenCounter: Citizens left: 13", output);
	}
	
	[Fact]
	public void J2_CitizensWalkAndRaiseFalseAlarmsOnceTheRoundIsOn()
	{
		var output = Play(start, "175");
		Assert.DoesNotContain("Exception", output);
		var alarms = Regex.Matches(output, @"^(\S+) False alarm", RegexOptions.Multiline)
			.Select(m => float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)).ToArray();
		Assert.True(alarms.Length >= 2);
		Assert.True(alarms[0] >= 16.5f);
		// Zip pairs each alarm with the one before it; for example, alarms at 16.5, 27 and 40 give
		// gaps of 10.5 and 13 s.
		Assert.All(alarms.Skip(1).Zip(alarms), pair => Assert.True(pair.First - pair.Second >= 10));
		Assert.Matches(@"Sign\d+ shown\n.* plays suspiciousActivity", output);
		Assert.Contains(GameObject.FindObjectsOfType<Building>(), b => b.alarmOn && b.activitySign.activeSelf);
		Assert.Single(Citizens(), c => c.isAgent);
		Assert.Contains(Citizens(), c => c.GetComponentInChildren<Carryable>().isActive);
	}
	
	[Fact]
	public void J3_RightClickRecruitsACitizenButNotAnAgent()
	{
		var citizen = CitizenName(false);
		var agent = CitizenName(true);
		var output = Play(start, "8 click 1 " + citizen + "/ClickTarget", "10 click 1 " + agent + "/ClickTarget", "11");
		// The second right click is on an agent, so exactly one recruit sound is expected.
		Assert.Single(Regex.Matches(output, "plays agentRecruited"));
		Assert.Contains("wellDoneText: Agent recruited!", output);
		Assert.Contains("Citizens left: 12", output);
		var recruit = Find<Citizen>(citizen);
		Assert.True(recruit.isAgent);
		Assert.Equal(30, recruit.GetComponent<NavMeshAgent>().speed);
		Assert.Equal("agent", recruit.transform.FindChild("head").GetComponent<SpriteRenderer>().sprite.name);
		Assert.Equal("agentBody", recruit.transform.FindChild("body").GetComponent<SpriteRenderer>().sprite.name);
		Assert.Single(Citizens(), c => c.isAngry);
	}
	
	[Fact]
	public void J4_LeftClickHasACitizenShotWithTheMessageDieChooses()
	{
		var first = CitizenName(false);
		var second = CitizenName(false, 1);
		var agent = CitizenName(true);
		var output = Play(start, "8 click 0 " + first + "/ClickTarget", "11 click 0 " + agent + "/ClickTarget",
			"14 click 0 " + second + "/ClickTarget", "17");
		// Each message is expected one to two seconds after its click: the click at 8 s must show
		// between 9 and 10.05 s.
		Assert.InRange(First(output, "Threat eliminated!").time, 9, 10.05f);
		Assert.InRange(First(output, "Agent eliminated!").time, 12, 13.05f);
		Assert.InRange(First(output, "Citizen eliminated!").time, 15, 16.05f);
		Assert.Equal(3, Regex.Matches(output, "plays gunShot").Count);
		Assert.All(new[] { first, second, agent }, name => Assert.Equal(Citizen.Status.Dead, Find<Citizen>(name).status));
		Assert.Contains("Citizens left: 11", output);
		Assert.Contains(Citizens(), c => c.isAngry && c.status != Citizen.Status.Dead);
	}
	
	[Fact]
	public void J5_LeftClickOnABuildingWithItsSignSendsTheClosestAgent()
	{
		var alarm = FirstAlarm();
		var building = "Building" + alarm.name;
		// A building without the sign, clicked first, must not be investigated, as the last
		// assertion checks.
		var other = alarm.name == "1" ? "Building2" : "Building1";
		var output = Play(start, At(alarm.time + 0.5f, "click 0 " + other + "/ClickTarget"),
			At(alarm.time + 1, "click 0 " + building + "/ClickTarget"), At(alarm.time + 2, "click 0 " + building + "/ClickTarget"),
			At(alarm.time + 15, ""));
		Assert.Single(Regex.Matches(output, "Investigating!"));
		Assert.Single(Regex.Matches(output, "Checking building"));
		Assert.Contains("Building clear!", output);
		Assert.Contains("plays allClear", output);
		var cleared = Find<Building>(building);
		Assert.False(cleared.alarmOn || cleared.investigate || cleared.activitySign.activeSelf);
		Assert.Equal(200, cleared.activitySign.guiTexture.color.r);
		Assert.False(Find<Building>(other).investigate);
	}
	
	[Fact]
	public void J6_ATraitorPlantsABombThatExplodesUnlessTheBuildingIsCleared()
	{
		// The same recruit line is reused so the second round can use plant.time from the first
		// round, which holds only if equal input replays the same round.
		var recruit = "8 click 1 " + CitizenName(false) + "/ClickTarget";
		var output = Play(start, recruit, "80");
		Assert.Contains("plays gniffel", output);
		var plant = First(output, @"Planting bomb\.\.\. .*\[(?<name>Building\d+)\]");
		// The explosion must come 15 s after the plant message, allowing 0.05 s.
		Assert.InRange(First(output, plant.name + " plays explode").time - plant.time, 15, 15.05f);
		Assert.Contains("Buildings left: 11", output);
		Assert.True(Find<Building>(plant.name).destroyed);
		Assert.Null(GameObject.Find(plant.name + "/ClickTarget"));
		Assert.Contains(Citizens(), c => c.isTraitor);
		
		output = Play(start, recruit, At(plant.time + 1, "click 0 " + plant.name + "/ClickTarget"), At(plant.time + 20, ""));
		Assert.DoesNotContain(plant.name + " plays explode", output);
		Assert.Contains("Building clear!", output);
		Assert.False(Find<Building>(plant.name).destroyed);
		
		// Six recruits make traitors, agents among them, who find no building left to plant in.
		var recruits = Enumerable.Range(0, 6).Select(n => At(8 + n / 2f, "click 1 " + CitizenName(false, n) + "/ClickTarget"));
		output = Play(recruits.Prepend(start).Append("120").ToArray());
		Assert.DoesNotContain("Exception", output);
	}
	
	[Fact]
	public void J7_TheCameraTurnsAtTheScreenEdgeAndFacesARightClickedSign()
	{
		// The mouse is held at the screen edge from 8 to 10 s, and the camera's yaw must end near
		// 20 degrees.
		Play(start, "8 mouse 1020 384", "10");
		Assert.InRange(LookAround.main.transform.eulerAngles.y, 19, 21);
		
		var alarm = FirstAlarm();
		var output = Play(start, At(alarm.time + 0.5f, "click 1 Sign" + alarm.name), At(alarm.time + 4, ""));
		Assert.Contains("final rot", output);
		var camera = LookAround.main.transform;
		var toBuilding = GameObject.Find("Building" + alarm.name).transform.position - camera.position;
		toBuilding.y = 0;
		// Math.Cos(5°) is about 0.996, so the camera's forward must be within 5 degrees of the
		// flat direction to the building.
		Assert.True(Vector3.Dot(camera.forward, toBuilding.normalized) > Math.Cos(5 * Math.PI / 180));
		Assert.InRange(GameObject.Find("Sign" + alarm.name).transform.position.x, 0.4f, 0.6f);
		var head = Citizens()[0].transform.FindChild("head");
		// A negative dot product means the head's forward points away from the camera.
		Assert.True(Vector3.Dot(head.forward, camera.position - head.position) < 0);
	}
	
	[Fact]
	public void J8_EscapeEndsTheRoundAndAKeyRestartsIt()
	{
		var output = Play(start, "10 key Escape", "12");
		Assert.Contains("Main Camera stops music", output);
		Assert.Contains("plays gameEnd", output);
		Assert.Contains("endScreen shown", output);
		foreach (var stat in new[] { "BuildingsLost: 0", "BuildingsRemaining: 12", "AgentsRecruited: 1", "AgentsRemoved: 0",
			"TraitorsRemoved: 0", "TraitorsRemaining: 0", "InnocentsRemoved: 0", "InnocentsRemaining: 13" }) {
			// The trailing newline keeps a stat from matching a longer value, such as
			// "AgentsRecruited: 1" inside "AgentsRecruited: 12".
			Assert.Contains(stat + "\n", output);
		}
		Assert.False(GUI.controlsEnabled);
		
		// Space at 16 s restarts the round and Escape at 18 s ends it again. Input runs on to 30
		// s, yet Time.time must stay just past 18.
		output = Play(start, "10 key Escape", "16 key Space", "18 key Escape", "30");
		Assert.Equal(2, Regex.Matches(output, "Main Camera plays music").Count);
		Assert.InRange(Time.time, 18, 18.1f);
		// Every entry must still be set, since the restart followed a round that lost no building.
		Assert.All(Citizen.buildings, b => Assert.True(b));
		Assert.Single(Citizens(), c => c.isAgent);
	}
}
