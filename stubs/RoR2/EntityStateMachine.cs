// Stand-in for RoR2.EntityStateMachine (one running EntityState per machine, next state, main state, interrupt priorities) and SerializableEntityStateType.
using System;
using System.Collections.Generic;
using EntityStates;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    // A state type kept as its assembly-qualified name, so it survives Instantiate like Unity's serialized data.
    // Every name is made from a type here, so the table of those types resolves it.
    [Serializable]
    public struct SerializableEntityStateType
    {
        [SerializeField] private string _typeName;
        static readonly Dictionary<string, Type> known = new Dictionary<string, Type>();

        public SerializableEntityStateType(Type stateType) : this() { this.stateType = stateType; }

        public Type stateType
        {
            get => _typeName != null && known.TryGetValue(_typeName, out var t) ? t : null;
            set => known[_typeName = value.AssemblyQualifiedName] = value;
        }
    }
}

namespace RoR2
{
    public partial class EntityStateMachine : NetworkBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType, mainStateType;

        public EntityState state { get; private set; }
        public EntityState nextState { get; private set; }
        public bool destroying { get; private set; }

        static readonly HashSet<Type> warned = new HashSet<Type>();

        // The initial state is entered as soon as the machine wakes (when its type is set by then), else at Start.
        void Awake()
        {
            if (state == null) state = new Uninitialized { outer = this };
            EnterInitial();
        }

        void Start() => EnterInitial();

        void EnterInitial()
        {
            if (!(state is Uninitialized)) return;
            if (nextState != null) { SetState(nextState); return; }
            EntityState s = Instantiate(initialStateType) ?? Instantiate(mainStateType);
            if (s != null) SetState(s);
        }

        // A state is accepted only when its type is in the catalog (the internal placeholder excepted).
        static bool Accepts(EntityState s) => s != null && (s is Uninitialized || Accepts(s.GetType()));
        // Whether a state of this type may run here (warns once per unregistered type).
        public static bool Accepts(Type t)
        {
            if (t == null) return false;
            if (EntityStateCatalog.IsRegistered(t)) return true;
            if (warned.Add(t)) GameLog.Warning($"state {t.FullName} is not registered");
            return false;
        }
        static EntityState Instantiate(SerializableEntityStateType t) => EntityStateCatalog.InstantiateState(t.stateType);

        // Enters the state now: the old one exits, the new one enters.
        public void SetState(EntityState newState)
        {
            if (destroying || !Accepts(newState)) return;
            nextState = null;
            newState.outer = this;
            EntityState old = state;
            state = newState;
            old?.OnExit();
            if (state == newState) newState.OnEnter();
        }

        // Queues the state; the switch happens at the start of the machine's next FixedUpdate.
        public void SetNextState(EntityState newNextState)
        {
            if (destroying || !Accepts(newNextState)) return;
            newNextState.outer = this;
            nextState = newNextState;
        }

        public void SetNextStateToMain()
        {
            EntityState s = Instantiate(mainStateType) ?? Instantiate(initialStateType);
            if (s != null) SetNextState(s);
        }

        // The pending state (or the running one) decides: its minimum priority must not exceed the asked one.
        public bool CanInterruptState(InterruptPriority interruptPriority)
        {
            EntityState s = nextState ?? state;
            return s == null || s.GetMinimumInterruptPriority() <= interruptPriority;
        }

        public bool SetInterruptState(EntityState newNextState, InterruptPriority interruptPriority)
        {
            if (destroying || !CanInterruptState(interruptPriority) || !Accepts(newNextState)) return false;
            SetNextState(newNextState);
            return true;
        }

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
        {
            foreach (var m in gameObject.GetComponents<EntityStateMachine>())
                if (m.customName == customName) return m;
            return null;
        }

        void FixedUpdate()
        {
            if (destroying) return;
            if (nextState != null) SetState(nextState);
            state?.FixedUpdate();
        }

        void Update()
        {
            if (!destroying) state?.Update();
        }

        void OnDestroy()
        {
            destroying = true;
            nextState = null;
            state?.OnExit();
        }
    }
}
