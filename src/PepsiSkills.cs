/*
 * Builds all skill content for the body prefab. It registers the entity state types, creates one
 * stepped SkillDef and several plain SkillDefs with localized names and descriptions, groups them
 * into SkillFamily objects on the four SkillLocator slots, and fills in the passive. Make and
 * Stepped both go through Init, which sets the shared defaults and registers the def and its text,
 * then change a few fields. Description percentages are computed from PepsiConfig when Initialize
 * runs. For the combo and the slam they match the PepsiConfig.Dmg calls those states make when
 * they hit.
 */
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;
using EntityStates;
using R2API;

namespace PepsimanSurvivor
{
    /// <summary>
    /// States, skill definitions, and skill families for Pepsiman.
    /// </summary>
    internal static class PepsiSkills
    {
        internal static bool Initialize(GameObject bodyPrefab)
        {
            SkillLocator loc = bodyPrefab.GetComponent<SkillLocator>();

            System.Type[] states =
            {
                typeof(PepsiCombo), typeof(VendingSlam), typeof(PepsiPuddleThrow),
                typeof(GenocideCutter), typeof(PepsiExpress),
                typeof(MountainDew), typeof(PepsiBreak), typeof(PepsiObliterate), typeof(SuperLaser),
            };
            // States are registered so the game's state catalog and networking can handle them.
            foreach (System.Type t in states) Content.States.Add(t);

            // The step count equals the number of Steps rows, so SetStep receives indices 0 to 7.
            SkillDef combo = Stepped("Combo", typeof(PepsiCombo), PepsiCombo.Steps.Length,
                "Pepsi Combo", "Jab, cross, hook, flurries, "
                + "uppercut... then an <style=cIsDamage>illegal knee</style>: <style=cIsDamage>"
                + Pct(PepsiConfig.Dmg(2.6f, 4f)) + "</style> per punch, <style=cIsDamage>"
                + Pct(PepsiConfig.Dmg(5f, 4f)) + "</style> for the knee. Juggles in the air.");
            Family(loc.primary, "Primary", combo);

            SkillDef slam = Make("VendingSlam", typeof(VendingSlam), PepsiConfig.Cd(5f, 0.4f),
                "Vending Slam", "Grab a Pepsi vending machine from beside you and <style=cIsDamage>slam it flat</style> on the ground: <style=cIsDamage>"
                + Pct(PepsiConfig.Dmg(9f, 4f)) + "</style> in a big area, <style=cIsUtility>stuns</style>.");

            SkillDef puddle = Make("Puddle", typeof(PepsiPuddleThrow), PepsiConfig.Cd(4f, 0.3f),
                "Pepsi Puddle", "Crouch and pour a can on the ground. The puddle lasts 10s and <style=cIsUtility>launches</style> "
                + "every enemy that steps in it for <style=cIsDamage>" + Pct(PepsiConfig.Dmg(1f, 4f)) + "</style>. You can stand on it: pour one in mid-air to make a platform.");
            Family(loc.secondary, "Secondary", slam, puddle);

            SkillDef cut = Make("GenocideCutter", typeof(GenocideCutter), PepsiConfig.Cd(4f, 0.2f),
                "Genocide Cutter", "A rising roundhouse kick that <style=cIsUtility>launches you high</style> and "
                + "<style=cIsUtility>carries the enemies in front of you</style> up with you (heavy ones keep you lower): 3 hits of <style=cIsDamage>" + Pct(PepsiConfig.Dmg(2.2f, 4f)) + "</style>. You can act out of it.");
            cut.interruptPriority = EntityStates.InterruptPriority.PrioritySkill;

            SkillDef exp = Make("PepsiExpress", typeof(PepsiExpress), PepsiConfig.Cd(4f, 0.2f),
                "Pepsi Express", "Rush forward into a huge uppercut that <style=cIsUtility>flies you up</style>: 4 hits of <style=cIsDamage>" + Pct(PepsiConfig.Dmg(2f, 4f)) + "</style>.");
            exp.interruptPriority = EntityStates.InterruptPriority.PrioritySkill;
            Family(loc.utility, "Utility", cut, exp);

            SkillDef dew = Make("MountainDew", typeof(MountainDew), PepsiConfig.Cd(3f, 0.05f),
                "Mountain Dew", "Lob a can of Mountain Dew at your feet. It <style=cIsDamage>explodes in a pillar</style> that "
                + "reaches the sky for <style=cIsDamage>" + Pct(PepsiConfig.Dmg(6f, 4f)) + "</style>. Hold to throw them by the dozen.");
            // Make requires a fresh press; clearing it lets holding the key throw repeatedly while
            // stock remains.
            dew.mustKeyPress = false;
            // Absurd mode raises stock to 6 and restores all 6 per recharge; otherwise 2 stock,
            // refilled one at a time.
            dew.baseMaxStock = PepsiConfig.AbsurdMode.Value ? 6 : 2;
            dew.rechargeStock = PepsiConfig.AbsurdMode.Value ? 6 : 1;

            SkillDef brk = Make("PepsiBreak", typeof(PepsiBreak), PepsiConfig.Cd(8f, 1f),
                "Pepsi Break", "Stop for a sip of Pepsi. If anything hits you meanwhile, take <style=cIsUtility>no damage</style>, "
                + "<style=cIsUtility>teleport behind the attacker</style> and <style=cIsDamage>obliterate</style> it: a barrage of <style=cIsDamage>" + Pct(PepsiConfig.Dmg(1.5f, 4f)) + "</style> punches.");
            Family(loc.special, "Special", dew, brk);

            loc.passiveSkill = new SkillLocator.PassiveSkill
            {
                enabled = true,
                skillNameToken = "PEPSIMAN_PASSIVE_NAME",
                skillDescriptionToken = "PEPSIMAN_PASSIVE_DESCRIPTION",
                icon = PepsiIcons.Get("Passive"),
            };
            LanguageAPI.Add("PEPSIMAN_PASSIVE_NAME", "Super Meter");
            LanguageAPI.Add("PEPSIMAN_PASSIVE_DESCRIPTION", "Hits fill the <style=cIsDamage>Super meter</style> (more during combos) "
                + "and a ki aura grows around you. When it is full, press <style=cIsUtility>Primary and Secondary together</style> for the <style=cIsDamage>SUPER LASER</style>: every enemy is <style=cIsUtility>frozen</style> and a giant Pepsi beam crosses the whole map. "
                + "<style=cIsHealing>Ultimate skins</style> (PEPSI MAX, INVERT, T-1000, GOLDEN EXPERIENCE): faster, regenerate, no fall damage, the meter fills by itself, and dying <style=cIsDamage>wipes out every enemy on the map</style> (bosses take huge damage).");
            return true;
        }

        static string Pct(float c)
        {
            // Example: a coefficient of 2.6 becomes "260%".
            return Mathf.RoundToInt(c * 100f) + "%";
        }
        static T Init<T>(T s, string id, System.Type state, float cd, string name, string desc) where T : SkillDef
        {
            s.name = "Pepsiman" + id;
            s.skillName = "Pepsiman" + id;
            // Example: id "Combo" gives PEPSIMAN_COMBO_NAME.
            s.skillNameToken = "PEPSIMAN_" + id.ToUpperInvariant() + "_NAME";
            s.skillDescriptionToken = "PEPSIMAN_" + id.ToUpperInvariant() + "_DESCRIPTION";
            s.icon = PepsiIcons.Skill(id);
            s.activationState = new SerializableEntityStateType(state);
            // All skills run on the Weapon machine, the same one PepsiMeter searches for to start
            // SuperLaser.
            s.activationStateMachineName = "Weapon";
            s.interruptPriority = InterruptPriority.PrioritySkill;
            s.baseRechargeInterval = cd;
            s.baseMaxStock = 1;
            s.rechargeStock = 1;
            s.requiredStock = 1;
            s.stockToConsume = 1;
            s.isCombatSkill = true;
            s.mustKeyPress = false;
            s.cancelSprintingOnActivation = false;
            s.canceledFromSprinting = false;
            // Cooldown starts on activation. fullRestockOnAssign refills stock when the skill is
            // assigned to a slot.
            s.beginSkillCooldownOnSkillEnd = false;
            s.fullRestockOnAssign = true;
            LanguageAPI.Add(s.skillNameToken, name);
            LanguageAPI.Add(s.skillDescriptionToken, desc);
            Content.Skills.Add(s);
            return s;
        }
        static SkillDef Make(string id, System.Type state, float cd, string name, string desc)
        {
            SkillDef s = Init(ScriptableObject.CreateInstance<SkillDef>(), id, state, cd, name, desc);
            s.mustKeyPress = true;
            return s;
        }
        static SkillDef Stepped(string id, System.Type state, int steps, string name, string desc)
        {
            // Cooldown 0, so the combo is limited only by its animation and interrupt rules.
            SteppedSkillDef s = Init(ScriptableObject.CreateInstance<SteppedSkillDef>(), id, state, 0f, name, desc);
            s.stepCount = steps;
            // If the skill is not used again within 0.8 s, the stepped def goes back to the first
            // step.
            s.stepGraceDuration = 0.8f;
            // At priority Any, a new step only replaces the current one once that step's
            // ExitFraction has passed.
            s.interruptPriority = InterruptPriority.Any;
            return s;
        }
        static void Family(GenericSkill slot, string slotName, params SkillDef[] skills)
        {
            SkillFamily f = ScriptableObject.CreateInstance<SkillFamily>();
            f.name = "Pepsiman" + slotName + "Family";
            // Each variant gets a viewables node keyed by its name token, for the loadout display.
            f.variants = System.Array.ConvertAll(skills, s => new SkillFamily.Variant
            {
                skillDef = s,
                viewableNode = new ViewablesCatalog.Node(s.skillNameToken, false, null),
            });
            slot._skillFamily = f;
            Content.Families.Add(f);
        }
    }
}
