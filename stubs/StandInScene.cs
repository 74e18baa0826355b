// Stand-in for the game's scene, which is not written: builds what it would hold for the
// example and the tests - the suits (the default one with a blank placeholder texture), the
// players with their renderers and Netcode as host - and clears the world for a fresh start.
using System.Linq;
using GameNetcodeStuff;
using MoreCompany.Cosmetics;
using Unity.Netcode;
using UnityEngine;

namespace StandIns
{
    public static class StandInScene
    {
        /// <summary>A world as a new game start finds it: no objects, no round, no network, the given data folder.</summary>
        public static void Reset(string dataPath)
        {
            foreach (var o in Object.live.ToList()) o.destroyed = true;
            Object.live.Clear();
            StartOfRound.Instance = null;
            GameNetworkManager.Instance = null;
            NetworkManager.Singleton = null;
            CosmeticRegistry.cosmeticGUIGlobalScale = null;
            CosmeticRegistry.displayGuy = null;
            RenderTexture.active = null;
            GUIUtility.systemCopyBuffer = "";
            Application.openedURL = null;
            Application.persistentDataPath = dataPath;
        }

        /// <summary>An HDRP suit material on a blank 1024x1024 placeholder texture.</summary>
        public static Material SuitMaterial(string name)
        {
            var tex = new Texture2D(1024, 1024) { name = name + "Tex" };
            var px = tex.GetPixels32();
            for (int i = 0; i < px.Length; i++) px[i] = new Color32(255, 255, 255, 255);
            tex.SetPixels32(px);
            var m = new Material(Shader.Find("HDRP/Lit")) { name = name, shaderKeywords = new[] { "_DOUBLESIDED_ON", "_MASKMAP", "_NORMALMAP" } };
            m.SetTexture("_BaseColorMap", tex);
            m.SetTexture("_EmissiveColorMap", null);
            m.SetColor("_EmissiveColor", Color.black);
            m.SetFloat("_DoubleSidedEnable", 1f);
            m.SetFloat("_CullMode", 0f);
            m.SetFloat("_CullModeForward", 0f);
            return m;
        }

        /// <summary>
        /// A round with Netcode as host (client 0): a ship light, the unlocked default suit and a
        /// green one as unlockables, and one player per client, the first local. Start runs on the next frame.
        /// </summary>
        public static StartOfRound Round(int players = 2)
        {
            var nm = new GameObject("NetworkManager").AddComponent<NetworkManager>();
            nm.StartHost();
            var def = SuitMaterial("DefaultPlayerSuit");
            var list = new UnlockablesList();
            list.unlockables.Add(new UnlockableItem { unlockableName = "Cozy lights" });
            list.unlockables.Add(new UnlockableItem { unlockableName = "Orange suit", suitMaterial = def, alreadyUnlocked = true });
            list.unlockables.Add(new UnlockableItem { unlockableName = "Green suit", suitMaterial = SuitMaterial("GreenSuit"), alreadyUnlocked = true });
            var sor = new GameObject("StartOfRound").AddComponent<StartOfRound>();
            sor.unlockablesList = list;
            sor.allPlayerScripts = new PlayerControllerB[players];
            for (int i = 0; i < players; i++)
            {
                var p = sor.allPlayerScripts[i] = new GameObject("Player" + i).AddComponent<PlayerControllerB>();
                p.actualClientId = (ulong)i;
                p.isPlayerControlled = true;
                p.currentSuitID = 1;
                p.thisPlayerModel = Body("LOD1", p, def);
                p.thisPlayerModelLOD1 = Body("LOD2", p, def);
                p.thisPlayerModelLOD2 = Body("LOD3", p, def);
                p.thisPlayerModelArms = Body("Arms", p, def);
            }
            new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>().localPlayerController = sor.allPlayerScripts[0];
            return sor;
        }

        static SkinnedMeshRenderer Body(string name, PlayerControllerB p, Material m)
        {
            var r = new GameObject(name).AddComponent<SkinnedMeshRenderer>();
            r.transform.SetParent(p.transform);
            r.sharedMaterial = m;
            return r;
        }
    }
}
