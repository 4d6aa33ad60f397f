/*
 * Destroys the object it is attached to five seconds after it starts.
 */
using UnityEngine;

public class GameObjectDespawn : MonoBehaviour {

	private float timeLimit = 5f;

	private void Start() {
		Invoke("DestroyGameObject", timeLimit);
	}

	private void Update() {

	}

	private void DestroyGameObject() {
		Destroy(gameObject);
	}
}
