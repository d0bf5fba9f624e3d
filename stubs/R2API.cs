// Stand-in for R2API's Skins and Language modules: a small working replacement written from
// the plug-in's calls.
using System.Collections.Generic;
using System.Linq;
using RoR2;
using UnityEngine;

namespace R2API
{
    public static class LanguageAPI
    {
        public const string PluginGUID = "R2API.Language";

        // Token texts as the game's language would show them.
        public static readonly Dictionary<string, string> Tokens = new Dictionary<string, string>();

        public static void Add(string key, string value) => Tokens[key] = value;
    }

    public struct SkinDefParamsInfo
    {
        public string Name;
        public string NameToken;
        public Sprite Icon;
        public GameObject RootObject;
        public SkinDef[] BaseSkins;
        public CharacterModel.RendererInfo[] RendererInfos;
        public SkinDefParams.MeshReplacement[] MeshReplacements;
        public SkinDefParams.GameObjectActivation[] GameObjectActivations;
        public SkinDefParams.ProjectileGhostReplacement[] ProjectileGhostReplacements;
        public SkinDefParams.MinionSkinReplacement[] MinionSkinReplacements;
    }

    public static class Skins
    {
        public const string PluginGUID = "R2API.Skins";

        public static SkinDef CreateNewSkinDef(SkinDefParamsInfo info) => new SkinDef
        {
            name = info.Name,
            nameToken = info.NameToken,
            icon = info.Icon,
            rootObject = info.RootObject,
            baseSkins = info.BaseSkins,
            skinDefParams = new SkinDefParams
            {
                rendererInfos = info.RendererInfos,
                meshReplacements = info.MeshReplacements,
                gameObjectActivations = info.GameObjectActivations,
                projectileGhostReplacements = info.ProjectileGhostReplacements,
                minionSkinReplacements = info.MinionSkinReplacements,
            },
        };

        /// <summary>
        /// A square split by its diagonals into four triangles, coloured top, right, bottom and
        /// left in argument order.
        /// </summary>
        public static Sprite CreateSkinIcon(Color32 top, Color32 right, Color32 bottom, Color32 left)
        {
            const int size = 128;
            var pixels = new Color32[size * size];
            // Rows run bottom-up, as in the engine.
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    bool aboveRising = y > x, aboveFalling = y >= size - 1 - x;
                    pixels[y * size + x] = aboveRising ? (aboveFalling ? top : left) : (aboveFalling ? right : bottom);
                }
            var texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            texture.SetPixels32(pixels);
            texture.Apply();
            return new Sprite { texture = texture };
        }

        /// <summary>
        /// Appends the skin to the controller on the body's model; false where the body has none.
        /// </summary>
        public static bool AddSkinToCharacter(GameObject bodyPrefab, SkinDef skin)
        {
            var controller = bodyPrefab.GetComponent<ModelLocator>()?.modelTransform?.GetComponent<ModelSkinController>();
            if (controller == null) return false;
            controller.skins = controller.skins.Append(skin).ToArray();
            return true;
        }
    }
}
