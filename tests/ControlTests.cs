/*
 * Exercises BaseControl trees and ScriptingScheme on a fresh engine from Engine.Start. The control
 * tests cover adding, inserting and removing children, docking, anchoring and auto-sizing, and the
 * scheme test covers an XML round trip. Each test builds a tree, changes it, and checks positions
 * and sizes against values worked out by hand from the starting bounds.
 */
using System.Drawing;
using System.Xml;
using Miyagi.Controls;
using Miyagi.Core;
using Miyagi.Events;
using Miyagi.Layout;
using Xunit;

namespace Miyagi.Tests
{
    public class ControlTests
    {
        /// <summary>
        /// Builds a named control with its bounds already set, so each test reads as a list of
        /// rectangles.
        /// </summary>
        private static BaseControl Control(string name, int left, int top, int width, int height)
        {
            var control = new BaseControl(name);
            control.SetBounds(left, top, width, height);
            return control;
        }

        [Fact]
        public void ChildrenAreParentedRegisteredAndLaidOut()
        {
            GuiManager manager = Engine.Start();
            var gui = new Gui("Main");
            var window = new BaseControl("Window") { AutoSize = true };
            var small = Control("Small", 0, 0, 50, 20);
            var large = Control("Large", 0, 0, 80, 40);
            var icon = Control("Icon", 0, 0, 5, 5);
            large.Controls.Add(icon);
            large.SetUpdateFlags(UpdateTypes.Always);

            gui.Controls.Add(window);
            window.Controls.Add(small);
            // Large is inserted at index 0 and then added again, and null is added too; the count
            // of 2 shows that both the repeat and the null are ignored.
            window.Controls.Insert(0, large);
            window.Controls.Add(large);
            window.Controls.Add(null);

            // The window hangs under gui, so no new control is expected among the orphans, and
            // icon, two levels down, already reports gui as its Gui.
            Assert.Empty(manager.OrphanControls);
            Assert.Equal(2, window.Controls.Count);
            Assert.Same(window, large.Parent);
            Assert.Same(gui, icon.Gui);
            // With large flagged Always, the window is expected to report DirtyChildControl rather
            // than a flag of its own.
            Assert.Equal(UpdateTypes.DirtyChildControl, window.UpdateType);
            // With AutoSize on, the window takes its largest child's 80 by 40, and once large
            // leaves it shrinks to small's 50 by 20.
            Assert.Equal(new Size(80, 40), window.Size);

            // Removal answers true once and false on a repeat, and detaches the whole subtree, so
            // icon loses its Gui while small keeps it.
            Assert.True(window.Controls.Remove(large));
            Assert.False(window.Controls.Remove(large));
            Assert.Null(large.Parent);
            Assert.Null(icon.Gui);
            Assert.Same(gui, small.Gui);
            Assert.Equal(new Size(50, 20), window.Size);
        }

        [Fact]
        public void DockedChildrenTakeTheirSlicesInTheOrderAdded()
        {
            Engine.Start();
            var window = Control("Window", 0, 0, 300, 200);
            var left = new BaseControl("Left") { Dock = DockStyle.Left, Margin = new Padding(5, 5, 5, 5) };
            left.SetBounds(0, 0, 50, 0);
            var top = new BaseControl("Top") { Dock = DockStyle.Top };
            top.SetBounds(0, 0, 0, 20);
            var right = new BaseControl("Right") { Dock = DockStyle.Right };
            right.SetBounds(0, 0, 40, 0);
            var bottom = new BaseControl("Bottom") { Dock = DockStyle.Bottom };
            bottom.SetBounds(0, 0, 0, 30);
            var fill = new BaseControl("Fill") { Dock = DockStyle.Fill };
            // Slices are cut in the order added: left, 5 in on every side, is 200 - 10 = 190 tall;
            // top starts after left's margin at 5 + 50 + 5 = 60 and spans the other 240; right
            // sits at 300 - 40 = 260 below top's 20; bottom sits at 200 - 30 = 170, 260 - 60 = 200
            // wide; fill gets the 200 by 150 that remains.
            foreach (var c in new[] { left, top, right, bottom, fill })
            {
                window.Controls.Add(c);
            }

            Assert.Equal(new Rectangle(5, 5, 50, 190), new Rectangle(left.Position, left.Size));
            Assert.Equal(new Rectangle(60, 0, 240, 20), new Rectangle(top.Position, top.Size));
            Assert.Equal(new Rectangle(260, 20, 40, 180), new Rectangle(right.Position, right.Size));
            Assert.Equal(new Rectangle(60, 170, 200, 30), new Rectangle(bottom.Position, bottom.Size));
            Assert.Equal(new Rectangle(60, 20, 200, 150), new Rectangle(fill.Position, fill.Size));
        }

        [Fact]
        public void AnchoredChildrenFollowTheirParentsNewSize()
        {
            Engine.Start();
            var window = Control("Window", 0, 0, 200, 100);
            var stretched = Control("Stretched", 10, 10, 50, 10);
            stretched.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            var right = Control("Right", 150, 10, 40, 10);
            right.Anchor = AnchorStyles.Right | AnchorStyles.Top;
            var centred = Control("Centred", 0, 0, 40, 20);
            centred.Anchor = AnchorStyles.HorizontalCenter | AnchorStyles.VerticalCenter;
            var free = Control("Free", 10, 10, 50, 10);
            free.Anchor = AnchorStyles.None;
            foreach (var c in new[] { stretched, right, centred, free })
            {
                window.Controls.Add(c);
            }

            // The window grows by 100 by 50: stretched widens to 50 + 100 = 150, right shifts to
            // 150 + 100 = 250, and centred goes to ((300 - 40) / 2, (150 - 20) / 2) = (130, 65).
            // Free, with no anchor, moves by half the growth to (60, 35), leaving 300 - 60 - 50 =
            // 190 on its right.
            window.SetBounds(0, 0, 300, 150);

            Assert.Equal(150, stretched.Width);
            Assert.Equal(250, right.Left);
            Assert.Equal(new Point(130, 65), centred.Position);
            Assert.Equal(new Point(60, 35), free.Position);
            Assert.Equal(190, free.DistRight);
        }

        [Fact]
        public void AutoSizedChildFitsItsChildrenAndKeepsItsLeftEdge()
        {
            Engine.Start();
            var window = Control("Window", 0, 0, 200, 100);
            var panel = Control("Panel", 10, 10, 100, 50);
            panel.Controls.Add(Control("Label", 0, 0, 30, 15));
            window.Controls.Add(panel);

            // The panel shrinks to its label's 30 by 15 while its position stays, so DistRight is
            // 200 - 10 - 30 = 160 and DistBottom is 100 - 10 - 15 = 75.
            panel.AutoSize = true;
            window.PerformLayout(panel, "AutoSize");

            Assert.Equal(new Size(30, 15), panel.Size);
            Assert.Equal(160, panel.DistRight);
            Assert.Equal(75, panel.DistBottom);
        }

        [Fact]
        public void ScriptingSchemeReadsBackWhatItWrote()
        {
            GuiManager manager = Engine.Start();
            var gui = new Gui("Main");
            // The gui is registered with the manager before the round trip, and the read map's
            // Control is expected to be the very same ok instance.
            manager.Guis.Add(gui);
            var window = new BaseControl("Window");
            var ok = new BaseControl("Ok");
            window.Controls.Add(ok);
            gui.Controls.Add(window);
            var scheme = new ScriptingScheme("Scripts") { FilePath = "scripts/main.cs" };
            scheme.ReferencedAssemblies.Add("System.Xml");
            var map = new ScriptingScheme.ScriptMap(ok);
            // Click is mapped to OnOk twice and then to Log; the read map must hold the same
            // EventMethods as the written one, whatever the repeats left there.
            map.SetEventMethod("Click", "OnOk");
            map.SetEventMethod("Click", "OnOk");
            map.SetEventMethod("Click", "Log");
            scheme.ScriptMaps.Add(map);

            var text = new StringWriter();
            using (var writer = new XmlTextWriter(text))
            {
                scheme.Serialize(writer);
            }
            var document = new XmlDocument();
            document.LoadXml(text.ToString());
            var read = new ScriptingScheme(document.DocumentElement);

            Assert.Equal("Scripts", read.Name);
            Assert.Equal("scripts/main.cs", read.FilePath);
            Assert.Equal(new[] { "System.Xml" }, read.ReferencedAssemblies);
            Assert.Same(ok, read.ScriptMaps.Single().Control);
            Assert.Equal(map.EventMethods, read.ScriptMaps[0].EventMethods);
        }
    }
}
