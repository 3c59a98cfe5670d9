/*
 * Gives file access to a storage service chosen by ServiceName, with each file keyed by
 * organization, directory and file name. One set of methods takes the organization from the
 * caller. A second set, kept for older callers, fills it in from the running application's session
 * through GetCurrentOrganization. DownFile copies a stored file into a new folder under the
 * application base directory, named by a fixed prefix and a random suffix, and returns the file's
 * path; ClearCache deletes every folder whose name starts with that prefix. A private generator
 * builds the random names from a seeded Random.
 */
using ZENSANIA.Services.Locators;
using ZENSANIA.Services;
using System;
using System.Linq;
using System.IO;

namespace ZENSANIA.Distributed
{
    public class StorageClient
    {
        private static readonly string LocalCacheDirName = "$LocalCache$";

        public string ServiceName { get; set; }

        /// <summary>
        /// Returns an empty string when no Application instance exists. Otherwise Session.DataSet
        /// is cast to string, so a non-string value throws InvalidCastException and a null one is
        /// passed on as the organization.
        /// </summary>
        private string GetCurrentOrganization()
        {
            string org;

            if (ZENSANIA.Application.Instance == null)
            {
                org = string.Empty;
            }
            else
            {
                org = (string)ZENSANIA.Application.Instance.Session.DataSet;
            }

            return org;
        }

        #region 本地多租户

        /// <summary>
        /// 判断文件是否存在
        /// </summary>
        public bool FileIsExists(string organization, string directory, string fileName)
        {
            // The current ServiceName is passed to ServiceFactory on every call rather than
            // resolved once.
            var service = ServiceFactory.GetService<IStorageService>(this.ServiceName);

            return service.FileIsExists(organization, directory, fileName);
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        public byte[] GetFile(string organization, string directory, string fileName)
        {
            var service = ServiceFactory.GetService<IStorageService>(this.ServiceName);

            return service.GetFile(organization, directory, fileName);
        }

        /// <summary>
        /// 保存文件
        /// </summary>
        public void SaveFile(string organization, string directory, string fileName, byte[] data)
        {
            var service = ServiceFactory.GetService<IStorageService>(this.ServiceName);

            service.SaveFile(organization, directory, fileName, data);
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        public void DeleteFile(string organization, string directory, string fileName)
        {
            var service = ServiceFactory.GetService<IStorageService>(this.ServiceName);

            service.DeleteFile(organization, directory, fileName);
        }

        #endregion

        #region 兼容版本

        /// <summary>
        /// 判断文件是否存在
        /// 兼容已经存在的功能
        /// </summary>
        public bool FileIsExists(string directory, string fileName)
        {
            // Behaves like the explicit overload, with the organization read from
            // GetCurrentOrganization at call time.
            var service = ServiceFactory.GetService<IStorageService>(this.ServiceName);

            return service.FileIsExists(this.GetCurrentOrganization(), directory, fileName);
        }

        /// <summary>
        /// 下载文件
        /// 兼容已经存在的功能
        /// </summary>
        public byte[] GetFile(string directory, string fileName)
        {
            var service = ServiceFactory.GetService<IStorageService>(this.ServiceName);

            return service.GetFile(this.GetCurrentOrganization(), directory, fileName);
        }

        /// <summary>
        /// 保存文件
        /// 兼容已经存在的功能
        /// </summary>
        public void SaveFile(string directory, string fileName, byte[] data)
        {
            var service = ServiceFactory.GetService<IStorageService>(this.ServiceName);

            service.SaveFile(this.GetCurrentOrganization(), directory, fileName, data);
        }

        /// <summary>
        /// 删除文件
        /// 兼容已经存在的功能
        /// </summary>
        public void DeleteFile(string directory, string fileName)
        {
            var service = ServiceFactory.GetService<IStorageService>(this.ServiceName);

            service.DeleteFile(this.GetCurrentOrganization(), directory, fileName);
        }


        /// <summary>
        /// 下载文件到本地
        /// 兼容已经存在的功能
        /// </summary>
        /// <returns>本地文件地址</returns>
        public string DownFile(string directory, string fileName)
        {
            byte[] data;

            string name;

            string local;

            // The file is read through the compatibility GetFile, so it comes from the current
            // organization.
            data = this.GetFile(directory, fileName);

            // Each download gets its own folder, the prefix followed by twelve random characters,
            // which is how ClearCache finds it later.
            name = RandomStringGenerator.GenerateRandomString(12);

            string localRoot = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LocalCacheDirName + name);

            if (!System.IO.Directory.Exists(localRoot))
            {
                System.IO.Directory.CreateDirectory(localRoot);
            }

            // The local file name is a second random string, not fileName, so the returned path
            // carries no extension from the stored file.
            name = RandomStringGenerator.GenerateRandomString(12);

            local = System.IO.Path.Combine(localRoot, name);

            if(System.IO.File.Exists(local))
            {
                System.IO.File.Delete(local);
            }

            FileHelpers.FileUtility.SaveFile(local, data);

            return local;
        }

        /// <summary>
        /// 上传文件到服务端
        /// 兼容已经存在的功能
        /// </summary>
        public void UpFile(string directory, string fileName, string localFile)
        {
            // Reads the whole local file into memory, then stores it under the current
            // organization.
            byte[] data = FileHelpers.FileUtility.ReadFile(localFile);

            this.SaveFile(directory, fileName, data);
        }

        /// <summary>
        /// 清除本地缓存
        /// </summary>
        public void ClearCache()
        {
            // Removes every folder that DownFile made under the application base directory, each
            // named by the prefix and a random suffix, with the files inside it.
            foreach (string local in System.IO.Directory.GetDirectories(AppDomain.CurrentDomain.BaseDirectory, LocalCacheDirName + "*"))
            {
                System.IO.Directory.Delete(local, true);
            }
        }

        #endregion

        private class RandomStringGenerator
        {
            /// <summary>
            /// Shared by all calls and incremented atomically, so concurrent threads also get
            /// distinct offsets.
            /// </summary>
            private static int seedOffset = 0;

            public static string GenerateRandomString(int length)
            {
                string result = string.Empty;

                // Each call adds the next offset to the clock ticks, so calls within the same tick
                // still get different seeds.
                long ticks = DateTime.Now.Ticks + System.Threading.Interlocked.Increment(ref seedOffset);

                // The mask keeps the low 32 bits of the sum; casting that to int in the default
                // unchecked context can make the seed negative.
                Random random = new Random((int)(ticks & 0xffffffffL));

                for (int i = 0; i < length; i++)
                {
                    int number = random.Next();

                    char code;

                    // Parity limits the characters. An even number gives number % 10, which is
                    // also even, so only 0, 2, 4, 6 or 8 can appear. An odd number gives an odd
                    // remainder mod 26, so only B, D, F and so on up to Z. For 124 the result is
                    // '4'; for 37 it is 'A' + 11, which is 'L'.
                    if (number % 2 == 0)
                    {
                        code = (char)('0' + number % 10);
                    }
                    else
                    {
                        code = (char)('A' + number % 26);
                    }

                    result = string.Concat(result, code.ToString());
                }

                return result;
            }
        }
    }
}
