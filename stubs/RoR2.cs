// Stand-in for the game's assembly (namespace RoR2): the body catalog, the language, skins and the
// components that hold them, with no game behind them. Not the real game.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
	public enum BodyIndex
	{
		None = -1
	}

	public class ResourceAvailability
	{
		private Boolean available;
		private Action onAvailable;

		public void CallWhenAvailable(Action callback)
		{
			if (available)
			{
				callback();
			}
			else
			{
				onAvailable += callback;
			}
		}

		public void MakeAvailable()
		{
			available = true;
			onAvailable?.Invoke();
			onAvailable = null;
		}
	}

	public static class BodyCatalog
	{
		private static GameObject[] bodyPrefabs = Array.Empty<GameObject>();

		public static ResourceAvailability availability = new ResourceAvailability();
		public static SkinDef[][] skins = Array.Empty<SkinDef[]>();

		/// <summary>
		/// Sets the bodies, and each body's skins from its model's ModelSkinController.
		/// </summary>
		public static void SetBodyPrefabs(GameObject[] newBodyPrefabs)
		{
			bodyPrefabs = newBodyPrefabs;
			skins = newBodyPrefabs.Select(body => body.GetComponent<ModelLocator>()?.modelTransform?.gameObject.GetComponent<ModelSkinController>()?.skins ?? Array.Empty<SkinDef>()).ToArray();
		}

		public static GameObject FindBodyPrefab(String bodyName) => bodyPrefabs.FirstOrDefault(body => body.name == bodyName);

		public static BodyIndex FindBodyIndex(GameObject bodyPrefab) => (BodyIndex)Array.IndexOf(bodyPrefabs, bodyPrefab);
	}

	public class Language
	{
		private readonly Dictionary<String, String> stringsByToken = new Dictionary<String, String>();

		// Not inlined, so that a hook on it reaches every caller.
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void LoadStrings()
		{
			// The stand-in has no string files of its own, so a reload leaves no strings.
			stringsByToken.Clear();
		}

		public void SetStringByToken(String token, String localizedString)
		{
			stringsByToken[token] = localizedString;
		}

		// A token with no string gives the token itself.
		public String GetLocalizedStringByToken(String token) => stringsByToken.TryGetValue(token, out String localizedString) ? localizedString : token;
	}

	public class SkinDef : ScriptableObject
	{
		public Sprite icon;
		public String nameToken;
		public GameObject rootObject;
		public SkinDef[] baseSkins;
		public UnlockableDef unlockableDef;
		public GameObjectActivation[] gameObjectActivations;
		public CharacterModel.RendererInfo[] rendererInfos;
		public MeshReplacement[] meshReplacements;
		public MinionSkinReplacement[] minionSkinReplacements;
		public ProjectileGhostReplacement[] projectileGhostReplacements;

		internal Renderer[] runtimeRenderers;

		public struct GameObjectActivation
		{
			public GameObject gameObject;
			public Boolean shouldActivate;
		}

		public struct MeshReplacement
		{
			public Renderer renderer;
			public Mesh mesh;
		}

		public struct MinionSkinReplacement
		{
		}

		public struct ProjectileGhostReplacement
		{
		}

		// Prepares the skin from its fields, so it throws on a SkinDef whose fields are not set yet.
		private void Awake()
		{
			runtimeRenderers = rendererInfos.Select(rendererInfo => rendererInfo.renderer).Concat(meshReplacements.Select(meshReplacement => meshReplacement.renderer)).Distinct().ToArray();
		}
	}

	public class CharacterModel : MonoBehaviour
	{
		public struct RendererInfo
		{
			public Renderer renderer;
			public Material defaultMaterial;
			public ShadowCastingMode defaultShadowCastingMode;
			public Boolean ignoreOverlays;
		}
	}

	public class ModelLocator : MonoBehaviour
	{
		public Transform modelTransform;
	}

	public class ModelSkinController : MonoBehaviour
	{
		public SkinDef[] skins;
	}

	public class UnlockableDef : ScriptableObject
	{
	}
}
