/*
 * Builds a table mapping each struct message type to a delegate for a non-public instance method
 * named Handle on T. Dispatch then calls the delegate for the message's compile-time type on a
 * given object. The constructor throws ArgumentException for a Handle method that is public, does
 * not take exactly one parameter, or takes a non-struct. Dispatch returns false when nothing
 * matches.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace MelbeTiaGames.StateMachine
{
	/// <summary>
	/// Dispatchers messages of a given type to methods on that type (the declaring type!).
	/// </summary>
	public class MessageDispatcher<T>
	{
		private readonly Handler[] handlers;

		public MessageDispatcher()
		{
			var methods = (MethodInfo[])typeof(T).GetMember("Handle", MemberTypes.Method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

			handlers = new Handler[methods.Length];
			var actionTypeArguments = new[] { typeof(T), null };
			int i = 0;
			foreach (var method in methods)
			{
				if (method.IsPublic)
				{
					throw new ArgumentException(string.Format("Message handler [{0} : {1}] must be private or protected.", method.DeclaringType, method));
				}

				var parameters = method.GetParameters();
				if (parameters.Length != 1)
				{
					throw new ArgumentException(string.Format("Message handler [{0} : {1}] parameter must be a single struct.", method.DeclaringType, method));
				}
				var messageType = parameters[0].ParameterType;
				if (!messageType.IsValueType)
				{
					throw new ArgumentException(string.Format("Message handler [{0} : {1}] parameter must be a single struct.", method.DeclaringType, method));
				}

				// Slot 1 is overwritten for each handler, so a Handle(Foo) method yields Action<T,
				// Foo>.
				actionTypeArguments[1] = messageType;
				Type actionType = typeof(Action<,>).MakeGenericType(actionTypeArguments);
				// This is an open delegate over an instance method, so the first Action argument
				// becomes the target object.
				var action = method.CreateDelegate(actionType);

				handlers[i++] = new Handler(messageType, action);
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Dispatch<Message>(T obj, Message message) where Message : struct
		{
			for (int i = 0; i < handlers.Length; i++)
			{
				// Matching needs exact type equality, and the first match in the scan wins.
				if (handlers[i].MessageType == typeof(Message))
				{
					var handler = (Action<T, Message>)handlers[i].Action;
					handler(obj, message);
					return true;
				}
			}
			return false;
		}

		private readonly struct Handler
		{
			public readonly Type MessageType;
			public readonly Delegate Action;

			public Handler(Type messageType, Delegate action)
			{
				MessageType = messageType;
				Action = action;
			}
		}
	}
}
