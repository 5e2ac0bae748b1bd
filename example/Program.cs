// The host's part, which the game and the BepInEx loader do in a real game: it sets up the bodies
// that the plug-in adds skins to, starts the plug-in, makes the body catalog available, loads a
// language and prints each body's skins.
using System;
using System.Linq;
using RoR2;
using SolriFen;
using UnityEngine;

GameObject[] bodies = Host.SetUpBodies();

Host.Start(bodies);

Language language = new Language();

language.LoadStrings();

for (Int32 bodyIndex = 0; bodyIndex < bodies.Length; bodyIndex++)
{
	Console.WriteLine(bodies[bodyIndex].name);

	// The first skin is the body's default one; the others are the plug-in's.
	foreach (SkinDef skin in BodyCatalog.skins[bodyIndex])
	{
		Console.WriteLine("  " + skin.name + ": " + language.GetLocalizedStringByToken(skin.nameToken));

		if (skin == BodyCatalog.skins[bodyIndex][0])
		{
			continue;
		}

		Console.WriteLine("    icon: " + skin.icon?.name);

		foreach (CharacterModel.RendererInfo rendererInfo in skin.rendererInfos)
		{
			Console.WriteLine("    renderer info: " + rendererInfo.renderer.name + ", material " + rendererInfo.defaultMaterial?.name + ", shader " + rendererInfo.defaultMaterial?.shader?.name + ", shadows " + rendererInfo.defaultShadowCastingMode);
		}

		foreach (SkinDef.MeshReplacement meshReplacement in skin.meshReplacements)
		{
			Console.WriteLine("    mesh replacement: " + meshReplacement.renderer.name + ", mesh " + meshReplacement.mesh?.name);
		}

		foreach (SkinDef.GameObjectActivation activation in skin.gameObjectActivations)
		{
			Console.WriteLine("    activation: " + activation.gameObject.name + (activation.shouldActivate ? " on" : " off"));
		}
	}
}

public static class Host
{
	/// <summary>
	/// The six bodies that the plug-in's Add methods look for, with as many renderers as their
	/// indexes need, each with one default skin.
	/// </summary>
	public static GameObject[] SetUpBodies() => new[]
	{
		CreateBody("CommandoBody", 4, DefaultSkin()),
		CreateBody("Bandit2Body", 7, DefaultSkin()),
		CreateBody("RailgunnerBody", 4, DefaultSkin()),
		CreateBody("MercBody", 4, DefaultSkin()),
		CreateBody("MageBody", 8, DefaultSkin()),
		CreateBody("VoidSurvivorBody", 4, DefaultSkin())
	};

	/// <summary>
	/// A body with a ModelLocator whose model holds the renderers, one per child, and, unless skins
	/// is null, a ModelSkinController with those skins. CommandoBody's renderer 1 is CommandoMesh.
	/// </summary>
	public static GameObject CreateBody(String bodyName, Int32 rendererCount, params SkinDef[] skins)
	{
		GameObject body = new GameObject(bodyName);
		GameObject model = new GameObject("mdl" + bodyName);

		model.transform.parent = body.transform;
		body.AddComponent<ModelLocator>().modelTransform = model.transform;

		if (skins != null)
		{
			model.AddComponent<ModelSkinController>().skins = skins;
		}

		for (Int32 index = 0; index < rendererCount; index++)
		{
			GameObject part = new GameObject(bodyName == "CommandoBody" && index == 1 ? "CommandoMesh" : "Renderer" + index);

			part.transform.parent = model.transform;
			part.AddComponent<Renderer>();
		}

		return body;
	}

	// A skin that the game ships is loaded with its fields already set, so it is not made through
	// CreateInstance, whose Awake would run on empty fields.
	public static SkinDef DefaultSkin() => new SkinDef { name = "Default", nameToken = "SKIN_DEFAULT_NAME" };

	/// <summary>
	/// Fills the body catalog, adds the plug-in's component as the loader does, so that its Start
	/// runs, then makes the catalog available.
	/// </summary>
	public static void Start(GameObject[] bodies)
	{
		BodyCatalog.SetBodyPrefabs(bodies);
		new GameObject("BepInEx_Manager").AddComponent<SolriFenPlugin>();
		BodyCatalog.availability.MakeAvailable();
	}
}
