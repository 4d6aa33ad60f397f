/*
 * Handles weapon input: firing and aim-down-sights set Animator flags, and aiming halves look
 * sensitivity and changes crosshair visibility. An animation event calls Fire, which casts a ray
 * through every collider on the mask, sorts the hits by distance and sends a damage command for
 * the nearest other player hit.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class PlayerAction : NetworkBehaviour {

	[SerializeField]
	private GameObject RayCastSpawn;
	[SerializeField]
	private LayerMask mask;
	private PlayerManager manager;
	private PlayerMovement movement;
	private MatchManager mm;
	[SerializeField]
	private Animator anim;
	private AnimatorStateInfo baseAnim;
	private const int shotDamage = 30;

	private void Start() {
		mm = GameObject.Find("MatchManager").GetComponent<MatchManager>();
		manager = GetComponent<PlayerManager>();
		movement = GetComponent<PlayerMovement>();
	}

	private void Update() {
		// All input is ignored while MatchManager reports that the pause menu is open.
		if(!mm.IsPaused()) {
			baseAnim = anim.GetCurrentAnimatorStateInfo(0);

			if(Input.GetMouseButton(0)) {
				anim.SetBool("playerFire", true);
			}else{
				anim.SetBool("playerFire", false);
			}

			AdsEnableCrosshair("UMPAdsIdle");
			if(Input.GetMouseButton(1)) {
				AdsAnimation(true, "UMPAdsIn", "UMPAdsOut");
				// While aiming, the crosshair shows only when playerMoveSpeed is 2.
				manager.EnableCrosshair(anim.GetInteger("playerMoveSpeed") == 2 ? true : false);
				movement.ApplyMultiplierSensitivity(0.5f);
			}else{
				AdsAnimation(false, "UMPAdsIn", "UMPAdsOut");
				manager.EnableCrosshair(true);
				movement.ResetSensitivity();
			}
		}
	}

	private void AdsAnimation(bool isAds, string adsIn, string adsOut) {
		if(baseAnim.IsName(isAds ? adsOut : adsIn)) {
			// Reversing direction mid-transition starts the opposite clip at the mirrored point,
			// so 0.3 through AdsIn becomes 0.7 through AdsOut and the pose does not jump.
			anim.Play(isAds ? adsIn : adsOut, 0, 1f - baseAnim.normalizedTime);
		}
		anim.SetBool("playerAds", isAds);
	}

	private void AdsEnableCrosshair(string adsIdle) {
		manager.EnableCrosshair(!baseAnim.IsName(adsIdle));
	}

	private int[] TargetToDistance(RaycastHit[] list) {
		int[] distList = new int[list.Length];
		for(int x = 0; x < list.Length; x++) {
			distList[x] = Mathf.RoundToInt(Vector3.Distance(RayCastSpawn.transform.position, list[x].point));
		}
		return distList;
	}

	private RaycastHit[] SortByDistance(RaycastHit[] targets) {
		int[] list = TargetToDistance(targets);

		// Counting sort on distances rounded to whole units: hits at 3.4, 7.6 and 3.2 round to 3,
		// 8 and 3, giving a count array of size 9. Hits with equal rounded distance end up in
		// reverse of their original order.
		int[] count = new int[Mathf.Max(list) + 1];
		RaycastHit[] sorted = new RaycastHit[list.Length];

		for(int x = 0; x < list.Length; x++) {
			count[list[x]]++;
		}

		for(int i = 1; i < count.Length; i++) {
			count[i] += count[i - 1];
		}

		for(int i = 0; i < list.Length; i++) {
			sorted[count[list[i]] - 1] = targets[i];
			count[list[i]]--;
		}

		return sorted;
	}

	[Client]
	public void Fire() {
		RaycastHit[] hitList = Physics.RaycastAll(RayCastSpawn.transform.position, RayCastSpawn.transform.forward, Mathf.Infinity, mask);
		hitList = SortByDistance(hitList);
		for(int x = 0; x < hitList.Length; x++) {
			Transform hitRoot = hitList[x].collider.transform.root;
			// The first sorted hit whose root is tagged Player and named differently from this
			// player is used; other hits in front of it are passed over.
			if(hitRoot.tag == "Player" && hitRoot.name != transform.name) {
				manager.ShowHitmarker();
				// Players are identified by root names, which GameManager set to its registry
				// keys.
				CmdPlayerTakeDamage(transform.root.name, hitRoot.name, shotDamage);
				break;
			}
		}
	}

	/// <summary>
	/// Only the target's name comes from the client, and it is looked up in the server's registry,
	/// which throws for an unknown name.
	/// </summary>
	[Command]
	private void CmdPlayerTakeDamage(string playerShooting, string playerDamaged, int damage) {
		// The shooter is the player whose command this is, and the damage the weapon's: neither is taken from the client.
		GameManager.GetPlayer(playerDamaged).RpcTakeDamage(transform.root.name, shotDamage);
	}
}
