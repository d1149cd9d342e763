using System;
using GTA;
using GTA.UI;
using RadialMenuUI;
using RadialMenuUI.Gameplay;

namespace RadialMenuExample
{
    /// <summary>
    /// The script the scripting host loads: it sets the wheel going and runs it each tick.
    /// </summary>
    public sealed class RadialMenuExample : Script
    {
        private readonly RadialMenuGameplayHost _host;
        private readonly RadialMenuDef _menu = BuildMenu();

        public RadialMenuExample()
        {
            RadialMenuDiagnostics.Logger = Console.WriteLine;
            GtaRadialMenuInput input = new GtaRadialMenuInput();
            RadialMenuController controller = new RadialMenuController(input);
            // Au chargement du plugin : toutes les textures du thème sont mises en file.
            controller.QueueWarmup(RadialMenuThemes.GtaWeapons);
            controller.ResultConfirmed += result => Notification.Show(string.Format("{0}: {1}{2} (slot {3})",
                result.MenuId, result.EntryLabel, result.VariantLabel != null ? " / " + result.VariantLabel : string.Empty,
                result.SlotIndex));
            _host = new RadialMenuGameplayHost(controller, input, Control.SelectWeapon,
                RadialMenuConfig.SlowMotion, RadialMenuConfig.SlowMotionScale, Console.WriteLine);
            Tick += (sender, e) => _host.Process(null, () => _menu);
        }

        /// <summary>
        /// Eight slots with the built-in theme's icons: one entry with variants, one that stays open,
        /// one with a submenu (holding a disabled entry) and an empty slot 5.
        /// </summary>
        private static RadialMenuDef BuildMenu()
        {
            RadialMenuDef orders = new RadialMenuDef("orders", 6)
                .AddEntry(new RadialEntryDef("vehicle", 0) { Label = "Vehicle" }.WithIcon("vehicle"))
                .AddEntry(new RadialEntryDef("radio", 1) { Label = "Radio" }.WithIcon("radio").AddVariants("Off", "News", "Music"))
                .AddEntry(new RadialEntryDef("settings", 2) { Label = "Settings", Enabled = false }.WithIcon("settings"));
            return new RadialMenuDef("squad", 8)
                .AddEntry(new RadialEntryDef("attack", 0) { Label = "Attack" }.WithIcon("attack"))
                .AddEntry(new RadialEntryDef("goto", 1) { Label = "Go to" }.WithIcon("goto").AddVariants("Walk", "Run", "Sprint"))
                .AddEntry(new RadialEntryDef("regroup", 2) { Label = "Regroup" }.WithIcon("regroup").KeepOpenAfterConfirm())
                .AddEntry(new RadialEntryDef("hold", 3) { Label = "Hold" }.WithIcon("hold"))
                .AddEntry(new RadialEntryDef("flee", 4) { Label = "Flee" }.WithIcon("flee"))
                .AddEntry(new RadialEntryDef("orders", 6) { Label = "Orders" }.WithIcon("submenu").WithSubmenu(orders))
                .AddEntry(new RadialEntryDef("none", 7) { Label = "Dismiss" }.WithIcon("none"));
        }
    }
}
