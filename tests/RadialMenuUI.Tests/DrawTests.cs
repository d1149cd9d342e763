using System;
using System.IO;
using System.Linq;
using GTA.StandIn;
using RadialMenuUI;
using Xunit;

namespace RadialMenuUI.Tests
{
    public class DrawTests
    {
        private static RadialMenuDef Six()
        {
            return new RadialMenuDef("six", 6)
                .AddEntry(new RadialEntryDef("attack", 0) { Label = "Attack" }.WithIcon("attack"))
                .AddEntry(new RadialEntryDef("goto", 1) { Label = "Go to" }.WithIcon("goto").AddVariants("Walk", "Run", "Sprint"))
                .AddEntry(new RadialEntryDef("hold", 2) { Enabled = false }.WithIcon("hold"));
        }

        [Fact]
        public void Open_wheel_draws_wheel_hover_slice_icons_hub_label_and_variant_dots()
        {
            Wheel w = Wheel.Start(Six());
            w.Open();
            DrawCall wheel = Wheel.Texture("generated/wheel_full_6.png");
            // Just after opening, the wheel's alpha is below half of its full 0.65, so it fades in
            // over the later frames.
            Assert.True(wheel.A < 0.65f * 0.5f);
            Wheel.Frames(8);
            // Pointing at the disabled slot 2 and then at slot 1 leaves goto hovered. Its slice
            // draws at level 3 over the wheel at level 1.
            w.Point(2);
            w.Point(1);
            wheel = Wheel.Texture("generated/wheel_full_6.png");
            Assert.Equal(new[] { 1f, 0.5f, 0.4f, 0.65f }, new[] { wheel.Level, wheel.X, wheel.Y, wheel.A });
            Assert.Equal(3, Wheel.Texture("generated/segment_6_slot_1.png").Level);
            DrawCall attack = Wheel.Texture("icons/wheel_squad_attack.png");
            Assert.Equal(new[] { 31f, 0.5f, 170f / 255f }, new[] { attack.Level, attack.X, attack.R });
            // The attack icon sits 0.106 above the centre (0.5, 0.4), times 16/9: y = 0.4 − 0.1884
            // ≈ 0.2116.
            Assert.Equal(0.4f - 0.106f * 16f / 9f, attack.Y, 4);
            // The red channel gives the state: 240/255 when hovered, 170/255 when plain, and
            // 90/255 for the disabled hold, drawn from the transport file.
            Assert.Equal(240f / 255f, Wheel.Texture("icons/wheel_squad_goto.png").R);
            Assert.Equal(90f / 255f, Wheel.Texture("icons/wheel_support_transport.png").R);
            Assert.Equal(new[] { "Go to", "Walk" }, Wheel.Drawn("text").Select(t => t.Name));
            Assert.Equal(15, Wheel.Texture("center/arrow_left.png").Level);
            // goto's three variants give three dots at levels 17 to 19, and the active dot comes
            // first.
            Assert.Equal(new[] { 17, 18, 19 }, Wheel.Drawn("texture").Where(d => d.Name.Contains("/dot_")).Select(d => d.Level));
            Assert.Equal(17, Wheel.Texture("center/dot_active.png").Level);
        }

        [Fact]
        public void Debug_draw_shows_runtime_sprites_the_dash_and_the_input_line()
        {
            string answer = "";
            RadialMenuDef menu = new RadialMenuDef("rt", 4).WithCenterRuntimeIcon("hub", "hub")
                .AddEntry(new RadialEntryDef("r", 0).WithRuntimeIconProvider(() => answer));
            Wheel w = Wheel.Start(menu);
            RadialMenuConfig.DebugShowInputInfo = true;
            w.Controller.DebugEnsureOpen(menu);
            Wheel.Frames();
            w.Controller.DebugDraw();
            Assert.Equal(new[] { "hub/hub", "hub/hub" }, Wheel.Drawn("sprite").Select(s => s.Name));
            // With DebugShowInputInfo on, the last text line reports angle, magnitude, hovered
            // slot (-1 of 4, so none) and action.
            Assert.Equal(new[] { "—", "angle=0 mag=0.00 slot=-1/4 action=-" }, Wheel.Drawn("text").Select(t => t.Name));
            answer = "weapons";
            w.Controller.DebugSetHovered(0);
            Wheel.Frames();
            w.Controller.DebugDraw();
            // Once the provider answers weapons and slot 0 is hovered, the slot's sprites come
            // before the hub's. They draw at alpha 255 and 114, under draw order 7.
            Assert.Equal(new[] { "weapons/weapons", "weapons/weapons", "hub/hub", "hub/hub" }, Wheel.Drawn("sprite").Select(s => s.Name));
            Assert.Equal(new[] { 255f, 114f }, Wheel.Drawn("sprite").Take(2).Select(s => s.A));
            Assert.Equal(7, Wheel.Drawn("sprite").First().DrawOrder);
            Assert.Equal(220f, Assert.Single(Wheel.Drawn("rect")).A);
            Wheel.Frames();
            w.Controller.DebugDraw();
            // The missing runtime slice file produces only one log line across both draws.
            Assert.Single(w.Log, l => l.StartsWith("[radial] texture introuvable") && l.EndsWith("segment_4_slot_0_runtime.png"));
        }

        [Fact]
        public void Icon_file_is_sized_from_its_png_header_against_the_largest_in_its_folder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "radial-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // wide.png is the largest image in the folder, and short.png is too short to hold a
            // header.
            File.WriteAllBytes(Path.Combine(dir, "wide.png"), Header(32, 16));
            File.WriteAllBytes(Path.Combine(dir, "small.png"), Header(16, 8));
            File.WriteAllBytes(Path.Combine(dir, "short.png"), new byte[10]);
            RadialMenuDef menu = new RadialMenuDef("files", 4)
                .AddEntry(new RadialEntryDef("a", 0) { IconFile = Path.Combine(dir, "small.png") })
                .AddEntry(new RadialEntryDef("b", 1) { IconFile = Path.Combine(dir, "short.png") }.WithIconScale(2f));
            Wheel w = Wheel.Start(menu);
            w.Controller.DebugEnsureOpen(menu);
            Wheel.Frames();
            w.Controller.DebugDraw();
            DrawCall small = Wheel.Texture("small.png");
            // These values fit 0.044 for the 32 px side: 16/32 × 0.044 = 0.022 and 8/32 × 0.044 =
            // 0.011.
            Assert.Equal(0.022f, small.Width, 5);
            Assert.Equal(0.011f, small.Height, 5);
            DrawCall unread = Wheel.Texture("short.png");
            // With no readable size the icon is drawn square, and the values fit 0.044 × IconScale
            // 2 = 0.088.
            Assert.Equal(0.088f, unread.Width, 5);
            Assert.Equal(0.088f, unread.Height, 5);
        }

        /// <summary>
        /// Writes width and height big-endian into bytes 18–19 and 22–23, the low halves of the PNG
        /// IHDR fields, so the sizes stay below 65536.
        /// </summary>
        private static byte[] Header(int width, int height)
        {
            byte[] header = new byte[24];
            header[18] = (byte)(width >> 8); header[19] = (byte)width;
            header[22] = (byte)(height >> 8); header[23] = (byte)height;
            return header;
        }

        [Fact]
        public void Warmup_creates_one_queued_texture_a_frame_then_logs_completion()
        {
            Wheel w = Wheel.Start(Wheel.Squad());
            w.Controller.QueueWarmup(RadialMenuThemes.GtaWeapons);
            Assert.Contains("[radial] warmup queued theme=gta_weapons textures=59", w.Log);
            // Each of the 59 frames draws exactly one texture, at x = -2, off screen.
            for (int i = 0; i < 59; i++)
            {
                Wheel.Frames();
                DrawCall primed = Assert.Single(Wheel.Drawn("texture"));
                Assert.Equal(-2f, primed.X);
            }
            Assert.Single(w.Log, l => l.StartsWith("[radial] warmup complete created=59 failed=0 elapsedGameMs="));
            // Once warmup has completed, nothing more is drawn.
            Wheel.Frames();
            Assert.Empty(Wheel.Drawn("texture"));
        }

        [Fact]
        public void Warmup_of_a_theme_with_missing_files_counts_them_failed_and_logs_each_once()
        {
            string dir = Path.Combine(Path.GetTempPath(), "radial-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "generated"));
            // The sparse theme's folder holds only the eight-slot wheel, a copy of the built-in
            // reference image.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "skins/default/segment_8slots.png"), Path.Combine(dir, "generated/wheel_full_8.png"));
            RadialMenuTheme theme = new RadialMenuTheme("sparse") { BaseDirectory = dir, AssetRoot = "" };
            Wheel w = Wheel.Start(Wheel.Squad().WithTheme(theme));
            w.Controller.QueueWarmup(theme);
            Wheel.Frames(50);
            // Fifty files are queued: the copied one is created and the other 49 fail.
            Assert.Contains(w.Log, l => l.StartsWith("[radial] warmup complete created=1 failed=49 "));
            w.Open();
            Wheel.Frames(2);
            // Once opened, the created wheel still draws at the centre, and the missing centre
            // background is logged once.
            Assert.Equal(0.5f, Wheel.Texture("wheel_full_8.png").X);
            Assert.Single(w.Log, l => l.StartsWith("[radial] texture introuvable") && l.EndsWith("center_bg.png"));
        }
    }
}
