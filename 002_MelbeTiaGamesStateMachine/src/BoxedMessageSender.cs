using System;
using System.Collections.Generic;
using System.Reflection;

namespace MelbeTiaGames.StateMachine
{
	/// <summary>
	/// Dispatches boxed messages to the IMessageReceiver.  This is considered a semi-dangerous class, as it introspects
	/// on the Message instance to post it boxed as its concrete type.  Some dangers:
	/// 1. MessageDispatcher.Dispatch will box message and re-dispatch them semi-recursively through the stack,
	/// which means checks (such as Instance.handlingState) can catch you incorrectly.
	/// </summary>
	public static class BoxedMessageSender
	{
		/// <summary>
		/// One cached sender per concrete message type, built on first use of that type.
		/// </summary>
		private static Dictionary<Type, Action<IMessageReceiver, object>> senders = new Dictionary<Type, Action<IMessageReceiver, object>>();

		/// <summary>
		/// Looked up by name, so renaming GetSendMsg breaks every boxed send.
		/// </summary>
		private static MethodInfo getSendMsgInfo = typeof(BoxedMessageSender).GetMethod("GetSendMsg");
		private static Type[] types = new Type[1];

		/// <summary>
		/// Provides boxed, maintained access to the IMessageReceiver's SendMsg method.
		/// Forwards the boxed message to the underlying receiver.
		/// </summary>
		/// <param name="receiver">Receiver instance to send the boxed message to.</param>
		/// <param name="msg">Boxed message that is being forwarded.</param>
		public static void SendMsg(IMessageReceiver receiver, object msg)
		{
			var msgType = msg.GetType();
			Action<IMessageReceiver, object> sender;
			if (!senders.TryGetValue(msgType, out sender))
			{
				// The shared one-element array is refilled on each cache miss rather than
				// allocated.
				types[0] = msgType;
				// Closing the generic over the runtime type lets the message be unboxed to its
				// concrete struct, so the receiver's generic SendMsg sees that type instead of
				// object.
				var getSendMsg = ((Func<Action<IMessageReceiver, object>>)getSendMsgInfo.MakeGenericMethod(types).CreateDelegate(typeof(Func<Action<IMessageReceiver, object>>)));
				sender = getSendMsg();
				senders.Add(msgType, sender);
			}

			sender(receiver, msg);
		}

		public static Action<IMessageReceiver, object> GetSendMsg<T>() where T : struct
		{
			return Invoker<T>.SendMsg;
		}

		private static class Invoker<T> where T : struct
		{
			public static Action<IMessageReceiver, object> SendMsg = Invoke;
			private static void Invoke(IMessageReceiver receiver, object message)
			{
				// The cast succeeds only because the cached sender was built for exactly msg's
				// runtime type.
				receiver.SendMsg((T)message);
			}
		}
	}
}
