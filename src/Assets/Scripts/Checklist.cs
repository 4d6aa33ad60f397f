/*
 * Builds a vertical list of toggles cloned from a hidden template, each row holding two text
 * columns, and reads back the first checked row. Callers run DestroyOld, then Setup, then SetNames
 * for each index, because SetNames indexes the array that Setup creates.
 */
using UnityEngine;
using UnityEngine.UI;

public class Checklist : MonoBehaviour {

	[SerializeField]
	private Toggle template;
	private Toggle[] items;
	private float heightDiff = 24f;

	private void Start() {
		items = new Toggle[0];
		template.gameObject.SetActive(false);
	}

	public void DestroyOld() {
		for(int x = 0; x < items.Length; x++) {
			if(items[x]) {
				Destroy(items[x].gameObject);
			}
		}
	}

	public void Setup(int count) {
		items = new Toggle[count];

		for(int x = 0; x < items.Length; x++) {
			items[x] = Instantiate(template);
			items[x].transform.SetParent(transform);
			items[x].transform.localScale = Vector3.one;
			items[x].name = "item_" + x;
			items[x].isOn = false;
			// Rows stack downward 24 units apart, so row 2 sits at y = -48.
			items[x].GetComponent<RectTransform>().localPosition = new Vector3(0f, x * -heightDiff, 0f);
			items[x].gameObject.SetActive(true);
		}
	}

	public void SetNames(int id, string col_1, string col_2) {
		items[id].transform.FindChild("Col_1").GetComponent<Text>().text = col_1;
		items[id].transform.FindChild("Col_2").GetComponent<Text>().text = col_2;
	}

	public string[] GetItemData() {
		string[] pair = new string[2] {string.Empty, string.Empty};
		for(int x = 0; x < items.Length; x++) {
			// Only the first checked row is returned; with none checked, the pair keeps its
			// initial values.
			if(items[x].isOn) {
				pair[0] = items[x].transform.FindChild("Col_1").GetComponent<Text>().text;
				pair[1] = items[x].transform.FindChild("Col_2").GetComponent<Text>().text;
				return pair;
			}
		}
		return pair;
	}
}
