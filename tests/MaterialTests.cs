/*
 * Drives MiyagiMaterial, its controllers, MaterialLoader, textures and curves on the engine from
 * Engine.Start, using the copied 8x8 images. Timing is driven by calling PreRender with explicit
 * milliseconds, so the expected frames and curve values below are traced from those times. The
 * tests then check the engine material names, parameters and render-system calls that result.
 */
using System.Drawing;
using Miyagi.Core;
using Miyagi.Core.Materials;
using Miyagi.Rendering;
using Mogre;
using Realmforge.Util.Data;
using Xunit;
using static Miyagi.Core.Materials.MiyagiMaterial;

namespace Miyagi.Tests
{
    public class MaterialTests
    {
        /// <summary>
        /// Textures come through the GuiManager's TextureSource, so Engine.Start must run first.
        /// </summary>
        private static MiyagiTexture Texture(string name)
        {
            return GuiManager.Singleton.TextureSource.GetTexture(name);
        }

        [Fact]
        public void EngineMaterialIsACloneOfTheLeastCapableBase()
        {
            MaterialLoader loader = Engine.Start().MaterialLoader;
            var simple = new MiyagiMaterial(Texture("a.png"));
            Material clone = loader.GetOgreMaterialFor(simple);
            // The engine material is named after its base, then its texture names. A mask moves it
            // to the Mask base with both names, a colour controller moves it to the Coloured base,
            // and an additive blend inserts ADD after the base name.
            Assert.Equal("Dungeons/Mat/Gui/Base/a.png", clone.Name);
            Assert.Equal(new[] { "a.png" }, Engine.TextureNames(clone));
            Assert.True(simple.IsCompatible(new MiyagiMaterial(Texture("a.png"))));

            simple.SetMaskTexture(Texture("m.png"));
            Material masked = loader.GetOgreMaterialFor(simple);
            Assert.Equal("Dungeons/Mat/Gui/Base/Mask/a.png/m.png", masked.Name);
            Assert.Equal(new[] { "a.png", "m.png" }, Engine.TextureNames(masked));

            var coloured = new MiyagiMaterial(Texture("a.png"));
            coloured.AddMaterialController(new ColouredMaterialController());
            Assert.Equal("Dungeons/Mat/Gui/Coloured/a.png", loader.GetOgreMaterialFor(coloured).Name);

            var additive = new MiyagiMaterial(Texture("a.png"));
            additive.GetMaterialController<SimpleMaterialController>().SceneBlend = SceneBlendType.SBT_ADD;
            Material added = loader.GetOgreMaterialFor(additive);
            Assert.Equal("Dungeons/Mat/Gui/Base/ADD/a.png", added.Name);
            Pass pass = loader.ExtractRenderPass(added);
            Assert.Equal(SceneBlendFactor.SBF_SOURCE_ALPHA, pass.SourceBlendFactor);
            Assert.Equal(SceneBlendFactor.SBF_ONE, pass.DestBlendFactor);

            additive.RecreateMaterial();
            // RecreateMaterial yields a new engine material rather than the cached one.
            Assert.NotSame(added, loader.GetOgreMaterialFor(additive));
        }

        [Fact]
        public void LoaderCachesStaticMaterialsAndBuildsMaterialsByName()
        {
            Engine.Reset();
            // With the managers reset but no GuiManager started, building a loader directly is
            // expected to throw.
            Assert.Throws<InvalidOperationException>(() => new MaterialLoader());

            MaterialLoader loader = Engine.Start().MaterialLoader;
            MiyagiMaterial shared = loader.GetStaticMaterialInstance("a.png");
            // The static instance for a name is shared until the loader is disposed; after that a
            // new one is made.
            Assert.Same(shared, loader.GetStaticMaterialInstance("a.png"));
            loader.Dispose();
            Assert.NotSame(shared, loader.GetStaticMaterialInstance("a.png"));

            Material existing = loader.GetMaterialByName("Dungeons/Mat/Gui/Base");
            Assert.True(existing.IsLoaded);
            // Asked by name, the loader gives an existing engine material, or builds one over a
            // texture file of that name. An empty name or a missing file gives null, and nothing
            // is registered under the missing name.
            Assert.Equal(new[] { "b.png" }, Engine.TextureNames(loader.GetMaterialByName("b.png")));
            Assert.Null(loader.GetMaterialByName(""));
            Assert.Null(loader.GetMaterialByName("missing.png"));
            Assert.Null(MaterialManager.Singleton.GetByName("missing.png"));

            var font = new TextScheme.FontDefinition { Material = existing };
            Assert.True(loader.GetFontMaterial(font).IsCompatible(loader.GetFontMaterial(font)));
        }

        [Fact]
        public void SimpleControllerSetsOpacityColourAndBlend()
        {
            Engine.Start();
            var material = new MiyagiMaterial(Texture("a.png"));
            var simple = material.GetMaterialController<SimpleMaterialController>();

            simple.Opacity = 0.5f;
            Assert.Equal(new Vector4(1f, 1f, 1f, 0.5f), material.Colour);

            simple.Color = new ColourValue(1f, 0f, 0f, 0.8f);
            // Opacity is expected to read back the colour's alpha, 0.8, even after 0.1 is
            // assigned.
            simple.Opacity = 0.1f;
            Assert.Equal(0.8f, simple.Opacity);

            simple.SceneBlend = SceneBlendType.SBT_MODULATE;
            Assert.NotNull(MaterialManager.Singleton.GetByName("Dungeons/Mat/Gui/Base/MODULATE/a.png"));

            var fading = new MiyagiMaterial(Texture("a.png"));
            // The fade curve starts at 0, so the first PreRender leaves alpha at 0.
            fading.GetMaterialController<SimpleMaterialController>().SetOpacityAnimation(new Curve("fade", 0f, 1f), 1f, 0f, 1f);
            fading.PreRender();
            Assert.Equal(0f, fading.Colour.w);
        }

        [Fact]
        public void ColouredControllerKeepsTheTransformAsAParameter()
        {
            Engine.Start();
            var material = new MiyagiMaterial(Texture("a.png"));
            var coloured = (ColouredMaterialController)material.AddMaterialController(new ColouredMaterialController());
            // The colour transform is kept among the material's parameters, starting as the
            // identity instance itself, and the presets' entries show through both the parameter
            // and the property.
            Assert.Same(Matrix4.IDENTITY, material.GetParameter(ColouredMaterialController.PARAM_COLOURTRANSFORM, (Matrix4)null));

            coloured.SetSepia();
            Assert.Equal(0.708f, material.GetParameter(ColouredMaterialController.PARAM_COLOURTRANSFORM, Matrix4.IDENTITY)[0, 1]);
            coloured.SetGreyScale();
            Assert.Equal(0.587f, coloured.ColourTransform[2, 1]);
        }

        [Theory]
        [InlineData(AnimatedMaterialController.RepeatTypes.Persistent, "m.png")]
        [InlineData(AnimatedMaterialController.RepeatTypes.Finished, "transparent")]
        public void AnimationStepsFramesByTime(AnimatedMaterialController.RepeatTypes repeat, string lastFrame)
        {
            Engine.Start();
            var material = new MiyagiMaterial(Texture("a.png"), Texture("b.png"), Texture("m.png"));
            var animated = (AnimatedMaterialController)material.AddMaterialController(new AnimatedMaterialController { Fps = 10f, RepeatType = repeat });
            int finished = 0;
            animated.Finished += () => finished++;
            // Three frames at 10 fps last 300 ms.
            Assert.Equal(300, animated.GetLength());

            animated.PreRender(1000);
            // The PreRender at 1000 starts the clock; 150 ms later, 150 / 100 gives frame 1,
            // b.png.
            animated.PreRender(1150);
            Assert.Equal("b.png", material.FrameTexture.Name);
            // At 350 and 400 ms the run is past its 300 ms, yet Finished fires only once;
            // Persistent holds the last frame, while Finished shows the texture named transparent.
            animated.PreRender(1350);
            animated.PreRender(1400);
            Assert.Equal(1, finished);
            Assert.Equal(lastFrame, material.FrameTexture.Name);

            animated.Restart();
            // After Restart the next PreRender counts as the start, so even at 5000 the first
            // frame shows.
            animated.PreRender(5000);
            Assert.Equal("a.png", material.FrameTexture.Name);
        }

        [Fact]
        public void ParameterCurveDrivesComponentsAndKeepsItsRelativePosition()
        {
            Engine.Start();
            var material = new MiyagiMaterial(Texture("a.png"));
            var ramp = new Curve("ramp", 0f, 1f);
            ParameterCurve glow = material.AttachCurve(new ParameterCurve("glow", material, "uGlow", new[] { 0, 2 }, ramp, 2f, 1f, 10f));

            // The PreRender at 0 starts the curve; at 1000, half of its 2 s, the ramp is at 0.5,
            // and components 0 and 2 get 5, half of 10.
            glow.PreRender(0);
            glow.PreRender(1000);
            Assert.Equal(new Vector4(5f, 0f, 5f, 0f), material.GetParameter("uGlow", Vector4.ZERO));

            // A new 4 s length keeps the relative position: 2000 of 4000 have run, so another 1000
            // ms gives 0.75 and 7.5, and 1500 more passes the end and holds 10.
            glow.UpdateOptions(4f, 1f, 10f);
            glow.PreRender(2000);
            Assert.Equal(7.5f, material.GetParameter("uGlow", Vector4.ZERO).x);
            glow.PreRender(3500);
            Assert.Equal(10f, material.GetParameter("uGlow", Vector4.ZERO).x);

            // Only red is written: 500 ms into 1 s, the ramp is at 0.5, red is expected to be
            // 0.25, and the other components stay at 1.
            var colour = new ColourCurve("red", material, new[] { 0 }, ramp, 1f, 0f, 0.5f);
            colour.PreRender(0);
            colour.PreRender(500);
            Assert.Equal(new Vector4(0.25f, 1f, 1f, 1f), material.Colour);
        }

        [Fact]
        public void CopyKeepsTexturesParametersControllersAndCurves()
        {
            GuiManager manager = Engine.Start();
            var source = new MiyagiMaterial(Texture("a.png"), Texture("b.png"));
            source.GetMaterialController<SimpleMaterialController>().Opacity = 0.5f;
            source.AddMaterialController(new AnimatedMaterialController { Fps = 10f });
            source.SetMaskTexture(Texture("m.png"));
            source.SetParameter("uTint", new Vector4(1f, 2f, 3f, 4f));
            source.AttachCurve(new ParameterCurve("glow", source, "uGlow", new[] { 0 }, new Curve("ramp", 0f, 1f), 1f, 0f, 1f));
            var extra = new MiyagiMaterial(Texture("a.png"));
            extra.SetParameter("uTint", Vector4.ZERO);
            extra.SetParameter("uExtra", new Vector4(5f, 5f, 5f, 5f));

            // Source's uTint wins over extra's, extra's uExtra is kept, and two frames at 10 fps
            // give 200 ms.
            MiyagiMaterial copy = source.Copy(extra);
            Assert.Equal(0.5f, copy.GetMaterialController<SimpleMaterialController>().Opacity);
            Assert.Equal(200, copy.GetMaterialController<AnimatedMaterialController>().GetLength());
            Assert.Equal(new Vector4(1f, 2f, 3f, 4f), copy.GetParameter("uTint", Vector4.ZERO));
            Assert.Equal(new Vector4(5f, 5f, 5f, 5f), copy.GetParameter("uExtra", Vector4.ZERO));
            Assert.NotNull(copy.FindCurve("glow"));
            Assert.Same(source.FrameTexture, copy.FrameTexture);
            Assert.Same(source.MaskTexture, copy.MaskTexture);
            // A copy onto extra is incompatible with its source but a copy onto null is not; a
            // Matrix4 parameter makes a material incompatible even with itself.
            Assert.False(copy.IsCompatible(source));
            Assert.True(source.Copy(null).IsCompatible(source));
            source.SetParameter("uMatrix", Matrix4.IDENTITY);
            Assert.False(source.IsCompatible(source));

            var forced = new MiyagiMaterial(manager.MaterialLoader.GetMaterialByName("Dungeons/Mat/Gui/Base")) { ForceMaterial = true };
            Assert.True(forced.Copy(null).IsCompatible(forced));
            Assert.Throws<InvalidOperationException>(() => forced.GetDecalTextureDimensions(out _, out _));

            var quarter = new MiyagiMaterial(new MiyagiTexture("quarter", "a.png", new TextureBox(Vector2.ZERO, new Vector2(0.5f, 0.25f))));
            // The box takes 0.5 by 0.25 of the 8x8 image, which is 4 by 2.
            quarter.GetDecalTextureDimensions(out int width, out int height);
            Assert.Equal((4, 2), (width, height));
        }

        [Fact]
        public void TexturesAreHitTestedOnTheirSourceArea()
        {
            GuiManager manager = Engine.Start();
            MiyagiTexture whole = Texture("a.png");
            var right = new MiyagiTexture("right", "a.png", new TextureBox(new Vector2(0.5f, 0f), new Vector2(0.5f, 1f)));
            // u 0.2 of a.png is in its transparent left half. The right box maps u 0.2 to 0.5 +
            // 0.2 * 0.5 = 0.6, which is opaque, and u 1.5 lies outside the box, so it counts as
            // transparent.
            Assert.True(whole.IsTransparent(new Vector2(0.2f, 0.5f)));
            Assert.False(right.IsTransparent(new Vector2(0.2f, 0.5f)));
            Assert.True(right.IsTransparent(new Vector2(1.5f, 0.5f)));
            Assert.Equal(new Point(8, 8), whole.SourceTexture.Size);

            var header = new byte[128];
            BitConverter.GetBytes(64).CopyTo(header, 12);
            BitConverter.GetBytes(128).CopyTo(header, 16);
            // A bare header suffices: height is read at offset 12 and width at 16, giving (128,
            // 64), and with no pixels the centre is not transparent.
            File.WriteAllBytes(Path.Combine(Engine.Folder, "x.dds"), header);
            MiyagiSourceTexture dds = manager.TextureSource.GetSourceTexture("x.dds");
            Assert.Equal(new Point(128, 64), dds.Size);
            Assert.False(dds.IsTransparent(new Vector2(0.5f, 0.5f)));

            var material = new MiyagiMaterial(whole);
            // Unloading and loading the material reaches the engine texture's IsLoaded flag.
            material.Unload();
            Assert.False(((TexturePtr)TextureManager.Singleton.GetByName("a.png")).IsLoaded);
            material.Load();
            Assert.True(((TexturePtr)TextureManager.Singleton.GetByName("a.png")).IsLoaded);
        }

        [Fact]
        public void TransparencyMapIsReadRowByRowBeforeTheSizeIsKnown()
        {
            Engine.Start();
            // Pixel 20 of the 8x8 map, row 2 and column 4, and the last pixel 63 are transparent;
            // the first pixel of each uint is its highest bit.
            var map = new byte[8];
            BitConverter.GetBytes(1u << 11).CopyTo(map, 0);
            BitConverter.GetBytes(1u).CopyTo(map, 4);
            // The map sits beside the image under the same base name and wins over its pixels:
            // (0.1, 0.1), in the image's transparent left half, is opaque.
            File.WriteAllBytes(Path.Combine(Engine.Folder, "guiAtlas_t.alphamap"), map);
            MiyagiSourceTexture atlas = GuiManager.Singleton.TextureSource.GetSourceTexture("guiAtlas_t.png");

            // (0.6, 0.3) scales to column 4, row 2, so pixel 2 * 8 + 4 = 20; (1, 1) lands on pixel
            // 63, the lowest bit of the second uint.
            Assert.True(atlas.IsTransparent(new Vector2(0.6f, 0.3f)));
            Assert.False(atlas.IsTransparent(new Vector2(0.1f, 0.1f)));
            Assert.True(atlas.IsTransparent(new Vector2(1f, 1f)));
        }

        [Fact]
        public void RenderStatesBindProgramsOnceAndUploadParameters()
        {
            Engine.Start();
            // Constants are expected to follow each program's listed names, so vp's uTint goes to
            // slot 0 and fp's transform and tint go to slots 0 and 1.
            var vp = new GpuProgram("vp", "uTint");
            var fp = new GpuProgram("fp", "uColourTransform", "uTint");
            Pass basePass = ((MaterialPtr)MaterialManager.Singleton.GetByName("Dungeons/Mat/Gui/Coloured")).Target.GetTechnique(0).GetPass(0);
            basePass.VertexProgram = vp;
            basePass.FragmentProgram = fp;
            var material = new MiyagiMaterial(Texture("a.png"));
            material.AddMaterialController(new ColouredMaterialController());
            material.SetParameter("uTint", new Vector4(1f, 2f, 3f, 4f));
            var renderer = new SpriteRenderer();
            var rs = new RenderSystem();

            material.PreRender();
            material.SetRenderStates(renderer, rs);
            // Two calls bind each program only once.
            material.SetRenderStates(renderer, rs);
            Assert.Single(rs.Calls, "BindGpuProgram vp");
            Assert.Single(rs.Calls, "BindGpuProgram fp");
            Assert.Equal(new Vector4(1f, 2f, 3f, 4f), vp.Parameters.Constants[0]);
            Assert.Same(Matrix4.IDENTITY, fp.Parameters.Constants[0]);
            Assert.Equal(new Vector4(1f, 2f, 3f, 4f), fp.Parameters.Constants[1]);
            Assert.Contains("_setTextureUnitSettings 0 a.png", rs.Calls);
            Assert.Contains("_disableTextureUnitsFrom 1", rs.Calls);
            Assert.Contains("_setSceneBlending SBF_SOURCE_ALPHA SBF_ONE_MINUS_SOURCE_ALPHA SBO_ADD", rs.Calls);
            Assert.Contains("SetShadingType SO_GOURAUD", rs.Calls);

            // A material whose base pass has no programs unbinds both program types.
            new MiyagiMaterial(Texture("b.png")).SetRenderStates(renderer, rs);
            Assert.Contains("UnbindGpuProgram GPT_VERTEX_PROGRAM", rs.Calls);
            Assert.Contains("UnbindGpuProgram GPT_FRAGMENT_PROGRAM", rs.Calls);
        }
    }
}
