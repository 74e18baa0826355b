using System.Linq;
using UnityEngine;

namespace SuitTailor
{
    /// <summary>
    /// For other mods: the code of every design, and painting a renderer with one.
    /// </summary>
    public static class Api
    {
        public const string SuitName = "Tailored Suit";

        public static string[] GetDesigns(bool includeSaved) =>
            Library.Presets.Concat(includeSaved ? Library.Mine : Enumerable.Empty<Design>())
                .Where(d => d != null).Select(d => d.ToCode()).ToArray();

        public static bool Paint(Renderer renderer, string code)
        {
            if (renderer == null || !Painter.Ready) return false;
            if (!Design.TryParse(code, out var d)) return false;
            // The renderer may be destroyed before the material arrives, so it is checked again.
            // True means the code parsed and the request was queued, not that painting finished.
            Painter.Request(d, m => { if (renderer != null) renderer.sharedMaterial = m; });
            return true;
        }
    }
}
