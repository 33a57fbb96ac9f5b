/*
 * Builds a lookup from message protocol to handler delegate by scanning for methods marked with
 * MessageHandlerAttribute, and lets callers fetch a handler by protocol. The dictionary starts
 * empty, so CanGetHandler finds nothing until LoadHandlers has run. Each marked method must match
 * MessageHandlerDelegate, or CreateDelegate throws while loading.
 */
using System;
using System.Reflection;
using Atom.Core.Collections;
using Atom.Core.Diagnostics;

namespace Atom.Core.Networking.Messages
{
    public static class MessageHandlerLoader
    {
        private static readonly Dictionary<MessageProtocol, MessageHandlerDelegate> Handlers = new Dictionary<MessageProtocol, MessageHandlerDelegate>();

        public static void LoadHandlers()
        {
            foreach (Pair<MessageHandlerAttribute, MethodInfo> pair in AtomAssembly.GetMethodsWithAttribute<MessageHandlerAttribute>())
            {
                MessageHandlerAttribute attribute = pair.First;
                MethodInfo method = pair.Second;
                // When two methods claim the same protocol, a warning is logged and the one found
                // later replaces the earlier.
                if (Handlers.ContainsKey(attribute.Protocol))
                {
                    Log.Warning($"Duplicate message handler found [{attribute.Protocol}]");
                    Handlers.Remove(attribute.Protocol);
                }
                Handlers.Add(attribute.Protocol, (MessageHandlerDelegate)Delegate.CreateDelegate(typeof(MessageHandlerDelegate), method));
            }
            Log.Info($"Loaded {Handlers.Count} message handler(s)");
        }

        public static bool CanGetHandler(MessageProtocol protocol, out MessageHandlerDelegate handler)
        {
            return Handlers.TryGetValue(protocol, out handler);
        }
    }
}
