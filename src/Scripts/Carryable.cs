/*
 * Shows or hides the item a citizen carries on its head. sprites[0] is the bomb and any other
 * entry is an ordinary item, and isActive reports whether something is visible.
 */
using UnityEngine;

public class Carryable : MonoBehaviour
{
	public bool isBomb;
	
	SpriteRenderer sprite;
	public Sprite[] sprites;
	
	public bool isActive {
		get {
			return sprite.gameObject.activeSelf;
		}
	}
	
	public void Awake()
	{
		sprite = GetComponentInChildren<SpriteRenderer>();
		
		// One citizen in three starts with an item.
		if (Random.Range(0,3) == 0) {
			SpawnRandom();
		} else {
			Clear();
		}
	}
	
	public void SpawnRandom()
	{
		sprite.sprite = sprites[Random.Range(1,sprites.Length)];
		sprite.gameObject.SetActive(true);
		isBomb = false;
	}
	public void SpawnBomb()
	{
		sprite.sprite = sprites[0];
		sprite.gameObject.SetActive(true);
		isBomb = true;
	}
	
	public void Clear()
	{
		sprite.gameObject.SetActive(false);
		isBomb = false;
	}
}
