/*
 * Runs the main menu: it fades in on start and advances the fade every fixed step. Multiplayer
 * fades out, then loads the "Multi" scene once the fade time has passed. Quit closes the
 * application at once, without a fade.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MenuManager : MonoBehaviour {

	[SerializeField]
	private GameObject fade;
	private FadeManager fm;

	private void Start() {
		fm = new FadeManager(fade);
		fm.FadeInSetup();
	}

	private void FixedUpdate() {
		fm.FadeUpdate();
	}

	public void Solo() {

	}

	public void Multiplayer() {
		fm.FadeOutSetup();
		// The scene load waits the fade time, so the screen is fully dark before the scene
		// changes.
		StartCoroutine(MultiplayerSetup());
	}

	public void Zombies() {

	}

	public void Quit() {
		Application.Quit();
	}

	/* SETUP METHODS */

	private IEnumerator SoloSetup() {
		yield return new WaitForSeconds(fm.GetFadeTime());
	}

	private IEnumerator MultiplayerSetup() {
		yield return new WaitForSeconds(fm.GetFadeTime());
		Application.LoadLevel("Multi");
	}

	private IEnumerator ZombiesSetup() {
		yield return new WaitForSeconds(fm.GetFadeTime());
	}

	private IEnumerator QuitSetup() {
		yield return new WaitForSeconds(fm.GetFadeTime());
	}
}
