using System;
using System.IO;
using System.Linq;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

// The plug-in and the game keep static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolriFen.Tests
{
	public class SolriFenPluginTests
	{
		/// <summary>
		/// Starts the plug-in on the given bodies as the example host does, in a game whose catalog
		/// is not available yet, and gives what the plug-in logged.
		/// </summary>
		private static String StartHost(GameObject[] bodies)
		{
			StringWriter output = new StringWriter();

			// Output is captured before Host.Start, so the text that is returned holds warnings
			// from the plug-in's Start and from MakeAvailable.
			Console.SetOut(output);
			// After an earlier test, availability is already true, so a new callback would run at
			// once, before MakeAvailable. A fresh instance brings back the waiting order.
			BodyCatalog.availability = new ResourceAvailability();
			Host.Start(bodies);

			return output.ToString();
		}

		[Fact]
		public void SkinMaterialsCarryTheGameShader()
		{
			StartHost(Host.SetUpBodies());

			Shader shader = Addressables.LoadAssetAsync<Shader>("RoR2/Base/Shaders/HGStandard.shader").WaitForCompletion();
			// Skip(1) drops each body's default skin, whose rendererInfos are null and would throw
			// in SelectMany.
			Material[] materials = BodyCatalog.skins.SelectMany(skins => skins.Skip(1)).SelectMany(skin => skin.rendererInfos).Select(rendererInfo => rendererInfo.defaultMaterial).ToArray();

			Assert.Equal(8, materials.Distinct().Count());
			Assert.All(materials, material => Assert.Same(shader, material.shader));
		}

		[Fact]
		public void SkinNamesAreSetOnEveryLoad()
		{
			StartHost(Host.SetUpBodies());

			Language language = new Language();

			language.LoadStrings();
			language.LoadStrings();

			Assert.Equal(new[] { "Y045", "Yugo", "Stella", "Rufus", "Oracle", "Vincent (Maskless)", "Meredith" },
				new[] { "YUGOCOMMANDOSKIN", "YUGOBANDIT", "STELLARAILGUNNER", "RUFUSMERC", "ORACLEMAGE", "VINCENTFIEND", "MERMAGE" }.Select(skin => language.GetLocalizedStringByToken("BRIVAZO_SKIN_" + skin + "_NAME")));
		}

		[Fact]
		public void SkinsAreAddedToEachBodyAndTheCatalog()
		{
			GameObject[] bodies = Host.SetUpBodies();

			// Empty output means nothing was logged for any of the six bodies.
			Assert.Equal("", StartHost(bodies));

			String[][] skinNames =
			{
				new[] { "Default", "YugoCommandoSkin" },
				new[] { "Default", "YugoBandit" },
				new[] { "Default", "StellaRailgunner" },
				new[] { "Default", "RufusMerc" },
				new[] { "Default", "OracleMage", "MerMage" },
				new[] { "Default", "VincentFiend" }
			};

			for (Int32 index = 0; index < bodies.Length; index++)
			{
				SkinDef[] skins = bodies[index].GetComponent<ModelLocator>().modelTransform.gameObject.GetComponent<ModelSkinController>().skins;

				Assert.Equal(skinNames[index], skins.Select(skin => skin.name));
				// The check is on the same instance, not equal contents: the controller and the
				// catalog must share one array.
				Assert.Same(skins, BodyCatalog.skins[index]);
				Assert.All(skins.Skip(1), skin => Assert.Same(skins[0], skin.baseSkins.Single()));
			}

			SkinDef commando = BodyCatalog.skins[0][1];
			SkinDef vincent = BodyCatalog.skins[5][1];

			// CreateBody names CommandoBody's renderer 1 CommandoMesh, so this shows which
			// renderer the skin took.
			Assert.Equal("CommandoMesh", commando.rendererInfos.Single().renderer.name);
			Assert.Equal(("Renderer3", false), commando.gameObjectActivations.Select(activation => (activation.gameObject.name, activation.shouldActivate)).Single());
			Assert.Equal(new[] { ("Renderer0", "Assets/Resources 1/VincentMat.mat"), ("Renderer1", "Assets/Resources 1/VincentGhostMat.mat") },
				vincent.rendererInfos.Select(rendererInfo => (rendererInfo.renderer.name, rendererInfo.defaultMaterial.name)));
			Assert.Equal(new[] { ("Renderer0", @"Assets\SkinMods\SolriFen\Meshes\VFiend.mesh"), ("Renderer1", @"Assets\SkinMods\SolriFen\Meshes\VGhost.mesh") },
				vincent.meshReplacements.Select(meshReplacement => (meshReplacement.renderer.name, meshReplacement.mesh.name)));

			// The Nothing hook is gone, so a new SkinDef's Awake runs again, and fails on its empty fields.
			Assert.Throws<ArgumentNullException>(() => ScriptableObject.CreateInstance<SkinDef>());
		}

		[Fact]
		public void AMissingPartSkipsOnlyItsSkinWithAWarning()
		{
			// Each body lacks one part. CommandoBody is absent, Bandit2Body has no
			// ModelSkinController, RailgunnerBody's controller has no skins, so there is no
			// default skin at index 0, and MercBody has no ModelLocator.
			String output = StartHost(new[]
			{
				Host.CreateBody("Bandit2Body", 7, null),
				Host.CreateBody("RailgunnerBody", 4),
				new GameObject("MercBody"),
				Host.CreateBody("MageBody", 8, Host.DefaultSkin()),
				Host.CreateBody("VoidSurvivorBody", 4, Host.DefaultSkin())
			});

			Assert.Contains(@"[Warning:BrivaZo Skin Pack] Failed to add ""YugoCommandoSkin"" skin because ""CommandoBody"" doesn't exist", output);
			Assert.Contains(@"[Warning:BrivaZo Skin Pack] Failed to add ""YugoBandit"" skin to ""Bandit2Body"" because it doesn't have ""ModelSkinController"" component", output);
			// The three entries are consecutive lines, since Console.WriteLine ends each with
			// Environment.NewLine.
			Assert.Contains(@"[Warning:BrivaZo Skin Pack] Failed to add ""StellaRailgunner"" skin to ""RailgunnerBody""" + Environment.NewLine + "[Warning:BrivaZo Skin Pack] Field causing issue: Base Skins" + Environment.NewLine + "[Error:BrivaZo Skin Pack] System.IndexOutOfRangeException", output);
			Assert.Contains(@"[Warning:BrivaZo Skin Pack] Failed to add ""RufusMerc"" skin to ""MercBody"" because it doesn't have ""ModelLocator"" component", output);
			// Bandit2 and Merc have no controller and Railgunner's is empty, so each gives 0. Mage
			// keeps Default, OracleMage and MerMage, which is 3. VoidSurvivor has Default and
			// VincentFiend, which is 2.
			Assert.Equal(new[] { 0, 0, 0, 3, 2 }, BodyCatalog.skins.Select(skins => skins.Length));
		}
	}
}
