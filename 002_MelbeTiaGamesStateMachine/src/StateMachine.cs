using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MelbeTiaGames.StateMachine
{
	/// <summary>
	/// New State Machine Class - encapsulates stateMachine constructs:
	/// * StateHierarchy Builder/Interpreter
	/// * StateMachine Instance
	/// The StateMachine is analyzed at runtime, and reflection is used to find static Handle methods inside it,
	/// as well as the static Enter and Exit methods.
	///
	/// StateMachine Usage:
	/// * Any class can use this StateMachine class to instantiate a state machine.
	/// There is no inheritance necessary in the base class
	/// * The calling class needs a nested State Machine class following the following rules:
	/// * All State files (ie ones inheriting from The StateMachine+State class) must be nested within
	/// the StateMachine, and may not be public.
	/// * There may be only 1 State machine file in the containing class. (The StateMachine class
	/// cannot be public, again).
	/// You may have only 1 State Machine.
	/// * The State Machine file has any number of State files nested within it that inherit from
	/// the State class.
	/// 	* Any of these State Files may be abstract, and you may have any depth of inheritance.
	/// 	This was done to allow more code reuse and abstraction.
	/// 	* You may have only 1 Initial State
	/// (have an attribute in the file of [InitialState]), and it may not be abstract.
	/// * To add transitionHandlers to the state machine, using the state file structure, do one of the
	/// following:
	/// * Add static functions to the given State Machine file nested in the containing class.
	/// * Add static functions with the give names and parameters to any nested states within the State Machine.
	///
	/// Implementation Details
	/// * Dictionary for message handlers
	/// * Statechanges do not necessarily walk the tree -- they
	/// Backtrack until there is common parents and then drill down to where they should be.
	/// For example, if you just switch between child states of a parent, only the parent's
	/// Enter() and Exit() functions are called,
	/// not the parent's parent.
	/// * Example:  If Child State 1-1 changes to Child State 1-2, only Parent State 1 has the Enter and
	/// Exit functions called, because it is the lowest common parent.
	/// Parent State nodes max out at the Default State.
	/// </summary>
	public abstract class StateMachine
	{
		#region Static
		/// <summary>
		/// Instantiate the state machine on the given User.
		/// * Many classes can use the same state machine and State class you define in the base user class
		/// * Add transitionHandlers to your base user class, and your child classes can reuse them.
		/// * If you need different behavior for your child class, that's what child State classes are for.
		///     * Derive your child state from the base user state class, and add the transitionHandlers
		/// you need that will override the parent class's handlers.
		/// </summary>
		/// <param name="user">User.</param>
		public static void Instantiate(IStateMachineUser user)
		{
			// A user gets at most one instance; calling this twice throws rather than replacing
			// the first.
			if (user.StateMachineInstance != null)
			{
				throw new StateMachineException(string.Format("User [{0}] already has a StateMachine!", user));
			}

			// Built once per user type and cached, so every user of the same type shares the state
			// objects and only the Instance holds per-user state.
			StateMachine stateMachine = FindOrBuildStateMachine(user.GetType());

			if (stateMachine == null)
			{
				// There is no state machine for this class!  That's OK, we use this to assume we don't need
				// anything, so just return.
				return;
			}

			new Instance(stateMachine, user);
		}

		protected static void StateNextHandler<T>(Instance instance, in T msg) where T : struct
		{
			instance.StateNextHandler(in msg);
		}

		protected static void ChangeState<T>(Instance instance) where T : State
		{
			instance.ChangeState<T>();
		}
		#endregion

		#region Instance Nested Class
		public class Instance : IMessageReceiver
		{
			private readonly StateMachine stateMachine;
			private readonly IStateMachineUser user;

			private State currentState;
			private State nextState;
			private State handlingState;
			private int handlingLevel;
			
			public string CurrentStateName
			{
				get
				{
					return this.currentState.ToString();
				}
			}

			public IStateMachineUser User
			{
				get
				{
					return this.user;
				}
			}

			// ------------------------------ State Machine Class Functions ------------------------------
			internal Instance(StateMachine stateMachine, IStateMachineUser user)
			{
				this.stateMachine = stateMachine;
				this.user = user;
				// Starting from the default state makes the first transition run Enter on every
				// state from the root down to the initial leaf.
				this.currentState = stateMachine.defaultState;
				user.StateMachineInstance = this;
				InternalChangeState(stateMachine.initialState);
			}

			/// <summary>
			/// Sends the message with the given NAME to the state machine instance.
			/// This will look for handlers matching the msg's Type.
			/// </summary>
			public void SendMsg<T>(T msg) where T : struct
			{
				// Saved and restored so a message sent from inside a handler does not clobber the
				// outer dispatch.
				var lastState = handlingState;
				var lastLevel = handlingLevel;

				handlingState = currentState;
				handlingLevel = 0;
				// Any ChangeState made during handling is only recorded in nextState while
				// handlingState is set.
				HandleMsg(msg);
				handlingLevel = lastLevel;

				handlingState = lastState;

				// The deferred change runs here, after handlingState has been restored; a nested
				// SendMsg sees the outer handlingState and so leaves it for the outer call.
				this.CheckForChangeState();
			}

			private void HandleMsg<T>(in T msg) where T : struct
			{
				var handlersByMsg = handlingState.messageHandlers;
				var msgType = typeof(T);
				List<State.MessageHandler> transitions = null;
				for (int i=0; i< handlersByMsg.Count; i++)
				{
					if (handlersByMsg[i].Type == msgType)
					{
						transitions = handlersByMsg[i].MessageHandlers;
						break;
					}
				}

				// handlingLevel indexes the list of handlers declared for this message along the
				// state class's inheritance chain; past its end, the message goes to the parent
				// state.
				if (transitions != null && handlingLevel < transitions.Count)
				{
					transitions[handlingLevel].ExecuteMsg(this, msg);
				}
				else
				{
					// There was no message transition for this state, so try to see if it has a parent we can 
					// fall back to.
					if (handlingState.parentState != null)
					{
						// The parent is handled at level 0, and this state's context is restored
						// afterwards so StateNextHandler from an outer handler still refers to it.
						var ourState = handlingState;
						int lastLevel = handlingLevel;
						handlingState = handlingState.parentState;
						handlingLevel = 0;

						HandleMsg(msg);

						handlingLevel = lastLevel;
						handlingState = ourState;
					}
				}
			}

			internal void ChangeState<T>() where T : State
			{
				Type newStateType = typeof(T);
				// Only the exact current type is compared; asking for an abstract base of the
				// current state still goes through a full transition.
				if (newStateType == currentState.GetType())
				{
					Console.WriteLine(
						string.Format("Attempting to ChangeState to[{0}], but it is already the current State!",
						newStateType.ToString()));
					return;
				}
				
				// Requests for a base state class resolve to the most derived registered subclass,
				// the only one that has a State object.
				newStateType = stateMachine.GetMostDerivedStateType(newStateType);
				var newState = stateMachine.states[newStateType];

				InternalChangeState(newState);
			}

			private void InternalChangeState(State newState)
			{
				// When we are handling a message, we defer our state change until after the message to
				// prevent bad overlaps if we change states inside a state change (Enter or Exit).
				nextState = newState;
				// Inside a message or transition step, only the last requested target is kept;
				// earlier requests in the same step are overwritten.
				if (handlingState != null)
				{
					return;
				}

				// Set so ChangeState calls from Enter or Exit handlers are deferred into this loop
				// instead of recursing.
				handlingState = currentState;

				// Prevent infinite loops by capping the number of chained state changes we can do
				var chainedChangeCount = 0;

				// We need to process chained changestates until the next state is null, or we might miss events.
				while (nextState != null)
				{
					chainedChangeCount++;
					// With MaxChainedChangeStateCount at 25, the 26th chained change throws.
					if (chainedChangeCount > MaxChainedChangeStateCount)
					{
						throw new StateMachineException(string.Format("Too many chained ChangeStates detected!  Possible " +
							"infinite loop between:"
							+ Environment.NewLine
							+ "[{0}] and [{1}]", currentState.ToString(), nextState.ToString()));
					}

					var transitionState = nextState;
					nextState = null;
					var commonParentStateType = FindCommonParentState(
						currentState.GetType(), transitionState.GetType());
					ProcessChangeStateExits(currentState.GetType(), commonParentStateType);
					// If an Exit asked for another change, the enters for this target are skipped
					// and the loop retargets from wherever the exits stopped.
					if (nextState == null)
					{
						ProcessChangeStateEnters(transitionState.GetType(), commonParentStateType);
					}
				}

				// Reset even when no change ran, so the next message or change is not treated as
				// nested.
				handlingState = null;
			}

			private void CheckForChangeState()
			{
				if (nextState != null)
				{
					InternalChangeState(nextState);
				}
			}

			private Type FindCommonParentState(Type stateA, Type stateB)
			{
				Type findParentType = stateA;
				// For each ancestor of A, walk B's ancestors; the first match is the lowest common
				// parent. Example: siblings 1-1 and 1-2 meet at Parent 1.
				while (findParentType != null)
				{
					Type matchStateType = stateB;
					while (matchStateType != null)
					{
						if (findParentType == matchStateType)
						{
							return matchStateType;
						}
						matchStateType = stateMachine.stateTypeInfoTable[matchStateType].ParentStateType;
						if (matchStateType != null)
						{
							matchStateType = stateMachine.GetMostDerivedStateType(matchStateType);
						}
					}
					// The outer walk reaches DefaultState, whose parent is null, and then ends.
					findParentType = stateMachine.GetMostDerivedStateType(
						stateMachine.stateTypeInfoTable[findParentType].ParentStateType);
				}

				// If we didn't find anything, the Parent State is the DefaultState
				return typeof(DefaultState);
			}

			///	<summary>
			///	Process the Exit calls for any ChangeStates called - we need to change to a new relative root node..
			///	We search backwards from the active leaf node until we find a match, triggering all exit calls along the way.
			///	</summary>
			private void ProcessChangeStateExits(Type childState, Type parentState)
			{
				childState = stateMachine.GetMostDerivedStateType(childState);
				
				var state = stateMachine.states[childState];
				// currentState tracks each state as it exits, so if an Exit requests a change, the
				// next transition starts from the partly exited point.
				currentState = state;
				
				// The common parent itself is not exited.
				if (childState != parentState && this.nextState == null)
				{
					ExecuteStateExits(state);
					ProcessChangeStateExits(
						stateMachine.stateTypeInfoTable[childState].ParentStateType, parentState);
				}
			}
			
			private void ExecuteStateExits(State state)
			{
				foreach (State.StateTransitionHandler transitionHandler in state.onExitHandlers)
				{
					transitionHandler.Execute(this);
				}
			}

			///	<summary>
			///	Process the Enter calls for any ChangeStates called - we need to use Enter to go to the new Leaf node..
			///	We just update the currentState as we go through all Enter calls,
			///	populating currentState to the new Leaf node at the end of the recursion stack.
			///	</summary>
			private void ProcessChangeStateEnters(Type childState, Type parentState)
			{
				// If an Enter called a ChangeState, we don't want to process any earlier enter calls:
				childState = stateMachine.GetMostDerivedStateType(childState);
				
				if (childState != parentState)
				{
					// Recurse first so Enter runs from the outermost new state down to the leaf.
					ProcessChangeStateEnters(stateMachine.stateTypeInfoTable[childState].ParentStateType, parentState);

					// If we haven't triggered a new state change, go ahead and enter the next state:
					if (this.nextState == null)
					{
						var state = stateMachine.states[childState];
						// currentState is set before Enter so a ChangeState inside Enter starts
						// its path from this state.
						currentState = state;
						ExecuteStateEnters(state);
					}
				}
			}

			private void ExecuteStateEnters(State state)
			{
				foreach (State.StateTransitionHandler transitionHandler in state.onEnterHandlers)
				{
					transitionHandler.Execute(this);
				}
			}

			protected internal void StateNextHandler<T>(in T msg) where T : struct
			{
				if (this.handlingState == null)
				{
					throw new State.StateException("StateNextHandler() called from an invalid context - this State doesn't seem to be currently handling anything, so there is nothing for StateNextHandler() to call.");
				}

				// Moves on to the next handler for the same message on this state; when none is
				// left, HandleMsg falls back to the parent state.
				this.handlingLevel++;
				HandleMsg(msg);
				this.handlingLevel--;
			}
		}
		#endregion

		#region State Nested Class
		protected internal abstract class State
		{
			/// <summary>
			/// Shared static array, so building handler delegates is not safe from several threads
			/// at once.
			/// </summary>
			private static readonly Type[] handlerArgumentTypes = new[] { typeof(Instance), null };

			private const string MessageHandlerMethodName = "Handle";
			private const string EnterHandlerMethodName = "Enter";
			private const string ExitHandlerMethodName = "Exit";

			internal State parentState;

			internal List<StateTransitionHandler> onEnterHandlers;
			internal List<StateTransitionHandler> onExitHandlers;
			internal List<HandlerLookUp> messageHandlers;

			internal static bool DoesStateTypeHaveInitialStateAttribute(Type stateType)
			{
				return stateType.GetCustomAttributes(typeof(InitialStateAttribute), false).Length != 0;
			}

			internal void Initialize(State parentState)
			{
				this.parentState = parentState;
				BuildHandlerTable();
			}

			internal void FillHandlerTableWithMethodsFromType(Type classType)
			{
				// Fill the transition lists first from the highest base class down:
				for (Type baseType = classType;
					baseType != typeof(State) && baseType != typeof(StateMachine);
					baseType = baseType.BaseType)
				{
					MethodInfo[] methods = baseType.GetMethods(
						BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
					foreach (MethodInfo method in methods)
					{
						RegisterMethodAsHandler(method);
					}
				}
			}

			internal class StateException : Exception
			{
				public StateException() { }
				public StateException(string message) : base(message) { }
				public StateException(string message, Exception inner) : base(message, inner) { }
			}

			[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
			protected sealed class InitialStateAttribute : Attribute
			{
				public InitialStateAttribute() { }
			}

			private static Delegate BuildMessageHandlerAction(Type messageType, MethodInfo method)
			{
				// Slot 1 is overwritten for each handler before the delegate type is built.
				handlerArgumentTypes[1] = messageType;
				Type type = typeof(Action<,>).MakeGenericType(handlerArgumentTypes);
				Delegate action = method.CreateDelegate(type);

				return action;
			}

			private static Action<Instance> BuildStateTransitionAction(MethodInfo method)
			{
				var transitionDelegate = method.CreateDelegate(typeof(Action<Instance>));
				return (Action<Instance>)transitionDelegate;
			}

			internal struct MessageHandler
			{
				private Delegate messageHandler;

				public MessageHandler(Delegate messageHandler)
				{
					this.messageHandler = messageHandler;
				}

				public void ExecuteMsg<T>(Instance instance, T msg) where T : struct
				{
					((Action<Instance, T>)this.messageHandler)(instance, msg);
				}
			}
			
			internal struct StateTransitionHandler
			{
				private Action<Instance> stateTransitionDelegate;
				
				public StateTransitionHandler(Action<Instance> delegateAction)
				{
					this.stateTransitionDelegate = delegateAction;
				}
				
				public void Execute(Instance instance)
				{
					this.stateTransitionDelegate(instance);
				}
			}

			private void BuildHandlerTable()
			{
				// Setup our handler tables:
				messageHandlers = new List<HandlerLookUp>();
				onEnterHandlers = new List<StateTransitionHandler>();
				onExitHandlers = new List<StateTransitionHandler>();
				
				FillHandlerTableWithMethodsFromType(GetType());
			}

			private void RegisterMethodAsHandler(MethodInfo method)
			{
				string methodName = method.Name;
				if (methodName == MessageHandlerMethodName)
				{
					ErrorIfInstance(method);
					ParameterInfo[] methodParams = method.GetParameters();
					ValidateHandlerParameters(methodParams);
					ErrorIfNonPrivate(method);
					// Handler lists are filled most derived first, so level 0 is the most derived
					// class's Handle and StateNextHandler reaches base-class handlers.
					AddMessageHandler(methodParams[1].ParameterType, method);
					return;
				}
				else if (methodName == EnterHandlerMethodName)
				{
					ErrorIfInstance(method);
					ErrorIfNonPrivate(method);

					// The DefaultState also collects handlers from the StateMachine class itself,
					// where Enter and Exit are rejected.
					if (this is DefaultState)
					{
						throw new StateException("Enter methods are only allowed inside of States!  Please remove them from the StateMachine.");
					}
					// Inserting at the front reverses the walk, so base-class Enter methods run
					// before derived ones.
					this.onEnterHandlers.Insert(0, new StateTransitionHandler(BuildStateTransitionAction(method)));
				}
				else if (methodName == ExitHandlerMethodName)
				{
					ErrorIfInstance(method);
					ErrorIfNonPrivate(method);

					if (this is DefaultState)
					{
						throw new StateException("Exit methods are only allowed inside of States!  Please remove them from the StateMachine.");
					}
					// Exit runs in walk order, derived first and then base, mirroring Enter.
					this.onExitHandlers.Add(new StateTransitionHandler(BuildStateTransitionAction(method)));
				}
			}

			private void ErrorIfInstance(MethodInfo method)
			{
				if (!method.IsStatic)
				{
					throw new StateException(
						string.Format("Invalid StateMachine method declared.   Method [{0}] must be static: "
						+ System.Environment.NewLine
						+ "{1} : {2}",
							method.DeclaringType.FullName + "." + method.Name,
							method.DeclaringType.ToString(),
							method.ToString()));
				}
			}

			private void ErrorIfNonPrivate(MethodInfo method)
			{
				if (!method.IsPrivate)
				{
					throw new StateException(
						string.Format("Invalid access declared - StateMachine {0} must be private: "
						+ System.Environment.NewLine
						+ "{1} : {2}",
							method.Name,
							method.DeclaringType.ToString(),
							method.ToString()));
				}
			}

			private void ValidateHandlerParameters(ParameterInfo[] handlerParams)
			{
				if (handlerParams.Length != 2 || handlerParams[0].ParameterType != typeof(Instance))
				{
					throw new StateException("Invalid handler signature. Syntax: void Handle( Instance instance, Msg msg )");
				}
				Type messageArgType = handlerParams[1].ParameterType;
				// Only direct ValueType subclasses pass, which means structs; enums derive from
				// Enum and are rejected.
				if (messageArgType.BaseType != typeof(ValueType))
				{
					throw new StateException("Invalid handler signature - message type [" + messageArgType.ToString() + "] cannot be used as a Message. Messages must be structs, not classes.");
				}
			}

			
			internal class HandlerLookUp
			{
				public Type Type;
				public List<MessageHandler> MessageHandlers;
			}

			private void AddMessageHandler(Type messageType, MethodInfo method)
			{
				List<MessageHandler> handlers = null;
				
				//We might have multiple handlers for a single message, so keep appending new ones - we will call them in kind
				for (int i=0; i< messageHandlers.Count; i++)
				{
					if (messageHandlers[i].Type == messageType)
					{
						handlers = messageHandlers[i].MessageHandlers;
						break;
					}
				}
				//if we don't already have an entry for this message type, add it now:
				if (handlers == null)
				{
					handlers = new List<MessageHandler>();
					messageHandlers.Add(new HandlerLookUp() { Type = messageType, MessageHandlers = handlers});
				}

				Delegate action = BuildMessageHandlerAction(messageType, method);

				handlers.Add(new MessageHandler(action));
			}
		}
		#endregion

		#region Nested State Machine Exception
		public class StateMachineException : Exception
		{
			public StateMachineException() { }
			public StateMachineException(string message) : base(message) { }
			public StateMachineException(string message, Exception inner) : base(message, inner) { }
		}
		#endregion

		#region StateMachine Private Nested Classes
		private class StateTypeInfo
		{
			private List<Type> childStateTypes;

			public Type BaseStateType
			{
				get; set;
			}
			public Type DerivedStateType
			{
				get; set;
			}
			public Type ParentStateType
			{
				get; set;
			}
			public List<Type> ChildStateTypes
			{
				get
				{
					return this.childStateTypes;
				}
			}

			public void AddChildStateType(Type stateType)
			{
				if (this.childStateTypes == null)
				{
					this.childStateTypes = new List<Type>();
				}

				this.childStateTypes.Add(stateType);
			}
		}

		/// <summary>
		/// Default state - will be used for all States that don't set a state explicitly.
		/// </summary>
		private class DefaultState : State
		{
		}

		#endregion

		private const int MaxChainedChangeStateCount = 25;

		private readonly State defaultState;
		private State initialState;
		private Dictionary<Type, State> states;
		private Dictionary<Type, StateTypeInfo> stateTypeInfoTable;

		private static Dictionary<Type, StateMachine> stateMachines = new Dictionary<Type, StateMachine>();

		// ------------------------------ State Machine Abstraction Functions ------------------------------
		protected StateMachine()
		{
			this.states = new Dictionary<Type, State>();
			this.stateTypeInfoTable = new Dictionary<Type, StateTypeInfo>();
			this.defaultState =  CreateDefaultState();
		}
		
		private static StateMachine FindOrBuildStateMachine(Type declaringType)
		{
			StateMachine stateMachine = null;

			if (stateMachines.TryGetValue(declaringType, out stateMachine))
			{
				return stateMachine;
			}

			var currentType = declaringType;
			while (currentType != null)
			{
				Type stateMachineType = FindNestedStateMachineType(currentType);
				if (stateMachineType != null)
				{
					if (stateMachine == null)
					{
						// Build the type from the type definition:
						try
						{
							// Re-resolving by assembly-qualified name yields the same type; one
							// StateMachine is created per declaring user type, even when found on
							// a base class.
							stateMachine = (StateMachine)Activator.CreateInstance(
								Type.GetType(stateMachineType.AssemblyQualifiedName));

							stateMachines.Add(declaringType, stateMachine);
						}
						catch (TargetInvocationException e)
						{
							// Don't use the Reflection exception, use the inner one:
							throw e.InnerException;
						}
					}
					Type[] stateTypes = FindNestedStateTypes(stateMachineType);
					// States from base user types are added later, and their abstract classes are
					// folded into the derived states already registered.
					stateMachine.AddStatesIntoState(stateTypes, null);
				}
				// The user type's base classes are also searched, so a derived user can add states
				// to a base user's machine.
				currentType = GetNextBaseUserType(currentType);
			}
			if (stateMachine != null)
			{
				FindAndSetInitialState(stateMachine);
			}

			return stateMachine;
		}

		/// <summary>
		/// Debug utility to find State Machine Types in a Class Instance.
		/// </summary>
		/// <returns>The nested state machine type or null if there is not one.</returns>
		/// <param name="containingType">Containing type of the State Machine.</param>
		private static Type FindNestedStateMachineType(Type containingType)
		{
			List<Type> nestedStateMachineTypes = new List<Type>();
			var nestedTypes = containingType.GetNestedTypes(BindingFlags.NonPublic | BindingFlags.Public);
			foreach (Type nestedTypeInfo in nestedTypes)
			{
				if (nestedTypeInfo.IsSubclassOf(typeof(StateMachine)))
				{
					nestedStateMachineTypes.Add(nestedTypeInfo);
				}
			}

			if (nestedStateMachineTypes.Count == 0)
			{
				return null;
			}

			if (nestedStateMachineTypes.Count > 1)
			{
				throw new StateMachineException(
					string.Format("More than 1 StateMachine was found in [{0}] - this is not allowed!",
					containingType.Name));
			}

			if (nestedStateMachineTypes[0].IsPublic || nestedStateMachineTypes[0].IsNestedPublic)
			{
				throw new StateMachineException(
						string.Format("StateMachine [{0}] is public, which is not allowed!",
						nestedStateMachineTypes[0].Name));
			}

			return nestedStateMachineTypes[0];
		}

		private static Type[] FindNestedStateTypes(Type containingType)
		{
			List<Type> nestedStateTypes = new List<Type>();
			Type[] nestedTypes = containingType.GetNestedTypes(BindingFlags.NonPublic | BindingFlags.Public);
			foreach (Type nestedType in nestedTypes)
			{
				if (nestedType.IsSubclassOf(typeof(State)))
				{
					if (nestedType.IsPublic || nestedType.IsNestedPublic)
					{
						throw new State.StateException(
								string.Format("State [{0}] is public, which is not allowed!",
								nestedType.Name));
					}
					nestedStateTypes.Add(nestedType);
				}
			}

			return nestedStateTypes.ToArray();
		}

		private static Type GetNextBaseUserType(Type userType)
		{
			if (userType == typeof(object))
			{
				return null;
			}
			return userType.BaseType;
		}

		private static void FindAndSetInitialState(StateMachine stateMachine)
		{
			stateMachine.initialState = stateMachine.states[typeof(DefaultState)];

			StateTypeInfo defaultStateInfo = stateMachine.stateTypeInfoTable[typeof(DefaultState)];
			if (defaultStateInfo.ChildStateTypes != null)
			{
				for (int i = 0; i < defaultStateInfo.ChildStateTypes.Count; i++)
				{
					// Only direct children of DefaultState are checked; the first one with the
					// attribute wins and resolves to its most derived type.
					if (State.DoesStateTypeHaveInitialStateAttribute(defaultStateInfo.ChildStateTypes[i]))
					{
						stateMachine.initialState = stateMachine.states[stateMachine.GetMostDerivedStateType(defaultStateInfo.ChildStateTypes[i])];
						break;
					}
				}
			}

			// A machine whose only state is DefaultState needs no initial state.
			if (stateMachine.states.Count > 1 && stateMachine.initialState.GetType() == typeof(DefaultState))
			{
				throw new StateMachineException(
					string.Format("No initial State has been set for [{0}]", stateMachine.ToString()));
			}
		}

		private void AddStatesIntoState(Type[] stateTypes, Type parentStateType)
		{
			// Deeper subclasses are added first, so a base state is always folded into them.
			foreach (Type stateType in stateTypes.OrderByDescending(t => GetStateInheritanceDepth(t)))
			{
				AddStateToTypeInfo(stateType, parentStateType);
				AddStateIfUnique(stateType, parentStateType);
				Type[] nestedStateTypes = FindNestedStateTypes(stateType);
				AddStatesIntoState(nestedStateTypes, stateType);
			}
		}

		private static int GetStateInheritanceDepth(Type stateType)
		{
			int depth = 0;
			for (Type baseType = stateType.BaseType; baseType != null; baseType = baseType.BaseType)
			{
				depth++;
			}
			return depth;
		}

		/// <summary>
		///	Recursive function to build encapsulated state types and add them to stateHierarchy starting at root.
		/// </summary>
		private bool AddStateIfUnique(Type stateType, Type parentStateType)
		{
			// If the user hasn't set a parentState in the declaration, we consider it to be the DefaultState
			if (parentStateType == null && stateType != typeof(DefaultState))
			{
				parentStateType = typeof(DefaultState);
			}

			// See if this state type is a new one, or if an even more derived version of it has already been added.
			// In that case don't add this one to the lookup tables.
			// We want to guarantee We're never processing Enter etc. for an abstract State class type, as they would
			// have been replaced by the more derived type.
			foreach (KeyValuePair<Type, State> kvp in states)
			{
				// A more derived class already stands for this type, so the base class gets no
				// instance of its own.
				if (kvp.Key.IsSubclassOf(stateType))
				{
					return false;
				}

				// Redirects to the registered most derived version of the parent, so the hierarchy
				// links to concrete State objects.
				if (parentStateType != null && kvp.Key.IsSubclassOf(parentStateType))
				{
					parentStateType = kvp.Key;
				}
			}

			var state = (State)Activator.CreateInstance(Type.GetType(stateType.AssemblyQualifiedName));
			this.states.Add(stateType, state);

			// The parent must already be in states; parents are added before their nested
			// children.
			State parentState = (parentStateType == null) ? null : this.states[parentStateType];
			state.Initialize(parentState);

			return true;
		}

		private void AddStateToTypeInfo(Type stateType, Type parentStateType)
		{
			var typeInfo = new StateTypeInfo();
			typeInfo.BaseStateType = stateType.BaseType;
			if (typeInfo.BaseStateType == typeof(State))
			{
				typeInfo.BaseStateType = null;
			}

			foreach (KeyValuePair<Type, StateTypeInfo> kvp in stateTypeInfoTable)
			{
				// Links a derived type only if it was registered earlier; one registered later
				// does not update this entry.
				if (kvp.Key.BaseType != null && kvp.Key.BaseType == stateType)
				{
					typeInfo.DerivedStateType = kvp.Key;
				}
			}
			if (parentStateType == null && stateType != typeof(DefaultState))
			{
				parentStateType = typeof(DefaultState);
			}
			typeInfo.ParentStateType = parentStateType;
			stateTypeInfoTable.Add(stateType, typeInfo);
			if (parentStateType != null)
			{
				// The parent's type info must already exist, or this lookup throws.
				stateTypeInfoTable[parentStateType].AddChildStateType(stateType);
			}
		}

		private State CreateDefaultState()
		{
			AddStatesIntoState(new Type[] { typeof(DefaultState) }, null);
			State defaultState = this.states[typeof(DefaultState)];
			try
			{
				// Handle methods written on the StateMachine class itself become DefaultState
				// handlers, the last fallback for every message.
				defaultState.FillHandlerTableWithMethodsFromType(GetType());
			}
			catch (State.StateException e)
			{
				throw new StateMachineException(
					string.Format("StateMachine encountered a State exception when building the DefaultState: [{0}]",
					e.Message)
					);
			}
			return defaultState;
		}

		private Type GetMostDerivedStateType(Type stateType)
		{
			StateTypeInfo stateInfo = this.stateTypeInfoTable[stateType];
			// Follows the chain of derived types to the leaf, so an abstract base state resolves
			// to its concrete class.
			while (stateInfo.DerivedStateType != null)
			{
				stateType = stateInfo.DerivedStateType;
				stateInfo = this.stateTypeInfoTable[stateInfo.DerivedStateType];
			}

			return stateType;
		}
	}

	#region StateMachine IDs for External Interfaces
	public interface IMessageReceiver
	{
		void SendMsg<T>(T msg) where T : struct;
	}

	public interface IStateMachineUser
	{
		StateMachine.Instance StateMachineInstance { get; set; }
	}
	#endregion
}
