/*
 * Builds the preview scene: a fixed camera, two white directional lights, and a model entity
 * nested under a gizmo that carries RotatingBehavior. Setter-only properties let the viewport
 * change the background color and the shape, and ModelMaterial reads or replaces the model's
 * default material. PrepareToRender puts the scene into a fixed state for thumbnail capture. The
 * camera and model fields are assigned in CreateScene, so the BackgroundColor and ModelType
 * setters and the ModelMaterial getter rely on it having run.
 */
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Components.Cameras;
using WaveEngine.Components.Graphics3D;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Materials;
using WaveMaterialEditor.Viewport.Behaviors;

namespace WaveMaterialEditor.Viewport
{
	public class MaterialScene : Scene
	{
		public enum ModelTypes
		{
			Sphere,
			Cube,
			Cylinder,
			Torus,
		}

		public Color BackgroundColor
		{
			set
			{
				this.camera.BackgroundColor = value;
			}
		}

		public ModelTypes ModelType
		{
			set
			{
				// The old Model is removed before the new one is added. RefreshDependencies at the
				// end lets the entity's components resolve against the new Model.
				this.model.RemoveComponent<Model>();

				Transform3D transform = this.model.FindComponent<Transform3D>(true);
				switch (value)
				{
					case ModelTypes.Sphere:
						this.model.AddComponent(Model.CreateSphere(1.0f, 32));
						// Each shape gets its own scale. The default branch matches Sphere, so any
						// unlisted value shows a sphere.
						transform.Scale = Vector3.One * 2f;
						break;
					case ModelTypes.Cube:
						this.model.AddComponent(Model.CreateCube(1f));
						transform.Scale = Vector3.One * 1.3f;
						break;
					case ModelTypes.Cylinder:
						this.model.AddComponent(Model.CreateCylinder(1f, 1f, 32));
						transform.Scale = Vector3.One * 1.5f;
						break;
					case ModelTypes.Torus:
						this.model.AddComponent(Model.CreateTorus(1f, 0.333f, 32));
						transform.Scale = Vector3.One * 1.5f;
						break;
					default:
						this.model.AddComponent(Model.CreateSphere(1.0f, 32));
						transform.Scale = Vector3.One * 2f;
						break;
				}

				this.model.RefreshDependencies();
			}
		}

		public Material ModelMaterial
		{
			get
			{
				MaterialsMap matMap = this.model.FindComponent<MaterialsMap>();
				return matMap.DefaultMaterial;
			}

			set
			{
				if (this.model != null)
				{
					MaterialsMap matMap = this.model.FindComponent<MaterialsMap>();

					// The material is initialized with the scene's assets before it becomes the
					// default. When the model does not exist yet, the value is ignored.
					value.Initialize(this.Assets);
					matMap.DefaultMaterial = value;
				}
			}
		}

		private FixedCamera3D camera;
		private Entity model;

		public MaterialScene()
		{
		}

		protected override void CreateScene()
		{
			// Creates camera
			this.camera = new FixedCamera3D("Camera3D", new Vector3(0f, 2f, 4f), Vector3.Zero)
			{
				BackgroundColor = Color.Gray
			};
			this.EntityManager.Add(this.camera);
			
			// Creates light
			Vector3 lightPosition = new Vector3(1.5f, 0.5f, 0.0f);
			Vector3 lightPosition2 = new Vector3(-1.3f, 1.6f, -1.0f);

			DirectionalLight defaultLight = new DirectionalLight("defaultLight", lightPosition);
			defaultLight.Color = Color.White;
			defaultLight.Intensity = 1.0f;
			this.EntityManager.Add(defaultLight);

			// The second light is three times as intense as the first.
			DirectionalLight defaultLight2 = new DirectionalLight("defaultLight2", lightPosition2);
			defaultLight2.Color = Color.White;
			defaultLight2.Intensity = 3.0f;
			this.EntityManager.Add(defaultLight2);
			
			// Creates 3D Model Entity
			this.model = new Entity()
						.AddComponent(new Transform3D() { Scale = Vector3.One * 2f })
						.AddComponent(Model.CreateSphere())
						.AddComponent(new MaterialsMap(new StandardMaterial
						{
							DiffuseColor = Color.LightGray,
							LightingEnabled = true,
							AmbientColor = Color.Black
						}))
						.AddComponent(new ModelRenderer());
			
			// Creates Gizmo
			Entity gizmo = new Entity()
							.AddComponent(new Transform3D())
							.AddComponent(new RotatingBehavior());
			
			// Creates a helper entity
			Entity worldRotation = new Entity()
										.AddComponent(new Transform3D());

			// The hierarchy is gizmo, then worldRotation, then model. RotatingBehavior takes the
			// gizmo's first child, worldRotation, so the gizmo tilts on X and worldRotation spins
			// on Y around the model.
			gizmo.AddChild(worldRotation);
			worldRotation.AddChild(this.model);

			// Only the gizmo is added to the EntityManager; worldRotation and the model are
			// reached as its descendants.
			this.EntityManager.Add(gizmo);
		}

		public void PrepareToRender()
		{
			this.ModelType = ModelTypes.Sphere;

			Camera cameraComponent = this.camera.Entity.FindComponent<Camera>(false);
			// A transparent background leaves the thumbnail's alpha at the cleared color outside
			// the model.
			cameraComponent.BackgroundColor = Color.Transparent;

			Transform3D cameraTransform = this.camera.Entity.FindComponent<Transform3D>();
			// The camera moves from (0, 2, 4) to (0, 2, 2) and is re-aimed at the origin, where
			// the model sits.
			cameraTransform.Position = new Vector3(0.0f, 2f, 2f);
			cameraTransform.LookAt(Vector3.Zero);
		}
	}
}
