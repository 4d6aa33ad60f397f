// A plain stand-in for Unity (UnityEngine), not Unity's code: the character controller on a flat
// ground at y = 0, ray casts against controllers, and an animator without clips.
using System;
using System.Collections.Generic;

namespace UnityEngine {

	public class Collider : Component {
		public bool enabled = true;
	}

	public class CharacterController : Collider {

		public Vector3 center;
		public float height = 2f;
		public float radius = 0.5f;

		public bool isGrounded { get; private set; }

		public void Move(Vector3 motion) {
			Vector3 p = transform.position + motion;
			float bottom = p.y + center.y - height / 2f;
			isGrounded = bottom <= 0f;
			if (isGrounded) {
				p.y -= bottom;
			}
			transform.position = p;
		}
	}

	public struct RaycastHit {
		public Vector3 point;
		public Collider collider;
	}

	public static class Physics {

		// Every enabled controller on a live, active object in the mask that the ray crosses, as an upright box.
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) {
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (CharacterController c in Engine.Live<CharacterController>()) {
				if (!c.enabled || !c.gameObject.activeInHierarchy || (layerMask & 1 << c.gameObject.layer) == 0) {
					continue;
				}
				Vector3 middle = c.transform.position + c.center;
				Vector3 half = new Vector3(c.radius, c.height / 2f, c.radius);
				float near = 0f, far = maxDistance;
				for (int i = 0; i < 3; i++) {
					float a = (middle[i] - half[i] - origin[i]) / direction[i];
					float b = (middle[i] + half[i] - origin[i]) / direction[i];
					near = Math.Max(near, Math.Min(a, b));
					far = Math.Min(far, Math.Max(a, b));
				}
				if (near <= far) {
					hits.Add(new RaycastHit { point = origin + direction * near, collider = c });
				}
			}
			return hits.ToArray();
		}
	}

	// No controller asset: the state is the one last played.
	public class Animator : Behaviour {

		private Dictionary<string, int> parameters;
		private AnimatorStateInfo state;

		private Dictionary<string, int> Parameters {
			get { return parameters ?? (parameters = new Dictionary<string, int>()); }
		}

		public void SetBool(string name, bool value) {
			Parameters[name] = value ? 1 : 0;
		}

		public bool GetBool(string name) {
			return GetInteger(name) != 0;
		}

		public void SetInteger(string name, int value) {
			Parameters[name] = value;
		}

		public int GetInteger(string name) {
			int value;
			Parameters.TryGetValue(name, out value);
			return value;
		}

		public void Play(string stateName, int layer, float normalizedTime) {
			state = new AnimatorStateInfo { stateName = stateName, normalizedTime = normalizedTime };
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) {
			return state;
		}
	}

	public struct AnimatorStateInfo {

		internal string stateName;
		public float normalizedTime;

		public bool IsName(string name) {
			return stateName == name;
		}
	}
}
