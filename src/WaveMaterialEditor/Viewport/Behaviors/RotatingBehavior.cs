/*
 * Turns left-button mouse drags into an orbit of the owner entity and its first child entity. Each
 * Update polls the input service: the first pressed frame only starts the drag, and later pressed
 * frames pass the scaled mouse movement to Orbit. Orbit adds to theta, clamps phi to ±π/2 and
 * marks the state dirty. Update then calls CommitChanges, which writes phi to the owner's X
 * rotation and -theta to the child's Y rotation. ResolveDependencies must run first, because it
 * looks up the child transform that CommitChanges writes to.
 */
using System;
using System.Linq;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Input;
using WaveEngine.Common.Math;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Services;

namespace WaveMaterialEditor.Viewport.Behaviors
{
	public class RotatingBehavior : Behavior
	{
		[RequiredComponent]
		public Transform3D Transform;

		private bool isDragging;
		private const float OrbitScale = 0.005f;
		private static readonly float halfPi = (float)Math.PI / 2f;
		private Vector2 pressedPoint;

		private Input input;
		private bool isMouseConnected;
		private MouseState currentMouseState;
		private Vector2 lastMousePosition;
		private float theta, phi;
		private bool isDirty;
		private Transform3D childTransform;

		public RotatingBehavior()
		{
		}

		protected override void ResolveDependencies()
		{
			// First throws if the owner has no child entities, so the behavior needs an entity
			// with at least one child.
			base.ResolveDependencies();

			// Gets child transform
			this.childTransform = this.Owner.ChildEntities.First().FindComponent<Transform3D>(true);
		}

		protected override void Update(TimeSpan gameTime)
		{
			this.HandleInput();

			if (this.isDirty)
			{
				this.CommitChanges();
				this.isDirty = false;
			}
		}

		protected override void Initialize()
		{
			base.Initialize();

			this.phi = 0;
			this.theta = 0;
			this.pressedPoint = Vector2.Zero;
			this.isDragging = false;
			// Starting dirty makes the first Update write the zero angles to both transforms.
			this.isDirty = true;
		}

		private void HandleInput()
		{
			this.input = WaveServices.Input;

			this.isMouseConnected = this.input.MouseState.IsConnected;

			if (this.isMouseConnected)
			{
				this.currentMouseState = this.input.MouseState;

				if (this.currentMouseState.LeftButton == ButtonState.Pressed)
				{
					if (!this.isDragging)
					{
						this.isDragging = true;
					}
					else
					{
						Vector2 delta = Vector2.Zero;
						// X is negated: dragging 10 px right gives delta.X = -10, so theta changes
						// by -0.05 and the child's Y rotation (-theta) rises by 0.05.
						delta.X = (-this.currentMouseState.X) + this.lastMousePosition.X;
						delta.Y = this.currentMouseState.Y - this.lastMousePosition.Y;
						this.Orbit(delta * OrbitScale);
					}

					// The position is stored on every pressed frame, so each delta covers only one
					// frame of movement.
					this.lastMousePosition.X = this.currentMouseState.X;
					this.lastMousePosition.Y = this.currentMouseState.Y;
				}
				else
				{
					this.isDragging = false;
				}
			}
		}

		public void Orbit(Vector2 delta)
		{
			this.theta += delta.X;
			this.phi += delta.Y;

			// The clamp keeps the tilt from passing straight up or straight down.
			if (this.phi > halfPi)
			{
				this.phi = halfPi;
			}
			else if (this.phi < -halfPi)
			{
				this.phi = -halfPi;
			}

			this.isDirty = true;
		}

		public void CommitChanges()
		{
			Vector3 rotation = this.Transform.LocalRotation;
			rotation.X = this.phi;
			this.Transform.LocalRotation = rotation;

			rotation = this.childTransform.LocalRotation;
			rotation.Y = -this.theta;
			this.childTransform.LocalRotation = rotation;
		}
	}
}
