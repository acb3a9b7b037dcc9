// Stand-in for the game engine (the WaveEngine.* namespaces and WaveEngine.Adapter), which cannot
// be had here. It is not a renderer: drawing a screen context fills each scene's active camera
// target, or the screen frame, with the camera's background colour. Only the members that the
// editor calls are here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using WaveEngine.Common;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Input;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Services;

namespace WaveEngine.Common
{
    public interface IApplication
    {
        int Width { get; }
        int Height { get; }
    }
}

namespace WaveEngine.Adapter
{
    public abstract class BaseApplication : IApplication
    {
        protected BaseApplication(int width, int height)
        {
            this.Width = width;
            this.Height = height;
        }

        public int Width { get; }
        public int Height { get; }

        public abstract void Initialize();
        public abstract void Update(TimeSpan elapsedTime);
        public abstract void Draw(TimeSpan elapsedTime);
        public virtual void OnActivated() { }
        public virtual void OnDeactivate() { }
    }
}

namespace WaveEngine.Common.Math
{
    public struct Vector2
    {
        public float X, Y;
        public static readonly Vector2 Zero = new Vector2();
        public static Vector2 operator *(Vector2 v, float s) => new Vector2 { X = v.X * s, Y = v.Y * s };
    }

    public struct Vector3
    {
        public float X, Y, Z;
        public Vector3(float x, float y, float z) { this.X = x; this.Y = y; this.Z = z; }
        public static readonly Vector3 Zero = new Vector3();
        public static readonly Vector3 One = new Vector3(1, 1, 1);
        public static Vector3 operator *(Vector3 v, float s) => new Vector3(v.X * s, v.Y * s, v.Z * s);
    }
}

namespace WaveEngine.Common.Input
{
    public enum ButtonState { Release, Pressed }

    public struct MouseState
    {
        public bool IsConnected;
        public int X, Y;
        public ButtonState LeftButton;
    }
}

namespace WaveEngine.Common.Graphics
{
    [DataContract]
    public struct Color
    {
        [DataMember] public byte R, G, B, A;

        public Color(byte r, byte g, byte b, byte a) { this.R = r; this.G = g; this.B = b; this.A = a; }

        /// <summary>Channels from 0 to 1.</summary>
        public Color(float r, float g, float b, float a) : this(ToByte(r), ToByte(g), ToByte(b), ToByte(a)) { }

        private static byte ToByte(float value) => (byte)(System.Math.Max(0f, System.Math.Min(1f, value)) * 255f + 0.5f);

        public static readonly Color Black = new Color(0, 0, 0, 255);
        public static readonly Color White = new Color(255, 255, 255, 255);
        public static readonly Color Gray = new Color(128, 128, 128, 255);
        public static readonly Color LightGray = new Color(211, 211, 211, 255);
        public static readonly Color Transparent = new Color(0, 0, 0, 0);
    }

    public class RenderTarget
    {
        public RenderTarget(int width, int height)
        {
            this.Width = width;
            this.Height = height;
            this.Pixels = new Color[width * height];
        }

        public int Width { get; }
        public int Height { get; }
        internal Color[] Pixels { get; }
    }

    public class RenderTargetManager
    {
        /// <summary>
        /// This stub allocates a new target on every call, and ReleaseTemporalRenderTarget does
        /// nothing; in the engine temporal targets are pooled and released ones are handed out
        /// again.
        /// </summary>
        public RenderTarget GetTemporalRenderTarget(int width, int height) => new RenderTarget(width, height);
        public Color[] GetData(RenderTarget target) => (Color[])target.Pixels.Clone();
        public void ReleaseTemporalRenderTarget(RenderTarget target) { }
    }

    public class GraphicsDevice
    {
        public GraphicsDevice(int width, int height)
        {
            this.ScreenFrame = new RenderTarget(width, height);
        }

        /// <summary>What a camera with no render target draws into: the frame the window shows.</summary>
        public RenderTarget ScreenFrame { get; }
        public RenderTargetManager RenderTargets { get; } = new RenderTargetManager();
    }
}

namespace WaveEngine.Framework
{
    [AttributeUsage(AttributeTargets.Field)]
    public class RequiredComponentAttribute : Attribute { }

    public abstract class Component
    {
        public Entity Owner { get; internal set; }

        protected internal virtual void ResolveDependencies() { }
        protected internal virtual void Initialize() { }
    }

    public abstract class Behavior : Component
    {
        protected internal abstract void Update(TimeSpan gameTime);
    }

    /// <summary>Wraps an entity that it builds, such as a camera or a light.</summary>
    public abstract class BaseDecorator
    {
        public Entity Entity { get; } = new Entity();
    }

    public class Entity
    {
        private readonly List<Component> components = new List<Component>();
        private readonly List<Entity> children = new List<Entity>();

        public IEnumerable<Entity> ChildEntities => this.children;
        internal IEnumerable<Component> Components => this.components;

        public Entity AddComponent(Component component)
        {
            component.Owner = this;
            this.components.Add(component);
            return this;
        }

        public Entity RemoveComponent<T>() where T : Component
        {
            this.components.RemoveAll(c => c.GetType() == typeof(T));
            return this;
        }

        public T FindComponent<T>(bool isExactType = true) where T : Component
        {
            return (T)this.components.FirstOrDefault(c => isExactType ? c.GetType() == typeof(T) : c is T);
        }

        public Entity AddChild(Entity child)
        {
            this.children.Add(child);
            return this;
        }

        /// <summary>Fills the [RequiredComponent] fields of each component and resolves it again.</summary>
        public void RefreshDependencies()
        {
            foreach (Component component in this.components)
            {
                foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (field.IsDefined(typeof(RequiredComponentAttribute)))
                        field.SetValue(component, this.components.FirstOrDefault(field.FieldType.IsInstanceOfType));
                }

                component.ResolveDependencies();
            }
        }

        internal IEnumerable<Entity> SelfAndDescendants() => new[] { this }.Concat(this.children.SelectMany(c => c.SelfAndDescendants()));
    }

    public class EntityManager
    {
        private readonly Scene scene;
        internal readonly List<Entity> Entities = new List<Entity>();

        internal EntityManager(Scene scene)
        {
            this.scene = scene;
        }

        public void Add(BaseDecorator decorator) => this.Add(decorator.Entity);

        /// <summary>Resolves and initialises the entity's components, its children's first.</summary>
        public void Add(Entity entity)
        {
            this.Entities.Add(entity);
            foreach (Entity e in entity.SelfAndDescendants().Reverse())
            {
                e.RefreshDependencies();
                foreach (Component component in e.Components)
                {
                    component.Initialize();
                    if (component is Camera camera && this.scene.RenderManager.ActiveCamera3D == null)
                        this.scene.RenderManager.ActiveCamera3D = camera;
                }
            }
        }
    }

    public class RenderManager
    {
        public Camera ActiveCamera3D { get; set; }
    }

    public abstract class Scene
    {
        protected Scene()
        {
            this.EntityManager = new EntityManager(this);
        }

        public EntityManager EntityManager { get; }
        public AssetsContainer Assets { get; } = new AssetsContainer();
        public RenderManager RenderManager { get; } = new RenderManager();

        public void Initialize(GraphicsDevice graphicsDevice) => this.CreateScene();

        protected abstract void CreateScene();

        internal void Update(TimeSpan gameTime)
        {
            foreach (Behavior behavior in this.EntityManager.Entities.SelectMany(e => e.SelfAndDescendants()).SelectMany(e => e.Components).OfType<Behavior>().ToList())
                behavior.Update(gameTime);
        }

        internal void Draw()
        {
            Camera camera = this.RenderManager.ActiveCamera3D;
            if (camera == null) return;
            RenderTarget target = camera.RenderTarget ?? WaveServices.GraphicsDevice.ScreenFrame;
            for (int i = 0; i < target.Pixels.Length; i++)
                target.Pixels[i] = camera.BackgroundColor;
        }
    }

    public abstract class Game
    {
        public bool HasExited { get; protected set; }

        public virtual void Initialize(IApplication application)
        {
            WaveServices.GraphicsDevice = new GraphicsDevice(application.Width, application.Height);
            WaveServices.Input = new Input();
            WaveServices.ScreenContextManager = new ScreenContextManager();
        }

        public void UpdateFrame(TimeSpan elapsedTime) => WaveServices.ScreenContextManager.CurrentContext?.Update(elapsedTime);

        public void DrawFrame(TimeSpan elapsedTime) => WaveServices.ScreenContextManager.CurrentContext?.Draw(elapsedTime);

        public virtual void OnActivated() { }
        public virtual void OnDeactivated() { }
    }
}

namespace WaveEngine.Framework.Services
{
    public class AssetsContainer { }

    public class Input
    {
        public MouseState MouseState;
    }

    public static class WaveServices
    {
        public static Input Input { get; internal set; }
        public static GraphicsDevice GraphicsDevice { get; internal set; }
        public static ScreenContextManager ScreenContextManager { get; internal set; }
    }

    public class ScreenContext
    {
        private readonly WaveEngine.Framework.Scene[] scenes;

        public ScreenContext(params WaveEngine.Framework.Scene[] scenes)
        {
            this.scenes = scenes;
        }

        public void Update(TimeSpan gameTime)
        {
            foreach (var scene in this.scenes) scene.Update(gameTime);
        }

        public void Draw(TimeSpan gameTime)
        {
            foreach (var scene in this.scenes) scene.Draw();
        }
    }

    public class ScreenContextManager
    {
        public ScreenContext CurrentContext { get; private set; }

        public void To(ScreenContext context) => this.CurrentContext = context;
    }
}

namespace WaveEngine.Framework.Graphics
{
    [DataContract]
    public abstract class Material
    {
        public virtual void Initialize(AssetsContainer assets) { }
    }

    public class Transform3D : WaveEngine.Framework.Component
    {
        public Vector3 Position { get; set; }
        public Vector3 LocalRotation { get; set; }
        public Vector3 Scale { get; set; } = Vector3.One;

        /// <summary>Turns about X and Y so that the forward axis (-Z) points at the target.</summary>
        public void LookAt(Vector3 target)
        {
            float x = target.X - this.Position.X, y = target.Y - this.Position.Y, z = target.Z - this.Position.Z;
            this.LocalRotation = new Vector3((float)System.Math.Atan2(y, System.Math.Sqrt(x * x + z * z)), (float)System.Math.Atan2(-x, -z), 0);
        }
    }

    public class Camera : WaveEngine.Framework.Component
    {
        public Color BackgroundColor { get; set; }

        /// <summary>Where the camera draws; null draws into the screen frame.</summary>
        public RenderTarget RenderTarget { get; set; }
    }

    public class MaterialsMap : WaveEngine.Framework.Component
    {
        public MaterialsMap(Material defaultMaterial)
        {
            this.DefaultMaterial = defaultMaterial;
        }

        public Material DefaultMaterial { get; set; }
    }
}

namespace WaveEngine.Framework.Models
{
    [DataContract]
    public class MaterialModel
    {
        [DataMember] public Version Version { get; set; }
        [DataMember] public Material Material { get; set; }
        [DataMember] public byte[] Thumbnail { get; set; }
        [DataMember] public string Id { get; set; } = Guid.NewGuid().ToString();

        /// <summary>The file it was read from; not written.</summary>
        public string Path { get; set; }
    }
}

namespace WaveEngine.Components.Cameras
{
    public class FixedCamera3D : WaveEngine.Framework.BaseDecorator
    {
        /// <summary>
        /// The name is dropped in this stub; in the engine it names the camera's entity.
        /// </summary>
        public FixedCamera3D(string name, Vector3 position, Vector3 lookAt)
        {
            var transform = new Transform3D { Position = position };
            transform.LookAt(lookAt);
            this.Entity.AddComponent(transform).AddComponent(new Camera());
        }

        public Color BackgroundColor
        {
            set { this.Entity.FindComponent<Camera>().BackgroundColor = value; }
        }
    }
}

namespace WaveEngine.Components.Graphics3D
{
    public class DirectionalLight : WaveEngine.Framework.BaseDecorator
    {
        /// <summary>
        /// This stub drops the name, stores the direction as a Transform3D position, and lets Color
        /// and Intensity reach no component; in the engine they set up a light that lights the
        /// scene.
        /// </summary>
        public DirectionalLight(string name, Vector3 direction)
        {
            this.Entity.AddComponent(new Transform3D { Position = direction });
        }

        public Color Color { get; set; }
        public float Intensity { get; set; }
    }

    public class ModelRenderer : WaveEngine.Framework.Component { }

    public class Model : WaveEngine.Framework.Component
    {
        private Model(string primitive)
        {
            this.Primitive = primitive;
        }

        /// <summary>The primitive that the factory built.</summary>
        public string Primitive { get; }

        /// <summary>
        /// Sizes and tessellation are ignored and no mesh is built; the engine's factories build a
        /// mesh of the given dimensions.
        /// </summary>
        public static Model CreateSphere(float diameter = 1f, int tessellation = 16) => new Model("Sphere");
        public static Model CreateCube(float size) => new Model("Cube");
        public static Model CreateCylinder(float height, float diameter, int tessellation) => new Model("Cylinder");
        public static Model CreateTorus(float diameter, float thickness, int tessellation) => new Model("Torus");
    }
}
