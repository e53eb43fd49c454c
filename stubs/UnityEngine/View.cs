// Stand-in for the Unity engine: the camera, sprites, GUI elements, animation and sound. Nothing is drawn or
// heard: a GUIText's new text and each sound that plays or stops are printed as a line.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public static Camera main { get; private set; }
		
		public Camera()
		{
			main = this;
		}
		
		// A perspective projection with a field of view of 60 degrees and the screen's aspect.
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			var p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			var height = p.z * (float)Math.Tan(Math.PI / 6);
			var width = height * Screen.width / Screen.height;
			return new Vector3(0.5f + p.x / width / 2, 0.5f + p.y / height / 2, p.z);
		}
	}
	
	public class Renderer : Component
	{
		public bool receiveShadows;
	}
	
	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
	}
	
	public class Sprite : Object
	{
	}
	
	public class GUIText : Behaviour
	{
		string shown;
		
		public string text {
			get { return shown; }
			set {
				if (value != shown) {
					Player.Print(name + ": " + value);
				}
				shown = value;
			}
		}
	}
	
	public class GUITexture : Behaviour
	{
		public Color color;
	}
	
	public class ParticleSystem : Component
	{
		public float emissionRate;
	}
	
	// A clip of an Animator's controller: after its length, its events are sent as messages to the object.
	public class AnimationClip : Object
	{
		public float length;
		public string[] events = { };
	}
	
	public class Animator : Behaviour
	{
		public List<AnimationClip> clips = new List<AnimationClip>();
		AnimationClip playing;
		float end;
		
		public void Play(string stateName)
		{
			playing = clips.Find(c => c.name == stateName);
			end = Time.time + (playing ? playing.length : 0);
		}
		
		public void StopPlayback()
		{
			playing = null;
		}
		
		internal override void Tick()
		{
			if (playing && Time.time >= end) {
				var events = playing.events;
				playing = null;
				foreach (var e in events) {
					gameObject.SendMessage(e);
				}
			}
		}
	}
	
	public class Animation : Behaviour
	{
		public string playing;
		
		public bool Play(string animation)
		{
			playing = animation;
			return true;
		}
	}
	
	public class AudioClip : Object
	{
		public float length;
	}
	
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1;
		public float minDistance = 1;
		
		public void Play()
		{
			Player.Print(name + " plays " + clip.name);
		}
		
		public void Stop()
		{
			Player.Print(name + " stops " + clip.name);
		}
	}
}
