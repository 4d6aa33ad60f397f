/*
 * Extends NetworkManager to run the multiplayer front end. After each scene load it builds either
 * the server-browser menu or the in-game overlay and fades in. Menu buttons host, join or refresh
 * through MatchDiscovery, and each scene-changing action fades out first, then waits the fade time
 * in a coroutine before starting the host, the client or the scene load. Every fixed step it
 * advances the fade, toggles pause on P and, while Tab is held, rebuilds the scoreboard from
 * GameManager's registry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MatchManager : NetworkManager {

	/// <summary>
	/// Host and join both set this port, so the two ends match.
	/// </summary>
	private const int port = 6666;
	[SerializeField]
	private GameObject multiUI;
	private GameObject multiUIInstance;
	private InputField serverNameInput;
	private Checklist serverChecklist;
	private Button optionsButton;
	private GameObject optionsMenu;
	private InputField playerNameInput;
	private Dropdown mapDropDown;
	private Button backButton;
	private Text mapText;
	private Image mapImage;
	[SerializeField]
	private GameObject playerUI;
	private GameObject playerUIInstance;
	private GameObject pauseMenu;
	private bool pauseKeyToggle = false;
	private bool pauseKeyPressed = false;
	private GameObject playerListMenu;
	private Text playerNameText;
	private Text playerKillsText;
	private Text playerDeathsText;
	private MatchDiscovery md;
	[SerializeField]
	private GameObject fade;
	private FadeManager fm;
	[SerializeField]
	private Sprite[] mapSprites;
	private string rawPlayerName;

	/// <summary>
	/// Each load gets a new FadeManager. Index 0 destroys this manager, 1 builds the menu, and 2 or
	/// 3 build the in-game UI; any other index builds no UI.
	/// </summary>
	private void OnLevelWasLoaded(int level) {
		fm = new FadeManager(fade);
		switch(level) {
			case 0:
				Destroy(gameObject);
				break;
			case 1:
				SetupMenuUI();
				break;
			case 2:
			case 3:
				SetupPlayerUI();
				break;
		}
	}

	private void Start() {
		md = GetComponent<MatchDiscovery>();
	}

	private void FixedUpdate() {
		// Relies on OnLevelWasLoaded having created fm before the first fixed step.
		fm.FadeUpdate();
		CheckForPause();
		RefreshPlayerList();
	}

	private void SetupMenuUI() {
		multiUIInstance = Instantiate(multiUI);
		multiUIInstance.name = multiUI.name;
		if(multiUIInstance) {
			Cursor.visible = true;
			Cursor.lockState = CursorLockMode.None;
			// Clears the pause flag so a pause from the previous match does not carry into the
			// menu, since IsPaused reads this flag.
			pauseKeyToggle = false;

			Button quitButton = Utils.GetUI<Button>(multiUIInstance, "QuitButton");
			quitButton.onClick.AddListener(MenuUIQuit);

			Button hostButton = Utils.GetUI<Button>(multiUIInstance, "HostButton");
			Button joinButton = Utils.GetUI<Button>(multiUIInstance, "JoinButton");
			Button refreshButton = Utils.GetUI<Button>(multiUIInstance, "RefreshButton");
			hostButton.onClick.AddListener(HostServer);
			joinButton.onClick.AddListener(JoinServer);
			refreshButton.onClick.AddListener(FindServer);

			serverChecklist = Utils.GetUI<Checklist>(multiUIInstance, "ServerChecklist");
			serverNameInput = Utils.GetUI<InputField>(multiUIInstance, "ServerNameInput");

			optionsButton = Utils.GetUI<Button>(multiUIInstance, "OptionsButton");
			optionsMenu = multiUIInstance.transform.FindChild("OptionsMenu").gameObject;
			optionsMenu.SetActive(false);

			playerNameInput = Utils.GetUI<InputField>(optionsMenu, "PlayerNameInput");
			mapDropDown = Utils.GetUI<Dropdown>(optionsMenu, "MapDropDown");
			backButton = Utils.GetUI<Button>(optionsMenu, "BackButton");

			optionsButton.onClick.AddListener(EnableOptionsMenu);
			backButton.onClick.AddListener(DisableOptionsMenu);

			mapText = Utils.GetUI<Text>(multiUIInstance, "MapText");
			mapImage = Utils.GetUI<Image>(multiUIInstance, "MapImage");

			fm.FadeInSetup();
		}
	}

	private void SetupPlayerUI() {
		playerUIInstance = Instantiate(playerUI);
		playerUIInstance.name = playerUI.name;
		if(playerUIInstance) {
			Cursor.visible = false;
			Cursor.lockState = CursorLockMode.Locked;

			pauseMenu = playerUIInstance.transform.FindChild("PauseMenu").gameObject;
			pauseMenu.SetActive(false);

			Button leaveButton = Utils.GetUI<Button>(pauseMenu, "LeaveButton");
			leaveButton.onClick.AddListener(LeaveServer);

			playerListMenu = playerUIInstance.transform.FindChild("PlayerListMenu").gameObject;
			playerListMenu.SetActive(false);

			playerNameText = Utils.GetUI<Text>(playerListMenu, "NameText");
			playerKillsText = Utils.GetUI<Text>(playerListMenu, "KillsText");
			playerDeathsText = Utils.GetUI<Text>(playerListMenu, "DeathsText");

			fm.FadeInSetup();
		}
	}

	private void RefreshPlayerList() {
		if(playerListMenu) {
			// The scoreboard shows only while Tab is held and is rebuilt from scratch every fixed
			// step.
			playerListMenu.SetActive(Input.GetKey(KeyCode.Tab));
			if(Input.GetKey(KeyCode.Tab)) {
				playerNameText.text = string.Empty;
				playerKillsText.text = string.Empty;
				playerDeathsText.text = string.Empty;
				// The three columns stay aligned because each player adds exactly one line to
				// every column.
				foreach(KeyValuePair<string, PlayerManager> data in GameManager.players) {
					playerNameText.text += data.Value.playerName + "\n";
					playerKillsText.text += data.Value.playerKills + "\n";
					playerDeathsText.text += data.Value.playerDeaths + "\n";
				}
			}
		}
	}

	public void FindServer() {
		md.StartCoroutine(md.StartListening());
	}

	/// <summary>
	/// MatchDiscovery calls this whenever its list changes; every row is rebuilt, and row x matches
	/// the xth key in the dictionary's key order.
	/// </summary>
	public void RefreshServerList() {
		serverChecklist.DestroyOld();
		serverChecklist.Setup(md.ServerCount());

		int x = 0;
		foreach(string key in md.ServerKeys()) {
			serverChecklist.SetNames(x, md.GetName(key), md.GetMap(key));
			x++;
		}
	}

	private void UpdateMapSettings() {
		mapText.text = mapDropDown.captionText.text;

		// Any caption other than "Forest" falls into the default branch and uses the first sprite,
		// the same as "Nuketown".
		switch(mapDropDown.captionText.text) {
			case "Nuketown":
			default:
				mapImage.sprite = mapSprites[0];
			break;
			case "Forest":
				mapImage.sprite = mapSprites[1];
			break;
		}
	}

	public void EnableOptionsMenu() {
		optionsMenu.SetActive(true);
	}

	public void DisableOptionsMenu() {
		// The map choice is applied when the options menu closes; HostServer later reads the map
		// back from mapText.
		UpdateMapSettings();
		optionsMenu.SetActive(false);
	}

	public bool IsPaused() {
		return pauseKeyToggle;
	}

	private void CheckForPause() {
		if(pauseMenu) {
			// Flips the toggle once per press: pauseKeyPressed blocks repeats while P is held and
			// clears when P is released.
			if(Input.GetKey(KeyCode.P) && !pauseKeyPressed) {
				pauseKeyToggle = !pauseKeyToggle;
				TogglePauseMenu(pauseKeyToggle);
				pauseKeyPressed = true;
			}

			if(!Input.GetKey(KeyCode.P)) {
				pauseKeyPressed = false;
			}
		}
	}

	private void TogglePauseMenu(bool enabled) {
		pauseMenu.SetActive(enabled);
		Cursor.visible = enabled;
		// Pausing frees and shows the cursor, and unpausing locks and hides it again.
		Cursor.lockState = enabled ? CursorLockMode.None : CursorLockMode.Locked;
	}

	public string GetDisplayName() {
		return rawPlayerName;
	}

	private void SetDisplayName() {
		rawPlayerName = playerNameInput.text;
	}

	public void HostServer() {
		string mapName = mapText.text;
		// An empty name becomes "Server_" plus a number from 1 to 999, since the integer
		// Random.Range excludes its maximum.
		string serverName = serverNameInput.text == string.Empty ? "Server_" + Random.Range(1, 1000) : serverNameInput.text;

		// MatchDiscovery splits this payload on '/', so a '/' typed in the server name shifts the
		// map field.
		md.SetData(serverName + '/' + mapName);
		NetworkManager.singleton.networkPort = port;
		fm.FadeOutSetup();
		StartCoroutine(HostSetup());
	}

	public void JoinServer() {
		// The server name from the first checked row is mapped back to an address, so two servers
		// with the same name resolve to whichever one is found first.
		string[] data = serverChecklist.GetItemData();
		string ip = md.GetIPFromName(data[0]);
		if(ip != null) {
			NetworkManager.singleton.networkAddress = ip;
		}else{
			// With no matching name, it returns before any fade or connection starts.
			return;
		}

		// The row's map column doubles as the scene name the client loads.
		NetworkManager.singleton.onlineScene = data[1];
		NetworkManager.singleton.networkPort = port;
		fm.FadeOutSetup();
		StartCoroutine(JoinSetup());
	}

	public void LeaveServer() {
		fm.FadeOutSetup();
		StartCoroutine(LeaveSetup());
	}

	public void MenuUIQuit() {
		fm.FadeOutSetup();
		StartCoroutine(MenuUIQuitSetup());
	}

	private IEnumerator HostSetup() {
		// Waits the fade time so the screen is dark before the host starts and the scene changes.
		yield return new WaitForSeconds(fm.GetFadeTime());
		// The display name is captured from the options field at the moment of hosting or joining,
		// and GetDisplayName returns it afterwards.
		SetDisplayName();
		NetworkManager.singleton.onlineScene = mapText.text;
		NetworkManager.singleton.StartHost();
		// Broadcasting starts after the host is up, using the data set in HostServer.
		md.StartBroadcast();
	}

	private IEnumerator JoinSetup() {
		yield return new WaitForSeconds(fm.GetFadeTime());
		SetDisplayName();
		NetworkManager.singleton.StartClient();
		// Ends the discovery listening started by FindServer once the client starts connecting.
		md.StopBroadcast();
	}

	private IEnumerator LeaveSetup() {
		yield return new WaitForSeconds(fm.GetFadeTime());
		NetworkManager.singleton.StopHost();
		// StopListening also clears the server list and restarts the transport layer.
		md.StopListening();
	}

	private IEnumerator MenuUIQuitSetup() {
		yield return new WaitForSeconds(fm.GetFadeTime());
		Application.LoadLevel("Menu");
	}

	/// <summary>
	/// Removes the fade clone and the menu UI this manager made; it needs fm, which exists once a
	/// level has loaded.
	/// </summary>
	private void OnDestroy() {
		GameObject current = fm.GetFadeInstance();
		if(current) {
			Destroy(current);
		}

		if(multiUIInstance) {
			Destroy(multiUIInstance);
		}
	}
}
