// Stand-in for RoR2's model side of a body: model locator, character model, skins, hurtboxes and camera parameters.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform, modelBaseTransform;
        public bool autoUpdateModelTransform = true, dontDetatchFromParent = true, noCorpse, dontReleaseModelOnDeath;
        public GameObject modelObject => modelTransform ? modelTransform.gameObject : null;
    }

    public class CharacterModel : MonoBehaviour
    {
        [Serializable]
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays, hideOnDeath;
        }

        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
        public SkinnedMeshRenderer mainSkinnedMeshRenderer;
        public bool autoPopulateLightInfos = true;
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
        public SkinDef[] baseSkins = new SkinDef[0];
        public int skinIndex;

        // Path of t below root ("" for root itself), or null when t is not under it.
        private static string PathUnder(Transform root, Transform t)
        {
            var parts = new List<string>();
            for (; t != null; t = t.parent)
            {
                if (t == root) { parts.Reverse(); return string.Join("/", parts); }
                parts.Add(t.name);
            }
            return null;
        }

        // The renderer in modelObject that sits where `r` sits under rootObject (same path, same index among its
        // renderers); by name when r is not under rootObject.
        private Renderer Counterpart(GameObject modelObject, Renderer r)
        {
            string path = rootObject ? PathUnder(rootObject.transform, r.transform) : null;
            Transform at = path == null ? null : path.Length == 0 ? modelObject.transform : modelObject.transform.Find(path);
            if (at == null)
                at = modelObject.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == r.transform.name);
            if (at == null) return null;
            var mine = r.GetComponents<Renderer>();
            var theirs = at.GetComponents<Renderer>();
            int i = Array.IndexOf(mine, r);
            return i >= 0 && i < theirs.Length ? theirs[i] : theirs.FirstOrDefault();
        }

        // Each renderer info's material goes onto the renderer at the same relative path under modelObject,
        // and into that model's CharacterModel renderer infos.
        public void Apply(GameObject modelObject)
        {
            if (!modelObject) return;
            foreach (var b in baseSkins ?? new SkinDef[0]) if (b && b != this) b.Apply(modelObject);
            if (!skinDefParams || skinDefParams.rendererInfos == null) return;
            var cm = modelObject.GetComponent<CharacterModel>();
            foreach (var info in skinDefParams.rendererInfos)
            {
                if (!info.renderer) continue;
                Renderer target = Counterpart(modelObject, info.renderer);
                if (!target) continue;
                target.sharedMaterial = info.defaultMaterial;
                if (!cm || cm.baseRendererInfos == null) continue;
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
        public CharacterModel characterModel;
        public int currentSkinIndex = -1;

        private CharacterBody Body
        {
            get
            {
                var cm = characterModel ? characterModel : GetComponent<CharacterModel>();
                if (cm && cm.body) return cm.body;
                var b = GetComponentInParent<CharacterBody>();
                return b ? b : null;
            }
        }

        // A body's model shows the body's skin from the start.
        private void Start()
        {
            var b = Body;
            if (b && currentSkinIndex != (int)b.skinIndex && skins != null && b.skinIndex < skins.Length) ApplySkin((int)b.skinIndex);
        }

        public void ApplySkin(int skinIndex)
        {
            if (skins == null || skinIndex < 0 || skinIndex >= skins.Length || !skins[skinIndex]) return;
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
        public void SetHurtboxesActive(bool active) { foreach (var h in hurtBoxes) if (h) h.gameObject.SetActive(active); }
    }

    public class HurtBox : MonoBehaviour
    {
        public enum DamageModifier { Normal, SniperTarget, Weak, Barrier }
        public HealthComponent healthComponent;
        public bool isBullseye, isSniperTarget;
        public HurtBoxGroup hurtBoxGroup;
        public int indexInGroup = -1;
        public DamageModifier damageModifier;
        public Collider collider => GetComponent<Collider>();
        public TeamIndex teamIndex
        {
            get
            {
                if (!healthComponent) return TeamIndex.None;
                var b = healthComponent.body;
                var t = b ? b.teamComponent : healthComponent.GetComponent<TeamComponent>();
                return t ? t.teamIndex : TeamIndex.None;
            }
        }
        public Vector3 center => collider ? collider.bounds.center : transform.position;
    }

    [Serializable]
    public struct CharacterCameraParamsData
    {
        public float minPitch, maxPitch, wallCushion, pivotVerticalOffset;
        public Vector3 idealLocalCameraPos;
    }

    public class CharacterCameraParams : ScriptableObject
    {
        public CharacterCameraParamsData data = new CharacterCameraParamsData
        {
            minPitch = -70f, maxPitch = 70f, wallCushion = 0.1f, pivotVerticalOffset = 1.6f, idealLocalCameraPos = new Vector3(0f, 0f, -10f),
        };
    }

    public class CameraTargetParams : MonoBehaviour
    {
        public CharacterCameraParams cameraParams;
        public Transform cameraPivotTransform;
    }
}
