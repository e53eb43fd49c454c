// The start: does what Unity's player and the game's scene would do. It builds level 0 in code, with blank
// placeholder sprites and sound clips, and runs its frames on the player's input from standard input.
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		// The first argument, read with int.Parse, seeds Random before the level is built; without
		// one the seed is 0, and a non-numeric argument throws before anything runs.
		Random.seed = args.Length > 0 ? int.Parse(args[0]) : 0;
		// Only index 0 gets a builder, and Player.Run loads it first; loading any other index
		// would find no entry in the dictionary.
		Player.levels[0] = Level.Build;
		// Frames advance only as far as the time stamps of the input lines, so the run ends after
		// the last line or on Application.Quit.
		Player.Run(System.Console.In);
	}
}

// Level 0: the centre camera, the GUI, the buildings around the camera with their signs, and the citizens.
public static class Level
{
	public const int buildingCount = 12;
	public const int citizenCount = 14;
	
	/// <summary>
	/// Player calls this while it is loading, so no Awake is sent as components are added; Awake
	/// and then OnLevelWasLoaded come once the whole level exists, which lets fields below be
	/// filled in any order.
	/// </summary>
	public static void Build()
	{
		var camera = Child("Main Camera", null, new Vector3(0, 10, 0));
		camera.AddComponent<Camera>();
		camera.AddComponent<LookAround>();
		var music = camera.AddComponent<AudioSource>();
		music.clip = Clip("music", 180);
		music.Play();
		camera.AddComponent<CentralSound>().samples = new CentralSound.Samples {
			suspiciousActivity = Clip("suspiciousActivity"),
			agentRecruited = Clip("agentRecruited"),
			affirmativeBuilding = new[] { Clip("affirmativeBuilding1"), Clip("affirmativeBuilding2") },
			affirmativePerson = new[] { Clip("affirmativePerson1"), Clip("affirmativePerson2") },
			allClear = Clip("allClear"),
			gunShot = Clip("gunShot"),
			gameEnd = Clip("gameEnd"),
			gniffel = Clip("gniffel"),
			randomJunk = new[] { Clip("junk1"), Clip("junk2"), Clip("junk3") },
		};
		
		var gui = Child("GUI", null).AddComponent<GUI>();
		// Both clips last one second; one second after GUI Appear is played, EnableControls and
		// then AnimationDone are sent to the GUI object.
		gui.gameObject.AddComponent<Animator>().clips.AddRange(new[] {
			Animation("GUI Appear", "EnableControls", "AnimationDone"),
			Animation("EndScreen", "DisableControls"),
		});
		gui.wellDone = Child("wellDone", null);
		gui.wellDone.AddComponent<Animator>().clips.Add(Animation("WellDone"));
		Text("wellDoneText", gui.wellDone);
		// Hidden only after its text child exists, so SetActive prints a hidden line for it, as it
		// does for endScreen below.
		gui.wellDone.SetActive(false);
		gui.endScreen = Child("endScreen", null);
		// One text per name of GUI.StatNames, in the order of their values, each given a child
		// text named S.
		gui.stats = System.Array.ConvertAll(System.Enum.GetNames(typeof(GUI.StatNames)), name => Text(name, gui.endScreen));
		foreach (var stat in gui.stats) {
			Text("S", stat);
		}
		gui.endScreen.SetActive(false);
		gui.timer = Text("timer", null);
		gui.buildingCounter = Text("buildingCounter", null);
		gui.citizenCounter = Text("citizenCounter", null);
		
		// Building i sits at angle i·30° from +z towards +x and 60 + 10·i units out, e.g. building
		// 3 at about (90, 0, 0) and building 12 at (0, 0, 180).
		for (int i = 1; i <= buildingCount; i++) {
			var angle = i * 2 * System.Math.PI / buildingCount;
			var distance = 60 + 10 * i;
			var position = new Vector3(distance * (float)System.Math.Sin(angle), 0, distance * (float)System.Math.Cos(angle));
			var building = Child("Building" + i, null, position).AddComponent<Building>();
			var sign = Child("Sign" + i, null);
			sign.AddComponent<GUITexture>().color = new Color(1, 0, 0);
			sign.AddComponent<ActivitySign>().target = building.transform;
			building.activitySign = sign;
			building.mesh = Child("mesh", building.gameObject);
			building.rubble = Child("rubble", building.gameObject);
			building.explode = building.gameObject.AddComponent<AudioSource>();
			building.explode.clip = Clip("explode");
			building.gameObject.AddComponent<Animation>();
			// An input line "<time> click 0 Building3/ClickTarget" reaches this object by path
			// through GameObject.Find.
			Child("ClickTarget", building.gameObject).AddComponent<ClickTarget>().listener = building.gameObject;
		}
		
		var emotions = new Citizen.Emotions {
			happy = Sprite("happy"), happyFake = Sprite("happyFake"), scared = Sprite("scared"),
			sad = Sprite("sad"), angry = Sprite("angry"), agent = Sprite("agent"),
		};
		var bodyStuff = new Citizen.BodyStuff { normal = Sprite("body"), agent = Sprite("agentBody") };
		var items = new[] { Sprite("bomb"), Sprite("bag"), Sprite("box"), Sprite("flowers") };
		// Every citizen starts at the origin below the camera; at speed 15 the agent covers 0.5
		// units in each 1/30 s frame.
		for (int i = 1; i <= citizenCount; i++) {
			var citizen = Child("Citizen" + i, null);
			citizen.AddComponent<NavMeshAgent>().speed = 15;
			var head = Child("head", citizen, new Vector3(0, 3, 0));
			var body = Child("body", citizen, new Vector3(0, 1, 0));
			foreach (var part in new[] { head, body }) {
				part.AddComponent<SpriteRenderer>();
				part.AddComponent<FaceCamera>();
			}
			body.GetComponent<SpriteRenderer>().sprite = bodyStuff.normal;
			// The carry point is 2 above the head, so 5 above the citizen's root; the hide point
			// is 1 behind the body along its local z.
			Child("CarryPos", head, new Vector3(0, 2, 0));
			Child("HidePos", body, new Vector3(0, 0, -1));
			// Created inactive, so GameObject.Find skips it until it is activated.
			Child("target", citizen).SetActive(false);
			Child("ClickTarget", citizen).AddComponent<ClickTarget>();
			var item = Child("item", citizen);
			item.AddComponent<Carryable>().sprites = items;
			Child("sprite", item).AddComponent<SpriteRenderer>();
			var person = citizen.AddComponent<Citizen>();
			person.emotions = emotions;
			person.bodyStuff = bodyStuff;
			person.sweat = Child("sweat", citizen).AddComponent<ParticleSystem>();
		}
	}
	
	/// <summary>
	/// Parents first, then sets localPosition, so the offset is relative to the parent; a null or
	/// destroyed parent leaves the object at the root, where local and world position agree.
	/// </summary>
	static GameObject Child(string name, GameObject parent, Vector3 localPosition = default(Vector3))
	{
		var child = new GameObject(name);
		if (parent) {
			child.transform.parent = parent.transform;
		}
		child.transform.localPosition = localPosition;
		return child;
	}
	
	static GameObject Text(string name, GameObject parent)
	{
		var text = Child(name, parent);
		text.AddComponent<GUIText>();
		return text;
	}
	
	static Sprite Sprite(string name)
	{
		return new Sprite { name = name };
	}
	
	static AudioClip Clip(string name, float length = 1)
	{
		return new AudioClip { name = name, length = length };
	}
	
	static AnimationClip Animation(string name, params string[] events)
	{
		return new AnimationClip { name = name, length = 1, events = events };
	}
}
