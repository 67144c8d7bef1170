/*
 * Roots him in a taunt for a 1.5 second window while a PepsiBreakWatcher on the same object
 * listens, and hands over to PepsiObliterate if the watcher returns an attacker. OnEnter opens the
 * watcher, Tick polls it on the authority, and OnExit closes it whichever way the state ends.
 */
using EntityStates;
using UnityEngine;

namespace PepsimanSurvivor
{
    // 5G PEPSI BREAK: stands taunting while the watcher is open; once it
    // reports an attacker, the obliterate barrage starts.
    public class PepsiBreak : PepsiAction
    {
        protected override string Clip => "Custom_PepsiBreak";
        protected override float SegEnd => 1.5f;
        protected override float SpeedMult => 1f / PepsiConfig.AttackSpeed.Value;
        protected override bool ScaleWithAttackSpeed => false;
        protected override bool Root => true;
        protected override bool LockFacing => true;
        protected override float FacingYaw => -90f;

        private PepsiBreakWatcher watcher;

        public override void OnEnter()
        {
            base.OnEnter();
            watcher = GetComponent<PepsiBreakWatcher>();
            if (watcher != null) watcher.Open(1.5f);
            PepsiSound.Play("taunt", gameObject);
        }

        protected override void Tick()
        {
            if (!isAuthority || watcher == null) return;
            GameObject threat = watcher.TakeTriggered();
            if (threat == null) return;
            // The triggering object becomes the counter's target, which PepsiObliterate uses to
            // place him behind it.
            outer.SetNextState(new PepsiObliterate { target = threat });
            handedOff = true;
        }

        public override void OnExit()
        {
            if (watcher != null) watcher.Close();
            base.OnExit();
        }
    }
}
