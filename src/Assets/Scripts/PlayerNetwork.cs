/*
 * Sets up each player object for local or remote use, and keeps a shared registry of players in
 * GameManager. On start, the listed behaviours and objects in disableAttributes and
 * disableGameobjects are enabled only on the local player's copy, and those in enableGameobjects
 * only on remote copies. When the client starts, the player is registered under its network id.
 * When the object is disabled, it is unregistered by its transform name.
 */
using UnityEngine;
using UnityEngine.Networking;

public class PlayerNetwork : NetworkBehaviour {

    [SerializeField]
    private Behaviour[] disableAttributes;
    [SerializeField]
    private GameObject[] disableGameobjects;
    [SerializeField]
    private GameObject[] enableGameobjects;

    void Start () {
        SetupRemotePlayerAttributes();
    }

	void Update () {
		
	}

    private void SetupRemotePlayerAttributes()
    {
        for (int i = 0; i < disableAttributes.Length; i++)
        {
            disableAttributes[i].enabled = isLocalPlayer;
        }
        for (int i = 0; i < disableGameobjects.Length; i++)
        {
            disableGameobjects[i].SetActive(isLocalPlayer);
        }
        for (int i = 0; i < enableGameobjects.Length; i++)
        {
            enableGameobjects[i].SetActive(!isLocalPlayer);
        }
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        // The registry key is the netId as a string.
        string netID = GetComponent<NetworkIdentity>().netId.ToString();
        PlayerManager player = GetComponent<PlayerManager>();
        GameManager.RegisterPlayer(netID, player);
    }

    void OnDisable()
    {
        GameManager.UnRegisterPlayer(transform.name);
    }
}
