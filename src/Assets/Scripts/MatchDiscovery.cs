/*
 * Finds LAN matches through Unity's NetworkDiscovery: hosts broadcast "name/map", and listeners
 * keep a list keyed by sender address. Each received broadcast pushes that entry's expiry one
 * second ahead, and a looping coroutine removes entries past expiry. Whenever an entry is added or
 * removed, the MatchManager on the same object is told to redraw its server list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class MatchDiscovery : NetworkDiscovery {

	private const float timeOut = 1f;

	private MatchManager mm;

	private Dictionary<string, ServerData> serverList = new Dictionary<string, ServerData>();

	private void Awake() {
		mm = GetComponent<MatchManager>();
	}

	public IEnumerator StartListening() {
		if(isClient) {
			StopBroadcast();
			yield return new WaitForSeconds(0.1f);
		}
		Initialize();
		StartAsClient();
		// Each call starts another CheckExpired loop alongside any that are already running.
		StartCoroutine(CheckExpired());
	}

	public void StopListening() {
		serverList.Clear();

		if(isServer) {
			StopBroadcast();
		}

		// Shuts down and reinitialises the transport layer after stopping discovery.
		NetworkTransport.Shutdown();
		NetworkTransport.Init();
	}

	public void StartBroadcast() {
		if(isClient) {
			StopBroadcast();
		}
		Initialize();
		StartAsServer();
	}

	public int ServerCount() {
		return serverList.Count;
	}

	public string GetName(string key) {
		return serverList[key].GetName();
	}

	public string GetMap(string key) {
		return serverList[key].GetMap();
	}

	public List<string> ServerKeys() {
		return serverList.Keys.ToList();
	}

	public void SetData(string data) {
		this.broadcastData = data;
	}

	public string GetIPFromName(string name) {
		List<string> keyList = serverList.Keys.ToList();
		foreach(string ip in keyList) {
			if(serverList[ip].GetName() == name) {
				return ip;
			}
		}
		return null;
	}

	private IEnumerator CheckExpired() {
		while(true) {
			bool modified = false;
			List<string> keyList = serverList.Keys.ToList();
			foreach(string key in keyList) {
				// An entry expires once a full timeOut passes without a fresh broadcast: if last
				// heard at t=5, it is removed at the first check at or after t=6.
				if(serverList[key].GetTime() <= Time.time) {
					serverList.Remove(key);
					modified = true;
				}
			}

			if(modified) {
				mm.RefreshServerList();
			}

			yield return new WaitForSeconds(timeOut);
		}
	}

	public override void OnReceivedBroadcast(string fromAddress, string data) {
		base.OnReceivedBroadcast(fromAddress, data);

		// Drops the first seven characters of the sender address; the rest becomes the key and
		// later the join address.
		string ip = fromAddress.Substring(7);
		string[] serverInfo = data.Split('/');
		if(!serverList.ContainsKey(ip)) {
			// Expects data in the form name/map, as HostServer sets through SetData.
			serverList.Add(ip, new ServerData(serverInfo[0], serverInfo[1], Time.time + timeOut));
			mm.RefreshServerList();
			return;
		}
		serverList[ip].SetTime(Time.time + timeOut);
	}
}
