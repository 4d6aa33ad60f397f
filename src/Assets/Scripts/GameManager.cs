/*
 * Keeps a static registry that maps "Player " plus a network id to each PlayerManager. It renames
 * each player object to that key, so object names can be used to look players up.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameManager : MonoBehaviour {

	public static GameManager instance;
	private const string PLAYER_ID_PREFIX = "Player ";
	public static Dictionary<string, PlayerManager> players = new Dictionary<string, PlayerManager>();

	private void Awake() {
		if(instance) {
			Debug.LogError(">1 GameManager in Scene");
			return;
		}
		instance = this;
	}

	public static void RegisterPlayer(string _netID, PlayerManager player) {
		string _playerID = PLAYER_ID_PREFIX + _netID;
		// Add throws if the id is already registered, and GetPlayer likewise throws for an unknown
		// key.
		players.Add(_playerID, player);
		player.transform.name = _playerID;
	}

	public static void UnRegisterPlayer(string playerID) {
		players.Remove(playerID);
	}

	public static PlayerManager GetPlayer(string playerID) {
		return players[playerID];
	}
}
