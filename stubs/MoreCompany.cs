// Stand-in for the MoreCompany mod: its cosmetics screen as the Suits tab finds it, with the
// menu's display model wearing the menu's own copy of the suit material.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

namespace MoreCompany.Cosmetics
{
    public class CosmeticRegistry
    {
        public static Transform cosmeticGUIGlobalScale;
        public static GameObject displayGuy;

        /// <summary>Builds the cosmetics screen in the main menu.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SpawnCosmeticGUI()
        {
            var gui = Node("TestOverlay(Clone)", null, 1920, 1080);
            cosmeticGUIGlobalScale = Node("GlobalScale", gui, 1920, 1080);
            var screen = Node("CosmeticsScreen", cosmeticGUIGlobalScale, 1000, 600);
            foreach (var n in new[] { "CosmeticsHolderBG", "CosmeticsHolderBorder", "Scrollbar", "CosmeticsHolder", "EnableButton", "DisableButton" })
                Node(n, screen, 100, 30);
            var label = Node("DisableCosmeticsText", screen, 200, 30).gameObject.AddComponent<TextMeshProUGUI>();
            label.font = new TMP_FontAsset { name = "3270-Regular SDF" };
            label.text = "Cosmetics disabled";
            var model = new GameObject("ScavengerModel");
            model.transform.SetParent(Node("ObjectHolder", screen, 300, 500));
            var suit = StandIns.StandInScene.SuitMaterial("MenuPlayerSuit");
            foreach (var n in new[] { "LOD1", "LOD2", "LOD3" })
            {
                var r = new GameObject(n).AddComponent<SkinnedMeshRenderer>();
                r.transform.SetParent(model.transform);
                r.sharedMaterial = suit;
            }
            displayGuy = model;
        }

        static Transform Node(string name, Transform parent, float w, float h)
        {
            var rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rt.SetParent(parent, false);
            rt.sizeDelta = new Vector2(w, h);
            return rt;
        }
    }
}
