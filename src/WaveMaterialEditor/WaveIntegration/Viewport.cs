/*
 * Hosts the engine inside a GTK drawing area. A GLib timeout, armed when the widget is realised,
 * creates GameApp on its first tick at the widget's allocated size. On every tick that is not
 * minimised it advances and draws one engine frame and queues a redraw. The expose handler copies
 * the engine's screen frame into a Pixbuf scaled to the widget. Mouse events are written into the
 * engine's shared mouse state only once GameApp exists, and destroying the widget removes the
 * timer and deactivates the app.
 */
using System;
using System.Diagnostics;
using Gdk;
using Gtk;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Input;
using WaveEngine.Framework.Services;

namespace WaveMaterialEditor.WaveIntegration
{
    /// <summary>
    /// Hosts GameApp in the window: runs its frames on the GTK main loop, shows the frame that the
    /// engine drew and hands the mouse to the engine's input.
    /// </summary>
    public class Viewport : DrawingArea
    {
        /// <summary>
        /// Timer period: 33 ms gives roughly 30 frames a second.
        /// </summary>
        private const uint FrameMilliseconds = 33;

        private GameApp app;
        private uint frameTimer;
        private readonly Stopwatch frameClock = new Stopwatch();

        /// <summary>Raised from the main loop once the engine's Game is initialised.</summary>
        public event EventHandler Initialized;

        /// <summary>While true, no frames run.</summary>
        public bool IsMinimized { get; set; }

        public Viewport()
        {
            // Without these masks GTK does not deliver button and motion events to this widget, so
            // the engine's mouse would never change.
            this.Events |= EventMask.ButtonPressMask | EventMask.ButtonReleaseMask | EventMask.PointerMotionMask;
        }

        protected override void OnRealized()
        {
            base.OnRealized();
            // The engine starts on the first tick, after the window that holds this widget is built.
            this.frameTimer = GLib.Timeout.Add(FrameMilliseconds, this.OnFrame);
        }

        private bool OnFrame()
        {
            if (this.app == null)
            {
                // The app is sized from the allocation at the first tick; later size changes are
                // met only by the expose handler scaling the frame to the current allocation.
                this.app = new GameApp(this.Allocation.Width, this.Allocation.Height);
                // Forwards the engine's Initialized with this widget as sender; the game argument
                // is dropped.
                this.app.Initialized += (s, game) => this.Initialized?.Invoke(this, EventArgs.Empty);
                this.app.Initialize();
                WaveServices.Input.MouseState.IsConnected = true;
                // Started only now, so the first frame's elapsed time counts from the app's
                // creation, not from realisation.
                this.frameClock.Start();
            }

            if (!this.IsMinimized)
            {
                // Elapsed is read before the restart, so each Update and Draw gets the time since
                // the previous frame: ticks at 0, 33 and 70 ms pass 33 ms, then 37 ms.
                TimeSpan elapsed = this.frameClock.Elapsed;
                this.frameClock.Restart();
                this.app.Update(elapsed);
                this.app.Draw(elapsed);
                this.QueueDraw();
            }

            // Returning true keeps the timeout running; only OnDestroyed removes it.
            return true;
        }

        protected override bool OnExposeEvent(EventExpose evnt)
        {
            // Before the first tick there is no engine frame to copy.
            if (this.app == null) return true;

            RenderTarget frame = WaveServices.GraphicsDevice.ScreenFrame;
            WaveEngine.Common.Graphics.Color[] pixels = WaveServices.GraphicsDevice.RenderTargets.GetData(frame);
            // GetData gives one Color per pixel, row by row; each becomes four bytes R, G, B, A,
            // the layout of a Pixbuf with alpha, so a 100×80 frame gives 32000 bytes.
            var rgba = new byte[pixels.Length * 4];
            for (int i = 0; i < pixels.Length; i++)
            {
                rgba[i * 4] = pixels[i].R;
                rgba[i * 4 + 1] = pixels[i].G;
                rgba[i * 4 + 2] = pixels[i].B;
                rgba[i * 4 + 3] = pixels[i].A;
            }

            // The rowstride is Width*4 because the buffer has no row padding; the
            // nearest-neighbour scale stretches the frame to the current allocation.
            using (var image = new Pixbuf(rgba, Colorspace.Rgb, true, 8, frame.Width, frame.Height, frame.Width * 4))
            using (Pixbuf scaled = image.ScaleSimple(this.Allocation.Width, this.Allocation.Height, InterpType.Nearest))
            {
                this.GdkWindow.DrawPixbuf(this.Style.BlackGC, scaled, 0, 0, 0, 0, -1, -1, RgbDither.None, 0, 0);
            }

            return true;
        }

        protected override bool OnButtonPressEvent(EventButton evnt)
        {
            // Only the left button reaches the engine; other buttons are consumed and ignored.
            if (evnt.Button == 1) this.SetMouse(evnt.X, evnt.Y, ButtonState.Pressed);
            return true;
        }

        protected override bool OnButtonReleaseEvent(EventButton evnt)
        {
            if (evnt.Button == 1) this.SetMouse(evnt.X, evnt.Y, ButtonState.Release);
            return true;
        }

        protected override bool OnMotionNotifyEvent(EventMotion evnt)
        {
            // Motion keeps the last button state, so a drag reports moves with the button still
            // pressed.
            if (this.app != null) this.SetMouse(evnt.X, evnt.Y, WaveServices.Input.MouseState.LeftButton);
            return true;
        }

        private void SetMouse(double x, double y, ButtonState leftButton)
        {
            // Events that arrive before the first tick, when there is no app, are dropped.
            if (this.app == null) return;
            WaveServices.Input.MouseState.X = (int)x;
            WaveServices.Input.MouseState.Y = (int)y;
            WaveServices.Input.MouseState.LeftButton = leftButton;
        }

        protected override void OnDestroyed()
        {
            // A zero id means no timer is armed; resetting it to zero keeps a second destroy from
            // removing the source again.
            if (this.frameTimer != 0) GLib.Source.Remove(this.frameTimer);
            this.frameTimer = 0;
            this.app?.OnDeactivate();
            this.app = null;
            base.OnDestroyed();
        }
    }
}
