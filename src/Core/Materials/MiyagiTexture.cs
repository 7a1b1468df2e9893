#region Using directives

using Mogre;

#endregion

namespace Miyagi.Core.Materials
{
    /// <summary>
    /// A named region of a shared source texture. Loading and unloading act on the whole source, so
    /// they affect every region cut from it.
    /// </summary>
    public class MiyagiTexture
    {
        private readonly string name;
        private readonly MiyagiSourceTexture sourceTexture;
        private readonly TextureBox sourceArea;

        public string Name
        {
            get { return name; }
        }

        public MiyagiSourceTexture SourceTexture
        {
            get { return sourceTexture; }
        }

        public TextureBox SourceArea
        {
            get { return sourceArea; }
        }

        public MiyagiTexture(string name, string sourceTextureName, TextureBox sourceArea)
        {
            this.name = name;
            // The source is looked up by name through the texture source, so textures naming the
            // same sheet use whatever instance that lookup returns.
            sourceTexture = GuiManager.Singleton.TextureSource.GetSourceTexture(sourceTextureName);
            this.sourceArea = sourceArea;
        }

        /// <summary>
        /// Checks whether or not the specified position of this texture is transparent or not using normalized space [0.0, 1.0]
        /// </summary>
        /// <param name="position">2D vector containing normalized space coordinates</param>
        /// <returns>True if the specified position is transparent, otherwise false.</returns>
        public bool IsTransparent(Vector2 position)
        {
            // Maps region-local coordinates onto the sheet: offset (0.5,0), size (0.25,0.5) and
            // position (0.5,0.5) give (0.625,0.25).
            Vector2 samplePosition = SourceArea.Offset + SourceArea.Size * position;
            return SourceTexture.IsTransparent(samplePosition);
        }

        public bool Load()
        {
            return SourceTexture.Load();
        }

        public void Unload()
        {
            SourceTexture.Unload();
        }
    }
}
