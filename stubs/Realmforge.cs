// Replacement for the maker's helper libraries (Realmforge.*), which can't be had: a named curve,
// and the lookup of a texture's file in the engine's resource groups.

namespace Realmforge.Util.Data
{
    /// <summary>
    /// Values spread evenly over 0 to 1, interpolated linearly in between.
    /// </summary>
    public class Curve
    {
        private readonly float[] values;

        public Curve(string name, params float[] values)
        {
            Name = name;
            this.values = values;
        }

        public string Name { get; private set; }

        public float Evaluate(float t)
        {
            if (values.Length == 1)
            {
                return values[0];
            }

            float position = Math.Clamp(t, 0f, 1f) * (values.Length - 1);
            int index = Math.Min((int)position, values.Length - 2);
            return values[index] + (values[index + 1] - values[index]) * (position - index);
        }
    }
}

namespace Realmforge.MogreUtil
{
    public static class MogreHelper
    {
        /// <summary>
        /// The full path of that texture's file in the group's folders, or null.
        /// </summary>
        public static string GetTextureLocation(string name, string group)
        {
            return Mogre.ResourceGroupManager.Singleton.FindFile(name, group);
        }
    }
}
