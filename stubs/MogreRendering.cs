// Stand-in for the engine's GPU programs and render system (Mogre): programs keep named
// constants, and the render system records what it is told to bind and set, so that a caller
// can read it back. Nothing is drawn.

namespace Mogre
{
    public class GpuProgram
    {
        public GpuProgram(string name, params string[] constantNames)
        {
            Name = name;
            Parameters = new GpuProgramParameters(constantNames);
        }

        public string Name { get; private set; }
        public GpuProgramParameters Parameters { get; private set; }

        /// <summary>
        /// This always returns the program itself; in the engine a high-level program returns the
        /// low-level program it compiles to.
        /// </summary>
        public GpuProgram _getBindingDelegate()
        {
            return this;
        }
    }

    public class GpuProgramPtr : ResourcePtr
    {
        public GpuProgramPtr(GpuProgram target)
        {
            Target = target;
        }

        public GpuProgram Target { get; private set; }
    }

    public class GpuProgramParametersSharedPtr : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public struct GpuConstantDefinition
    {
        public bool IsNull;
        public int logicalIndex;
    }

    /// <summary>
    /// Constants are numbered in the order of their names; Constants holds the values set.
    /// </summary>
    public class GpuProgramParameters : GpuProgramParametersSharedPtr
    {
        private readonly string[] names;

        public GpuProgramParameters(string[] names)
        {
            this.names = names;
        }

        public Dictionary<int, object> Constants { get; } = new Dictionary<int, object>();

        /// <summary>
        /// The logical index is just the name's position in the constructor's list, or -1 with
        /// IsNull set when the name is missing.
        /// </summary>
        public GpuConstantDefinition _findNamedConstantDefinition(string name)
        {
            int index = Array.IndexOf(names, name);
            return new GpuConstantDefinition { IsNull = index < 0, logicalIndex = index };
        }

        public void SetConstant(int index, Vector4 value)
        {
            Constants[index] = value;
        }

        public void SetConstant(int index, Matrix4 value)
        {
            Constants[index] = value;
        }
    }

    /// <summary>
    /// Each call is recorded as its name followed by its arguments.
    /// </summary>
    public class RenderSystem
    {
        public List<string> Calls { get; } = new List<string>();

        private void Record(string call, params object[] args)
        {
            Calls.Add(call + " " + string.Join(" ", args));
        }

        public void BindGpuProgram(GpuProgram prg)
        {
            Record("BindGpuProgram", prg.Name);
        }

        public void UnbindGpuProgram(GpuProgramType gptype)
        {
            Record("UnbindGpuProgram", gptype);
        }

        /// <summary>
        /// The parameters argument is ignored and only the type and mask are recorded, whereas the
        /// engine uploads the constants.
        /// </summary>
        public void BindGpuProgramParameters(GpuProgramType gptype, GpuProgramParametersSharedPtr parameters, ushort variabilityMask)
        {
            Record("BindGpuProgramParameters", gptype, variabilityMask);
        }

        public void _setTextureUnitSettings(uint texUnit, TextureUnitState tl)
        {
            Record("_setTextureUnitSettings", texUnit, tl.TextureName);
        }

        public void _disableTextureUnitsFrom(uint texUnit)
        {
            Record("_disableTextureUnitsFrom", texUnit);
        }

        public void _setSceneBlending(SceneBlendFactor sourceFactor, SceneBlendFactor destFactor, SceneBlendOperation op)
        {
            Record("_setSceneBlending", sourceFactor, destFactor, op);
        }

        public void _setAlphaRejectSettings(CompareFunction func, byte value, bool alphaToCoverage)
        {
            Record("_setAlphaRejectSettings", func, value, alphaToCoverage);
        }

        public void _setColourBufferWriteEnabled(bool red, bool green, bool blue, bool alpha)
        {
            Record("_setColourBufferWriteEnabled", red, green, blue, alpha);
        }

        public void SetShadingType(ShadeOptions so)
        {
            Record("SetShadingType", so);
        }

        public void _setPolygonMode(PolygonMode level)
        {
            Record("_setPolygonMode", level);
        }
    }
}
