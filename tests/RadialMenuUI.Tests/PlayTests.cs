/*
 * Exercises the radial menu through the Wheel harness. Each test sets held controls, stick and
 * cursor normals or game flags in GameState, runs frames, and then checks what the controller, the
 * gameplay host and GameState report. Almost every test begins with Wheel.Start, which resets
 * GameState and the static config, so it starts from a fresh game. The tests cover opening with
 * slow motion, closing, hover and device switching, slot rounding, and keeping the chosen variant.
 * They also cover hold and press confirm modes, submenu navigation, cancel and diagnostics
 * logging.
 */
using System;
using System.Collections.Generic;
using GTA;
using GTA.StandIn;
using RadialMenuUI;
using Xunit;

namespace RadialMenuUI.Tests
{
    public class PlayTests
    {
        /// <summary>
        /// Recorded sounds are the sound name followed by this set, so "SELECT" + Sounds matches an
        /// entry of GameState.Sounds exactly.
        /// </summary>
        private const string Sounds = " HUD_FRONTEND_DEFAULT_SOUNDSET";

        [Fact]
        public void Open_control_opens_in_slow_motion_with_blocks_and_dispose_restores()
        {
            Wheel w = Wheel.Start(Wheel.Squad());
            // With CanOpen false the host's open check fails, so pressing the open control leaves
            // the wheel closed.
            w.CanOpen = false;
            Wheel.Press(Control.SelectWeapon);
            Assert.False(w.Controller.IsOpen);
            // The control is released before CanOpen goes back to true, so the press inside w.Open
            // starts from a released control.
            Wheel.Release(Control.SelectWeapon);
            w.CanOpen = true;
            w.Open();
            // 0.25 is the slow-motion scale given to the host in the Wheel constructor.
            Assert.Equal(0.25f, GameState.TimeScale);
            // This is a subset check, not equality: the frame may disable more controls, but it
            // must include all of these.
            Assert.Subset(GameState.LastFrame.Disabled, new HashSet<int> { 24, 25, 37, 257, 261, 262 });
            Assert.Equal(new[] { "HUD_FORCE_WEAPON_WHEEL False", "HUD_SUPPRESS_WEAPON_WHEEL_RESULTS_THIS_FRAME" },
                GameState.LastFrame.WeaponWheelCalls);
            Assert.Contains("[RadialMenuGameplayHost] Opened menu 'squad' (slots=8)", w.Log);
            // Disposing the host closes the menu and puts the scale back to 1 without another
            // frame running.
            w.Host.Dispose();
            Assert.False(w.Controller.IsOpen);
            Assert.Equal(1f, GameState.TimeScale);
        }

        [Theory]
        [InlineData("paused")]
        [InlineData("warning")]
        [InlineData("dead")]
        [InlineData("uncontrollable")]
        public void Pause_warning_or_a_lost_player_closes_and_restores_time(string what)
        {
            Wheel w = Wheel.Start(Wheel.Squad());
            w.Open();
            if (what == "paused") GameState.Paused = true;
            if (what == "warning") GameState.WarningActive = true;
            if (what == "dead") GameState.PlayerDead = true;
            if (what == "uncontrollable") GameState.PlayerCanControl = false;
            // One frame after the flag changes is enough for the host to close the wheel and
            // restore the scale.
            Wheel.Frames();
            Assert.False(w.Controller.IsOpen);
            Assert.Equal(1f, GameState.TimeScale);
            // The flag is still set, so a fresh press of the open control is refused as well.
            Wheel.Tap(Control.SelectWeapon);
            Assert.False(w.Controller.IsOpen);
        }

        [Fact]
        public void Time_scale_is_reasserted_while_open_and_the_previous_one_restored()
        {
            Wheel w = Wheel.Start(Wheel.Squad());
            // 0.5 is the scale the game had before opening.
            Game.TimeScale = 0.5f;
            w.Open();
            // A scale set while the wheel is open is overridden on the next frame, back to 0.25.
            Game.TimeScale = 1f;
            Wheel.Frames();
            Assert.Equal(0.25f, GameState.TimeScale);
            w.Controller.CancelAndClose();
            Wheel.Frames();
            // The restored value is 0.5, the one from before opening, not the 1 set while open.
            Assert.Equal(0.5f, GameState.TimeScale);
            Game.TimeScale = 0.02f;
            // SelectWeapon is still held from the first Open, so it is released before Open
            // presses it again.
            Wheel.Release(Control.SelectWeapon);
            w.Open();
            w.Host.Close();
            // With 0.02 as the scale before opening, Close leaves 1 rather than 0.02.
            Assert.Equal(1f, GameState.TimeScale);
        }

        [Fact]
        public void Stick_hover_waits_for_an_idle_frame_then_picks_the_nearest_slot()
        {
            Wheel w = Wheel.Start(Wheel.Squad());
            List<RadialMenuResult> previews = new List<RadialMenuResult>();
            w.Controller.SelectionChanged += previews.Add;
            // The stick is deflected before the wheel opens, so hover stays unset (-1) through two
            // frames.
            GameState.Normals[220] = 1f;
            Wheel.Press(Control.SelectWeapon);
            Wheel.Frames(2);
            Assert.Equal(-1, w.Controller.HoveredSlot);
            // One frame with the stick back at zero arms hover.
            GameState.Normals[220] = 0f;
            Wheel.Frames();
            Assert.Contains("[radial] hover armed", w.Log);
            w.Point(2);
            Assert.Equal("orders", Assert.Single(previews).EntryId);
            w.Point(4);
            // Slot 4 has no entry, so no second preview is raised, yet two navigation sounds are
            // recorded against one preview.
            Assert.Single(previews);
            Assert.Equal(new[] { "NAV_UP_DOWN" + Sounds, "NAV_UP_DOWN" + Sounds }, GameState.Sounds);
        }

        [Fact]
        public void Resting_cursor_does_not_steal_from_the_stick_until_it_moves()
        {
            Wheel w = Wheel.Start(Wheel.Squad());
            // The cursor normal already reads 0.9 at open; an unmoved cursor leaves hover unset,
            // and the stick can then pick slot 6.
            GameState.Normals[239] = 0.9f;
            w.Open();
            Assert.Equal(-1, w.Controller.HoveredSlot);
            w.Point(6);
            Wheel.Frames();
            Assert.Equal(6, w.Controller.HoveredSlot);
            // Moving the cursor to (0.5, 0.1) switches the device to mouse and hovers slot 0,
            // taking over from the stick.
            GameState.Normals[239] = 0.5f;
            GameState.Normals[240] = 0.1f;
            Wheel.Frames();
            Assert.Equal(0, w.Controller.HoveredSlot);
            Assert.Contains("[radial] device Stick -> Mouse", w.Log);
        }

        /// <summary>
        /// Each slot is 360/slots degrees wide, and the offset is taken off first. 20/45 = 0.44
        /// rounds to 0, and 23/45 = 0.51 rounds to 1. 350/45 = 7.78 rounds to 8 and wraps to 0.
        /// -30/45 = -0.67 rounds to -1 and wraps to 7. With three slots, 61/120 = 0.51 gives 1.
        /// Angle 0 with offset 45 is -45, slot -1, wrapping to 7.
        /// </summary>
        [Theory]
        [InlineData(20f, 8, 0f, 0)]
        [InlineData(23f, 8, 0f, 1)]
        [InlineData(350f, 8, 0f, 0)]
        [InlineData(-30f, 8, 0f, 7)]
        [InlineData(61f, 3, 0f, 1)]
        [InlineData(0f, 8, 45f, 7)]
        public void Slot_from_angle_rounds_to_the_nearest_slot_and_wraps(float angle, int slots, float offset, int expected)
        {
            // RingRotationOffsetDeg is static, so the finally sets it back to 0 for the tests that
            // follow.
            RadialMenuConfig.RingRotationOffsetDeg = offset;
            try { Assert.Equal(expected, RadialMenuController.SlotFromAngle(angle, slots)); }
            finally { RadialMenuConfig.RingRotationOffsetDeg = 0f; }
        }

        [Fact]
        public void Variants_cycle_with_wrap_and_the_confirmed_one_comes_back()
        {
            Wheel w = Wheel.Start(Wheel.Squad());
            w.Open();
            w.Point(1);
            RadialEntryDef entry = w.Menu.GetEntryAtSlot(1);
            // Slot 1 is goto with Walk, Run and Sprint; FrontendRb steps forward, from 0 to 1.
            Wheel.Tap(Control.FrontendRb);
            Assert.Equal(1, w.Controller.GetVariantIndex(entry));
            Wheel.Tap(Control.SelectPrevWeapon);
            // SelectPrevWeapon steps back to 0, then FrontendLeft steps back again and wraps from
            // 0 to 2.
            Wheel.Tap(Control.FrontendLeft);
            Assert.Equal(2, w.Controller.GetVariantIndex(entry));
            Wheel.Release(Control.SelectWeapon);
            // The third variant, added as "Sprint", is reported with id sprint at index 2.
            Assert.Equal("sprint", w.Confirmed[0].VariantId);
            Assert.Equal(2, w.Confirmed[0].VariantIndex);
            w.Open();
            // Reopening shows the confirmed variant rather than index 0.
            Assert.Equal(2, w.Controller.GetVariantIndex(entry));
            w.Point(1);
            // The key stays in KeysDown for three frames but moves only one step, 2 wrapping to 0;
            // a step on every frame would end at 2 again.
            GameState.KeysDown.Add(System.Windows.Forms.Keys.Right);
            Wheel.Frames(3);
            Assert.Equal(0, w.Controller.GetVariantIndex(entry));
        }

        [Fact]
        public void Variant_confirmed_in_a_submenu_comes_back_there()
        {
            Wheel w = Wheel.Start(Wheel.Squad());
            w.Open();
            w.Point(2);
            // Attack on the hovered submenu entry at slot 2 opens the orders menu.
            Wheel.Tap(Control.Attack);
            w.Point(0);
            // SelectNextWeapon moves radio from Off to News.
            Wheel.Tap(Control.SelectNextWeapon);
            Wheel.Release(Control.SelectWeapon);
            // The result names the submenu as its menu, not the root.
            Assert.Equal("orders", w.Confirmed[0].MenuId);
            Assert.Equal("News", w.Confirmed[0].VariantLabel);
            w.Open();
            w.Point(2);
            Wheel.Tap(Control.Attack);
            // Entering the submenu again shows News (index 1), so the variant confirmed there is
            // remembered.
            Assert.Equal(1, w.Controller.GetVariantIndex(w.Controller.Current.GetEntryAtSlot(0)));
        }

        [Fact]
        public void Hold_mode_confirms_on_release_runs_the_action_and_reports_the_result()
        {
            List<string> actions = new List<string>();
            Wheel w = Wheel.Start(Wheel.Squad(actions));
            w.Open();
            w.Point(0);
            // In hold mode FrontendAccept does not confirm, and the wheel stays open until the
            // open control is released.
            Wheel.Tap(Control.FrontendAccept);
            Assert.True(w.Controller.IsOpen);
            Wheel.Release(Control.SelectWeapon);
            Assert.Equal(new[] { "attack" }, actions);
            RadialMenuResult result = Assert.Single(w.Confirmed);
            // An entry without variants reports a null VariantId and -1 as VariantIndex.
            Assert.Equal(new object[] { "squad", "attack", "Attack", 0, null, -1 },
                new object[] { result.MenuId, result.EntryId, result.EntryLabel, result.SlotIndex, result.VariantId, result.VariantIndex });
            Assert.Equal("SELECT" + Sounds, GameState.Sounds[GameState.Sounds.Count - 1]);
            Assert.False(w.Controller.IsOpen);
            Assert.Equal(1f, GameState.TimeScale);
        }

        [Fact]
        public void Press_mode_refuses_empty_and_disabled_slots_and_confirms_on_accept()
        {
            Wheel w = Wheel.Start(Wheel.Squad(), holdToOpen: false);
            w.Open();
            // In press mode, releasing the open control leaves the wheel open.
            Wheel.Release(Control.SelectWeapon);
            Assert.True(w.Controller.IsOpen);
            w.Point(4);
            Wheel.Tap(Control.FrontendAccept);
            Assert.Contains("[radial] confirm refusé : slot 4 vide", w.Log);
            w.Point(3);
            // Attack on an entry with no submenu goes through confirm, which refuses the disabled
            // hold entry.
            Wheel.Tap(Control.Attack);
            Assert.Contains("[radial] confirm refusé : hold désactivé", w.Log);
            // Each refusal plays one ERROR sound: one for the empty slot and one for the disabled
            // entry.
            Assert.Equal(2, GameState.Sounds.FindAll(s => s == "ERROR" + Sounds).Count);
            Assert.True(w.Controller.IsOpen);
            Assert.Empty(w.Confirmed);
            w.Point(0);
            Wheel.Tap(Control.FrontendAccept);
            Assert.Equal("attack", Assert.Single(w.Confirmed).EntryId);
            Assert.False(w.Controller.IsOpen);
            Assert.Equal(1f, GameState.TimeScale);
        }

        [Fact]
        public void Keep_open_entries_stay_open_and_a_failing_action_still_closes()
        {
            // Slot 0 keeps the wheel open after confirming, and the action on slot 2 throws.
            RadialMenuDef menu = new RadialMenuDef("m", 8)
                .AddEntry(new RadialEntryDef("keep", 0).KeepOpenAfterConfirm())
                .AddEntry(new RadialEntryDef("boom", 2).OnConfirmed(r => { throw new InvalidOperationException(); }));
            Wheel w = Wheel.Start(menu, holdToOpen: false);
            w.Open();
            w.Point(0);
            Wheel.Tap(Control.FrontendAccept);
            Assert.True(w.Controller.IsOpen);
            w.Point(2);
            Wheel.Tap(Control.FrontendAccept);
            // The exception is caught and logged with its type name instead of escaping the frame.
            Assert.Contains("[radial] action locale échouée menu=m entry=boom error=InvalidOperationException", w.Log);
            // Both confirms raised ResultConfirmed, including the one whose action threw.
            Assert.Equal(2, w.Confirmed.Count);
            Assert.False(w.Controller.IsOpen);
        }

        [Fact]
        public void Submenu_opens_on_attack_and_aim_goes_back_with_hover_then_closes_at_root()
        {
            Wheel w = Wheel.Start(Wheel.Squad());
            List<string> menus = new List<string>();
            // MenuChanged is not raised by the first open: the list below starts with orders, not
            // squad.
            w.Controller.MenuChanged += m => menus.Add(m.Id);
            w.Open();
            w.Point(2);
            // A disabled submenu entry is refused by Attack and logged with reason=disabled.
            w.Menu.GetEntryAtSlot(2).Enabled = false;
            Wheel.Tap(Control.Attack);
            Assert.Contains("[radial] submenu open refusé menu=squad slot=2 reason=disabled", w.Log);
            w.Menu.GetEntryAtSlot(2).Enabled = true;
            Wheel.Tap(Control.Attack);
            Assert.Equal(1, w.Controller.NavigationDepth);
            // Aim goes back to squad and restores hover on slot 2, the entry the submenu came
            // from.
            Wheel.Tap(Control.Aim);
            Assert.Equal("squad", w.Controller.Current.Id);
            Assert.Equal(2, w.Controller.HoveredSlot);
            // Releasing with slot 2 hovered confirms a submenu entry, which enters orders instead
            // of closing.
            Wheel.Release(Control.SelectWeapon);
            Assert.Equal("orders", w.Controller.Current.Id);
            Assert.True(w.Controller.IsOpen);
            Assert.Equal(new[] { "orders", "squad", "orders" }, menus);
            // GoBack returns true for the step to squad and false once at the root.
            Assert.True(w.Controller.GoBack());
            Assert.False(w.Controller.GoBack());
            // Aim at the root closes the wheel and restores the scale.
            Wheel.Tap(Control.Aim);
            Assert.False(w.Controller.IsOpen);
            Assert.Equal(1f, GameState.TimeScale);
        }

        [Fact]
        public void Menu_with_a_back_menu_goes_back_there_and_replace_keeps_the_stack()
        {
            RadialMenuDef parent = Wheel.Squad();
            RadialMenuDef child = new RadialMenuDef("child", 4).WithBackMenu(parent).AddEntry(new RadialEntryDef("a", 0));
            Wheel w = Wheel.Start(child);
            w.Open();
            // The replacement has no back menu of its own.
            w.Controller.ReplaceCurrent(new RadialMenuDef("swap", 4).AddEntry(new RadialEntryDef("b", 1)));
            Assert.Equal("swap", w.Controller.Current.Id);
            // Aim still lands on squad, so the replace kept the back route that child had.
            Wheel.Tap(Control.Aim);
            Assert.Equal("squad", w.Controller.Current.Id);
            Assert.True(w.Controller.IsOpen);
        }

        [Fact]
        public void Cancel_closes_without_choosing_in_press_mode_only()
        {
            Wheel w = Wheel.Start(Wheel.Squad());
            w.Open();
            // In hold mode FrontendCancel is ignored.
            Wheel.Tap(Control.FrontendCancel);
            Assert.True(w.Controller.IsOpen);
            // A new Start resets GameState, so the first wheel's held control does not carry over.
            w = Wheel.Start(Wheel.Squad(), holdToOpen: false);
            w.Open();
            w.Point(0);
            Wheel.Tap(Control.FrontendCancel);
            Assert.False(w.Controller.IsOpen);
            Assert.Empty(w.Confirmed);
            Assert.Contains("[radial] cancel", w.Log);
            Assert.Equal(1f, GameState.TimeScale);
        }

        [Fact]
        public void Diagnostics_logger_gets_the_radial_lines_and_a_failing_one_is_ignored()
        {
            Wheel w = Wheel.Start(Wheel.Squad());
            w.Open();
            // Five entries: attack, goto, orders, hold and flee; slot 4 is empty.
            Assert.Contains("[radial] open menu=squad entries=5", w.Log);
            // Logger is static; the next Wheel.Start installs a new one.
            RadialMenuDiagnostics.Logger = line => { throw new InvalidOperationException(); };
            // Opening a menu with no entries leaves squad current, and the throwing logger does
            // not escape this call.
            w.Controller.Open(new RadialMenuDef("empty"));
            Assert.Equal("squad", w.Controller.Current.Id);
        }
    }
}
