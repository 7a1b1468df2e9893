// Stand-in for the engine's enums (Mogre), in the engine's own order.

namespace Mogre
{
    public enum SceneBlendType
    {
        SBT_TRANSPARENT_ALPHA,
        SBT_TRANSPARENT_COLOUR,
        SBT_ADD,
        SBT_MODULATE,
        SBT_REPLACE
    }

    public enum SceneBlendFactor
    {
        SBF_ONE,
        SBF_ZERO,
        SBF_DEST_COLOUR,
        SBF_SOURCE_COLOUR,
        SBF_ONE_MINUS_DEST_COLOUR,
        SBF_ONE_MINUS_SOURCE_COLOUR,
        SBF_DEST_ALPHA,
        SBF_SOURCE_ALPHA,
        SBF_ONE_MINUS_DEST_ALPHA,
        SBF_ONE_MINUS_SOURCE_ALPHA
    }

    public enum SceneBlendOperation
    {
        SBO_ADD,
        SBO_SUBTRACT,
        SBO_REVERSE_SUBTRACT,
        SBO_MIN,
        SBO_MAX
    }

    public enum TextureType
    {
        TEX_TYPE_1D = 1,
        TEX_TYPE_2D,
        TEX_TYPE_3D,
        TEX_TYPE_CUBE_MAP
    }

    /// <summary>
    /// Only two types here; the engine also has geometry programs.
    /// </summary>
    public enum GpuProgramType
    {
        GPT_VERTEX_PROGRAM,
        GPT_FRAGMENT_PROGRAM
    }

    public enum CompareFunction
    {
        CMPF_ALWAYS_FAIL,
        CMPF_ALWAYS_PASS,
        CMPF_LESS,
        CMPF_LESS_EQUAL,
        CMPF_EQUAL,
        CMPF_NOT_EQUAL,
        CMPF_GREATER_EQUAL,
        CMPF_GREATER
    }

    public enum ShadeOptions
    {
        SO_FLAT,
        SO_GOURAUD,
        SO_PHONG
    }

    public enum PolygonMode
    {
        PM_POINTS = 1,
        PM_WIREFRAME,
        PM_SOLID
    }
}
