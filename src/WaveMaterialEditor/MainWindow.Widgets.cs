/*
 * Lays out the editor window and hooks up its events. A horizontal split pane holds two sides. The
 * left side has a row with the preview-model combo and background colour button, above the 3D
 * viewport. The right side has the shader combo, a scrollable property panel and the Cancel and
 * Create buttons. Build must run before any of these fields are used, and the MainWindow
 * constructor calls it first. Handlers are attached only at the end, after initial values are set
 * and the window is shown, so setting those values raises none of them.
 */
using System;
using Gtk;
using WaveEditor.Core;
using WaveEditor.Core.Helpers;
using WaveEditor.Core.Messages;
using WaveEditor.Core.ViewModels;
using WaveEditor.GTKUtils.Widgets;
using WaveEngine.Common.Graphics;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Models;
using Gdk;

namespace WaveMaterialEditor
{
    public partial class MainWindow : Gtk.Window
	{
		private Gtk.HPaned hpaned1;
		private Gtk.VBox vbox2;
		private Gtk.HBox hbox1;
		private Gtk.ComboBox cModel;
		private Gtk.ColorButton cBackground;
		private WaveIntegration.Viewport viewport;
		private Gtk.VBox vbox1;
		private Gtk.HBox hbox2;
		private Gtk.Label label1;
		private Gtk.ComboBox cShader;
		private Gtk.ScrolledWindow scrolledwindow1;
		private PropertyPanel propertyPanel;
		private Gtk.HBox hbox3;
		private Gtk.Button bCreate;
		private Gtk.Button bCancel;
		
		protected virtual void Build ()
		{
			Stetic.Gui.Initialize (this);
			Name = "MainWindow";
			Title = Mono.Unix.Catalog.GetString ("Material Editor");
			WindowPosition = Gtk.WindowPosition.CenterAlways;
			// Container child MainWindow.Gtk.Container+ContainerChild
			this.hpaned1 = new Gtk.HPaned ();
			this.hpaned1.CanFocus = true;
			this.hpaned1.Name = "hpaned1";
			// Initial divider position in pixels, giving the left pane 355 px; the constructor's
			// SizeAllocated handler later moves it so the right pane stays between 400 and 800 px.
			this.hpaned1.Position = 355;
			// Container child hpaned1.Gtk.Paned+PanedChild
			this.vbox2 = new Gtk.VBox ();
			this.vbox2.Name = "vbox2";
			this.vbox2.Spacing = 6;
			this.vbox2.BorderWidth = 8;
			// Container child vbox2.Gtk.Box+BoxChild
			this.hbox1 = new Gtk.HBox ();
			this.hbox1.Name = "hbox1";
			this.hbox1.Spacing = 6;
			// Container child hbox1.Gtk.Box+BoxChild
			this.cModel = Gtk.ComboBox.NewText ();
			this.cModel.AppendText (Mono.Unix.Catalog.GetString ("Sphere"));
			this.cModel.AppendText (Mono.Unix.Catalog.GetString ("Cube"));
			this.cModel.AppendText (Mono.Unix.Catalog.GetString ("Cylinder"));
			this.cModel.AppendText (Mono.Unix.Catalog.GetString ("Torus"));
			// One tooltip group is shared by both controls in this row.
			Gtk.Tooltips w1 = new Gtk.Tooltips ();
			w1.SetTip (this.cModel, "Model type", "Model type");
			this.cModel.Name = "cModel";
			// The first entry is selected before the Changed handler is attached, so no model-type
			// message is sent at startup.
			this.cModel.Active = 0;
			this.hbox1.Add (this.cModel);
			Gtk.Box.BoxChild w2 = ((Gtk.Box.BoxChild)(this.hbox1 [this.cModel]));
			w2.Position = 0;
			w2.Expand = false;
			w2.Fill = false;
			// Container child hbox1.Gtk.Box+BoxChild
			this.cBackground = new Gtk.ColorButton ();
			w1.SetTip (this.cBackground, "Background color", "Background color");
			this.cBackground.CanFocus = true;
			this.cBackground.Events = Gdk.EventMask.ButtonMotionMask | Gdk.EventMask.ButtonPressMask | Gdk.EventMask.ButtonReleaseMask;
			this.cBackground.Name = "cBackground";
			this.hbox1.Add (this.cBackground);
			Gtk.Box.BoxChild w3 = ((Gtk.Box.BoxChild)(this.hbox1 [this.cBackground]));
			w3.Position = 1;
			w3.Expand = false;
			w3.Fill = false;
			this.vbox2.Add (this.hbox1);
			Gtk.Box.BoxChild w4 = ((Gtk.Box.BoxChild)(this.vbox2 [this.hbox1]));
			w4.Position = 0;
			w4.Expand = false;
			w4.Fill = false;
			// Container child vbox2.Gtk.Box+BoxChild
			this.viewport = new WaveMaterialEditor.WaveIntegration.Viewport ();
			// A zero height request lets the viewport shrink freely; with the default expand and
			// fill packing below, it takes all vertical space left over by the toolbar row.
			this.viewport.HeightRequest = 0;
			this.viewport.Name = "viewport";
			this.viewport.IsMinimized = false;
			this.vbox2.Add (this.viewport);
			Gtk.Box.BoxChild w5 = ((Gtk.Box.BoxChild)(this.vbox2 [this.viewport]));
			w5.Position = 1;
			this.hpaned1.Add (this.vbox2);
			Gtk.Paned.PanedChild w6 = ((Gtk.Paned.PanedChild)(this.hpaned1 [this.vbox2]));
			// With Resize off, window resizes give the extra width to the right pane instead of
			// the preview side.
			w6.Resize = false;
			// Container child hpaned1.Gtk.Paned+PanedChild
			this.vbox1 = new Gtk.VBox ();
			this.vbox1.Name = "vbox1";
			this.vbox1.Spacing = 6;
			this.vbox1.BorderWidth = 8;
			// Container child vbox1.Gtk.Box+BoxChild
			this.hbox2 = new Gtk.HBox ();
			this.hbox2.Name = "hbox2";
			this.hbox2.Spacing = 6;
			this.hbox2.BorderWidth = 5;
			// Container child hbox2.Gtk.Box+BoxChild
			this.label1 = new Gtk.Label ();
			// Fixed width with right alignment keeps the label text flush against the combo beside
			// it.
			this.label1.WidthRequest = 127;
			this.label1.Name = "label1";
			this.label1.Xalign = 1F;
			this.label1.LabelProp = Mono.Unix.Catalog.GetString ("Shader:");
			this.hbox2.Add (this.label1);
			Gtk.Box.BoxChild w7 = ((Gtk.Box.BoxChild)(this.hbox2 [this.label1]));
			w7.Position = 0;
			w7.Expand = false;
			w7.Fill = false;
			// Container child hbox2.Gtk.Box+BoxChild
			this.cShader = Gtk.ComboBox.NewText ();
			this.cShader.Name = "cShader";
			this.hbox2.Add (this.cShader);
			Gtk.Box.BoxChild w8 = ((Gtk.Box.BoxChild)(this.hbox2 [this.cShader]));
			w8.Position = 1;
			this.vbox1.Add (this.hbox2);
			Gtk.Box.BoxChild w9 = ((Gtk.Box.BoxChild)(this.vbox1 [this.hbox2]));
			w9.Position = 0;
			w9.Expand = false;
			w9.Fill = false;
			// Container child vbox1.Gtk.Box+BoxChild
			this.scrolledwindow1 = new Gtk.ScrolledWindow ();
			this.scrolledwindow1.CanFocus = true;
			this.scrolledwindow1.Name = "scrolledwindow1";
			this.scrolledwindow1.ShadowType = Gtk.ShadowType.In;
			// Container child scrolledwindow1.Gtk.Container+ContainerChild
			Gtk.Viewport w10 = new Gtk.Viewport ();
			w10.ShadowType = Gtk.ShadowType.None;
			// Container child GtkViewport.Gtk.Container+ContainerChild
			this.propertyPanel = new WaveEditor.GTKUtils.Widgets.PropertyPanel ();
			this.propertyPanel.Events = Gdk.EventMask.ButtonPressMask;
			this.propertyPanel.Name = "propertyPanel";
			w10.Add (this.propertyPanel);
			this.scrolledwindow1.Add (w10);
			this.vbox1.Add (this.scrolledwindow1);
			Gtk.Box.BoxChild w13 = ((Gtk.Box.BoxChild)(this.vbox1 [this.scrolledwindow1]));
			w13.Position = 1;
			// Container child vbox1.Gtk.Box+BoxChild
			this.hbox3 = new Gtk.HBox ();
			this.hbox3.Name = "hbox3";
			this.hbox3.Spacing = 6;
			// Container child hbox3.Gtk.Box+BoxChild
			this.bCreate = new Gtk.Button ();
			this.bCreate.WidthRequest = 80;
			this.bCreate.CanFocus = true;
			this.bCreate.Name = "bCreate";
			this.bCreate.UseUnderline = true;
			this.bCreate.Label = Mono.Unix.Catalog.GetString ("Create");
			this.hbox3.Add (this.bCreate);
			Gtk.Box.BoxChild w14 = ((Gtk.Box.BoxChild)(this.hbox3 [this.bCreate]));
			// Packed from the end, so position 0 puts Create at the far right and Cancel, at
			// position 1, just to its left.
			w14.PackType = Gtk.PackType.End;
			w14.Position = 0;
			w14.Expand = false;
			w14.Fill = false;
			// Container child hbox3.Gtk.Box+BoxChild
			this.bCancel = new Gtk.Button ();
			this.bCancel.WidthRequest = 80;
			this.bCancel.CanFocus = true;
			this.bCancel.Name = "bCancel";
			this.bCancel.UseUnderline = true;
			this.bCancel.Label = Mono.Unix.Catalog.GetString (" Cancel");
			this.hbox3.Add (this.bCancel);
			Gtk.Box.BoxChild w15 = ((Gtk.Box.BoxChild)(this.hbox3 [this.bCancel]));
			w15.PackType = Gtk.PackType.End;
			w15.Position = 1;
			w15.Expand = false;
			w15.Fill = false;
			this.vbox1.Add (this.hbox3);
			Gtk.Box.BoxChild w16 = ((Gtk.Box.BoxChild)(this.vbox1 [this.hbox3]));
			w16.Position = 2;
			w16.Expand = false;
			w16.Fill = false;
			this.hpaned1.Add (this.vbox1);
			this.Add (this.hpaned1);
			// ShowAll on the child tree makes every nested widget visible before the window itself
			// is shown.
			if ((this.Child != null)) {
				this.Child.ShowAll ();
			}
			this.DefaultWidth = 913;
			this.DefaultHeight = 585;
			this.Show ();
			// Closing the window goes to OnDeleteEvent, which runs the shared shutdown and stops
			// the default destruction.
			this.DeleteEvent += new Gtk.DeleteEventHandler (this.OnDeleteEvent);
			this.cModel.Changed += new System.EventHandler (this.OnCModelChanged);
			this.cBackground.ColorSet += new System.EventHandler (this.OnCBackgroundColorSet);
			// cShader has no active item until OnStart sets one, so OnCShaderChanged first runs
			// from there.
			this.cShader.Changed += new System.EventHandler (this.OnCShaderChanged);
			this.bCancel.Clicked += new System.EventHandler (this.OnBCancelClicked);
			this.bCreate.Clicked += new System.EventHandler (this.OnBCreateClicked);
		}
	}
}
