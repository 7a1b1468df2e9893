/*
 * Something that exposes a read-only name.
 */
namespace Miyagi.Serialization
{
    public interface INamable
    {
        string Name { get; }
    }
}
