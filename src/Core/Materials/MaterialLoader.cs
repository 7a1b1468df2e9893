/*
 * Turns MiyagiMaterial descriptions into Mogre Material objects by cloning one of three base
 * materials that must already exist in the MaterialManager. The constructor looks up those bases
 * once, each tagged with the MaterialCapabilities it offers. GetOgreMaterialFor picks the best
 * base for a material's requirements and builds a name from base, blend mode and textures. It
 * reuses any material already registered under that name, and otherwise clones the base and sets
 * blending and texture aliases. Clones are found only by name, so equal inputs share one Mogre
 * material. A cache of one MiyagiMaterial per texture name is kept for static use and disposed on
 * Dispose.
 */
using System;
using System.Collections.Generic;
using Mogre;
using Material = Mogre.Material;
using Pass = Mogre.Pass;
using ResourcePtr = Mogre.ResourcePtr;
using Technique = Mogre.Technique;

namespace Miyagi.Core.Materials
{
    internal class MaterialLoader : IDisposable
    {
        #region Constructor

        public MaterialLoader()
        {
            // A missing base material makes BaseMaterialData throw, so the base materials must be
            // loaded before a loader is created.
            BuildBaseMaterials();
        }

        #endregion

        #region Fields

        private const string MIYAGI_MAT_BASE_SIMPLE = "Dungeons/Mat/Gui/Base";

        private const string MIYAGI_MAT_BASE_MASK = "Dungeons/Mat/Gui/Base/Mask";

        private const string MIYAGI_MAT_BASE_COLOURED = "Dungeons/Mat/Gui/Coloured";

        /// <summary>
        /// Cache for GetStaticMaterialInstance, keyed by texture name; entries stay until Dispose.
        /// </summary>
        private Dictionary<string, MiyagiMaterial> staticMaterials = new Dictionary<string, MiyagiMaterial>();

        private List<BaseMaterialData> baseMaterials;

        #endregion

        #region Nested class: BaseMaterialData

        /// <summary>
        /// Pairs a base material with the capability flags it supports; the constructor rejects
        /// null, so the selection loop in GetOgreMaterialFor never meets an entry without a
        /// material.
        /// </summary>
        private class BaseMaterialData
        {
            #region Constructor

            public BaseMaterialData(Material material, MaterialCapabilities providedTypes)
            {
                if (material == null)
                {
                    throw new InvalidOperationException("Setting null material as basematerial will not work out.");
                }

                Material = material;
                ProvidedTypes = providedTypes;
            }

            #endregion

            #region Fields

            public Material Material;

            public MaterialCapabilities ProvidedTypes;

            #endregion
        }

        #endregion

        private void BuildBaseMaterials()
        {
            baseMaterials = new List<BaseMaterialData>();
            // The three bases share Simple and Animated and differ only by the extra Mask or
            // Coloured flag, so a requirement of just Simple is met by all three.
            baseMaterials.Add(new BaseMaterialData(GetExistingMaterialByName(MIYAGI_MAT_BASE_SIMPLE), MaterialCapabilities.Simple | MaterialCapabilities.Animated));
            baseMaterials.Add(new BaseMaterialData(GetExistingMaterialByName(MIYAGI_MAT_BASE_MASK), MaterialCapabilities.Simple | MaterialCapabilities.Animated | MaterialCapabilities.Mask));
            baseMaterials.Add(new BaseMaterialData(GetExistingMaterialByName(MIYAGI_MAT_BASE_COLOURED), MaterialCapabilities.Simple | MaterialCapabilities.Animated | MaterialCapabilities.Coloured));
        }

        #region Public methods

        public void Dispose()
        {
            // Only the static MiyagiMaterials created by this loader are disposed here; cloned
            // Mogre materials are left as they are.
            foreach (MiyagiMaterial m in staticMaterials.Values)
            {
                m.Dispose();
            }
            staticMaterials.Clear();
        }

        public Material GetOgreMaterialFor(MiyagiMaterial material)
        {
            // The fallback texture is used for naming and aliasing only; FrameTexture itself stays
            // null, and that is checked again when the clone is set up.
            MiyagiTexture texture = material.FrameTexture;
            if (texture == null)
            {
                texture = GuiManager.Singleton.TextureSource.GetFallbackTexture();
            }

            BaseMaterialData baseData = null;
            MaterialCapabilities materialReq = material.GetMaterialRequirements();

            MiyagiMaterial.SimpleMaterialController simpleController = material.GetMaterialController<MiyagiMaterial.SimpleMaterialController>();

            // Find our base material to work from. We select the one that provides all our 
            // requirements and has the minimum amount of additional capabilities
            foreach (BaseMaterialData data in baseMaterials)
            {
                // A base qualifies when its flags contain every required flag. Flags are compared
                // as plain numbers below, so among several qualifying bases the one with the
                // smallest combined value wins.
                if ((data.ProvidedTypes & materialReq) == materialReq)
                {
                    if (baseData == null || data.ProvidedTypes < baseData.ProvidedTypes)
                    {
                        baseData = data;
                    }
                }
            }

            // Simple is the default
            Material baseMaterial = baseData == null ? GetExistingMaterialByName(MIYAGI_MAT_BASE_SIMPLE) : baseData.Material;

            // Without a simple controller the default alpha blending is used, and that default
            // adds nothing to the name.
            SceneBlendType blendType = simpleController == null ? SceneBlendType.SBT_TRANSPARENT_ALPHA : simpleController.SceneBlend;

            // Find our special material name. If we have a special capability requirement, add that to the
            // name, since we have to clone it ourselves then. If we don't have any special requirements, just
            // take the base material
            String specialTypeName = blendType == SceneBlendType.SBT_TRANSPARENT_ALPHA ? "" : "/" + blendType.ToString().Replace("SBT_", "");
            // Example: additive blending gives the part "/ADD", so base Dungeons/Mat/Gui/Base with
            // frame texture foo.png becomes Dungeons/Mat/Gui/Base/ADD/foo.png.
            String materialName = baseMaterial.Name + specialTypeName + "/" + texture.SourceTexture.Name;
            if (material.HasMask)
            {
                // The mask name is appended so masked and unmasked uses of one frame texture get
                // separate clones.
                materialName += "/" + material.MaskTexture.SourceTexture.Name;
            }

            Material cloneMat = GetExistingMaterialByName(materialName);

            if (cloneMat == null)
            {
                cloneMat = CloneMaterial(baseMaterial, materialName);

                Pass pass = ExtractRenderPass(cloneMat);

                if (blendType == SceneBlendType.SBT_ADD)
                {
                    // Additive mode is set with explicit factors, source alpha and one, so the
                    // texture's alpha still scales what is added; other modes use Mogre's preset
                    // for the blend type.
                    pass.SetSceneBlending(SceneBlendFactor.SBF_SOURCE_ALPHA, SceneBlendFactor.SBF_ONE);
                }
                else
                {
                    pass.SetSceneBlending(blendType);
                }

                // Aliases are applied only when the clone is first created. A reused clone already
                // has the textures its name encodes, the fallback included.
                if (material.FrameTexture == null)
                {
                    var fallbackVars = new AliasTextureNamePairList();
                    fallbackVars["DecalTexture"] = texture.SourceTexture.Name;
                    cloneMat.ApplyTextureAliases(fallbackVars);
                }
                // With a null FrameTexture this adds no DecalTexture entry, so the fallback alias
                // set just above stays; it then applies any mask alias and prepares the clone.
                InitMaterialTextures(cloneMat, material);
            }

            return cloneMat;
        }

        public MiyagiMaterial GetStaticMaterialInstance(String textureName)
        {
            MiyagiMaterial material;
            // Repeated calls with one name return the same instance; the texture source is queried
            // only on the first call.
            if (!staticMaterials.TryGetValue(textureName, out material))
            {
                MiyagiTexture texture = GuiManager.Singleton.TextureSource.GetTexture(textureName);

                material = new MiyagiMaterial(texture);
                staticMaterials.Add(textureName, material);
            }

            return material;
        }

        public Pass ExtractRenderPass(Material material)
        {
            // Only the first pass of the first technique is used; materials lacking either throw
            // rather than return null.
            if (material.NumTechniques == 0)
            {
                throw new InvalidOperationException("Material " + material.Name + " does not have any techniques");
            }

            Technique tech = material.GetTechnique(0);

            if (tech.NumPasses == 0)
            {
                throw new InvalidOperationException("Material " + material.Name + "'s 1st technique does not have any passes");
            }

            return tech.GetPass(0);
        }

        public Material GetMaterialByName(String name)
        {
            // An existing material is loaded before it is returned. An unknown name is treated as
            // a texture name and gets a new simple material, or null if that texture can't be
            // loaded.
            Material ret = GetExistingMaterialByName(name);

            if (ret != null)
            {
                ret.Load();
                return ret;
            }

            return CreateSimpleTextureMaterial(name);
        }

        public MiyagiMaterial GetFontMaterial(TextScheme.FontDefinition font)
        {
            // A new wrapper is built on every call; unlike GetStaticMaterialInstance, nothing is
            // cached.
            return new MiyagiMaterial(font.Material);
        }

        #endregion

        #region Utility methods

        public void InitMaterialTextures(Material material, MiyagiMaterial miyagiMaterial)
        {
            var fTexture = miyagiMaterial.FrameTexture;
            var mTexture = miyagiMaterial.MaskTexture;

            // Null textures are skipped, so only the aliases for textures that are present get
            // applied.
            var texVars = new AliasTextureNamePairList();
            if (fTexture != null)
            {
                texVars["DecalTexture"] = fTexture.SourceTexture.Name;
            }

            if (mTexture != null)
            {
                texVars["MaskTexture"] = mTexture.SourceTexture.Name;
            }

            material.ApplyTextureAliases(texVars);
            material.Prepare();
        }

        #endregion

        #region Creating material

        public Material CreateSimpleTextureMaterial(string textureName)
        {
            if (String.IsNullOrEmpty(textureName))
            {
                return null;
            }

            // The load result is only checked for null and the pointer released at once; the
            // material below refers to the texture by name through the alias.
            using (TexturePtr tex = TextureManager.Singleton.Load(textureName, GuiManager.Singleton.ResourceGroupName, TextureType.TEX_TYPE_2D, Int32.MaxValue))
            {
                if (tex == null)
                {
                    return null;
                }
            }

            Material baseMaterial = GetExistingMaterialByName(MIYAGI_MAT_BASE_SIMPLE);
            if (baseMaterial == null)
            {
                throw new InvalidOperationException("Base miyagi material not found");
            }

            // The clone is named after the texture, so a later GetMaterialByName with the same
            // name finds it as an existing material.
            Material myMaterial = CloneMaterial(baseMaterial, textureName);

            AliasTextureNamePairList texVars = new AliasTextureNamePairList();

            texVars["DecalTexture"] = textureName;

            myMaterial.ApplyTextureAliases(texVars);
            myMaterial.Prepare();

            return myMaterial;
        }

        private Material CloneMaterial(Material material, string newName)
        {
            // Target is read before the pointer is disposed; the clone remains registered with the
            // material manager under its new name.
            using (MaterialPtr newMatPtr = material.Clone(newName))
            {
                ReferenceMaterial(newMatPtr);

                return newMatPtr.Target;
            }
        }

        #endregion

        #region Internal helpers

        private Material GetExistingMaterialByName(string name)
        {
            using (ResourcePtr matPtr = MaterialManager.Singleton.GetByName(name))
            {
                using (MaterialPtr ptr = (MaterialPtr)matPtr)
                {
                    // An unknown name yields a null pointer, which becomes a null return here.
                    if (ptr == null)
                    {
                        return null;
                    }

                    ReferenceMaterial(ptr);

                    return ptr.Target;
                }
            }
        }

        private void ReferenceMaterial(MaterialPtr material)
        {
        }

        #endregion
    }
}
