// Starts Suit Tailor as its hosts would, on the stand-ins: BepInEx loads the plug-in, MoreCompany
// shows its cosmetics screen, the game starts a round as host, a second player joins and shares a
// suit, and another mod paints a renderer of its own. The painted textures go to OUT as PNGs.
//   dotnet run --project example -- OUT
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using MoreCompany.Cosmetics;
using StandIns;
using SuitTailor;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

var outDir = Path.GetFullPath(args.Length > 0 ? args[0] : "out");
Directory.CreateDirectory(outDir);
StandInScene.Reset(Path.Combine(outDir, "data"));

// Plays frames until the paint jobs have landed, for half a minute at most.
void FramesUntil(Func<bool> done)
{
    var clock = Stopwatch.StartNew();
    while (!done() && clock.Elapsed.TotalSeconds < 30) { Time.RunFrame(); Thread.Sleep(1); }
    if (!done()) throw new TimeoutException("the paint jobs never landed");
}
bool Painted(Renderer r) => r.sharedMaterial != null && r.sharedMaterial.name.StartsWith("SuitTailor");

// 1. BepInEx creates the plug-in.
new GameObject("BepInEx_Manager").AddComponent<Plugin>();

// 2. MoreCompany in the main menu: the cosmetics screen, whose display model shows the worn suit.
CosmeticRegistry.SpawnCosmeticGUI();
var display = CosmeticRegistry.displayGuy.GetComponentsInChildren<SkinnedMeshRenderer>()[0];
FramesUntil(() => Painted(display));

// 3. The game: a round as host (client 0); a second player (client 1) joins.
var round = StandInScene.Round();
Time.RunFrame();
NetworkManager.Singleton.Connect(1);
int tailored = round.unlockablesList.unlockables.FindIndex(u => u.unlockableName == Api.SuitName);

// 4. The local player, and then player 1, switch to the Tailored Suit.
var me = round.allPlayerScripts[0];
var other = round.allPlayerScripts[1];
UnlockableSuit.SwitchSuitForPlayer(me, tailored);
UnlockableSuit.SwitchSuitForPlayer(other, tailored);

// 5. Client 1 shares its suit: the code of a preset.
var presets = Api.GetDesigns(false);
using (var w = new FastBufferWriter(1024, Allocator.Temp))
{
    w.WriteValueSafe(presets[1]);
    NetworkManager.Singleton.CustomMessagingManager.Receive("SuitTailor.Mine", 1, w.ToArray());
}

// 6. Another mod paints a renderer of its own.
var mine = new GameObject("OtherModProp").AddComponent<SkinnedMeshRenderer>();
Api.Paint(mine, presets[2]);

// 7. The painted textures, as PNG files.
FramesUntil(() => Painted(me.thisPlayerModel) && Painted(other.thisPlayerModel) && Painted(mine) && other.thisPlayerModel.sharedMaterial != me.thisPlayerModel.sharedMaterial);
foreach (var (file, r) in new[] { ("local-player.png", me.thisPlayerModel), ("client-1.png", other.thisPlayerModel), ("other-mod.png", (Renderer)mine) })
{
    var path = Path.Combine(outDir, file);
    File.WriteAllBytes(path, ((Texture2D)r.sharedMaterial.GetTexture("_BaseColorMap")).EncodeToPNG());
    Console.WriteLine(path);
}
