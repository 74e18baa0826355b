// Stand-in for the game's own classes that the plug-in patches and reads: the round, its
// unlockables and rack suits, the players, corpses and masked enemies. The patched methods do
// what they do in the game, on the stand-in renderers.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public class StartOfRound : MonoBehaviour
{
    public static StartOfRound Instance;
    public UnlockablesList unlockablesList;
    public PlayerControllerB[] allPlayerScripts;

    /// <summary>The round begins: every unlocked suit is put on the rack.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start()
    {
        Instance = this;
        var list = unlockablesList.unlockables;
        for (int i = 0; i < list.Count; i++)
            if (list[i].suitMaterial != null && list[i].alreadyUnlocked)
            {
                var suit = new GameObject("ChangeSuit").AddComponent<UnlockableSuit>();
                suit.syncedSuitID.Value = i;
                suit.suitRenderer = new GameObject("SuitRenderer").AddComponent<SkinnedMeshRenderer>();
                suit.suitRenderer.transform.SetParent(suit.transform);
            }
        PositionSuitsOnRack();
    }

    /// <summary>Lines the suits up on the rack, each shown in its unlockable's material.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PositionSuitsOnRack()
    {
        foreach (var s in FindObjectsOfType<UnlockableSuit>())
            s.suitRenderer.sharedMaterial = unlockablesList.unlockables[s.syncedSuitID.Value].suitMaterial;
    }
}

public class UnlockablesList : ScriptableObject
{
    public List<UnlockableItem> unlockables = new List<UnlockableItem>();
}

[System.Serializable]
public class UnlockableItem
{
    public string unlockableName;
    public Material suitMaterial;
    public bool alreadyUnlocked, hasBeenMoved;
    public Vector3 placedPosition, placedRotation;
}

public class UnlockableSuit : MonoBehaviour
{
    public NetworkVariable<int> syncedSuitID = new NetworkVariable<int>();
    public SkinnedMeshRenderer suitRenderer;

    /// <summary>The player puts the suit on: its id is kept and its material goes on every body renderer.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void SwitchSuitForPlayer(PlayerControllerB player, int suitID, bool playAudio = true)
    {
        var m = StartOfRound.Instance.unlockablesList.unlockables[suitID].suitMaterial;
        foreach (var r in new[] { player.thisPlayerModel, player.thisPlayerModelLOD1, player.thisPlayerModelLOD2, player.thisPlayerModelArms })
            r.sharedMaterial = m;
        player.currentSuitID = suitID;
    }
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance;
    public PlayerControllerB localPlayerController;
    void Awake() => Instance = this;
}

public class DeadBodyInfo : MonoBehaviour { }

public class MaskedPlayerEnemy : MonoBehaviour
{
    public PlayerControllerB mimickingPlayer;
    public SkinnedMeshRenderer rendererLOD0, rendererLOD1, rendererLOD2;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetSuit(int suitId)
    {
        var m = StartOfRound.Instance.unlockablesList.unlockables[suitId].suitMaterial;
        rendererLOD0.sharedMaterial = rendererLOD1.sharedMaterial = rendererLOD2.sharedMaterial = m;
    }
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : MonoBehaviour
    {
        public ulong actualClientId;
        public int currentSuitID;
        public bool isPlayerControlled, isPlayerDead;
        public SkinnedMeshRenderer thisPlayerModel, thisPlayerModelLOD1, thisPlayerModelLOD2, thisPlayerModelArms;
        public DeadBodyInfo deadBody;

        /// <summary>Leaves a corpse whose body wears the material of the player's suit.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SpawnDeadBody()
        {
            deadBody = new GameObject("PlayerRagdoll").AddComponent<DeadBodyInfo>();
            var body = new GameObject("LOD1").AddComponent<SkinnedMeshRenderer>();
            body.transform.SetParent(deadBody.transform);
            body.sharedMaterial = StartOfRound.Instance.unlockablesList.unlockables[currentSuitID].suitMaterial;
        }
    }
}
