// Stand-in for RoR2.EntityStateMachine (one running EntityState per machine, next state, main state, interrupt priorities) and SerializableEntityStateType.
using System;
using System.Collections.Generic;
using EntityStates;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    // A state type kept as its assembly-qualified name, so it survives Instantiate like Unity's serialized data.
    [Serializable]
    public struct SerializableEntityStateType
    {
        [SerializeField] private string _typeName;
        static readonly Dictionary<string, Type> known = new Dictionary<string, Type>();

        public SerializableEntityStateType(Type stateType) : this() { this.stateType = stateType; }
        public SerializableEntityStateType(string typeName) : this() { _typeName = typeName ?? ""; }

        public string typeName { get => _typeName ?? ""; set => _typeName = value ?? ""; }

        public Type stateType
        {
            get
            {
                if (string.IsNullOrEmpty(_typeName)) return null;
                lock (known)
                {
                    if (known.TryGetValue(_typeName, out var t)) return t;
                    t = Type.GetType(_typeName, false);
                    if (t == null)
                    {
                        // Plugins loaded from a file may not resolve by name: look through the loaded assemblies.
                        string plain = _typeName.Split(',')[0].Trim();
                        foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                            if ((t = a.GetType(plain, false)) != null) break;
                    }
                    if (t != null && !typeof(EntityState).IsAssignableFrom(t)) t = null;
                    if (t != null) known[_typeName] = t;
                    return t;
                }
            }
            set
            {
                if (value == null) { _typeName = ""; return; }
                if (!typeof(EntityState).IsAssignableFrom(value)) throw new ArgumentException($"{value.FullName} is not an EntityState");
                _typeName = value.AssemblyQualifiedName;
                lock (known) known[_typeName] = value;
            }
        }
        public override string ToString() => stateType?.FullName ?? "(none)";
    }
}

namespace RoR2
{

    public partial class EntityStateMachine : NetworkBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType;
        public SerializableEntityStateType mainStateType;
        public int networkIndex = -1;

        public EntityState state { get; private set; }
        public EntityState nextState { get; private set; }
        public bool destroying { get; private set; }

        // Component shortcuts the states read, looked up once per machine.
        public sealed class CommonComponentCache
        {
            public Transform transform;
            public CharacterBody characterBody;
            public CharacterMotor characterMotor;
            public CharacterDirection characterDirection;
            public Rigidbody rigidbody;
            public InputBankTest inputBank;
            public TeamComponent teamComponent;
            public HealthComponent healthComponent;
            public SkillLocator skillLocator;
            public ModelLocator modelLocator;
            public CommonComponentCache(GameObject g)
            {
                transform = g.transform;
                characterBody = g.GetComponent<CharacterBody>();
                characterMotor = g.GetComponent<CharacterMotor>();
                characterDirection = g.GetComponent<CharacterDirection>();
                rigidbody = g.GetComponent<Rigidbody>();
                inputBank = g.GetComponent<InputBankTest>();
                teamComponent = g.GetComponent<TeamComponent>();
                healthComponent = g.GetComponent<HealthComponent>();
                skillLocator = g.GetComponent<SkillLocator>();
                modelLocator = g.GetComponent<ModelLocator>();
            }
        }
        CommonComponentCache cache;
        public CommonComponentCache commonComponents => cache ?? (cache = new CommonComponentCache(gameObject));

        static readonly HashSet<System.Type> warned = new HashSet<System.Type>();

        // The initial state is entered as soon as the machine wakes (when its type is set by then), else at Start.
        void Awake()
        {
            cache = new CommonComponentCache(gameObject);
            if (state == null) state = new Uninitialized { outer = this };
            EnterInitial();
        }

        void Start()
        {
            cache = new CommonComponentCache(gameObject);
            EnterInitial();
        }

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
        static EntityState Instantiate(SerializableEntityStateType t)
        {
            System.Type type = t.stateType;
            return type == null ? null : EntityStateCatalog.InstantiateState(type);
        }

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

        public void SetStateToMain()
        {
            EntityState s = Instantiate(mainStateType) ?? Instantiate(initialStateType);
            if (s != null) SetState(s);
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

        public bool HasPendingState() => nextState != null;
        public bool IsInMainState() => state != null && state.GetType() == mainStateType.stateType;
        public bool IsInInitialState() => state != null && state.GetType() == initialStateType.stateType;

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
        {
            if (gameObject == null) return null;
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
            if (destroying) return;
            state?.Update();
        }

        void OnDestroy()
        {
            destroying = true;
            EntityState s = state;
            nextState = null;
            s?.OnExit();
        }
    }
}
