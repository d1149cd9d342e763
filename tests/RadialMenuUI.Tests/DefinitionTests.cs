/*
 * Checks the definition layer without running frames. It covers the fluent builders of menus and
 * entries and what they keep, the clamping of slot counts, and how a theme turns icon keys into
 * file paths. It also checks the built-in theme's keys and asset paths, and the order in which
 * warmup takes icon files. Each test reads its results straight back from the objects it built.
 */
using System;
using RadialMenuUI;
using Xunit;

namespace RadialMenuUI.Tests
{
    public class DefinitionTests
    {
        [Fact]
        public void Menu_is_defined_fluently_and_entries_are_found_by_slot()
        {
            RadialMenuDef child = new RadialMenuDef("child", 4);
            RadialMenuTheme theme = new RadialMenuTheme("mine");
            Action<RadialMenuResult> action = r => { };
            // IconScale stays 1.5 after WithIconScale(0f). Variant ids come out lower-cased: Walk
            // and RUN give walk and run, and only sprint carries a runtime icon.
            RadialEntryDef entry = new RadialEntryDef("goto", 0).AtSlot(5).WithIcon("goto").WithIconScale(1.5f).WithIconScale(0f)
                .AddVariants("Walk", "RUN").AddVariant("sprint", "Sprint", "dict", "tex")
                .WithSubmenu(child).OnConfirmed(action).KeepOpenAfterConfirm();
            // With no slot count the menu has 8 slots. AtSlot moves goto to slot 5 beside twin,
            // and GetEntryAtSlot(5) returns goto, the one added first.
            RadialMenuDef menu = new RadialMenuDef("root").AddEntry(entry).AddEntry(new RadialEntryDef("twin", 5))
                .WithTheme(theme).WithBackMenu(child).WithCenterRuntimeIcon("dict", "tex");

            Assert.Equal(8, menu.SlotCount);
            Assert.Same(entry, menu.GetEntryAtSlot(5));
            Assert.Null(menu.GetEntryAtSlot(0));
            Assert.Equal(1.5f, entry.IconScale);
            Assert.Equal(new[] { "walk", "run", "sprint" }, entry.Variants.ConvertAll(v => v.Id));
            Assert.Equal("tex", entry.Variants[2].RuntimeIcon.TextureName);
            Assert.Same(child, entry.Submenu);
            Assert.Same(action, entry.ConfirmedAction);
            Assert.True(entry.KeepOpenOnConfirm);
            Assert.Same(theme, menu.Theme);
            Assert.Same(child, menu.BackMenu);
            Assert.Equal("dict", menu.CenterRuntimeIcon.DictionaryName);
            // A blank texture name clears the centre runtime icon, while blank entry icon keys and
            // runtime texture names throw.
            Assert.Null(menu.WithCenterRuntimeIcon("dict", " ").CenterRuntimeIcon);
            Assert.Throws<ArgumentException>(() => entry.WithIcon(" "));
            Assert.Throws<ArgumentNullException>(() => menu.WithTheme(null));
            Assert.Throws<ArgumentException>(() => entry.WithRuntimeIcon("dict", ""));
        }

        /// <summary>
        /// By these cases 3, 10 and 12 stay as given, while 2 rises to 3, 11 drops to 10 and 13
        /// drops to 12.
        /// </summary>
        [Theory]
        [InlineData(2, 3)]
        [InlineData(3, 3)]
        [InlineData(10, 10)]
        [InlineData(11, 10)]
        [InlineData(12, 12)]
        [InlineData(13, 12)]
        public void Unsupported_slot_counts_are_clamped(int asked, int expected)
        {
            Assert.Equal(expected, new RadialMenuDef("m", asked).SlotCount);
        }

        [Fact]
        public void Theme_resolves_icon_keys_under_its_icon_root()
        {
            // Keys match case-insensitively, and re-registering attack replaces the file given for
            // Attack. The root's trailing slash is dropped before joining, so "art/icons/" and
            // "\b.png" give "art/icons\b.png".
            RadialMenuTheme theme = new RadialMenuTheme("t").WithIconRoot("art/icons/").RegisterIcon("Attack", "a.png")
                .RegisterIcon("attack", "\\b.png");
            string file;
            Assert.True(theme.TryResolveIcon("ATTACK", out file));
            Assert.Equal("art/icons\\b.png", file);
            Assert.False(theme.TryResolveIcon("flee", out file));
            Assert.False(theme.TryResolveIcon(null, out file));
            Assert.True(new RadialMenuTheme("bare").RegisterIcon("x", "x.png").TryResolveIcon("x", out file));
            Assert.Equal("x.png", file);
            Assert.Throws<ArgumentException>(() => theme.RegisterIcon("k", " "));
            Assert.Throws<ArgumentException>(() => new RadialMenuTheme(""));
        }

        [Fact]
        public void Built_in_theme_has_ten_icon_keys_and_its_asset_patterns()
        {
            RadialMenuTheme theme = RadialMenuThemes.GtaWeapons;
            string[] keys = { "attack", "goto", "regroup", "hold", "flee", "none", "submenu", "vehicle", "radio", "settings" };
            foreach (string key in keys)
            {
                string file;
                Assert.True(theme.TryResolveIcon(key, out file), key);
                Assert.StartsWith("skins\\default\\icons\\wheel_", file);
            }
            // In the built-in theme, hold and vehicle share one icon file.
            string hold, vehicle;
            theme.TryResolveIcon("hold", out hold);
            theme.TryResolveIcon("vehicle", out vehicle);
            Assert.Equal(hold, vehicle);
            // Generated file names carry the slot count and slot index, for example wheel_full_6
            // and segment_6_slot_2_runtime.
            Assert.Equal("skins\\default\\segment_8slots.png", theme.ReferencePath);
            Assert.Equal("skins\\default\\generated\\wheel_full_6.png", theme.WheelFullFile(6));
            Assert.Equal("skins\\default\\generated\\segment_6_slot_2.png", theme.SlotSliceFile(6, 2));
            Assert.Equal("skins\\default\\generated\\segment_6_slot_2_runtime.png", theme.RuntimeIconSlotSliceFile(6, 2));
            Assert.Equal("skins\\default\\center\\dot_active.png", theme.DotActivePath);
        }

        [Fact]
        public void Warmup_icons_come_in_priority_order_each_file_once()
        {
            // The priority keys d, blank, D, missing and c give d.png and then a.png, which c
            // shares with a. Blank, repeated and unknown keys drop out, as do repeated files. The
            // full order then adds each other registered file once, so b.png follows.
            RadialMenuTheme theme = new RadialMenuTheme("t").RegisterIcon("a", "a.png").RegisterIcon("b", "b.png")
                .RegisterIcon("c", "a.png").RegisterIcon("d", "d.png").PrioritizeWarmupIcons("d", " ", "D", "missing", "c");
            Assert.Equal(new[] { "d.png", "a.png" }, theme.PriorityIconFilesForWarmup());
            Assert.Equal(new[] { "d.png", "a.png", "b.png" }, theme.RegisteredIconFilesInWarmupOrder());
        }
    }
}
