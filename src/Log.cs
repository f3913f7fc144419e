/*
 * Provides the app's diagnostics and storage plumbing: console logging, a small HTTP server that
 * lists and serves temp files registered with it, a form upload of a circuit, and a per-circuit
 * revision store in isolated storage. The store keeps every file in one directory. meta.txt holds
 * the app id, name and current revision index. revs.txt holds one escaped line per revision, and
 * each revision's dump lives in revN.cir. Save, Undo, Redo, SetCurrentRevision and renaming
 * rewrite meta.txt after each change, so reopening the directory restores the same name and
 * position.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Text;
using System.Xml;

namespace Circuit
{
    /// <summary>
    /// The app's log: messages and errors go to the console's error stream.
    /// </summary>
    public static class Log
    {
        public static void Error(Exception ex)
        {
            Console.Error.WriteLine ("ERROR: " + ex);
        }

        public static void Error(string message)
        {
            Console.Error.WriteLine ("ERROR: " + message);
        }

        /// <summary>
        /// Formats only when arguments are given, so a message that contains braces but has no
        /// arguments is written as it stands instead of being parsed as a format string.
        /// </summary>
        public static void WriteLine(string format, params object[] args)
        {
            Console.Error.WriteLine (args == null || args.Length == 0 ? format : string.Format (format, args));
        }

        public static void WriteLine(object value)
        {
            Console.Error.WriteLine (value);
        }
    }

    /// <summary>
    /// Serves files registered through LogFile over HTTP: the root path lists them as links, and a
    /// path under files streams one back.
    /// </summary>
    public class LogServer
    {
        HttpListener _listener;

        public LogServer ()
        {
        }

        /// <summary>
        /// Registered files. Each id is the queue count at registration, so the first file gets 0
        /// and each later one the next integer. Entries are never removed, so ids stay valid in
        /// links.
        /// </summary>
        ConcurrentQueue<FileInfo> _files = new ConcurrentQueue<FileInfo>();

        /// <summary>
        /// Registers a named file backed by a fresh temp file and returns a write stream for it.
        /// FileShare.Read lets the server read the file while the caller still holds it open for
        /// writing.
        /// </summary>
        public Stream LogFile(string name)
        {
            var pd = new FileInfo {
                Id = _files.Count,
                Name = name,
                Path = Path.GetTempFileName(),
            };

            _files.Enqueue(pd);

            return new FileStream(pd.Path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read);
        }


        /// <summary>
        /// Registration record: the id used in URLs, the display name shown in the index, and the
        /// temp path that holds the bytes.
        /// </summary>
        class FileInfo
        {
            public int Id;
            public string Name;
            public string Path;
        }

        static LogServer _sharedServer = null;
        /// <summary>
        /// Creates the server and starts it on the default port on first access; later accesses
        /// return the same instance.
        /// </summary>
        public static LogServer SharedServer
        {
            get {
                if (_sharedServer == null) {
                    _sharedServer = new LogServer();
                    _sharedServer.Start();
                }
                return _sharedServer;
            }
        }

        /// <summary>
        /// Logs a URL for every address of this host, then listens on the port for any host name
        /// and begins the first asynchronous accept.
        /// </summary>
        public void Start(int port = 7845)
        {
            var hosts = Dns.GetHostAddresses(Dns.GetHostName());
            foreach (var h in hosts) {
                Log.WriteLine("IP = http://{0}:{1}/", h, port);
            }

            _listener = new HttpListener();
            _listener.Prefixes.Add("http://*:" + port + "/");

            _listener.Start();

            _listener.BeginGetContext(GotContext, null);
        }

        /// <summary>
        /// Accept callback. If EndGetContext throws, c stays null and nothing is answered, but the
        /// listener is still re-armed.
        /// </summary>
        void GotContext(IAsyncResult ar)
        {
            HttpListenerContext c = null;
            try {
                c = _listener.EndGetContext(ar);
            }
            catch (Exception) {
            }
            // Re-arming comes before Respond, so the next request can be accepted while this one
            // is still being written.
            _listener.BeginGetContext(GotContext, null);
            if (c != null) {
                Respond(c);
            }
        }

        void Respond (HttpListenerContext c)
        {
            var path = c.Request.Url.LocalPath;
            int id;

            if (path == "/") {
                WriteIndex(c);
            }
            else if (path.StartsWith("/files/") && int.TryParse(path.Substring(7).Split('/')[0], out id) && _files.Any(x=>x.Id == id)) {
                WriteFile(_files.First(x=>x.Id == id), c);
            }
            else {
                // Any other path gets an empty 404 response.
                c.Response.StatusCode = 404;
                c.Response.Close();
            }
        }

        /// <summary>
        /// Reads the whole file into one buffer and writes it out; only names ending in .png get a
        /// content type.
        /// </summary>
        void WriteFile(FileInfo f, HttpListenerContext c)
        {
            c.Response.StatusCode = 200;
            if (f.Name.EndsWith(".png")) {
                c.Response.ContentType = "image/png";
            }
            // The length is read before the file is opened, so the buffer and the declared content
            // length match the bytes present at that moment.
            c.Response.ContentLength64 = new System.IO.FileInfo(f.Path).Length;
            using (var r = c.Response.OutputStream) {
                // FileShare.ReadWrite lets this read succeed while the stream from LogFile still
                // has the file open for writing.
                using (var fs = new FileStream(f.Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                    var b = new byte[c.Response.ContentLength64];
                    fs.ReadExactly(b);
                    r.Write(b, 0, b.Length);
                }
            }
        }

        /// <summary>
        /// Builds the index page with XmlWriter: a table with one row per registered file. Each row
        /// links to files/{id}/{name}, and the id is the segment Respond parses.
        /// </summary>
        void WriteIndex (HttpListenerContext c)
        {
            Log.WriteLine(c.Request.Url);

            Encoding enc = Encoding.UTF8;

            c.Response.StatusCode = 200;
            c.Response.ContentEncoding = enc;
            c.Response.ContentType = "text/html";

            // OmitXmlDeclaration makes the output start directly with the html element.
            var settings = new XmlWriterSettings { Encoding = enc, OmitXmlDeclaration = true };

            using (var w = XmlWriter.Create(c.Response.OutputStream, settings)) {            
                w.WriteStartElement("html");

                w.WriteStartElement("head");
                w.WriteElementString("title", "Log");
                w.WriteEndElement();
    
                w.WriteStartElement("body");

                w.WriteElementString("h2", "Files");
                w.WriteStartElement("table");
                foreach (var f in _files) {
                    w.WriteStartElement("tr");
                    w.WriteStartElement("td");
                    w.WriteStartElement("a");
                    w.WriteAttributeString("href", "/files/" + f.Id + "/" + f.Name);
                    w.WriteString(f.Name);
                    w.WriteEndElement();
                    w.WriteEndElement();
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            
                w.WriteEndElement();

                w.WriteEndElement();                
            }

            // The response is closed only after the writer's using block has disposed the writer,
            // which flushes the page into the output stream.
            c.Response.Close();
        }
    }

    public class CircuitGallery
    {
        const string Server = "http://127.0.0.1:8080";

        /// <summary>
        /// Posts the circuit, its description and the credentials as form fields and returns the
        /// reply body decoded as UTF-8. On a WebException that carries an HTTP response, the error
        /// body is returned like a normal reply. WebExceptions without one, such as connection
        /// failures, are rethrown.
        /// </summary>
        public string Submit (
            string username, string password, 
            string localId, string data, string name, string descriptionMarkdown)
        {
            var f = new NameValueCollection();
            f["username"] = username;
            f["password"] = password;
            f["localId"] = localId;
            f["name"] = name;
            f["data"] = data;
            f["descriptionMarkdown"] = descriptionMarkdown;

            try {
                var c = new WebClient();
                return System.Text.Encoding.UTF8.GetString(c.UploadValues(Server + "/Circuits/Add", f));
            }
            catch (WebException ex) {
                var httpResponse = ex.Response as HttpWebResponse;
                if (httpResponse != null) {
                    using (var reader = new StreamReader(httpResponse.GetResponseStream())) {
                        return reader.ReadToEnd();
                    }
                }
                throw;
            }
        }
    }

    /// <summary>
    /// Keeps one circuit's linear undo history on disk under a single isolated-storage directory.
    /// </summary>
    public class IsolatedStorageRepository : ICircuitRepository
    {
        public static string DefaultCircuitDump = "";
        public static string NewCircuitName = "New Circuit";

        string _isolatedStorageDir;

        public string StoragePath {
            get {
                return _isolatedStorageDir;
            }
        }

        public string AppId { get; set; }

        /// <summary>
        /// Position in _revisions of the revision now shown. -1 means none, and any value outside
        /// the list makes CurrentRevision null.
        /// </summary>
        int _currentRevisionIndex = -1;
        Revision CurrentRevision {
            get {
                return (_currentRevisionIndex >= 0 && _currentRevisionIndex < _revisions.Count) ? _revisions[_currentRevisionIndex] : null;
            }
        }

        /// <summary>
        /// The revision at the end of the list; Save takes the next id from it.
        /// </summary>
        Revision LastRevision {
            get {
                return _revisions.LastOrDefault();
            }
        }

        public string CurrentRevisionDump {
            get {
                return CurrentRevision == null ? "" : CurrentRevision.CircuitDump;
            }
        }

        /// <summary>
        /// One history entry. Its Id names its revN.cir file, and its LogLine is the line stored
        /// for it in revs.txt.
        /// </summary>
        class Revision : RevisionHistoryItem
        {
            public int Id;

            IsolatedStorageRepository _repo;
            string _circuitDump = null;

            public Revision (IsolatedStorageRepository repo)
            {
                if (repo == null) throw new ArgumentNullException ("repo");
                _repo = repo;
            }

            /// <summary>
            /// Parses a revs.txt line of the form id=2&amp;title=Move%20wire&amp;time=…, and
            /// unknown keys are skipped. The title is unescaped because LogLine escapes it, so an
            /// ampersand in a title cannot split the line.
            /// </summary>
            public Revision (IsolatedStorageRepository repo, string logLine)
                : this (repo)
            {
                var bits = logLine.Split ('&');
                foreach (var bit in bits) {
                    if (bit.StartsWith ("id=")) {
                        Id = int.Parse (bit.Substring (3));
                    }
                    else if (bit.StartsWith ("title=")) {
                        Title = Uri.UnescapeDataString (bit.Substring (6));
                    }
                    else if (bit.StartsWith ("time=")) {
                        Time = DateTime.Parse (bit.Substring (5));
                    }
                }
            }

            /// <summary>
            /// Loads the dump from FilePath on the first read and caches it. A read failure leaves
            /// the cache null, so the next read tries the file again.
            /// </summary>
            public string CircuitDump {
                get {

                    if (_circuitDump == null) {
                        var iso = IsolatedStorageFile.GetUserStoreForApplication ();
                        try {
                            using (var file = iso.OpenFile (FilePath, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                                using (var r = new StreamReader (file, System.Text.Encoding.UTF8)) {
                                    _circuitDump = r.ReadToEnd ();
                                }
                            }           
                        } catch (Exception) {
                            _circuitDump = null;
                        }
                    }

                    return _circuitDump;
                }
                // Assigns only when nothing is cached, so a dump that was loaded or set earlier is
                // never replaced.
                set {
                    if (_circuitDump == null) {
                        _circuitDump = value;
                    }
                }
            }

            public string FilePath
            {
                get {
                    return Path.Combine (_repo._isolatedStorageDir, "rev" + Id + ".cir");
                }
            }

            /// <summary>
            /// The time uses the invariant sortable format, so DateTime.Parse in the parsing
            /// constructor can read it back.
            /// </summary>
            public string LogLine {
                get {
                    return string.Format("id={0}&title={1}&time={2}",
                        Id,
						Uri.EscapeDataString(Title),
                        Time.ToString("s", CultureInfo.InvariantCulture));
                }
            }
        }

        List<Revision> _revisions = new List<Revision> ();

        string _name = "";

        /// <summary>
        /// Used only by Create, which fills the fields through an object initializer.
        /// </summary>
        private IsolatedStorageRepository ()
        {
        }

        /// <summary>
        /// Opens an existing repository. It reads meta.txt first, then every non-blank line of
        /// revs.txt as a Revision, in file order. If either file is missing it throws, so the
        /// directory must already have been set up by Create.
        /// </summary>
        public IsolatedStorageRepository (string isolatedStorageDir)
        {
            _isolatedStorageDir = isolatedStorageDir;

            // Default id taken from the directory's file name; meta.txt replaces it below.
            AppId = Path.GetFileNameWithoutExtension (isolatedStorageDir);

            var iso = IsolatedStorageFile.GetUserStoreForApplication ();

            if (iso.FileExists (MetaFilePath)) {
                using (var file = iso.OpenFile (MetaFilePath, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                    using (var r = new StreamReader (file, System.Text.Encoding.UTF8)) {

                        AppId = r.ReadLine().Trim();

                        _name = r.ReadLine ().Trim ();

                        // The index is trusted as stored; a value outside the revision list only
                        // makes CurrentRevision null.
                        _currentRevisionIndex = int.Parse (r.ReadLine ());
                    }
                }
            }
            else {
                throw new Exception ("meta.txt does not exist");
            }

            _revisions = new List<Revision> ();
            if (iso.FileExists (RevsFilePath)) {
                using (var file = iso.OpenFile (RevsFilePath, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                    using (var r = new StreamReader (file, System.Text.Encoding.UTF8)) {
                        var line = r.ReadLine ();
                        while (line != null) {
                            var s = line.Trim ();
                            if (!String.IsNullOrEmpty (s)) {
                                var rev = new Revision (this, s);
                                _revisions.Add (rev);
                            }
                            line = r.ReadLine ();
                        }
                    }
                }
            }
            else {
                throw new Exception ("revs.txt does not exist");
            }
        }

        string MetaFilePath
        {
            get {
                return Path.Combine (_isolatedStorageDir, "meta.txt");
            }
        }

        string RevsFilePath
        {
            get {
                return Path.Combine (_isolatedStorageDir, "revs.txt");
            }
        }

        public string ThumbnailPath
        {
            get {
                return Path.Combine (_isolatedStorageDir, "thumbnail.jpg");
            }
        }

        /// <summary>
        /// Creates the directory if needed and writes meta.txt with index 0. It then saves the dump
        /// as the first revision, using the name as its title. With an empty history, Save appends
        /// that revision to revs.txt and leaves the index at 0.
        /// </summary>
        public static IsolatedStorageRepository Create(string isolatedStorageDir, string name, string dump)
        {
            var id = Path.GetFileNameWithoutExtension (isolatedStorageDir);
			
            var iso = IsolatedStorageFile.GetUserStoreForApplication ();
            if (!iso.DirectoryExists (isolatedStorageDir)) {
                iso.CreateDirectory (isolatedStorageDir);
            }

            var repo = new IsolatedStorageRepository {
                _isolatedStorageDir = isolatedStorageDir,
                AppId = id,
                _name = name,
                _currentRevisionIndex = 0,
            };

            repo.SaveMeta ();
            repo.Save (name, "", dump);

            return repo;
        }

        /// <summary>
        /// Writes app id, name and index on three lines, replacing any existing file, in the order
        /// the constructor reads them back.
        /// </summary>
        static void SaveMeta(string metaFilePath, string appId, string name, int currentRevisionIndex)
        {
            var iso = IsolatedStorageFile.GetUserStoreForApplication ();
            using (var file = iso.OpenFile (metaFilePath, FileMode.Create, FileAccess.Write, FileShare.Read)) {
                using (var w = new StreamWriter (file, System.Text.Encoding.UTF8)) {
                    w.Write (appId);
                    w.Write (w.NewLine);
                    w.Write (name);
                    w.Write (w.NewLine);
                    w.Write (currentRevisionIndex);
                    w.Write (w.NewLine);
                }
            }
        }
			
        public void SaveMeta ()
        {
            SaveMeta (MetaFilePath, AppId, Name, _currentRevisionIndex);
        }

        /// <summary>
        /// Records currentState as a new revision unless it equals the dump of the current
        /// revision, so saving an unchanged circuit writes nothing.
        /// </summary>
        public void Save(string editTitle, string previousState, string currentState)
        {
            if (CurrentRevision == null || CurrentRevision.CircuitDump != currentState) {

                //
                // Save the revision
                //
                var rev = new Revision (this) {
                    Title = editTitle ?? "",
                    CircuitDump = currentState,
                    Id = LastRevision == null ? 0 : LastRevision.Id + 1,
                    Time = DateTime.UtcNow,
                };
                // The dump file is written first, under the new id's file name, before any log
                // change.
                var iso = IsolatedStorageFile.GetUserStoreForApplication ();
                using (var file = iso.OpenFile (rev.FilePath, FileMode.Create, FileAccess.Write, FileShare.Read)) {
                    using (var w = new StreamWriter (file, System.Text.Encoding.UTF8)) {
                        w.Write (rev.CircuitDump);
                    }
                }

                //
                // Append to the log (which we only need to do if we're at the tip)
                //
                if (_revisions.Count == 0 || _currentRevisionIndex == _revisions.Count - 1) {
                    // At the tip, or with no history, one appended line keeps revs.txt in step
                    // with the list.
                    using (var file = iso.OpenFile (RevsFilePath, FileMode.Append, FileAccess.Write, FileShare.Read)) {
                        using (var w = new StreamWriter (file, System.Text.Encoding.UTF8)) {
                            w.WriteLine (rev.LogLine);
                        }
                    }
                    _revisions.Add (rev);
                    _currentRevisionIndex = _revisions.Count - 1;
                }
                else {
                    // After an undo, the revisions past the current one are dropped and revs.txt
                    // is rewritten from the list. The new id was taken before the removal. For
                    // example, with ids 0 to 4 at index 2, the new revision gets id 5, and the
                    // list becomes 0, 1, 2, 5 with index 3.
                    _revisions.RemoveRange (_currentRevisionIndex + 1, _revisions.Count - (_currentRevisionIndex + 1));
                    _revisions.Add (rev);
                    using (var file = iso.OpenFile (RevsFilePath, FileMode.Create, FileAccess.Write, FileShare.Read)) {
                        using (var w = new StreamWriter (file, System.Text.Encoding.UTF8)) {
                            foreach (var r in _revisions) {
                                w.WriteLine (r.LogLine);
                            }
                        }
                    }
                    _currentRevisionIndex = _revisions.Count - 1;
                }

                // Persists the new index, so a reopen lands on this revision.
                SaveMeta ();
            }
        }

        public bool CanUndo
        {
            get {
                // Index 0 is the oldest revision, so undo needs an index of at least 1.
                return _currentRevisionIndex > 0;
            }
        }

        public bool CanRedo
        {
            get {
                return _currentRevisionIndex + 1 < _revisions.Count;
            }
        }

        /// <summary>
        /// Moves back one step and persists the index. When no move is possible, it returns the
        /// current dump unchanged, or an empty string if there is no current revision.
        /// </summary>
        public string Undo()
        {
            if (CanUndo) {
                _currentRevisionIndex--;
                SaveMeta ();
            }            
            return CurrentRevisionDump;
        }

        public string Redo()
        {
            if (CanRedo) {
                _currentRevisionIndex++;
                SaveMeta ();
            }
            return CurrentRevisionDump;
        }

        /// <summary>
        /// Only an item from this repository's own list moves the index. Anything else, including
        /// null, leaves the index and meta.txt untouched.
        /// </summary>
        public string SetCurrentRevision(RevisionHistoryItem item)
        {
            var index = _revisions.IndexOf (item as Revision);
            if (index >= 0) {
                _currentRevisionIndex = index;
                SaveMeta ();
            }
            return CurrentRevisionDump;
        }

        /// <summary>
        /// Yields up to maxItems of the newest revisions, oldest first, marking those at or before
        /// the current index active. For example, with 10 revisions, maxItems 4 and index 7, it
        /// yields indices 6 to 9, and 6 and 7 are active. IsActive is set on the stored objects
        /// during enumeration.
        /// </summary>
        public IEnumerable<RevisionHistoryItem> GetUndoHistory(int maxItems)
        {
            for (var i = Math.Max (0, _revisions.Count - maxItems); i < _revisions.Count; i++) {
                var r = _revisions[i];
                r.IsActive = i <= _currentRevisionIndex;
                yield return r;
            }
        }

        /////////////////////////////////////
        // Path support (as much as we're supporting)
        //

        public string Name
        {
            get {
                return _name;
            }
            set {
                // Blank or unchanged names are ignored. Otherwise the name is trimmed, stored and
                // persisted.
                if (_name != value && !String.IsNullOrWhiteSpace(value)) {
                    _name = value.Trim ();
                    SaveMeta ();
                }
            }
        }

        /// <summary>
        /// A last-folder name for the circuit.
        /// Examples: "Trash", Examples", "Home".
        /// </summary>
        /// <value>The folder.</value>
        public string Folder
        {
            // Returns Path.GetDirectoryName of the storage directory; CanShare, CanDelete and
            // CanRestore compare this value with folder names.
            get {
                return Path.GetDirectoryName (_isolatedStorageDir);
            }
            // Moves the repository into value/AppId. Only meta.txt, revs.txt and the revision
            // files are carried over; every other file in the old directory is deleted.
            set {
                if (value != Folder) {
                    
                    var allFiles = new List<string> ();
                    allFiles.Add (MetaFilePath);
                    allFiles.Add (RevsFilePath);
                    foreach (var r in _revisions) {
                        allFiles.Add (r.FilePath);
                    }

                    var iso = IsolatedStorageFile.GetUserStoreForApplication ();

                    var newDir = Path.Combine (value, AppId);
                    iso.CreateDirectory (newDir);
					
                    // Every copy finishes before any deletion, so a copy that throws leaves the
                    // old directory whole. Copies overwrite existing files of the same name.
                    foreach (var f in allFiles) {
                            iso.CopyFile (f, Path.Combine (newDir, Path.GetFileName (f)), true);
                    }
					
                    foreach (var f in iso.GetFileNames (Path.Combine (_isolatedStorageDir, "*"))) {
                        iso.DeleteFile (Path.Combine (_isolatedStorageDir, f));
                    }

                    iso.DeleteDirectory (_isolatedStorageDir);

                    // Later paths, including every revision's FilePath, now resolve under the new
                    // directory.
                    _isolatedStorageDir = newDir;
                }
            }
        }

        /// <summary>
        /// Deletes each file first, because the directory is removed only after it has been
        /// emptied.
        /// </summary>
        public void DeleteAllFiles ()
        {
            var iso = IsolatedStorageFile.GetUserStoreForApplication ();
            foreach (var f in iso.GetFileNames (Path.Combine (_isolatedStorageDir, "*"))) {
                iso.DeleteFile (Path.Combine (_isolatedStorageDir, f));
            }
            iso.DeleteDirectory (_isolatedStorageDir);
        }

        public IEnumerable<string> Folders {
            get {
            yield return "Home";
                yield return "Examples";
            }
        }
        public bool CanShare
        {
            get {
                // Circuits whose folder is Examples cannot be shared.
                return Folder != "Examples";
            }
        }
        public bool CanDelete
        {
            get {
                // Only circuits outside Trash can be deleted, and only those in Trash can be
                // restored.
                return Folder != "Trash";
            }
        }
        public bool CanRestore
        {
            get {
                return Folder == "Trash";
            }
        }

        /// <summary>
        /// Call this when the thumbnail for the circuit changes.
        /// </summary>
        public void InvalidateThumbnail()
        {
            // Removing the cached thumbnail marks it stale. The existence check skips the delete
            // when no thumbnail was ever saved.
            var iso = IsolatedStorageFile.GetUserStoreForApplication();
            if (iso.FileExists (ThumbnailPath)) {
                iso.DeleteFile (ThumbnailPath);
            }
        }
    }
}
