/*
 * Relays an animation event to the root object's PlayerAction so the weapon fires.
 */
using UnityEngine;

public class AnimatorEvents : MonoBehaviour {

	private PlayerAction action;

	private void Start() {
		action = transform.root.GetComponent<PlayerAction>();
	}

	public void OnShoot() {
		action.Fire();
	}
}
