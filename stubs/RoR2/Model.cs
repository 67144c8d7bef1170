// Stand-in for RoR2's model side of a body: model locator, character model, skins, hurtboxes and camera parameters.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform, modelBaseTransform;
    }

    public class CharacterModel : MonoBehaviour
    {
        [Serializable]
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
        }

        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
        public SkinnedMeshRenderer mainSkinnedMeshRenderer;
    }

    public class SkinDefParams : ScriptableObject
    {
        public CharacterModel.RendererInfo[] rendererInfos = new CharacterModel.RendererInfo[0];
    }

    public class SkinDef : ScriptableObject
    {
        public string nameToken;
        public Sprite icon;
        public GameObject rootObject;
        public SkinDefParams skinDefParams;

        // Each renderer info's material goes onto the renderer at the same relative path (and the same index among
        // that object's renderers) under modelObject, and into that model's CharacterModel renderer infos.
        public void Apply(GameObject modelObject)
        {
            var cm = modelObject.GetComponent<CharacterModel>();
            // Only renderer materials are applied here, unlike the game's SkinDef, which also
            // replaces meshes and switches objects on or off as the skin lists.
            foreach (var info in skinDefParams.rendererInfos)
            {
                var parts = new List<string>();
                for (var t = info.renderer.transform; t != rootObject.transform; t = t.parent) parts.Insert(0, t.name);
                var at = parts.Count == 0 ? modelObject.transform : modelObject.transform.Find(string.Join("/", parts));
                if (!at) continue;
                var target = at.GetComponents<Renderer>()[Array.IndexOf(info.renderer.GetComponents<Renderer>(), info.renderer)];
                target.sharedMaterial = info.defaultMaterial;
                if (!cm) continue;
                for (int i = 0; i < cm.baseRendererInfos.Length; i++)
                    if (cm.baseRendererInfos[i].renderer == target)
                    {
                        cm.baseRendererInfos[i].defaultMaterial = info.defaultMaterial;
                        cm.baseRendererInfos[i].defaultShadowCastingMode = info.defaultShadowCastingMode;
                        cm.baseRendererInfos[i].ignoreOverlays = info.ignoreOverlays;
                    }
            }
        }
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];
        public int currentSkinIndex = -1;

        private CharacterBody Body { get { var cm = GetComponent<CharacterModel>(); return cm && cm.body ? cm.body : GetComponentInParent<CharacterBody>(); } }

        // A body's model shows the body's skin from the start.
        private void Start()
        {
            var b = Body;
            if (b && currentSkinIndex != (int)b.skinIndex && b.skinIndex < skins.Length) ApplySkin((int)b.skinIndex);
        }

        public void ApplySkin(int skinIndex)
        {
            if (skinIndex < 0 || skinIndex >= skins.Length) return;
            skins[skinIndex].Apply(gameObject);
            currentSkinIndex = skinIndex;
            var b = Body;
            if (!b) return;
            b.skinIndex = (uint)skinIndex;
            b.RecalculateStats();
        }
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = new HurtBox[0];
        public HurtBox mainHurtBox;
        public int bullseyeCount;
    }

    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent;
        public bool isBullseye, isSniperTarget;
        public HurtBoxGroup hurtBoxGroup;
        public int indexInGroup = -1;
        public TeamIndex teamIndex => TeamComponent.GetObjectTeam(healthComponent ? healthComponent.gameObject : null);
    }

    [Serializable]
    public struct CharacterCameraParamsData
    {
        public float minPitch, maxPitch, wallCushion, pivotVerticalOffset;
        public Vector3 idealLocalCameraPos;
    }

    public class CharacterCameraParams : ScriptableObject
    {
        public CharacterCameraParamsData data;
    }

    public class CameraTargetParams : MonoBehaviour
    {
        public CharacterCameraParams cameraParams;
    }
}
