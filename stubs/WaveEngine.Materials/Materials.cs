// Stand-in for the engine's WaveEngine.Materials assembly, which MainWindow loads by name to list
// its shaders: the material that the preview starts with, one more to choose, and one that has no
// public parameterless constructor.
using System.Runtime.Serialization;
using WaveEngine.Common.Graphics;
using WaveEngine.Framework.Graphics;

namespace WaveEngine.Materials
{
    [DataContract]
    public class StandardMaterial : Material
    {
        [DataMember] public Color DiffuseColor { get; set; }
        [DataMember] public Color AmbientColor { get; set; }
        [DataMember] public bool LightingEnabled { get; set; }
    }

    [DataContract]
    public class BasicMaterial : Material
    {
        [DataMember] public Color DiffuseColor { get; set; } = Color.White;
        [DataMember] public float Alpha { get; set; } = 1f;
    }

    [DataContract]
    public class TextureMaterial : Material
    {
        public TextureMaterial(string texturePath)
        {
            this.TexturePath = texturePath;
        }

        [DataMember] public string TexturePath { get; set; }
    }
}
