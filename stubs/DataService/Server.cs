// Stand-in for the Jalmetix data service, which can't be had here: a small HTTPS server on
// 127.0.0.1, with its own self-signed certificate for 127.0.0.1 (DataService.cer and .pvk), that
// answers every call of DalsaTro's UserServiceProxy (a POST of form fields to
// /JalmetixDataService/dataTransfer/<call>, answered in JSON). Its users, sources, patients and
// help address come from a data file (data.txt beside it); uploaded chunks are kept in a storage
// folder, one folder per upload.
// Start: DataService.exe <port> [data file] [storage folder]
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace DataService
{
    public class Server
    {
        private readonly HttpListener m_listener = new HttpListener();
        private readonly List<string[]> m_records;
        private readonly string m_storage;
        private readonly HashSet<string> m_loggedIn = new HashSet<string>();

        public Server(int port, string dataFile, string storage)
        {
            m_listener.Prefixes.Add("https://127.0.0.1:" + port + "/JalmetixDataService/dataTransfer/");
            // Mono's HttpListener takes the port's certificate and key from here; Windows' takes a
            // netsh binding instead (see the README).
            string certificates = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "httplistener");
            Directory.CreateDirectory(certificates);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataService.cer"), Path.Combine(certificates, port + ".cer"), true);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataService.pvk"), Path.Combine(certificates, port + ".pvk"), true);
            m_records = File.ReadAllLines(dataFile).Where(line => line.Length > 0 && !line.StartsWith("#"))
                .Select(line => line.Split('|')).ToList();
            m_storage = storage;
        }

        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.txt");
            string storage = args.Length > 2 ? args[2] : Path.Combine(Path.GetTempPath(), "DataServiceStorage");
            new Server(port, dataFile, storage).Start();
            Console.WriteLine("Data service on https://127.0.0.1:{0}/JalmetixDataService/dataTransfer/ (Ctrl+C stops).", port);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            m_listener.Start();
            Thread thread = new Thread(Serve);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            m_listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = m_listener.GetContext();
                }
                catch (Exception)
                {
                    return; // the listener was closed
                }
                object answer;
                try
                {
                    answer = Answer(context.Request.Url.Segments.Last(), ReadForm(context.Request));
                }
                catch (Exception ex)
                {
                    answer = Status(false, ex.Message);
                }
                context.Response.ContentType = "application/json";
                context.Response.Close(Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(answer)), false);
            }
        }

        private static NameValueCollection ReadForm(HttpListenerRequest request)
        {
            NameValueCollection form = new NameValueCollection();
            using (StreamReader reader = new StreamReader(request.InputStream))
            {
                foreach (string pair in reader.ReadToEnd().Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = pair.Split(new[] { '=' }, 2);
                    form.Add(Decode(parts[0]), parts.Length > 1 ? Decode(parts[1]) : string.Empty);
                }
            }
            return form;
        }

        private static string Decode(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }

        private object Answer(string call, NameValueCollection form)
        {
            string user = form["UserName"];
            switch (call)
            {
                case "Login":
                    string[] account = Find("user", user);
                    if (account == null || account[2] != form["Password"])
                    {
                        return Status(false, "Wrong user name or password.");
                    }
                    m_loggedIn.Add(user);
                    return new { Success = true, Message = "OK", Owner = string.Join("|", account.Skip(3)) };
                case "GetSourcedata":
                    return SourceColumn(user, form["Modality"], 2);
                case "GetMrnPrefix":
                    return SourceColumn(user, form["Modality"], 3);
                case "GetAccPrefix":
                    return SourceColumn(user, form["Modality"], 4);
                case "GetSourceFields":
                    string[] source = m_records.FirstOrDefault(r => r[0] == "source" && r[1] == form["Modality"] && r[2] == form["Source"]);
                    return Result(user, source == null ? null : new
                    {
                        source = source[2], mrnprefix = source[3], accprefix = source[4], mrnsuffix = source[5], accsuffix = source[6]
                    });
                case "GetDBdata":
                    return Result(null, m_records.Where(r => r[0] == "patient" && r[1] == form["MRN"]).Select(r => new
                    {
                        MRN = r[1], LastName = r[2], FirstName = r[3], MI = r[4], Birthdate = r[5], Sex = r[6]
                    }).ToList());
                case "DataUpload":
                    string folder = UploadFolder(form);
                    Directory.CreateDirectory(folder);
                    File.WriteAllBytes(Path.Combine(folder, Path.GetFileName(form["FileName"])), Convert.FromBase64String(form["Data"]));
                    return Status(true, "OK");
                case "Merge":
                    return Merge(UploadFolder(form));
                case "CancelDataUpload":
                    if (Directory.Exists(UploadFolder(form)))
                    {
                        Directory.Delete(UploadFolder(form), true);
                    }
                    return Status(true, "OK");
                case "GetHelpPageURL":
                    string[] help = m_records.FirstOrDefault(r => r[0] == "help");
                    return help == null ? Status(false, "No help page.") : Status(true, help[1]);
                default:
                    return Status(false, "Unknown call " + call + ".");
            }
        }

        private string[] Find(string kind, string key)
        {
            return m_records.FirstOrDefault(r => r[0] == kind && r[1] == key);
        }

        private object SourceColumn(string user, string modality, int column)
        {
            return Result(user, m_records.Where(r => r[0] == "source" && r[1] == modality).Select(r => r[column]).ToList());
        }

        /// <summary>
        /// A call for a user (not null) who has not logged in is answered "Expired".
        /// </summary>
        private object Result(string user, object result)
        {
            if (user != null && !m_loggedIn.Contains(user))
            {
                return new { Status = Status(false, "Expired") };
            }
            return new { Status = Status(result != null, result != null ? "OK" : "Not found."), Result = result };
        }

        private string UploadFolder(NameValueCollection form)
        {
            return Path.Combine(m_storage, Path.GetFileName(form["Folder"]));
        }

        /// <summary>
        /// Joins the chunks (name.00001.ext.tmp, ...) in name order into name.ext.
        /// </summary>
        private static object Merge(string folder)
        {
            string[] chunks = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.tmp").OrderBy(f => f, StringComparer.Ordinal).ToArray() : new string[0];
            if (chunks.Length == 0)
            {
                return Status(false, "Nothing to merge in " + Path.GetFileName(folder) + ".");
            }
            string numbered = Path.GetFileNameWithoutExtension(chunks[0]);
            string merged = Path.Combine(folder, Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(numbered)) + Path.GetExtension(numbered));
            using (FileStream output = File.Create(merged))
            {
                foreach (string chunk in chunks)
                {
                    byte[] data = File.ReadAllBytes(chunk);
                    output.Write(data, 0, data.Length);
                    File.Delete(chunk);
                }
            }
            return Status(true, "OK");
        }

        private static object Status(bool success, string message)
        {
            return new { Success = success, Message = message };
        }
    }
}
