/*
 * Holds a GUI material's textures, optional mask, colour, named shader parameters, controllers and
 * parameter curves, and maps them onto an Ogre material and render pass that GuiManager's
 * MaterialLoader picks or fills. Changing textures, mask, controllers or scene blend goes through
 * SelectMatchingMaterial, which refreshes frameMaterial and caches its pass in framePass. Each
 * frame PreRender hands one tick value to every controller and curve and loads the material;
 * SetRenderStates then binds that pass's programs, uploads the named parameters and applies the
 * pass states. SetRenderStates reads framePass, so a material must have been selected before it is
 * called.
 */
#region Using directives

using System;
using System.Collections.Generic;
using Miyagi.Rendering;
using Mogre;
using Realmforge.Util.Data;

#endregion

namespace Miyagi.Core.Materials
{
	public class MiyagiMaterial : IDisposable
	{
		#region Initialization

		/// <summary>
		/// Used only by Copy, so no default SimpleMaterialController is added here; Copy clones the
		/// source's controllers instead.
		/// </summary>
		private MiyagiMaterial()
		{
		}

		/// <summary>
		/// Creates a new material with a series of of textures.
		/// </summary>
		/// <param name="textures">The materials this material will consist of. The first element will be the frame/border material, the others the contents.</param>
		public MiyagiMaterial(params MiyagiTexture[] textures)
		{
			this.textures.AddRange(textures);

			// Init adds a SimpleMaterialController, whose attachment sets the first texture as
			// frame texture and selects a matching material.
			Init();
		}

		public MiyagiMaterial(List<MiyagiTexture> textures)
		{
			this.textures.AddRange(textures);

			Init();
		}

		/// <summary>
		/// Adds no textures and no controller, so FrameTexture stays null; with a null material,
		/// frameMaterial and framePass also stay null.
		/// </summary>
		public MiyagiMaterial(Material material)
		{
			if (material != null)
			{
				material.Load();
				frameMaterial = material;
				framePass = GuiManager.Singleton.MaterialLoader.ExtractRenderPass(frameMaterial);
			}
		}

		#endregion Initialization

		#region Dispose

		/// <summary>
		/// Releases nothing; textures and the Ogre material are left as they are.
		/// </summary>
		public void Dispose()
		{
		}

		#endregion Dispose

		#region Properties

		/// <summary>
		/// The texture currently drawn: the first texture by default, or the current frame while an
		/// AnimatedMaterialController runs.
		/// </summary>
		public MiyagiTexture FrameTexture
		{
			get { return frameTexture; }
		}

		public bool HasMask { get { return maskTexture != null; } }
		public bool ForceMaterial { get { return forceMaterial; } set { forceMaterial = value; } }

		#endregion Properties

		#region Fields

		private MiyagiTexture frameTexture;
		private Material frameMaterial;
		private Pass framePass;
		private bool forceMaterial;

		public MiyagiTexture MaskTexture
		{
			get { return maskTexture; }
		}

		private MiyagiTexture maskTexture;

		public Vector4 Colour
		{
			get { return colour; }
			set { colour = value; }
		}

		/// <summary>
		/// Order matters: index 0 is the default frame texture and AnimatedMaterialController plays
		/// the entries as frames in list order.
		/// </summary>
		private List<MiyagiTexture> textures = new List<MiyagiTexture>();
		private List<IMaterialController> materialControllers = new List<IMaterialController>();
		/// <summary>
		/// Named shader constants, pushed to the pass's programs in UpdateProgramConstants; any
		/// entry in parametersM4x4 makes IsCompatible return false.
		/// </summary>
		private Dictionary<string, Vector4> parametersV4 = new Dictionary<string, Vector4>();
		private Dictionary<string, Matrix4> parametersM4x4 = new Dictionary<string, Matrix4>();
		private Dictionary<string, ParameterCurve> animations = new Dictionary<string, ParameterCurve>();
		/// <summary>
		/// Opaque white by default; w is the opacity used by SimpleMaterialController.
		/// </summary>
		private Vector4 colour = new Vector4(1f, 1f, 1f, 1f);

		#endregion Fields

		#region Material

		/// <summary>
		/// Environment.TickCount is milliseconds since system start and wraps to negative values
		/// after about 24.9 days; AnimatedMaterialController.PreRender handles that wrap.
		/// </summary>
		public int GetCurrentAnimationTime()
		{
			return Environment.TickCount;
		}

		/// <summary>
		/// Unloads the textures of this material, the mask included.
		/// </summary>
		public void Unload()
		{
			foreach (var texture in textures)
				texture.Unload();
			if (HasMask)
				maskTexture.Unload();
		}

		/// <summary>
		/// Loads the textures of this material, the mask included.
		/// </summary>
		public void Load()
		{
			foreach (var texture in textures)
				texture.Load();
			if (HasMask)
				maskTexture.Load();
		}

		/// <summary>
		/// Removes the current material from Ogre's MaterialManager by name and drops the reference
		/// before selecting again.
		/// </summary>
		public void RecreateMaterial()
		{
			if (frameMaterial != null)
			{
				MaterialManager.Singleton.Remove(frameMaterial.Name);
				frameMaterial = null;
			}
			SelectMatchingMaterial();
		}

		public void SetMaskTexture(MiyagiTexture texture)
		{
			// The same reference causes no re-selection.
			if (maskTexture == texture)
				return;
			maskTexture = texture;
			SelectMatchingMaterial();
		}

		/// <summary>
		/// ORs every controller's capability flag and adds Mask when a mask is set; with only the
		/// default controller and a mask this gives Simple | Mask.
		/// </summary>
		public MaterialCapabilities GetMaterialRequirements()
		{
			MaterialCapabilities requirements = default(MaterialCapabilities);
			foreach (var controller in materialControllers)
			{
				requirements |= controller.GetControllerType();
			}
			if (HasMask)
				requirements |= MaterialCapabilities.Mask;
			return requirements;
		}

		public void SetTextures(params MiyagiTexture[] textures)
		{
			// Replaces the list rather than editing it, then resets the frame texture to the new
			// first entry, or null when empty.
			this.textures = new List<MiyagiTexture>(textures);
			SetDefaultFrameTexture();
		}

		/// <summary>
		/// The controller is given this material first because its ApplyCurrent writes into it; the
		/// frame texture and material are re-selected after it is in the list.
		/// </summary>
		public IMaterialController AddMaterialController(IMaterialController controller)
		{
			controller.SetControlledMaterial(this);
			materialControllers.Add(controller);
			SetDefaultFrameTexture();
			return controller;
		}

		/// <summary>
		/// Returns the first match in the order controllers were added, or null when none is of
		/// type T.
		/// </summary>
		public T GetMaterialController<T>() where T : IMaterialController
		{
			foreach (var controller in materialControllers)
			{
				if (controller is T)
					return (T) controller;
			}
			return default(T);
		}

		public ParameterCurve FindCurve(string name)
		{
			ParameterCurve curve;
			animations.TryGetValue(name, out curve);
			return curve;
		}

		public ParameterCurve AttachCurve(ParameterCurve curve)
		{
			// Curves are keyed by Name, so attaching one with an existing name replaces the old
			// curve.
			animations[curve.Name] = curve;
			return curve;
		}

		public bool RemoveCurve(string name)
		{
			return animations.Remove(name);
		}

		private void SetDefaultFrameTexture()
		{
			if (textures.Count > 0)
				SetFrameTexture(textures[0]);
			else
				SetFrameTexture(null);
		}

		private void SetFrameTexture(MiyagiTexture texture)
		{
			// Material and pass are cleared before selection, so if the loader finds no material
			// both stay null rather than keeping the old pass.
			frameMaterial = null;
			framePass = null;
			frameTexture = texture;
			SelectMatchingMaterial();
		}

		/// <summary>
		/// With ForceMaterial set the current frameMaterial is kept and only its textures are set
		/// by the loader; otherwise the loader chooses the material for this one.
		/// </summary>
		private void SelectMatchingMaterial()
		{
			if (forceMaterial)
				GuiManager.Singleton.MaterialLoader.InitMaterialTextures(frameMaterial, this);
			else
				frameMaterial = GuiManager.Singleton.MaterialLoader.GetOgreMaterialFor(this);

			if (frameMaterial != null)
				framePass = GuiManager.Singleton.MaterialLoader.ExtractRenderPass(frameMaterial);
		}

		#endregion Material

		#region Materials

		public class SimpleMaterialController : IMaterialController
		{
			#region Enums

			/// <summary>
			/// Set once Color is assigned; from then on Opacity writes are ignored and alpha
			/// changes only through Color.
			/// </summary>
			private const byte FLAG_USE_COLOR = 128;
			private const string ANIMATION_OPACITY = "opacity";

			#endregion        Enums

			#region Fields

			private byte flags;
			private MiyagiMaterial material;
			private SceneBlendType sceneBlend;

			#endregion Fields

			#region Properties

			public float Opacity
			{
				get { return material.Colour.w; }
				set
				{
					if ((flags & FLAG_USE_COLOR) > 0)
						return;
					// Opacity is the colour's alpha.
					Vector4 colour = material.colour;
					colour.w = value;
					material.colour = colour;
				}
			}

			public ColourValue Color
			{
				get
				{
					Vector4 colour = material.colour;
					return new ColourValue(colour.x, colour.y, colour.z, colour.w);
				}
				set
				{
					flags |= FLAG_USE_COLOR;
					material.colour = new Vector4(value.r, value.g, value.b, value.a);
				}
			}

			public SceneBlendType SceneBlend
			{
				get { return sceneBlend; }
				set
				{
					if (sceneBlend == value)
						return;

					sceneBlend = value;
					material.SelectMatchingMaterial();
				}
			}

			#endregion

			/// <summary>
			/// Animates only component 3 of the colour, its w or alpha; an existing opacity curve
			/// on another Curve is replaced, while one on the same Curve keeps its state and only
			/// gets new options.
			/// </summary>
			public void SetOpacityAnimation(Curve curve, float length, float pause, float strength)
			{
				int[] alphaComponent = {3};

				ParameterCurve opacityCurve = material.FindCurve(ANIMATION_OPACITY);
				if ((opacityCurve != null) && (opacityCurve.Curve.Name != curve.Name))
				{
					material.RemoveCurve(ANIMATION_OPACITY);
					opacityCurve = null;
				}
				if (opacityCurve == null)
				{
					opacityCurve = material.AttachCurve(new ColourCurve(ANIMATION_OPACITY, material, alphaComponent, curve, length, pause, strength));
				}
				else
				{
					opacityCurve.UpdateOptions(length, pause, strength);
				}
			}

			#region IMaterialController Members

			/// <summary>
			/// ApplyCurrent writes the current colour or opacity back through the setters, so it
			/// leaves the value unchanged.
			/// </summary>
			public void SetControlledMaterial(MiyagiMaterial material)
			{
				this.material = material;
				ApplyCurrent();
			}

			public MaterialCapabilities GetControllerType()
			{
				return MaterialCapabilities.Simple;
			}

			private void ApplyCurrent()
			{
				if ((flags & FLAG_USE_COLOR) > 0)
					Color = Color;
				else
					Opacity = Opacity;
			}

			public IMaterialController Clone(MiyagiMaterial material)
			{
				// The new controller is attached before its flags and values are set, so its
				// writes land in the target material's colour.
				SimpleMaterialController smc = new SimpleMaterialController();
				smc.SetControlledMaterial(material);
				smc.flags = flags;
				// Copy never copies the colour field itself, so this is how a copied material gets
				// its colour; without the colour flag only alpha is carried over and RGB stay at
				// the target's values.
				if ((flags & FLAG_USE_COLOR) > 0)
					smc.Color = Color;
				else
					smc.Opacity = Opacity;
				// The setter re-selects the material only when the value differs from the new
				// controller's default.
				smc.SceneBlend = SceneBlend;
				return smc;
			}

			public void PreRender(int millisecondsAbsolute)
			{
			}

			#endregion
		}

		/// <summary>
		/// Stores a 4x4 colour matrix as the material's uColourTransform parameter, which
		/// SetRenderStates uploads to any program constant of that name.
		/// </summary>
		public class ColouredMaterialController : IMaterialController
		{
			public const string PARAM_COLOURTRANSFORM = "uColourTransform";

			private MiyagiMaterial material;

			public Matrix4 ColourTransform
			{
				get { return material.GetParameter(PARAM_COLOURTRANSFORM, Matrix4.IDENTITY); }
				set { material.SetParameter(PARAM_COLOURTRANSFORM, value); }
			}

			#region IMaterialController Members

			public void SetControlledMaterial(MiyagiMaterial material)
			{
				this.material = material;
				ApplyCurrent();
			}

			public MaterialCapabilities GetControllerType()
			{
				return MaterialCapabilities.Coloured;
			}


			private void ApplyCurrent()
			{
				// If no transform exists yet, this stores Matrix4.IDENTITY, so attaching this
				// controller always adds a matrix parameter and makes the material incompatible in
				// IsCompatible.
				ColourTransform = ColourTransform;
			}

			public IMaterialController Clone(MiyagiMaterial material)
			{
				ColouredMaterialController mc = new ColouredMaterialController();
				mc.SetControlledMaterial(material);
				mc.ColourTransform = ColourTransform;
				return mc;
			}

			public void SetSepia()
			{
				ColourTransform = new Matrix4(
					0.360f, 0.708f, 0.132f, 0,
					0.300f, 0.590f, 0.110f, 0,
					0.240f, 0.471f, 0.088f, 0,
					0, 0, 0, 0);
			}

			public void SetGreyScale()
			{
				// All three rows use the same weights, so the resulting red, green and blue are
				// equal.
				ColourTransform = new Matrix4(
					0.299f, 0.587f, 0.114f, 0,
					0.299f, 0.587f, 0.114f, 0,
					0.299f, 0.587f, 0.114f, 0,
					0, 0, 0, 0
					);
			}

			public void PreRender(int millisecondsAbsolute)
			{
			}

			#endregion
		}

		/// <summary>
		/// Plays the material's textures as flipbook frames at Fps, setting one as the frame
		/// texture on each PreRender.
		/// </summary>
		public class AnimatedMaterialController : IMaterialController
		{
			#region Enums

			public enum RepeatTypes
			{
				Finished = 0,
				Looped = 1,
				Persistent = 2
			}

			#endregion Enums

			#region Fields

			private const float DEFAULT_FPS = 25f;

			private MiyagiMaterial material;

			private float fps = DEFAULT_FPS;
			/// <summary>
			/// Reciprocal cached for the length math; the Fps setter keeps it in step with fps.
			/// </summary>
			private float oneoverFps = 1f/DEFAULT_FPS;
			private int? startTimeMilliseconds = null;

			public RepeatTypes RepeatType = RepeatTypes.Looped;

			#endregion        Fields

			#region Properties

			public float Fps
			{
				get { return fps; }
				set
				{
					if (fps == value)
						return;
					fps = value;
					oneoverFps = 1/fps;
				}
			}

			public bool IsFinished { get; set; }

			public float FullLength
			{
				// Length in seconds: 10 textures at 25 fps give 10 * 0.04 = 0.4.
				get { return material.textures.Count*oneoverFps; }
			}

			#endregion
			#region Methods

			#region IMaterialController Members

			public void SetControlledMaterial(MiyagiMaterial material)
			{
				this.material = material;
				ApplyCurrent();
			}

			public MaterialCapabilities GetControllerType()
			{
				return MaterialCapabilities.Animated;
			}


			private void ApplyCurrent()
			{
			}

			public IMaterialController Clone(MiyagiMaterial material)
			{
				AnimatedMaterialController amc = new AnimatedMaterialController();
				amc.SetControlledMaterial(material);
				amc.RepeatType = RepeatType;
				amc.IsFinished = IsFinished;
				amc.Fps = Fps;
				return amc;
			}

			#endregion

			#region IMaterialController Members

			public void PreRender(int millisecondsAbsolute)
			{
				// The first call fixes the start time; Restart clears it so the next call starts
				// timing again.
				if (!startTimeMilliseconds.HasValue)
					startTimeMilliseconds = millisecondsAbsolute;

				// Once finished, Finished mode shows the "transparent" texture from the
				// TextureSource and Persistent keeps the last frame.
				if (IsFinished)
				{
					//default transparent thing, workaround so you really do need one less picture
					if (RepeatType == RepeatTypes.Finished)
						material.SetFrameTexture(GuiManager.Singleton.TextureSource.GetTexture("transparent"));
					else
						material.SetFrameTexture(material.textures[material.textures.Count - 1]);
					return;
				}

				float textureCount = material.textures.Count;
				float length = textureCount*oneoverFps; //v = 1/t

				int diff = millisecondsAbsolute - startTimeMilliseconds.Value;

				// Handles TickCount wrapping past int.MaxValue: start 2147483000 and now
				// -2147483000 give -2147483000 + 4294967296 - 2147483000 = 1296 ms.
				if (millisecondsAbsolute < startTimeMilliseconds.Value)
					diff = (int) (millisecondsAbsolute + uint.MaxValue + 1L - startTimeMilliseconds.Value);

				// Elapsed seconds modulo the length, scaled to a frame: 10 textures at 25 fps (0.4
				// s) and diff 500 ms give 0.1 / 0.4 * 10 = 2.5, so frame 2.
				int textureIndex = (int) ((diff*0.001f%length)/length*textureCount);

				// Finished is raised on a call where elapsed time exceeds the full length; Looped
				// keeps playing, while other repeat types are marked finished and switch on the
				// next call.
				if (diff > length*1000)
				{
					if (Finished != null)
						Finished();
					if (RepeatType != RepeatTypes.Looped)
						IsFinished = true;
				}

				material.SetFrameTexture(material.textures[textureIndex]);
			}

			public event Action Finished;

			#endregion

			/// <summary>
			/// Resets timing and finished state; the next PreRender plays from frame 0.
			/// </summary>
			public void Restart()
			{
				startTimeMilliseconds = null;
				IsFinished = false;
			}

			/// <summary>
			/// Same length as FullLength in whole milliseconds: 0.4 s gives 400.
			/// </summary>
			public int GetLength()
			{
				float textureCount = material.textures.Count;
				float length = textureCount*oneoverFps; //v = 1/t

				return (int) (length*1000);
			}

			#endregion Methods
		}

		#endregion Materials

		#region IMaterial Members

		/// <summary>
		/// Shares texture and mask references with this material but gives the copy its own
		/// parameter dictionaries; keys from additionalParameterSource only fill names the copy
		/// lacks.
		/// </summary>
		public MiyagiMaterial Copy(MiyagiMaterial additionalParameterSource)
		{
			MiyagiMaterial copy = new MiyagiMaterial();
			copy.textures.AddRange(textures);
			copy.maskTexture = maskTexture;
			copy.parametersV4 = new Dictionary<string, Vector4>(parametersV4);
			copy.parametersM4x4 = new Dictionary<string, Matrix4>(parametersM4x4);
			if (additionalParameterSource != null)
			{
				foreach (var prop in additionalParameterSource.parametersV4)
				{
					if (!copy.parametersV4.ContainsKey(prop.Key))
						copy.parametersV4.Add(prop.Key, prop.Value);
				}
				foreach (var prop in additionalParameterSource.parametersM4x4)
				{
					if (!copy.parametersM4x4.ContainsKey(prop.Key))
						copy.parametersM4x4.Add(prop.Key, prop.Value);
				}
			}

			// Each cloned controller attaches to the copy, which resets its frame texture to the
			// first texture and selects a material, so parameters are copied before this loop.
			foreach (var mc in materialControllers)
			{
				copy.AddMaterialController(mc.Clone(copy));
			}

			foreach(var anim in animations.Values)
			{
				copy.AttachCurve(anim.Clone(copy));
			}
			copy.forceMaterial = forceMaterial;
			// A forced material is reused as is, and only its textures are initialised for the
			// copy.
			if (forceMaterial)
			{
				copy.frameMaterial = frameMaterial;
				copy.SelectMatchingMaterial();
			}

			return copy;
		}

		private void Init()
		{
			AddMaterialController(new SimpleMaterialController());
		}

		/// <summary>
		/// Compatible only when both use the same Ogre material instance, neither has matrix
		/// parameters, and both hold the same vector parameter names with equal values; two
		/// materials with no parameters and the same material are compatible.
		/// </summary>
		public bool IsCompatible(MiyagiMaterial other)
		{
			if (frameMaterial != other.frameMaterial)
				return false;

			if ((parametersM4x4.Count > 0) || (other.parametersM4x4.Count > 0))
				return false;

			if (parametersV4.Count != other.parametersV4.Count)
				return false;

			foreach (var pair in parametersV4)
			{
				Vector4 value;
				if (!other.parametersV4.TryGetValue(pair.Key, out value))
					return false;

				if (value != pair.Value)
					return false;
			}
			return true;
		}

		public Vector4 GetParameter(string name, Vector4 defaultValue)
		{
			Vector4 value;
			if (parametersV4.TryGetValue(name, out value))
				return value;
			return defaultValue;
		}

		public Matrix4 GetParameter(string name, Matrix4 defaultValue)
		{
			Matrix4 matrix;
			if (parametersM4x4.TryGetValue(name, out matrix))
				return matrix;
			return defaultValue;
		}

		public void SetParameter(string name, Vector4 value)
		{
			parametersV4[name] = value;
		}

		public void SetParameter(string name, Matrix4 value)
		{
			parametersM4x4[name] = value;
		}

		public MiyagiTexture GetFirstTexture()
		{
			return frameTexture;
		}


		/// <summary>
		/// Pixel size of the used texture region: a 256x128 texture with a source area of 0.5x0.25
		/// gives 128x32, rounded to the nearest integer.
		/// </summary>
		public void GetDecalTextureDimensions(out int width, out int height)
		{
			if (frameTexture == null)
				throw new InvalidOperationException("Material " + frameMaterial.Name +
				                                    "'s 1st technique's 1st pass does not have any texture units");

			var size = frameTexture.SourceTexture.Size;
			var factor = new Vector2(size.X*frameTexture.SourceArea.Size.x, size.Y*frameTexture.SourceArea.Size.y);
			width = (int) Math.Round(factor.x);
			height = (int) Math.Round(factor.y);
		}

		#endregion IMaterial Members

		#region Program Stuff

		/// <summary>
		/// Each named parameter is looked up in the program's constant definitions and set by its
		/// logical index; names the program does not declare are skipped.
		/// </summary>
		private void UpdateProgramConstants(GpuProgramParametersSharedPtr parameters)
		{
			foreach (var prop in parametersV4)
			{
				var dp = ((GpuProgramParameters) parameters)._findNamedConstantDefinition(prop.Key);
				if (dp.IsNull)
					continue;

				((GpuProgramParameters) parameters).SetConstant(dp.logicalIndex, prop.Value);
			}

			foreach (var prop in parametersM4x4)
			{
				var dp = ((GpuProgramParameters) parameters)._findNamedConstantDefinition(prop.Key);
				if (dp.IsNull)
					continue;

				((GpuProgramParameters) parameters).SetConstant(dp.logicalIndex, prop.Value);
			}
		}

		public void PreRender()
		{
			// One time value is shared so all controllers and curves advance consistently within a
			// frame.
			int curTime = GetCurrentAnimationTime();

			foreach (var controller in materialControllers)
			{
				controller.PreRender(curTime);
			}

			foreach (var curve in animations.Values)
			{
				curve.PreRender(curTime);
			}

			// Loads the frame material so its pass is ready before SetRenderStates reads it.
			frameMaterial.Load();
		}

		public void SetRenderStates(SpriteRenderer renderer, RenderSystem rs)
		{
			const ushort mask = 0x00001 | 0x00002;

			if (!framePass.HasVertexProgram)
			{
				// The renderer remembers the last bound programs, so consecutive sprites using the
				// same program skip rebinding and a program is unbound only when one was bound.
				if (renderer.lastVertexProgram != null)
				{
					rs.UnbindGpuProgram(GpuProgramType.GPT_VERTEX_PROGRAM);
					renderer.lastVertexProgram = null;
				}
			}
			else
			{
				GpuProgram vp;
				using (var prog = framePass.GetVertexProgram())
				{
					vp = prog.Target;
				}

				if (renderer.lastVertexProgram != vp)
				{
					rs.BindGpuProgram(vp._getBindingDelegate());
					renderer.lastVertexProgram = vp;
				}

				// Parameters are updated and rebound only when this material holds named
				// parameters.
				if ((parametersV4.Count > 0) || (parametersM4x4.Count > 0))
					using (var parameters = framePass.GetVertexProgramParameters())
					{
						UpdateProgramConstants(parameters);
						rs.BindGpuProgramParameters(GpuProgramType.GPT_VERTEX_PROGRAM, parameters, mask);
					}
			}

			if (!framePass.HasFragmentProgram)
			{
				if (renderer.lastFragmentProgram != null)
				{
					rs.UnbindGpuProgram(GpuProgramType.GPT_FRAGMENT_PROGRAM);

					renderer.lastFragmentProgram = null;
				}
			}
			else
			{
				GpuProgram fp;
				using (var prog = framePass.GetFragmentProgram())
				{
					fp = prog.Target;
				}

				if (renderer.lastFragmentProgram != fp)
				{
					rs.BindGpuProgram(fp._getBindingDelegate());
					renderer.lastFragmentProgram = fp;
				}

				if ((parametersV4.Count > 0) || (parametersM4x4.Count > 0))
					using (var parameters = framePass.GetFragmentProgramParameters())
					{
						UpdateProgramConstants(parameters);
						rs.BindGpuProgramParameters(GpuProgramType.GPT_FRAGMENT_PROGRAM, parameters, mask);
					}
			}

			// Texture units are set from 0 in the pass's order, and every later unit is disabled
			// so units left from an earlier draw are not used.
			uint unit = 0;
			using (var texUnitIt = framePass.GetTextureUnitStateIterator())
			{
				while (texUnitIt.MoveNext())
				{
					rs._setTextureUnitSettings(unit++, texUnitIt.Current);
				}
			}

			rs._disableTextureUnitsFrom(unit);

			//object cannot override scene blending unless option is set on pass
			if (!framePass.HasSeparateSceneBlending && !framePass.HasSeparateSceneBlendingOperations)
				rs._setSceneBlending(framePass.SourceBlendFactor, framePass.DestBlendFactor, framePass.SceneBlendingOperation);

			rs._setAlphaRejectSettings(
				framePass.AlphaRejectFunction, framePass.AlphaRejectValue, framePass.IsAlphaToCoverageEnabled);

			// A single pass flag turns writing of all four colour channels on or off together.
			bool enabled = framePass.ColourWriteEnabled;
			rs._setColourBufferWriteEnabled(enabled, enabled, enabled, enabled);

			rs.SetShadingType(framePass.ShadingMode);
			rs._setPolygonMode(framePass.PolygonMode);
		}

		#endregion
	}
}
