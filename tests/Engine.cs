/*
 * Gives each test a fresh engine. Reset replaces the resource, material and texture managers and
 * fills a new temporary folder with copies of one image under the names the tests use. Start then
 * adds the base materials and a GuiManager. The managers are process-wide singletons, so tests run
 * one at a time.
 */
using Miyagi.Core;
using Mogre;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Miyagi.Tests
{
    /// <summary>
    /// The game's side: fresh engine managers, a folder of 8x8 textures whose left half is
    /// transparent, the three base materials, and a GuiManager.
    /// </summary>
    internal static class Engine
    {
        public static string Folder { get; private set; }

        public static void Reset()
        {
            // Each constructor sets its class's Singleton, so these bare calls drop the previous
            // test's state.
            new ResourceGroupManager();
            new MaterialManager();
            new TextureManager();
            Folder = Directory.CreateTempSubdirectory("miyagi").FullName;
            foreach (string name in new[] { "a.png", "b.png", "m.png", "guiAtlas_t.png" })
            {
                File.Copy(Path.Combine(AppContext.BaseDirectory, "button.png"), Path.Combine(Folder, name));
            }
            ResourceGroupManager.Singleton.AddResourceLocation(Folder, "FileSystem", "General");
        }

        public static GuiManager Start()
        {
            Reset();
            foreach (string baseName in new[] { "Dungeons/Mat/Gui/Base", "Dungeons/Mat/Gui/Base/Mask", "Dungeons/Mat/Gui/Coloured" })
            {
                Pass pass = MaterialManager.Singleton.Create(baseName, "General").Target.GetTechnique(0).GetPass(0);
                // Every base pass gets a DecalTexture unit; only the mask base gets a second unit,
                // MaskTexture.
                pass.CreateTextureUnitState().TextureAlias = "DecalTexture";
                if (baseName.EndsWith("/Mask"))
                {
                    pass.CreateTextureUnitState().TextureAlias = "MaskTexture";
                }
            }
            return new GuiManager("General");
        }

        public static List<string> TextureNames(Material material)
        {
            var names = new List<string>();
            using (var units = material.GetTechnique(0).GetPass(0).GetTextureUnitStateIterator())
            {
                while (units.MoveNext())
                {
                    names.Add(units.Current.TextureName);
                }
            }
            return names;
        }
    }
}
