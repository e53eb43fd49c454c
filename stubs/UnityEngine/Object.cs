// Stand-in for the Unity engine: objects, components and the transform hierarchy, written from what the game's scripts call.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		
		public virtual string name { get; set; }
		
		internal virtual bool alive {
			get { return !destroyed; }
		}
		
		public static implicit operator bool(Object o)
		{
			return (object)o != null && o.alive;
		}
		
		internal virtual void Remove()
		{
			// A destroyed component only gets this flag and stays in its object's list, so
			// GetComponent can still return it, though it then tests false; in Unity the lookup
			// gives null.
			destroyed = true;
		}
		
		public static void Destroy(Object obj, float t)
		{
			Player.destroys.Add((obj, Time.time + t));
		}
		
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return GameObject.ActiveComponents<T>(GameObject.all).ToArray();
		}
	}
	
	public sealed class GameObject : Object
	{
		internal static List<GameObject> all = new List<GameObject>();
		internal List<Component> components = new List<Component>();
		
		public Transform transform { get; private set; }
		public bool activeSelf { get; private set; }
		
		public GameObject(string name)
		{
			this.name = name;
			activeSelf = true;
			transform = new Transform { gameObject = this };
			components.Add(transform);
			all.Add(this);
		}
		
		public bool activeInHierarchy {
			get { return activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy); }
		}
		
		public GUITexture guiTexture {
			get { return GetComponent<GUITexture>(); }
		}
		
		internal IEnumerable<GameObject> Tree()
		{
			return new[] { this }.Concat(transform.children.ToArray().SelectMany(t => t.gameObject.Tree()));
		}
		
		// The components of type T on those of the objects that are active when reached, as Unity's lookups see them.
		internal static IEnumerable<T> ActiveComponents<T>(IEnumerable<GameObject> objects)
		{
			return objects.ToArray().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>().ToArray());
		}
		
		internal override void Remove()
		{
			foreach (var g in Tree().ToArray()) {
				g.destroyed = true;
				all.Remove(g);
			}
			transform.parent = null;
		}
		
		public static GameObject Find(string path)
		{
			var names = path.Split(new[] { '/' }, 2);
			var root = all.FirstOrDefault(g => !g.transform.parent && g.name == names[0]);
			var found = root && names.Length > 1 ? root.transform.FindChild(names[1]) : root ? root.transform : null;
			return found && found.gameObject.activeInHierarchy ? found.gameObject : null;
		}
		
		public void SetActive(bool value)
		{
			if (value == activeSelf) {
				return;
			}
			activeSelf = value;
			// This printed line, on showing or hiding an object with a GUIText or GUITexture in
			// its subtree, has no counterpart in Unity.
			if (Tree().Any(g => g.components.Any(c => c is GUIText || c is GUITexture))) {
				Player.Print(name + (value ? " shown" : " hidden"));
			}
			if (value) {
				Player.Wake(Tree());
			}
		}
		
		public Component AddComponent(System.Type type)
		{
			var component = (Component)System.Activator.CreateInstance(type);
			component.gameObject = this;
			components.Add(component);
			// Awake comes at once, except while a level is being built, when Player sends it
			// afterwards; behaviours on an inactive object wait for SetActive(true), as in Unity.
			Player.Wake(new[] { this });
			return component;
		}
		
		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}
		
		public T GetComponent<T>() where T : Component
		{
			return components.OfType<T>().FirstOrDefault();
		}
		
		public T GetComponentInChildren<T>() where T : Component
		{
			return GetComponentsInChildren<T>().FirstOrDefault();
		}
		
		public T[] GetComponentsInChildren<T>() where T : Component
		{
			return ActiveComponents<T>(Tree()).ToArray();
		}
		
		public void SendMessage(string methodName)
		{
			// A message with no receiver passes silently here, whereas Unity's SendMessage logs an
			// error by default when nothing receives it.
			foreach (var behaviour in components.OfType<MonoBehaviour>().ToArray()) {
				Player.Call(behaviour, methodName);
			}
		}
	}
	
	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		
		public Transform transform {
			get { return gameObject.transform; }
		}
		
		public override string name {
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}
		
		internal override bool alive {
			get { return !destroyed && gameObject.alive; }
		}
		
		public Renderer renderer {
			get { return GetComponent<Renderer>(); }
		}
		
		public GUITexture guiTexture {
			get { return GetComponent<GUITexture>(); }
		}
		
		public Animation animation {
			get { return GetComponent<Animation>(); }
		}
		
		public AudioSource audio {
			get { return GetComponent<AudioSource>(); }
		}
		
		public T GetComponent<T>() where T : Component
		{
			return gameObject.GetComponent<T>();
		}
		
		public T GetComponentInChildren<T>() where T : Component
		{
			return gameObject.GetComponentInChildren<T>();
		}
		
		public T[] GetComponentsInChildren<T>() where T : Component
		{
			return gameObject.GetComponentsInChildren<T>();
		}
	}
	
	public class Behaviour : Component
	{
		public bool enabled { get; set; } = true;
		
		// What the engine does for this behaviour each frame.
		internal virtual void Tick()
		{
		}
	}
	
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;
		
		public void StartCoroutine(IEnumerator routine)
		{
			Player.StartCoroutine(this, routine);
		}
		
		internal override void Tick()
		{
			Player.Call(this, "Update");
		}
	}
	
	public enum Space { World, Self }
	
	public class Transform : Component
	{
		Transform parentTransform;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		
		public Transform parent {
			get { return parentTransform; }
			set {
				var p = position;
				var r = rotation;
				if (parentTransform) {
					parentTransform.children.Remove(this);
				}
				parentTransform = value;
				if (value) {
					value.children.Add(this);
				}
				position = p;
				rotation = r;
			}
		}
		
		public Vector3 position {
			get { return parent ? parent.position + parent.rotation * localPosition : localPosition; }
			set { localPosition = parent ? Quaternion.Inverse(parent.rotation) * (value - parent.position) : value; }
		}
		
		public Quaternion rotation {
			get { return parent ? parent.rotation * localRotation : localRotation; }
			set { localRotation = parent ? Quaternion.Inverse(parent.rotation) * value : value; }
		}
		
		public Vector3 eulerAngles {
			get { return rotation.eulerAngles; }
		}
		
		public Vector3 forward {
			get { return rotation * Vector3.forward; }
		}
		
		public Transform FindChild(string name)
		{
			var found = this;
			foreach (var part in name.Split('/')) {
				found = found.children.FirstOrDefault(c => c.name == part);
				if (!found) {
					return null;
				}
			}
			return found;
		}
		
		public void LookAt(Vector3 worldPosition)
		{
			LookAt(worldPosition, Vector3.up);
		}
		
		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			rotation = Quaternion.LookRotation(worldPosition - position, worldUp);
		}
		
		public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
		{
			var turn = Quaternion.AngleAxis(angle, axis);
			if (relativeTo == Space.Self) {
				localRotation = localRotation * turn;
			} else {
				rotation = turn * rotation;
			}
		}
		
		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
		}
		
		public void Translate(Vector3 translation)
		{
			position = position + rotation * translation;
		}
	}
}
