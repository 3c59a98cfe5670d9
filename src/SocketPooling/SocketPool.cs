/*
 * Keeps one pool of TCP socket objects for each address-and-port key, reached through one lazily
 * created shared instance. AcquireSocket finds or creates the pool for the endpoint and pops a
 * socket from it. Release pushes a socket back into the pool chosen by that socket's own address
 * and port. The dictionary of pools is guarded by locking on the dictionary itself.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Pooling;

namespace SocketPooling
{
    class SocketPool
    { 
        /// <summary>
        /// Created by the first GetInstance call and not replaced afterwards.
        /// </summary>
        private static SocketPool instance = null;
        /// <summary>
        /// Used only to guard creation of the shared instance, not the pool dictionary.
        /// </summary>
        private static readonly object syncHelper = new object();

        /// <summary>
        /// Pools are added the first time their key is requested; this class never removes them.
        /// </summary>
        private Dictionary<string, ObjectPool<ZENSANIA.Sockets.SocketTcp>> hashList;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private SocketPool() 
        {
            hashList = new Dictionary<string, ObjectPool<ZENSANIA.Sockets.SocketTcp>>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ObjectPool<ZENSANIA.Sockets.SocketTcp> GetSocketQueue(string ipAddress, int port)
        {
            // Address and port are formatted into one key, so each distinct pair maps to its own
            // pool.
            string key = string.Format(ResourceManager.StringTable.rPJwvgtCqq(0), ipAddress, port);

            ObjectPool<ZENSANIA.Sockets.SocketTcp> queue = null;

            // The lookup and the insert are under one lock, so every caller gets the one pool
            // kept for a key.
            lock (hashList)
            {
                if (!hashList.TryGetValue(key, out queue))
                {
                    queue = new ObjectPool<ZENSANIA.Sockets.SocketTcp>(0);

                    hashList.Add(key, queue);
                }
            }

            return queue;
        }

        /// <summary>
        /// Synchronized locks on the instance, so acquires run one at a time; Release has no such
        /// lock and relies only on the dictionary lock for its lookup.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]
        public ZENSANIA.Sockets.SocketTcp AcquireSocket(string ipAddress, int port) 
        {
            ObjectPool<ZENSANIA.Sockets.SocketTcp> queue = GetSocketQueue(ipAddress, port);

            ZENSANIA.Sockets.SocketTcp socket = queue.Pop();

            // An open socket is returned unchanged with the settings it already carries; only a
            // closed one is given the requested endpoint and a fresh logger.
            if (!socket.IsClosed)
                return socket;

            socket.IPAddress = ipAddress;
            socket.Port = port;

            socket.Logger = ZENSANIA.Loggers.Logger.GetWorker();

            return socket;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Release(ZENSANIA.Sockets.SocketTcp socket)
        {
            if (socket == null)
                return;

            // The socket's current IPAddress and Port pick the pool, so changing them after
            // acquiring moves the socket to a different pool on release.
            ObjectPool<ZENSANIA.Sockets.SocketTcp> queue = GetSocketQueue(socket.IPAddress, socket.Port);
            queue.Push(socket);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SocketPool GetInstance() 
        {
            // The outer test skips the lock once the instance exists; the inner test stops two
            // threads that both saw null from each creating one.
            if (instance == null)
            {
                lock (syncHelper)
                {
                    if (instance == null)
                        instance = new SocketPool();
                }
            }

            return instance;
        }
    }
}
