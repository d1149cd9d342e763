/*
 * Describes radial menus as data assembled through fluent calls: a RadialMenuDef holds a slot
 * count and a list of RadialEntryDef, each placed at a slot index and optionally carrying
 * variants, icons, a submenu or a confirm callback. Entries are found by slot index, not list
 * position, so they may be added in any order. Neither AddEntry nor AtSlot checks for duplicate or
 * out-of-range slots, and GetEntryAtSlot returns the first match. The constructor forces the slot
 * count into the supported set.
 */
using System;
using System.Collections.Generic;

namespace RadialMenuUI {
    public sealed class RadialEntryDef {
        /// <summary>
        /// Consulted lazily by ResolveRuntimeIcon, and only while RuntimeIcon is still null.
        /// </summary>
        private Func<string> _runtimeIconDictionaryProvider;
        public string Id { get; }
        public string Label { get; set; }
        public string IconKey { get; private set; }
        public string IconFile { get; set; }
        public float IconScale { get; private set; } = 1.0f;
        public RadialRuntimeTexture RuntimeIcon { get; private set; }
        public List<RadialVariantDef> Variants { get; } = new List<RadialVariantDef>();
        public bool Enabled { get; set; } = true;
        public bool KeepOpenOnConfirm { get; private set; }
        public int SlotIndex { get; private set; }
        public RadialMenuDef Submenu { get; private set; }
        public Action<RadialMenuResult> ConfirmedAction { get; private set; }

        public RadialEntryDef(string id, int slotIndex) { Id = id; SlotIndex = slotIndex; }
        public RadialEntryDef AddVariant(string id, string label) { Variants.Add(new RadialVariantDef(id, label)); return this; }
        public RadialEntryDef AddVariant(string id, string label, string dictionaryName, string textureName) { Variants.Add(new RadialVariantDef(id, label, new RadialRuntimeTexture(dictionaryName, textureName))); return this; }
        public RadialEntryDef WithIcon(string iconKey) { if (string.IsNullOrWhiteSpace(iconKey)) throw new ArgumentException("Icon key is required.", "iconKey"); IconKey = iconKey; return this; }
        /// <summary>
        /// A zero or negative scale is ignored, and the previous value (1.0 by default) stays.
        /// </summary>
        public RadialEntryDef WithIconScale(float scale) { if (scale > 0f) IconScale = scale; return this; }
        public RadialEntryDef WithRuntimeIcon(string dictionaryName, string textureName) { RuntimeIcon = new RadialRuntimeTexture(dictionaryName, textureName); return this; }
        public RadialEntryDef WithRuntimeIconProvider(Func<string> dictionaryProvider) { _runtimeIconDictionaryProvider = dictionaryProvider != null ? dictionaryProvider : throw new ArgumentNullException("dictionaryProvider"); return this; }
        internal RadialRuntimeTexture ResolveRuntimeIcon() {
            // An explicit RuntimeIcon wins. Otherwise the provider is called on each resolve until
            // it returns a non-blank name, which is then cached in RuntimeIcon so the provider is
            // not called again; that one name serves as both the dictionary and the texture name.
            if (RuntimeIcon != null || _runtimeIconDictionaryProvider == null) return RuntimeIcon;
            string dictionaryName = _runtimeIconDictionaryProvider();
            if (!string.IsNullOrWhiteSpace(dictionaryName)) RuntimeIcon = new RadialRuntimeTexture(dictionaryName, dictionaryName);
            return RuntimeIcon;
        }
        /// <summary>
        /// Each label becomes its own variant with the lower-cased label as its id, so every label
        /// must be non-null; "Pistol" gets the id "pistol".
        /// </summary>
        public RadialEntryDef AddVariants(params string[] labels) { foreach (var label in labels) AddVariant(label.ToLowerInvariant(), label); return this; }
        public RadialEntryDef WithSubmenu(RadialMenuDef submenu) { Submenu = submenu ?? throw new ArgumentNullException("submenu"); return this; }
        public RadialEntryDef AtSlot(int slotIndex) { SlotIndex = slotIndex; return this; }
        public RadialEntryDef OnConfirmed(Action<RadialMenuResult> action) { ConfirmedAction = action ?? throw new ArgumentNullException("action"); return this; }
        public RadialEntryDef KeepOpenAfterConfirm() { KeepOpenOnConfirm = true; return this; }
    }

    public sealed class RadialMenuDef {
        /// <summary>Maximum slot count (for large wheels).</summary>
        public const int MaxSlots = 12;

        /// <summary>
        /// Supported slot counts: 3-10 and 12.
        /// 11 is intentionally rejected.
        /// </summary>
        public static bool IsSupportedSlotCount(int n) {
            return (n >= 3 && n <= 10) || n == MaxSlots;
        }

        public string Id { get; }
        public int SlotCount { get; }
        public List<RadialEntryDef> Entries { get; } = new List<RadialEntryDef>();
        public RadialMenuTheme Theme { get; private set; }
        public RadialMenuDef BackMenu { get; private set; }
        public RadialRuntimeTexture CenterRuntimeIcon { get; private set; }
        public RadialMenuDef(string id, int slotCount = 8) {
            Id = id;
            // Trace of the clamp: 2 or any negative number becomes 3, 11 becomes 10, and 13 or
            // more becomes 12; 3 through 10 and 12 pass unchanged.
            if (!IsSupportedSlotCount(slotCount)) {
                // Clamp invalid values into a supported choice.
                slotCount = slotCount < 3 ? 3
                    : (slotCount > 10 && slotCount < MaxSlots) ? 10
                    : MaxSlots;
            }
            SlotCount = slotCount;
        }
        public RadialMenuDef AddEntry(RadialEntryDef entry) { Entries.Add(entry); return this; }
        public RadialMenuDef WithCenterRuntimeIcon(string dictionaryName, string textureName) {
            // Unlike RadialRuntimeTexture's constructor, a blank name here clears the center icon
            // to null instead of throwing.
            CenterRuntimeIcon = string.IsNullOrWhiteSpace(dictionaryName) || string.IsNullOrWhiteSpace(textureName)
                ? null
                : new RadialRuntimeTexture(dictionaryName, textureName);
            return this;
        }
        public RadialMenuDef WithTheme(RadialMenuTheme theme) { Theme = theme ?? throw new ArgumentNullException("theme"); return this; }
        /// <summary>
        /// Null is accepted and clears the back menu, unlike WithTheme, which rejects null.
        /// </summary>
        public RadialMenuDef WithBackMenu(RadialMenuDef menu) { BackMenu = menu; return this; }
        public RadialEntryDef GetEntryAtSlot(int slot) { for (int i = 0; i < Entries.Count; i++) if (Entries[i].SlotIndex == slot) return Entries[i]; return null; }
    }
}
