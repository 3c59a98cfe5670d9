// The library's example: a value in the cache, a file in storage, and a table on the server's
// database, each read back. Run it while AppServer is up.
using System;
using System.Configuration;
using System.Data;
using System.Text;
using ZENSANIA.Data.Access;
using ZENSANIA.Distributed;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            // The same "Efir" address feeds both the cache client and the socket bridger below;
            // AppSettings gives null when the key is absent.
            string efir = ConfigurationManager.AppSettings["Efir"];

            CachedClient cache = new CachedClient { Url = efir, Timeout = 5000 };
            cache.SetString("greeting", "hello from the cache");
            Console.WriteLine("cache: greeting = {0}", cache.GetString("greeting"));

            StorageClient storage = new StorageClient { ServiceName = "Storage" };
            storage.SaveFile("example", "notes.txt", Encoding.UTF8.GetBytes("hello from storage"));
            // The stored bytes are decoded with UTF-8, the encoding used to save them, so the text
            // prints as written.
            Console.WriteLine("storage: example/notes.txt = {0}", Encoding.UTF8.GetString(storage.GetFile("example", "notes.txt")));

            DataAccessor data = new DataAccessor { ServiceBridger = new SocketBridger { Url = efir, Timeout = 5000 } };
            // Dropping the table first lets the example run again without CREATE TABLE failing on
            // the table left by the last run.
            data.Execute("DROP TABLE IF EXISTS books");
            data.Execute("CREATE TABLE books (id INTEGER PRIMARY KEY, title TEXT)");
            // Each title goes in as the @title parameter, not in the SQL text, and id is left out
            // for the database to fill.
            foreach (string title in new[] { "Dune", "Emma" })
                data.Execute("INSERT INTO books (title) VALUES (@title)", new ParameterCollection { { "@title", title } });
            foreach (DataRow row in data.QueryDataTable("SELECT id, title FROM books ORDER BY id").Rows)
                Console.WriteLine("data: books {0} = {1}", row["id"], row["title"]);
        }
    }
}
