/*
 * Adds seven custom character skins to existing game bodies at startup, using models, materials
 * and icons from an asset bundle embedded in the plugin assembly. Start loads that bundle, puts
 * the game's standard shader on the bundle materials, hooks the language loader so each skin's
 * display name token resolves, and defers skin building until the body catalog is available.
 * BodyCatalogInit briefly replaces SkinDef.Awake with a no-op, then runs one Add method per skin.
 * Each Add method finds a body prefab's model and skin controller, fills a new SkinDef, appends it
 * and writes the grown array back to BodyCatalog.skins. Field assignments go through
 * TryCatchThrow, so a failure is logged with the field it hit and that skin is not added.
 */
using BepInEx;
using BepInEx.Logging;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using MonoMod.RuntimeDetour.HookGen;

namespace SolriFen
{
	/// <summary>
	/// Registers the class with BepInEx under this GUID, display name and version; BepInEx attaches
	/// it as a component, and Unity then calls Start once.
	/// </summary>
	[BepInPlugin("com.BrivaZo.SolriFen", "BrivaZo Skin Pack", "1.1.0")]
	public class SolriFenPlugin : BaseUnityPlugin
	{
        /// <summary>
        /// Carries a short label naming the SkinDef field being set (the message) together with the
        /// real error (the inner exception), so the catch blocks in the Add methods can log which
        /// field failed.
        /// </summary>
        private class FieldException : Exception
        {
			public FieldException(String message, Exception innerException) : base(message, innerException) { }
		}

        /// <summary>
        /// Filled once in Start, before any other member reads it; the shader replacement and every
        /// icon, material and mesh lookup in the Add methods load from this bundle.
        /// </summary>
        private static AssetBundle assetBundle;
		internal static SolriFenPlugin Instance { get; private set; }
        /// <summary>
        /// Gives the static methods access to the plugin's BepInEx logger; the null-conditional
        /// makes it null until Start assigns Instance.
        /// </summary>
        internal static ManualLogSource InstanceLogger => Instance?.Logger;

		/// <summary>
		/// Order matters here: Instance is set first so the logger is reachable, and the bundle is
		/// loaded before ReplaceShaders reads materials from it and before BodyCatalogInit can run.
		/// </summary>
		private void Start()
		{
            Instance = this;

			// The manifest resource name has to match the embedded file's name in the assembly
			// exactly, or no stream is found.
			using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("SolriFen.brivazosolrifen"))
			{
				assetBundle = AssetBundle.LoadFromStream(stream);
			}

            // Skin building needs the catalog's prefabs and its skins table, so it waits until
            // BodyCatalog reports itself available instead of running now.
            BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);

            // Hooks Language.LoadStrings through MonoMod so LanguageLoadStrings wraps the game's
            // method; GetMethod with only a name searches public methods and expects a single
            // match.
            HookEndpointManager.Add(typeof(Language).GetMethod("LoadStrings"), new Action<Action<Language>, Language>(LanguageLoadStrings));

			ReplaceShaders();
		}

        /// <summary>
        /// Collects each bundle material after its shader is swapped, so a static reference to
        /// every one of them is kept.
        /// </summary>
        private static readonly List<Material> materialsWithRoRShader = new List<Material>();

        /// <summary>
        /// Puts the game's HGStandard shader, loaded through Addressables, on eight bundle
        /// materials; the Add methods later load these same material paths for their renderer
        /// infos.
        /// </summary>
        private static void ReplaceShaders()
        {
			LoadMaterialsWithReplacedShader("RoR2/Base/Shaders/HGStandard.shader",
                @"Assets/Resources 1/YugoMat.mat",
				@"Assets/Resources 1/Yugo2Mat.mat",
				@"Assets/Resources 1/StellaMat.mat",
				@"Assets/Resources 1/RufusMat 2.mat",
				@"Assets/Resources 1/OracleMat.mat",
				@"Assets/Resources 1/VincentMat.mat",
				@"Assets/Resources 1/VincentGhostMat.mat",
				@"Assets/Resources 1/MerMat.mat");
		}

        /// <summary>
        /// WaitForCompletion blocks until the shader has loaded, so one shader object is shared by
        /// every path in the list. With the eight paths above, eight materials end up in
        /// materialsWithRoRShader. A path missing from the bundle makes LoadAsset return null, the
        /// shader assignment then throws and ends the loop, and nothing in this method catches it.
        /// </summary>
        private static void LoadMaterialsWithReplacedShader(String shaderPath, params String[] materialPaths)
        {
			Shader shader = Addressables.LoadAssetAsync<Shader>(shaderPath).WaitForCompletion();

            foreach (String materialPath in materialPaths)
            {
				Material material = assetBundle.LoadAsset<Material>(materialPath);

				material.shader = shader;

                materialsWithRoRShader.Add(material);
			}
		}

		/// <summary>
		/// Replaces Language.LoadStrings: it runs the game's own loading, then adds one display
		/// string per skin name token. Each token is the same string later stored in a SkinDef's
		/// nameToken.
		/// </summary>
		private static void LanguageLoadStrings(Action<Language> orig, Language self)
        {
            // The original load runs first so the added tokens are written after the language's
            // own strings are in place.
            orig(self);

			// These values are set on whichever Language object is loading, so every language gets
			// the same names.
			self.SetStringByToken("BRIVAZO_SKIN_YUGOCOMMANDOSKIN_NAME", "Y045");
			self.SetStringByToken("BRIVAZO_SKIN_YUGOBANDIT_NAME", "Yugo");
			self.SetStringByToken("BRIVAZO_SKIN_STELLARAILGUNNER_NAME", "Stella");
			self.SetStringByToken("BRIVAZO_SKIN_RUFUSMERC_NAME", "Rufus");
			self.SetStringByToken("BRIVAZO_SKIN_ORACLEMAGE_NAME", "Oracle");
			self.SetStringByToken("BRIVAZO_SKIN_VINCENTFIEND_NAME", "Vincent (Maskless)");
			self.SetStringByToken("BRIVAZO_SKIN_MERMAGE_NAME", "Meredith");
		}

        /// <summary>
        /// Stands in for SkinDef.Awake while skins are built; it never calls orig, so the real
        /// Awake body does not run for SkinDefs created during that time.
        /// </summary>
        private static void Nothing(Action<SkinDef> orig, SkinDef self)
        {
        }

		/// <summary>
		/// Runs once the body catalog is available. It wraps skin creation in a temporary hook on
		/// SkinDef.Awake, because ScriptableObject.CreateInstance calls Awake immediately, before
		/// any of the skin's fields have been assigned below.
		/// </summary>
		private static void BodyCatalogInit()
		{
			// Awake is a non-public instance method, so these binding flags are needed for
			// reflection to find it.
			MethodInfo skinAwake = typeof(SkinDef).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic);

			// From here until the Remove call, every SkinDef.Awake call goes to Nothing instead.
			HookEndpointManager.Add(skinAwake, new Action<Action<SkinDef>, SkinDef>(Nothing));

			// Each Add method catches its own exceptions, so a failure in one still lets the later
			// ones run. The two MageBody skins are appended in this order: if MageBody starts with
			// 3 skins, the first lands at index 3 and the second at index 4.
			AddCommandoBodyYugoCommandoSkinSkin();
            AddBandit2BodyYugoBanditSkin();
            AddRailgunnerBodyStellaRailgunnerSkin();
            AddMercBodyRufusMercSkin();
            AddMageBodyOracleMageSkin();
            AddVoidSurvivorBodyVincentFiendSkin();
            AddMageBodyMerMageSkin();

			// Takes the no-op hook off again, so SkinDefs created later run their own Awake.
			HookEndpointManager.Remove(skinAwake, new Action<Action<SkinDef>, SkinDef>(Nothing));
		}

        /// <summary>
        /// Builds one skin and appends it. An early return with a warning, or any exception before
        /// Array.Resize, leaves the skin controller and the catalog untouched. The other six Add
        /// methods follow the same steps and differ only in the assets, indexes and activations
        /// they use.
        /// </summary>
        private static void AddCommandoBodyYugoCommandoSkinSkin()
        {
			String characterBodyName = "CommandoBody";
			String skinName = "YugoCommandoSkin";

			try
            {
				// Looks the body up by its prefab name in the now-available catalog.
				GameObject gameObject = BodyCatalog.FindBodyPrefab(characterBodyName);

                // Unity's bool conversion on objects treats both null and destroyed objects as
                // false.
                if (!gameObject)
                {
					InstanceLogger.LogWarning(@"Failed to add """ + skinName + @""" skin because """ + characterBodyName + @""" doesn't exist");

					return;
				}

				ModelLocator modelLocator = gameObject.GetComponent<ModelLocator>();

                if (!modelLocator)
                {
					InstanceLogger.LogWarning(@"Failed to add """ + skinName + @""" skin to """ + characterBodyName + @""" because it doesn't have ""ModelLocator"" component");

                    return;
				}

				GameObject model = modelLocator.modelTransform.gameObject;
				// The skins array on this controller is what gets extended at the end of the
				// method.
				ModelSkinController skinController = model ? model.GetComponent<ModelSkinController>() : null;

                if (!skinController)
                {
					InstanceLogger.LogWarning(@"Failed to add """ + skinName + @""" skin to """ + characterBodyName + @""" because it doesn't have ""ModelSkinController"" component");

					return;
				}

				// Passing true includes inactive children, so the fixed indexes used below count
				// hidden renderers too, in hierarchy order; they depend on the prefab's layout.
				Renderer[] renderers = model.GetComponentsInChildren<Renderer>(true);
				// CreateInstance triggers Awake at once, and that call is currently routed to the
				// no-op hook.
				SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();

                // The label passed to TryCatchThrow is what appears after "Field causing issue" in
                // the log if loading or assigning this value throws.
                TryCatchThrow("Icon", () => skin.icon = assetBundle.LoadAsset<Sprite>(@"Assets\SkinMods\SolriFen\Icons\YugoCommandoSkinIcon.png"));

				skin.name = skinName;
				skin.nameToken = "BRIVAZO_SKIN_YUGOCOMMANDOSKIN_NAME";
				skin.rootObject = model;

				// Uses the controller's first existing skin as the base. If the skins array is
				// empty this throws, and the error is reported as "Base Skins".
				TryCatchThrow("Base Skins", () => skin.baseSkins = new SkinDef[] { skinController.skins[0] });
				TryCatchThrow("Unlockable Name", () => skin.unlockableDef = null);
				// When this skin is applied, the object holding renderer index 3 is switched off.
				TryCatchThrow("Game Object Activations", () => skin.gameObjectActivations = new SkinDef.GameObjectActivation[] { new SkinDef.GameObjectActivation { gameObject = renderers[3].gameObject, shouldActivate = false } });

				// Selects the renderer by name instead of by index; First throws if no renderer
				// has that name, and the error is reported as "Renderer Infos".
				TryCatchThrow("Renderer Infos", () => skin.rendererInfos = new CharacterModel.RendererInfo[] { new CharacterModel.RendererInfo
				{
					defaultMaterial = assetBundle.LoadAsset<Material>(@"Assets/Resources 1/YugoMat.mat"),
					defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
					ignoreOverlays = false,
					renderer = renderers.First(r => r.name == "CommandoMesh")
				} });

				// The mesh swap targets the same named renderer that received the new material
				// above.
				TryCatchThrow("Mesh Replacements", () => skin.meshReplacements = new SkinDef.MeshReplacement[] { new SkinDef.MeshReplacement
				{
					mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\SolriFen\Meshes\YugoMesh.mesh"),
					renderer = renderers.First(r => r.name == "CommandoMesh")
				} });

				// Empty arrays are assigned rather than leaving these fields unset.
				TryCatchThrow("Minion Skin Replacements", () => skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>());
				TryCatchThrow("Projectile Ghost Replacements", () => skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>());

				// Array.Resize allocates a new, longer array, copies the old entries into it and
				// stores it back in the field; with 3 existing skins the new length is 4.
				Array.Resize(ref skinController.skins, skinController.skins.Length + 1);

				// The new skin takes the last slot; in the 3-skin example that is index 3.
				skinController.skins[skinController.skins.Length - 1] = skin;
				// The catalog still points at the old, shorter array after the resize, so it is
				// given the new one. FindBodyIndex is converted to Int32 to index the table.
				BodyCatalog.skins[(Int32)BodyCatalog.FindBodyIndex(gameObject)] = skinController.skins;
			}
			catch (FieldException fieldException)
            {
				InstanceLogger.LogWarning(@"Failed to add """ + skinName + @""" skin to """ + characterBodyName + @"""");
				InstanceLogger.LogWarning(@"Field causing issue: " + fieldException.Message);
				InstanceLogger.LogError(fieldException.InnerException);
			}
			catch (Exception exception)
            {
				InstanceLogger.LogWarning(@"Failed to add """ + skinName + @""" skin to """ + characterBodyName + @"""");
				InstanceLogger.LogError(exception);
			}
		}

		/// <summary>
		/// Follows the same steps as the Commando skin, but chooses its renderer by index 2 instead
		/// of by name and switches off four objects when applied.
		/// </summary>
		private static void AddBandit2BodyYugoBanditSkin()
		{
			String characterBodyName = "Bandit2Body";
			String skinName = "YugoBandit";

			try
			{
				GameObject gameObject = BodyCatalog.FindBodyPrefab(characterBodyName);

				if (!gameObject)
				{
					InstanceLogger.LogWarning(@"Failed to add """ + skinName + @""" skin because """ + characterBodyName + @""" doesn't exist");

					return;
				}

				ModelLocator modelLocator = gameObject.GetComponent<ModelLocator>();

				if (!modelLocator)
				{
					InstanceLogger.LogWarning(@"Failed to add """ + skinName + @""" skin to """ + characterBodyName + @""" because it doesn't have ""ModelLocator"" component");

					return;
				}

				GameObject model = modelLocator.modelTransform.gameObject;
				ModelSkinController skinController = model ? model.GetComponent<ModelSkinController>() : null;

				if (!skinController)
				{
					InstanceLogger.LogWarning(@"Failed to add """ + skinName + @""" skin to """ + characterBodyName + @""" because it doesn't have ""ModelSkinController"" component");

					return;
				}

				Renderer[] renderers = model.GetComponentsInChildren<Renderer>(true);
				SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();

				TryCatchThrow("Icon", () => skin.icon = assetBundle.LoadAsset<Sprite>(@"Assets\SkinMods\SolriFen\Icons\YugoBanditIcon.png"));

				skin.name = skinName;
				skin.nameToken = "BRIVAZO_SKIN_YUGOBANDIT_NAME";
				skin.rootObject = model;

				TryCatchThrow("Base Skins", () => skin.baseSkins = new SkinDef[] { skinController.skins[0] });
				TryCatchThrow("Unlockable Name", () => skin.unlockableDef = null);
				// An index beyond the renderer count throws inside the lambda and is reported as
				// "Game Object Activations"; the skin is then not added.
				TryCatchThrow("Game Object Activations", () => skin.gameObjectActivations = new SkinDef.GameObjectActivation[]
                {
                    new SkinDef.GameObjectActivation { gameObject = renderers[0].gameObject, shouldActivate = false },
					new SkinDef.GameObjectActivation { gameObject = renderers[1].gameObject, shouldActivate = false },
					new SkinDef.GameObjectActivation { gameObject = renderers[3].gameObject, shouldActivate = false },
					new SkinDef.GameObjectActivation { gameObject = renderers[6].gameObject, shouldActivate = false }
				});

				// The same renderer index 2 receives both the new material and the replacement
				// mesh, so the two stay paired.
				TryCatchThrow("Renderer Infos", () => skin.rendererInfos = new CharacterModel.RendererInfo[] { new CharacterModel.RendererInfo
				{
					defaultMaterial = assetBundle.LoadAsset<Material>(@"Assets/Resources 1/Yugo2Mat.mat"),
					defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
					ignoreOverlays = false,
					renderer = renderers[2]
				} });

				TryCatchThrow("Mesh Replacements", () => skin.meshReplacements = new SkinDef.MeshReplacement[] { new SkinDef.MeshReplacement
				{
					mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\SolriFen\Meshes\YugoBandit.mesh"),
					renderer = renderers[2]
				} });

				TryCatchThrow("Minion Skin Replacements", () => skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>());
				TryCatchThrow("Projectile Ghost Replacements", () => skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>());

				Array.Resize(ref skinController.skins, skinController.skins.Length + 1);

				skinController.skins[skinController.skins.Length - 1] = skin;
				BodyCatalog.skins[(Int32)BodyCatalog.FindBodyIndex(gameObject)] = skinController.skins;
			}
			catch (FieldException fieldException)
			{
				InstanceLogger.LogWarning(@"Failed to add """ + skinName + @""" skin to """ + characterBodyName + @"""");
				InstanceLogger.LogWarning(@"Field causing issue: " + fieldException.Message);
				InstanceLogger.LogError(fieldException.InnerException);
			}
			catch (Exception exception)
			{
				InstanceLogger.LogWarning(@"Failed to add """ + skinName + @""" skin to """ + characterBodyName + @"""");
				InstanceLogger.LogError(exception);
			}
		}

		/// <summary>
		/// Same steps as the Bandit2Body skin, with one activation (index 3 off) and renderer index
		/// 2 receiving the material and the mesh.
		/// </summary>
		private static void AddRailgunnerBodyStellaRailgunnerSkin()
		{
			String characterBodyName = "RailgunnerBody";
			String skinName = "StellaRailgunner";

			try
			{
				GameObject gameObject = BodyCatalog.FindBodyPrefab(characterBodyName);

				if (!gameObject)
				{
					InstanceLogger.LogWarning(@"Failed to add """ + skinName + @""" skin because """ + characterBodyName + @""" doesn't exist");

					return;
				}

				ModelLocator modelLocator = gameObject.GetComponent<ModelLocator>();

				if (!modelLocator)
				{
					InstanceLogger.LogWarning(@"Failed to add """ + skinName + @""" skin to """ + characterBodyName + @""" because it doesn't have ""ModelLocator"" component");

					return;
				}

				GameObject model = modelLocator.modelTransform.gameObject;
				ModelSkinController skinController = model ? model.GetComponent<ModelSkinController>() : null;

				if (!skinController)
				{
					InstanceLogger.LogWarning(@"Failed to add """ + skinName + @""" skin to """ + characterBodyName + @""" because it doesn't have ""ModelSkinController"" component");

					return;
				}

				Renderer[] renderers = model.GetComponentsInChildren<Renderer>(true);
				SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();

				TryCatchThrow("Icon", () => skin.icon = assetBundle.LoadAsset<Sprite>(@"Assets\SkinMods\SolriFen\Icons\StellaRailgunnerIcon.png"));

				skin.name = skinName;
				skin.nameToken = "BRIVAZO_SKIN_STELLARAILGUNNER_NAME";
				skin.rootObject = model;

				TryCatchThrow("Base Skins", () => skin.baseSkins = new SkinDef[] { skinController.skins[0] });
				TryCatchThrow("Unlockable Name", () => skin.unlockableDef = null);
				TryCatchThrow("Game Object Activations", () => skin.gameObjectActivations = new SkinDef.GameObjectActivation[] { new SkinDef.GameObjectActivation { gameObject = renderers[3].gameObject, shouldActivate = false } });

				TryCatchThrow("Renderer Infos", () => skin.rendererInfos = new CharacterModel.RendererInfo[] { new CharacterModel.RendererInfo
				{
					defaultMaterial = assetBundle.LoadAsset<Material>(@"Assets/Resources 1/StellaMat.mat"),
					defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
					ignoreOverlays = false,
					renderer = renderers[2]
				} });

				TryCatchThrow("Mesh Replacements", () => skin.meshReplacements = new SkinDef.MeshReplacement[] { new SkinDef.MeshReplacement
				{
					mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\SolriFen\Meshes\StellaMesh.mesh"),
					renderer = renderers[2]
				} });

				TryCatchThrow("Minion Skin Replacements", () => skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>());
				TryCatchThrow("Projectile Ghost Replacements", () => skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>());

				Array.Resize(ref skinController.skins, skinController.skins.Length + 1);

				skinController.skins[skinController.skins.Length - 1] = skin;
				BodyCatalog.skins[(Int32)BodyCatalog.FindBodyIndex(gameObject)] = skinController.skins;
			}
			catch (FieldException fieldException)
			{
				InstanceLogger.LogWarning(@"Failed to add """ + skinName + @""" skin to """ + characterBodyName + @"""");
				InstanceLogger.LogWarning(@"Field causing issue: " + fieldException.Message);
				InstanceLogger.LogError(fieldException.InnerException);
			}
			catch (Exception exception)
			{
				InstanceLogger.LogWarning(@"Failed to add """ + skinName + @""" skin to """ + characterBodyName + @"""");
				InstanceLogger.LogError(exception);
			}
		}

		/// <summary>
		/// Differs from the other skins in having no object activations and in turning shadow
		/// casting off for the renderer it replaces.
		/// </summary>
		private static void AddMercBodyRufusMercSkin()
		{
			String characterBodyName = "MercBody";
			String skinName = "RufusMerc";

			try
			{
				GameObject gameObject = BodyCatalog.FindBodyPrefab(characterBodyName);

				if (!gameObject)
				{
					InstanceLogger.LogWarning(@"Failed to add """ + skinName + @""" skin because """ + characterBodyName + @""" doesn't exist");

					return;
				}

				ModelLocator modelLocator = gameObject.GetComponent<ModelLocator>();

				if (!modelLocator)
				{
					InstanceLogger.LogWarning(@"Failed to add """ + skinName + @""" skin to """ + characterBodyName + @""" because it doesn't have ""ModelLocator"" component");

					return;
				}

				GameObject model = modelLocator.modelTransform.gameObject;
				ModelSkinController skinController = model ? model.GetComponent<ModelSkinController>() : null;

				if (!skinController)
				{
					InstanceLogger.LogWarning(@"Failed to add """ + skinName + @""" skin to """ + characterBodyName + @""" because it doesn't have ""ModelSkinController"" component");

					return;
				}

				Renderer[] renderers = model.GetComponentsInChildren<Renderer>(true);
				SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();

				TryCatchThrow("Icon", () => skin.icon = assetBundle.LoadAsset<Sprite>(@"Assets\SkinMods\SolriFen\Icons\RufusMercIcon.png"));

				skin.name = skinName;
				skin.nameToken = "BRIVAZO_SKIN_RUFUSMERC_NAME";
				skin.rootObject = model;

				TryCatchThrow("Base Skins", () => skin.baseSkins = new SkinDef[] { skinController.skins[0] });
				TryCatchThrow("Unlockable Name", () => skin.unlockableDef = null);
				// An empty array means that applying this skin changes no object's active state.
				TryCatchThrow("Game Object Activations", () => skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>());

				TryCatchThrow("Renderer Infos", () => skin.rendererInfos = new CharacterModel.RendererInfo[] { new CharacterModel.RendererInfo
				{
					// Renderer index 3 gets this material with shadow casting Off, so the replaced
					// part casts no shadow.
					defaultMaterial = assetBundle.LoadAsset<Material>(@"Assets/Resources 1/RufusMat 2.mat"),
					defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off,
					ignoreOverlays = false,
					renderer = renderers[3]
				} });

				TryCatchThrow("Mesh Replacements", () => skin.meshReplacements = new SkinDef.MeshReplacement[] { new SkinDef.MeshReplacement
				{
					mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\SolriFen\Meshes\rufMesh1.mesh"),
					renderer = renderers[3]
				} });

				TryCatchThrow("Minion Skin Replacements", () => skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>());
				TryCatchThrow("Projectile Ghost Replacements", () => skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>());

				Array.Resize(ref skinController.skins, skinController.skins.Length + 1);

				skinController.skins[skinController.skins.Length - 1] = skin;
				BodyCatalog.skins[(Int32)BodyCatalog.FindBodyIndex(gameObject)] = skinController.skins;
			}
			catch (FieldException fieldException)
			{
				InstanceLogger.LogWarning(@"Failed to add """ + skinName + @""" skin to """ + characterBodyName + @"""");
				InstanceLogger.LogWarning(@"Field causing issue: " + fieldException.Message);
				InstanceLogger.LogError(fieldException.InnerException);
			}
			catch (Exception exception)
			{
				InstanceLogger.LogWarning(@"Failed to add """ + skinName + @""" skin to """ + characterBodyName + @"""");
				InstanceLogger.LogError(exception);
			}
		}

		/// <summary>
		/// First of two skins added to MageBody. Unlike most of the others, it switches some
		/// objects on when applied: indexes 0, 1 and 6 are activated and 7 is deactivated.
		/// </summary>
		private static void AddMageBodyOracleMageSkin()
		{
			String characterBodyName = "MageBody";
			String skinName = "OracleMage";

			try
			{
				GameObject gameObject = BodyCatalog.FindBodyPrefab(characterBodyName);

				if (!gameObject)
				{
					InstanceLogger.LogWarning(@"Failed to add """ + skinName + @""" skin because """ + characterBodyName + @""" doesn't exist");

					return;
				}

				ModelLocator modelLocator = gameObject.GetComponent<ModelLocator>();

				if (!modelLocator)
				{
					InstanceLogger.LogWarning(@"Failed to add """ + skinName + @""" skin to """ + characterBodyName + @""" because it doesn't have ""ModelLocator"" component");

					return;
				}

				GameObject model = modelLocator.modelTransform.gameObject;
				ModelSkinController skinController = model ? model.GetComponent<ModelSkinController>() : null;

				if (!skinController)
				{
					InstanceLogger.LogWarning(@"Failed to add """ + skinName + @""" skin to """ + characterBodyName + @""" because it doesn't have ""ModelSkinController"" component");

					return;
				}

				Renderer[] renderers = model.GetComponentsInChildren<Renderer>(true);
				SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();

				TryCatchThrow("Icon", () => skin.icon = assetBundle.LoadAsset<Sprite>(@"Assets\SkinMods\SolriFen\Icons\OracleMageIcon.png"));

				skin.name = skinName;
				skin.nameToken = "BRIVAZO_SKIN_ORACLEMAGE_NAME";
				skin.rootObject = model;

				TryCatchThrow("Base Skins", () => skin.baseSkins = new SkinDef[] { skinController.skins[0] });
				TryCatchThrow("Unlockable Name", () => skin.unlockableDef = null);
				TryCatchThrow("Game Object Activations", () => skin.gameObjectActivations = new SkinDef.GameObjectActivation[]
                {
					new SkinDef.GameObjectActivation { gameObject = renderers[0].gameObject, shouldActivate = true },
					new SkinDef.GameObjectActivation { gameObject = renderers[1].gameObject, shouldActivate = true },
					new SkinDef.GameObjectActivation { gameObject = renderers[6].gameObject, shouldActivate = true },
					new SkinDef.GameObjectActivation { gameObject = renderers[7].gameObject, shouldActivate = false }
				});

				// Index 6 is also among the objects activated above, so the replaced renderer's
				// object is switched on whenever this skin is applied.
				TryCatchThrow("Renderer Infos", () => skin.rendererInfos = new CharacterModel.RendererInfo[] { new CharacterModel.RendererInfo
				{
					defaultMaterial = assetBundle.LoadAsset<Material>(@"Assets/Resources 1/OracleMat.mat"),
					defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
					ignoreOverlays = false,
					renderer = renderers[6]
				} });

				TryCatchThrow("Mesh Replacements", () => skin.meshReplacements = new SkinDef.MeshReplacement[] { new SkinDef.MeshReplacement
				{
					mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\SolriFen\Meshes\oraMesh.mesh"),
					renderer = renderers[6]
				} });

				TryCatchThrow("Minion Skin Replacements", () => skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>());
				TryCatchThrow("Projectile Ghost Replacements", () => skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>());

				Array.Resize(ref skinController.skins, skinController.skins.Length + 1);

				skinController.skins[skinController.skins.Length - 1] = skin;
				BodyCatalog.skins[(Int32)BodyCatalog.FindBodyIndex(gameObject)] = skinController.skins;
			}
			catch (FieldException fieldException)
			{
				InstanceLogger.LogWarning(@"Failed to add """ + skinName + @""" skin to """ + characterBodyName + @"""");
				InstanceLogger.LogWarning(@"Field causing issue: " + fieldException.Message);
				InstanceLogger.LogError(fieldException.InnerException);
			}
			catch (Exception exception)
			{
				InstanceLogger.LogWarning(@"Failed to add """ + skinName + @""" skin to """ + characterBodyName + @"""");
				InstanceLogger.LogError(exception);
			}
		}

		/// <summary>
		/// Replaces two renderers, each with its own material and mesh, and switches off the
		/// objects at indexes 2 and 3.
		/// </summary>
		private static void AddVoidSurvivorBodyVincentFiendSkin()
		{
			String characterBodyName = "VoidSurvivorBody";
			String skinName = "VincentFiend";

			try
			{
				GameObject gameObject = BodyCatalog.FindBodyPrefab(characterBodyName);

				if (!gameObject)
				{
					InstanceLogger.LogWarning(@"Failed to add """ + skinName + @""" skin because """ + characterBodyName + @""" doesn't exist");

					return;
				}

				ModelLocator modelLocator = gameObject.GetComponent<ModelLocator>();

				if (!modelLocator)
				{
					InstanceLogger.LogWarning(@"Failed to add """ + skinName + @""" skin to """ + characterBodyName + @""" because it doesn't have ""ModelLocator"" component");

					return;
				}

				GameObject model = modelLocator.modelTransform.gameObject;
				ModelSkinController skinController = model ? model.GetComponent<ModelSkinController>() : null;

				if (!skinController)
				{
					InstanceLogger.LogWarning(@"Failed to add """ + skinName + @""" skin to """ + characterBodyName + @""" because it doesn't have ""ModelSkinController"" component");

					return;
				}

				Renderer[] renderers = model.GetComponentsInChildren<Renderer>(true);
				SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();

				TryCatchThrow("Icon", () => skin.icon = assetBundle.LoadAsset<Sprite>(@"Assets\SkinMods\SolriFen\Icons\VincentFiendIcon.png"));

				skin.name = skinName;
				skin.nameToken = "BRIVAZO_SKIN_VINCENTFIEND_NAME";
				skin.rootObject = model;

				TryCatchThrow("Base Skins", () => skin.baseSkins = new SkinDef[] { skinController.skins[0] });
				TryCatchThrow("Unlockable Name", () => skin.unlockableDef = null);
				TryCatchThrow("Game Object Activations", () => skin.gameObjectActivations = new SkinDef.GameObjectActivation[]
                {
					new SkinDef.GameObjectActivation { gameObject = renderers[2].gameObject, shouldActivate = false },
					new SkinDef.GameObjectActivation { gameObject = renderers[3].gameObject, shouldActivate = false }
				});

				// Index 0 and index 1 each get a separate material; the mesh replacements below
				// use the same two indexes in the same order.
				TryCatchThrow("Renderer Infos", () => skin.rendererInfos = new CharacterModel.RendererInfo[] { new CharacterModel.RendererInfo
                {
					defaultMaterial = assetBundle.LoadAsset<Material>(@"Assets/Resources 1/VincentMat.mat"),
					defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
					ignoreOverlays = false,
					renderer = renderers[0]
				},
				new CharacterModel.RendererInfo
				{
					defaultMaterial = assetBundle.LoadAsset<Material>(@"Assets/Resources 1/VincentGhostMat.mat"),
					defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
					ignoreOverlays = false,
					renderer = renderers[1]
				} });

				// The first mesh goes to renderer 0 and the second to renderer 1, matching the
				// renderer infos above.
				TryCatchThrow("Mesh Replacements", () => skin.meshReplacements = new SkinDef.MeshReplacement[] { new SkinDef.MeshReplacement
                {
					mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\SolriFen\Meshes\VFiend.mesh"),
					renderer = renderers[0]
				},
                new SkinDef.MeshReplacement
                {
					mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\SolriFen\Meshes\VGhost.mesh"),
					renderer = renderers[1]
				} });

				TryCatchThrow("Minion Skin Replacements", () => skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>());
				TryCatchThrow("Projectile Ghost Replacements", () => skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>());

				Array.Resize(ref skinController.skins, skinController.skins.Length + 1);

				skinController.skins[skinController.skins.Length - 1] = skin;
				BodyCatalog.skins[(Int32)BodyCatalog.FindBodyIndex(gameObject)] = skinController.skins;
			}
			catch (FieldException fieldException)
			{
				InstanceLogger.LogWarning(@"Failed to add """ + skinName + @""" skin to """ + characterBodyName + @"""");
				InstanceLogger.LogWarning(@"Field causing issue: " + fieldException.Message);
				InstanceLogger.LogError(fieldException.InnerException);
			}
			catch (Exception exception)
			{
				InstanceLogger.LogWarning(@"Failed to add """ + skinName + @""" skin to """ + characterBodyName + @"""");
				InstanceLogger.LogError(exception);
			}
		}

		/// <summary>
		/// Second MageBody skin. It runs after the Oracle skin, so the controller's skins array
		/// already includes that one if it was added, while the base skin is still taken from index
		/// 0.
		/// </summary>
		private static void AddMageBodyMerMageSkin()
		{
			String characterBodyName = "MageBody";
			String skinName = "MerMage";

			try
			{
				GameObject gameObject = BodyCatalog.FindBodyPrefab(characterBodyName);

				if (!gameObject)
				{
					InstanceLogger.LogWarning(@"Failed to add """ + skinName + @""" skin because """ + characterBodyName + @""" doesn't exist");

					return;
				}

				ModelLocator modelLocator = gameObject.GetComponent<ModelLocator>();

				if (!modelLocator)
				{
					InstanceLogger.LogWarning(@"Failed to add """ + skinName + @""" skin to """ + characterBodyName + @""" because it doesn't have ""ModelLocator"" component");

					return;
				}

				GameObject model = modelLocator.modelTransform.gameObject;
				ModelSkinController skinController = model ? model.GetComponent<ModelSkinController>() : null;

				if (!skinController)
				{
					InstanceLogger.LogWarning(@"Failed to add """ + skinName + @""" skin to """ + characterBodyName + @""" because it doesn't have ""ModelSkinController"" component");

					return;
				}

				Renderer[] renderers = model.GetComponentsInChildren<Renderer>(true);
				SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();

				TryCatchThrow("Icon", () => skin.icon = assetBundle.LoadAsset<Sprite>(@"Assets\SkinMods\SolriFen\Icons\MerMageIcon.png"));

				skin.name = skinName;
				skin.nameToken = "BRIVAZO_SKIN_MERMAGE_NAME";
				skin.rootObject = model;

				TryCatchThrow("Base Skins", () => skin.baseSkins = new SkinDef[] { skinController.skins[0] });
				TryCatchThrow("Unlockable Name", () => skin.unlockableDef = null);
				// Switches on the objects at indexes 0, 1 and 6; index 7 is not listed, so this
				// skin leaves that object's active state as it is.
				TryCatchThrow("Game Object Activations", () => skin.gameObjectActivations = new SkinDef.GameObjectActivation[]
                {
					new SkinDef.GameObjectActivation { gameObject = renderers[0].gameObject, shouldActivate = true },
					new SkinDef.GameObjectActivation { gameObject = renderers[1].gameObject, shouldActivate = true },
					new SkinDef.GameObjectActivation { gameObject = renderers[6].gameObject, shouldActivate = true }
				});

				TryCatchThrow("Renderer Infos", () => skin.rendererInfos = new CharacterModel.RendererInfo[] { new CharacterModel.RendererInfo
				{
					defaultMaterial = assetBundle.LoadAsset<Material>(@"Assets/Resources 1/MerMat.mat"),
					defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
					ignoreOverlays = false,
					renderer = renderers[6]
				} });

				// Two mesh swaps are listed but only one renderer info: renderer 6 gets a new
				// material and mesh, while renderer 7 gets a mesh only.
				TryCatchThrow("Mesh Replacements", () => skin.meshReplacements = new SkinDef.MeshReplacement[] { new SkinDef.MeshReplacement
                {
					mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\SolriFen\Meshes\merMesh.mesh"),
					renderer = renderers[6]
				},
                new SkinDef.MeshReplacement
                {
					mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\SolriFen\Meshes\pack.mesh"),
					renderer = renderers[7]
				} });

				TryCatchThrow("Minion Skin Replacements", () => skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>());
				TryCatchThrow("Projectile Ghost Replacements", () => skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>());

				// If the Oracle skin was added, this resize grows the MageBody array a second
				// time, and the catalog is updated again below.
				Array.Resize(ref skinController.skins, skinController.skins.Length + 1);

				skinController.skins[skinController.skins.Length - 1] = skin;
				BodyCatalog.skins[(Int32)BodyCatalog.FindBodyIndex(gameObject)] = skinController.skins;
			}
			catch (FieldException fieldException)
			{
				InstanceLogger.LogWarning(@"Failed to add """ + skinName + @""" skin to """ + characterBodyName + @"""");
				InstanceLogger.LogWarning(@"Field causing issue: " + fieldException.Message);
				InstanceLogger.LogError(fieldException.InnerException);
			}
			catch (Exception exception)
			{
				InstanceLogger.LogWarning(@"Failed to add """ + skinName + @""" skin to """ + characterBodyName + @"""");
				InstanceLogger.LogError(exception);
			}
		}

        /// <summary>
        /// Runs one field assignment and turns any exception it throws into a FieldException whose
        /// Message is the label and whose InnerException is the original error. A null action does
        /// nothing.
        /// </summary>
        private static void TryCatchThrow(String message, Action action)
        {
			try
            {
                action?.Invoke();
			}
            catch (Exception exception)
            {
                // Rethrowing ends the calling Add method's try block before Array.Resize, so a
                // skin with a failed field is never appended.
                throw new FieldException(message, exception);
            }
        }
	}
}
