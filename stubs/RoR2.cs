// Stand-in for the game: the skin types the plug-in fills in, and the Enforcer content that it
// loads, served through Addressables under the game's keys.
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace RoR2
{
    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins;
    }

    /// <summary>
    /// SkinDef derives from UnityEngine.Object in this stub and is built with new, unlike the game,
    /// where it is a ScriptableObject made through ScriptableObject.CreateInstance.
    /// </summary>
    public class SkinDef : Object
    {
        public string nameToken;
        public Sprite icon;
        public GameObject rootObject;
        public SkinDef[] baseSkins;
        public SkinDefParams skinDefParams;
    }

    public class CharacterModel : MonoBehaviour
    {
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public UnityEngine.Rendering.ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
        }
    }

    public class SkinDefParams : Object
    {
        public CharacterModel.RendererInfo[] rendererInfos;
        public MeshReplacement[] meshReplacements;
        public GameObjectActivation[] gameObjectActivations;
        public ProjectileGhostReplacement[] projectileGhostReplacements;
        public MinionSkinReplacement[] minionSkinReplacements;

        public struct MeshReplacement
        {
            public Renderer renderer;
            public Mesh mesh;
        }

        public struct GameObjectActivation
        {
            public GameObject gameObject;
            public bool shouldActivate;
        }

        public struct ProjectileGhostReplacement
        {
        }

        public struct MinionSkinReplacement
        {
        }
    }
}

namespace RoR2.ContentManagement
{
    public static class GameContent
    {
        public const string EnforcerBody = "RoR2/DLC4/Enforcer/Enforcer2Body.prefab";
        public const string EnforcerMaterial = "RoR2/DLC4/Enforcer/matEnforcer2Body.mat";

        /// <summary>
        /// Builds the game's Enforcer anew and serves it, so each start begins from the game's
        /// own content.
        /// </summary>
        public static void Load()
        {
            var model = new GameObject("mdlEnforcer2");
            // One small skeleton, each bone under the one before it, shared by every part.
            Transform[] bones = new[] { "ROOT", "pelvis", "chest", "head" }.Select(n => new GameObject(n).transform).ToArray();
            for (int i = 0; i < bones.Length; i++) bones[i].SetParent(i == 0 ? model.transform : bones[i - 1]);

            foreach (string part in new[] { "Enforcer_geo", "Enforcer_Gun_low", "Enforcer_Shield_low", "FootLights", "ShoulderLights" })
            {
                var go = new GameObject(part);
                go.transform.SetParent(model.transform);
                go.AddComponent<SkinnedMeshRenderer>().bones = bones;
            }
            model.AddComponent<ModelSkinController>().skins = new[]
            {
                new SkinDef { name = "skinEnforcer2Default", nameToken = "ENFORCER2_SKIN_DEFAULT_NAME", rootObject = model },
            };

            var body = new GameObject("Enforcer2Body");
            model.transform.SetParent(body.transform);
            body.AddComponent<ModelLocator>().modelTransform = model.transform;

            var material = new Material { name = "matEnforcer2Body" };
            material.SetTexture("_MainTex", new Texture2D(4, 4, TextureFormat.RGBA32, true) { name = "texEnforcer2Diffuse" });
            material.SetTexture("_NormalTex", new Texture2D(4, 4, TextureFormat.RGBA32, true) { name = "texEnforcer2Normal" });
            material.SetTexture("_EmTex", new Texture2D(4, 4, TextureFormat.RGBA32, true) { name = "texEnforcer2Emission" });
            material.SetColor("_EmColor", Color.white);
            material.SetFloat("_EmPower", 2f);

            Addressables.Assets[EnforcerBody] = body;
            Addressables.Assets[EnforcerMaterial] = material;
        }
    }
}
