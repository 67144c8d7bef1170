/*
 * Death state that plays a locked fall-back animation and a voice sound, adds a nuke visual when
 * PepsiBody.IsUltimate reports true, and keeps the body until the server frees it after four
 * seconds.
 */
using RoR2;
using UnityEngine.Networking;

namespace PepsimanSurvivor
{
    public class PepsiDeath : EntityStates.GenericCharacterDeath
    {
        // Plays the flying-back death animation and frees the body a little after.
        public override void OnEnter()
        {
            base.OnEnter();
            var anim = GetComponent<PepsiAnimator>();
            // The 999 s lock stops PepsiAnimator's locomotion from replacing the death pose for
            // the rest of the body's life.
            if (anim != null) anim.PlayAction("Base_FlyingBackDeath", 0f, 1f, 999f, 0.1f);
            PepsiSound.Play("voicedeath", gameObject);
            if (PepsiBody.IsUltimate(characterBody)) PepsiFx.NukeVisual(characterBody.corePosition);
        }
        public override bool shouldAutoDestroy => false;
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Auto-destroy is off, so the body lasts until the server removes it here.
            if (NetworkServer.active && fixedAge > 4f) DestroyBodyAsapServer();
        }
    }
}
