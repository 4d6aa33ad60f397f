// A plain stand-in for Unity's uGUI (UnityEngine.UI, UnityEngine.Events), not Unity's code:
// the controls' state only; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events {

	public delegate void UnityAction();

	public class UnityEvent {

		private UnityAction calls;

		public void AddListener(UnityAction call) {
			calls += call;
		}

		public void Invoke() {
			if (calls != null) {
				calls();
			}
		}
	}
}

namespace UnityEngine.UI {

	public class Graphic : Behaviour {

		public Color color = Color.white;
		private float fadeFrom = 1f, fadeTo = 1f, fadeStart, fadeDuration;

		// The faded alpha, moving towards the last CrossFadeAlpha's target in game time.
		public float fadedAlpha {
			get {
				float done = fadeDuration <= 0f ? 1f : Mathf.Clamp((Time.time - fadeStart) / fadeDuration, 0f, 1f);
				return fadeFrom + (fadeTo - fadeFrom) * done;
			}
		}

		/// <summary>
		/// ignoreTimeScale is ignored, so the fade always follows Time.time, whereas Unity can run
		/// it on unscaled time.
		/// </summary>
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) {
			fadeFrom = fadedAlpha;
			fadeTo = alpha;
			fadeStart = Time.time;
			fadeDuration = duration;
		}
	}

	public class Image : Graphic {
		public Sprite sprite;
	}

	public class Text : Graphic {
		public string text = string.Empty;
	}

	public class Button : Behaviour {
		public UnityEvent onClick = new UnityEvent();
	}

	public class Toggle : Behaviour {
		public bool isOn;
	}

	public class InputField : Behaviour {
		public string text = string.Empty;
	}

	public class Dropdown : Behaviour {

		public List<OptionData> options = new List<OptionData>();
		public Text captionText;

		public class OptionData {

			public string text;

			public OptionData(string text) {
				this.text = text;
			}
		}
	}

	public class Slider : Behaviour {
		public float value;
	}
}
