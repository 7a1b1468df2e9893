// Stand-in for the engine's materials (Mogre): a registry of materials by name, each with
// techniques, passes and texture units that keep the state they are given. Nothing is drawn.

namespace Mogre
{
    /// <summary>
    /// The engine's shared pointers; disposing one leaves the resource registered.
    /// </summary>
    public class ResourcePtr : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class MaterialPtr : ResourcePtr
    {
        public MaterialPtr(Material target)
        {
            Target = target;
        }

        public Material Target { get; private set; }
    }

    public class AliasTextureNamePairList : Dictionary<string, string>
    {
    }

    public class MaterialManager
    {
        private readonly Dictionary<string, Material> materials = new Dictionary<string, Material>();

        public MaterialManager()
        {
            Singleton = this;
        }

        /// <summary>
        /// Unlike the engine, where the manager exists only once its root object is created, this
        /// stub makes one on first use; any later new MaterialManager replaces it.
        /// </summary>
        public static MaterialManager Singleton { get; private set; } = new MaterialManager();

        /// <summary>
        /// A new material has one technique with one pass, as the engine's defaults do.
        /// </summary>
        public MaterialPtr Create(string name, string group)
        {
            var material = new Material(name, group);
            material.Techniques.Add(new Technique());
            material.Techniques[0].Passes.Add(new Pass());
            return Register(material);
        }

        internal MaterialPtr Register(Material material)
        {
            materials.Add(material.Name, material);
            return new MaterialPtr(material);
        }

        public ResourcePtr GetByName(string name)
        {
            Material material;
            return materials.TryGetValue(name, out material) ? new MaterialPtr(material) : null;
        }

        public void Remove(string name)
        {
            materials.Remove(name);
        }
    }

    public class Material
    {
        internal Material(string name, string group)
        {
            Name = name;
            Group = group;
        }

        public string Name { get; private set; }
        public string Group { get; private set; }
        public bool IsLoaded { get; private set; }
        internal List<Technique> Techniques { get; } = new List<Technique>();

        public int NumTechniques
        {
            get { return Techniques.Count; }
        }

        public Technique GetTechnique(int index)
        {
            return Techniques[index];
        }

        /// <summary>
        /// This only sets IsLoaded; the engine's Load also compiles the techniques and loads their
        /// textures.
        /// </summary>
        public void Load()
        {
            IsLoaded = true;
        }

        /// <summary>
        /// This does nothing, while the engine's Prepare readies the material's resources ahead of
        /// loading.
        /// </summary>
        public void Prepare()
        {
        }

        /// <summary>
        /// Registers a full copy of this material under the new name.
        /// </summary>
        public MaterialPtr Clone(string newName)
        {
            var copy = new Material(newName, Group);
            foreach (Technique technique in Techniques)
            {
                var techniqueCopy = new Technique();
                foreach (Pass pass in technique.Passes)
                {
                    techniqueCopy.Passes.Add(pass.Clone());
                }
                copy.Techniques.Add(techniqueCopy);
            }
            return MaterialManager.Singleton.Register(copy);
        }

        /// <summary>
        /// Sets the texture name of each texture unit whose alias is in the list.
        /// </summary>
        public void ApplyTextureAliases(AliasTextureNamePairList aliasList)
        {
            foreach (Pass pass in Techniques.SelectMany(t => t.Passes))
            {
                foreach (TextureUnitState unit in pass.TextureUnits)
                {
                    string textureName;
                    if (unit.TextureAlias != null && aliasList.TryGetValue(unit.TextureAlias, out textureName))
                    {
                        unit.TextureName = textureName;
                    }
                }
            }
        }
    }

    public class Technique
    {
        internal List<Pass> Passes { get; } = new List<Pass>();

        public int NumPasses
        {
            get { return Passes.Count; }
        }

        public Pass GetPass(int index)
        {
            return Passes[index];
        }
    }

    public class TextureUnitState
    {
        public string TextureAlias { get; set; }
        public string TextureName { get; set; }
    }

    /// <summary>
    /// The pass state that the render system is handed, with the engine's defaults.
    /// </summary>
    public class Pass
    {
        internal List<TextureUnitState> TextureUnits { get; private set; } = new List<TextureUnitState>();

        public GpuProgram VertexProgram { get; set; }
        public GpuProgram FragmentProgram { get; set; }
        public SceneBlendFactor SourceBlendFactor { get; set; } = SceneBlendFactor.SBF_ONE;
        public SceneBlendFactor DestBlendFactor { get; set; } = SceneBlendFactor.SBF_ZERO;
        public SceneBlendOperation SceneBlendingOperation { get; set; } = SceneBlendOperation.SBO_ADD;
        public bool HasSeparateSceneBlending { get; set; }
        public bool HasSeparateSceneBlendingOperations { get; set; }
        public CompareFunction AlphaRejectFunction { get; set; } = CompareFunction.CMPF_ALWAYS_PASS;
        public byte AlphaRejectValue { get; set; }
        public bool IsAlphaToCoverageEnabled { get; set; }
        public bool ColourWriteEnabled { get; set; } = true;
        public ShadeOptions ShadingMode { get; set; } = ShadeOptions.SO_GOURAUD;
        public PolygonMode PolygonMode { get; set; } = PolygonMode.PM_SOLID;

        public bool HasVertexProgram
        {
            get { return VertexProgram != null; }
        }

        public bool HasFragmentProgram
        {
            get { return FragmentProgram != null; }
        }

        public TextureUnitState CreateTextureUnitState()
        {
            var unit = new TextureUnitState();
            TextureUnits.Add(unit);
            return unit;
        }

        public GpuProgramPtr GetVertexProgram()
        {
            return new GpuProgramPtr(VertexProgram);
        }

        /// <summary>
        /// This returns the program's own parameters, so every pass that uses the program shares
        /// the same constants; in the engine each pass keeps its own parameter set.
        /// </summary>
        public GpuProgramParametersSharedPtr GetVertexProgramParameters()
        {
            return VertexProgram.Parameters;
        }

        public GpuProgramPtr GetFragmentProgram()
        {
            return new GpuProgramPtr(FragmentProgram);
        }

        public GpuProgramParametersSharedPtr GetFragmentProgramParameters()
        {
            return FragmentProgram.Parameters;
        }

        public IEnumerator<TextureUnitState> GetTextureUnitStateIterator()
        {
            return TextureUnits.GetEnumerator();
        }

        public void SetSceneBlending(SceneBlendType type)
        {
            switch (type)
            {
                case SceneBlendType.SBT_TRANSPARENT_ALPHA:
                    SetSceneBlending(SceneBlendFactor.SBF_SOURCE_ALPHA, SceneBlendFactor.SBF_ONE_MINUS_SOURCE_ALPHA);
                    break;
                case SceneBlendType.SBT_TRANSPARENT_COLOUR:
                    SetSceneBlending(SceneBlendFactor.SBF_SOURCE_COLOUR, SceneBlendFactor.SBF_ONE_MINUS_SOURCE_COLOUR);
                    break;
                case SceneBlendType.SBT_ADD:
                    SetSceneBlending(SceneBlendFactor.SBF_ONE, SceneBlendFactor.SBF_ONE);
                    break;
                case SceneBlendType.SBT_MODULATE:
                    SetSceneBlending(SceneBlendFactor.SBF_DEST_COLOUR, SceneBlendFactor.SBF_ZERO);
                    break;
                default:
                    SetSceneBlending(SceneBlendFactor.SBF_ONE, SceneBlendFactor.SBF_ZERO);
                    break;
            }
        }

        /// <summary>
        /// This leaves HasSeparateSceneBlending as it was, while the engine's two-factor call also
        /// turns separate blending off.
        /// </summary>
        public void SetSceneBlending(SceneBlendFactor sourceFactor, SceneBlendFactor destFactor)
        {
            SourceBlendFactor = sourceFactor;
            DestBlendFactor = destFactor;
        }

        internal Pass Clone()
        {
            var copy = (Pass)MemberwiseClone();
            copy.TextureUnits = TextureUnits.Select(u => new TextureUnitState { TextureAlias = u.TextureAlias, TextureName = u.TextureName }).ToList();
            return copy;
        }
    }
}
