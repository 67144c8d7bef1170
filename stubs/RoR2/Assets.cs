// Stand-in for the game's own assets: Commando body and display, monster bodies, the grenade, HGStandard, five effect prefabs; served by Addressables and loaded as the game's own content pack.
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
        static Shader HGStandard;
        static readonly Color Skin = new Color(0.6f, 0.55f, 0.5f);
        // The game's own content, loaded first at boot.
        public static readonly ContentPack BaseContent = new ContentPack { identifier = "RoR2.BaseContent" };

        public static void Build()
        {
            Stubs.Engine.BuildingAssets = true;
            var pack = BaseContent;
            HGStandard = Shader.Register("Hopoo Games/Deferred/Standard");
            Addressables.Register(RoR2_Base_Shaders.HGStandard_shader, HGStandard);

            (string key, float duration)[] effects = { (RoR2_Base_Loader.LoaderGroundSlam_prefab, 1.5f), (RoR2_Base_Huntress.HuntressBlinkEffect_prefab, 1f),
                (RoR2_Base_Mage.MageIceExplosion_prefab, 2f), (RoR2_Base_RoboBallBoss.OmniExplosionVFXRoboBallBossDeath_prefab, 3f), (RoR2_Base_Golem.ExplosionGolem_prefab, 2f) };
            GameObject explosionGolem = null;
            foreach (var (key, duration) in effects)
            {
                // An effect prefab named as its key's file: EffectComponent (scaled), VFXAttributes, DestroyOnTimer, one renderer.
                var go = new GameObject(System.IO.Path.GetFileNameWithoutExtension(key));
                go.AddComponent<EffectComponent>().applyScale = true;
                go.AddComponent<VFXAttributes>();
                go.AddComponent<DestroyOnTimer>().duration = duration;
                // A single renderer whose MeshFilter gets no mesh; the game's effect prefabs also
                // carry particle systems, lights and sounds.
                Renderer(go.transform, "Flash", Color.white, false);
                pack.effectDefs.Add(new EffectDef(go));
                Addressables.Register(key, go);
                explosionGolem = go;
            }

            var grenade = Grenade(explosionGolem);
            pack.projectilePrefabs.Add(grenade);
            Addressables.Register(RoR2_Base_Commando.CommandoGrenadeProjectile_prefab, grenade);

            var commandoBody = Body("CommandoBody", 110f, 33f, 1f, 12f, 7f, 15f, 0f, 1f, 100f, 0.5f, 1.82f, false);
            CommandoSkills(commandoBody, pack);
            var commandoDisplay = new GameObject("CommandoDisplay");
            Model(commandoDisplay.transform, "mdlCommandoDualies", "meshCommando");
            Addressables.Register(RoR2_Base_Commando.CommandoBody_prefab, commandoBody);
            Addressables.Register(RoR2_Base_Commando.CommandoDisplay_prefab, commandoDisplay);
            pack.bodyPrefabs.Add(new[] { commandoBody,
                Body("LemurianBody", 80f, 24f, 0f, 12f, 8f, 16f, 0f, 0f, 100f, 0.6f, 2f, false),
                Body("GolemBody", 480f, 144f, 0f, 20f, 5f, 10f, 20f, 0f, 600f, 1.2f, 4.5f, false),
                Body("TitanBody", 2100f, 630f, 0f, 40f, 5f, 0f, 20f, 0f, 1200f, 3f, 10f, true) });

            foreach (var (token, text) in new[] { ("COMMANDO_BODY_NAME", "Commando"), ("COMMANDO_BODY_SUBTITLE", "Soldier of Fortune"),
                ("COMMANDO_DESCRIPTION", "The Commando is a soldier with a pistol, a roll and a grenade."),
                ("LEMURIAN_BODY_NAME", "Lemurian"), ("GOLEM_BODY_NAME", "Stone Golem"), ("TITAN_BODY_NAME", "Stone Titan") })
                Language.SetString(token, text);
            var commando = ScriptableObject.CreateInstance<SurvivorDef>();
            commando.name = commando.cachedName = "Commando";
            commando.bodyPrefab = commandoBody; commando.displayPrefab = commandoDisplay;
            commando.displayNameToken = "COMMANDO_BODY_NAME"; commando.descriptionToken = "COMMANDO_DESCRIPTION";
            commando.desiredSortPosition = 1f;
            pack.survivorDefs.Add(commando);

            // Five state types here, and two buffs on the next line, where the game's content
            // registers far more of each.
            pack.entityStateTypes.Add(new[] { typeof(GenericCharacterMain), typeof(GenericCharacterDeath), typeof(Idle), typeof(StunState), typeof(FrozenState) });
            pack.buffDefs.Add(new[] { RoR2Content.Buffs.HiddenInvincibility, RoR2Content.Buffs.Slow80 });
            Stubs.Engine.BuildingAssets = false;
        }

        static Renderer Renderer(Transform parent, string name, Color color, bool skinned)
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

        // A model under parent: one skinned mesh, an Animator and a CharacterModel.
        static CharacterModel Model(Transform parent, string name, string mesh)
        {
            var model = new GameObject(name);
            model.transform.SetParent(parent, false);
            var smr = (SkinnedMeshRenderer)Renderer(model.transform, mesh, Skin, true);
            model.AddComponent<Animator>();
            var cm = model.AddComponent<CharacterModel>();
            cm.baseRendererInfos = new[] { new CharacterModel.RendererInfo { renderer = smr, defaultMaterial = smr.sharedMaterial,
                defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On } };
            return cm;
        }

        static Transform Child(Transform parent, string name, float y)
        {
            var t = new GameObject(name).transform;
            t.SetParent(parent, false);
            t.localPosition = new Vector3(0f, y, 0f);
            return t;
        }

        // The Commando's grenade: flies under gravity and explodes on impact.
        static GameObject Grenade(GameObject impactEffect)
        {
            var ghost = new GameObject("CommandoGrenadeGhost");
            ghost.AddComponent<ProjectileGhostController>();
            Renderer(ghost.transform, "mdlCommandoGrenade", new Color(0.4f, 0.45f, 0.3f), false);
            var go = new GameObject("CommandoGrenadeProjectile") { layer = LayerIndex.projectile.intVal };
            go.AddComponent<NetworkIdentity>();
            go.AddComponent<ProjectileController>().ghostPrefab = ghost;
            var simple = go.AddComponent<ProjectileSimple>();
            simple.desiredForwardSpeed = 40f; simple.lifetime = 5f;
            go.AddComponent<ProjectileDamage>();
            go.AddComponent<TeamFilter>();
            var boom = go.AddComponent<ProjectileImpactExplosion>();
            boom.blastRadius = 11f; boom.blastDamageCoefficient = boom.blastProcCoefficient = 1f; boom.falloffModel = BlastAttack.FalloffModel.None;
            boom.destroyOnWorld = boom.destroyOnEnemy = true; boom.lifetime = 5f; boom.impactEffect = impactEffect;
            var rb = go.AddComponent<Rigidbody>();
            rb.useGravity = true; rb.mass = 1f;
            go.AddComponent<SphereCollider>().radius = 0.3f;
            return go;
        }

        // A character body: feet at the pivot, capsule center (0, height/2, 0), a model under ModelBase with one hurtbox.
        // "CommandoBody" has the tokens COMMANDO_BODY_NAME and _SUBTITLE; champions can't be frozen.
        static GameObject Body(string name, float health, float levelHealth, float regen, float damage, float speed, float jump,
            float armor, float crit, float mass, float radius, float height, bool champion)
        {
            // The game's body prefabs carry more components than are built here, among them a
            // network transform and a network state machine.
            var go = new GameObject(name);
            string token = name.Replace("Body", "_BODY").ToUpperInvariant();
            go.AddComponent<NetworkIdentity>();
            var body = go.AddComponent<CharacterBody>();
            body.baseNameToken = token + "_NAME"; body.subtitleNameToken = token + "_SUBTITLE";
            body.baseMaxHealth = health; body.levelMaxHealth = levelHealth; body.baseRegen = regen; body.levelRegen = regen * 0.2f;
            body.baseDamage = damage; body.levelDamage = damage * 0.2f; body.baseMoveSpeed = speed; body.baseAcceleration = 80f;
            body.baseJumpPower = jump; body.baseJumpCount = 1; body.baseArmor = armor; body.baseCrit = crit; body.baseAttackSpeed = 1f;
            body.sprintingSpeedMultiplier = 1.45f; body.isChampion = champion;
            go.AddComponent<TeamComponent>();
            var health_ = go.AddComponent<HealthComponent>();

            go.AddComponent<CapsuleCollider>();
            var rb = go.AddComponent<Rigidbody>();
            rb.isKinematic = true; rb.useGravity = false; rb.mass = mass;
            var kcm = go.AddComponent<KinematicCharacterMotor>();
            kcm.SetCapsuleDimensions(radius, height, height * 0.5f);
            var motor = go.AddComponent<CharacterMotor>();
            motor.mass = mass; motor.airControl = 0.25f; motor.Motor = kcm;

            var modelBase = Child(go.transform, "ModelBase", 0f);
            var cm = Model(modelBase, name == "CommandoBody" ? "mdlCommandoDualies" : "mdl" + name.Replace("Body", ""), "mesh" + name.Replace("Body", ""));
            cm.body = body;
            var model = cm.transform;
            var hurtGo = Child(model, "HurtBox", height * 0.5f).gameObject;
            hurtGo.layer = LayerIndex.entityPrecise.intVal;
            var hurtCol = hurtGo.AddComponent<CapsuleCollider>();
            hurtCol.radius = radius * 0.9f; hurtCol.height = height * 0.95f;
            hurtGo.AddComponent<HurtBox>().healthComponent = health_;
            model.gameObject.AddComponent<HurtBoxGroup>();
            var locator = go.AddComponent<ModelLocator>();
            locator.modelBaseTransform = modelBase; locator.modelTransform = model;

            body.aimOriginTransform = Child(go.transform, "AimOrigin", height * 0.8f);
            Child(go.transform, "CameraPivot", height * 0.9f);

            var dir = go.AddComponent<CharacterDirection>();
            dir.targetTransform = modelBase; dir.turnSpeed = 720f;
            go.AddComponent<InputBankTest>();
            go.AddComponent<SkillLocator>();

            var bodyMachine = Machine(go, "Body", typeof(GenericCharacterMain));
            Machine(go, "Weapon", typeof(Idle));
            var death = go.AddComponent<CharacterDeathBehavior>();
            death.deathState = new SerializableEntityStateType(typeof(GenericCharacterDeath));
            death.deathStateMachine = bodyMachine;
            var hurt = go.AddComponent<SetStateOnHurt>();
            hurt.canBeFrozen = !champion; hurt.canBeStunned = true;
            go.AddComponent<CameraTargetParams>();
            return go;
        }

        static EntityStateMachine Machine(GameObject go, string name, System.Type state)
        {
            var m = go.AddComponent<EntityStateMachine>();
            m.customName = name;
            m.initialStateType = m.mainStateType = new SerializableEntityStateType(state);
            return m;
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
                // The game's Commando skills each enter their own firing, dive or throw state.
                s.activationState = new SerializableEntityStateType(typeof(Idle));
                s.activationStateMachineName = "Weapon"; s.interruptPriority = InterruptPriority.Any; s.baseRechargeInterval = i == 0 ? 0f : 4f;
                s.baseMaxStock = s.rechargeStock = s.requiredStock = s.stockToConsume = 1;
                s.fullRestockOnAssign = true;
                // A blank texture takes the place of the game's icon art.
                s.icon = Sprite.Create(new Texture2D(128, 128, TextureFormat.RGBA32, false), new Rect(0f, 0f, 128f, 128f), new Vector2(0.5f, 0.5f));
                var family = ScriptableObject.CreateInstance<SkillFamily>();
                family.name = "Commando" + ids[i] + "Family";
                family.variants = new[] { new SkillFamily.Variant { skillDef = s } };
                slots[i] = bodyPrefab.AddComponent<GenericSkill>();
                slots[i]._skillFamily = family;
                pack.skillDefs.Add(s); pack.skillFamilies.Add(family);
            }
            locator.primary = slots[0]; locator.secondary = slots[1]; locator.utility = slots[2]; locator.special = slots[3];
        }
    }
}
