/*
 * Wraps a remote cache service behind one reusable socket connection object and offers byte,
 * string, binary-object and XML-typed access to it. Every public operation first calls GetBridger,
 * which creates the single SocketBridger on first use and copies the current Url, Timeout and
 * EnableLogging onto it. It then asks ServiceContainer for an ICacheService bound to that bridger
 * and forwards the call. The typed helpers only convert values to or from bytes and go through Set
 * and Get. The getter used must therefore match the setter: UTF-8 text, SerializeHelper objects,
 * or XML for a given type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using ZENSANIA.Services.Locators;
using ZENSANIA.Services;

namespace ZENSANIA.Distributed
{
    /// <summary>
    /// 分布式服务缓存客户端
    /// </summary>
    public class CachedClient
    {
        /// <summary>
        /// Created lazily by GetBridger and reused by every call on this instance; no other member
        /// assigns it.
        /// </summary>
        private SocketBridger Bridger;

        public CachedClient()
        {

        }

        public string Url { get; set; }

        public int Timeout { get; set; }

        public bool EnableLogging { get; set; }

        /// <summary>
        /// Settings are copied on each call rather than once, so changing Url, Timeout or
        /// EnableLogging between calls takes effect on the next operation without creating a new
        /// bridger.
        /// </summary>
        private SocketBridger GetBridger()
        {
            if (Bridger == null)
            {
                Bridger = new SocketBridger();
            }

            if (Bridger.Url != Url)
            {
                Bridger.Url = Url;
            }

            if(Bridger.Timeout != Timeout)
            {
                Bridger.Timeout = Timeout;
            }

            if (Bridger.EnableLogging != EnableLogging)
            {
                Bridger.EnableLogging = EnableLogging;
            }

            return Bridger;
        }

        public void Set(string key, byte[] value)
        {
            var bridger = this.GetBridger();

            // A service is resolved on each call against the shared bridger; every operation below
            // repeats this pattern.
            var service = ZENSANIA.Services.ServiceContainer.GetService<ICacheService>(bridger);

            service.Set(key, value);
        }

        public byte[] Get(string key)
        {
            var bridger = this.GetBridger();

            var service = ZENSANIA.Services.ServiceContainer.GetService<ICacheService>(bridger);

            return service.Get(key);
        }

        public void Remove(string key)
        {
            var bridger = this.GetBridger();

            var service = ZENSANIA.Services.ServiceContainer.GetService<ICacheService>(bridger);

            service.Remove(key);
        }

        public bool Exist(string key)
        {
            var bridger = this.GetBridger();

            var service = ZENSANIA.Services.ServiceContainer.GetService<ICacheService>(bridger);

            return service.Exist(key);
        }

        public double Memory()
        {
            var bridger = this.GetBridger();

            var service = ZENSANIA.Services.ServiceContainer.GetService<ICacheService>(bridger);

            return service.Memory();
        }

        public int Count()
        {
            var bridger = this.GetBridger();

            var service = ZENSANIA.Services.ServiceContainer.GetService<ICacheService>(bridger);

            return service.Count();
        }

        public void SetString(string key, string value)
        {
            this.Set(key, System.Text.Encoding.UTF8.GetBytes(value));
        }

        public string GetString(string key)
        {
            var bytes = this.Get(key);

            return System.Text.Encoding.UTF8.GetString(bytes);
        }

        public void SetObject(string key, object value)
        {
            this.Set(key, ZENSANIA.Serialization.SerializeHelper.Serialize(value));
        }

        public object GetObject(string key)
        {
            var bytes = this.Get(key);

            return ZENSANIA.Serialization.SerializeHelper.Deserialize(bytes);
        }

        /// <summary>
        /// A byte[] argument binds to the non-generic Set instead, so raw bytes are stored as they
        /// are rather than XML-encoded.
        /// </summary>
        public void Set<T>(string key, T value)
        {
            this.Set(key, this.XmlSerialize(value));
        }

        public T Get<T>(string key)
        {
            var bytes = this.Get(key);

            return this.XmlDeserialize<T>(bytes);
        }

        #region 私有方法

        /// <summary>
        /// The serializer is built for the declared T, not the runtime type, so Get&lt;T&gt; must
        /// be called with that same type to read the XML back.
        /// </summary>
        private byte[] XmlSerialize<T>(T obj)
        {
            XmlSerializer xs = new XmlSerializer(typeof(T));

            using (MemoryStream ms = new MemoryStream())
            {
                xs.Serialize(ms, obj);

                return ms.ToArray();
            }
        }

        private T XmlDeserialize<T>(byte[] bytes)
        {
            using (MemoryStream ms = new MemoryStream(bytes))
            {
                ms.Position = 0;

                XmlSerializer xs = new XmlSerializer(typeof(T));

                return (T)xs.Deserialize(ms);
            }
        }

        #endregion

    }
}
