// Stand-in for the engine's resource groups and textures (Mogre): files are found by name in the
// folders of a group; images are decoded with StbImageSharp, a .dds file's size is read from its
// header. Nothing is uploaded to a GPU.
using StbImageSharp;

namespace Mogre
{
    public class ResourceGroupManager
    {
        private readonly List<KeyValuePair<string, string>> locations = new List<KeyValuePair<string, string>>();

        public ResourceGroupManager()
        {
            Singleton = this;
        }

        public static ResourceGroupManager Singleton { get; private set; } = new ResourceGroupManager();

        /// <summary>
        /// Only folders ("FileSystem") are served.
        /// </summary>
        public void AddResourceLocation(string name, string locType, string resGroup)
        {
            locations.Add(new KeyValuePair<string, string>(resGroup, name));
        }

        /// <summary>
        /// The full path of the file of that name in the group's folders, or null.
        /// </summary>
        internal string FindFile(string name, string group)
        {
            return locations.Where(l => l.Key == group).Select(l => Path.GetFullPath(Path.Combine(l.Value, name))).FirstOrDefault(File.Exists);
        }
    }

    public class TextureManager
    {
        private readonly Dictionary<string, TexturePtr> textures = new Dictionary<string, TexturePtr>();

        public TextureManager()
        {
            Singleton = this;
        }

        public static TextureManager Singleton { get; private set; } = new TextureManager();

        public TexturePtr Load(string name, string group)
        {
            return Load(name, group, TextureType.TEX_TYPE_2D, -1);
        }

        /// <summary>
        /// Gives nothing when no folder of the group holds the file.
        /// </summary>
        public TexturePtr Load(string name, string group, TextureType texType, int numMipmaps)
        {
            TexturePtr texture;
            if (!textures.TryGetValue(name, out texture))
            {
                string path = ResourceGroupManager.Singleton.FindFile(name, group);
                if (path == null)
                {
                    return null;
                }
                texture = new TexturePtr(name, path);
                textures.Add(name, texture);
            }
            texture.Load();
            return texture;
        }

        public ResourcePtr GetByName(string name)
        {
            TexturePtr texture;
            return textures.TryGetValue(name, out texture) ? texture : null;
        }
    }

    /// <summary>
    /// The stand-in keeps a texture's state on its pointer.
    /// </summary>
    public class TexturePtr : ResourcePtr
    {
        private readonly string path;
        private byte[] pixels;

        internal TexturePtr(string name, string path)
        {
            Name = name;
            this.path = path;
        }

        public string Name { get; private set; }
        public uint Width { get; private set; }
        public uint Height { get; private set; }
        public bool IsLoaded { get; private set; }

        public void Load()
        {
            if (IsLoaded)
            {
                return;
            }

            byte[] data = File.ReadAllBytes(path);
            if (path.EndsWith(".dds", StringComparison.OrdinalIgnoreCase))
            {
                Height = BitConverter.ToUInt32(data, 12);
                Width = BitConverter.ToUInt32(data, 16);
            }
            else
            {
                ImageResult image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
                Width = (uint)image.Width;
                Height = (uint)image.Height;
                pixels = image.Data;
            }
            IsLoaded = true;
        }

        public void Unload()
        {
            pixels = null;
            IsLoaded = false;
        }

        /// <summary>
        /// Reads a pixel of a loaded texture back, (0, 0) being the top left.
        /// </summary>
        public ColourValue GetColourAt(int x, int y)
        {
            int i = (y * (int)Width + x) * 4;
            return new ColourValue(pixels[i] / 255f, pixels[i + 1] / 255f, pixels[i + 2] / 255f, pixels[i + 3] / 255f);
        }
    }
}
