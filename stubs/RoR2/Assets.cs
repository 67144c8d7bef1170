// Stand-in for the game's own assets: Commando body and display, monster bodies, the grenade, HGStandard, five effect prefabs; served by Addressables and loaded as the game's own content pack.
using System.Collections.Generic;
using EntityStates;
using KinematicCharacterController;
using RoR2.ContentManagement;
using RoR2.Projectile;
using RoR2.Skills;
using RoR2BepInExPack.GameAssetPathsBetter;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RoR2
{
    public static class GameAssets
    {
        public const string HGStandardName = "Hopoo Games/Deferred/Standard";
        public static Shader HGStandard;
        public static GameObject CommandoBody, CommandoDisplay, CommandoGrenadeProjectile, CommandoGrenadeGhost;
        public static GameObject LemurianBody, GolemBody, TitanBody;
        public static GameObject LoaderGroundSlam, HuntressBlinkEffect, MageIceExplosion, OmniExplosionVFXRoboBallBossDeath, ExplosionGolem;
        // The game's own content, loaded first at boot.
        public static readonly ContentPack BaseContent = new ContentPack { identifier = "RoR2.BaseContent" };
        static bool built;

        public static void Build()
        {
            if (built) return;
            built = true;
            bool was = Stubs.Engine.BuildingAssets;
            Stubs.Engine.BuildingAssets = true;
            try { BuildAll(); }
            finally { Stubs.Engine.BuildingAssets = was; }

            Addressables.Register(RoR2_Base_Shaders.HGStandard_shader, HGStandard);
            Addressables.Register(RoR2_Base_Commando.CommandoBody_prefab, CommandoBody);
            Addressables.Register(RoR2_Base_Commando.CommandoDisplay_prefab, CommandoDisplay);
            Addressables.Register(RoR2_Base_Commando.CommandoGrenadeProjectile_prefab, CommandoGrenadeProjectile);
            Addressables.Register(RoR2_Base_Loader.LoaderGroundSlam_prefab, LoaderGroundSlam);
            Addressables.Register(RoR2_Base_Huntress.HuntressBlinkEffect_prefab, HuntressBlinkEffect);
            Addressables.Register(RoR2_Base_Mage.MageIceExplosion_prefab, MageIceExplosion);
            Addressables.Register(RoR2_Base_RoboBallBoss.OmniExplosionVFXRoboBallBossDeath_prefab, OmniExplosionVFXRoboBallBossDeath);
            Addressables.Register(RoR2_Base_Golem.ExplosionGolem_prefab, ExplosionGolem);
        }

        static void BuildAll()
        {
            HGStandard = Shader.Register(HGStandardName);
            var pack = BaseContent;

            LoaderGroundSlam = Effect("LoaderGroundSlam", 1.5f);
            HuntressBlinkEffect = Effect("HuntressBlinkEffect", 1f);
            MageIceExplosion = Effect("MageIceExplosion", 2f);
            OmniExplosionVFXRoboBallBossDeath = Effect("OmniExplosionVFXRoboBallBossDeath", 3f);
            ExplosionGolem = Effect("ExplosionGolem", 2f);
            foreach (var e in new[] { LoaderGroundSlam, HuntressBlinkEffect, MageIceExplosion, OmniExplosionVFXRoboBallBossDeath, ExplosionGolem })
                pack.effectDefs.Add(new EffectDef(e));

            CommandoGrenadeGhost = new GameObject("CommandoGrenadeGhost");
            CommandoGrenadeGhost.AddComponent<ProjectileGhostController>();
            Renderer(CommandoGrenadeGhost.transform, "mdlCommandoGrenade", new Color(0.4f, 0.45f, 0.3f));
            CommandoGrenadeProjectile = Grenade();
            pack.projectilePrefabs.Add(CommandoGrenadeProjectile);

            CommandoBody = Body("CommandoBody", "COMMANDO_BODY", 110f, 33f, 1f, 12f, 7f, 15f, 1, 0f, 1f, 100f, 0.5f, 1.82f, false, true);
            CommandoSkills(CommandoBody, pack);
            CommandoDisplay = Display();
            LemurianBody = Body("LemurianBody", "LEMURIAN_BODY", 80f, 24f, 0f, 12f, 8f, 16f, 1, 0f, 0f, 100f, 0.6f, 2f, false, true);
            GolemBody = Body("GolemBody", "GOLEM_BODY", 480f, 144f, 0f, 20f, 5f, 10f, 1, 20f, 0f, 600f, 1.2f, 4.5f, false, true);
            TitanBody = Body("TitanBody", "TITAN_BODY", 2100f, 630f, 0f, 40f, 5f, 0f, 1, 20f, 0f, 1200f, 3f, 10f, true, false);
            pack.bodyPrefabs.Add(new[] { CommandoBody, LemurianBody, GolemBody, TitanBody });

            Language.SetString("COMMANDO_BODY_NAME", "Commando");
            Language.SetString("COMMANDO_BODY_SUBTITLE", "Soldier of Fortune");
            Language.SetString("COMMANDO_DESCRIPTION", "The Commando is a soldier with a pistol, a roll and a grenade.");
            Language.SetString("LEMURIAN_BODY_NAME", "Lemurian");
            Language.SetString("GOLEM_BODY_NAME", "Stone Golem");
            Language.SetString("TITAN_BODY_NAME", "Stone Titan");
            var commando = ScriptableObject.CreateInstance<SurvivorDef>();
            commando.name = commando.cachedName = "Commando";
            commando.bodyPrefab = CommandoBody;
            commando.displayPrefab = CommandoDisplay;
            commando.primaryColor = new Color(0.93f, 0.62f, 0.23f);
            commando.displayNameToken = "COMMANDO_BODY_NAME";
            commando.descriptionToken = "COMMANDO_DESCRIPTION";
            commando.desiredSortPosition = 1f;
            pack.survivorDefs.Add(commando);

            pack.entityStateTypes.Add(new[] { typeof(GenericCharacterMain), typeof(GenericCharacterDeath), typeof(Idle), typeof(StunState), typeof(FrozenState) });
            pack.buffDefs.Add(new[] { RoR2Content.Buffs.HiddenInvincibility, RoR2Content.Buffs.Slow80 });
        }

        // An effect prefab: EffectComponent (scaled), VFXAttributes, DestroyOnTimer, one renderer.
        static GameObject Effect(string name, float duration)
        {
            var go = new GameObject(name);
            go.AddComponent<EffectComponent>().applyScale = true;
            var vfx = go.AddComponent<VFXAttributes>();
            vfx.vfxPriority = VFXAttributes.VFXPriority.Always;
            vfx.vfxIntensity = VFXAttributes.VFXIntensity.Medium;
            go.AddComponent<DestroyOnTimer>().duration = duration;
            Renderer(go.transform, "Flash", Color.white, false);
            return go;
        }

        static Renderer Renderer(Transform parent, string name, Color color, bool skinned = false)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            Renderer r = skinned ? go.AddComponent<SkinnedMeshRenderer>() : (Renderer)go.AddComponent<MeshRenderer>();
            var mat = new Material(HGStandard) { name = "mat" + name };
            mat.SetColor("_Color", color);
            r.sharedMaterial = mat;
            if (!skinned) go.AddComponent<MeshFilter>();
            return r;
        }

        // The Commando's grenade: flies under gravity and explodes on impact.
        static GameObject Grenade()
        {
            var go = new GameObject("CommandoGrenadeProjectile") { layer = LayerIndex.projectile.intVal };
            go.AddComponent<NetworkIdentity>();
            go.AddComponent<ProjectileController>().ghostPrefab = CommandoGrenadeGhost;
            var simple = go.AddComponent<ProjectileSimple>();
            simple.desiredForwardSpeed = 40f;
            simple.lifetime = 5f;
            go.AddComponent<ProjectileDamage>();
            go.AddComponent<TeamFilter>();
            var boom = go.AddComponent<ProjectileImpactExplosion>();
            boom.blastRadius = 11f;
            boom.blastDamageCoefficient = 1f;
            boom.blastProcCoefficient = 1f;
            boom.falloffModel = BlastAttack.FalloffModel.None;
            boom.destroyOnWorld = true;
            boom.destroyOnEnemy = true;
            boom.lifetime = 5f;
            boom.impactEffect = ExplosionGolem;
            var rb = go.AddComponent<Rigidbody>();
            rb.useGravity = true;
            rb.mass = 1f;
            go.AddComponent<SphereCollider>().radius = 0.3f;
            return go;
        }

        // A character body: feet at the pivot, capsule center (0, height/2, 0), a model under ModelBase with one hurtbox.
        static GameObject Body(string name, string token, float health, float levelHealth, float regen, float damage, float speed, float jump,
            int jumps, float armor, float crit, float mass, float radius, float height, bool champion, bool freezable)
        {
            var go = new GameObject(name);
            go.AddComponent<NetworkIdentity>().localPlayerAuthority = true;
            var body = go.AddComponent<CharacterBody>();
            body.baseNameToken = token + "_NAME";
            body.subtitleNameToken = token + "_SUBTITLE";
            body.bodyColor = Color.gray;
            body.baseMaxHealth = health; body.levelMaxHealth = levelHealth;
            body.baseRegen = regen; body.levelRegen = regen * 0.2f;
            body.baseDamage = damage; body.levelDamage = damage * 0.2f;
            body.baseMoveSpeed = speed; body.levelMoveSpeed = 0f;
            body.baseAcceleration = 80f;
            body.baseJumpPower = jump; body.levelJumpPower = 0f;
            body.baseJumpCount = jumps;
            body.baseArmor = armor; body.levelArmor = 0f;
            body.baseCrit = crit; body.levelCrit = 0f;
            body.baseAttackSpeed = 1f; body.levelAttackSpeed = 0f;
            body.sprintingSpeedMultiplier = 1.45f;
            body.isChampion = champion;
            go.AddComponent<TeamComponent>();
            go.AddComponent<HealthComponent>();

            var capsule = go.AddComponent<CapsuleCollider>();
            capsule.radius = radius; capsule.height = height; capsule.center = new Vector3(0f, height * 0.5f, 0f); capsule.direction = 1;
            var rb = go.AddComponent<Rigidbody>();
            rb.isKinematic = true; rb.useGravity = false; rb.mass = mass;
            var kcm = go.AddComponent<KinematicCharacterMotor>();
            kcm.Capsule = capsule;
            kcm.SetCapsuleDimensions(radius, height, height * 0.5f);
            var motor = go.AddComponent<CharacterMotor>();
            motor.mass = mass;
            motor.airControl = 0.25f;
            motor.Motor = kcm;

            var modelBase = new GameObject("ModelBase").transform;
            modelBase.SetParent(go.transform, false);
            var model = new GameObject(name == "CommandoBody" ? "mdlCommandoDualies" : "mdl" + name.Replace("Body", "")).transform;
            model.SetParent(modelBase, false);
            var smr = (SkinnedMeshRenderer)Renderer(model, "mesh" + name.Replace("Body", ""), new Color(0.6f, 0.55f, 0.5f), true);
            var animator = model.gameObject.AddComponent<Animator>();
            var cm = model.gameObject.AddComponent<CharacterModel>();
            cm.body = body;
            cm.baseRendererInfos = new[] { new CharacterModel.RendererInfo { renderer = smr, defaultMaterial = smr.sharedMaterial,
                defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On, ignoreOverlays = false } };
            cm.mainSkinnedMeshRenderer = smr;
            var hurtGo = new GameObject("HurtBox") { layer = LayerIndex.entityPrecise.intVal };
            hurtGo.transform.SetParent(model, false);
            hurtGo.transform.localPosition = new Vector3(0f, height * 0.5f, 0f);
            var hurtCol = hurtGo.AddComponent<CapsuleCollider>();
            hurtCol.direction = 1; hurtCol.radius = radius * 0.9f; hurtCol.height = height * 0.95f;
            var hb = hurtGo.AddComponent<HurtBox>();
            hb.healthComponent = go.GetComponent<HealthComponent>();
            hb.isBullseye = true;
            var group = model.gameObject.AddComponent<HurtBoxGroup>();
            group.hurtBoxes = new[] { hb };
            group.mainHurtBox = hb;
            group.bullseyeCount = 1;
            hb.hurtBoxGroup = group;
            hb.indexInGroup = 0;
            var locator = go.AddComponent<ModelLocator>();
            locator.modelBaseTransform = modelBase;
            locator.modelTransform = model;

            var aim = new GameObject("AimOrigin").transform;
            aim.SetParent(go.transform, false);
            aim.localPosition = new Vector3(0f, height * 0.8f, 0f);
            body.aimOriginTransform = aim;
            var pivot = new GameObject("CameraPivot").transform;
            pivot.SetParent(go.transform, false);
            pivot.localPosition = new Vector3(0f, height * 0.9f, 0f);

            var dir = go.AddComponent<CharacterDirection>();
            dir.targetTransform = modelBase;
            dir.modelAnimator = animator;
            dir.turnSpeed = 720f;
            go.AddComponent<InputBankTest>();
            go.AddComponent<SkillLocator>();

            var bodyMachine = go.AddComponent<EntityStateMachine>();
            bodyMachine.customName = "Body";
            bodyMachine.initialStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
            bodyMachine.mainStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
            var weaponMachine = go.AddComponent<EntityStateMachine>();
            weaponMachine.customName = "Weapon";
            weaponMachine.initialStateType = new SerializableEntityStateType(typeof(Idle));
            weaponMachine.mainStateType = new SerializableEntityStateType(typeof(Idle));
            var death = go.AddComponent<CharacterDeathBehavior>();
            death.deathState = new SerializableEntityStateType(typeof(GenericCharacterDeath));
            death.deathStateMachine = bodyMachine;
            var hurt = go.AddComponent<SetStateOnHurt>();
            hurt.canBeFrozen = freezable;
            hurt.canBeStunned = true;
            hurt.canBeHitStunned = !champion;

            var camParams = ScriptableObject.CreateInstance<CharacterCameraParams>();
            camParams.name = "ccp" + name;
            camParams.data.minPitch = -70f; camParams.data.maxPitch = 70f; camParams.data.wallCushion = 0.1f;
            camParams.data.pivotVerticalOffset = 0f;
            camParams.data.idealLocalCameraPos = new Vector3(0f, 0f, -10f);
            go.AddComponent<CameraTargetParams>().cameraParams = camParams;
            return go;
        }

        // Four plain one-variant families; the Commando's skills only enter Idle on the Weapon machine.
        static void CommandoSkills(GameObject bodyPrefab, ContentPack pack)
        {
            var locator = bodyPrefab.GetComponent<SkillLocator>();
            string[] ids = { "FirePistol", "FireFMJ", "Roll", "ThrowGrenade" };
            string[] names = { "Double Tap", "Phase Round", "Tactical Dive", "Frag Grenade" };
            var slots = new GenericSkill[4];
            for (int i = 0; i < 4; i++)
            {
                var s = ScriptableObject.CreateInstance<SkillDef>();
                s.name = s.skillName = "Commando" + ids[i];
                s.skillNameToken = "COMMANDO_" + ids[i].ToUpperInvariant() + "_NAME";
                s.skillDescriptionToken = "COMMANDO_" + ids[i].ToUpperInvariant() + "_DESCRIPTION";
                Language.SetString(s.skillNameToken, names[i]);
                Language.SetString(s.skillDescriptionToken, names[i] + ".");
                s.activationState = new SerializableEntityStateType(typeof(Idle));
                s.activationStateMachineName = "Weapon";
                s.interruptPriority = InterruptPriority.Any;
                s.baseRechargeInterval = i == 0 ? 0f : 4f;
                s.baseMaxStock = 1; s.rechargeStock = 1; s.requiredStock = 1; s.stockToConsume = 1;
                s.fullRestockOnAssign = true;
                s.icon = Sprite.Create(new Texture2D(128, 128, TextureFormat.RGBA32, false), new Rect(0f, 0f, 128f, 128f), new Vector2(0.5f, 0.5f));
                var family = ScriptableObject.CreateInstance<SkillFamily>();
                family.name = "Commando" + ids[i] + "Family";
                family.variants = new[] { new SkillFamily.Variant { skillDef = s, viewableNode = new ViewablesCatalog.Node(s.skillNameToken, false, null) } };
                var slot = bodyPrefab.AddComponent<GenericSkill>();
                slot._skillFamily = family;
                slot.skillName = ids[i];
                slots[i] = slot;
                pack.skillDefs.Add(s);
                pack.skillFamilies.Add(family);
            }
            locator.primary = slots[0]; locator.secondary = slots[1]; locator.utility = slots[2]; locator.special = slots[3];
        }

        // The lobby display: a root with the model (CharacterModel) as a child.
        static GameObject Display()
        {
            var go = new GameObject("CommandoDisplay");
            var model = new GameObject("mdlCommandoDualies");
            model.transform.SetParent(go.transform, false);
            var smr = (SkinnedMeshRenderer)Renderer(model.transform, "meshCommando", new Color(0.6f, 0.55f, 0.5f), true);
            model.AddComponent<Animator>();
            var cm = model.AddComponent<CharacterModel>();
            cm.baseRendererInfos = new[] { new CharacterModel.RendererInfo { renderer = smr, defaultMaterial = smr.sharedMaterial,
                defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On } };
            cm.mainSkinnedMeshRenderer = smr;
            return go;
        }
    }
}
