// Stand-in for the Unity engine: the player, which loads level 0 and runs its frames on the player's input read
// from a text (one line an event, "<time> key|mouse|click ..."), and the engine's static classes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Player
	{
		public const float frameTime = 1 / 30f;
		public static Dictionary<int, Action> levels = new Dictionary<int, Action>();
		
		internal static bool loading;
		internal static bool quit;
		internal static int? nextLevel;
		internal static List<(Object obj, float time)> destroys = new List<(Object, float)>();
		static List<(MonoBehaviour owner, IEnumerator routine)> coroutines = new List<(MonoBehaviour, IEnumerator)>();
		static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static int frame;
		static int loadFrame;
		static GameObject over;
		
		public static void Run(TextReader input)
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			frame = 0;
			Time.time = 0;
			quit = false;
			Input.held.Clear();
			Input.mousePosition = new Vector3(Screen.width / 2, Screen.height / 2);
			Load(0);
			string line;
			while (!quit && (line = input.ReadLine()) != null) {
				var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0) {
					continue;
				}
				var at = float.Parse(words[0]);
				while (!quit && Time.time + frameTime <= at) {
					Frame();
				}
				if (quit || words.Length == 1) {
					continue;
				}
				switch (words[1]) {
					case "mouse":
						Input.mousePosition = new Vector3(float.Parse(words[2]), float.Parse(words[3]));
						continue;
					case "key":
						var key = Enum.Parse<KeyCode>(words[2]);
						Input.down.Add(key);
						Input.held[key] = words.Length > 3 ? Math.Max(1, (int)(float.Parse(words[3]) / frameTime)) : 1;
						break;
					case "click":
						Input.button = int.Parse(words[2]);
						over = GameObject.Find(words[3]);
						break;
					default:
						throw new FormatException("Unknown event: " + line);
				}
				Frame();
			}
		}
		
		static IEnumerable<Behaviour> Live()
		{
			return GameObject.ActiveComponents<Behaviour>(GameObject.all).Where(b => b.enabled);
		}
		
		static void Frame()
		{
			Time.time = ++frame * frameTime;
			Time.timeSinceLevelLoad = (frame - loadFrame) * frameTime;
			foreach (var behaviour in Live().OfType<MonoBehaviour>().Where(b => !b.started)) {
				behaviour.started = true;
				Call(behaviour, "Start");
			}
			if (over && over.activeInHierarchy) {
				over.SendMessage("OnMouseOver");
			}
			foreach (var behaviour in Live()) {
				behaviour.Tick();
			}
			foreach (var c in coroutines.ToArray()) {
				if (!c.owner || !c.owner.gameObject.activeInHierarchy || !Step(c.routine)) {
					coroutines.Remove(c);
				}
			}
			foreach (var behaviour in Live().OfType<MonoBehaviour>().Where(b => b.GetComponent<Renderer>())) {
				Call(behaviour, "OnWillRenderObject");
			}
			foreach (var d in destroys.Where(d => d.time <= Time.time).ToArray()) {
				destroys.Remove(d);
				d.obj.Remove();
			}
			if (nextLevel.HasValue) {
				Load(nextLevel.Value);
			}
			Input.down.Clear();
			Input.button = -1;
			over = null;
			foreach (var key in Input.held.Keys.ToArray()) {
				if (--Input.held[key] <= 0) {
					Input.held.Remove(key);
				}
			}
		}
		
		// Destroys every object, builds the level again and sends Awake, then OnLevelWasLoaded.
		static void Load(int level)
		{
			nextLevel = null;
			foreach (var g in GameObject.all.ToArray()) {
				g.Remove();
			}
			coroutines.Clear();
			destroys.Clear();
			loadFrame = frame;
			Time.timeSinceLevelLoad = 0;
			loading = true;
			levels[level]();
			loading = false;
			Wake(GameObject.all);
			foreach (var behaviour in Live().OfType<MonoBehaviour>()) {
				Call(behaviour, "OnLevelWasLoaded", level);
			}
		}
		
		internal static void Wake(IEnumerable<GameObject> objects)
		{
			if (loading) {
				return;
			}
			foreach (var behaviour in GameObject.ActiveComponents<MonoBehaviour>(objects).Where(b => !b.awoken).ToArray()) {
				behaviour.awoken = true;
				Call(behaviour, "Awake");
			}
		}
		
		// Calls a message by name on a behaviour, public or not, as Unity does; an exception is logged, as in Unity's console.
		internal static void Call(MonoBehaviour behaviour, string message, params object[] args)
		{
			var key = (behaviour.GetType(), message);
			MethodInfo method;
			if (!methods.TryGetValue(key, out method)) {
				methods[key] = method = key.Item1.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			}
			try {
				method?.Invoke(behaviour, args);
			} catch (TargetInvocationException e) {
				Report(e.InnerException);
			}
		}
		
		internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (Step(routine)) {
				coroutines.Add((owner, routine));
			}
		}
		
		static bool Step(IEnumerator routine)
		{
			try {
				return routine.MoveNext();
			} catch (Exception e) {
				Report(e);
				return false;
			}
		}
		
		static void Report(Exception e)
		{
			Print(e.GetType().Name + ": " + e.Message);
		}
		
		internal static void Print(string text)
		{
			Console.Out.WriteLine(Time.time.ToString("F2") + " " + text);
		}
	}
	
	public static class Time
	{
		public static float time { get; internal set; }
		public static float timeSinceLevelLoad { get; internal set; }
		
		public static float deltaTime {
			// Every frame lasts exactly 1/30 s here, where Unity measures each frame's real
			// length.
			get { return Player.frameTime; }
		}
		
		public static float timeScale {
			// Always 1 and cannot be set, unlike Unity's.
			get { return 1; }
		}
	}
	
	public enum KeyCode { None, Return, Escape, Space, LeftArrow, RightArrow, F2 }
	
	public static class Input
	{
		internal static HashSet<KeyCode> down = new HashSet<KeyCode>();
		// The keys held down, with the frames they stay down.
		internal static Dictionary<KeyCode, int> held = new Dictionary<KeyCode, int>();
		internal static int button = -1;
		
		public static Vector3 mousePosition { get; internal set; }
		
		public static bool anyKey {
			get { return held.Count > 0 || button >= 0; }
		}
		
		public static bool GetKeyDown(KeyCode key)
		{
			return down.Contains(key);
		}
		
		public static bool GetMouseButton(int which)
		{
			// True only in the frame of a click event, whereas Unity reports a button in every
			// frame it is held.
			return which == button;
		}
		
		public static float GetAxisRaw(string axisName)
		{
			// Only Horizontal, from the arrow keys, is known; any other axis name reads 0.
			if (axisName != "Horizontal") {
				return 0;
			}
			return (held.ContainsKey(KeyCode.RightArrow) ? 1 : 0) - (held.ContainsKey(KeyCode.LeftArrow) ? 1 : 0);
		}
	}
	
	public static class Screen
	{
		public static int width {
			// A fixed 1024 by 768 screen, where Unity reports the real window.
			get { return 1024; }
		}
		
		public static int height {
			get { return 768; }
		}
	}
	
	public static class Application
	{
		public static void Quit()
		{
			Player.quit = true;
		}
		
		public static void LoadLevel(int index)
		{
			Player.nextLevel = index;
		}
	}
	
	public static class Debug
	{
		public static void Log(object message, Object context = null)
		{
			Player.Print(message + (context ? " [" + context.name + "]" : ""));
		}
		
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
		{
		}
	}
}
