/*
 * Tests StorageClient against the server's Storage service. Files are saved, read, checked and
 * deleted with or without an organization argument, and copied down to a local cache and back up
 * from it. A path without an organization resolves through the session's DataSet. Other tests use
 * reflection to check that random download names do not repeat, and check the errors raised for a
 * missing file or service name.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using ZENSANIA.Distributed;
using Xunit;

namespace ZENSANIA.Tests
{
    public class StorageTests
    {
        /// <summary>
        /// Names the server service; a client without it fails with ConfigurationErrorsException.
        /// </summary>
        private readonly StorageClient client = new StorageClient { ServiceName = "Storage" };

        public StorageTests()
        {
            TestServer.Start();
        }

        [Fact]
        public void StorageClientKeepsFilesOnTheServer()
        {
            client.SaveFile("org1", "docs", "a.txt", new byte[] { 1, 2 });
            Assert.True(client.FileIsExists("org1", "docs", "a.txt"));
            Assert.Equal(new byte[] { 1, 2 }, client.GetFile("org1", "docs", "a.txt"));

            client.SaveFile("docs", "b.txt", new byte[] { 3 });
            // Writes the file to a local path and returns that path.
            string local = client.DownFile("docs", "b.txt");
            Assert.Equal(new byte[] { 3 }, File.ReadAllBytes(local));

            client.UpFile("docs", "c.txt", local);
            Assert.Equal(new byte[] { 3 }, client.GetFile("docs", "c.txt"));

            client.ClearCache();
            // Clearing the cache removes the whole directory that held the downloaded file.
            Assert.False(Directory.Exists(Path.GetDirectoryName(local)));

            client.DeleteFile("org1", "docs", "a.txt");
            client.DeleteFile("docs", "b.txt");
            Assert.False(client.FileIsExists("org1", "docs", "a.txt"));
            Assert.False(client.FileIsExists("docs", "b.txt"));
        }

        [Fact]
        public void DownFileNamesDifferEvenWithinOneClockTick()
        {
            // Reaches the private nested generator; 1000 calls with length 12 must all differ.
            MethodInfo generate = typeof(StorageClient).GetNestedType("RandomStringGenerator", BindingFlags.NonPublic).GetMethod("GenerateRandomString");

            var names = Enumerable.Range(0, 1000).Select(i => (string)generate.Invoke(null, new object[] { 12 }));
            Assert.Equal(1000, names.Distinct().Count());
        }

        [Fact]
        public void WithoutAnOrganizationTheSessionsDataSetIsUsed()
        {
            client.SaveFile("org2", "docs", "d.txt", new byte[] { 4 });

            // With no session, the path without an organization does not find org2's file.
            Assert.False(client.FileIsExists("docs", "d.txt"));
            using (TestServer.UseSession(Guid.NewGuid(), "org2"))
            {
                Assert.True(client.FileIsExists("docs", "d.txt"));
                client.DeleteFile("docs", "d.txt");
            }
            Assert.False(client.FileIsExists("org2", "docs", "d.txt"));

            // A DataSet that is not a string makes the organization lookup fail with
            // InvalidCastException.
            using (TestServer.UseSession(Guid.NewGuid(), 42))
                Assert.Throws<InvalidCastException>(() => client.FileIsExists("docs", "d.txt"));
        }

        [Fact]
        public void AMissingFileOrServiceNameIsAnError()
        {
            Assert.ThrowsAny<FaultException>(() => client.GetFile("org1", "docs", "missing.txt"));
            // A missing local file is raised on the client, not as a service fault.
            Assert.Throws<FileNotFoundException>(() => client.UpFile("docs", "e.txt", "missing.txt"));
            Assert.Throws<System.Configuration.ConfigurationErrorsException>(() => new StorageClient().FileIsExists("docs", "a.txt"));
        }
    }
}
