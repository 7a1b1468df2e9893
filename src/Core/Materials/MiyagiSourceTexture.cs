/*
 * Answers whether a point on a GUI texture is transparent, given in normalized [0, 1] coordinates.
 * The constructor looks for a one-bit-per-pixel ".alphamap" file beside textures whose names start
 * with "guiAtlas_". IsTransparent reads that map when it is present, treats names ending in ".dds"
 * as opaque, and otherwise loads the texture through Ogre to read the pixel's alpha. Size is
 * filled lazily by Load on first access, and SampleTransparencyMap depends on it to turn a
 * position into a bit index.
 */
#region Using directives

using System.Drawing;
using System.IO;
using Mogre;

#endregion

namespace Miyagi.Core.Materials
{
    public partial class MiyagiSourceTexture
    {
        private readonly string name;

        /// <summary>
        /// Alpha bits packed 32 pixels per element; stays null unless an alpha map was read.
        /// </summary>
        private uint[] transparency;
        private Point size;
        private bool sizeInitialized;

        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// The size of this texture in pixels
        /// </summary>
        public Point Size
        {
            get
            {
                // Load sets the flag before loading, so a failed load is not retried and Size
                // stays (0, 0).
                if(!sizeInitialized)
                {
                    Load();
                }
                return size;
            }
        }

        public MiyagiSourceTexture(string name)
        {
            this.name = name;
            TryLoadTransparencyMap();
        }

        /// <summary>
        /// Each early exit returns false and leaves transparency null, which sends IsTransparent to
        /// its other sampling paths.
        /// </summary>
        private bool TryLoadTransparencyMap()
        {
            if(!name.StartsWith("guiAtlas_"))
            {
                return false;
            }

            string location = Realmforge.MogreUtil.MogreHelper.GetTextureLocation(name, GuiManager.Singleton.ResourceGroupName);
            // Null means the texture was not located in the GUI resource group, so there is no
            // file to look beside.
            if(location == null)
            {
                return false;
            }

            var textureFile = new FileInfo(location);

            FileInfo alphaMap = new FileInfo(Path.ChangeExtension(textureFile.FullName, ".alphamap"));
            if(!alphaMap.Exists)
            {
                return false;
            }

            FileStream stream = alphaMap.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            BinaryReader reader = new BinaryReader(stream);
            // Trailing bytes past a whole uint are ignored; a 12-byte file gives 3 elements,
            // holding bits for 96 pixels.
            transparency = new uint[stream.Length / sizeof(uint)];
            for (int i = 0; i < transparency.Length; i++)
            {
                transparency[i] = reader.ReadUInt32();
            }
            reader.Close();
            stream.Close();
            return true;
        }

        /// <summary>
        /// Checks whether or not the specified position of this texture is transparent or not using normalized space [0.0, 1.0]
        /// </summary>
        /// <param name="position">2D vector containing normalized space coordinates</param>
        /// <returns>True if the specified position is transparent, otherwise false.</returns>
        public bool IsTransparent(Vector2 position)
        {
            // Positions outside the unit square count as transparent before any texture data is
            // touched.
            if(position.x < 0 || position.y < 0 || position.x > 1 || position.y > 1)
            {
                return true;
            }

            if(transparency != null)
            {
                return SampleTransparencyMap(position);
            }

            if (name.EndsWith(".dds"))
            {
                return false;
            }

            return SampleOgreTexture(position);
        }


        private bool SampleTransparencyMap(Vector2 position)
        {
            // Pixels are numbered row by row, and each uint holds 32 pixels, one bit each, the
            // first pixel in the highest bit. A coordinate of 1 reads the last row or column.
            int pixelNumber = Math.Min((int)(position.y * Size.Y), Size.Y - 1) * Size.X + Math.Min((int)(position.x * Size.X), Size.X - 1);
            // Example: Size 64 x 32 and position (0.5, 0.25) give row 8, column 32 and pixel 8 *
            // 64 + 32 = 544, so element 17 and, on the next line, a shift of 31.
            uint element = transparency[pixelNumber / (sizeof(uint) * 8)];
            uint singlePixel = 1u << (31 - pixelNumber % 32);
            return (element & singlePixel) != 0;
        }

        /// <summary>
        /// Loads the texture through the engine and reads the pixel at the position; a texture
        /// that does not load has nothing to hit.
        /// </summary>
        private bool SampleOgreTexture(Vector2 position)
        {
            using (var ogreTexture = TextureManager.Singleton.Load(Name, GuiManager.Singleton.ResourceGroupName,
                TextureType.TEX_TYPE_2D, int.MaxValue))
            {
                if (ogreTexture == null)
                {
                    return true;
                }

                int x = Math.Min((int)(position.x * ogreTexture.Width), (int)ogreTexture.Width - 1);
                int y = Math.Min((int)(position.y * ogreTexture.Height), (int)ogreTexture.Height - 1);
                // Only a fully zero alpha counts as transparent; any partial alpha is treated as
                // solid.
                return ogreTexture.GetColourAt(x, y).a == 0;
            }
        }

        public bool Load()
        {
            sizeInitialized = true;
            if(Name.ToLower().EndsWith(".dds"))
            {
                // ".dds" names load with the engine's default arguments, the others with the same
                // arguments SampleOgreTexture uses; either way only the width and height are kept.
                using(var ogreTexture = TextureManager.Singleton.Load(Name, GuiManager.Singleton.ResourceGroupName))
                {
                    if(ogreTexture != null)
                    {
                        size = new Point((int)ogreTexture.Width, (int)ogreTexture.Height);
                        return true;
                    }
                    return false;
                }
            }
            
            using(var ogreTexture = TextureManager.Singleton.Load(Name, GuiManager.Singleton.ResourceGroupName,
                TextureType.TEX_TYPE_2D, int.MaxValue))
            {
                if(ogreTexture != null)
                {
                    size = new Point((int) ogreTexture.Width, (int) ogreTexture.Height);
                    return true;
                }
                return false;
            }
        }

        public void Unload()
        {
            // Only a texture already known by this name and loaded gets unloaded; the alpha map
            // and cached Size are left in place.
            using(ResourcePtr resource = TextureManager.Singleton.GetByName(Name))
            using(TexturePtr texture = (TexturePtr) resource)
            {
                if(texture != null && texture.IsLoaded)
                {
                    texture.Unload();
                }
            }
        }
    }
}
