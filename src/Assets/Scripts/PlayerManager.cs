using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class PlayerManager : NetworkBehaviour
{
    #region Variables
    private const int playerMaxHealth = 100;
    private const int respawnDelay = 5;
    private const float maxHealthRegenTime = 4f, killImageDelay = 5f;
    private float healthRegenTime;
    [SyncVar]
    public string playerName = string.Empty;
    [SyncVar]
    public int playerHealth = playerMaxHealth;
    [SyncVar]
    public int playerKills, playerDeaths;
    private bool isDead;
    private int respawnCounter;
    private float killImageCounter;
    [SerializeField]
    private GameObject[] playerMesh;
    [SerializeField]
    private Behaviour[] deathDisableAttributes;
    private CharacterController contr;
    private MatchManager mm;
    private GameObject[] spawnPoints;
    [SerializeField]
    private GameObject ragdoll;
    private GameObject ragdollInstance;
    private GameObject playerUI;
    private Text respawnText;
    private Image hurtImage;
    private Text playerNameText;
    private Slider healthBarSlider;
    private Image crosshair;
    private Image hitmarker;
    private Image killImage;
    private Text killText;
    #endregion

    /// <summary>
    /// Runs when the program starts.
    /// </summary>
    private void Start()
    {
        mm = GameObject.Find("MatchManager").GetComponent<MatchManager>();
        contr = GetComponent<CharacterController>();
        if (isLocalPlayer)
        {
            spawnPoints = GameObject.FindGameObjectsWithTag("Spawnpoint");
            CmdSetPlayerName(mm.GetDisplayName());
            SetupPlayerUI();
            CmdRestoreHealth();
        }
    }

    /// <summary>
    /// Updates the background display and other information every frame.
    /// </summary>
    private void Update()
    {
        if (isLocalPlayer)
        {
            UpdateHealthBar();
            UpdateRespawnText();
            UpdateHurtImage();
            InstantDeath();
            UpdateHitmarker();
            UpdateKillImage();
            CheckIfCanRegen();
        }
    }

    /// <summary>
    /// Sets up all of the player's GUI and the display elements of it.
    /// </summary>
    private void SetupPlayerUI()
    {
        playerUI = GameObject.Find("PlayerUI");
        if (playerUI)
        {
            GameObject hurt = playerUI.transform.FindChild("Hurt").gameObject;
            respawnText = Utils.GetUI<Text>(hurt, "RespawnText");
            respawnText.enabled = false;
            hurtImage = Utils.GetUI<Image>(hurt, "HurtImage");
            // Zero duration hides the overlay immediately until damage is taken.
            hurtImage.CrossFadeAlpha(0f, 0f, false);
            GameObject hud = playerUI.transform.FindChild("HUD").gameObject;
            playerNameText = Utils.GetUI<Text>(hud, "PlayerNameText");
            StartCoroutine(SetTextPlayerName());
            healthBarSlider = Utils.GetUI<Slider>(hud, "HealthBarSlider");
            crosshair = Utils.GetUI<Image>(hud, "Crosshair");
            crosshair.CrossFadeAlpha(0f, 0f, false);
            hitmarker = Utils.GetUI<Image>(hud, "Hitmarker");
            hitmarker.CrossFadeAlpha(0f, 0f, false);
            killImage = Utils.GetUI<Image>(hud, "KillImage");
            killImage.CrossFadeAlpha(0f, 0f, false);
            killText = Utils.GetUI<Text>(hud, "KillText");
            killText.CrossFadeAlpha(0f, 0f, false);
        }
    }

    #region DebugThings

    /// <summary>
    /// Instantly kills the player.
    /// </summary>
    private void InstantDeath()
    {
        if (Input.GetKeyDown(KeyCode.K))
        {
            // Uses this player's own name as the shooter and full health as damage, so any living
            // player dies in one press.
            CmdTakeDamage(transform.root.name, playerMaxHealth);
        }
    }

    #endregion

    /// <summary>
    /// Updates the displayed health bar.
    /// </summary>
    private void UpdateHealthBar()
    {
        // Slider shows damage taken, not health left: the 0.01 factor maps 0..100 onto 0..1 only
        // while playerMaxHealth is 100. For example, health 75 gives 0.25. Health below zero gives
        // a value above 1.
        healthBarSlider.value = 0.01f * (playerMaxHealth - playerHealth);
    }

    /// <summary>
    /// Resets the regeneration timer for the health bar.
    /// </summary>
    [ClientRpc]
    private void RpcResetRegenTimer()
    {
        if (isLocalPlayer)
        {
            // Only the owning client's timer is reset, because only that copy runs
            // CheckIfCanRegen.
            healthRegenTime = 0;
        }
    }

    /// <summary>
    /// Checks if the player can regenerate their health yet. If so, calls the method to do so and resets the regen timer.
    /// </summary>
    private void CheckIfCanRegen()
    {
        // Regeneration restores health to full in one step, only after maxHealthRegenTime seconds
        // with no reset from a hit.
        if (playerHealth < playerMaxHealth && healthRegenTime >= maxHealthRegenTime && !isDead)
        {
            CmdRestoreHealth();
            healthRegenTime = 0f;
        }
        // Keeps counting even at full health; the next hit zeroes it through RpcResetRegenTimer.
        healthRegenTime += Time.deltaTime;
    }

    /// <summary>
    /// Updates the respawn countdown, in case the player dies.
    /// </summary>
    private void UpdateRespawnText()
    {
        if (respawnText.enabled)
        {
            respawnText.text = "Respawn In: " + respawnCounter;
        }
    }

    /// <summary>
    /// This function is called on the client side.
    /// </summary>
    [ClientRpc]
    private void RpcEnableKillPic()
    {
        // If the owner is the local player, enable the kill instructions.
        if (isLocalPlayer)
        {
            EnableKillPic();
        }
    }

    /// <summary>
    /// Updates the image that indicates damage.
    /// </summary>
    private void UpdateHurtImage()
    {
        // Hurt overlay opacity follows the slider, so it strengthens as more damage is taken and
        // clears as health is restored.
        hurtImage.CrossFadeAlpha(healthBarSlider.value, 0.1f, false);
    }

    /// <summary>
    /// Updates the kill instructions. If 'killImageDelay' seconds have passed, they'll disappear.
    /// </summary>
    private void UpdateKillImage()
    {
        // killImageCounter is reset by EnableKillPic, so the kill image stays visible for
        // killImageDelay seconds after the latest kill.
        if (killImage.color.a > 0f && killImageCounter > killImageDelay)
        {
            killImage.CrossFadeAlpha(0f, 0.5f, false);
            killText.CrossFadeAlpha(0f, 0.5f, false);
            killImageCounter = 0f;
        }

        killImageCounter += Time.deltaTime;
    }

    public void EnableKillPic()
    {
        killImage.CrossFadeAlpha(1f, 0.25f, false);
        killText.CrossFadeAlpha(1f, 0.25f, false);
        killImageCounter = 0f;
    }

    /// <summary>
    /// Updates the hitmarker, if the player hurts an enemy.
    /// </summary>
    private void UpdateHitmarker()
    {
        // ShowHitmarker sets it fully visible at once; this fades it out over 0.1 seconds.
        if (hitmarker.color.a > 0f)
        {
            hitmarker.CrossFadeAlpha(0f, 0.1f, false);
        }
    }

    public void EnableCrosshair(bool value)
    {
        crosshair.CrossFadeAlpha(value ? 1 : 0, 0f, false);
    }

    public void ShowHitmarker()
    {
        hitmarker.CrossFadeAlpha(1f, 0f, false);
    }

    #region GUIFunctions

    /// <summary>
    /// Sets the text of the player's name in the scoreboard after a short delay, allowing the name to receive any
    /// needed updates.
    /// </summary>
    private IEnumerator SetTextPlayerName()
    {
        // Delay gives the playerName SyncVar, set through CmdSetPlayerName in Start, time to reach
        // this client before it is shown.
        yield return new WaitForSeconds(0.5f);
        playerNameText.text = playerName;
    }
    #endregion

    #region Commands

    /// <summary>
    /// Called by the server. Sets the player's name, or sets the name to a default name if entry was left blank.
    /// </summary>
    [Command]
    public void CmdSetPlayerName(string name)
    {
        // A blank entry falls back to this object's name.
        if (name == string.Empty)
        {
            playerName = transform.name;
        }
        else
        {
            playerName = name;
        }
    }

    /// <summary>
    /// Called by the server. Increments the number of kills that the player currently has by one.
    /// </summary>
    [Command]
    public void CmdAddKill()
    {
        playerKills = playerKills + 1;
    }

    /// <summary>
    /// Called by the server. Increments the number of deaths that the player has by one.
    /// </summary>
    [Command]
    public void CmdAddDeath()
    {
        playerDeaths = playerDeaths + 1;
    }

    /// <summary>
    /// Called by the client (if they're in range to do so). Resets the player's health to the maximum health value.
    /// </summary>
    [Command]
    public void CmdRestoreHealth()
    {
        playerHealth = playerMaxHealth;
    }

    #endregion

    #region ClientRpcs

    /// <summary>
    /// Called on the client-side version of the program during gameplay. If the local player causes damage somehow, sends
    /// a command for the server to lower the player's health, where it is then synced to every client.
    /// </summary>
    [ClientRpc]
    public void RpcTakeDamage(string playerShooting, int amount)
    {
        // Only the owning client forwards the damage, so the server applies it once instead of
        // once per client.
        if (isLocalPlayer)
        {
            CmdTakeDamage(playerShooting, amount);
        }
    }

    /// <summary>
    /// Called on the server-side version of the program during gameplay. The player's health is decreased accordingly,
    /// and further actions are taken if the player's health is less than or equal to zero.
    /// </summary>
    [Command]
    public void CmdTakeDamage(string playerShooting, int amount)
    {
        // Damage is ignored once health is at or below zero, so a dead player is counted as dead
        // and credited as a kill only once until CmdRestoreHealth runs again. Health itself can go
        // negative, for example 30 - 100 = -70.
        if (playerHealth > 0)
        {
            // Deal damage
            playerHealth -= amount;

            // Reset regen timer
            RpcResetRegenTimer();

            // If the player is dead...
            if (playerHealth <= 0)
            {
                // GameManager.GetPlayer(playerShooting) resolves by name. With InstantDeath the
                // shooter is this player's own root name, so the same player gets both the death
                // and the kill.
                CmdAddDeath();
                GameManager.GetPlayer(playerShooting).RpcEnableKillPic();
                GameManager.GetPlayer(playerShooting).CmdAddKill();
                RpcDie();
                // This coroutine runs on the server, because it is started from a Command. Its
                // isLocalPlayer branches therefore apply there.
                StartCoroutine(RespawnDelay());
            }
        }
    }
    #endregion

    #region LogicFunctions
    /// <summary>
    /// Sets whether some certain elements of the player should either be enabled or disabled.
    /// Used to disable HUD elements, or enable/disable Unity's components, such as the CharacterController.
    /// </summary>
    private void EnableLocalPlayerAttributes(bool value)
    {
        for (int i = 0; i < deathDisableAttributes.Length; i++)
        {
            deathDisableAttributes[i].enabled = value;
        }
    }

    /// <summary>
    /// Enables or disables the player model from view.
    /// </summary>
    private void EnableLocalRemotePlayer(bool value)
    {
        for (int i = 0; i < playerMesh.Length; i++)
        {
            playerMesh[i].SetActive(value);
        }
        // CharacterController is a collider, so disabling it with the meshes leaves the dead
        // player with nothing to collide with.
        contr.enabled = value;

        // If the enemy was disabled....
        if (!isLocalPlayer && !value)
        {
            ragdollInstance = Instantiate(ragdoll, transform.position, transform.rotation);
            ragdollInstance.name = ragdoll.name;
        }
    }
    #endregion

    #region ClientFunctions

    /// <summary>
    /// If the player is the LocalPlayer, disables all of their components. The player's model is a disabled as well.
    /// </summary>
    [ClientRpc]
    private void RpcDie()
    {
        if (isLocalPlayer)
        {
            isDead = true;
            EnableLocalPlayerAttributes(false);
        }
        EnableLocalRemotePlayer(false);
    }

    /// <summary>
    /// Causes the player to wait 'respawnDelay' seconds before respawning. For the player side, the respawn text counter
    /// is displayed and the counter is decreased every second. Afterwards, the respawn killswitch is rPCed.
    /// </summary>
    private IEnumerator RespawnDelay()
    {
        if (isLocalPlayer)
        {
            respawnCounter = respawnDelay;
            respawnText.enabled = true;
        }

        // Waits one second per step, so the counter goes 5, 4, 3, 2, 1, 0 over respawnDelay
        // seconds before RpcRevive.
        for (int i = 0; i < respawnDelay; i++)
        {
            yield return new WaitForSeconds(1f);
            respawnCounter--;
        }

        if (isLocalPlayer)
        {
            respawnText.enabled = false;
        }

        RpcRevive();
    }

    /// <summary>
    /// If the player is the LocalPlayer, sends commands for their health to be restored and for the enable attributes of
    /// the player to be reverted to true. The player's position is also updated, to store their current spawn point, and
    /// by extension - their isDead state to false. Additionally, the respawnScreen is reverted to being hidden once more.
    /// The player's model is also reverted. This process is done via the server version first, then pushed to the client
    /// versions of the player.
    /// </summary>
    [ClientRpc]
    private void RpcRevive()
    {
        if (isLocalPlayer)
        {
            // Full health lets CmdTakeDamage accept damage again.
            CmdRestoreHealth();
            EnableLocalPlayerAttributes(true);
            // Random.Range with ints excludes the upper bound, so the index stays within
            // spawnPoints. spawnPoints is only filled for the local player in Start.
            transform.root.position = spawnPoints[Random.Range(0, spawnPoints.Length)].
                transform.position;
            // Clearing isDead lets CheckIfCanRegen run again.
            isDead = false;
        }
        EnableLocalRemotePlayer(true);
    }
    #endregion
}
