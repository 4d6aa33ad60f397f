// A plain stand-in for Unity's UNet high-level API (UnityEngine.Networking), not Unity's code.
// There is no game server: commands and RPCs are plain calls in this process. Discovery is real
// UDP between copies of the game on this machine.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace UnityEngine.Networking {

	[AttributeUsage(AttributeTargets.Field)]
	public class SyncVar : Attribute {
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class Command : Attribute {
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class ClientRpc : Attribute {
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class Client : Attribute {
	}

	public class NetworkIdentity : MonoBehaviour {
		public uint netId;
		public bool isLocalPlayer;
	}

	public class NetworkBehaviour : MonoBehaviour {

		public bool isLocalPlayer {
			get { return GetComponent<NetworkIdentity>().isLocalPlayer; }
		}

		public virtual void OnStartClient() {
		}
	}

	public class NetworkManager : MonoBehaviour {

		public static NetworkManager singleton;
		public string networkAddress = "localhost";
		public int networkPort = 7777;
		public string onlineScene = string.Empty;
		public string offlineScene = string.Empty;
		public GameObject playerPrefab;
		// "off", "host" or "client": what example/ prints.
		public string mode = "off";
		private List<GameObject> players = new List<GameObject>();
		private uint lastNetId;

		private void Awake() {
			if (singleton && singleton != this) {
				Destroy(gameObject);
				return;
			}
			singleton = this;
			DontDestroyOnLoad(gameObject);
		}

		/// <summary>
		/// This returns nothing, whereas Unity's StartHost returns a NetworkClient.
		/// </summary>
		public void StartHost() {
			Begin("host");
		}

		public void StartClient() {
			Begin("client");
		}

		private void Begin(string how) {
			mode = how;
			lastNetId = 0;
			Application.LoadLevel(onlineScene);
			SpawnPlayer(playerPrefab.transform.position, true);
		}

		// A copy of playerPrefab with the next netId; example/ also spawns other clients' players here.
		public GameObject SpawnPlayer(Vector3 position, bool local) {
			GameObject player = Instantiate(playerPrefab, position, Quaternion.identity);
			NetworkIdentity identity = player.GetComponent<NetworkIdentity>();
			identity.netId = ++lastNetId;
			identity.isLocalPlayer = local;
			players.Add(player);
			foreach (NetworkBehaviour b in player.GetComponents<NetworkBehaviour>()) {
				b.OnStartClient();
			}
			return player;
		}

		public void StopHost() {
			foreach (GameObject player in players) {
				Destroy(player);
			}
			players.Clear();
			mode = "off";
			if (offlineScene != string.Empty) {
				Application.LoadLevel(offlineScene);
			}
		}
	}

	public class NetworkDiscovery : MonoBehaviour {

		// This copy's own address, a loopback one, so that several copies on one machine act as several machines.
		public static string localAddress = "127.0.0.1";
		internal static List<NetworkDiscovery> open = new List<NetworkDiscovery>();
		public int broadcastPort = 47777;
		public int broadcastInterval = 1000;
		public string broadcastData = "HELLO";
		public bool isServer, isClient;
		private UdpClient socket;
		private float nextSend;

		/// <summary>
		/// This always succeeds without setting anything up, whereas Unity's Initialize can return
		/// false.
		/// </summary>
		public bool Initialize() {
			return true;
		}

		public bool StartAsServer() {
			socket = new UdpClient(new IPEndPoint(IPAddress.Parse(localAddress), 0));
			isServer = true;
			nextSend = Time.time;
			open.Add(this);
			return true;
		}

		public bool StartAsClient() {
			socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, broadcastPort));
			isClient = true;
			open.Add(this);
			return true;
		}

		public void StopBroadcast() {
			if (socket != null) {
				socket.Close();
			}
			socket = null;
			isServer = isClient = false;
			open.Remove(this);
		}

		public virtual void OnReceivedBroadcast(string fromAddress, string data) {
		}

		private void Update() {
			if (isServer && Time.time >= nextSend) {
				byte[] data = Encoding.UTF8.GetBytes(broadcastData);
				// This sends to the loopback address, whereas Unity broadcasts to the network.
				socket.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, broadcastPort));
				nextSend = Time.time + broadcastInterval / 1000f;
			}
			while (isClient && socket.Available > 0) {
				IPEndPoint from = null;
				byte[] data = socket.Receive(ref from);
				// The prefix imitates the IPv6-mapped form of address that Unity passes as
				// fromAddress.
				OnReceivedBroadcast("::ffff:" + from.Address, Encoding.UTF8.GetString(data));
			}
		}

		private void OnDestroy() {
			StopBroadcast();
		}
	}

	public static class NetworkTransport {

		/// <summary>
		/// The body is empty here, whereas Unity sets up its transport layer.
		/// </summary>
		public static void Init() {
		}

		// Closes every discovery socket.
		public static void Shutdown() {
			foreach (NetworkDiscovery d in NetworkDiscovery.open.ToArray()) {
				d.StopBroadcast();
			}
		}
	}
}
