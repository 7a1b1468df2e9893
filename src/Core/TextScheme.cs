using Mogre;

namespace Miyagi.Core
{
    public class TextScheme
    {
        public class FontDefinition
        {
            /// <summary>
            /// The engine material that the font is drawn with.
            /// </summary>
            public Material Material { get; set; }
        }
    }
}
