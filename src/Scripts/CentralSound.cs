/*
 * Global sound player reached through the static main, which Awake sets. Each call plays a clip,
 * or a random one from a sample array, by creating a temporary positioned AudioSource that is
 * destroyed once the clip has played.
 */
using UnityEngine;

public class CentralSound : MonoBehaviour
{
	public static CentralSound main;
	
	[System.Serializable]
	public class Samples
	{
		public AudioClip suspiciousActivity;
		public AudioClip agentRecruited;

		public AudioClip[] affirmativeBuilding;
		public AudioClip[] affirmativePerson;
		
		public AudioClip allClear;
		public AudioClip gunShot;
		public AudioClip gameEnd;
		public AudioClip gniffel;
		
		public AudioClip[] randomJunk;
	}
	public Samples samples;
	
	public void Awake()
	{
		main = this;
	}
	
	public void Play(AudioClip clip, Vector3 position)
	{
		PlayClipAtPoint(clip, position, 1);
	}
	
	public void Play(AudioClip clip)
	{
		PlayClipAtPoint(clip, transform.position, 1);
	}
	
	public void PlayRandom(Vector3 position)
	{
		// Random.Range with int bounds excludes the upper bound, so every entry can be picked.
		// Each array used this way needs at least one clip.
		var clip = samples.randomJunk[Random.Range(0,samples.randomJunk.Length)];
		PlayClipAtPoint(clip, position, 0.5f);
	}
	
	public void PlayAffirmativeBuilding(Vector3 position)
	{
		var clip = samples.affirmativeBuilding[Random.Range(0,samples.affirmativeBuilding.Length)];
		PlayClipAtPoint(clip, position, 1f);
	}
	
	public void PlayAffirmativePerson(Vector3 position)
	{
		var clip = samples.affirmativePerson[Random.Range(0,samples.affirmativePerson.Length)];
		PlayClipAtPoint(clip, position, 1f);
	}
	
	public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
	{
		GameObject gameObject = new GameObject("One shot audio");
		gameObject.transform.position = position;
		AudioSource audioSource = (AudioSource)gameObject.AddComponent(typeof(AudioSource));
		audioSource.clip = clip;
		audioSource.volume = volume;
		
		audioSource.Play();
		audioSource.minDistance = 75;
		// The delay is clip.length times Time.timeScale, e.g. 2 s × 0.5 = 1 s.
		Object.Destroy(gameObject, clip.length * Time.timeScale);

	}
}
