/*
 * Rectangle inside a texture in normalized coordinates, stored as offset plus size; MiyagiTexture
 * maps its positions into the source texture through it.
 */
#region Using directives

using Mogre;

#endregion

namespace Miyagi.Core.Materials
{
    public struct TextureBox
    {
        public TextureBox(Vector2 offset, Vector2 size)
        {
            Offset = offset;
            Size = size;
        }

        public Vector2 Offset;

        public Vector2 Size;

        public Vector4 Packed
        {
            get { return new Vector4(Offset.x, Offset.y, Size.x, Size.y); }
        }

        public static TextureBox FullTexture
        {
            // Zero offset and unit size span the whole texture.
            get { return new TextureBox(Vector2.ZERO, Vector2.UNIT_SCALE); }
        }
    }
}
