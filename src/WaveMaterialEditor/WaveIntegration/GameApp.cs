/*
 * Connects the engine's application loop to the preview Game. Initialize creates and starts the
 * Game and then raises Initialized with it. Update, Draw and activation changes are forwarded to
 * it. Frame calls are skipped before the Game exists and after it has exited.
 */
using System;
using WaveEngine.Adapter;
using WaveEngine.Common;
using WaveEditor.Core.Services;
using WaveEditor.Core;
using WaveEngine.Common.Graphics;
using WaveEditor.Core.Messages;
using WaveEngine.Common.Input;
using Game = WaveMaterialEditor.Viewport.Game;

namespace WaveMaterialEditor.WaveIntegration
{
    public class GameApp : BaseApplication
    {
        public Game Game;

        /// <summary>
        /// Raised at the end of Initialize, after the Game is set up, with the Game as the
        /// argument.
        /// </summary>
        public event EventHandler<Game> Initialized;

        public GameApp(int width, int height) : base(width, height) { }

        public override void Initialize()
        {
            this.Game = new Game();
            this.Game.Initialize(this);

            this.Initialized?.Invoke(this, this.Game);
        }

        public override void Update(TimeSpan elapsedTime)
        {
            if (this.Game == null || this.Game.HasExited) return;

            this.Game.UpdateFrame(elapsedTime);
        }

        public override void Draw(TimeSpan elapsedTime)
        {
            if (this.Game == null || this.Game.HasExited) return;

            this.Game.DrawFrame(elapsedTime);
        }

        public override void OnActivated()
        {
            base.OnActivated();
            if (this.Game != null)
                this.Game.OnActivated();
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            if (this.Game != null)
                this.Game.OnDeactivated();
        }
    }
}
