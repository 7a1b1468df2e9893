/*
 * Each getter looks the name up in its own dictionary and creates and stores a texture only on a
 * miss, so later calls with that name return the same object. The two dictionaries are separate,
 * so asking for one kind by a name never fills the other. A null name throws, as Dictionary
 * lookups do.
 */
using System.Collections.Generic;

namespace Miyagi.Core.Materials
{
    /// <summary>
    /// Hands out one source texture and one whole-sheet texture per name.
    /// </summary>
    public class TextureSource
    {
        private readonly Dictionary<string, MiyagiSourceTexture> sourceTextures = new Dictionary<string, MiyagiSourceTexture>();
        private readonly Dictionary<string, MiyagiTexture> textures = new Dictionary<string, MiyagiTexture>();

        public MiyagiSourceTexture GetSourceTexture(string name)
        {
            MiyagiSourceTexture texture;
            if (!sourceTextures.TryGetValue(name, out texture))
            {
                texture = new MiyagiSourceTexture(name);
                sourceTextures.Add(name, texture);
            }
            return texture;
        }

        public MiyagiTexture GetTexture(string name)
        {
            MiyagiTexture texture;
            if (!textures.TryGetValue(name, out texture))
            {
                // The name serves as both the texture name and the source name, and the box covers
                // the whole sheet.
                texture = new MiyagiTexture(name, name, TextureBox.FullTexture);
                textures.Add(name, texture);
            }
            return texture;
        }

        /// <summary>
        /// The texture "transparent", which also ends a finished animation.
        /// </summary>
        public MiyagiTexture GetFallbackTexture()
        {
            return GetTexture("transparent");
        }
    }
}
