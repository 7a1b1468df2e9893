using System.Collections.Generic;
using System.Linq;
using Miyagi.Controls;
using Miyagi.Core.Materials;

namespace Miyagi.Core
{
    /// <summary>
    /// Holds the Guis, the controls not yet placed, and the texture source and material loader.
    /// </summary>
    public class GuiManager
    {
        /// <summary>
        /// The game registers the engine's three base materials before this runs. Textures load
        /// from the given resource group.
        /// </summary>
        public GuiManager(string resourceGroupName)
        {
            ResourceGroupName = resourceGroupName;
            Guis = new List<Gui>();
            OrphanControls = new List<BaseControl>();
            TextureSource = new TextureSource();
            MaterialLoader = new MaterialLoader();
            Singleton = this;
        }

        public static GuiManager Singleton { get; private set; }

        public string ResourceGroupName { get; private set; }
        public List<Gui> Guis { get; private set; }
        public TextureSource TextureSource { get; private set; }
        internal MaterialLoader MaterialLoader { get; private set; }

        /// <summary>
        /// Controls that are created and not yet placed in a Gui or a control.
        /// </summary>
        public List<BaseControl> OrphanControls { get; private set; }

        public void RemoveOrphanControl(BaseControl control)
        {
            OrphanControls.Remove(control);
        }

        /// <summary>
        /// The control whose GetPath gives this path, or null.
        /// </summary>
        public BaseControl GetControlByPath(string[] path)
        {
            return Guis.SelectMany(g => g.RegisteredControls).FirstOrDefault(c => c.GetPath().SequenceEqual(path));
        }
    }
}
