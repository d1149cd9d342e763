/*
 * Runs the example program's Main on commands fed through Console.In and checks the printed trace
 * for warmup, slow motion, the drawn label, a rejected line and the confirmed notification.
 */
using System;
using System.IO;
using GTA.StandIn;
using Xunit;

namespace RadialMenuUI.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_runs_the_example_script_on_typed_commands_and_prints_what_happens()
        {
            GameState.Reset();
            TextReader input = Console.In;
            TextWriter output = Console.Out;
            StringWriter printed = new StringWriter();
            // The unreadable 'bogus 1' line sits mid-script, yet the later lines still run through
            // to the final restore of the scale to 1.
            Console.SetIn(new StringReader("press SelectWeapon\nwait 2\nstick 0.7 -0.7\nwait 1\nframe\nbogus 1\nrelease 37\nwait 1\n"));
            Console.SetOut(printed);
            // Console is process-wide, so the finally restores the original reader and writer even
            // if Main throws.
            try { RadialMenuExample.Program.Main(); }
            finally { Console.SetIn(input); Console.SetOut(output); }
            string text = printed.ToString();
            Assert.Contains("[radial] warmup queued theme=gta_weapons textures=59", text);
            Assert.Contains("[game] timescale 0.25", text);
            Assert.Contains("[frame] text \"Go to\" pos=(0.500,0.365)", text);
            Assert.Contains("[host] cannot read 'bogus 1'", text);
            Assert.Contains("[game] notification squad: Go to / Walk (slot 1)", text);
            Assert.EndsWith("[game] timescale 1" + Environment.NewLine, text);
        }
    }
}
