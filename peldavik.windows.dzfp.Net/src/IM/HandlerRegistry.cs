/*
 * Maps a message type, keyed by its full type name, either to a handler type that is created fresh
 * on each resolve or to one shared handler instance. When nothing matches, it falls back to a new
 * DefaultMessageHandler.
 */
using System;
using System.Collections.Generic;

namespace peldavik.windows.dzfp.Net.IM
{
    public class HandlerRegistry
    {
        /// <summary>
        /// Handler types keyed by the full name of the message type. Dictionary.Add throws on a
        /// second registration under the same name, so Remove must come first to replace one.
        /// </summary>
        private readonly Dictionary<string, Type> _handlers = new Dictionary<string, Type>();
        /// <summary>
        /// Shared handler objects, kept apart from _handlers: the Resolve methods only read
        /// _handlers, and ResolveInstance only reads this dictionary.
        /// </summary>
        private readonly Dictionary<string, IMessageHandler> _handlerInstances = new Dictionary<string, IMessageHandler>();
        public void Register<T, THandler>() where THandler : IMessageHandler
        {
            _handlers.Add(typeof(T).FullName, typeof(THandler));
        }
        public void RegisterInstance<T>(IMessageHandler handler)
        {
            _handlerInstances.Add(typeof(T).FullName, handler);
        }
        public void RemoveInstance<T>()
        {
            _handlerInstances.Remove(typeof(T).FullName);
        }
        public void Remove<T>()
        {
            _handlers.Remove(typeof(T).FullName);
        }
        public IMessageHandler Resolve<T>()
        {
            if (_handlers != null)
            {
                string name = typeof(T).FullName;
                if (_handlers.ContainsKey(name))
                {
                    // Each call builds a new handler, so the registered type needs a public
                    // parameterless constructor.
                    return (IMessageHandler)Activator.CreateInstance(_handlers[typeof(T).FullName]);
                }
            }
            return new DefaultMessageHandler();
        }
        public IMessageHandler ResolveInstance(Type type)
        {
            if (_handlerInstances != null && type != null)
            {
                if (_handlerInstances.ContainsKey(type.FullName))
                {
                    return _handlerInstances[type.FullName];
                }
            }
            return new DefaultMessageHandler();
        }
        public IMessageHandler Resolve(Type type)
        {
            if (_handlers != null && type != null)
            {
                if (_handlers.ContainsKey(type.FullName))
                {
                    return (IMessageHandler)Activator.CreateInstance(_handlers[type.FullName]);
                }
            }

            return new DefaultMessageHandler();
        }
    }
}
