/*
 * Declares the result record passed to the two selection delegate types. It also declares direct
 * P/Invoke bindings into ScriptHookV.dll for creating and drawing textures.
 */
using System.Runtime.InteropServices;
using GTA;
using GTA.Native;
using GTA.UI;

namespace RadialMenuUI
{
    public struct RadialMenuResult
    {
        public string MenuId;
        public string EntryId;
        public string EntryLabel;
        public int SlotIndex;
        public string VariantId;
        public string VariantLabel;
        public int VariantIndex;
    }

    public delegate void RadialMenuResultHandler(RadialMenuResult result);
    public delegate void RadialMenuSelectionChangedHandler(RadialMenuResult preview);

    #region ScriptHookV.dll Native Import Fallback

    internal static class ScriptHookVNative
    {
        /// <summary>
        /// ExactSpelling makes the runtime look up the entry name exactly as written, with no
        /// suffix variants. CreateTexture returns an int id, and DrawTexture takes such an id as
        /// its first argument.
        /// </summary>
        [DllImport("ScriptHookV.dll", EntryPoint = "?createTexture@@YAHPEBD@Z", ExactSpelling = true)]
        public static extern int CreateTexture(string filename);

        [DllImport("ScriptHookV.dll", EntryPoint = "?drawTexture@@YAXHHHHMMMMMMMMMMMM@Z", ExactSpelling = true)]
        public static extern void DrawTexture(int id, int instance, int level, int time,
            float sizeX, float sizeY, float centerX, float centerY,
            float posX, float posY, float rotation, float scaleFactor,
            float colorR, float colorG, float colorB, float colorA);
    }

    #endregion
}
