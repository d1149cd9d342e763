/*
 * Runs the radial menu's state machine. Open sets the current menu and resets hover and input.
 * Update must then run once per frame while open: it reads input in a fixed priority order, maps
 * the stick angle to a slot, and asks the view to draw. Submenus push a NavigationFrame so that
 * going back restores the parent's menu, theme, hover and variant choices. Confirmed variants are
 * remembered per menu and entry across openings. The controller owns the asset cache and shares it
 * with the view. It also forwards texture warm-up, where QueueWarmup is called once and
 * WarmupOneTexture is called each frame.
 */
using System;
using System.Collections.Generic;

namespace RadialMenuUI
{
    /// <summary>Menu roue : overlay + input. Réutilisable via RadialMenuDef + callbacks.</summary>
    public sealed class RadialMenuController
    {
        /// <summary>
        /// Frontend sound names, all played from SoundSet.
        /// </summary>
        private const string SoundNav    = "NAV_UP_DOWN";
        private const string SoundSelect = "SELECT";
        private const string SoundSet    = "HUD_FRONTEND_DEFAULT_SOUNDSET";

        /// <summary>
        /// While false, stick input is read but does not move the hover. Open clears the flag and
        /// the first frame without a direction sets it, so a stick still held when the menu opens
        /// does not select a slot. Submenu and back transitions set it at once.
        /// </summary>
        private bool _hoverArmed;

        public event RadialMenuResultHandler ResultConfirmed;
        public event RadialMenuSelectionChangedHandler SelectionChanged;
        public event Action<RadialMenuDef> MenuChanged;

        /// <summary>
        /// Snapshot of a parent level, pushed by OpenSelectedSubmenu or Open and popped by
        /// ReturnToParent.
        /// </summary>
        private sealed class NavigationFrame
        {
            public RadialMenuDef Menu;
            public RadialMenuTheme Theme;
            public int HoveredSlot;
            public int[] VariantIndexes;
        }

        /// <summary>
        /// The most recently constructed controller.
        /// </summary>
        public static RadialMenuController Active { get; private set; }

        public RadialMenuDef       Current      { get; private set; }
        public RadialMenuTheme     CurrentTheme { get; private set; }
        public bool IsOpen           { get; private set; }
        public int  HoveredSlot      { get; private set; } = -1;
        public int  NavigationDepth  { get { return _parents.Count; } }
        public int  OpenedAtGameTime { get; private set; }
        public bool PressedThisFrame { get; private set; }
        public float LastInputAngleDeg { get; private set; }
        public float LastInputMagnitude { get; private set; }

        private readonly IRadialMenuInput     _input;
        private readonly RadialMenuView       _view;
        private readonly RadialMenuAssets     _assets = new RadialMenuAssets();
        private readonly Stack<NavigationFrame> _parents = new Stack<NavigationFrame>();

        // Index de variante sélectionnée par slot (uniquement pour les entrées avec variantes).
        // Persistant tant que le menu est ouvert ; reset à l'ouverture.
        private readonly int[] _variantIndexBySlot = new int[RadialMenuDef.MaxSlots];
        /// <summary>
        /// Variant ids last confirmed, keyed by VariantMemoryKey. Never cleared, so choices survive
        /// closing and reopening.
        /// </summary>
        private readonly Dictionary<string, string> _lastConfirmedVariantByEntry =
            new Dictionary<string, string>(StringComparer.Ordinal);

        public RadialMenuController(IRadialMenuInput input)
        {
            _input  = input;
            _view   = new RadialMenuView(_assets);
            Active  = this;
        }

        /// <summary>Au chargement du plugin : met en file toutes les textures (warm-up).</summary>
        public void QueueWarmup(RadialMenuTheme theme)
        {
            // Must be called before WarmupOneTexture; otherwise the queue is empty and nothing is
            // created.
            _assets.QueueWarmup(theme);
        }

        /// <summary>Appelé à chaque frame script tant que des textures attendent.</summary>
        public void WarmupOneTexture()
        {
            _assets.WarmupOneTexture();
        }

        /// <summary>Draws the wheel without input.</summary>
        public void DebugDraw()
        {
            // Runs even when the menu is not open, without reading any input.
            if (Current == null) return;
            _assets.Load(CurrentTheme);
            _view.Draw(this);
        }

        public void Open(RadialMenuDef def)
        {
            // A null menu or one with no entries leaves the state unchanged, including IsOpen.
            if (def == null || def.Entries.Count == 0)
            {
                RadialMenuDiagnostics.Write("[radial] open refusé : def vide"); return;
            }
            Current = def;
            // Menus without a theme use GtaWeapons.
            CurrentTheme = def.Theme ?? RadialMenuThemes.GtaWeapons;
            _parents.Clear();
            // A BackMenu gives a menu opened directly a parent to go back to. Its frame has no
            // hover and all variants at index 0.
            if (def.BackMenu != null)
            {
                _parents.Push(new NavigationFrame {
                    Menu         = def.BackMenu,
                    Theme        = def.BackMenu.Theme ?? CurrentTheme,
                    HoveredSlot  = -1,
                    VariantIndexes = new int[RadialMenuDef.MaxSlots]
                });
                RadialMenuDiagnostics.Write("[radial] direct child menu=" + def.Id + " back=" + def.BackMenu.Id);
            }
            HoveredSlot = -1;
            _hoverArmed = false;
            _input.ResetForOpen();
            // All variants go back to index 0, then the ones confirmed earlier are put back.
            Array.Clear(_variantIndexBySlot, 0, _variantIndexBySlot.Length);
            RestoreConfirmedVariants(def);
            OpenedAtGameTime = GTA.Game.GameTime;
            IsOpen = true;
            RadialMenuDiagnostics.Write(string.Format("[radial] open menu={0} entries={1}", def.Id, def.Entries.Count));
            RadialMenuDiagnostics.Write("[radial] theme menu=" + def.Id + " id=" + CurrentTheme.Id +
                " source=" + (def.Theme != null ? "menu" : "default"));
            RadialMenuDiagnostics.Write(string.Format("[radial] visual idle hover=-1 bgAlpha={0:F2}",
                RadialMenuConfig.WheelBaseAlpha));
            // The vertical radius is derived from the horizontal one: 0.106 times 16/9 is about
            // 0.188.
            float iconRadiusX = CurrentTheme.IconRadiusW ?? RadialMenuConfig.IconRadiusW;
            RadialMenuDiagnostics.Write(string.Format("[radial] icon geometry center=({0:F3},",
                    RadialMenuConfig.WheelCenterX) +
                string.Format("{0:F3}) radiusX={1:F3} ", RadialMenuConfig.WheelCenterY, iconRadiusX) +
                string.Format("radiusY={0:F3} ", iconRadiusX * RadialMenuConfig.AspectRatio) +
                string.Format("aspect={0:F3}", RadialMenuConfig.AspectRatio));
        }

        /// <summary>
        /// Swaps the menu contents in place. The theme, parent stack and input state are kept,
        /// while hover and variant indexes are reset.
        /// </summary>
        public void ReplaceCurrent(RadialMenuDef def)
        {
            if (!IsOpen || def == null) return;
            Current = def;
            Array.Clear(_variantIndexBySlot, 0, _variantIndexBySlot.Length);
            RestoreConfirmedVariants(def);
            HoveredSlot = -1;
            _hoverArmed = false;
            RadialMenuDiagnostics.Write(string.Format("[radial] replace menu={0} entries={1}",
                def.Id, def.Entries.Count));
        }

        public void Update()
        {
            if (!IsOpen) return;
            PressedThisFrame = false;

            // Order matters: back wins over cancel, and cancel wins over submenu. Going back at
            // the root closes the menu without drawing that frame.
            if (_input.BackToParentPressed())
            {
                if (ReturnToParent())
                {
                    DrawCurrentFrame();
                    return;
                }
                Close();
                return;
            }
            if (_input.CancelPressed()) { CancelAndClose(); return; }

            // If there is no submenu to open, the rest of the frame still runs.
            if (_input.OpenSubmenuPressed() && OpenSelectedSubmenu())
            {
                DrawCurrentFrame();
                return;
            }

            if (_input.NextVariantPressed()) CycleVariant(+1);
            else if (_input.PrevVariantPressed()) CycleVariant(-1);
            // A confirm press is only recorded here for the caller or view; Update itself never
            // calls ConfirmAndClose.
            if (_input.ConfirmPressed()) PressedThisFrame = true;

            float angle, magnitude;
            if (_input.TryGetDirection(out angle, out magnitude))
            {
                LastInputAngleDeg = angle;
                LastInputMagnitude = magnitude;
                // The direction is stored for display even while hover is not armed.
                if (_hoverArmed)
                    UpdateHover(SlotFromAngle(angle, Current.SlotCount));
            }
            else if (!_hoverArmed)
            {
                _hoverArmed = true;
                RadialMenuDiagnostics.Write("[radial] hover armed");
            }

            DrawCurrentFrame();
        }

        /// <summary>Valide l'entrée courante : ferme (sauf KeepOpenOnConfirm) puis notifie les listeners.
        ///            Avec raiseEvent=false, la fermeture est identique mais ResultConfirmed n'est pas déclenché
        ///            (déjà fait par l'appelant).</summary>
        public bool ConfirmAndClose(bool raiseEvent = true)
        {
            // An empty or disabled slot is refused with an error sound and returns false. A slot
            // with a submenu opens the submenu instead of confirming. Otherwise the variant is
            // remembered, then the entry's own action runs, with its exceptions logged. The menu
            // then closes unless KeepOpenOnConfirm is set. With raiseEvent false the action still
            // runs, but the select sound and ResultConfirmed are skipped.
            if (!IsOpen) return false;
            RadialEntryDef entry = Current.GetEntryAtSlot(HoveredSlot);
            if (entry == null)
            {
                GTA.Audio.PlaySoundFrontendAndForget("ERROR", SoundSet);
                RadialMenuDiagnostics.Write(string.Format("[radial] confirm refusé : slot {0} vide", HoveredSlot));
                return false;
            }
            if (!entry.Enabled)
            {
                GTA.Audio.PlaySoundFrontendAndForget("ERROR", SoundSet);
                RadialMenuDiagnostics.Write("[radial] confirm refusé : " + entry.Id + " désactivé");
                return false;
            }
            if (entry.Submenu != null)
            {
                RadialMenuDiagnostics.Write("[radial] confirm opens submenu: " + entry.Id);
                return OpenSelectedSubmenu();
            }

            RememberConfirmedVariant(entry);
            RadialMenuResult result = BuildResult(entry);
            if (entry.ConfirmedAction != null)
            {
                try
                {
                    entry.ConfirmedAction(result);
                }
                catch (Exception ex)
                {
                    RadialMenuDiagnostics.Write("[radial] action locale échouée menu=" + result.MenuId +
                                                " entry=" + result.EntryId + " error=" + ex.GetType().Name);
                }
            }
            // Closing happens before ResultConfirmed, so handlers see IsOpen already false unless
            // the entry keeps the menu open.
            if (!entry.KeepOpenOnConfirm) Close();

            if (!raiseEvent) return true;

            GTA.Audio.PlaySoundFrontendAndForget(SoundSelect, SoundSet);
            if (ResultConfirmed != null) ResultConfirmed(result);
            return true;
        }

        public void CancelAndClose()
        {
            if (!IsOpen) return;
            RadialMenuDiagnostics.Write("[radial] cancel");
            Close();
        }

        /// <summary>Sous-menu → retour au parent ; racine → false.
        ///            True = handled.</summary>
        public bool GoBack()
        {
            // Unlike the back input in Update, this never closes the menu at the root; it just
            // returns false.
            if (!IsOpen) return false;
            return ReturnToParent();
        }

        // --- API DEBUG — ne passe PAS par l'input réel ---

        /// <summary>Prépare le menu courant sans exiger l'appui maintenu d'une touche.</summary>
        public void DebugEnsureOpen(RadialMenuDef def)
        {
            // IsOpen is not set here. Backdating by OpenAnimMs + 1, 121 ms with the default, makes
            // the opening animation appear already finished.
            if (def == null) return;
            Current = def;
            CurrentTheme = def.Theme ?? RadialMenuThemes.GtaWeapons;
            // Recule l'horodatage d'ouverture pour sauter l'animation.
            OpenedAtGameTime = GTA.Game.GameTime - RadialMenuConfig.OpenAnimMs - 1;
        }

        /// <summary>Force le slot hover sans passer par le stick.</summary>
        public void DebugSetHovered(int slot)
        {
            // -1 is accepted to clear the hover; other out-of-range slots are ignored.
            if (slot < -1 || Current == null || slot >= Current.SlotCount) return;
            HoveredSlot = slot;
        }

        private void Close()
        {
            // Current, CurrentTheme and the variant memory stay set; only the open state, stack,
            // hover and press are reset.
            RadialMenuDiagnostics.Write(string.Format("[radial] visual close previousHover={0}", HoveredSlot));
            IsOpen = false;
            _parents.Clear();
            HoveredSlot = -1;
            PressedThisFrame = false;
        }

        private bool OpenSelectedSubmenu()
        {
            RadialEntryDef entry = Current.GetEntryAtSlot(HoveredSlot);
            if (entry?.Submenu == null || !entry.Enabled)
            {
                RadialMenuDiagnostics.Write(string.Format("[radial] submenu open refusé menu={0} slot={1} reason={2}",
                    Current.Id, HoveredSlot, entry?.Submenu == null ? "none" : "disabled"));
                return false;
            }

            // A copy is needed because _variantIndexBySlot is cleared for the child below;
            // otherwise the parent's choices would be lost.
            int[] savedVariants = new int[_variantIndexBySlot.Length];
            Array.Copy(_variantIndexBySlot, savedVariants, savedVariants.Length);
            _parents.Push(new NavigationFrame {
                Menu  = Current,
                Theme = CurrentTheme,
                HoveredSlot = HoveredSlot,
                VariantIndexes = savedVariants
            });
            string parentId = Current.Id;
            Current = entry.Submenu;
            // A submenu without its own theme inherits the parent's.
            CurrentTheme = entry.Submenu.Theme ?? CurrentTheme;
            HoveredSlot = -1;
            // Hover is armed at once. ResetForOpen is called on the input here, whereas
            // ReturnToParent does not call it.
            _hoverArmed = true;
            _input.ResetForOpen();
            Array.Clear(_variantIndexBySlot, 0, _variantIndexBySlot.Length);
            RestoreConfirmedVariants(Current);
            OpenedAtGameTime = GTA.Game.GameTime;

            GTA.Audio.PlaySoundFrontendAndForget(SoundSelect, SoundSet);
            RadialMenuDiagnostics.Write("[radial] submenu open parent=" + parentId + " entry=" + entry.Id + " " +
                                        string.Format("menu={0} slots={1} theme={2} ", Current.Id, Current.SlotCount,
                                        CurrentTheme.Id) + string.Format("depth={0} inputArmed=true", NavigationDepth));
            if (MenuChanged != null) MenuChanged(Current);
            return true;
        }

        private bool ReturnToParent()
        {
            if (_parents.Count == 0)
            {
                RadialMenuDiagnostics.Write("[radial] submenu back refusé menu=" + Current.Id +
                                            " reason=root");
                return false;
            }

            string childId = Current.Id;
            NavigationFrame frame = _parents.Pop();
            Current = frame.Menu;
            CurrentTheme = frame.Theme;
            HoveredSlot = frame.HoveredSlot;
            // Restores the variant choices that were in place when the child opened, not the
            // remembered confirmed ones.
            Array.Copy(frame.VariantIndexes, _variantIndexBySlot, _variantIndexBySlot.Length);
            _hoverArmed = true;
            // Resetting the open time replays the opening animation for the parent level.
            OpenedAtGameTime = GTA.Game.GameTime;
            GTA.Audio.PlaySoundFrontendAndForget(SoundNav, SoundSet);
            RadialMenuDiagnostics.Write("[radial] submenu back child=" + childId + " parent=" + Current.Id + " " +
                                        string.Format("restoredSlot={0} depth={1}", HoveredSlot, NavigationDepth));
            if (MenuChanged != null) MenuChanged(Current);
            return true;
        }

        private void DrawCurrentFrame()
        {
            _assets.Load(CurrentTheme);
            _view.Draw(this);
        }

        // Mapping angle d'entrée → slot.
        // Arrondir au slot le plus proche évite la zone morte entre deux slots.
        internal static int SlotFromAngle(float angleDegTopBased, int slotCount)
        {
            // Adding half a slot before the floor shifts the boundaries, so each slot is centred
            // on its own angle. With 8 slots (45° each), 20° gives slot 0, 23° gives slot 1, and
            // 350° gives floor(8.27) = 8, which wraps to 0.
            float slotUnit = 360f / slotCount;
            float normalized = NormalizeAngle(angleDegTopBased - RadialMenuConfig.RingRotationOffsetDeg);
            int slot = (int)Math.Floor((normalized + slotUnit * 0.5f) / slotUnit);
            slot %= slotCount;
            if (slot < 0) slot += slotCount;
            return slot;
        }

        private void UpdateHover(int slot)
        {
            // Repeating the same slot does nothing, so the sound and event fire only when the
            // hover changes.
            if (slot == HoveredSlot) return;
            HoveredSlot = slot;
            RadialEntryDef entry = Current.GetEntryAtSlot(slot);
            RadialMenuDiagnostics.Write(string.Format("[radial] visual hover slot={0} action={1} ", slot,
                entry != null ? entry.Id : "empty") + string.Format("bgAlpha={0:F2}",
                    RadialMenuConfig.WheelBaseAlpha));
            // Empty slots play the navigation sound but raise no SelectionChanged.
            if (entry == null)
            {
                GTA.Audio.PlaySoundFrontendAndForget(SoundNav, SoundSet);
                return;
            }
            GTA.Audio.PlaySoundFrontendAndForget(SoundNav, SoundSet);
            if (SelectionChanged != null) SelectionChanged(BuildResult(entry));
        }

        private void CycleVariant(int direction)
        {
            RadialEntryDef entry = Current.GetEntryAtSlot(HoveredSlot);
            // Entries with fewer than two variants have nothing to cycle through.
            if (entry == null || entry.Variants.Count < 2) return;
            int count = entry.Variants.Count;
            int idx = _variantIndexBySlot[HoveredSlot];
            // Wraps in both directions: with 3 variants, index 0 and direction -1 gives -1 % 3 =
            // -1, then 2.
            idx = (idx + direction) % count;
            if (idx < 0) idx += count;
            _variantIndexBySlot[HoveredSlot] = idx;
            GTA.Audio.PlaySoundFrontendAndForget(SoundNav, SoundSet);
            if (SelectionChanged != null) SelectionChanged(BuildResult(entry));
        }

        internal int GetVariantIndex(RadialEntryDef entry)
        {
            // An entry whose SlotIndex is outside the array reads as variant 0.
            if (entry.SlotIndex < 0 || entry.SlotIndex >= _variantIndexBySlot.Length) return 0;
            return _variantIndexBySlot[entry.SlotIndex];
        }

        private void RestoreConfirmedVariants(RadialMenuDef menu)
        {
            for (int i = 0; i < menu.Entries.Count; i++)
            {
                RadialEntryDef entry = menu.Entries[i];
                if (entry == null || entry.Variants.Count == 0) continue;
                string variantId;
                if (!_lastConfirmedVariantByEntry.TryGetValue(VariantMemoryKey(menu.Id, entry.Id), out variantId))
                    continue;
                // Variants are matched by Id, not position. If the remembered id is gone, the slot
                // stays at 0.
                int variantIndex = entry.Variants.FindIndex(variant => variant.Id == variantId);
                if (variantIndex >= 0 && entry.SlotIndex >= 0 &&
                    entry.SlotIndex < _variantIndexBySlot.Length)
                    _variantIndexBySlot[entry.SlotIndex] = variantIndex;
            }
        }

        private void RememberConfirmedVariant(RadialEntryDef entry)
        {
            if (entry == null || entry.Variants.Count == 0) return;
            // Clamped so that a stored index above the variant count still names an existing
            // variant.
            int index = Math.Max(0, Math.Min(GetVariantIndex(entry), entry.Variants.Count - 1));
            _lastConfirmedVariantByEntry[VariantMemoryKey(Current.Id, entry.Id)] =
                entry.Variants[index].Id;
        }

        private static string VariantMemoryKey(string menuId, string entryId)
        {
            // The newline separator keeps pairs like "a"+"bc" and "ab"+"c" distinct. Null ids
            // count as empty.
            return (menuId ?? string.Empty) + "\n" + (entryId ?? string.Empty);
        }

        private RadialMenuResult BuildResult(RadialEntryDef entry)
        {
            RadialMenuResult r = new RadialMenuResult {
                MenuId = Current.Id, EntryId = entry.Id, EntryLabel = entry.Label, SlotIndex = entry.SlotIndex,
                VariantIndex = -1
            };
            // VariantIndex stays -1 for entries without variants. Otherwise it holds the raw
            // index, while the id and label come from the clamped one.
            if (entry.Variants.Count > 0)
            {
                int variantIndex = GetVariantIndex(entry);
                RadialVariantDef v = entry.Variants[Math.Min(variantIndex, entry.Variants.Count - 1)];
                r.VariantIndex = variantIndex;
                r.VariantId    = v.Id;
                r.VariantLabel = v.Label;
            }
            return r;
        }

        private static float NormalizeAngle(float deg)
        {
            // C# % keeps the dividend's sign, so -30 gives -30 and is then shifted to 330.
            float n = deg % 360f;
            if (n < 0f) n += 360f;
            return n;
        }
    }
}
