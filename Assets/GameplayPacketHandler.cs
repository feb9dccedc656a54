/*
 * Turns incoming gameplay packets, each a type code plus a text payload, into local game actions.
 * HandlePacket switches on the code and hands the payload to a private handler. Most handlers
 * split the payload on NetworkHQ.PacketDelimiter, parse fields by position, and act on shared
 * static state: the player, enemy, objective, pickup, chopper and boss lookups in NetworkHQ and
 * the singletons in GameDirector. The spawn and batched position packets use their own '@', ','
 * and '|' separators instead. Several ClientReport handlers apply a change locally and then relay
 * it to the other clients, leaving out the reporting player. Prefabs are loaded once in the
 * constructor, so the handler must exist before any spawn packet arrives.
 */
using ManagedSteam;
using ManagedSteam.SteamTypes;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An instance holds only prefab references and the Steam handle. All game state it reads or
/// changes lives in static members of NetworkHQ, GameDirector and CentralHQ, so every instance acts
/// on the same world.
/// </summary>
public class GameplayPacketHandler
{
  /// <summary>
  /// Cloned both by the full SpawnPlayers path and by the hot-join path.
  /// </summary>
  private PlayerController PlayerControllerPrefab;
  private Enemy EnemyPrefab;
  /// <summary>
  /// Ghost, Zombie, Predator and Drone prefabs are chosen in SpawnEnemy by the enemy config number.
  /// Any other config uses EnemyPrefab.
  /// </summary>
  private Enemy GhostPrefab;
  private Enemy ZombiePrefab;
  private Enemy PredatorPrefab;
  private Enemy DronePrefab;
  private Pickup PickupPrefab;
  private ExplosionCollider ExplosionPrefab;
  /// <summary>
  /// Used only to turn a lobby member index into the ID string that AssignPlayerController keys
  /// players by.
  /// </summary>
  private Steam steamSDK;

  /// <summary>
  /// Resources.Load returns null when nothing of the requested type exists at a path. A bad path
  /// here therefore shows up only later, when the matching Instantiate call runs.
  /// </summary>
  public GameplayPacketHandler()
  {
    this.steamSDK = Steam.Instance;
    this.PlayerControllerPrefab = (PlayerController) Resources.Load("Prefabs/__Player", typeof (PlayerController));
    this.EnemyPrefab = (Enemy) Resources.Load("Prefabs/Enemies/_Enemy", typeof (Enemy));
    // These loads ask for the subclass component type, so the asset must carry that subclass. The
    // result is still stored as a plain Enemy.
    this.GhostPrefab = (Enemy) Resources.Load("Prefabs/Enemies/_Ghost", typeof (GhostEnemy));
    this.ZombiePrefab = (Enemy) Resources.Load("Prefabs/Enemies/_Zombie", typeof (ZombieEnemy));
    this.DronePrefab = (Enemy) Resources.Load("Prefabs/Enemies/_Drone", typeof (DroneEnemy));
    this.PredatorPrefab = (Enemy) Resources.Load("Prefabs/Enemies/_Predator", typeof (Enemy));
    this.PickupPrefab = (Pickup) Resources.Load("Prefabs/Pickup", typeof (Pickup));
  }

  /// <summary>
  /// Dispatches one received packet by its code. Codes with no case fall through and are ignored.
  /// senderID is read only for ClientMapLoaded, SignalPauseGameplay and RequestMapSeed; every other
  /// handler works from the payload string alone.
  /// </summary>
  public void HandlePacket(EGameplayPacketType code, string data, SteamID senderID)
  {
    switch (code)
    {
      // Counts one scene-loaded report per packet. Nothing happens until
      // NetworkHQ.EveryoneLoaded() becomes true. The report that completes the set resets
      // ClientMapLoadedCount and triggers the player spawn.
      case EGameplayPacketType.ClientLoadedScene:
        ++NetworkHQ.SceneLoadedCount;
        if (!NetworkHQ.EveryoneLoaded())
          break;
        NetworkHQ.ClientMapLoadedCount = 0;
        GameDirector.instance.SpawnPlayers();
        break;
      case EGameplayPacketType.GameScoreUpdate:
        // The payload is a bare integer that is added to the current score. A non-numeric payload
        // makes int.Parse throw.
        GameDirector.instance.AddScore(int.Parse(data));
        break;
      case EGameplayPacketType.DebrisCreated:
        this.OnCreateDebris(data);
        break;
      case EGameplayPacketType.TileDamaged:
        this.OnTileDamaged(data);
        break;
      case EGameplayPacketType.TileDestroyed:
        this.OnTileDestroyed(data);
        break;
      case EGameplayPacketType.PlayerComboUpdate:
        this.OnPlayerComboUpdate(data);
        break;
      case EGameplayPacketType.WeatherLightingSetup:
        this.SetupEnvironment(data);
        break;
      case EGameplayPacketType.SkipEntireConversation:
        this.OnSkipConversation(data);
        break;
      case EGameplayPacketType.ConversationComplete:
        this.OnConversationComplete();
        break;
      case EGameplayPacketType.SkipCurrentItem:
        this.OnSkipConversationItem(data);
        break;
      case EGameplayPacketType.ChopperChangeTarget:
        this.OnChopperChangeTarget(data);
        break;
      case EGameplayPacketType.ChopperTakeDamage:
        this.OnChopperTakeDamage(data);
        break;
      case EGameplayPacketType.ClientMapLoaded:
        // The sender's ID is passed on so NetworkHQ can record which peer finished loading its
        // map.
        NetworkHQ.instance.MapLoadedAndReady(senderID);
        break;
      // Payload is "playerIndex<delim>action". The action is first relayed as PlayerPerformAction
      // to every client except the reporter, who already showed it. It is then run locally through
      // the same handler clients use. Example: "2<delim>5" is sent to all but player 2 with
      // arguments 2 and 5, then player 2 performs action 5 here.
      case EGameplayPacketType.ClientReportAction:
        string[] parts = data.Split(NetworkHQ.PacketDelimiter);
        NetworkHQ.instance.SendToClientsAndIgnorePlayer(int.Parse(parts[0]), EGameplayPacketType.PlayerPerformAction, int.Parse(parts[0]), int.Parse(parts[1]));
        this.OnPlayerPerformAction(data);
        break;
      case EGameplayPacketType.PlayersSpawnedAndReady:
        // Clients send this at the end of SpawnPlayers. A host reaches the same LockedAndLoaded
        // call directly from there.
        NetworkHQ.instance.LockedAndLoaded();
        break;
      case EGameplayPacketType.SignalStartGameplay:
        // GameStarted is set before NWStartGame runs, so code reached from that call already sees
        // the game as started.
        NetworkHQ.GameStarted = true;
        GameDirector.instance.NWStartGame();
        break;
      case EGameplayPacketType.TriggerExplosion:
        this.OnTriggerExplosion(data);
        break;
      case EGameplayPacketType.RecycleEnemy:
        this.OnRecycleEnemy(data);
        break;
      case EGameplayPacketType.PowerupFlash:
        this.OnPowerupFlash(data);
        break;
      case EGameplayPacketType.RemovePowerup:
        this.OnPowerupRemoved(data);
        break;
      case EGameplayPacketType.ClientReportAimDirection:
        this.OnClientReportAimDir(data);
        break;
      case EGameplayPacketType.PlayerAimDirection:
        this.OnHostReportAimDir(data);
        break;
      case EGameplayPacketType.NewPlayerHotJoin:
        this.OnNewPlayerHotjoin(data);
        break;
      case EGameplayPacketType.ShowPlayerRadioMarker:
        this.OnShowRadioMarker(data);
        break;
      case EGameplayPacketType.HidePlayerRadioMarker:
        this.OnHideRadioMarker(data);
        break;
      case EGameplayPacketType.ReportHidePlayerRadioMarker:
        this.OnClientReportHideRadioMarker(data);
        break;
      case EGameplayPacketType.ObjRadioTowerComplete:
        this.OnRadioTowerComplete(data);
        break;
      case EGameplayPacketType.ObjRadioTowerStart:
        this.OnRadioTowerStart(data);
        break;
      case EGameplayPacketType.ObjRadioTowerStop:
        this.OnRadioTowerStop(data);
        break;
      case EGameplayPacketType.ClientReportObjRadioTowerStart:
        this.OnClientReportRadioTowerStart(data);
        break;
      case EGameplayPacketType.ClientReportObjRadioTowerStop:
        this.OnClientReportRadioTowerStop(data);
        break;
      case EGameplayPacketType.ClientReportObjRadioTowerComplete:
        this.OnClientReportRadioTowerComplete(data);
        break;
      case EGameplayPacketType.PlayerNeedRevive:
        this.OnPlayerNeedRevive(data);
        break;
      case EGameplayPacketType.PlayerRevived:
        this.OnPlayerReviveComplete(data);
        break;
      case EGameplayPacketType.ClientReportStartRevive:
        this.OnClientReportStartRevive(data);
        break;
      case EGameplayPacketType.ClientReportStopRevive:
        this.OnClientReportStopRevive(data);
        break;
      case EGameplayPacketType.StartRevive:
        this.OnStartRevive(data);
        break;
      case EGameplayPacketType.EndRevive:
        this.OnStopRevive(data);
        break;
      case EGameplayPacketType.CashUpdate:
        this.OnCashUpdated(data);
        break;
      case EGameplayPacketType.ObjectiveHealthUpdate:
        this.OnObjectiveHealthUpdated(data);
        break;
      case EGameplayPacketType.RequestMapSeed:
        this.OnClientRequestSeed(senderID);
        break;
      case EGameplayPacketType.TickerMessage:
        this.OnTickerMessage(data);
        break;
      case EGameplayPacketType.MissionResults:
        this.OnReceiveMissionResults(data);
        break;
      case EGameplayPacketType.ReturnToLobby:
        this.ReturnToLobby(data);
        break;
      case EGameplayPacketType.PrepareForNextStage:
        this.OnPrepareForNextStage(data);
        break;
      case EGameplayPacketType.PlayerHealthUpdate:
        this.OnPlayerHealthUpdate(data);
        break;
      case EGameplayPacketType.ClientBulletSpawned:
        this.OnClientSpawnedBullet(data);
        break;
      case EGameplayPacketType.ChopperBulletSpawned:
        this.SpawnChopperBullet(data);
        break;
      case EGameplayPacketType.ChopperDestroyed:
        this.OnChopperDestroyed(data);
        break;
      case EGameplayPacketType.ClientReportPositionAndRotation:
        this.OnClientReportPosRot(data);
        break;
      case EGameplayPacketType.MapGenerationData:
        // The payload is passed whole, unparsed, to level generation. On the sending side it is
        // built by OnClientRequestSeed.
        GameDirector.instance.GenerateClientLevel(data);
        break;
      case EGameplayPacketType.SignalPauseGameplay:
        GameDirector.instance.NetworkPauseGame(senderID);
        break;
      case EGameplayPacketType.SignalResumeGameplay:
        GameDirector.instance.ResumeGame(true);
        break;
      case EGameplayPacketType.SignalSpawnPlayers:
        this.SpawnPlayers(data);
        break;
      case EGameplayPacketType.SignalRestartGameplay:
        this.OnRestartGameplay();
        break;
      case EGameplayPacketType.ForceCameraLocation:
        this.OnCameraSetLocation(data);
        break;
      case EGameplayPacketType.EnemySpawned:
        this.SpawnEnemy(data);
        break;
      case EGameplayPacketType.EnemyKilled:
        this.OnEnemyKilled(data);
        break;
      case EGameplayPacketType.BulletSpawned:
        this.SpawnBullet(data);
        break;
      case EGameplayPacketType.PowerupSpawned:
        this.SpawnPowerup(data);
        break;
      case EGameplayPacketType.PowerupCollected:
        this.OnPowerupCollected(data);
        break;
      case EGameplayPacketType.ExplosionOccurred:
        this.SpawnExplosion(data);
        break;
      case EGameplayPacketType.ObjectiveComplete:
        this.CompleteObjective(data);
        break;
      case EGameplayPacketType.ObjectiveDestroyed:
        this.DestroyObjective(data);
        break;
      case EGameplayPacketType.PlayerKilled:
        this.OnPlayerKilled(data);
        break;
      case EGameplayPacketType.FocusOutroOnObject:
        this.OnMissionOutro(data);
        break;
      case EGameplayPacketType.FocusOutroResumeSpeed:
        this.OnResumeOutroSpeed(data);
        break;
      case EGameplayPacketType.PlayerPosRotUpdate:
        this.UpdatePlayerPositionAndRotations(data);
        break;
      case EGameplayPacketType.PlayerAbilityUsed:
        this.OnPlayerAbilityUsed(data);
        break;
      case EGameplayPacketType.EnemyPosRotUpdate:
        this.UpdateEnemyPositionAndRotations(data);
        break;
      case EGameplayPacketType.SignalWorldTransition:
        this.OnWorldLevelChange(data);
        break;
      // Recognised but deliberately does nothing in this handler.
      case EGameplayPacketType.SignalWorldWeaponSelect:
        break;
      case EGameplayPacketType.BossSpawned:
        this.SpawnBoss(data);
        break;
      case EGameplayPacketType.BossNetworkPacket:
        // With no bosses registered, the packet is dropped before any parsing. Otherwise the first
        // field is the boss key, and the whole payload, key included, goes to that boss's own
        // packet handler. An unknown key is only logged.
        if (NetworkHQ.BossList.Count <= 0)
          break;
        string[] strArray2 = data.Split(NetworkHQ.PacketDelimiter);
        if (NetworkHQ.BossList.ContainsKey(strArray2[0]))
        {
          NetworkHQ.BossList[strArray2[0]].HandleNetworkPacket(data);
          break;
        }
        Debug.Log(strArray2[0] + " not found in boss list");
        break;
      case EGameplayPacketType.PropAnimate:
        this.AnimateProp(data);
        break;
      case EGameplayPacketType.PlayerPerformAction:
        this.OnPlayerPerformAction(data);
        break;
      case EGameplayPacketType.ObjectSpawned:
        this.SpawnObject(data);
        break;
      case EGameplayPacketType.ObjectDestroyed:
        this.OnObjectDestroyed(data);
        break;
      case EGameplayPacketType.ObjectiveFailed:
        this.OnObjectiveFailed(data);
        break;
      case EGameplayPacketType.MissionComplete:
        this.LevelComplete(data);
        break;
      case EGameplayPacketType.MissionFailed:
        this.LevelFailed(data);
        break;
    }
  }


  /// <summary>
  /// Fields are x, y and two integers. They are passed to the GameDirector debris routine as a 2D
  /// position plus those integers.
  /// </summary>
  private void OnCreateDebris(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    GameDirector.instance.NwCreateDebris(new Vector2(float.Parse(strArray[0]), float.Parse(strArray[1])), int.Parse(strArray[2]), int.Parse(strArray[3]));
  }

  /// <summary>
  /// The same key is looked up first as a tile and then as an objective, so objectives can receive
  /// tile damage packets. A key found in neither table is ignored.
  /// </summary>
  private void OnTileDamaged(string packetParams)
  {
    if (NetworkHQ.NetworkTiles.ContainsKey(packetParams))
    {
      NetworkHQ.NetworkTiles[packetParams].SetDamaged();
    }
    else
    {
      if (!NetworkHQ.NetworkObjectives.ContainsKey(packetParams))
        return;
      NetworkHQ.NetworkObjectives[packetParams].SetDamaged();
    }
  }

  /// <summary>
  /// There is no presence check here, so the tile key must already be registered in NetworkTiles.
  /// </summary>
  private void OnTileDestroyed(string packetParams)
  {
    NetworkHQ.NetworkTiles[packetParams].SetDestroyed();
  }

  /// <summary>
  /// Field 0 is the chopper key. Field 1 is a player index into NetworkPlayers, naming the player
  /// who becomes the new target.
  /// </summary>
  private void OnChopperChangeTarget(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    NetworkHQ.ChopperList[strArray[0]].NWChangeTarget(NetworkHQ.NetworkPlayers[int.Parse(strArray[1])]);
  }

  /// <summary>
  /// Sets the chopper's health to the sent value rather than applying a delta. Repeated packets
  /// therefore leave the same health.
  /// </summary>
  private void OnChopperTakeDamage(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    NetworkHQ.ChopperList[strArray[0]].NetworkSetHealth(int.Parse(strArray[1]));
  }

  /// <summary>
  /// Two payload forms share this code. "comboEnd&lt;d&gt;playerIndex&lt;d&gt;combo&lt;d&gt;points"
  /// resets that player's UI combo display and sets its points. Any other first field is a pawn
  /// UID, found with tag 0 (the tag SpawnBullet treats as a player). Its two following fields are
  /// passed through as strings.
  /// </summary>
  private void OnPlayerComboUpdate(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    if (strArray[0] == "comboEnd")
    {
      int index = int.Parse(strArray[1]);
      GameDirector.instance.PlayerUI[index].ResetComboDisplay(int.Parse(strArray[2]));
      GameDirector.instance.PlayerUI[index].SetPoints(int.Parse(strArray[3]));
    }
    else
    {
      GamePawn pawn = NetworkHQ.instance.FindPawn(0, strArray[0]);
      pawn.NwUpdateCombo(strArray[1], strArray[2]);
    }
  }

  /// <summary>
  /// Fields are x, y and an effect name. The same name selects both the particle and the light
  /// source. Depth is derived from height: y = 10 gives z = 10 * 0.05 - 0.05 = 0.45, so lower
  /// objects sit nearer the camera.
  /// </summary>
  private void OnTriggerExplosion(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    Vector3 position = new Vector3(float.Parse(strArray[0]), float.Parse(strArray[1]), 0.0f);
    position.z = position.y * 0.05f - 0.05f;
    ParticleManager.SpawnParticle(strArray[2]).transform.position = position;
    LightingManager.AddLightSource(position, strArray[2], null);
  }

  /// <summary>
  /// The results payload is forwarded unparsed; GameDirector is responsible for reading it.
  /// </summary>
  private void OnReceiveMissionResults(string packetParams)
  {
    Debug.Log("received mission results");
    GameDirector.instance.ReceivedNetworkResults(packetParams);
  }

  /// <summary>
  /// The payload is ignored. The lobby scene is loaded by name, which replaces the current scene.
  /// </summary>
  private void ReturnToLobby(string packetParams)
  {
    Application.LoadLevel("NetworkLobby");
  }

  /// <summary>
  /// Moving to the next stage reuses the full world-change teardown with the same payload.
  /// </summary>
  private void OnPrepareForNextStage(string packetParams)
  {
    this.OnWorldLevelChange(packetParams);
  }

  /// <summary>
  /// Field 0 is a weather descriptor and field 1 an ELightingMode integer. Lighting is always
  /// started and set to day or night. Only the weather step is skipped for the Gameshow theme.
  /// </summary>
  private void SetupEnvironment(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    LightingManager.Instance.StartLighting(false);
    if ((ELightingMode) int.Parse(strArray[1]) == ELightingMode.Day)
      LightingManager.Instance.DayMan();
    else
      LightingManager.Instance.NightMan();
    if (CentralHQ.WorldTheme == ETheme.Gameshow)
      return;
    GameDirector.GameCamera.SetupWeatherFromNW(strArray[0]);
  }

  private void OnConversationComplete()
  {
    GameDirector.instance.NwConversationComplete();
  }

  /// <summary>
  /// Only x and y come from the packet. The camera depth is always -60.
  /// </summary>
  private void OnCameraSetLocation(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    GameDirector.GameCamera.StartingPosition(new Vector3(float.Parse(strArray[0]), float.Parse(strArray[1]), -60f));
  }

  /// <summary>
  /// Field 0 selects which conversation to skip. "intro" and "outro" go to GameDirector.
  /// "bossphase" also needs field 1, the boss key. Any other value is ignored.
  /// </summary>
  private void OnSkipConversation(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    string key = strArray[0];
    switch (key)
    {
      case "intro":
      case "outro":
        GameDirector.instance.NwSkipConversation();
        break;
      case "bossphase":
        NetworkHQ.BossList[strArray[1]].NwSkipConversation();
        break;
    }
  }

  private void OnSkipConversationItem(string packetParams)
  {
    // The whole payload is passed on as the item identifier.
    GameDirector.ConvManager.SkipCurrentItem(packetParams);
  }

  private void OnPowerupFlash(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    // Field 0 is the pickup UID. It must match a pickup registered earlier by SpawnPowerup.
    NetworkHQ.NetworkPickups[strArray[0]].StartFlashing();
  }

  private void OnTickerMessage(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
  }

  /// <summary>
  /// GameStarted is cleared first, before the soft reset. The loading prompt stays up until a later
  /// packet rebuilds the game.
  /// </summary>
  private void OnRestartGameplay()
  {
    NetworkHQ.GameStarted = false;
    NetworkHQ.instance.SoftReset();
    GameDirector.GameCamera.ShowLoadingPrompt("N/A");
  }

  /// <summary>
  /// Fields: network index, character variant, primary, secondary and thrown weapon, with optional
  /// x and y. A packet about the local player is ignored, since that player already exists. With no
  /// position given, a random existing player's position is used. The host then rebroadcasts all
  /// seven fields, so every client spawns the newcomer at the same spot. Example: the host gets 5
  /// fields, picks a position and sends 7; clients see more than 5 and read fields 5 and 6.
  /// </summary>
  private void OnNewPlayerHotjoin(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    int networkIndex = int.Parse(strArray[0]);
    if (networkIndex == NetworkHQ.NetworkPlayerIndex)
      return;
    int charVariantIndex = int.Parse(strArray[1]);
    int primaryIndex = int.Parse(strArray[2]);
    int secondaryIndex = int.Parse(strArray[3]);
    int thrownIndex = int.Parse(strArray[4]);
    Vector3 position = Vector3.zero;
    if (strArray.Length > 5)
    {
      position.x = float.Parse(strArray[5]);
      position.y = float.Parse(strArray[6]);
    }
    else
      position = ((Component) Object.FindObjectsOfType(typeof (PlayerController))[Random.Range(0, Object.FindObjectsOfType(typeof (PlayerController)).Length)]).transform.position;
    if (NetworkHQ.IsHost)
      NetworkHQ.instance.SendToClients(EGameplayPacketType.NewPlayerHotJoin, networkIndex, charVariantIndex, primaryIndex, secondaryIndex, thrownIndex, position.x, position.y);
    PlayerController playerController = (PlayerController) Object.Instantiate(this.PlayerControllerPrefab, position, Quaternion.identity);
    playerController.SetController(0, networkIndex);
    // The third weapon slot is set to Grenade here. The parsed thrown index is only carried in the
    // host's rebroadcast.
    playerController.ApplyConfig(charVariantIndex, new int[3]
    {
      primaryIndex,
      secondaryIndex,
      (int) EWeapons.Grenade
    }, true, false, string.Empty);
    NetworkHQ.instance.AddPlayer(playerController);
    // The new player counts as alive and fills the PlayerList slot matching its network index.
    ++GameDirector.AlivePlayers;
    GameDirector.PlayerList[networkIndex] = playerController;
    // The lobby member at the same index supplies the ID key. This requires lobby order to match
    // network player indices.
    NetworkHQ.instance.AssignPlayerController(this.steamSDK.Matchmaking.GetLobbyMemberByIndex(CentralHQ.SteamActiveLobby, networkIndex).ToString(), playerController);
  }

  private void OnRecycleEnemy(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    // Field 0 is the enemy UID handed to NetworkHQ for recycling.
    NetworkHQ.instance.RecycleEnemy(strArray[0]);
  }

  private void OnShowRadioMarker(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    // Field 0 is a player index. Field 1 is the objective key whose radio options that player
    // gets.
    NetworkHQ.NetworkPlayers[int.Parse(strArray[0])].ActivateRadioOptions(NetworkHQ.NetworkObjectives[strArray[1]]);
  }

  private void OnHideRadioMarker(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    NetworkHQ.NetworkPlayers[int.Parse(strArray[0])].DeActivateRadioOptions();
  }

  /// <summary>
  /// Hides the marker locally, then relays the hide to every client except the reporter. Only the
  /// player index is forwarded.
  /// </summary>
  private void OnClientReportHideRadioMarker(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    NetworkHQ.NetworkPlayers[int.Parse(strArray[0])].DeActivateRadioOptions();
    NetworkHQ.instance.SendToClientsAndIgnorePlayer(int.Parse(strArray[0]), EGameplayPacketType.HidePlayerRadioMarker, strArray[0]);
  }

  private void OnRadioTowerComplete(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    NetworkHQ.NetworkObjectives[strArray[0]].CompleteRadio();
  }

  /// <summary>
  /// Field 0 is the objective key and field 1 the reporting player. The tower is completed here
  /// first, then the others are told, leaving out the reporter, who already completed it.
  /// </summary>
  private void OnClientReportRadioTowerComplete(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    NetworkHQ.NetworkObjectives[strArray[0]].CompleteRadio();
    NetworkHQ.instance.SendToClientsAndIgnorePlayer(int.Parse(strArray[1]), EGameplayPacketType.ObjRadioTowerComplete, strArray[0]);
  }

  private void OnRadioTowerStart(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    // Relayed starts pass false. The host handling a client's own report in
    // OnClientReportRadioTowerStart passes true.
    NetworkHQ.NetworkObjectives[strArray[0]].StartCharging(false);
  }

  private void OnRadioTowerStop(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    NetworkHQ.NetworkObjectives[strArray[0]].StopCharging();
  }

  /// <summary>
  /// Same report-then-relay pattern as tower completion: apply with field 0, skip the player in
  /// field 1 when relaying.
  /// </summary>
  private void OnClientReportRadioTowerStart(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    NetworkHQ.NetworkObjectives[strArray[0]].StartCharging(true);
    NetworkHQ.instance.SendToClientsAndIgnorePlayer(int.Parse(strArray[1]), EGameplayPacketType.ObjRadioTowerStart, strArray[0]);
  }

  private void OnClientReportRadioTowerStop(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    NetworkHQ.NetworkObjectives[strArray[0]].StopCharging();
    NetworkHQ.instance.SendToClientsAndIgnorePlayer(int.Parse(strArray[1]), EGameplayPacketType.ObjRadioTowerStop, strArray[0]);
  }

  /// <summary>
  /// Fields are objective key and health. The float is parsed before the key check, so a malformed
  /// value still throws even when the objective is unknown. An unknown key is otherwise ignored.
  /// </summary>
  private void OnObjectiveHealthUpdated(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    string key = strArray[0];
    float health = float.Parse(strArray[1]);
    if (!NetworkHQ.NetworkObjectives.ContainsKey(key))
      return;
    NetworkHQ.NetworkObjectives[key].SetHealthBar(health);
  }

  private void OnCashUpdated(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    // Overwrites the player's cash total with the sent value instead of adding to it.
    NetworkHQ.NetworkPlayers[int.Parse(strArray[0])].CashCollected = int.Parse(strArray[1]);
  }

  /// <summary>
  /// Tears down the current world and waits for the host's next mission data. The order is: remove
  /// map, splash and state; reset camera tracking; show the loading UI with a waiting message;
  /// clear enemies. The map object is destroyed only when a reference exists, and Unity completes
  /// that destruction at the end of the frame.
  /// </summary>
  private void OnWorldLevelChange(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    Debug.Log("\t\t\t-> Deleting Map");
    if (NetworkHQ.MapParentReference != null)
      Object.Destroy(NetworkHQ.MapParentReference);
    Debug.Log("\t\t\t-> Map Deleted?");
    GameDirector.instance.RemoveMissionSplash();
    CentralHQ.ActiveTFHostData.Update();
    NetworkHQ.instance.SoftReset();
    GameDirector.GameCamera.ResetTracking();
    GameDirector.UICamera.SetActive(true);
    GameDirector.GameCamera.ShowLoadingPrompt("N/A");
    // Requires a scene object named LoadingText that carries a tk2dTextMesh component.
    GameObject.Find("LoadingText").GetComponent<tk2dTextMesh>().text = "Waiting for new mission dossier from host";
    NetworkHQ.instance.WipeAllEnemies();
  }

  /// <summary>
  /// Field 1 is the shooting player's index. The split fields are relayed as BulletSpawned to
  /// everyone but that player, then spawned locally. SpawnBullet skips a bullet only when it
  /// belongs to the local player, so the host does show it.
  /// </summary>
  private void OnClientSpawnedBullet(string packetParams)
  {
    string[] args = packetParams.Split(NetworkHQ.PacketDelimiter);
    NetworkHQ.instance.SendToClientsAndIgnorePlayer(int.Parse(args[1]), EGameplayPacketType.BulletSpawned, args);
    this.SpawnBullet(packetParams);
  }

  /// <summary>
  /// The payload holds one '@'-separated entry per player, each "variant,primary,secondary,thrown".
  /// The entry position is the player's network index. All existing player objects are destroyed
  /// and the list and alive count reset before the rebuild. Players are spread around
  /// playerSpawnBase: index 0 below, 1 above, 2 left, 3 right, each 0.96 away. Example: three
  /// entries place players below, above and left of the base, and UI slot 3 is hidden.
  /// </summary>
  private void SpawnPlayers(string packetParams)
  {
    string[] playerEntries = packetParams.Split('@');
    if (NetworkHQ.NetworkPlayers != null)
    {
      for (int index = 0; index < NetworkHQ.NetworkPlayers.Count; ++index)
      {
        if (NetworkHQ.NetworkPlayers[index] != null)
          Object.Destroy(NetworkHQ.NetworkPlayers[index].gameObject);
      }
      NetworkHQ.NetworkPlayers.Clear();
    }
    // A fresh list replaces the cleared one, so the indices used by AddPlayer start from zero
    // again.
    NetworkHQ.NetworkPlayers = new List<PlayerController>();
    GameDirector.AlivePlayers = 0;
    for (int playerIndex = 0; playerIndex < playerEntries.Length; ++playerIndex)
    {
      string[] fields = playerEntries[playerIndex].Split(',');
      Vector3 position = GameDirector.playerSpawnBase;
      switch (playerIndex)
      {
        case 0:
          position.y -= 0.96f;
          break;
        case 1:
          position.y += 0.96f;
          break;
        case 2:
          position.x -= 0.96f;
          break;
        case 3:
          position.x += 0.96f;
          break;
      }
      // Only the local player's spawn point moves the camera.
      if (NetworkHQ.NetworkPlayerIndex == playerIndex)
        GameDirector.GameCamera.SetCameraPos(position);
      PlayerController playerController = (PlayerController) Object.Instantiate(this.PlayerControllerPrefab, position, Quaternion.identity);
      playerController.ForcePosition(position);
      playerController.SetController(0, playerIndex);
      playerController.ApplyConfig(int.Parse(fields[0]), new int[3]
      {
        int.Parse(fields[1]),
        int.Parse(fields[2]),
        int.Parse(fields[3])
      }, true, false, string.Empty);
      playerController.SetVisible(true);
      NetworkHQ.instance.AddPlayer(playerController);
      ++GameDirector.AlivePlayers;
      GameDirector.PlayerList[playerIndex] = playerController;
      NetworkHQ.instance.AssignPlayerController(this.steamSDK.Matchmaking.GetLobbyMemberByIndex(CentralHQ.SteamActiveLobby, playerIndex).ToString(), playerController);
    }
    // The UI loop assumes four player slots. Slots from the entry count up to 3 are hidden.
    for (int index = playerEntries.Length; index < 4; ++index)
      GameDirector.instance.PlayerUI[index].gameObject.SetActive(false);
    // Finishes the readiness handshake. A host completes it at once. A client tells the host,
    // whose PlayersSpawnedAndReady case then makes the same call.
    if (NetworkHQ.IsHost)
      NetworkHQ.instance.LockedAndLoaded();
    else
      NetworkHQ.instance.SendToHost(EGameplayPacketType.PlayersSpawnedAndReady);
  }

  /// <summary>
  /// Replies only to the requesting peer, with the current level seed plus a fixed suffix, as
  /// MapGenerationData.
  /// </summary>
  private void OnClientRequestSeed(SteamID sender)
  {
    Debug.Log("Sending seed to client JIP: " + GameDirector.instance.LevelSeed);
    NetworkHQ.instance.SendToUser(sender, EGameplayPacketType.MapGenerationData, GameDirector.instance.LevelSeed + "#sdjff90sdf");
  }

  private void OnPlayerHealthUpdate(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    // Field 0 is the player index and field 1 the new health value.
    NetworkHQ.NetworkPlayers[int.Parse(strArray[0])].NetworkHealthUpdate(float.Parse(strArray[1]));
  }

  /// <summary>
  /// Fields: x, y, config, UID and two integers for the subset speciality. Config picks the prefab:
  /// 6 Predator, 14–16 Ghost, 17–19 Zombie, 25–27 Drone, anything else the generic enemy. The same
  /// config is then applied with SetConfig. The enemy is registered under its UID so later
  /// position, kill and recycle packets can find it.
  /// </summary>
  private void SpawnEnemy(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    int config = int.Parse(strArray[2]);
    Enemy enemy;
    switch (config)
    {
      case 6:
        enemy = (Enemy) Object.Instantiate(this.PredatorPrefab);
        break;
      case 14:
      case 15:
      case 16:
        enemy = (Enemy) Object.Instantiate(this.GhostPrefab);
        break;
      case 17:
      case 18:
      case 19:
        enemy = (Enemy) Object.Instantiate(this.ZombiePrefab);
        break;
      case 25:
      case 26:
      case 27:
        enemy = (Enemy) Object.Instantiate(this.DronePrefab);
        break;
      default:
        enemy = (Enemy) Object.Instantiate(this.EnemyPrefab);
        break;
    }
    // The active count is raised for every spawned enemy, whatever its type.
    ++GameDirector.intervalManager.ActiveEnemyCount;
    Vector3 position = Vector3.zero;
    position.x = float.Parse(strArray[0]);
    position.y = float.Parse(strArray[1]);
    enemy.UniqueID = strArray[3];
    enemy.transform.position = position;
    enemy.SetConfig(config);
    enemy.SetSubsetSpeciality(int.Parse(strArray[4]), int.Parse(strArray[5]));
    NetworkHQ.instance.AddEnemy(enemy, strArray[3]);
  }

  /// <summary>
  /// The pawn is always looked up with tag 0. Field 0 is its UID and field 1 the aim direction
  /// index.
  /// </summary>
  private void OnClientReportAimDir(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    NetworkHQ.instance.FindPawn(0, strArray[0]).SetNetworkAimDirection(int.Parse(strArray[1]));
  }

  /// <summary>
  /// The host form carries the pawn tag explicitly. Packets for a pawn that cannot be found are
  /// dropped.
  /// </summary>
  private void OnHostReportAimDir(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    int tag = int.Parse(strArray[0]);
    string UID = strArray[1];
    int index = int.Parse(strArray[2]);
    GamePawn pawn = NetworkHQ.instance.FindPawn(tag, UID);
    if (pawn == null)
      return;
    pawn.SetNetworkAimDirection(index);
  }

  private void OnClientReportPosRot(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    // Fields are player index, two floats and an integer, passed to NetworkHQ in that order.
    NetworkHQ.instance.SetPlayerSpeedAndRotation(int.Parse(strArray[0]), float.Parse(strArray[1]), float.Parse(strArray[2]), int.Parse(strArray[3]));
  }

  private void OnEnemyKilled(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    // Field 0 is the enemy UID. Field 1 is parsed as an integer and passed to DefeatEnemy.
    NetworkHQ.instance.DefeatEnemy(strArray[0], int.Parse(strArray[1]));
  }

  private void OnMissionOutro(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    // The outro focuses on the enemy registered under the UID in field 0.
    GameDirector.instance.NetworkMissionOutro(NetworkHQ.NetworkEnemies[strArray[0]]);
  }

  private void OnResumeOutroSpeed(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    GameDirector.instance.NetworkMissioOutroSpeedUp(NetworkHQ.NetworkEnemies[strArray[0]]);
  }

  private void SpawnChopperBullet(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    // Field 1 is parsed as a float and passed to the chopper's own bullet spawner.
    NetworkHQ.ChopperList[strArray[0]].NetworkSpawnBullet(float.Parse(strArray[1]));
  }

  private void OnChopperDestroyed(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    NetworkHQ.ChopperList[strArray[0]].StartDeathSequence(true);
  }

  /// <summary>
  /// Fields: 0 owner tag, 1 owner ID, 2–3 x and y, 4 a bool, 5–6 integers, 7 a float, 8 weapon
  /// config index, 9 a weapon enum (read only for non-boss owners). Tag 0 means a player whose ID
  /// is an index, and tag 2 a boss keyed in BossList. The local player's own bullets are skipped,
  /// since they were already spawned locally. Bullets from pawns that cannot be found are dropped.
  /// </summary>
  private void SpawnBullet(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    if (int.Parse(strArray[0]) == 0 && int.Parse(strArray[1]) == NetworkHQ.NetworkPlayerIndex)
      return;
    GamePawn gamePawn = null;
    if (strArray[0] != "2")
      gamePawn = NetworkHQ.instance.FindPawn(int.Parse(strArray[0]), strArray[1]);
    if (gamePawn == null && strArray[0] != "2")
      return;
    Vector3 position = Vector3.zero;
    position.x = float.Parse(strArray[2]);
    position.y = float.Parse(strArray[3]);
    // Uses the same depth rule as explosions: y = 4 gives z = 0.15.
    position.z = position.y * 0.05f - 0.05f;
    // Bullets come from a shared pool and are activated before being placed and initialised.
    Bullet bullet = GameDirector.BulletPool.RequestObject();
    bullet.gameObject.SetActive(true);
    bullet.transform.position = position;
    // Only player-owned bullets add to that player's ShotsFired count.
    if (int.Parse(strArray[0]) == 0)
      ++NetworkHQ.NetworkPlayers[int.Parse(strArray[1])].ShotsFired;
    if (strArray[0] == "2")
      bullet.InitBullet(NetworkHQ.BossList[strArray[1]], int.Parse(strArray[8]), bool.Parse(strArray[4]), int.Parse(strArray[5]), int.Parse(strArray[6]), null, float.Parse(strArray[7]), false);
    else
    {
      bullet.InitBullet(gamePawn, int.Parse(strArray[8]), bool.Parse(strArray[4]), int.Parse(strArray[5]), int.Parse(strArray[6]), this.FindWeaponConfig(int.Parse(strArray[8])), (EWeapons) int.Parse(strArray[9]), float.Parse(strArray[7]), true);
      // Bullets from champion pawns travel 1.75 times faster.
      if (gamePawn.IsChampion)
        bullet.SetSpeedScalar(1.75f);
    }
    if (int.Parse(strArray[6]) == 41)
      bullet.AttachParticleEffect("GhostBall_A", 0.0f, 0.0f, 0.0f);
  }

  /// <summary>
  /// An index of -1 means no weapon config and returns null. Any other index reads
  /// CentralHQ.WeaponData directly.
  /// </summary>
  private WeaponConfig FindWeaponConfig(int index)
  {
    if (index == -1)
      return null;
    return CentralHQ.WeaponData[index];
  }

  private void DestroyObjective(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    NetworkHQ.NetworkObjectives[strArray[0]].DestroyObjective();
  }

  /// <summary>
  /// Fields: x, y, z, two spread values, pickup type and UID. The spread is applied only to health
  /// pickups. The pickup is registered under its UID so flash, removal and collection packets can
  /// find it later.
  /// </summary>
  private void SpawnPowerup(string packetParams)
  {
    Vector3 position = Vector3.zero;
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    position.x = float.Parse(strArray[0]);
    position.y = float.Parse(strArray[1]);
    position.z = float.Parse(strArray[2]);
    Pickup pickup = GameDirector.PickupPool.RequestObject();
    pickup.transform.position = position;
    pickup.UniqueID = strArray[6];
    pickup.InitialisePickup((EPickupType) int.Parse(strArray[5]), 3f);
    if ((EPickupType) int.Parse(strArray[5]) == EPickupType.PickupHealth)
      pickup.SetSpread(float.Parse(strArray[3]), float.Parse(strArray[4]));
    NetworkHQ.NetworkPickups.Add(strArray[6], pickup);
  }

  private void OnPowerupCollected(string packetParams)
  {
    // Field 0 is the collecting player's index and field 1 the pickup UID.
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    int networkPlayerIndex = int.Parse(strArray[0]);
    string UID = strArray[1];
    NetworkHQ.instance.ProcessPickupReceived(UID, networkPlayerIndex);
  }

  private void SpawnExplosion(string packetParams)
  {
  }

  /// <summary>
  /// The payload is ignored. Only the objective display is refreshed.
  /// </summary>
  private void CompleteObjective(string packetParams)
  {
    ObjectiveManager.instance.UpdateObjectiveDisplay();
  }

  private void OnPlayerKilled(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    // Field 0 is the index of the player whose death sequence plays.
    NetworkHQ.NetworkPlayers[int.Parse(strArray[0])].ShowDeathSequence();
  }

  private void OnPlayerRevived(string packetParams)
  {
  }

  private void OnPlayerNeedRevive(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    int index = int.Parse(strArray[0]);
    // Field 0 is the index of the downed player who shows the revive prompt.
    NetworkHQ.NetworkPlayers[index].NetworkShowRevivePrompt();
  }

  private void OnPlayerReviveComplete(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    int index = int.Parse(strArray[0]);
    NetworkHQ.NetworkPlayers[index].NetworkReviveComplete();
  }

  /// <summary>
  /// Applies the revive start locally, then sends StartRevive to all clients. Unlike the other
  /// relays, the reporter is not left out, so it also receives the host's confirmation.
  /// </summary>
  private void OnClientReportStartRevive(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    this.OnStartRevive(packetParams);
    NetworkHQ.instance.SendToClients(EGameplayPacketType.StartRevive, strArray[0], strArray[1]);
  }

  /// <summary>
  /// Same as the start report: stop locally, then broadcast EndRevive to every client.
  /// </summary>
  private void OnClientReportStopRevive(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    this.OnStopRevive(packetParams);
    NetworkHQ.instance.SendToClients(EGameplayPacketType.EndRevive, strArray[0], strArray[1]);
  }

  /// <summary>
  /// Field 0 is the reviving player and field 1 the player being revived. The reviver is added to
  /// the target's Reviver.
  /// </summary>
  private void OnStartRevive(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    NetworkHQ.NetworkPlayers[int.Parse(strArray[1])].Reviver.AddNetworkReviver(NetworkHQ.NetworkPlayers[int.Parse(strArray[0])]);
  }

  /// <summary>
  /// Mirrors OnStartRevive: removes the reviver in field 0 from the target in field 1.
  /// </summary>
  private void OnStopRevive(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    NetworkHQ.NetworkPlayers[int.Parse(strArray[1])].Reviver.RemoveNetworkReviver(NetworkHQ.NetworkPlayers[int.Parse(strArray[0])]);
  }

  private void OnPowerupRemoved(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    // Field 0 is the pickup UID that NetworkHQ removes.
    NetworkHQ.instance.RemovePowerup(strArray[0]);
  }

  /// <summary>
  /// Batched update. Entries are separated by ',' and each is "index|a|b". The floats use the
  /// invariant culture, so '.' is always the decimal mark. Example: "0|1.5|-2,1|0|0" gives two
  /// calls, for players 0 and 1, each with a final argument of 0.
  /// </summary>
  private void UpdatePlayerPositionAndRotations(string packetParams)
  {
    string[] playerEntries = packetParams.Split(',');
    for (int index = 0; index < playerEntries.Length; ++index)
    {
      string[] fields = playerEntries[index].Split('|');
      NetworkHQ.instance.SetPlayerSpeedAndRotation(int.Parse(fields[0]), float.Parse(fields[1], System.Globalization.CultureInfo.InvariantCulture), float.Parse(fields[2], System.Globalization.CultureInfo.InvariantCulture), 0);
    }
  }

  private void OnPlayerAbilityUsed(string packetParams)
  {
  }

  /// <summary>
  /// Section 0 holds enemy entries and an optional section 1 holds chopper entries. Chopper data is
  /// read only when there are exactly two sections. Each enemy entry is "uid|a|b". Each chopper
  /// entry is "key|a|b|rotation", and choppers with unknown keys are skipped.
  /// </summary>
  private void UpdateEnemyPositionAndRotations(string packetParams)
  {
    string[] sections = packetParams.Split(NetworkHQ.PacketDelimiter);
    packetParams = sections[0];
    string choppersData = string.Empty;
    if (sections.Length == 2)
      choppersData = sections[1];
    string[] enemyEntries = packetParams.Split(',');
    for (int index = 0; index < enemyEntries.Length; ++index)
    {
      // Entries of six characters or fewer are skipped, which covers empty strings left by
      // trailing separators.
      if (enemyEntries[index].Length > 6)
      {
        string[] fields = enemyEntries[index].Split('|');
        NetworkHQ.instance.SetEnemyPositionAndRotation(fields[0], float.Parse(fields[1], System.Globalization.CultureInfo.InvariantCulture), float.Parse(fields[2], System.Globalization.CultureInfo.InvariantCulture), 0);
      }
    }
    if (choppersData == string.Empty)
      return;
    string[] chopperEntries = choppersData.Split(',');
    for (int index = 0; index < chopperEntries.Length; ++index)
    {
      string[] fields = chopperEntries[index].Split('|');
      if (NetworkHQ.ChopperList.ContainsKey(fields[0]))
      {
        NetworkHQ.ChopperList[fields[0]].SetNetworkPacket(float.Parse(fields[1], System.Globalization.CultureInfo.InvariantCulture), float.Parse(fields[2], System.Globalization.CultureInfo.InvariantCulture), 0);
        NetworkHQ.ChopperList[fields[0]].SetNwRotation(float.Parse(fields[3], System.Globalization.CultureInfo.InvariantCulture));
      }
    }
  }

  /// <summary>
  /// Field 0 names the boss. Only "Stalker" reads further fields: two strings and two floats. The
  /// other bosses spawn with no payload data. Unrecognised names do nothing.
  /// </summary>
  private void SpawnBoss(string packetParams)
  {
    Debug.Log("<B>SPAWNING A BOSS</B>");
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    switch (strArray[0])
    {
      case "Gordon":
        GameDirector.intervalManager.SpawnGordon();
        break;
      case "Yatcha":
        GameDirector.intervalManager.SpawnYatcha();
        break;
      case "OldRamishar":
        GameDirector.intervalManager.SpawnGhostBoss();
        break;
      case "Stalker":
        GameDirector.intervalManager.SpawnStalkerBoss(strArray[1], strArray[2], float.Parse(strArray[3]), float.Parse(strArray[4]));
        break;
      case "Arbyter":
        GameDirector.intervalManager.SpawnArbyter();
        break;
    }
  }

  private void AnimateProp(string packetParams)
  {
  }

  /// <summary>
  /// Field 0 is the player index and field 1 an EPlayerAction value. The ClientReportAction case on
  /// the host also uses this handler.
  /// </summary>
  private void OnPlayerPerformAction(string packetParams)
  {
    string[] strArray = packetParams.Split(NetworkHQ.PacketDelimiter);
    EPlayerAction action = (EPlayerAction) int.Parse(strArray[1]);
    NetworkHQ.NetworkPlayers[int.Parse(strArray[0])].PerformNetworkAction(action);
  }

  private void SpawnObject(string packetParams)
  {
  }

  private void OnObjectDestroyed(string packetParams)
  {
  }

  private void OnObjectiveFailed(string packetParams)
  {
  }

  /// <summary>
  /// The payload is ignored; only the mission-complete display is shown.
  /// </summary>
  private void LevelComplete(string packetParams)
  {
    GameDirector.instance.ShowMissionCompleteDisplay();
  }

  /// <summary>
  /// The payload is ignored; only the mission-failed display is shown.
  /// </summary>
  private void LevelFailed(string packetParams)
  {
    GameDirector.instance.ShowMissionFailedDisplay();
  }
}
