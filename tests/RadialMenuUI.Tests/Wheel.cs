/*
 * Joins one controller and one gameplay host into a script whose confirmed results and log lines
 * are collected in lists. Static helpers change held controls and stick normals in GameState, then
 * run frames so the host sees them. Start is the only way to build one, and it resets GameState
 * and the static config first. The Menu and CanOpen fields are read again on every tick, so tests
 * can change them between frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GTA;
using GTA.StandIn;
using RadialMenuUI;
using RadialMenuUI.Gameplay;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RadialMenuUI.Tests
{
    /// <summary>
    /// The library joined as the start joins it: GtaRadialMenuInput reads the stand-in's controls
    /// and RadialMenuGameplayHost.Process runs on every tick of a script over a fresh game.
    /// </summary>
    internal sealed class Wheel : Script
    {
        public readonly GtaRadialMenuInput Input = new GtaRadialMenuInput();
        public readonly RadialMenuController Controller;
        public readonly RadialMenuGameplayHost Host;
        public readonly List<string> Log = new List<string>();
        public readonly List<RadialMenuResult> Confirmed = new List<RadialMenuResult>();
        public RadialMenuDef Menu;
        public bool CanOpen = true;

        private Wheel(RadialMenuDef menu)
        {
            Menu = menu;
            // Each new Wheel takes over the static logger, replacing whatever an earlier test left
            // there.
            RadialMenuDiagnostics.Logger = Log.Add;
            Controller = new RadialMenuController(Input);
            Controller.ResultConfirmed += Confirmed.Add;
            // 0.25 is the slow-motion scale the tests expect while the wheel is open.
            Host = new RadialMenuGameplayHost(Controller, Input, Control.SelectWeapon, true, 0.25f, Log.Add);
            // The lambdas read CanOpen and Menu when each tick runs, not when the Wheel is built.
            Tick += (sender, e) => Host.Process(() => CanOpen, () => Menu);
        }

        public static Wheel Start(RadialMenuDef menu, bool holdToOpen = true)
        {
            // Every Start resets GameState, so held controls, normals and flags from an earlier
            // test do not carry over.
            GameState.Reset();
            RadialMenuConfig.HoldToOpen = holdToOpen;
            RadialMenuConfig.RingRotationOffsetDeg = 0f;
            RadialMenuConfig.DebugShowInputInfo = false;
            return new Wheel(menu);
        }

        /// <summary>Eight slots: attack 0, goto 1 with three variants, submenu 2, disabled 3, slot 4 empty.</summary>
        public static RadialMenuDef Squad(List<string> actions = null)
        {
            RadialMenuDef orders = new RadialMenuDef("orders", 6)
                .AddEntry(new RadialEntryDef("radio", 0) { Label = "Radio" }.WithIcon("radio").AddVariants("Off", "News"))
                .AddEntry(new RadialEntryDef("vehicle", 3) { Label = "Vehicle" }.WithIcon("vehicle"));
            return new RadialMenuDef("squad", 8)
                .AddEntry(new RadialEntryDef("attack", 0) { Label = "Attack" }.WithIcon("attack")
                    .OnConfirmed(r => { if (actions != null) actions.Add(r.EntryId); }))
                .AddEntry(new RadialEntryDef("goto", 1) { Label = "Go to" }.WithIcon("goto").AddVariants("Walk", "Run", "Sprint"))
                .AddEntry(new RadialEntryDef("orders", 2) { Label = "Orders" }.WithIcon("submenu").WithSubmenu(orders))
                .AddEntry(new RadialEntryDef("hold", 3) { Label = "Hold", Enabled = false }.WithIcon("hold"))
                .AddEntry(new RadialEntryDef("flee", 5) { Label = "Flee" }.WithIcon("flee"));
        }

        public static void Frames(int count = 1) { for (int i = 0; i < count; i++) GameState.RunFrame(); }

        /// <summary>
        /// Each press or release runs one frame, so a Tap spans two frames.
        /// </summary>
        public static void Press(Control control) { GameState.Held.Add((int)control); Frames(); }

        public static void Release(Control control) { GameState.Held.Remove((int)control); Frames(); }

        public static void Tap(Control control) { Press(control); Release(control); }

        /// <summary>Opens the wheel and arms hover with the stick at rest.</summary>
        public void Open()
        {
            Press(Control.SelectWeapon);
            // This is one more frame with the stick at rest after the press; the stick test shows
            // hover arms only after such an idle frame.
            Frames();
            Assert.True(Controller.IsOpen);
        }

        /// <summary>Points the stick at a slot of an eight-slot wheel (0 at the top, clockwise).</summary>
        public void Point(int slot)
        {
            // Slots are 45 degrees apart: slot 2 writes (1, 0) and slot 4 writes (0, 1) to normals
            // 220 and 221.
            double rad = slot * Math.PI / 4;
            GameState.Normals[220] = (float)Math.Sin(rad);
            GameState.Normals[221] = (float)-Math.Cos(rad);
            Frames();
            // The normals go back to zero after one frame, and the assert shows the hovered slot
            // is kept with the stick at rest.
            GameState.Normals[220] = GameState.Normals[221] = 0f;
            Assert.Equal(slot, Controller.HoveredSlot);
        }

        public static IEnumerable<DrawCall> Drawn(string kind) { return GameState.LastFrame.Draws.Where(d => d.Kind == kind); }

        public static DrawCall Texture(string fileEnd)
        {
            // Single throws unless exactly one texture drawn in the last frame ends with fileEnd.
            return Drawn("texture").Single(d => d.Name.EndsWith(fileEnd, StringComparison.Ordinal));
        }
    }
}
