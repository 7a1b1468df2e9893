/*
 * Contract of a material controller: bound to one material, cloned for another, given a time
 * before rendering.
 */
namespace Miyagi.Core.Materials
{
    public interface IMaterialController
    {
        void SetControlledMaterial(MiyagiMaterial material);

        MaterialCapabilities GetControllerType();

        IMaterialController Clone(MiyagiMaterial material);

        void PreRender(int millisecondsAbsolute);
    }
}
