// Заглушка клиента сервиса загрузки файлов Allabex.WCF (сервис разработчика, недоступен).
// Файлы хранятся в папке этой машины, которую задает адрес сервиса (UploadServiceUrl):
// путь file:// или обычный путь; относительный путь берется от корня приложения.
using System;
using System.IO;

namespace Allabex.WCF.Common
{
	public class CredentialInfo
	{
		public string UserName { get; set; }
	}

	public class TransferFileInfo
	{
		public string FileName { get; set; }
		public long Length { get; set; }
	}
}

namespace Allabex.WCF.UploadService.Common
{
	public class ConnectionParams
	{
		public string Folder { get; private set; }

		public ConnectionParams(string url)
		{
			string path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? new Uri(url).LocalPath : url;
			Folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path));
		}
	}
}

namespace Allabex.WCF.UploadService.Client
{
	using Allabex.WCF.Common;
	using Allabex.WCF.UploadService.Common;

	public class UploadService : IDisposable
	{
		private readonly string folder;

		public CredentialInfo Credentials { get; set; }

		public UploadService(ConnectionParams connection, int bufferSize)
		{
			folder = connection.Folder;
		}

		private string Full(string relFilePath)
		{
			return Path.Combine(folder, relFilePath.Replace('\\', '/').TrimStart('/'));
		}

		/// <summary>Кладет файл в папку сервиса, возвращает его относительный путь</summary>
		public string UploadFile(string filePath, bool overwrite, bool deleteSource)
		{
			string relFilePath = Guid.NewGuid().ToString("N") + "_" + Path.GetFileName(filePath);
			Directory.CreateDirectory(folder);
			File.Copy(filePath, Full(relFilePath), overwrite);
			if (deleteSource) File.Delete(filePath);
			return relFilePath;
		}

		public TransferFileInfo GetFileInfo(string relFilePath)
		{
			FileInfo fi = new FileInfo(Full(relFilePath));
			return fi.Exists ? new TransferFileInfo { FileName = fi.Name, Length = fi.Length } : null;
		}

		public bool DownloadFile(string relFilePath, string destFilePath, bool overwrite, bool deleteSource)
		{
			string source = Full(relFilePath);
			if (!File.Exists(source)) return false;
			Directory.CreateDirectory(Path.GetDirectoryName(destFilePath));
			File.Copy(source, destFilePath, overwrite);
			if (deleteSource) File.Delete(source);
			return true;
		}

		public void Dispose() { }
	}
}
