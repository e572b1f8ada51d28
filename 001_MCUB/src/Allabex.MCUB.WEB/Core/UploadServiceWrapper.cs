/*
 * Moves files between this web application and a remote upload service whose address comes from
 * the UploadServiceUrl application setting. An upload sends one local file under the current
 * user's name and returns the path the service assigned to it. A download fetches one or more
 * service-relative paths into a per-session folder under UPLOADS_GATE/FROM_SERVICE and describes
 * each file with an UploadFileInfo. Each call builds its own CredentialInfo and ConnectionParams
 * and disposes the service client before it returns, so nothing is kept between calls.
 */
using static Allabex.MCUB.Base;
using Allabex.WCF.Common;
using Allabex.WCF.UploadService.Client;
using Allabex.WCF.UploadService.Common;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Web;

namespace Allabex.MCUB.Core
{
    public static class UploadServiceWrapper
    {

        /// <summary>
        /// Read from configuration on each access rather than cached; it is null when the key is
        /// missing.
        /// </summary>
        public static string UploadServiceURL
        {
            get { return ConfigurationManager.AppSettings["UploadServiceUrl"]; }
        }

        /// <summary>
        /// Отправляет файл на сервис и возвращает его относительный путь на сервисе
        /// </summary>
        public static string UploadFile(string filePath)
        {
            // Null or empty paths are rejected before any connection is opened.
            if (string.IsNullOrEmpty(filePath))
            {
                throw new Exception("Не определен файл-источник для отправки его на сервис");
            }

            CredentialInfo ci = new CredentialInfo();
            if (ci == null)
            {
                throw new Exception("Не удалось создать объект класса UploadService()");
            }
            // Only the user name from Vars.User is sent as a credential; no other credential field
            // is set here.
            ci.UserName = Vars.User.Name;

            int bufferSize = 65536;
            ConnectionParams cp = new ConnectionParams(UploadServiceURL);
            // The using block disposes the client even when UploadFile throws, and the returned
            // path is obtained before disposal.
            using (UploadService service = new UploadService(cp, bufferSize))
            {
                if (service == null)
                {
                    throw new Exception("Не удалось создать объект класса CredentialInfo()");
                }
                service.Credentials = ci;

                /// отправка файла на сервис
                return service.UploadFile(filePath, true, false);
            }
        }

        /// <summary>
        /// Скачивает файл с сервиса
        /// </summary>
        public static List<UploadFileInfo> DownLoadingFiles(string relFilePath)
        {
            return DownLoadingFiles(new string[] { relFilePath });
        }

        /// <summary>
        /// Скачивает файлы с сервиса
        /// </summary>
        public static List<UploadFileInfo> DownLoadingFiles(string[] relFilePaths)
        {
            List<UploadFileInfo> list = new List<UploadFileInfo>();

            // Needs a current HTTP request with session state. The folder name joins the session
            // id and the current tick count with no separator: session "abc" at tick 123 gives
            // UPLOADS_GATE/FROM_SERVICE/abc123. Repeated calls in one session therefore normally
            // land in separate folders.
            string virtDownLoadUrl = string.Format("UPLOADS_GATE/FROM_SERVICE/{0}{1}", HttpContext.Current.Session.SessionID, DateTime.Now.Ticks);
            // The same virtual path serves twice: mapped here to a physical folder for writing,
            // and below prefixed with the application base path to form the browser URL.
            string oldDownLoadPath = PathProvider.MapPhisical(virtDownLoadUrl);
            string downLoadUrl = string.Format("{0}{1}", Vars.BaseAppPath, virtDownLoadUrl);

            CredentialInfo ci = new CredentialInfo();

            int chunkSize = 65536;


            ci.UserName = Base.Vars.User.Name;
            ConnectionParams cp = new ConnectionParams(UploadServiceURL);
            // This client is released in an explicit finally block, which covers exceptions thrown
            // partway through the loop.
            UploadService service = new UploadService(cp, chunkSize);
            try
            {
                service.Credentials = ci;

                foreach (string relFilePath in relFilePaths)
                {
                    // Null or empty entries are skipped. The first missing or failed file aborts
                    // the whole call with an exception, and files gathered up to then are not
                    // returned.
                    if (!string.IsNullOrEmpty(relFilePath))
                    {
                        // Metadata is fetched before downloading, so a missing file is reported
                        // with the service address and its path.
                        TransferFileInfo ti = service.GetFileInfo(relFilePath);
                        if (ti == null)
                        {
                            throw new Exception(string.Format("#msg#На сервисе [{0}] не найден файл [{1}]", UploadServiceURL, relFilePath));
                        }

                        /// Копируем файл с сервиса в локальную папку
                        string destFilePath = string.Format("{0}/{1}", oldDownLoadPath, relFilePath);
                        bool res = service.DownloadFile(relFilePath, destFilePath, true, false);
                        if (!res)
                        {
                            throw new Exception(string.Format("#msg#Не удалось скачать с сервиса [{0}] файл [{1}]", UploadServiceURL, relFilePath));
                        }

                        /// не более 100 символов вырезаем имя файла из FileData.FileName
                        string tmpfilename = Path.GetFileName(ti.FileName);
                        // Cuts everything up to and including the first underscore, but keeps no
                        // more than 99 characters. Example: "123_report.pdf" has pos 3 and length
                        // 14; 14-3 is not over 100, so the name becomes "report.pdf". With no
                        // underscore pos is -1, and the name stays whole unless it has 100 or more
                        // characters. In that case pos becomes length-100 and the text after pos
                        // is kept. A trailing underscore also leaves the name unchanged.
                        int pos = tmpfilename.IndexOf('_');
                        if (tmpfilename.Length - pos > 100)
                        {
                            pos = tmpfilename.Length - 100;
                        }
                        tmpfilename = pos >= 0 && pos < tmpfilename.Length - 1 ? tmpfilename.Substring(pos + 1) : tmpfilename;
                        // The shortened name overwrites the file name inside the metadata object
                        // that is returned to the caller.
                        ti.FileName = tmpfilename;

                        UploadFileInfo info = new UploadFileInfo();
                        info.FileInfo = ti;
                        // Backslashes become forward slashes so the URL works in a browser;
                        // FilePath keeps the separators as given.
                        info.Url = string.Format("{0}/{1}", downLoadUrl, relFilePath).Replace("\\", "/");
                        info.FilePath = destFilePath;

                        list.Add(info);
                    }
                }
            }
            finally
            {
                if (service != null)
                {
                    ((IDisposable)service).Dispose();
                }
            }

            return list;
        }
    }



    /// <summary>
    /// Result for one downloaded file: the browser URL, the service metadata with the shortened
    /// name, and the local physical path that was written.
    /// </summary>
    public class UploadFileInfo
    {
        public string Url;
        public TransferFileInfo FileInfo;
        public string FilePath;
    }
}
