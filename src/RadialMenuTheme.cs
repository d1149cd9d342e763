/*
 * Holds a theme's asset names and icon map and turns them into relative file paths: wheel, slice
 * and center assets are joined under AssetRoot, and icons under IconRoot, always with a backslash
 * separator. It also fixes the order in which icon files are warmed. Files for keys named through
 * PrioritizeWarmupIcons come first, then the rest in first-registration order, and each file path
 * is yielded once even when several keys share it. RadialMenuThemes supplies one default theme,
 * built once and shared.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace RadialMenuUI {
    public sealed class RadialMenuTheme {
        /// <summary>
        /// Maps icon key to file name, with keys matched case-insensitively; re-registering a key
        /// replaces its file.
        /// </summary>
        private readonly Dictionary<string, string> _icons = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// First-registration order of keys, kept separately because Dictionary enumeration order
        /// is not guaranteed; a re-registered key keeps its original position.
        /// </summary>
        private readonly List<string> _iconRegistrationOrder = new List<string>();
        private readonly List<string> _warmupPriorityKeys = new List<string>();
        /// <summary>
        /// Rejects repeated priority keys case-insensitively, while the list beside it keeps their
        /// order.
        /// </summary>
        private readonly HashSet<string> _warmupPriorityKeySet =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public string Id { get; }
        public string BaseDirectory { get; set; } = string.Empty;
        public string AssetRoot { get; set; } = "skins\\default";
        public string IconRoot { get; set; } = string.Empty;
        public string ReferenceFile { get; set; } = "segment_8slots.png";
        public string WheelFullPattern { get; set; } = "generated\\wheel_full_{0}.png";
        public string SlotSlicePattern { get; set; } = "generated\\segment_{0}_slot_{1}.png";
        public string CenterBackgroundFile { get; set; } = "center\\center_bg.png";
        public string ArrowLeftFile { get; set; } = "center\\arrow_left.png";
        public string ArrowRightFile { get; set; } = "center\\arrow_right.png";
        public string DotActiveFile { get; set; } = "center\\dot_active.png";
        public string DotInactiveFile { get; set; } = "center\\dot_inactive.png";
        public Color WheelTint { get; set; } = Color.White;
        public Color HoverTint { get; set; } = Color.White;
        /// <summary>
        /// These defaults are read from RadialMenuConfig each time a theme is constructed.
        /// </summary>
        public Color IconNormalTint { get; set; } = RadialMenuConfig.TintIconNormal;
        public Color IconHoverTint { get; set; } = RadialMenuConfig.TintIconHover;
        public Color IconDisabledTint { get; set; } = RadialMenuConfig.TintIconDisabled;
        public Color HubBackgroundTint { get; set; } = Color.White;
        public float? WheelBaseAlpha { get; set; }
        public float? IconRadiusW { get; set; }
        public float? IconWidthW { get; set; }
        public float? HubBackgroundAlpha { get; set; }
        public float? CenterRuntimeIconScale { get; set; }
        public float? RuntimeIconOverlayX { get; set; }
        public float? RuntimeIconOverlayY { get; set; }
        public float? RuntimeIconOverlayWidthW { get; set; }
        public float? CenterRuntimeIconOffsetRatio { get; set; }
        public float? CenterTextOffsetRatio { get; set; }
        public float? CenterLabelScale { get; set; }
        public float? CenterVariantScale { get; set; }
        public Color CenterTextTint { get; set; } = Color.White;
        public Color CenterDisabledTextTint { get; set; } = Color.FromArgb(185, 185, 185);

        public RadialMenuTheme(string id) {
            if (string.IsNullOrWhiteSpace(id)) throw new ArgumentException("Theme id is required.", "id");
            Id = id;
        }

        public RadialMenuTheme WithAssetRoot(string assetRoot) {
            AssetRoot = assetRoot ?? throw new ArgumentNullException("assetRoot");
            return this;
        }
        public RadialMenuTheme WithIconRoot(string iconRoot) {
            IconRoot = iconRoot ?? throw new ArgumentNullException("iconRoot");
            return this;
        }
        public RadialMenuTheme RegisterIcon(string key, string fileName) {
            if (string.IsNullOrWhiteSpace(key)) throw new ArgumentException("Icon key is required.", "key");
            if (string.IsNullOrWhiteSpace(fileName)) throw new ArgumentException("Icon file is required.", "fileName");
            if (!_icons.ContainsKey(key)) _iconRegistrationOrder.Add(key);
            _icons[key] = fileName;
            return this;
        }
        /// <summary>
        /// Keys whose icon assets should enter the runtime cache before the rest of
        /// the theme icon set.
        /// </summary>
        public RadialMenuTheme PrioritizeWarmupIcons(params string[] keys) {
            if (keys == null) return this;
            for (int i = 0; i < keys.Length; i++) {
                string k = keys[i];
                // Blank and repeated keys are dropped. A key need not be registered yet, because
                // the lookup happens only when the warmup sequences are enumerated.
                if (string.IsNullOrWhiteSpace(k) || !_warmupPriorityKeySet.Add(k)) continue;
                _warmupPriorityKeys.Add(k);
            }
            return this;
        }
        internal IEnumerable<string> PriorityIconFilesForWarmup() {
            HashSet<string> yielded =
                new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < _warmupPriorityKeys.Count; i++) {
                string fn;
                // Priority keys with no registered icon are skipped, and keys that share a file
                // yield it once: in GtaWeapons, prioritizing both "hold" and "vehicle" yields
                // wheel_support_transport.png a single time.
                if (!_icons.TryGetValue(_warmupPriorityKeys[i], out fn) || !yielded.Add(fn)) continue;
                yield return CombinePath(IconRoot, fn);
            }
        }
        internal IEnumerable<string> RegisteredIconFilesInWarmupOrder() {
            HashSet<string> yielded =
                new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < _warmupPriorityKeys.Count; i++) {
                string fn;
                if (!_icons.TryGetValue(_warmupPriorityKeys[i], out fn) || !yielded.Add(fn)) continue;
                yield return CombinePath(IconRoot, fn);
            }
            // The registration pass shares the yielded set with the priority pass, so a
            // prioritized file is not repeated here.
            for (int i = 0; i < _iconRegistrationOrder.Count; i++) {
                string fn;
                if (!_icons.TryGetValue(_iconRegistrationOrder[i], out fn) || !yielded.Add(fn)) continue;
                yield return CombinePath(IconRoot, fn);
            }
        }
        public bool TryResolveIcon(string key, out string fileName) {
            // A blank key fails with a null file name; a found key returns its file joined under
            // IconRoot.
            if (string.IsNullOrWhiteSpace(key)) { fileName = null; return false; }
            if (!_icons.TryGetValue(key, out fileName)) return false;
            fileName = CombinePath(IconRoot, fileName);
            return true;
        }

        internal string ReferencePath { get { return AssetPath(ReferenceFile); } }
        internal string CenterBackgroundPath { get { return AssetPath(CenterBackgroundFile); } }
        internal string ArrowLeftPath { get { return AssetPath(ArrowLeftFile); } }
        internal string ArrowRightPath { get { return AssetPath(ArrowRightFile); } }
        internal string DotActivePath { get { return AssetPath(DotActiveFile); } }
        internal string DotInactivePath { get { return AssetPath(DotInactiveFile); } }
        /// <summary>
        /// In the patterns, {0} is the slot count and, in SlotSlicePattern, {1} is the slot; with
        /// the defaults, 8 slots gives skins\default\generated\wheel_full_8.png.
        /// </summary>
        internal string WheelFullFile(int slotCount) { return AssetPath(String.Format(WheelFullPattern, slotCount)); }
        internal string SlotSliceFile(int slotCount, int slot) { return AssetPath(String.Format(SlotSlicePattern, slotCount, slot)); }
        internal string RuntimeIconSlotSliceFile(int slotCount, int slot) {
            string f = String.Format(SlotSlicePattern, slotCount, slot);
            int i = f.LastIndexOf('.');
            // Inserts the suffix before the last dot: generated\segment_8_slot_3.png becomes
            // generated\segment_8_slot_3_runtime.png, and a name with no dot gets the suffix
            // appended.
            f = i >= 0 ? f.Insert(i, "_runtime") : f + "_runtime";
            return AssetPath(f);
        }

        private string AssetPath(string relativeFile) { return CombinePath(AssetRoot, relativeFile); }
        private static string CombinePath(string root, string relativeFile) {
            // An empty root leaves the relative path unchanged; otherwise separators are trimmed
            // at the join so exactly one backslash remains, so skins\default\icons\ plus /a.png
            // gives skins\default\icons\a.png.
            if (String.IsNullOrEmpty(root)) return relativeFile;
            return root.TrimEnd(new char[] { '\\', '/' }) + "\\" + relativeFile.TrimStart(new char[] { '\\', '/' });
        }
    }

    public static class RadialMenuThemes {
        /// <summary>
        /// Built once when the class initializes and shared by every caller, so changes made
        /// through its setters are seen everywhere.
        /// </summary>
        public static RadialMenuTheme GtaWeapons { get; } = BuildGtaWeapons();
        private static RadialMenuTheme BuildGtaWeapons() {
            // Icons resolve under skins\default\icons, while wheel, slice and center assets
            // resolve under skins\default.
            return new RadialMenuTheme("gta_weapons")
                                          .WithAssetRoot("skins\\default")
                                          .WithIconRoot("skins\\default\\icons")
                                          .RegisterIcon("attack", "wheel_squad_attack.png")
                                          .RegisterIcon("goto", "wheel_squad_goto.png")
                                          .RegisterIcon("regroup", "wheel_category_squad.png")
                                          .RegisterIcon("hold", "wheel_support_transport.png")
                                          .RegisterIcon("flee", "wheel_operation_driveby.png")
                                          .RegisterIcon("none", "wheel_category_debug.png")
                                          .RegisterIcon("submenu", "wheel_category_take_control.png")
                                          .RegisterIcon("vehicle", "wheel_support_transport.png")
                                          .RegisterIcon("radio", "wheel_activity_phone.png")
                                          .RegisterIcon("settings", "wheel_category_orders.png");
        }
    }
}
