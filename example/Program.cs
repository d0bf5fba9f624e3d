/*
 * Starts the plug-in after the game's content is loaded, then reads the survivor body back through
 * Addressables and prints every skin on its model with its display text. It then prints the parts
 * of BlitzEnforcerPlugin.Skin: renderer materials, mesh replacements with their counts, object
 * activations, the first base skin and the icon size.
 */
using System;
using System.Collections.Generic;
using R2API;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace BlitzEnforcer.Example
{
    /// <summary>
    /// Starts the plug-in as the loader does, then prints what the game's skin list would show.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            // The game's content is there before the loader starts any plug-in.
            GameContent.Load();
            // AddComponent runs the plug-in's Awake before it returns, so whatever start-up
            // changes is already in place when the body is read below.
            new GameObject("BepInEx_Manager").AddComponent<BlitzEnforcerPlugin>();

            // A key that is missing or that holds no GameObject yields null here, and the next
            // line then throws.
            GameObject body = Addressables.LoadAssetAsync<GameObject>(GameContent.EnforcerBody).WaitForCompletion();
            foreach (SkinDef s in body.GetComponent<ModelLocator>().modelTransform.GetComponent<ModelSkinController>().skins)
            {
                // The game shows a token with no text as the token itself.
                Console.WriteLine($"skin {s.name}: {LanguageAPI.Tokens.GetValueOrDefault(s.nameToken, s.nameToken)}");
            }

            SkinDef skin = BlitzEnforcerPlugin.Skin;
            foreach (CharacterModel.RendererInfo info in skin.skinDefParams.rendererInfos)
            {
                Material m = info.defaultMaterial;
                Texture2D tex = m.GetTexture("_MainTex");
                Console.WriteLine($"renderer {info.renderer.name}: {m.name}, _MainTex {tex.name} {tex.width}x{tex.height}, " +
                    $"CUTOUT {(m.IsKeywordEnabled("CUTOUT") ? "on" : "off")}, _EmPower {m.GetFloat("_EmPower")}");
            }
            foreach (SkinDefParams.MeshReplacement r in skin.skinDefParams.meshReplacements)
            {
                Console.WriteLine($"mesh {r.renderer.name}: {r.mesh.name}, {r.mesh.vertices.Length} vertices, {r.mesh.GetIndices(0).Length} indices");
            }
            foreach (SkinDefParams.GameObjectActivation a in skin.skinDefParams.gameObjectActivations)
            {
                Console.WriteLine($"activation {a.gameObject.name}: {(a.shouldActivate ? "shown" : "hidden")}");
            }
            // Only the first base skin is printed; an empty array would throw here.
            Console.WriteLine($"base skin {skin.baseSkins[0].name}");
            Console.WriteLine($"icon {skin.icon.texture.width}x{skin.icon.texture.height}");
        }
    }
}
