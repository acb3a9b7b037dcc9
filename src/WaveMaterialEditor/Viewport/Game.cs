/*
 * Hosts the material viewport. Initialize builds a MaterialScene, shows it, and registers handlers
 * for four editor messages: background color, model shape, material change and material-file
 * creation. The file request renders the scene once into a 100×100 temporary target and packs its
 * pixels into a thumbnail byte array. It then serializes a MaterialModel with the current material
 * and the remembered Id, releases the target and sends ExitMessage. OnDeactivated unregisters the
 * same four message types.
 */
using System;
using WaveEditor.Core;
using WaveEditor.Core.Messages;
using WaveEngine.Common;
using WaveEngine.Common.Graphics;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Services;

namespace WaveMaterialEditor.Viewport
{
	public class Game : WaveEngine.Framework.Game
	{
		private MaterialScene materialScene;
		private string materialId;

		public Game()
		{
		}

		public override void Initialize(IApplication application)
		{
			base.Initialize(application);

			this.RegisterMessages();

			this.materialScene = new MaterialScene();
			this.materialScene.Initialize(WaveServices.GraphicsDevice);

			ScreenContext screenContext = new ScreenContext(this.materialScene);
			WaveServices.ScreenContextManager.To(screenContext);
		}

		private void RegisterMessages()
		{
			WaveEditorServices.MessengerService.Register<BackgroundColorMessage>(this, this.BackgroundColorEvent);
			WaveEditorServices.MessengerService.Register<ModelTypeMessage>(this, this.ModelTypeEvent);
			WaveEditorServices.MessengerService.Register<MaterialChangedMessage>(this, this.MaterialChangedEvent);
			WaveEditorServices.MessengerService.Register<CreateMaterialFileMessage>(this, this.CreateMaterialFileEvent);
		}

		private void BackgroundColorEvent(BackgroundColorMessage message)
		{
			this.materialScene.BackgroundColor = message.BackgroundColor;
		}

		private void ModelTypeEvent(ModelTypeMessage message)
		{
			MaterialScene.ModelTypes modelType;

			// The name is parsed ignoring case, so only a value named like a ModelTypes member
			// changes the shape. Any other value is ignored.
			if (System.Enum.TryParse<MaterialScene.ModelTypes>(message.ModelType.ToString(), true, out modelType))
			{
				this.materialScene.ModelType = modelType;
			}
		}

		private void MaterialChangedEvent(MaterialChangedMessage message)
		{
			// A null material is ignored, so both the material and the remembered Id stay as they
			// were.
			if (message.NewMaterial != null)
			{
				this.materialScene.ModelMaterial = message.NewMaterial;
				this.materialId = message.Id;
			}
		}

		private void CreateMaterialFileEvent(CreateMaterialFileMessage message)
		{
			// Resets the scene to a sphere, a transparent background and a closer camera before
			// the capture.
			this.materialScene.PrepareToRender();

			RenderTarget renderTarget = WaveServices.GraphicsDevice.RenderTargets.GetTemporalRenderTarget(100, 100);

			var screenContext = WaveServices.ScreenContextManager.CurrentContext;

			// The camera is pointed at the target only for this one Draw call, then set back to
			// null so later frames draw to the screen again.
			this.materialScene.RenderManager.ActiveCamera3D.RenderTarget = renderTarget;
			screenContext.Draw(TimeSpan.Zero);
			this.materialScene.RenderManager.ActiveCamera3D.RenderTarget = null;

			Color[] data = WaveServices.GraphicsDevice.RenderTargets.GetData(renderTarget);

			// Four bytes per pixel: a 100×100 target needs 40,000 bytes. The loop writes pixel j
			// as R, G, B, A at offset 4j, so pixel 2 fills bytes 8 to 11.
			byte[] pngData = new byte[100 * 100 * 4];
			int j = 0;
			int i = 0;
			while (j < data.Length)
			{
				pngData[i] = data[j].R;
				pngData[i + 1] = data[j].G;
				pngData[i + 2] = data[j].B;
				pngData[i + 3] = data[j].A;

				j++;
				i += 4;
			}
			
			MaterialModel material = new MaterialModel
			{
				Version = new System.Version(1, 0),
				Material = this.materialScene.ModelMaterial,
				Thumbnail = pngData
			};

			// The Id is set only if an earlier MaterialChangedMessage carried a non-empty one.
			// Otherwise the MaterialModel keeps its default Id.
			if (!string.IsNullOrEmpty(this.materialId))
			{
				material.Id = this.materialId;
			}

			try
			{
				WaveEditorServices.SerializationService.Serialize(message.FilePath, material);
			}
			finally
			{
				// Released and exited even if Serialize throws.
				WaveServices.GraphicsDevice.RenderTargets.ReleaseTemporalRenderTarget(renderTarget);
				// The viewport exits after the write, so the reset made by PrepareToRender is
				// never undone.
				WaveEditorServices.MessengerService.Send(new ExitMessage());
			}
		}

		public override void OnDeactivated()
		{
			base.OnDeactivated();

			WaveEditorServices.MessengerService.Unregister<BackgroundColorMessage>(this);
			WaveEditorServices.MessengerService.Unregister<ModelTypeMessage>(this);
			WaveEditorServices.MessengerService.Unregister<MaterialChangedMessage>(this);
			WaveEditorServices.MessengerService.Unregister<CreateMaterialFileMessage>(this);
		}
	}
}
