namespace FileHelpers
{
	using System.IO;
	using System.Runtime.CompilerServices;

	internal class FileUtility
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void SaveFile(string smartFilePath, byte[] fileData)
		{
			System.IO.FileStream fs = null;
			try
			{
				// FileMode.Create truncates an existing file; FileShare.None blocks other readers
				// until Close.
				fs = new System.IO.FileStream(smartFilePath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None);
				// Null fileData throws here.
				fs.Write(fileData, 0, fileData.Length);
			}
			catch
			{
				throw;
			}
			finally
			{
				if (fs != null)
				{
					fs.Close();
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static byte[] ReadFile(string smartFilePath)
		{
			byte[] fileData = null;
			System.IO.FileStream fs = null;
			try
			{
				fs = new System.IO.FileStream(smartFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
				fileData = new byte[fs.Length];
				// A single Read call is not guaranteed to fill the buffer, so reading goes on until
				// it is full or the file ends. The cast to int limits files to int.MaxValue bytes.
				int offset = 0, count;
				while (offset < fileData.Length && (count = fs.Read(fileData, offset, fileData.Length - offset)) > 0)
					offset += count;
			}
			catch
			{
				throw;
			}
			finally
			{
				if (fs != null)
				{
					fs.Close();
				}
			}

			return fileData;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public FileUtility()
		{
			InitializeBootstrap();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void InitializeBootstrap()
		{
			Bootstrap.AppBootstrap.E7wNmHdzgpnlq();
		}
	}
}
