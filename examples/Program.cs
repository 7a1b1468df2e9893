// Lays out a small window and makes a material for a PNG, doing the game's part first: the
// resource folder and the three base materials that the library clones.
using Miyagi.Controls;
using Miyagi.Core;
using Miyagi.Core.Materials;
using Miyagi.Layout;
using Miyagi.Rendering;
using Mogre;

// Everything later is looked up in the "General" group, so the media folder beside the executable
// is added to it first.
ResourceGroupManager.Singleton.AddResourceLocation(Path.Combine(AppContext.BaseDirectory, "media"), "FileSystem", "General");
// Each base gets a texture unit with the DecalTexture alias, and only the Mask base gets a second
// one with MaskTexture, so that applying aliases to a clone can fill in texture names.
foreach (string baseName in new[] { "Dungeons/Mat/Gui/Base", "Dungeons/Mat/Gui/Base/Mask", "Dungeons/Mat/Gui/Coloured" })
{
    // Create always builds one technique with one pass, so technique 0, pass 0 exists.
    Pass pass = MaterialManager.Singleton.Create(baseName, "General").Target.GetTechnique(0).GetPass(0);
    pass.CreateTextureUnitState().TextureAlias = "DecalTexture";
    if (baseName.EndsWith("/Mask"))
    {
        pass.CreateTextureUnitState().TextureAlias = "MaskTexture";
    }
}

// This must come before any control is made: the BaseControl constructor adds itself to
// GuiManager.Singleton, which is null until this runs.
var manager = new GuiManager("General");
var gui = new Gui("Main");
manager.Guis.Add(gui);

var window = new BaseControl("Window");
window.SetBounds(0, 0, 400, 300);
gui.Controls.Add(window);

var title = new BaseControl("Title") { Dock = DockStyle.Top };
title.SetBounds(0, 0, 0, 30);
var ok = new BaseControl("Ok") { Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
// In the 400x300 window this leaves 20 pixels to the right edge (400 - 380) and 20 to the bottom
// (300 - 280).
ok.SetBounds(300, 250, 80, 30);
// A bottom margin of 45 keeps the filled body clear of the 30-pixel button row.
var body = new BaseControl("Body") { Dock = DockStyle.Fill, Margin = new Padding(5, 5, 5, 45) };
window.Controls.Add(title);
window.Controls.Add(body);
window.Controls.Add(ok);

// The size differs from 400x300, so SetBounds calls PerformLayout and the window's layout engine
// places the three children again.
window.SetBounds(0, 0, 640, 480);
// Plain enumeration yields the newest child first; this yields them in the order they were added:
// Title, Body, Ok.
foreach (BaseControl c in window.Controls.GetReverseEnumerator())
{
    Console.WriteLine($"{string.Join("/", c.GetPath())}: {c.Left},{c.Top} {c.Width}x{c.Height}");
}

// GetTexture caches by name, so a second request for button.png returns this same texture.
var material = new MiyagiMaterial(manager.TextureSource.GetTexture("button.png"));
material.GetMaterialController<MiyagiMaterial.SimpleMaterialController>().SceneBlend = SceneBlendType.SBT_ADD;
string engineName = "Dungeons/Mat/Gui/Base/ADD/button.png";
Console.WriteLine($"engine material {engineName}: {(MaterialManager.Singleton.GetByName(engineName) != null ? "created" : "missing")}");

var renderSystem = new RenderSystem();
// The render system only records calls, and only the _set calls are printed.
material.SetRenderStates(new SpriteRenderer(), renderSystem);
Console.WriteLine(string.Join(Environment.NewLine, renderSystem.Calls.Where(call => call.StartsWith("_set"))));

material.GetDecalTextureDimensions(out int width, out int height);
Console.WriteLine($"texture: {width}x{height}");
Console.WriteLine($"transparent at (0.2, 0.5): {material.FrameTexture.IsTransparent(new Vector2(0.2f, 0.5f))}, at (0.8, 0.5): {material.FrameTexture.IsTransparent(new Vector2(0.8f, 0.5f))}");
