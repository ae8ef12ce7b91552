// Stand-in for the OCR job server that the desktop app polls in job-server mode
// (runningMode api). It offers the files queued in <folder>/queue as file slots,
// serves their bytes, and writes each posted result to <folder>/results/<FileId>.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OCRJobServer
{
    public sealed class JobServer : IDisposable
    {
        #region Fields

        /// <summary>
        /// The paths that the desktop app's App.config names.
        /// </summary>
        public const string GetFileSlotPath = "/api/GetFileSlot";
        public const string UpdateParsedResultsPath = "/api/UpdateFileParseResults";
        private const string _FilesPath = "/files/";

        private readonly HttpListener _Listener = new HttpListener();
        private readonly string _QueueFolder;
        private readonly string _ResultsFolder;
        private readonly string _LanguageCode;
        private readonly int _AllowedPages;
        private readonly Dictionary<string, int> _OfferedFiles = new Dictionary<string, int>();

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Creates the server for the URL prefix and folder, offering files with the language and allowed pages.
        /// </summary>
        public JobServer(string prefix, string folder, string languageCode, int allowedPages)
        {
            _Listener.Prefixes.Add(prefix);
            _QueueFolder = Directory.CreateDirectory(Path.Combine(folder, "queue")).FullName;
            _ResultsFolder = Directory.CreateDirectory(Path.Combine(folder, "results")).FullName;
            _LanguageCode = languageCode;
            _AllowedPages = allowedPages;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Starts listening and answers the requests in the background.
        /// </summary>
        public void Start()
        {
            _Listener.Start();
            _Listener.BeginGetContext(OnRequest, null);
        }

        public void Dispose()
        {
            _Listener.Close();
        }

        private void OnRequest(IAsyncResult asyncResult)
        {
            HttpListenerContext context;
            try
            {
                context = _Listener.EndGetContext(asyncResult);
                _Listener.BeginGetContext(OnRequest, null);
            }
            catch (Exception)
            {
                return; // the listener was closed
            }
            try
            {
                string path = context.Request.Url.AbsolutePath;
                if (context.Request.HttpMethod == "GET" && path == GetFileSlotPath)
                {
                    Reply(context, 200, "application/json", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(TakeFileSlots())));
                }
                else if (context.Request.HttpMethod == "GET" && path.StartsWith(_FilesPath))
                {
                    string file = Path.Combine(_QueueFolder, Path.GetFileName(Uri.UnescapeDataString(path.Substring(_FilesPath.Length))));
                    if (File.Exists(file))
                    {
                        Reply(context, 200, ContentType(Path.GetExtension(file)), File.ReadAllBytes(file));
                    }
                    else
                    {
                        Reply(context, 404, "text/plain", Encoding.UTF8.GetBytes("Not found"));
                    }
                }
                else if (context.Request.HttpMethod == "POST" && path == UpdateParsedResultsPath)
                {
                    string json;
                    using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        json = reader.ReadToEnd();
                    }
                    JObject result = JObject.Parse(json);
                    File.WriteAllText(Path.Combine(_ResultsFolder, (int)result["FileId"] + ".json"), json);
                    Console.WriteLine("Result for file " + result["FileId"] + ": IsErrored " + result["IsErrored"]);
                    Reply(context, 200, "application/json", Encoding.UTF8.GetBytes("true"));
                }
                else
                {
                    Reply(context, 404, "text/plain", Encoding.UTF8.GetBytes("Not found"));
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine("Error answering " + context.Request.Url + ": " + exc.Message);
                Reply(context, 500, "text/plain", Encoding.UTF8.GetBytes(exc.Message));
            }
        }

        private List<object> TakeFileSlots()
        {
            lock (_OfferedFiles)
            {
                List<object> slots = new List<object>();
                foreach (string file in Directory.GetFiles(_QueueFolder).Select(Path.GetFileName).OrderBy(x => x, StringComparer.Ordinal).Where(x => !_OfferedFiles.ContainsKey(x)))
                {
                    _OfferedFiles[file] = _OfferedFiles.Count + 1;
                    Console.WriteLine("Offering file " + _OfferedFiles[file] + ": " + file);
                    slots.Add(new
                    {
                        Id = _OfferedFiles[file],
                        FilePath = _FilesPath + Uri.EscapeDataString(file),
                        IsURL = false,
                        Language = new { LanguageCode = _LanguageCode },
                        IsOverlayRequired = true,
                        AllowedPages = _AllowedPages,
                        UserSelectedExtension = Path.GetExtension(file)
                    });
                }
                return slots;
            }
        }

        private static string ContentType(string extension)
        {
            switch (extension.ToLowerInvariant())
            {
                case ".png":
                    return "image/png";
                case ".jpg":
                case ".jpeg":
                    return "image/jpeg";
                case ".bmp":
                    return "image/bmp";
                case ".gif":
                    return "image/gif";
                case ".webp":
                    return "image/webp";
                case ".pdf":
                    return "application/pdf";
                default:
                    return "application/octet-stream";
            }
        }

        private static void Reply(HttpListenerContext context, int statusCode, string contentType, byte[] body)
        {
            context.Response.StatusCode = statusCode;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        #endregion Methods
    }
}
