using Mogre;

namespace Miyagi.Rendering
{
    public class SpriteRenderer
    {
        /// <summary>
        /// The programs bound last, so that a material using the same one does not bind it again.
        /// </summary>
        internal GpuProgram lastVertexProgram;
        internal GpuProgram lastFragmentProgram;
    }
}
