/*
 * Holds the remote accessors' error texts in a fixed table and returns them by key.
 */
using System.Collections.Generic;

namespace ZENSANIA.Distributed.Services
{
    /// <summary>
    /// The remote accessors' messages, by name.
    /// </summary>
    public static class Res
    {
        private static readonly Dictionary<string, string> texts = new Dictionary<string, string>
        {
            { "InvalidDataAccessOper", "Transactions do not cross to the remote data accessor." },
            { "InvalidDataBaseOperation", "A data reader handler cannot run through the remote data accessor." },
        };

        public static string Get(string name)
        {
            // An unknown name throws KeyNotFoundException from the dictionary indexer rather than
            // giving null, so every key callers pass must be listed above.
            return texts[name];
        }
    }
}
