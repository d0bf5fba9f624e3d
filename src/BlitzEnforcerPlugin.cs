/*
 * BepInEx plugin that on startup registers a display name and adds an extra skin to the Enforcer
 * body. It loads the body prefab and base material through Addressables, finds five renderers on
 * the model, and reads four replacement meshes, each skinned against the bones of the renderer it
 * replaces. Four materials are built from the body material, and R2API Skins combines renderer
 * infos, mesh replacements and object activations into a SkinDef based on the model's first
 * existing skin. Any exception is caught in Awake and logged, so a failure does not stop plugin
 * loading.
 */
using BepInEx;
using RoR2;
using RoR2.ContentManagement;
using R2API;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace BlitzEnforcer
{
    /// <summary>
    /// Hard dependencies make BepInEx load the R2API Skins and Language modules first and skip this
    /// plugin if either is absent.
    /// </summary>
    [BepInDependency(Skins.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency(LanguageAPI.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class BlitzEnforcerPlugin : BaseUnityPlugin
    {
        public const string PluginGUID = "com.tellato.blitzenforcer";
        public const string PluginName = "BlitzEnforcer";
        public const string PluginVersion = "1.0.0";

        /// <summary>
        /// The same key is registered with LanguageAPI and given to the skin as its name token.
        /// </summary>
        private const string SkinNameToken = "TELLATO_BLITZENFORCER_SKIN_NAME";

        /// <summary>
        /// Stays null if AddSkin throws before the skin definition is created.
        /// </summary>
        public static SkinDef Skin { get; private set; }

        internal static BepInEx.Logging.ManualLogSource Log;

        private void Awake()
        {
            Log = Logger;
            try
            {
                // The token is registered before the skin that refers to it.
                LanguageAPI.Add(SkinNameToken, "Blitz");
                AddSkin();
            }
            catch (System.Exception e)
            {
                Logger.LogError("Failed to add Blitz skin: " + e);
            }
        }

        private void AddSkin()
        {
            GameObject enforcerBody = Load<GameObject>("RoR2/DLC4/Enforcer/Enforcer2Body.prefab");

            // The renderers and skin controller sit on the model object that ModelLocator points
            // to, not on the body root.
            GameObject model = enforcerBody.GetComponent<ModelLocator>().modelTransform.gameObject;
            ModelSkinController controller = model.GetComponent<ModelSkinController>();

            // Paths are relative to the model transform; FindRenderer throws on any that is
            // missing.
            SkinnedMeshRenderer body = FindRenderer(model, "Enforcer_geo");
            SkinnedMeshRenderer p12 = FindRenderer(model, "Enforcer_Gun_low");
            SkinnedMeshRenderer shield = FindRenderer(model, "Enforcer_Shield_low");
            SkinnedMeshRenderer foot = FindRenderer(model, "FootLights");
            SkinnedMeshRenderer shoulder = FindRenderer(model, "ShoulderLights");

            var bindposes = Assets.ReadBindposes("bindposes.bin");
            Mesh bodyMesh = Assets.ReadSkinnedMesh("bz_body.hkm", body, bindposes);
            Mesh p12Mesh = Assets.ReadSkinnedMesh("bz_p12.hkm", p12, bindposes);
            Mesh shieldMesh = Assets.ReadSkinnedMesh("bz_shield.hkm", shield, bindposes);
            // The head mesh replaces the FootLights renderer's mesh, so it is remapped onto that
            // renderer's bones; the same renderer later gets headMat and is switched on.
            Mesh headMesh = Assets.ReadSkinnedMesh("bz_head.hkm", foot, bindposes);

            Material template = Load<Material>("RoR2/DLC4/Enforcer/matEnforcer2Body.mat");

            Material bodyMat = Assets.MakeMaterial(template, "matBlitzBody",
                Assets.ReadTexture("bz_body.jpg"), false);
            Material p12Mat = Assets.MakeMaterial(template, "matBlitzP12",
                Assets.ReadTexture("bz_p12.png"), false);
            Material shieldMat = Assets.MakeMaterial(template, "matBlitzShield",
                Assets.ReadTexture("bz_shield.png", wrap: TextureWrapMode.Repeat), false);

            // MakeMaterial cleared emission, so it is set again here for the shield only, with a
            // warm tint at power 1.5.
            shieldMat.SetTexture("_EmTex", Assets.ReadTexture("bz_shield_em.png", wrap: TextureWrapMode.Repeat));
            shieldMat.SetColor("_EmColor", new Color(1f, 0.97f, 0.88f));
            shieldMat.SetFloat("_EmPower", 1.5f);

            Material headMat = Assets.MakeMaterial(template, "matBlitzHead",
                Assets.ReadTexture("bz_head.png"), cutout: true);

            // controller.skins[0] throws if the model has no skins. The activations show the
            // FootLights object, which now carries the head, and hide ShoulderLights; projectile
            // ghost and minion replacement arrays are left empty.
            Skin = Skins.CreateNewSkinDef(new SkinDefParamsInfo
            {
                Name = "skinEnforcerBlitz",
                NameToken = SkinNameToken,
                Icon = Skins.CreateSkinIcon(
                    new Color32(150, 152, 156, 255),    // #96989c
                    new Color32(36, 38, 40, 255),       // #242628
                    new Color32(84, 90, 62, 255),       // #545a3e
                    new Color32(250, 246, 225, 255)),   // #faf6e1, cream
                RootObject = model,
                BaseSkins = new SkinDef[] { controller.skins[0] },

                RendererInfos = new CharacterModel.RendererInfo[]
                {
                    RendererInfo(body, bodyMat),
                    RendererInfo(p12, p12Mat),
                    RendererInfo(shield, shieldMat),
                    RendererInfo(foot, headMat),
                },

                MeshReplacements = new SkinDefParams.MeshReplacement[]
                {
                    new SkinDefParams.MeshReplacement { renderer = body, mesh = bodyMesh },
                    new SkinDefParams.MeshReplacement { renderer = p12, mesh = p12Mesh },
                    new SkinDefParams.MeshReplacement { renderer = shield, mesh = shieldMesh },
                    new SkinDefParams.MeshReplacement { renderer = foot, mesh = headMesh },
                },

                GameObjectActivations = new SkinDefParams.GameObjectActivation[]
                {
                    new SkinDefParams.GameObjectActivation { gameObject = foot.gameObject, shouldActivate = true },
                    new SkinDefParams.GameObjectActivation { gameObject = shoulder.gameObject, shouldActivate = false },
                },

                ProjectileGhostReplacements = System.Array.Empty<SkinDefParams.ProjectileGhostReplacement>(),
                MinionSkinReplacements = System.Array.Empty<SkinDefParams.MinionSkinReplacement>(),
            });

            // A refusal is turned into an exception so it reaches the error log in Awake.
            if (!Skins.AddSkinToCharacter(enforcerBody, Skin))
            {
                throw new System.Exception("R2API refused the skin");
            }
            Logger.LogInfo("Added Blitz skin to Enforcer");
        }

        internal static T Load<T>(string key) where T : Object
        {
            // WaitForCompletion blocks until the asset is loaded, so this runs synchronously
            // during Awake.
            T asset = Addressables.LoadAssetAsync<T>(key).WaitForCompletion();
            // Unity's boolean check treats both a null and a destroyed object as missing.
            if (!asset)
            {
                throw new System.Exception("Missing addressable " + key);
            }
            return asset;
        }

        private static SkinnedMeshRenderer FindRenderer(GameObject model, string path)
        {
            // Both a missing transform and a transform without a SkinnedMeshRenderer lead to the
            // same exception naming the path.
            Transform t = model.transform.Find(path);
            SkinnedMeshRenderer r = t ? t.GetComponent<SkinnedMeshRenderer>() : null;
            if (!r)
            {
                throw new System.Exception("Renderer not found: " + path);
            }
            return r;
        }

        /// <summary>
        /// Each replaced renderer gets the new material as its default, casts shadows and still
        /// accepts overlays.
        /// </summary>
        private static CharacterModel.RendererInfo RendererInfo(Renderer r, Material m) =>
            new CharacterModel.RendererInfo
            {
                renderer = r,
                defaultMaterial = m,
                defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                ignoreOverlays = false,
            };
    }
}
