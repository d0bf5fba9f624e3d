/*
 * Starts the plug-in against freshly built Enforcer content and checks the resulting skin. One
 * test checks a full Blitz skin appended to the model's skin controller; the other checks that a
 * missing renderer is logged and adds nothing. xUnit builds a new instance for each test, so the
 * constructor reloads content and clears tokens before every test.
 */
using System;
using System.IO;
using System.Linq;
using R2API;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

namespace BlitzEnforcer.Tests
{
    public class PluginTests
    {
        // Each test starts from the game's own content and no registered token.
        public PluginTests()
        {
            // Load puts a new body and material under their keys, so a skin appended or a part
            // renamed by an earlier test does not carry over.
            GameContent.Load();
            // Tokens is static and outlives a test; clearing it means the token check below can
            // only pass if the plug-in registered "Blitz" itself.
            LanguageAPI.Tokens.Clear();
        }

        private static T Load<T>(string key) => Addressables.LoadAssetAsync<T>(key).WaitForCompletion();

        /// <summary>
        /// Follows ModelLocator.modelTransform from the body to the model, which holds the skin
        /// controller and the named parts.
        /// </summary>
        private static GameObject Model() => Load<GameObject>(GameContent.EnforcerBody).GetComponent<ModelLocator>().modelTransform.gameObject;

        // Loaded as the example loads it.
        private static void StartPlugin() => new GameObject("BepInEx_Manager").AddComponent<BlitzEnforcerPlugin>();

        [Fact]
        public void AwakeAddsBlitzSkinToEnforcer()
        {
            StartPlugin();

            SkinDef[] skins = Model().GetComponent<ModelSkinController>().skins;
            // The game's default skin stays at index 0 and Blitz is appended after it.
            Assert.Equal(2, skins.Length);
            SkinDef blitz = skins[1];
            Assert.Same(BlitzEnforcerPlugin.Skin, blitz);
            Assert.Equal("Blitz", LanguageAPI.Tokens[blitz.nameToken]);
            Assert.Same(skins[0], Assert.Single(blitz.baseSkins));

            CharacterModel.RendererInfo[] infos = blitz.skinDefParams.rendererInfos;
            Assert.Equal(new[] { "Enforcer_geo matBlitzBody bz_body", "Enforcer_Gun_low matBlitzP12 bz_p12", "Enforcer_Shield_low matBlitzShield bz_shield", "FootLights matBlitzHead bz_head" },
                infos.Select(i => $"{i.renderer.name} {i.defaultMaterial.name} {i.defaultMaterial.GetTexture("_MainTex").name}"));
            // Only FootLights, drawn with bz_head, gets CUTOUT.
            Assert.Equal(new[] { false, false, false, true }, infos.Select(i => i.defaultMaterial.IsKeywordEnabled("CUTOUT")));
            Material body = infos[0].defaultMaterial, shield = infos[2].defaultMaterial;
            // The Blitz body material clears the normal and emission textures instead of keeping
            // the game's.
            Assert.Null(body.GetTexture("_NormalTex"));
            Assert.Null(body.GetTexture("_EmTex"));
            Assert.Equal("bz_shield_em", shield.GetTexture("_EmTex").name);
            Assert.Equal(1.5f, shield.GetFloat("_EmPower"));

            // The loaded game material must still hold the values Load gave it, so the plug-in may
            // not have edited it in place.
            Material game = Load<Material>(GameContent.EnforcerMaterial);
            Assert.Equal("texEnforcer2Diffuse", game.GetTexture("_MainTex").name);
            Assert.NotNull(game.GetTexture("_NormalTex"));
            Assert.Equal(2f, game.GetFloat("_EmPower"));

            Assert.Equal(new[] { "Enforcer_geo bz_body", "Enforcer_Gun_low bz_p12", "Enforcer_Shield_low bz_shield", "FootLights bz_head" },
                blitz.skinDefParams.meshReplacements.Select(r => $"{r.renderer.name} {r.mesh.name}"));
            Assert.Equal(new[] { "FootLights True", "ShoulderLights False" },
                blitz.skinDefParams.gameObjectActivations.Select(a => $"{a.gameObject.name} {a.shouldActivate}"));
        }

        [Fact]
        public void MissingRendererIsLoggedAndAddsNoSkin()
        {
            // Renaming the part makes a lookup of ShoulderLights by name fail.
            Model().transform.Find("ShoulderLights").gameObject.name = "Removed";
            var log = new StringWriter();
            TextWriter stdout = Console.Out;
            // The stub logger prints through Console, so redirecting Console.Out captures the
            // error; finally restores it even if starting throws.
            Console.SetOut(log);
            try
            {
                StartPlugin();
            }
            finally
            {
                Console.SetOut(stdout);
            }

            Assert.Contains("[Error: BlitzEnforcer] Failed to add Blitz skin: System.Exception: Renderer not found: ShoulderLights", log.ToString());
            // Only the default skin is left, so the failure stops the plug-in before it appends
            // Blitz.
            Assert.Single(Model().GetComponent<ModelSkinController>().skins);
        }
    }
}
