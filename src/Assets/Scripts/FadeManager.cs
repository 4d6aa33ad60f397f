/*
 * Drives a full-screen black fade by cloning a prefab and stepping the alpha of its "Screen" image
 * on each FadeUpdate call. FadeInSetup starts opaque, fades to clear and then destroys the clone;
 * FadeOutSetup starts clear and fades to opaque, leaving the clone in place. Both directions share
 * one colour value, and the step uses the fixed timestep, so owners call FadeUpdate from
 * FixedUpdate.
 */
using UnityEngine;
using UnityEngine.UI;

public class FadeManager {

	public FadeManager(GameObject fade) {
		this.fade = fade;
	}

	private Image loadIn;
	private Image loadOut;
	private bool beginLoadIn;
	private bool beginLoadOut;
	private Color fadeColour;
	private GameObject fade;
	private GameObject fadeInstance;
	private float fadeTime = 0.3f;

	public float GetFadeTime() {
		return fadeTime;
	}

	public GameObject GetFadeInstance() {
		return fadeInstance;
	}

	public void FadeUpdate() {
		if(beginLoadIn) {
			if(loadIn.color.a <= 0.01f) {
				beginLoadIn = false;
				UnityEngine.Object.Destroy(fadeInstance);
				return;
			}
			// At a 0.02 s fixed step, alpha moves about 0.067 per call and reaches its end in
			// about 15 calls (0.3 s).
			fadeColour.a -= 1f / fadeTime * Time.fixedDeltaTime;
			loadIn.color = fadeColour;
		}

		if(beginLoadOut) {
			if(loadOut.color.a >= 0.99f) {
				beginLoadOut = false;
				return;
			}
			fadeColour.a += 1f / fadeTime * Time.fixedDeltaTime;
			loadOut.color = fadeColour;
		}
	}

	private void FadeSetup(ref Image load, float alpha, ref bool beginLoad) {
		fadeInstance = MonoBehaviour.Instantiate(fade);
		fadeInstance.name = fade.name;

		load = Utils.GetUI<Image>(fadeInstance, "Screen");

		fadeColour = Color.black;
		fadeColour.a = alpha;
		load.color = fadeColour;
		beginLoad = true;
	}

	public void FadeInSetup() {
		FadeSetup(ref loadIn, 1f, ref beginLoadIn);
	}

	public void FadeOutSetup() {
		FadeSetup(ref loadOut, 0f, ref beginLoadOut);
	}
}
