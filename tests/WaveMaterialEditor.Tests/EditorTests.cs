/*
 * xUnit tests that run the whole material editor under GTK. Each test builds MainWindow with the
 * arguments Main gets, pumps the GTK loop until the viewport's GameApp has a Game and the window
 * is sensitive again, then drives widgets and reads private fields by reflection to check the
 * preview scene, the property panel and the files written. Tests that end the program run the real
 * main loop under a ten-second watchdog and pass only if the editor quits it itself. Parallel runs
 * are turned off because GTK and the engine's static services are shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Gtk;
using WaveEditor.Core;
using WaveEditor.Core.Messages;
using WaveEditor.GTKUtils.Widgets;
using WaveEngine.Components.Graphics3D;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Models;
using WaveEngine.Materials;
using WaveMaterialEditor.Viewport;
using WaveMaterialEditor.Viewport.Behaviors;
using WaveMaterialEditor.WaveIntegration;
using Xunit;
using EngineColor = WaveEngine.Common.Graphics.Color;
using ViewportWidget = WaveMaterialEditor.WaveIntegration.Viewport;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WaveMaterialEditor.Tests
{
    /// <summary>Each test starts the editor as Main does, under Xvfb, and drives its widgets.</summary>
    public class EditorTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own project folder; the
        /// Guid keeps folders from different runs apart.
        /// </summary>
        private readonly string project = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "wmat-" + Guid.NewGuid())).FullName;
        private readonly string folder;
        /// <summary>
        /// Starts true, so the first test fails if the viewport's Initialized never fires; Start's
        /// handler overwrites it with the window's sensitivity at that moment.
        /// </summary>
        private bool sensitiveWhileLoading = true;

        static EditorTests()
        {
            // Application.Init must run once per process before any widget exists; the static
            // constructor runs before the first test instance is made.
            Application.Init();
        }

        public EditorTests()
        {
            this.folder = Directory.CreateDirectory(Path.Combine(this.project, "Assets")).FullName;
        }

        /// <summary>
        /// The recursive delete also removes the .wmat files that the tests wrote.
        /// </summary>
        public void Dispose() => Directory.Delete(this.project, true);

        [Fact]
        public void StartListsTheShadersAndShowsTheEngineFrame()
        {
            MainWindow win = this.Start(this.project, this.folder);

            // The window was still insensitive when the engine raised Initialized, so it stays
            // disabled while the project loads.
            Assert.False(this.sensitiveWhileLoading);
            Assert.NotNull(win.Icon);
            Assert.Equal(new[] { "StandardMaterial", "BasicMaterial", "TextureMaterial" }, Entries(Get<ComboBox>(win, "cShader")));
            Assert.Equal(0, Get<ComboBox>(win, "cShader").Active);
            Assert.IsType<StandardMaterial>(Scene(win).ModelMaterial);
            Assert.Same(Scene(win).ModelMaterial, Get<PropertyPanel>(win, "propertyPanel").CurrentInstance.Instance);
            // 128 in each channel matches the engine's Color.Gray.
            Assert.Equal(new byte[] { 128, 128, 128 }, ShownPixel(win));
            Close(win);
        }

        [Fact]
        public void ModelListSwapsThePreviewMesh()
        {
            MainWindow win = this.Start(this.project, this.folder);
            Get<ComboBox>(win, "cModel").Active = 3;

            Entity model = Get<Entity>(Scene(win), "model");
            Assert.Equal("Torus", model.FindComponent<Model>().Primitive);
            // A single Model component shows that the old mesh was replaced, not stacked beside
            // the new one.
            Assert.Single(Get<List<Component>>(model, "components").OfType<Model>());
            Assert.Equal(1.5f, model.FindComponent<Transform3D>().Scale.X);
            Close(win);
        }

        [Fact]
        public void BackgroundColourReachesTheNextFrame()
        {
            MainWindow win = this.Start(this.project, this.folder);
            var button = Get<ColorButton>(win, "cBackground");
            button.Color = new Gdk.Color(255, 0, 0);
            // Setting Color alone raises no signal; emitting color-set runs the editor's handler
            // as a user's pick would.
            GLib.Signal.Emit(button, "color-set");

            // The new colour reaches the screen only on a later timer tick and expose, so this
            // waits up to ten seconds for red to show.
            Assert.True(Pump(() => ShownPixel(win)[0] == 255));
            Assert.Equal(new byte[] { 255, 0, 0 }, ShownPixel(win));
            Close(win);
        }

        [Fact]
        public void ShaderChoicePutsANewInstanceOnThePreviewAndThePanel()
        {
            MainWindow win = this.Start(this.project, this.folder);
            Get<ComboBox>(win, "cShader").Active = 1;

            Assert.IsType<BasicMaterial>(Scene(win).ModelMaterial);
            // The same instance on both sides means panel edits go straight to the previewed
            // material.
            Assert.Same(Scene(win).ModelMaterial, Get<PropertyPanel>(win, "propertyPanel").CurrentInstance.Instance);
            Close(win);
        }

        [Fact]
        public void PanelEditsChangeThePreviewedMaterial()
        {
            MainWindow win = this.Start(this.project, this.folder);
            var panel = Get<PropertyPanel>(win, "propertyPanel");
            ((CheckButton)Editor(panel, "LightingEnabled")).Active = true;
            var colour = (ColorButton)Editor(panel, "DiffuseColor");
            // Gdk.Color(0, 255, 0) holds green as 65535; the panel divides it by 65535 to get 1,
            // which the engine Color turns into 255.
            colour.Color = new Gdk.Color(0, 255, 0);
            GLib.Signal.Emit(colour, "color-set");

            var standard = (StandardMaterial)Scene(win).ModelMaterial;
            Assert.True(standard.LightingEnabled);
            // Alpha is 0 because the panel's colour editor keeps the alpha the old colour had,
            // here 0.
            Assert.Equal(new EngineColor(0, 255, 0, 0), standard.DiffuseColor);

            // The shader switch rebuilds the panel's rows for BasicMaterial, so the Alpha entry
            // exists, and each Changed writes the parsed text at once.
            Get<ComboBox>(win, "cShader").Active = 1;
            ((Entry)Editor(panel, "Alpha")).Text = "0.5";
            Assert.Equal(0.5f, ((BasicMaterial)Scene(win).ModelMaterial).Alpha);
            Close(win);
        }

        [Fact]
        public void DragInTheViewportTiltsAndSpinsThePreview()
        {
            MainWindow win = this.Start(this.project, this.folder);
            var viewport = Get<ViewportWidget>(win, "viewport");
            // Screen origin of the viewport, needed because WarpPointer works in screen
            // coordinates while the simulated buttons use window coordinates.
            viewport.GdkWindow.GetOrigin(out int left, out int top);

            // Synthesises a left press at window point (50, 50); each pump that follows lets the
            // frame timer and the event handlers run.
            gdk_test_simulate_button(viewport.GdkWindow.Handle, 50, 50, 1, 0, ButtonPress);
            Pump(() => false, 200);
            // With the button held, the pointer moves 60 pixels right and 40 down; the asserts
            // below expect a tilt of 0.2 about X on the gizmo and a spin of 0.3 about Y on its
            // child.
            Gdk.Display.Default.WarpPointer(Gdk.Screen.Default, left + 110, top + 90);
            Pump(() => false, 200);
            gdk_test_simulate_button(viewport.GdkWindow.Handle, 110, 90, 1, 0, ButtonRelease);
            Pump(() => false, 200);

            // The gizmo is the only top-level entity with a RotatingBehavior; Single fails if
            // there is none or more than one.
            Entity gizmo = Get<List<Entity>>(Scene(win).EntityManager, "Entities").Single(e => e.FindComponent<RotatingBehavior>() != null);
            var rotating = gizmo.FindComponent<RotatingBehavior>();
            Assert.Equal(0.2f, rotating.Transform.LocalRotation.X, 4);
            Assert.Equal(0.3f, gizmo.ChildEntities.First().FindComponent<Transform3D>().LocalRotation.Y, 4);

            // The tilt stops at plus or minus pi/2.
            rotating.Orbit(new WaveEngine.Common.Math.Vector2 { Y = 10 });
            rotating.CommitChanges();
            // A drag of 10 is far past the range, so the result is the clamp at pi/2 and not the
            // raw value.
            Assert.Equal(Math.PI / 2, rotating.Transform.LocalRotation.X, 4);
            rotating.Orbit(new WaveEngine.Common.Math.Vector2 { Y = -10 });
            rotating.CommitChanges();
            Assert.Equal(-Math.PI / 2, rotating.Transform.LocalRotation.X, 4);
            Close(win);
        }

        [Fact]
        public void CreateWritesANewMaterialBesideTheOldOnesAndCloses()
        {
            MainWindow win = this.Start(this.project, this.folder);
            ((CheckButton)Editor(Get<PropertyPanel>(win, "propertyPanel"), "LightingEnabled")).Active = true;
            // Create ends the program, so RunUntilQuit checks that the click itself quits the main
            // loop.
            Assert.True(RunUntilQuit(() => Get<Button>(win, "bCreate").Click()));

            string first = Path.Combine(this.folder, "MyMaterial.wmat");
            var model = WaveEditorServices.SerializationService.Deserialize<MaterialModel>(first);
            Assert.Equal(new Version(1, 0), model.Version);
            Assert.True(((StandardMaterial)model.Material).LightingEnabled);
            // A 100×100 thumbnail at four bytes per pixel is 40000 bytes.
            Assert.Equal(100 * 100 * 4, model.Thumbnail.Length);
            Assert.False(string.IsNullOrEmpty(model.Id));

            byte[] firstBytes = File.ReadAllBytes(first);
            // A second run in the same process must leave the first file untouched: NameService
            // skips MyMaterial.wmat and picks MyMaterial1.wmat, and the new model gets a fresh Id.
            win = this.Start(this.project, this.folder);
            Assert.True(RunUntilQuit(() => Get<Button>(win, "bCreate").Click()));
            Assert.Equal(firstBytes, File.ReadAllBytes(first));
            string second = Path.Combine(this.folder, "MyMaterial1.wmat");
            Assert.NotEqual(model.Id, WaveEditorServices.SerializationService.Deserialize<MaterialModel>(second).Id);
        }

        [Fact]
        public void UpdateWritesTheEditedMaterialBackWithItsId()
        {
            string file = Path.Combine(this.folder, "Shiny.wmat");
            // Writes an existing material as the editor would, so the third argument opens it for
            // update.
            WaveEditorServices.SerializationService.Serialize(file, new MaterialModel { Version = new Version(1, 0), Material = new BasicMaterial { Alpha = 0.25f }, Id = "shiny-id" });
            MainWindow win = this.Start(this.project, this.folder, file);

            Assert.Equal("Shiny - Material Editor", win.Title);
            Assert.Equal("Update", Get<Button>(win, "bCreate").Label);
            Assert.Equal("BasicMaterial", Get<ComboBox>(win, "cShader").ActiveText);
            Assert.Equal(0.25f, ((BasicMaterial)Scene(win).ModelMaterial).Alpha);
            var alpha = (Entry)Editor(Get<PropertyPanel>(win, "propertyPanel"), "Alpha");
            // The panel converts with the invariant culture, so the text is "0.25" with a dot
            // whatever the locale.
            Assert.Equal("0.25", alpha.Text);

            alpha.Text = "0.75";
            Assert.True(RunUntilQuit(() => Get<Button>(win, "bCreate").Click()));
            var model = WaveEditorServices.SerializationService.Deserialize<MaterialModel>(file);
            Assert.Equal(0.75f, ((BasicMaterial)model.Material).Alpha);
            // On update the Id read from the file is written back instead of a new one.
            Assert.Equal("shiny-id", model.Id);
        }

        [Fact]
        public void AThirdArgumentThatNamesNoFileIsCreatedThere()
        {
            string file = Path.Combine(this.folder, "New.wmat");
            MainWindow win = this.Start(this.project, this.folder, file);

            Assert.Equal("Create", Get<Button>(win, "bCreate").Label);
            Assert.True(RunUntilQuit(() => Get<Button>(win, "bCreate").Click()));
            Assert.IsType<StandardMaterial>(WaveEditorServices.SerializationService.Deserialize<MaterialModel>(file).Material);
        }

        [Fact]
        public void CancelOrAnExitMessageEndsTheProgram()
        {
            MainWindow win = this.Start(this.project, this.folder);
            MaterialScene scene = Scene(win);
            Assert.True(RunUntilQuit(() => Get<Button>(win, "bCancel").Click()));

            // A null app shows that cancelling destroyed the viewport, since OnDestroyed clears
            // it.
            Assert.Null(Get<GameApp>(Get<ViewportWidget>(win, "viewport"), "app"));
            // After the window is closed the old scene no longer reacts to messages, so the
            // preview keeps the sphere it started with.
            WaveEditorServices.MessengerService.Send(new ModelTypeMessage(ModelTypeMessage.ModelTypes.Cube));
            Assert.Equal("Sphere", Get<Entity>(scene, "model").FindComponent<Model>().Primitive);

            win = this.Start(this.project, this.folder);
            Assert.True(RunUntilQuit(() => WaveEditorServices.MessengerService.Send(new ExitMessage())));
        }

        /// <summary>
        /// GdkEventType values of GDK_BUTTON_PRESS and GDK_BUTTON_RELEASE.
        /// </summary>
        private const int ButtonPress = 4, ButtonRelease = 7;

        /// <summary>
        /// Binds from the X11 build of GDK 2, so these tests need that library at run time.
        /// </summary>
        [DllImport("libgdk-x11-2.0.so.0")]
        private static extern bool gdk_test_simulate_button(IntPtr window, int x, int y, uint button, int modifiers, int type);

        /// <summary>Creates and shows the window as Main does, then waits until the project has loaded.</summary>
        private MainWindow Start(params string[] args)
        {
            var win = new MainWindow(args);
            win.Show();
            // Subscribed after Show but before any pumping, so it catches Initialized, which is
            // raised from the viewport's first timer tick.
            Get<ViewportWidget>(win, "viewport").Initialized += (s, e) => this.sensitiveWhileLoading = win.Sensitive;
            // Ready means the engine's Game exists and the window is sensitive again after
            // loading; fails if that takes longer than ten seconds.
            Assert.True(Pump(() => Get<GameApp>(Get<ViewportWidget>(win, "viewport"), "app")?.Game != null && win.Sensitive));
            return win;
        }

        private static void Close(MainWindow win) => Assert.True(RunUntilQuit(() => Get<Button>(win, "bCancel").Click()));

        /// <summary>Runs the GTK loop as Main does until the editor quits it; false if it never does.</summary>
        private static bool RunUntilQuit(System.Action action)
        {
            // quit starts true and only the watchdog sets it false; if the editor quits first, the
            // watchdog is removed so it cannot end a later loop.
            bool quit = true;
            uint watchdog = GLib.Timeout.Add(10000, () => { quit = false; Application.Quit(); return false; });
            // The action runs from inside the loop, so a Quit it triggers ends this Run.
            GLib.Idle.Add(() => { action(); return false; });
            Application.Run();
            if (quit) GLib.Source.Remove(watchdog);
            return quit;
        }

        private static bool Pump(Func<bool> done, int milliseconds = 10000)
        {
            var clock = Stopwatch.StartNew();
            // Drains every pending GTK event, then sleeps 5 ms so the 33 ms frame timer gets to
            // fire; done is checked once more after the time runs out.
            while (!done() && clock.ElapsedMilliseconds < milliseconds)
            {
                while (Application.EventsPending()) Application.RunIteration(false);
                Thread.Sleep(5);
            }

            return done();
        }

        /// <summary>
        /// Reads a private instance field by name; an unknown name makes GetField return null, and
        /// the call then throws.
        /// </summary>
        private static T Get<T>(object owner, string field) =>
            (T)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

        private static MaterialScene Scene(MainWindow win) =>
            Get<MaterialScene>(Get<GameApp>(Get<ViewportWidget>(win, "viewport"), "app").Game, "materialScene");

        private static IEnumerable<string> Entries(ComboBox combo)
        {
            // Walks the combo's rows until IterNthChild fails, reading column 0 as text.
            for (int i = 0; combo.Model.IterNthChild(out TreeIter iter, i); i++)
                yield return (string)combo.Model.GetValue(iter, 0);
        }

        /// <summary>
        /// Finds the panel row whose label names the property and returns its second child, the
        /// editor widget.
        /// </summary>
        private static Widget Editor(PropertyPanel panel, string property) =>
            panel.Children.Cast<HBox>().Single(row => ((Label)row.Children[0]).Text == property).Children[1];

        /// <summary>The RGB of the pixel that the viewport shows at its centre.</summary>
        private static byte[] ShownPixel(MainWindow win)
        {
            // Pumps for 100 ms first, so pending frames and exposes reach the window before it is
            // read.
            Pump(() => false, 100);
            var viewport = Get<ViewportWidget>(win, "viewport");
            // Copies the one centre pixel of the window into a Pixbuf; its first three bytes are
            // that pixel's R, G and B.
            using (Gdk.Pixbuf pixel = Gdk.Pixbuf.FromDrawable(viewport.GdkWindow, viewport.GdkWindow.Colormap, viewport.Allocation.Width / 2, viewport.Allocation.Height / 2, 0, 0, 1, 1))
            {
                var rgb = new byte[3];
                Marshal.Copy(pixel.Pixels, rgb, 0, 3);
                return rgb;
            }
        }
    }
}
