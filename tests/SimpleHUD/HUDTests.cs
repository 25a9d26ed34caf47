/*
 * Unit tests for the SimpleHUD control tree, run with no application around them. They cover
 * anchoring on resize, fades, slides and scaling, mouse hit-testing through nested containers,
 * reparenting, and the engine's paint walk recorded by a fake renderer. Animations advance only
 * when the test calls Update with a fixed frame, so positions and the counts of stop events are
 * exact.
 */
using System;
using System.Collections.Generic;
using Velravan.SimpleHUD;
using Xunit;

namespace Tests.SimpleHUD {
    public class HUDControlTests {
        /// <summary>
        /// One 20 ms step, passed to every Update so that each animation frame moves by the same
        /// amount.
        /// </summary>
        static readonly TimeSpan Frame = TimeSpan.FromMilliseconds(20);

        [Fact]
        public void Children_follow_their_anchors_when_the_container_is_resized() {
            HUDContainerSimple c = new HUDContainerSimple { Bounds = new RectangleS(0, 0, 100, 100) };
            HUDControl right = new HUDControl { Bounds = new RectangleS(80, 10, 10, 10), Anchor = Anchor.Right | Anchor.Top };
            HUDControl stretch = new HUDControl { Bounds = new RectangleS(10, 10, 80, 10), Anchor = Anchor.Horizontal };
            HUDControl bottom = new HUDControl { Bounds = new RectangleS(10, 80, 10, 10), Anchor = Anchor.Bottom };
            HUDControl all = new HUDControl { Bounds = new RectangleS(10, 10, 80, 80), Anchor = Anchor.All };
            HUDControl none = new HUDControl { Bounds = new RectangleS(10, 10, 10, 10) };
            c.Add(right); c.Add(stretch); c.Add(bottom); c.Add(all); c.Add(none);
            // The container grows by 50 in width and 20 in height. The right-anchored control
            // keeps its gap, so x goes 80 to 130. The stretched control widens from 80 to 130, the
            // bottom one moves down from 80 to 100, and Anchor.All grows in both directions. The
            // unanchored control stays put, and IsMoving stays false because the resize places the
            // controls instead of animating them.
            c.Size = new SizeS(150, 120);
            Assert.Equal(new RectangleS(130, 10, 10, 10), right.Bounds);
            Assert.Equal(new RectangleS(10, 10, 130, 10), stretch.Bounds);
            Assert.Equal(new RectangleS(10, 100, 10, 10), bottom.Bounds);
            Assert.Equal(new RectangleS(10, 10, 130, 100), all.Bounds);
            Assert.Equal(new RectangleS(10, 10, 10, 10), none.Bounds);
            Assert.False(right.IsMoving);
        }

        [Fact]
        public void A_fade_repeated_every_frame_arrives_once() {
            HUDControl c = new HUDControl { Alpha = 0 };
            int stopped = 0;
            c.FadingStopped += (s, e) => stopped++;
            // The same Fade is requested again on every frame, yet FadingStopped must fire only
            // once when 255 is reached.
            for (int i = 0; i < 100; i++) { c.Fade(255, 6); c.Update(Frame); }
            Assert.Equal(255, c.Alpha);
            Assert.Equal(1, stopped);
            c.Fade(0, 6);
            c.Update(Frame);
            Assert.True(c.IsFading);
            c.Alpha = 40;                    // setting alpha stops the fade
            Assert.False(c.IsFading);
            // Once the fade has stopped, a further frame leaves alpha at 40 instead of carrying it
            // on toward 0.
            c.Update(Frame);
            Assert.Equal(40, c.Alpha);
        }

        [Fact]
        public void A_slide_and_a_scale_reach_their_targets_and_stop_once() {
            // The parent's offset of (100, 50) lets the test check absolute bounds: (200, 0)
            // becomes (300, 50).
            HUDContainerSimple parent = new HUDContainerSimple { Location = new PointS(100, 50) };
            HUDControl c = new HUDControl { Bounds = new RectangleS(0, 0, 10, 10) };
            parent.Add(c);
            int stopped = 0;
            // The handler checks the size at the moment the event fires, so the stop must come
            // only after both the slide and the scale are done.
            c.MovementStopped += (s, e) => { stopped++; Assert.Equal(new SizeS(40, 20), c.Size); };
            c.Destination = new PointS(200, 0);
            c.DestinationSize = new SizeS(40, 20);
            c.Update(Frame);
            Assert.True(c.IsMoving);
            // One frame moves the control only part of the way toward x = 200.
            Assert.True(c.Location.X > 0 && c.Location.X < 200);
            // Destination is set again every frame, and the parent's Update drives the child.
            // Setting it again must neither restart the slide nor raise a second stop.
            for (int i = 0; i < 200; i++) { c.Destination = new PointS(200, 0); parent.Update(Frame); }
            Assert.Equal(new RectangleS(200, 0, 40, 20), c.Bounds);
            Assert.Equal(new RectangleS(300, 50, 40, 20), c.AbsoluteBounds);
            Assert.Equal(1, stopped);
            c.Location = new PointS(5, 5);   // a control at rest is placed, not slid
            // The direct placement must not start a movement or raise another stop event.
            parent.Update(Frame);
            Assert.False(c.IsMoving);
            Assert.Equal(1, stopped);
        }

        [Fact]
        public void Clicks_reach_visible_controls_under_the_pointer_but_not_hidden_pages() {
            HUDContainerSimple root = new HUDContainerSimple { Bounds = new RectangleS(0, 0, 200, 200) };
            HUDPage page = new HUDPage { Bounds = new RectangleS(0, 0, 200, 200) };
            HUDContainerSimple panel = new HUDContainerSimple { Bounds = new RectangleS(50, 50, 100, 100) };
            HUDControl button = new HUDControl { Bounds = new RectangleS(10, 10, 20, 20) };
            panel.Add(button); page.Add(panel); root.Add(page);
            List<HUDControl.MouseEventArgs> downs = new List<HUDControl.MouseEventArgs>();
            button.OnMouseDown += (s, e) => downs.Add(e);
            // (65, 65) lies in the panel at (50, 50) and then in the button at (10, 10) inside it.
            // That gives the local point 65 − 50 − 10 = 15 on each axis, as asserted below.
            root.MouseDown(new PointS(65, 65), HUDControl.MouseButtons.Right);
            Assert.Empty(downs);                         // a page starts transparent
            page.Alpha = 255;
            root.MouseDown(new PointS(65, 65), HUDControl.MouseButtons.Right);
            // In panel coordinates this point is (45, 45), which is outside the button's range of
            // 10 to 30, so no second press is recorded.
            root.MouseDown(new PointS(95, 95), HUDControl.MouseButtons.Right);
            HUDControl.MouseEventArgs e1 = Assert.Single(downs);
            Assert.Equal(new PointS(15, 15), e1.Point);
            Assert.Equal(HUDControl.MouseButtons.Right, e1.Button);
            int entered = 0;
            button.OnMouseEnter += (s, e) => entered++;
            // The pointer moves twice inside the button, but OnMouseEnter must fire only on the
            // first move.
            root.UpdateMousePosition(new PointS(70, 70));
            root.UpdateMousePosition(new PointS(71, 71));
            Assert.True(button.IsMouseOver);
            Assert.Equal(1, entered);
        }

        [Fact]
        public void A_child_added_elsewhere_leaves_its_old_parent() {
            HUDContainerSimple a = new HUDContainerSimple(), b = new HUDContainerSimple();
            HUDControl c = new HUDControl();
            a.Add(c);
            // Adding c to b takes it out of a, so a control belongs to one parent at a time.
            b.Add(c);
            Assert.Equal(0, a.Count);
            Assert.Same(b, c.Parent);
            // An index of −1 gives null rather than an exception.
            Assert.Null(b.Get<HUDControl>(-1));
            Assert.True(b.Remove(c));
            Assert.Null(c.Parent);
        }
    }

    public class HUDEngineTests {
        /// <summary>
        /// Fake renderer that records only image paints and container enter and leave calls as
        /// strings. Its other members report every resource as loaded and do nothing.
        /// </summary>
        class Recorder : HUDRenderer {
            public List<string> Calls = new List<string>();
            public bool ImageLoaded(HUDImage image) { return true; }
            public void LoadImage(HUDImage image) { }
            public void UnloadImage(HUDImage image) { }
            public void PaintImage(RectangleS bounds, RectangleS source, byte alpha, HUDImage image) { Calls.Add("image " + bounds + " " + source + " " + alpha); }
            public bool VideoLoaded(HUDVideo2 video) { return true; }
            public void LoadVideo(HUDVideo2 video) { }
            public void UnloadVideo(HUDVideo2 video) { }
            public void PaintVideo(RectangleS bounds, RectangleS source, byte alpha, HUDVideo2 video) { }
            public bool HasFont(HUDFont hudFont) { return true; }
            public void LoadFont(HUDFont hudFont) { }
            public void UnloadFont(HUDFont hudFont) { }
            public void PaintText(RectangleS paintArea, RectangleS rectangleS, int a, HUDLabel font, int page) { }
            public void EnterContainer(RectangleS activeArea) { Calls.Add("enter " + activeArea); }
            public void LeaveContainer(RectangleS activeArea) { Calls.Add("leave"); }
            public SizeS GetCanvasSize() { return new SizeS(100, 100); }
            public void Reset() { }
            public void Initialize() { }
            public void BeginDraw() { }
            public void EndDraw() { }
            public void Dispose() { }
        }

        [Fact]
        public void Painting_clips_to_the_container_compounds_alpha_and_skips_hidden_parts() {
            Recorder r = new Recorder();
            HUDEngine hud = new HUDEngine(r) { Bounds = new RectangleS(0, 0, 100, 100) };
            HUDContainerSimple box = new HUDContainerSimple { Bounds = new RectangleS(10, 10, 50, 50), Alpha = 128 };
            HUDImage img = new HUDImage("a.png") { Bounds = new RectangleS(30, 0, 40, 40), ImageSize = new RectangleS(0, 0, 80, 80) };
            HUDImage hidden = new HUDImage("b.png") { Bounds = new RectangleS(0, 0, 10, 10), Visible = false };
            HUDContainerSimple clear = new HUDContainerSimple { Bounds = new RectangleS(0, 0, 10, 10), Alpha = 0 };
            box.Add(img); box.Add(hidden); hud.Add(box); hud.Add(clear);
            // The image at (30, 0) inside the box at (10, 10) spans x 40 to 80, and the box clips
            // it at 60, giving bounds (40, 10, 20, 40). With an 80×80 source drawn at 40×40 (a
            // ratio of 2), the visible width of 20 maps to a source width of 40. The alpha is the
            // box's 128 applied to 255. The hidden image and the transparent container produce no
            // calls.
            hud.PaintContainer(255, RectangleS.Empty, hud.Bounds, hud);
            Assert.Equal(new[] {
                "enter " + new RectangleS(0, 0, 100, 100),
                "enter " + new RectangleS(10, 10, 50, 50),
                "image " + new RectangleS(40, 10, 20, 40) + " " + new RectangleS(0, 0, 40, 80) + " 128",
                "leave", "leave" }, r.Calls);
        }
    }
}
