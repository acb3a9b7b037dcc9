/*
 * Lets the user choose a material type, edit its properties and request that it be saved as a
 * material file. Command-line arguments give the project path, the target folder and an existing
 * material file. The constructor builds the widgets, lists the material types from the engine's
 * material assembly, and waits for the viewport's Initialized event. OnStart then loads the
 * project and either the existing file or the first material type. Edits leave the window only as
 * messenger messages (model type, background colour, material changed, create file, exit); no code
 * here writes a file itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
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
	    /// <summary>
	    /// Material types in the same order as the cShader entries, so a list index doubles as a
	    /// combo index.
	    /// </summary>
	    private List<TypeInfo> materials;
        /// <summary>
        /// Folder in which a new material file is named and created when no existing file was
        /// given.
        /// </summary>
        private string folderPath;
        /// <summary>
        /// Path of an existing material file; when set, Create sends this path instead of a new
        /// name.
        /// </summary>
        private string wmatFile;
        private Assembly materialAssembly;
	    /// <summary>
	    /// Id of the loaded material model; stays null for a new material and is attached to every
	    /// MaterialChangedMessage.
	    /// </summary>
	    private string materialId;
	    private string projectPath;

        /// <summary>
        /// Limits in pixels for the width of the right pane, enforced by the SizeAllocated handler
        /// below.
        /// </summary>
        private const int MinSize = 400;
        private const int MaxSize = 800;

        public MainWindow (string[] args) : base (Gtk.WindowType.Toplevel)
        {
            this.SetIconFromFile(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/AppIcon.ico"));

            Build();

            //note: load before the project! cause project loads shaders! (skinned vertex nor..)
            this.materialAssembly = Assembly.Load("WaveEngine.Materials");

            // Arguments are positional: project path, target folder, then material file; a missing
            // one leaves its field null.
            if (args.Length > 0)
                this.projectPath = args[0];

            if (args.Length > 1)
			    this.folderPath = args[1];

			if(args.Length > 2) {
		        wmatFile = args[2];
		        // The title shows the file name without its extension, e.g. Stone.wmat gives
		        // "Stone - Material Editor".
		        this.Title = string.Format("{0} - Material Editor", System.IO.Path.GetFileNameWithoutExtension(wmatFile));
			}

		    // Setting the colour in code does not raise ColorSet, so no background message is sent
		    // for this initial grey.
		    this.cBackground.Color = new Gdk.Color(128, 128, 128);

            this.RegisterMessages();

		    this.GetShaderList();

		    // Project loading and the first material selection are deferred until the viewport
		    // reports it has initialized.
		    this.viewport.Initialized += (a, e) => this.OnStart();

		    this.hpaned1.SizeAllocated += (a, e) =>
		    {
		        // Example: in a 913 px window with the divider at 355, the right pane is 558 px
		        // and nothing changes. Shrinking the window to 700 px leaves 345 px, below 400, so
		        // the divider moves to 700 - 400 = 300.
		        int rightWidth = this.hpaned1.Allocation.Width - this.hpaned1.Position;
		        if (rightWidth < MinSize)
		        {
		            this.hpaned1.Position = (this.Allocation.Width - MinSize);
		        }
		        else if (rightWidth > MaxSize)
		        {
		            this.hpaned1.Position = (this.Allocation.Width - MaxSize);
		        }
            };
		}

        private async void OnStart()
        {
            // The whole window stays insensitive while the project loads, and is re-enabled inside
            // the invoked block once a material is in place.
            this.Sensitive = false;

            if (!string.IsNullOrEmpty(this.projectPath))
                await WaveEditorServices.ProjectService.LoadProject(this.projectPath, false);

            // Application.Invoke queues the block on the GTK main loop, since the code after the
            // await may run on another thread.
            Application.Invoke((a, e) =>
		    {
		        // Load material
		        if (this.wmatFile != null && File.Exists(this.wmatFile))
		        {
		            MaterialModel model = WaveEditorServices.SerializationService.Deserialize<MaterialModel>(this.wmatFile);
		            model.Path = this.wmatFile;
		            Material material = model.Material;

		            // The id is stored before the combo changes because the Changed handler fired
		            // by the next assignment sends it in its own MaterialChangedMessage.
		            this.materialId = model.Id;
		            this.bCreate.Label = "Update";

		            // Setting Active raises OnCShaderChanged, which builds a default instance of
		            // this type. The next two lines then replace it with the loaded material. If
		            // the type is not in the list, IndexOf gives -1 and no shader is selected.
		            this.cShader.Active = this.materials.IndexOf(material.GetType().GetTypeInfo());
		            this.propertyPanel.CurrentInstance = new SimpleObjectVM(material);
		            WaveEditorServices.MessengerService.Send(new MaterialChangedMessage(material, this.materialId));
		        }
		        else
		        {
		            // For a new material the first listed type is chosen; a fresh combo starts at
		            // -1, so this does fire OnCShaderChanged.
		            this.cShader.Active = 0;
		        }

		        this.Sensitive = true;
		    });
        }

        private void RegisterMessages()
	    {
	        // An ExitMessage from elsewhere closes the editor the same way as the Cancel button.
	        WaveEditorServices.MessengerService.Register<ExitMessage>(this, p => this.Exit(), true);
	    }

	    private void UnregisterMessages()
	    {
	        WaveEditorServices.MessengerService.Unregister<ExitMessage>(this);
	    }

        private void GetShaderList()
	    {
	        this.materials = new List<TypeInfo>();
	        IEnumerable<TypeInfo> types = this.materialAssembly.DefinedTypes;

            // Only types deriving from Material and marked with DataContract are listed; each goes
            // into the list and the combo together to keep their indexes aligned.
            foreach (TypeInfo t in types)
            {
                if (t.IsSubclassOf(typeof (Material)) && t.IsDefined(typeof(DataContractAttribute)))
                {
                    this.materials.Add(t);
                    this.cShader.AppendText(t.Name);
                }
            }
	    }

        protected void OnDeleteEvent (object sender, DeleteEventArgs a)
        {
            Exit();
            // Setting RetVal to true stops GTK from destroying the window itself; Exit quits the
            // main loop instead.
            a.RetVal = true;
        }

	    private void Exit()
	    {
	        // Exit is shared by the close box, Cancel and ExitMessage, so every shutdown path
	        // removes the handler and destroys the viewport before quitting.
	        UnregisterMessages();
	        this.viewport.Destroy();

            Application.Quit();
        }

        protected void OnCModelChanged (object sender, System.EventArgs e)
	    {
	        ModelTypeMessage.ModelTypes type;
	        // The case-insensitive parse maps e.g. "Torus" to its enum member; text with no
	        // matching member sends nothing.
	        if (Enum.TryParse(this.cModel.ActiveText, true, out type))
	        {
	            WaveEditorServices.MessengerService.Send(new ModelTypeMessage(type));
	        }
	    }

        protected void OnCBackgroundColorSet (object sender, System.EventArgs e)
	    {
            // Gdk colour channels run 0 to 65535, so dividing by 65535 yields the 0 to 1 range,
            // e.g. a channel of 32768 becomes about 0.5. Alpha is always opaque.
            ColorButton button = sender as ColorButton;

            Gdk.Color selectedColor = button.Color;
	        var color = new WaveEngine.Common.Graphics.Color(
	                    selectedColor.Red / 65535.0f,
	                    selectedColor.Green / 65535.0f,
	                    selectedColor.Blue / 65535.0f,
	                    1.0f);

	        WaveEditorServices.MessengerService.Send(new BackgroundColorMessage(color));
	    }

	    protected void OnCShaderChanged (object sender, System.EventArgs e)
	    {
	        string materialName = this.cShader.ActiveText;
            // Lookup is by short type name, so if two types shared a name the first in the list
            // would be used.
            TypeInfo materialType = this.materials.Where(t => t.Name == materialName).FirstOrDefault();

	        if (materialType != null)
	        {
	            // Only a public parameterless constructor counts, since that is what
	            // Activator.CreateInstance below uses.
	            ConstructorInfo emptyConstructor = materialType.GetConstructor(System.Type.EmptyTypes);

	            if (emptyConstructor != null)
	            {
	                var material = Activator.CreateInstance(materialType) as Material;
	                // Each change of shader starts from a new default instance; values edited on
	                // the previous material are not carried over.
	                this.propertyPanel.CurrentInstance = new SimpleObjectVM(material);
                    WaveEditorServices.MessengerService.Send(new MaterialChangedMessage(material, this.materialId));
	            }
	            else
	            {
	                this.ShowMessageDialog(new UserPromptMessage("Create instance error", "Shader hasn't parameterless constructor", UserPromptMessage.MessageType.Error));
	            }
	        }
	    }

	    protected void OnBCancelClicked (object sender, System.EventArgs e)
	    {
	        Exit();
	    }

	    protected void OnBCreateClicked (object sender, System.EventArgs e)
	    {
            // With an existing file its path is sent as the target. Otherwise a new name is taken
            // in the target folder, which needs the project loaded by OnStart.
            if (!string.IsNullOrEmpty(wmatFile))
            {
                WaveEditorServices.MessengerService.Send(new CreateMaterialFileMessage(wmatFile));
            }
            else
            {
                string newName = WaveEditorServices.NameService.NewAssetName("MyMaterial.wmat", WaveEditorServices.ProjectService.CurrentProject.GetFolderByPath(this.folderPath));
                string newPath = FileUtils.PathCombine(this.folderPath, newName);
                WaveEditorServices.MessengerService.Send(new CreateMaterialFileMessage(newPath));
            }
	    }

        public void ShowMessageDialog(UserPromptMessage message)
        {
            Application.Invoke((a, e) =>
            {
                // Maps the prompt type to Gtk.MessageType by member name; Enum.Parse throws if Gtk
                // has no member of that name.
                MessageType icon = (MessageType)Enum.Parse(typeof(MessageType), message.Type.ToString());

                var dialog = new MessageDialog(
                    this,
                    DialogFlags.Modal,
                    icon,
                    ButtonsType.Close,
                    true,
                    message.Message);

                dialog.Title = message.Title;
                dialog.Modal = false;

                // Run blocks until the dialog is closed, after which it is destroyed.
                dialog.Run();
                dialog.Destroy();
            });
        }
	}
}
