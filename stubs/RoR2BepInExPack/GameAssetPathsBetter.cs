// Stand-in for RoR2BepInExPack.GameAssetPathsBetter: the Addressables keys of the game's assets.
namespace RoR2BepInExPack.GameAssetPathsBetter
{
    /// <summary>
    /// Holds only these three keys; the library's class of this name lists many more Commando
    /// assets.
    /// </summary>
    public static class RoR2_Base_Commando
    {
        public const string CommandoBody_prefab = "RoR2/Base/Commando/CommandoBody.prefab";
        public const string CommandoDisplay_prefab = "RoR2/Base/Commando/CommandoDisplay.prefab";
        public const string CommandoGrenadeProjectile_prefab = "RoR2/Base/Commando/CommandoGrenadeProjectile.prefab";
    }
    public static class RoR2_Base_Shaders { public const string HGStandard_shader = "RoR2/Base/Shaders/HGStandard.shader"; }
    public static class RoR2_Base_Loader { public const string LoaderGroundSlam_prefab = "RoR2/Base/Loader/LoaderGroundSlam.prefab"; }
    public static class RoR2_Base_Huntress { public const string HuntressBlinkEffect_prefab = "RoR2/Base/Huntress/HuntressBlinkEffect.prefab"; }
    public static class RoR2_Base_Mage { public const string MageIceExplosion_prefab = "RoR2/Base/Mage/MageIceExplosion.prefab"; }
    public static class RoR2_Base_RoboBallBoss { public const string OmniExplosionVFXRoboBallBossDeath_prefab = "RoR2/Base/RoboBallBoss/OmniExplosionVFXRoboBallBossDeath.prefab"; }
    public static class RoR2_Base_Golem { public const string ExplosionGolem_prefab = "RoR2/Base/Golem/ExplosionGolem.prefab"; }
}
