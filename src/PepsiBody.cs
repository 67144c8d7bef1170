/*
 * Builds the playable body by cloning the Commando body, hiding its mesh and hurtboxes, and
 * putting the mod's visual, collider, hurtbox, aim point and camera at a size set by the config
 * scales. It also attaches the mod's components, sets the main and death states and base stats,
 * then builds a lobby display from the Commando display. Skins are built last, one per material
 * entry for the body, and mirrored onto the display. Initialize returns false if either Commando
 * prefab fails to load, and only registers the body once all steps are done. IsPepsiman and
 * IsUltimate are read by other code to tell this body and its ultimate skins apart.
 */
using EntityStates;
using KinematicCharacterController;
using R2API;
using RoR2;
using RoR2BepInExPack.GameAssetPathsBetter;
using System.Linq;
using UnityEngine;

namespace PepsimanSurvivor
{
    internal static class PepsiBody
    {
        /// <summary>
        /// Null until Initialize has cloned it, and IsPepsiman returns false while it is null.
        /// </summary>
        internal static GameObject BodyPrefab;
        internal static GameObject DisplayPrefab;
        internal const string VisualName = "PepsimanVisual";
        internal static readonly Color BodyColor = new Color(0.05f, 0.25f, 0.75f);

        /// <summary>
        /// Indexed by the same position as PepsiAssets.Skins, so it needs at least as many entries
        /// as that list.
        /// </summary>
        static readonly string[] SkinTitles =
        {
            "Pepsi", "Coke", "7 UP", "Mountain Dew", "Reverse",
            "Starbucks", "Fanta", "Sierra Mist", "Brisk", "Monster",
            "Grape Soda", "PEPSI MAX", "INVERT", "T-1000", "GOLDEN EXPERIENCE"
        };

        internal static bool Initialize()
        {
            var commando = PepsiAssets.Load<GameObject>(RoR2_Base_Commando.CommandoBody_prefab);
            if (commando == null) { Log.Error("CommandoBody missing"); return false; }
            // The true argument registers the clone for networking, unlike the lobby display
            // clone.
            BodyPrefab = PrefabAPI.InstantiateClone(commando, "PepsimanBody", true);

            var body = BodyPrefab.GetComponent<CharacterBody>();
            var model = BodyPrefab.GetComponent<ModelLocator>();
            var charDir = BodyPrefab.GetComponent<CharacterDirection>();

            // our visual sits where the vanilla mesh was
            var original = model.modelTransform;
            if (original != null)
            {
                // kept in the hierarchy, with its renderers off and the object inactive
                foreach (var r in original.GetComponentsInChildren<Renderer>(true))
                    r.enabled = false;
                original.gameObject.SetActive(false);
            }
            var root = new GameObject("PepsimanModelRoot");
            var modelTransform = root.transform;
            // Passing false keeps the local offset at zero, so the new root sits exactly on the
            // model base.
            modelTransform.SetParent(model.modelBaseTransform, false);
            var visual = Object.Instantiate(PepsiAssets.Visual, modelTransform);
            visual.name = VisualName;
            visual.transform.localPosition = Vector3.zero;
            visual.transform.localRotation = Quaternion.identity;
            visual.transform.localScale = Vector3.one * PepsiConfig.ModelScale.Value;
            // Pointing the locator at the new root makes the game's model lookups find the new
            // root; the skin controller and character model are added there too.
            model.modelTransform = modelTransform;

            var anim = visual.GetComponent<Animator>();
            // Movement comes from the character motor and not from animation, and AlwaysAnimate
            // keeps the animator running while off-screen.
            anim.applyRootMotion = false;
            anim.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            if (charDir != null)
            {
                // Turning now rotates the model base directly, without root rotation or root
                // motion from the animator.
                charDir.targetTransform = model.modelBaseTransform;
                charDir.overrideAnimatorForwardTransform = null;
                charDir.rootMotionAccumulator = null;
                charDir.modelAnimator = anim;
                charDir.driveFromRootRotation = false;
                charDir.turnSpeed = 900f;
            }

            var capsule = BodyPrefab.GetComponent<CapsuleCollider>();
            if (capsule != null)
            {
                float s = PepsiConfig.S;
                // left is the capsule's bottom, kept so the feet stay on the ground after
                // resizing.
                float left = capsule.center.y - capsule.height * 0.5f;
                // Clamp uses the vanilla size as its minimum, so the capsule only grows: at S = 2
                // the radius becomes 0.8 and the height 3.5, both under their caps of 0.9 and 4,
                // unless the vanilla size is already larger.
                capsule.radius = Mathf.Clamp(0.4f * s, capsule.radius, 0.9f);
                capsule.height = Mathf.Clamp(1.75f * s, capsule.height, 4f);
                // Example: with the bottom at 0 and a height of 3.5, the center moves to 1.75.
                capsule.center = new Vector3(0, left + capsule.height * 0.5f, 0);
                var motor = BodyPrefab.GetComponent<KinematicCharacterMotor>();
                // The kinematic motor keeps its own capsule size, so it is set to match the
                // collider.
                if (motor != null) motor.SetCapsuleDimensions(capsule.radius, capsule.height, capsule.center.y);
            }

            HurtBox(root.transform, original, body);
            CameraAndAim(body);

            CharacterModel(root, body);

            // Added to the prefab, so each spawned body gets its own copy of each component.
            BodyPrefab.AddComponent<PepsiAnimator>();
            BodyPrefab.AddComponent<PepsiMeter>();
            BodyPrefab.AddComponent<PepsiMax>();
            BodyPrefab.AddComponent<PepsiBreakWatcher>();
            BodyPrefab.AddComponent<PepsiAura>();
            BodyPrefab.AddComponent<PepsiThemeEmitter>();

            // plain main state for the body machine, and a death state of his own
            foreach (var esm in BodyPrefab.GetComponents<EntityStateMachine>())
                if (esm.customName == "Body") esm.initialStateType = new SerializableEntityStateType(typeof(EntityStates.GenericCharacterMain));
            var death = BodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (death != null)
            {
                death.deathState = new SerializableEntityStateType(typeof(PepsiDeath));
                // The death state is registered with the content list, alongside the body.
                Content.States.Add(typeof(PepsiDeath));
            }

            // base stats; speed and jump grow with the model scale
            body.baseNameToken = "PEPSIMAN_NAME";
            body.subtitleNameToken = "PEPSIMAN_SUBTITLE";
            body.bodyColor = BodyColor;
            body.baseMaxHealth = 160;
            body.levelMaxHealth = 48;
            body.baseRegen = 2.5f;
            body.levelRegen = 0.5f;
            body.baseDamage = 13;
            body.levelDamage = 2.6f;
            // At S = 1 this is 8.5 × 1.85 = 15.725, and at S = 2 it is 9.3 × 1.85 = 17.205; jump
            // power goes from 18 to 20.5 across the same range.
            body.baseMoveSpeed = (8.5f + 0.8f * (PepsiConfig.S - 1f)) * 1.85f;
            body.baseAcceleration = 160;
            body.baseJumpPower = 18 + 2.5f * (PepsiConfig.S - 1f);
            body.baseJumpCount = 2;
            body.baseArmor = 20;
            body.baseCrit = 5;
            body.sprintingSpeedMultiplier = 1.6f;
            // Falls back to the Combo icon, and keeps the cloned portrait if both are missing.
            var portrait = PepsiIcons.Get("Portrait") ?? PepsiIcons.Get("Combo");
            if (portrait != null) body.portraitIcon = portrait.texture;

            // A failed display returns before the body is added to the content, so the body is not
            // registered at all.
            if (!Display()) return false;

            Skins(root, DisplayPrefab.transform.Find("PepsimanDisplayRoot")?.gameObject);

            Content.Bodies.Add(BodyPrefab);
            return true;
        }

        // one hurtbox of our own replaces the vanilla ones
        static void HurtBox(Transform root, Transform vanilla, CharacterBody body)
        {
            if (vanilla != null)
            {
                // Vanilla hurtboxes are switched off and their groups destroyed right away, so the
                // only group left is the new one on the root.
                foreach (var h in vanilla.GetComponentsInChildren<HurtBox>(true)) h.gameObject.SetActive(false);
                foreach (var g in vanilla.GetComponentsInChildren<HurtBoxGroup>(true)) Object.DestroyImmediate(g);
            }
            var go = new GameObject("PepsimanHurtBox") { layer = LayerIndex.entityPrecise.intVal };
            go.transform.SetParent(root, false);
            float s = PepsiConfig.ModelScale.Value;
            // The capsule stands on the Y axis (direction 1), centered at 0.95·s with height
            // 1.85·s, so at s = 1 it runs from about 0.025 to 1.875.
            go.transform.localPosition = new Vector3(0, 0.95f * s, 0);
            var c = go.AddComponent<CapsuleCollider>();
            c.direction = 1;
            c.radius = 0.35f * s;
            c.height = 1.85f * s;
            var hb = go.AddComponent<HurtBox>();
            hb.healthComponent = body.GetComponent<HealthComponent>();
            hb.isBullseye = true;
            hb.isSniperTarget = true;
            // The single hurtbox is both the main box and the only bullseye, at index 0.
            var group = root.gameObject.AddComponent<HurtBoxGroup>();
            group.hurtBoxes = new[] { hb };
            group.mainHurtBox = hb;
            group.bullseyeCount = 1;
            hb.hurtBoxGroup = group;
            hb.indexInGroup = 0;
        }

        // aim origin and camera pivot at the scaled height
        static void CameraAndAim(CharacterBody body)
        {
            float s = PepsiConfig.ModelScale.Value;
            var aim = PepsiAssets.FindDeep(BodyPrefab.transform, "AimOrigin");
            // Creates an aim origin when the clone has none, so aimOriginTransform is always set.
            if (aim == null)
            {
                aim = new GameObject("AimOrigin").transform;
                aim.SetParent(BodyPrefab.transform, false);
            }
            aim.localPosition = new Vector3(0, 1.45f * s, 0);
            body.aimOriginTransform = aim;
            var pivot = PepsiAssets.FindDeep(BodyPrefab.transform, "CameraPivot");
            if (pivot != null) pivot.localPosition = new Vector3(0, 1.6f * s, 0);

            var ctp = BodyPrefab.GetComponent<CameraTargetParams>();
            // Only models bigger than 1.2 get new camera params; smaller ones keep the cloned
            // Commando camera.
            if (ctp != null && s > 1.2f)
            {
                var p = ScriptableObject.CreateInstance<CharacterCameraParams>();
                p.name = "ccpPepsiman";
                p.data.minPitch = -70;
                p.data.maxPitch = 70;
                p.data.wallCushion = 0.1f;
                p.data.pivotVerticalOffset = 0.0f;
                // the camera pulls back further as the model grows
                p.data.idealLocalCameraPos = new Vector3(0, 0.6f, -6.5f - 3f * s);
                ctp.cameraParams = p;
            }
        }

        // every skinned mesh gets the material and a renderer info of its own
        static CharacterModel.RendererInfo[] Renderers(GameObject root, Material mat, out SkinnedMeshRenderer main)
        {
            main = null;
            var renderers = root.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            var infos = new CharacterModel.RendererInfo[renderers.Length];
            for (int i = 0; i < renderers.Length; i++)
            {
                // defaultMaterial is read after this assignment, so it is the given material, or
                // the renderer's own when mat is null.
                if (mat != null) renderers[i].sharedMaterial = mat;
                infos[i] = new CharacterModel.RendererInfo
                {
                    renderer = renderers[i],
                    defaultMaterial = renderers[i].sharedMaterial,
                    defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                    ignoreOverlays = false
                };
                // The first skinned mesh found becomes the main renderer; with none, main stays
                // null and the array is empty.
                if (main == null) main = renderers[i];
            }
            return infos;
        }

        static void CharacterModel(GameObject root, CharacterBody body)
        {
            var cm = root.GetComponent<CharacterModel>() ?? root.AddComponent<CharacterModel>();
            cm.body = body;
            // The first skin's material is the body's default look.
            cm.baseRendererInfos = Renderers(root, PepsiAssets.Skins[0].mat, out var main);
            cm.mainSkinnedMeshRenderer = main;
        }

        // the lobby shows a bare model with its own lobby animation
        static bool Display()
        {
            var commando = PepsiAssets.Load<GameObject>(RoR2_Base_Commando.CommandoDisplay_prefab);
            if (commando == null) { Log.Error("CommandoDisplay missing"); return false; }
            // The lobby clone is not network-registered, and its old character model is only
            // deactivated.
            DisplayPrefab = PrefabAPI.InstantiateClone(commando, "PepsimanDisplay", false);
            var old = DisplayPrefab.GetComponentInChildren<CharacterModel>(true);
            if (old) old.gameObject.SetActive(false);
            var root = new GameObject("PepsimanDisplayRoot");
            root.transform.SetParent(DisplayPrefab.transform, false);
            var visual = Object.Instantiate(PepsiAssets.Visual, root.transform);
            visual.name = VisualName;
            visual.transform.localRotation = Quaternion.identity;
            visual.transform.localScale = Vector3.one * PepsiConfig.LobbyScale.Value;
            var anim = visual.GetComponent<Animator>();
            if (anim != null) { anim.applyRootMotion = false; anim.cullingMode = AnimatorCullingMode.AlwaysAnimate; }
            // The lobby visual uses its own scale and a lobby animation component.
            visual.AddComponent<PepsiLobbyAnim>();
            var cm = root.AddComponent<CharacterModel>();
            cm.baseRendererInfos = Renderers(root, PepsiAssets.Skins[0].mat, out var main);
            cm.mainSkinnedMeshRenderer = main;
            return true;
        }

        // one skin per material, mirrored onto the lobby display
        static void Skins(GameObject bodyRoot, GameObject displayRoot)
        {
            var cm = bodyRoot.GetComponent<CharacterModel>();
            var skins = new SkinDef[PepsiAssets.Skins.Count];
            for (int i = 0; i < skins.Length; i++)
            {
                var (tag, mat, ult) = PepsiAssets.Skins[i];
                var p = ScriptableObject.CreateInstance<SkinDefParams>();
                p.name = "PepsimanSkinParams" + tag;
                // Each skin keeps the base renderer infos and only swaps their material.
                p.rendererInfos = cm.baseRendererInfos.Select(ri => { ri.defaultMaterial = mat; return ri; }).ToArray();

                var skin = ScriptableObject.CreateInstance<SkinDef>();
                skin.name = "PepsimanSkin" + tag;
                skin.nameToken = "PEPSIMAN_SKIN_" + tag.ToUpperInvariant();
                skin.icon = PepsiIcons.Swatch(mat, ult);
                skin.rootObject = bodyRoot;
                skin.skinDefParams = p;
                // Ultimate entries get a suffix on their display name.
                LanguageAPI.Add(skin.nameToken, SkinTitles[i] + (ult ? "  (ultimate mode)" : ""));
                skins[i] = skin;
            }
            bodyRoot.AddComponent<ModelSkinController>().skins = skins;
            if (displayRoot != null)
            {
                var dcm = displayRoot.GetComponent<CharacterModel>();
                var dskins = skins.Select(s =>
                {
                    var p2 = ScriptableObject.CreateInstance<SkinDefParams>();
                    // The display skin takes its material from the body skin's first renderer
                    // info, so the body model needs at least one skinned mesh.
                    p2.rendererInfos = dcm.baseRendererInfos.Select(ri => { ri.defaultMaterial = s.skinDefParams.rendererInfos[0].defaultMaterial; return ri; }).ToArray();
                    var d = ScriptableObject.CreateInstance<SkinDef>();
                    d.nameToken = s.nameToken;
                    d.icon = s.icon;
                    d.rootObject = displayRoot;
                    d.skinDefParams = p2;
                    return d;
                }).ToArray();
                displayRoot.AddComponent<ModelSkinController>().skins = dskins;
            }
        }

        /// <summary>
        /// The body index is looked up again on every call.
        /// </summary>
        internal static bool IsPepsiman(CharacterBody b) =>
            b != null && BodyPrefab != null && b.bodyIndex == BodyCatalog.FindBodyIndex(BodyPrefab);

        /// <summary>
        /// Relies on the ultimate skins coming last in PepsiAssets.Skins, from FirstUltimate
        /// onward.
        /// </summary>
        internal static bool IsUltimate(CharacterBody b) => IsPepsiman(b) && b.skinIndex >= PepsiAssets.FirstUltimate;
    }
}
