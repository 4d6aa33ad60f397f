using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// The engine's state is static: the tests run one after another, each from a freshly loaded Menu.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The jobs of shared/DESIGN.md, driven through the example's commands, then the rules they rest on.
public class JobTests {

	private const string HitPlayer1 = "peer \"Player 2\" CmdPlayerTakeDamage \"Player 2\" \"Player 1\" 30";
	// A shot from Player 2's game that names another shooter and more damage than the weapon's.
	private const string ForgedHitPlayer1 = "peer \"Player 2\" CmdPlayerTakeDamage \"Player 1\" \"Player 1\" 100";

	public JobTests() {
		Game.paced = false;
		Game.Start();
	}

	private static string Run(params string[] lines) {
		return string.Concat(lines.Select(Game.Do));
	}

	private static void Lobby() {
		Run("wait 0.5", "click MultiplayerButton", "wait 1");
	}

	private static void Host(string player, string map, string server) {
		Lobby();
		Run("click OptionsButton", "type PlayerNameInput \"" + player + "\"", "pick MapDropDown " + map, "click BackButton");
		Run("type ServerNameInput \"" + server + "\"", "click HostButton", "wait 1");
	}

	private static float[] Pos(string screen) {
		Match pos = Regex.Match(screen, @"Player 1 pos=\((\S+), (\S+), (\S+)\) facing=\((\S+), \S+, \S+\)");
		return Enumerable.Range(1, 4).Select(i => float.Parse(pos.Groups[i].Value, CultureInfo.InvariantCulture)).ToArray();
	}

	// The scoreboard's rows, "name kills deaths", in the order it lists them.
	private static string[] Board(string screen) {
		string[][] columns = new[] { "NameText", "KillsText", "DeathsText" }.Select(c => Regex.Match(screen, c + " \"(.*)\"").Groups[1].Value.Split("\\n")).ToArray();
		return columns[0].SkipLast(1).Select((name, i) => name + " " + columns[1][i] + " " + columns[2][i]).ToArray();
	}

	// Another copy of the game, at its own loopback address, hosting for some seconds.
	private static Process HostElsewhere(string address, string server, int seconds) {
		ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + typeof(Game).Assembly.Location + "\" --address " + address);
		start.RedirectStandardInput = true;
		Process copy = Process.Start(start);
		copy.StandardInput.Write("wait 0.5\nclick MultiplayerButton\nwait 1\ntype ServerNameInput " + server + "\nclick HostButton\nwait " + seconds + "\n");
		copy.StandardInput.Close();
		return copy;
	}

	private static string Refresh(string lastRow) {
		Run("click RefreshButton");
		for (int i = 0; i < 20 && !Run("show").Contains(lastRow); i++) {
			Run("wait 0.5");
		}
		return Run("wait 1", "show");
	}

	[Fact]
	public void MainMenuFadesInOpensTheLobbyAndQuits() {
		Assert.Contains("Screen alpha=0.67", Run("wait 0.1", "show"));
		Assert.DoesNotContain("Fade", Run("wait 0.5", "show"));
		Assert.Contains("Screen alpha=0.33", Run("click MultiplayerButton", "wait 0.1", "show"));
		string lobby = Run("wait 0.5", "show");
		Assert.StartsWith("scene=Multi cursor=visible lock=None", lobby);
		Assert.Contains("\nMultiUI\n", lobby);
		Game.Start();
		Run("click QuitButton");
		Assert.True(Application.hasQuit);
	}

	[Fact]
	public void LobbyOptionsSetTheNameAndMap() {
		Lobby();
		Assert.Contains("OptionsMenu", Run("click OptionsButton", "show"));
		string lobby = Run("type PlayerNameInput Ann", "pick MapDropDown Forest", "click BackButton", "show");
		Assert.DoesNotContain("OptionsMenu", lobby);
		Assert.Contains("MapText \"Forest\"\n  MapImage sprite=Forest\n", lobby);
		Assert.Contains("MapImage sprite=Nuketown", Run("click OptionsButton", "pick MapDropDown Nuketown", "click BackButton", "show"));
	}

	[Fact]
	public void HostLoadsTheMapWithThePlayerAndBroadcasts() {
		using (UdpClient listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 47777))) {
			listener.Client.ReceiveTimeout = 2000;
			Host("Ann", "Forest", "Alpha");
			string match = Run("hold Tab", "wait 0.1", "show");
			Assert.StartsWith("scene=Forest cursor=hidden lock=Locked net=host localhost:6666 discovery=server", match);
			Assert.Contains("\nPlayer 1 pos=", match);
			Assert.Contains("PlayerNameText \"Ann\"", match);
			IPEndPoint from = null;
			Assert.Equal("Alpha/Forest", Encoding.UTF8.GetString(listener.Receive(ref from)));
		}
	}

	[Fact]
	public void EmptyServerAndPlayerNamesGetDefaults() {
		using (UdpClient listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 47777))) {
			listener.Client.ReceiveTimeout = 2000;
			Host(string.Empty, "Nuketown", string.Empty);
			Assert.Contains("NameText \"Player 1\\n\"", Run("hold Tab", "wait 0.1", "show"));
			IPEndPoint from = null;
			Assert.Matches("^Server_[1-9][0-9]{0,2}/Nuketown$", Encoding.UTF8.GetString(listener.Receive(ref from)));
		}
	}

	[Fact]
	public void RefreshListsEveryServerUntilItFallsSilent() {
		Game.paced = true;
		using (Process alpha = HostElsewhere("127.0.0.2", "Alpha", 4))
		using (Process bravo = HostElsewhere("127.0.0.3", "Bravo", 4)) {
			Lobby();
			string listed = Refresh("item_1");
			Assert.Contains("item_1", listed);
			Assert.Matches("item_0 off\n +Col_1 \"(Alpha|Bravo)\"\n +Col_2 \"Nuketown\"", listed);
			Assert.Contains("Col_1 \"Alpha\"", listed);
			Assert.Contains("Col_1 \"Bravo\"", listed);
			alpha.WaitForExit();
			bravo.WaitForExit();
			Assert.DoesNotContain("item_0", Run("wait 2.5", "show"));
		}
	}

	[Fact]
	public void JoinStartsAClientAtTheTickedServer() {
		Game.paced = true;
		using (Process alpha = HostElsewhere("127.0.0.2", "Alpha", 8)) {
			Lobby();
			Refresh("item_0");
			Assert.StartsWith("scene=Multi", Run("click JoinButton", "wait 0.5", "show"));
			string joined = Run("tick item_0", "click JoinButton", "wait 0.5", "show");
			Assert.StartsWith("scene=Nuketown cursor=hidden lock=Locked net=client 127.0.0.2:6666 discovery=off", joined);
			Assert.Contains("\nPlayer 1 pos=", joined);
			alpha.Kill();
		}
	}

	[Fact]
	public void LobbyQuitGoesBackToMenu() {
		Lobby();
		string menu = Run("click QuitButton", "wait 0.5", "show");
		Assert.StartsWith("scene=Menu", menu);
		Assert.DoesNotContain("MatchManager", menu);
	}

	[Fact]
	public void PauseFreezesThePlayerAndLeaveReturnsToTheLobby() {
		Host("Ann", "Nuketown", "Alpha");
		float[] before = Pos(Run("show"));
		string paused = Run("hold P", "wait 0.1", "release P", "axis Vertical 1", "axis \"Mouse X\" 1", "wait 0.5", "show");
		Assert.StartsWith("scene=Nuketown cursor=visible lock=None", paused);
		Assert.Contains("PauseMenu\n    LeaveButton\n", paused);
		Assert.Equal(before, Pos(paused));
		string playing = Run("hold P", "wait 0.1", "release P", "wait 0.1", "show");
		Assert.StartsWith("scene=Nuketown cursor=hidden lock=Locked", playing);
		Assert.DoesNotContain("PauseMenu", playing);
		string lobby = Run("hold P", "wait 0.1", "click LeaveButton", "wait 0.5", "show");
		Assert.StartsWith("scene=Multi cursor=visible lock=None net=off discovery=off", lobby);
		Assert.Contains("\nMultiUI\n", lobby);
	}

	[Fact]
	public void TabShowsTheScoreboard() {
		Host("Ann", "Nuketown", "Alpha");
		Assert.DoesNotContain("PlayerListMenu", Run("wait 0.1", "show"));
		Assert.Contains("NameText \"Ann\\n\"\n    KillsText \"0\\n\"\n    DeathsText \"0\\n\"", Run("hold Tab", "wait 0.1", "show"));
	}

	[Fact]
	public void AxesMoveRunJumpCrouchAndTheMouseLooks() {
		Host("Ann", "Nuketown", "Alpha");
		float[] start = Pos(Run("show"));
		float[] walked = Pos(Run("axis Vertical 1", "wait 1", "show"));
		float[] ran = Pos(Run("hold Run", "wait 1", "show"));
		Assert.InRange(walked[2] - start[2], 5f, 12f);
		Assert.True(ran[2] - walked[2] > walked[2] - start[2] + 5f);
		Assert.True(Pos(Run("release Run", "axis Vertical 0", "hold Jump", "wait 0.1", "show"))[1] > start[1] + 1f);
		Assert.Contains("height=5.50", Run("release Jump", "wait 1", "hold Crouch", "wait 0.5", "show"));
		Assert.Equal(-1.4f, GameObject.Find("Legs").transform.localPosition.y);
		Assert.InRange(Pos(Run("release Crouch", "axis \"Mouse X\" 1", "axis \"Mouse Y\" 1", "wait 0.5", "show"))[3], 0.9f, 1f);
		Assert.True(GameObject.Find("Camera").transform.localRotation.x < -0.1f);
		Assert.True(GameObject.Find("Weapon").transform.localRotation.y > 0.01f);
	}

	[Fact]
	public void AimHalvesTheSensitivityAndSetsTheCrosshair() {
		Host("Ann", "Nuketown", "Alpha");
		PlayerMovement movement = GameObject.Find("Player 1").GetComponent<PlayerMovement>();
		Assert.Contains("Crosshair alpha=0.00", Run("hold Mouse1", "wait 0.1", "show"));
		Assert.Equal(2f, movement.GetCurrentSensitivity());
		Assert.Contains("Crosshair\n", Run("axis Vertical 1", "hold Run", "wait 0.1", "show"));
		Assert.Contains("Crosshair\n", Run("release Mouse1", "release Run", "axis Vertical 0", "wait 0.1", "show"));
		Assert.Equal(4f, movement.GetCurrentSensitivity());
	}

	[Fact]
	public void FireHitsOnlyTheNearestPlayerInLine() {
		Host("Ann", "Nuketown", "Alpha");
		Run("join 0 5 10", "join 0 5 20");
		// The victims' own games, where RpcTakeDamage acts: their copies here stand in for them.
		PlayerManager[] victims = new[] { "Player 2", "Player 3" }.Select(n => GameObject.Find(n).GetComponent<PlayerManager>()).ToArray();
		foreach (PlayerManager victim in victims) {
			victim.enabled = false;
			victim.GetComponent<NetworkIdentity>().isLocalPlayer = true;
		}
		string fired = Run("hold Mouse0", "wait 0.02", "show");
		Assert.Contains("Hitmarker\n", fired);
		Assert.Contains("HealthBarSlider value=0.00", fired);
		Assert.Equal(new[] { 70, 100 }, victims.Select(v => v.playerHealth));
	}

	[Fact]
	public void FireSortsHitsNearestFirstAndNeverHitsTheShooter() {
		Host("Ann", "Nuketown", "Alpha");
		string alone = Run("hold Mouse0", "wait 0.2", "show");
		Assert.Contains("Hitmarker alpha=0.00", alone);
		Assert.Contains("HealthBarSlider value=0.00", alone);
		PlayerAction action = GameObject.Find("Player 1").GetComponent<PlayerAction>();
		RaycastHit[] hits = new[] { 30f, 10f, 20f, 0f }.Select(z => new RaycastHit { point = new Vector3(0f, 6f, z) }).ToArray();
		MethodInfo sort = typeof(PlayerAction).GetMethod("SortByDistance", BindingFlags.Instance | BindingFlags.NonPublic);
		Assert.Equal(new[] { 0f, 10f, 20f, 30f }, ((RaycastHit[])sort.Invoke(action, new object[] { hits })).Select(h => h.point.z));
	}

	[Fact]
	public void DamageHurtsAndDeathRespawnsAtASpawnPoint() {
		Host("Ann", "Nuketown", "Alpha");
		GameObject player = GameObject.Find("Player 1");
		string hurt = Run("join 0 5 10", HitPlayer1, "wait 0.5", "show");
		Assert.Contains("HealthBarSlider value=0.30", hurt);
		Assert.Contains("HurtImage alpha=0.30", hurt);
		Assert.Contains("HealthBarSlider value=0.60", Run(ForgedHitPlayer1, "wait 0.1", "show"));
		string dead = Run(ForgedHitPlayer1, ForgedHitPlayer1, "hold Tab", "wait 0.1", "show");
		Assert.Contains("RespawnText \"Respawn In: 5\"", dead);
		Assert.Contains("Ann 0 1", Board(dead));
		Assert.Contains("Player 2 1 0", Board(dead));
		Assert.DoesNotContain("Player 1 pos=", dead);
		Assert.False(player.transform.FindChild("Body").gameObject.activeSelf);
		Assert.False(player.GetComponent<PlayerMovement>().enabled);
		string back = Run("wait 5", "show");
		Assert.DoesNotContain("Respawn In", back);
		Assert.Contains("HealthBarSlider value=0.00", back);
		Assert.True(player.GetComponent<PlayerMovement>().enabled);
		float[] at = Pos(back);
		Assert.Equal(20f, Math.Abs(at[0]) + Math.Abs(at[2]));
		// Standing before death gathered no downward speed: from the spawn point it falls, and does not drop at once.
		Assert.InRange(at[1], 5.2f, 6f);
	}

	[Fact]
	public void AKillCountsForTheShooterAndLeavesARagdollForFiveSeconds() {
		Host("Ann", "Nuketown", "Alpha");
		string killed = Run("join 0 5 10", "wait 0.1", "peer \"Player 2\" CmdTakeDamage \"Player 1\" 100", "hold Tab", "wait 0.5", "show");
		Assert.Contains("Ann 1 0", Board(killed));
		Assert.Contains("Player 2 0 1", Board(killed));
		Assert.Contains("KillImage\n", killed);
		Assert.Contains("\nRagdoll\n", killed);
		Assert.DoesNotContain("Player 2 pos=", killed);
		Assert.DoesNotContain("Ragdoll", Run("wait 5", "show"));
	}

	[Fact]
	public void HealthRefillsFourSecondsAfterTheLastHitAndRespawnCountsDown() {
		Host("Ann", "Nuketown", "Alpha");
		Assert.Contains("HealthBarSlider value=0.60", Run("join 0 5 10", HitPlayer1, "wait 3", HitPlayer1, "wait 3", "show"));
		Assert.Contains("HealthBarSlider value=0.00", Run("wait 1.1", "show"));
		Assert.Contains("Respawn In: 4", Run("hold K", "wait 1.1", "show"));
		Assert.Contains("Respawn In: 1", Run("wait 3", "show"));
	}

	[Fact]
	public void PlayersRegisterOnJoiningAndGoWithTheirObjects() {
		Host("Ann", "Nuketown", "Alpha");
		string board = Run("join 0 5 10", "hold Tab", "wait 0.1", "show");
		Assert.Equal(new[] { "Ann 0 0", "Player 2 0 0" }, Board(board).OrderBy(row => row));
		Assert.Contains("\nPlayer 2 pos=(0.00, 5.00, 10.00)", board);
		Run("hold P", "wait 0.1", "click LeaveButton", "wait 0.5");
		Assert.Empty(GameManager.players);
	}
}
