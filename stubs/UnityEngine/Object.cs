// A plain stand-in for Unity (UnityEngine), not Unity's code: the object tree, components,
// Instantiate and Destroy, written from what the project's scripts and example/ call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine {

	public class Object {

		private string objectName;
		internal bool destroyed;

		public virtual string name {
			get { return objectName; }
			set { objectName = value; }
		}

		public static implicit operator bool(Object obj) {
			return obj is not null && !obj.destroyed;
		}

		public static T Instantiate<T>(T original) where T : Object {
			return Clone(original, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
			return Clone(original, t => { t.position = position; t.rotation = rotation; });
		}

		public static void Destroy(Object obj) {
			// A Component reaches Engine.Destroy as null here, whereas Unity's Destroy removes
			// just that component from its object.
			Engine.Destroy(obj as GameObject);
		}

		public static void DontDestroyOnLoad(Object target) {
			GameObject go = target as GameObject ?? ((Component)target).gameObject;
			go.transform.root.gameObject.kept = true;
		}

		// Copies the tree, then points references inside it at the copies; the copy shares no array or event.
		private static T Clone<T>(T original, Action<Transform> place) where T : Object {
			Dictionary<object, object> copies = new Dictionary<object, object>();
			GameObject copy = Copy(original as GameObject ?? (original as Component).gameObject, null, copies);
			foreach (Component c in copies.Values.OfType<Component>().Where(c => !(c is Transform))) {
				for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType) {
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						object value = f.GetValue(c);
						if (value is Array) {
							Array array = (Array)((Array)value).Clone();
							for (int i = 0; i < array.Length; i++) {
								array.SetValue(Relink(array.GetValue(i), copies), i);
							}
							f.SetValue(c, array);
						} else if (value is UnityEvent) {
							f.SetValue(c, new UnityEvent());
						} else {
							f.SetValue(c, Relink(value, copies));
						}
					}
				}
			}
			if (place != null) {
				place(copy.transform);
			}
			Engine.MakeLive(copy);
			return (T)copies[original];
		}

		private static object Relink(object value, Dictionary<object, object> copies) {
			object copy;
			return value != null && copies.TryGetValue(value, out copy) ? copy : value;
		}

		private static GameObject Copy(GameObject source, Transform parent, Dictionary<object, object> copies) {
			// The copy keeps the source's name, whereas Unity appends (Clone) to the name of an
			// instantiated root.
			GameObject go = new GameObject(source.name, source.transform.GetType());
			go.tag = source.tag;
			go.layer = source.layer;
			go.activeSelf = source.activeSelf;
			go.transform.localPosition = source.transform.localPosition;
			go.transform.localRotation = source.transform.localRotation;
			go.transform.localScale = source.transform.localScale;
			go.transform.Attach(parent);
			copies[source] = go;
			copies[source.transform] = go.transform;
			foreach (Component c in source.components.Where(c => !(c is Transform))) {
				// Every field is copied, private or not, whereas Unity's Instantiate copies only
				// serialized fields.
				Component copy = (Component)c.MemberwiseClone();
				copy.gameObject = go;
				copy.awoken = copy.started = copy.destroyed = false;
				go.components.Add(copy);
				copies[c] = copy;
			}
			foreach (Transform child in source.transform) {
				Copy(child.gameObject, go.transform, copies);
			}
			return go;
		}
	}

	public sealed class GameObject : Object {

		internal List<Component> components = new List<Component>();
		internal bool live, kept;
		public Transform transform;
		public string tag = "Untagged";
		public int layer;

		public bool activeSelf { get; internal set; }

		// Made with new it is not live: a prefab, or a scene object until the scene loads.
		public GameObject(string name, params Type[] components) {
			this.name = name;
			activeSelf = true;
			Type shape = components.FirstOrDefault(c => typeof(Transform).IsAssignableFrom(c)) ?? typeof(Transform);
			transform = (Transform)AddComponent(shape);
			foreach (Type c in components.Where(c => c != shape)) {
				AddComponent(c);
			}
		}

		public bool activeInHierarchy {
			get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public Component AddComponent(Type componentType) {
			Component c = (Component)Activator.CreateInstance(componentType);
			c.gameObject = this;
			components.Add(c);
			return c;
		}

		public T GetComponent<T>() {
			return components.OfType<T>().FirstOrDefault();
		}

		public T[] GetComponents<T>() {
			return components.OfType<T>().ToArray();
		}

		/// <summary>
		/// Deactivating only clears the flag here, whereas Unity also sends OnDisable to the
		/// object's behaviours.
		/// </summary>
		public void SetActive(bool value) {
			activeSelf = value;
			if (value && live) {
				Engine.Awaken(this);
			}
		}

		public void SendMessage(string methodName) {
			foreach (Component c in components.ToArray()) {
				Engine.Send(c, methodName);
			}
		}

		/// <summary>
		/// This matches the whole name only, whereas Unity's Find also takes a path with slashes.
		/// </summary>
		public static GameObject Find(string name) {
			return Engine.objects.FirstOrDefault(g => g.activeInHierarchy && g.name == name);
		}

		/// <summary>
		/// An undefined tag gives an empty array here, whereas Unity throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) {
			return Engine.objects.Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
		}
	}

	public class Component : Object {

		internal bool awoken, started;

		public GameObject gameObject { get; internal set; }

		public Transform transform {
			get { return gameObject.transform; }
		}

		public override string name {
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}

		public string tag {
			get { return gameObject.tag; }
		}

		public T GetComponent<T>() {
			return gameObject.GetComponent<T>();
		}
	}

	public class Transform : Component, IEnumerable {

		private Transform parentTransform;
		private List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent {
			get { return parentTransform; }
		}

		public Transform root {
			get { return parent == null ? this : parent.root; }
		}

		public Vector3 position {
			// Parent scale is left out of position here, whereas Unity's world position includes
			// it.
			get { return parent == null ? localPosition : parent.position + parent.rotation * localPosition; }
			set { localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position); }
		}

		public Quaternion rotation {
			get { return parent == null ? localRotation : parent.rotation * localRotation; }
			set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
		}

		public Vector3 forward {
			get { return rotation * Vector3.forward; }
		}

		public void SetParent(Transform p) {
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Attach(p);
			position = worldPosition;
			rotation = worldRotation;
		}

		internal void Attach(Transform p) {
			if (parentTransform != null) {
				parentTransform.children.Remove(this);
			}
			parentTransform = p;
			if (p != null) {
				p.children.Add(this);
			}
		}

		public Transform FindChild(string name) {
			return children.FirstOrDefault(c => c.name == name);
		}

		public IEnumerator GetEnumerator() {
			return children.ToList().GetEnumerator();
		}
	}

	public class RectTransform : Transform {
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {

		public void StartCoroutine(IEnumerator routine) {
			Engine.StartRoutine(this, routine);
		}

		public void Invoke(string methodName, float time) {
			StartCoroutine(Later(methodName, time));
		}

		private IEnumerator Later(string methodName, float time) {
			yield return new WaitForSeconds(time);
			Engine.Send(this, methodName);
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute {
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class RequireComponent : Attribute {
		/// <summary>
		/// The type is ignored here, whereas Unity adds the required component when this class is
		/// added.
		/// </summary>
		public RequireComponent(Type type) {
		}
	}
}
