// Stand-in for the MAPI mail store behind Outlook and Redemption (neither exists here): one small
// store kept as plain files in one folder, shared by the Outlook and the Redemption stand-ins and
// by every process that uses them.
//
// The folder: environment variable ER_MAILSTORE, default $HOME/.er-mailstore; created on first use.
//   store.ini        StoreID, DisplayName, Profile, UserName, UserAddress, AccountType (POP3, IMAP or
//                    Exchange), and Default<n>=<folder EntryID> for each default folder (n as in
//                    OlDefaultFolders: 3 Deleted Items, 4 Outbox, 5 Sent Items, 6 Inbox, 9 Calendar,
//                    16 Drafts, 23 Junk E-mail)
//   addressbook.txt  the address book, one "Name <address>" a line (the user is always in it)
//   namedprops.txt   named MAPI properties, one "<guid> <name> <id>" a line (ids from 8000)
//   folders/         the top folder; every folder is a directory with a ".folder" file (EntryID,
//                    ItemType) and one "<EntryID>.item" file an item: Key=value lines (values
//                    escaped as \\ \r \n \p for '|'), P.<id>=<type>:<value> MAPI properties by id,
//                    R=<type>|<name>|<address> recipients, A=<file name>|<base64> attachments.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace MailStoreStandIn
{
    internal static class Arg
    {
        public static bool Given(object o) { return o != null && !(o is Missing); }

        public static COMException NotFound(string what)
        {
            return new COMException(what + " was not found", unchecked((int)0x8004010F)); // MAPI_E_NOT_FOUND
        }

        /// <summary>"Name &lt;address&gt;" or a bare address into its parts.</summary>
        public static void SplitAddress(string s, out string name, out string address)
        {
            s = (s ?? "").Trim();
            int lt = s.LastIndexOf('<'), gt = s.LastIndexOf('>');
            if (lt >= 0 && gt > lt)
            {
                address = s.Substring(lt + 1, gt - lt - 1).Trim();
                name = s.Substring(0, lt).Trim().Trim('"');
                if (name.Length == 0) name = address;
            }
            else { name = s; address = s; }
        }

        /// <summary>Item type of a folder created with an OlDefaultFolders/rdoDefaultFolders kind.</summary>
        public static int ItemTypeOfFolderKind(object kind)
        {
            switch (Given(kind) ? Convert.ToInt32(kind) : 0)
            {
                case 9: return 1;   // calendar: appointments
                case 10: return 2;  // contacts
                case 13: return 3;  // tasks
                case 11: return 4;  // journal
                case 12: return 5;  // notes
                default: return 0;  // mail
            }
        }

        /// <summary>A message class from an item type (OlItemType) or a message class string.</summary>
        public static string MessageClassOf(object type, int folderItemType)
        {
            if (type is string) return (string)type;
            // Only item type 1 gets its own message class here: any other type, contact (2) and
            // task (3) among them, becomes IPM.Note. Outlook's Items.Add gives IPM.Contact,
            // IPM.Task and so on for those types.
            return (Given(type) ? Convert.ToInt32(type) : folderItemType) == 1 ? "IPM.Appointment" : "IPM.Note";
        }
    }

    internal sealed class Recip { public int Type = 1; public string Name = "", Address = ""; }

    internal sealed class Attach { public string FileName = ""; public byte[] Data = new byte[0]; }

    /// <summary>Told of changes made in this process (Outlook raises its events in-process too).</summary>
    internal interface IStoreListener
    {
        void ItemEvent(int kind, string folderId, Message m);
        void FolderDeleted(string folderId);
        void NewMail(string entryId);
    }

    /// <summary>One item: scalar fields, MAPI properties by id, recipients and attachments.</summary>
    internal sealed class Message
    {
        public const int Added = 0, Changed = 1, Removed = 2;
        public static readonly DateTime NoDate = new DateTime(4501, 1, 1); // Outlook's "none"

        public string EntryId;      // null until first saved
        public string FolderId;
        public readonly Dictionary<string, string> F = new Dictionary<string, string>();
        public readonly Dictionary<int, object> Props = new Dictionary<int, object>();
        public readonly List<Recip> Recips = new List<Recip>();
        public readonly List<Attach> Atts = new List<Attach>();

        public Message(string folderId, string messageClass)
        {
            FolderId = folderId;
            Set("MessageClass", messageClass);
            SetInt("BodyFormat", 1);
        }

        public string Get(string k) { string v; return F.TryGetValue(k, out v) ? v : ""; }
        public void Set(string k, string v) { F[k] = v ?? ""; }
        public bool GetBool(string k) { return Get(k) == "1"; }
        public void SetBool(string k, bool v) { F[k] = v ? "1" : "0"; }
        public int GetInt(string k) { int i; return int.TryParse(Get(k), out i) ? i : 0; }
        public void SetInt(string k, int v) { F[k] = v.ToString(CultureInfo.InvariantCulture); }
        public DateTime GetDate(string k)
        {
            DateTime d;
            return DateTime.TryParse(Get(k), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out d) ? d : NoDate;
        }
        public void SetDate(string k, DateTime v) { F[k] = v.ToString("o", CultureInfo.InvariantCulture); }

        /// <summary>Display names of the To recipients; setting it replaces them.</summary>
        public string To
        {
            get { return string.Join("; ", Recips.Where(r => r.Type == 1).Select(r => r.Name.Length > 0 ? r.Name : r.Address).ToArray()); }
            set
            {
                Recips.RemoveAll(r => r.Type == 1);
                foreach (string part in (value ?? "").Split(';'))
                    if (part.Trim().Length > 0) AddRecip(part, null, 1);
            }
        }

        public Recip AddRecip(string name, string address, int type)
        {
            string n, a;
            Arg.SplitAddress(name, out n, out a);
            Recip r = new Recip { Type = type, Name = n, Address = string.IsNullOrEmpty(address) ? a : address };
            Recips.Add(r);
            return r;
        }

        public string Body
        {
            get { return Get("Body"); }
            set
            {
                Set("Body", value);
                if (GetInt("BodyFormat") == 2) Set("HTMLBody", "<html><body>" + WebUtility.HtmlEncode(value ?? "").Replace("\r\n", "\n").Replace("\n", "<br>\r\n") + "</body></html>");
            }
        }

        public string HtmlBody
        {
            get { return Get("HTMLBody"); }
            set
            {
                Set("HTMLBody", value);
                SetInt("BodyFormat", 2);
                // The plain Body is made by turning line-ending tags into line breaks, dropping
                // every other tag and decoding entities. This gives a rougher text than the one
                // Outlook derives from the same HTML.
                string t = Regex.Replace(value ?? "", @"<\s*(br|/p|/div|/tr)[^>]*>", "\r\n", RegexOptions.IgnoreCase);
                t = Regex.Replace(t, @"<head.*?</head>|<[^>]*>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                Set("Body", WebUtility.HtmlDecode(t).Trim());
            }
        }

        // MAPI properties that are fields of the item (by property id, the tag's upper 16 bits)
        static readonly Dictionary<int, string> StdProps = new Dictionary<int, string> {
            { 0x001A, "MessageClass" }, { 0x0037, "Subject" }, { 0x0042, "SentOnBehalfOfName" },
            { 0x0070, "ConversationTopic" }, { 0x0C1A, "SenderName" }, { 0x0C1F, "SenderAddress" }, { 0x1000, "Body" } };

        public object GetProp(int tag)
        {
            int id = (int)((uint)tag >> 16);
            string f;
            if (StdProps.TryGetValue(id, out f)) return Get(f);
            object v;
            return Props.TryGetValue(id, out v) ? v : null;
        }

        public void SetProp(int tag, object v)
        {
            int id = (int)((uint)tag >> 16);
            string f;
            if (StdProps.TryGetValue(id, out f))
            {
                if (f == "Body") Body = Convert.ToString(v); else Set(f, Convert.ToString(v));
            }
            else if (v == null) Props.Remove(id);
            else Props[id] = v;
        }

        /// <summary>Copies the content (not the identity, folder or creation time) of another item.</summary>
        public void CopyContentFrom(Message o)
        {
            foreach (var kv in o.F) if (kv.Key != "Created") F[kv.Key] = kv.Value;
            foreach (var kv in o.Props) Props[kv.Key] = kv.Value;
            Recips.Clear();
            foreach (Recip r in o.Recips) Recips.Add(new Recip { Type = r.Type, Name = r.Name, Address = r.Address });
            Atts.Clear();
            foreach (Attach a in o.Atts) Atts.Add(new Attach { FileName = a.FileName, Data = a.Data });
        }

        public Message Clone()
        {
            Message m = new Message(FolderId, "") { EntryId = EntryId };
            m.CopyContentFrom(this);
            if (F.ContainsKey("Created")) m.F["Created"] = F["Created"];
            return m;
        }

        static string Esc(string s)
        {
            return (s ?? "").Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n").Replace("|", "\\p");
        }

        static string Unesc(string s)
        {
            StringBuilder sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 'r' ? '\r' : c == 'n' ? '\n' : c == 'p' ? '|' : c);
            }
            return sb.ToString();
        }

        public string Serialize()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var kv in F) sb.Append(kv.Key).Append('=').Append(Esc(kv.Value)).Append('\n');
            foreach (var kv in Props) sb.Append("P.").Append(kv.Key.ToString("X4")).Append('=').Append(Esc(EncodeValue(kv.Value))).Append('\n');
            foreach (Recip r in Recips) sb.Append("R=").Append(r.Type).Append('|').Append(Esc(r.Name)).Append('|').Append(Esc(r.Address)).Append('\n');
            foreach (Attach a in Atts) sb.Append("A=").Append(Esc(a.FileName)).Append('|').Append(Convert.ToBase64String(a.Data)).Append('\n');
            return sb.ToString();
        }

        public static Message Parse(string text, string entryId, string folderId)
        {
            Message m = new Message(folderId, "") { EntryId = entryId };
            foreach (string line in text.Split('\n'))
            {
                int eq = line.IndexOf('=');
                if (eq <= 0) continue;
                string k = line.Substring(0, eq), v = line.Substring(eq + 1);
                string[] p = v.Split('|');
                if (k == "R") m.Recips.Add(new Recip { Type = int.Parse(p[0]), Name = Unesc(p[1]), Address = Unesc(p[2]) });
                else if (k == "A") m.Atts.Add(new Attach { FileName = Unesc(p[0]), Data = Convert.FromBase64String(p[1]) });
                else if (k.StartsWith("P.")) m.Props[int.Parse(k.Substring(2), NumberStyles.HexNumber)] = DecodeValue(Unesc(v));
                else m.F[k] = Unesc(v);
            }
            return m;
        }

        static string EncodeValue(object v)
        {
            if (v is byte[]) return "x:" + BitConverter.ToString((byte[])v).Replace("-", "");
            if (v is bool) return "b:" + ((bool)v ? "1" : "0");
            if (v is DateTime) return "d:" + ((DateTime)v).ToString("o", CultureInfo.InvariantCulture);
            if (v is int || v is short || v is long || v is uint) return "i:" + Convert.ToInt64(v).ToString(CultureInfo.InvariantCulture);
            if (v is double || v is float) return "f:" + Convert.ToDouble(v).ToString("R", CultureInfo.InvariantCulture);
            return "s:" + Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        static object DecodeValue(string s)
        {
            string v = s.Length > 2 ? s.Substring(2) : "";
            switch (s.Length > 0 ? s[0] : 's')
            {
                case 'x': return FromHex(v);
                case 'b': return v == "1";
                case 'd': return DateTime.Parse(v, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                case 'i':
                    long l = long.Parse(v, CultureInfo.InvariantCulture);
                    return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
                case 'f': return double.Parse(v, CultureInfo.InvariantCulture);
                default: return v;
            }
        }

        public static byte[] FromHex(string h)
        {
            byte[] b = new byte[h.Length / 2];
            for (int i = 0; i < b.Length; i++) b[i] = byte.Parse(h.Substring(2 * i, 2), NumberStyles.HexNumber);
            return b;
        }
    }

    /// <summary>Outlook's Items.Find/Restrict filter: [Prop] op "value" joined by And / Or.</summary>
    internal sealed class Filter
    {
        sealed class Cond { public string Field, Op, Value; }

        static readonly Dictionary<string, string> Fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
            { "MessageClass", "MessageClass" }, { "Subject", "Subject" }, { "BillingInformation", "BillingInformation" },
            { "Categories", "Categories" }, { "SenderName", "SenderName" }, { "SenderEmailAddress", "SenderAddress" },
            { "Body", "Body" }, { "ConversationTopic", "ConversationTopic" }, { "To", "To" }, { "EntryID", "EntryID" },
            { "Start", "Start" }, { "End", "End" }, { "SentOn", "SentOn" }, { "ReceivedTime", "ReceivedTime" },
            { "CreationTime", "Created" }, { "UnRead", "UnRead" }, { "BusyStatus", "BusyStatus" } };
        static readonly string[] Ops = { "=", "<>", "<", ">", "<=", ">=" };

        readonly List<List<Cond>> ors = new List<List<Cond>>();

        /// <summary>
        /// Conditions are read left to right and can be joined only by And and Or, with And binding
        /// tighter. "[A]=1 Or [B]=2 And [C]=3" gives two groups, {A} and {B, C}, and an item
        /// matches either group. Outlook's filters also accept Not and parentheses, but this parser
        /// expects "[" there and throws its parse error.
        /// </summary>
        public Filter(string text)
        {
            string s = text ?? "";
            List<Cond> and = new List<Cond>();
            ors.Add(and);
            int i = 0;
            while (true)
            {
                Skip(s, ref i);
                int e = i < s.Length && s[i] == '[' ? s.IndexOf(']', i) : -1;
                if (e < 0) throw Bad(text);
                Cond c = new Cond { Field = FieldOf(s.Substring(i + 1, e - i - 1)) };
                i = e + 1;
                Skip(s, ref i);
                int o = i;
                while (i < s.Length && "<>=".IndexOf(s[i]) >= 0) i++;
                c.Op = s.Substring(o, i - o);
                if (Array.IndexOf(Ops, c.Op) < 0) throw Bad(text);
                Skip(s, ref i);
                if (i < s.Length && (s[i] == '"' || s[i] == '\''))
                {
                    char q = s[i];
                    StringBuilder sb = new StringBuilder();
                    for (i++; ; i++)
                    {
                        if (i >= s.Length) throw Bad(text);
                        if (s[i] != q) sb.Append(s[i]);
                        else if (i + 1 < s.Length && s[i + 1] == q) sb.Append(s[++i]);
                        else { i++; break; }
                    }
                    c.Value = sb.ToString();
                }
                else
                {
                    int v = i;
                    while (i < s.Length && !char.IsWhiteSpace(s[i])) i++;
                    c.Value = s.Substring(v, i - v);
                }
                and.Add(c);
                Skip(s, ref i);
                if (i >= s.Length) break;
                int w = i;
                while (i < s.Length && char.IsLetter(s[i])) i++;
                string word = s.Substring(w, i - w);
                if (word.Equals("Or", StringComparison.OrdinalIgnoreCase)) ors.Add(and = new List<Cond>());
                else if (!word.Equals("And", StringComparison.OrdinalIgnoreCase)) throw Bad(text);
            }
        }

        static void Skip(string s, ref int i) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }

        static COMException Bad(string text)
        {
            return new COMException("Cannot parse condition. Error at \"" + text + "\"", unchecked((int)0x80020009));
        }

        /// <summary>The item field behind a property name of a filter or Sort.</summary>
        public static string FieldOf(string prop)
        {
            string f;
            if (!Fields.TryGetValue((prop ?? "").Trim().Trim('[', ']'), out f))
                throw new COMException("The property \"" + prop + "\" is unknown", unchecked((int)0x80020009));
            return f;
        }

        /// <summary>A field's value as the filter compares it: DateTime, bool, int or string.</summary>
        public static object Value(Message m, string field)
        {
            switch (field)
            {
                case "Start": case "End": case "SentOn": case "ReceivedTime": case "Created": return m.GetDate(field);
                case "UnRead": return m.GetBool(field);
                case "BusyStatus": return m.GetInt(field);
                case "To": return m.To;
                case "EntryID": return m.EntryId ?? "";
                default: return m.Get(field);
            }
        }

        public bool Matches(Message m)
        {
            return ors.Any(and => and.All(c => Test(c, m)));
        }

        static bool Test(Cond c, Message m)
        {
            object v = Value(m, c.Field);
            int cmp;
            if (v is DateTime) cmp = ((DateTime)v).CompareTo(DateTime.Parse(c.Value, CultureInfo.CurrentCulture));
            else if (v is bool) cmp = ((bool)v).CompareTo(c.Value == "1" || c.Value.Equals("true", StringComparison.OrdinalIgnoreCase));
            else if (v is int) cmp = ((int)v).CompareTo(int.Parse(c.Value, CultureInfo.InvariantCulture));
            else cmp = string.Compare((string)v, c.Value, StringComparison.OrdinalIgnoreCase);
            switch (c.Op)
            {
                case "=": return cmp == 0;
                case "<>": return cmp != 0;
                case "<": return cmp < 0;
                case ">": return cmp > 0;
                case "<=": return cmp <= 0;
                default: return cmp >= 0;
            }
        }
    }

    /// <summary>Raises the in-process events; listeners are held weakly, as Outlook's are.</summary>
    internal static class Hub
    {
        static readonly List<WeakReference> listeners = new List<WeakReference>();

        public static void Add(IStoreListener l) { lock (listeners) listeners.Add(new WeakReference(l)); }

        static IStoreListener[] Alive()
        {
            lock (listeners)
            {
                listeners.RemoveAll(w => !w.IsAlive);
                return listeners.Select(w => w.Target as IStoreListener).Where(l => l != null).ToArray();
            }
        }

        public static void Item(int kind, string folderId, Message m) { foreach (IStoreListener l in Alive()) Call(() => l.ItemEvent(kind, folderId, m)); }
        public static void FolderDeleted(string folderId) { foreach (IStoreListener l in Alive()) Call(() => l.FolderDeleted(folderId)); }
        public static void NewMail(string entryId) { foreach (IStoreListener l in Alive()) Call(() => l.NewMail(entryId)); }

        /// <summary>An event handler's exception stays with the handler, as it does in Outlook.</summary>
        public static void Call(Action a)
        {
            try { a(); }
            catch (Exception e) { Console.Error.WriteLine("mail store stand-in: an event handler failed: " + e); }
        }
    }

    /// <summary>The store in its folder (see the top of this file).</summary>
    internal sealed class Store
    {
        public const string PS_INTERNET_HEADERS = "{00020386-0000-0000-C000-000000000046}";
        public const int Inbox = 6, Outbox = 4, SentItems = 5, Drafts = 16, DeletedItems = 3, Calendar = 9, Junk = 23;

        static Store s_store;

        public static Store Get()
        {
            lock (typeof(Store))
                return s_store ?? (s_store = new Store(Location()));
        }

        public static string Location()
        {
            string p = Environment.GetEnvironmentVariable("ER_MAILSTORE");
            return string.IsNullOrEmpty(p)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".er-mailstore")
                : p;
        }

        public static string NewId() { return Guid.NewGuid().ToString("N").ToUpperInvariant(); }

        readonly string root, top, iniPath;
        readonly Dictionary<string, string> folderDirs = new Dictionary<string, string>();
        readonly Dictionary<string, string> itemFiles = new Dictionary<string, string>();
        readonly Dictionary<string, int> named = new Dictionary<string, int>();

        Store(string root)
        {
            this.root = root;
            top = Path.Combine(root, "folders");
            iniPath = Path.Combine(root, "store.ini");
            Directory.CreateDirectory(root);
            using (Lock())
                if (!File.Exists(iniPath)) Create();
        }

        void Create()
        {
            string user = Environment.UserName;
            Dictionary<string, string> ini = new Dictionary<string, string> {
                { "StoreID", NewId() }, { "DisplayName", "Personal Folders" }, { "Profile", "Outlook" },
                { "UserName", user }, { "UserAddress", user + "@localhost" }, { "AccountType", "POP3" } };
            Directory.CreateDirectory(top);
            WriteKv(Path.Combine(top, ".folder"), "EntryID=" + NewId() + "\nItemType=0\n");
            // Only these seven default folders are made. A new Outlook store also has Contacts,
            // Tasks and Notes. For those kinds, DefaultFolderId finds no setting and returns null
            // here, where Outlook's GetDefaultFolder returns a folder.
            string[] names = { "Inbox", "Outbox", "Sent Items", "Drafts", "Deleted Items", "Junk E-mail", "Calendar" };
            int[] kinds = { Inbox, Outbox, SentItems, Drafts, DeletedItems, Junk, Calendar };
            for (int i = 0; i < names.Length; i++)
                ini["Default" + kinds[i]] = CreateFolder(RootId, names[i], Arg.ItemTypeOfFolderKind(kinds[i]));
            File.WriteAllText(Path.Combine(root, "addressbook.txt"), "");
            WriteKv(iniPath, string.Concat(ini.Select(kv => kv.Key + "=" + kv.Value + "\n")));
        }

        /// <summary>A lock between processes: a lock file made with CreateNew (stale after 10 s).</summary>
        IDisposable Lock()
        {
            string path = Path.Combine(root, ".lock");
            for (int i = 0; ; i++)
            {
                try { return new LockFile(path); }
                catch (IOException)
                {
                    if (i > 100 || File.GetLastWriteTimeUtc(path) < DateTime.UtcNow.AddSeconds(-10))
                        try { File.Delete(path); } catch (IOException) { }
                    Thread.Sleep(50);
                }
            }
        }

        sealed class LockFile : IDisposable
        {
            readonly string path;
            readonly FileStream file;
            public LockFile(string path) { this.path = path; file = new FileStream(path, FileMode.CreateNew); }
            public void Dispose() { file.Dispose(); File.Delete(path); }
        }

        static Dictionary<string, string> ReadKv(string path)
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(path))
            {
                int eq = line.IndexOf('=');
                if (eq > 0) d[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            return d;
        }

        /// <summary>Writes a file whole, by a rename, so that another process never reads half of it.</summary>
        void WriteKv(string path, string text)
        {
            string tmp = Path.Combine(root, NewId() + ".tmp");
            File.WriteAllText(tmp, text, new UTF8Encoding(false));
            if (File.Exists(path)) File.Replace(tmp, path, null);
            else File.Move(tmp, path);
        }

        // ---- settings (store.ini, read anew each time: another process may change it)

        public string Setting(string key)
        {
            string v;
            return File.Exists(iniPath) && ReadKv(iniPath).TryGetValue(key, out v) ? v : "";
        }

        public void SetSetting(string key, string value)
        {
            lock (this)
                using (Lock())
                {
                    Dictionary<string, string> ini = ReadKv(iniPath);
                    ini[key] = value;
                    WriteKv(iniPath, string.Concat(ini.Select(kv => kv.Key + "=" + kv.Value + "\n")));
                }
        }

        public string StoreId { get { return Setting("StoreID"); } }
        public string DisplayName { get { return Setting("DisplayName"); } }
        public string ProfileName { get { return Setting("Profile"); } }
        public string UserName { get { return Setting("UserName"); } }
        public string UserAddress { get { return Setting("UserAddress"); } }
        public string AccountType { get { return Setting("AccountType"); } }

        public void CheckStoreId(object storeId)
        {
            if (Arg.Given(storeId) && (string)storeId != StoreId) throw Arg.NotFound("Store " + storeId);
        }

        // ---- folders

        static string FolderIdOfDir(string dir)
        {
            string f = Path.Combine(dir, ".folder"), v;
            return File.Exists(f) && ReadKv(f).TryGetValue("EntryID", out v) ? v : null;
        }

        public string RootId { get { return FolderIdOfDir(top); } }

        /// <summary>The directory of a folder, or null when there is no such folder.</summary>
        public string Dir(string folderId)
        {
            if (string.IsNullOrEmpty(folderId)) return null;
            lock (this)
            {
                string d;
                if (folderDirs.TryGetValue(folderId, out d) && FolderIdOfDir(d) == folderId) return d;
                folderDirs.Clear();
                Scan(top);
                return folderDirs.TryGetValue(folderId, out d) ? d : null;
            }
        }

        void Scan(string dir)
        {
            string id = FolderIdOfDir(dir);
            if (id == null) return;
            folderDirs[id] = dir;
            foreach (string sub in Directory.GetDirectories(dir)) Scan(sub);
        }

        public bool FolderExists(string folderId) { return Dir(folderId) != null; }

        public string FolderDir(string folderId)
        {
            string d = Dir(folderId);
            if (d == null) throw Arg.NotFound("Folder " + folderId);
            return d;
        }

        public string FolderName(string id)
        {
            string d = FolderDir(id);
            return d == top ? "Top of " + DisplayName : Path.GetFileName(d);
        }

        public int FolderItemType(string id)
        {
            string t;
            return ReadKv(Path.Combine(FolderDir(id), ".folder")).TryGetValue("ItemType", out t) ? int.Parse(t) : 0;
        }

        public string ParentId(string id)
        {
            string d = FolderDir(id);
            return d == top ? null : FolderIdOfDir(Path.GetDirectoryName(d));
        }

        public List<string> SubFolderIds(string id)
        {
            List<string> dirs = Directory.GetDirectories(FolderDir(id)).ToList();
            dirs.Sort(StringComparer.OrdinalIgnoreCase);
            return dirs.Select(FolderIdOfDir).Where(s => s != null).ToList();
        }

        public string ChildByName(string parentId, string name)
        {
            return SubFolderIds(parentId).FirstOrDefault(s => string.Equals(FolderName(s), name, StringComparison.OrdinalIgnoreCase));
        }

        public string CreateFolder(string parentId, string name, int itemType)
        {
            lock (this)
            {
                string d = Path.Combine(FolderDir(parentId), SafeName(name));
                if (Directory.Exists(d))
                    throw new COMException("A folder named \"" + name + "\" already exists", unchecked((int)0x80040604)); // MAPI_E_COLLISION
                Directory.CreateDirectory(d);
                string id = NewId();
                WriteKv(Path.Combine(d, ".folder"), "EntryID=" + id + "\nItemType=" + itemType + "\n");
                folderDirs[id] = d;
                return id;
            }
        }

        static string SafeName(string name)
        {
            string n = (name ?? "").Replace('/', '_').Replace('\\', '_').Trim();
            if (n.Length == 0 || n == "." || n == "..") throw new ArgumentException("Invalid folder name: \"" + name + "\"");
            return n;
        }

        public void RenameFolder(string id, string name)
        {
            lock (this)
            {
                string d = FolderDir(id);
                if (d == top) throw new COMException("The top folder cannot be renamed", unchecked((int)0x80070005));
                string nd = Path.Combine(Path.GetDirectoryName(d), SafeName(name));
                if (nd != d) Directory.Move(d, nd);
                folderDirs.Clear();
            }
        }

        /// <summary>Deletes a folder: into Deleted Items, or for good (raising FolderDeleted) when
        /// it is there already or toDeletedItems is false.</summary>
        public void DeleteFolder(string id, bool toDeletedItems)
        {
            List<string> gone = new List<string>();
            lock (this)
            {
                string d = FolderDir(id), deleted = DefaultFolderId(DeletedItems);
                if (d == top || id == deleted) throw new COMException("This folder cannot be deleted", unchecked((int)0x80070005));
                if (toDeletedItems && deleted != null && !IsUnder(id, deleted))
                {
                    string target = Path.Combine(FolderDir(deleted), Path.GetFileName(d));
                    for (int n = 2; Directory.Exists(target); n++) target = Path.Combine(FolderDir(deleted), Path.GetFileName(d) + " (" + n + ")");
                    Directory.Move(d, target);
                }
                else
                {
                    folderDirs.Clear();
                    Scan(d);
                    gone.AddRange(folderDirs.Keys);
                    Directory.Delete(d, true);
                }
                folderDirs.Clear();
            }
            foreach (string g in gone) Hub.FolderDeleted(g);
        }

        bool IsUnder(string id, string ancestor)
        {
            for (string p = id; p != null; p = ParentId(p)) if (p == ancestor) return true;
            return false;
        }

        public string DefaultFolderId(int kind)
        {
            string id = Setting("Default" + kind);
            return FolderExists(id) ? id : null;
        }

        public void SetDefaultFolder(int kind, string folderId) { SetSetting("Default" + kind, folderId); }

        /// <summary>A folder by its path "\\Store name\Folder\Sub folder" (the store name may be left out).</summary>
        public string FolderFromPath(string path)
        {
            string[] parts = (path ?? "").Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            string id = RootId;
            int i = parts.Length > 0 && string.Equals(parts[0], DisplayName, StringComparison.OrdinalIgnoreCase) ? 1 : 0;
            for (; i < parts.Length && id != null; i++) id = ChildByName(id, parts[i]);
            return id;
        }

        public string FolderPath(string id)
        {
            string rel = FolderDir(id).Substring(top.Length).Replace(Path.DirectorySeparatorChar, '\\');
            return "\\\\" + DisplayName + rel;
        }

        // ---- items

        string ItemFile(string id)
        {
            if (string.IsNullOrEmpty(id) || id.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || id.Contains("*") || id.Contains("?")) return null;
            lock (this)
            {
                string f;
                if (itemFiles.TryGetValue(id, out f) && File.Exists(f)) return f;
                string[] found = Directory.GetFiles(top, id + ".item", SearchOption.AllDirectories);
                if (found.Length == 0) { itemFiles.Remove(id); return null; }
                return itemFiles[id] = found[0];
            }
        }

        /// <summary>The item with this EntryID, or null.</summary>
        public Message Load(string id)
        {
            string f = ItemFile(id);
            if (f == null) return null;
            try { return Message.Parse(File.ReadAllText(f, Encoding.UTF8), id, FolderIdOfDir(Path.GetDirectoryName(f))); }
            catch (IOException) { return null; }
        }

        /// <summary>The items of a folder, oldest first.</summary>
        public List<Message> LoadFolder(string folderId)
        {
            List<Message> list = new List<Message>();
            foreach (string f in Directory.GetFiles(FolderDir(folderId), "*.item"))
                try { list.Add(Message.Parse(File.ReadAllText(f, Encoding.UTF8), Path.GetFileNameWithoutExtension(f), folderId)); }
                catch (IOException) { }
            return list.OrderBy(m => m.Get("Created"), StringComparer.Ordinal).ThenBy(m => m.EntryId, StringComparer.Ordinal).ToList();
        }

        void WriteItem(string file, Message m)
        {
            if (!m.F.ContainsKey("Created")) m.SetDate("Created", DateTime.Now);
            WriteKv(file, m.Serialize());
            itemFiles[m.EntryId] = file;
        }

        /// <summary>Saves an item where it is (a new one into its folder): ItemAdd or ItemChange.</summary>
        public void Save(Message m)
        {
            int kind;
            lock (this)
            {
                string f = ItemFile(m.EntryId);
                kind = f == null ? Message.Added : Message.Changed;
                if (m.EntryId == null) m.EntryId = NewId();
                if (f != null) m.FolderId = FolderIdOfDir(Path.GetDirectoryName(f));
                else f = Path.Combine(FolderDir(m.FolderId), m.EntryId + ".item");
                WriteItem(f, m);
            }
            Hub.Item(kind, m.FolderId, m);
        }

        /// <summary>Saves an item into another folder: ItemRemove there and ItemAdd here.</summary>
        public void Move(Message m, string destFolderId)
        {
            string from;
            lock (this)
            {
                string dest = FolderDir(destFolderId);
                string f = ItemFile(m.EntryId);
                from = f == null ? null : FolderIdOfDir(Path.GetDirectoryName(f));
                if (m.EntryId == null) m.EntryId = NewId();
                m.FolderId = destFolderId;
                // The item keeps its EntryID in its new folder. In Outlook, moving an item to
                // another folder, by Move or by sending it to Sent Items, generally gives it a new
                // EntryID. So an ID kept from before the move still finds the item here but not in
                // Outlook.
                string nf = Path.Combine(dest, m.EntryId + ".item");
                WriteItem(nf, m);
                if (f != null && f != nf) File.Delete(f);
            }
            if (from != null && from != destFolderId) Hub.Item(Message.Removed, from, m);
            Hub.Item(from == destFolderId ? Message.Changed : Message.Added, destFolderId, m);
        }

        /// <summary>Deletes an item for good: ItemRemove.</summary>
        public void Delete(Message m)
        {
            string folder;
            lock (this)
            {
                string f = ItemFile(m.EntryId);
                if (f == null) return;
                folder = FolderIdOfDir(Path.GetDirectoryName(f));
                File.Delete(f);
                itemFiles.Remove(m.EntryId);
            }
            Hub.Item(Message.Removed, folder, m);
        }

        /// <summary>Outlook's Delete: into Deleted Items, or for good when it is there already.</summary>
        public void SoftDelete(Message m)
        {
            string deleted = DefaultFolderId(DeletedItems);
            if (m.EntryId == null) return;
            if (deleted == null || m.FolderId == deleted) Delete(m);
            else Move(m, deleted);
        }

        /// <summary>Sends an item: it goes out from the user and moves to Sent Items (or is deleted
        /// when DeleteAfterSubmit is set).</summary>
        public void Send(Message m)
        {
            if (m.Recips.Count == 0)
                throw new COMException("There must be at least one name or distribution list in the To, Cc, or Bcc box.", unchecked((int)0x80004005));
            m.Set("SenderName", UserName);
            m.Set("SentOnBehalfOfName", UserName);
            m.Set("SenderAddress", UserAddress);
            m.Set("SenderType", "SMTP");
            m.SetBool("Sent", true);
            m.SetBool("UnRead", false);
            m.SetDate("SentOn", DateTime.Now);
            // The sent item moves to Sent Items, or is deleted, within this call. Outlook instead
            // puts a sent item in the Outbox, and its transport moves it to Sent Items later,
            // after Send has returned.
            if (m.GetBool("DeleteAfterSubmit")) Delete(m);
            else Move(m, DefaultFolderId(SentItems));
        }

        /// <summary>A new unsaved item in Drafts answering or forwarding another.</summary>
        public Message Respond(Message o, bool forward)
        {
            Message m = new Message(DefaultFolderId(Drafts), "IPM.Note");
            string subject = o.Get("Subject");
            // The prefix goes before the whole subject, so answering "RE: Plan" gives "RE: RE:
            // Plan". Outlook puts it before the subject without its prefix and gives "RE: Plan".
            m.Set("Subject", (forward ? "FW: " : "RE: ") + subject);
            m.Set("ConversationTopic", o.Get("ConversationTopic").Length > 0 ? o.Get("ConversationTopic") : subject);
            if (forward) m.Atts.AddRange(o.Atts.Select(a => new Attach { FileName = a.FileName, Data = a.Data }));
            else if (o.Get("SenderAddress").Length > 0) m.Recips.Add(new Recip { Type = 1, Name = o.Get("SenderName"), Address = o.Get("SenderAddress") });
            DateTime sent = o.GetDate("SentOn");
            string text = "\r\n\r\n-----Original Message-----\r\nFrom: " + o.Get("SenderName") + " [" + o.Get("SenderAddress") + "]\r\n"
                + (sent == Message.NoDate ? "" : "Sent: " + sent.ToString("F") + "\r\n") + "To: " + o.To + "\r\nSubject: " + subject + "\r\n\r\n" + o.Body;
            if (o.GetInt("BodyFormat") == 2) m.SetInt("BodyFormat", 2);
            m.Body = text;
            return m;
        }

        /// <summary>Puts a new mail from outside into the Inbox, with the transport headers a mail
        /// server would give it (extra header lines, "Name: value", go first and win).</summary>
        public Message Deliver(string from, string subject, string body, string headers, string[] attachments)
        {
            string name, addr;
            Arg.SplitAddress(from, out name, out addr);
            string inbox = DefaultFolderId(Inbox);
            if (inbox == null) throw Arg.NotFound("Inbox");
            Message m = new Message(inbox, "IPM.Note");
            DateTime now = DateTime.Now;
            m.Set("Subject", subject);
            m.Set("ConversationTopic", subject);
            if ((body ?? "").TrimStart().StartsWith("<html", StringComparison.OrdinalIgnoreCase)) m.HtmlBody = body;
            else m.Body = body;
            m.Set("SenderName", name);
            m.Set("SentOnBehalfOfName", name);
            m.Set("SenderAddress", addr);
            m.Set("SenderType", "SMTP");
            m.Recips.Add(new Recip { Type = 1, Name = UserName, Address = UserAddress });
            m.SetBool("UnRead", true);
            m.SetBool("Sent", true);
            m.SetDate("SentOn", now);
            m.SetDate("ReceivedTime", now);
            List<string> lines = (headers ?? "").Replace("\r\n", "\n").Split('\n').Where(l => l.Trim().Length > 0).ToList();
            string[][] defaults = {
                new[] { "Return-Path", "<" + addr + ">" }, new[] { "From", name == addr ? addr : "\"" + name + "\" <" + addr + ">" },
                new[] { "To", UserAddress }, new[] { "Subject", subject }, new[] { "Date", now.ToUniversalTime().ToString("r") },
                new[] { "Message-ID", "<" + NewId() + "@localhost>" } };
            foreach (string[] h in defaults)
                if (Header(string.Join("\r\n", lines), h[0]) == null) lines.Add(h[0] + ": " + h[1]);
            m.SetProp(0x007D001E, string.Join("\r\n", lines) + "\r\n");        // PR_TRANSPORT_MESSAGE_HEADERS
            m.SetProp(0x0076001E, UserAddress);                                 // PR_RECEIVED_BY_EMAIL_ADDRESS
            m.SetProp(0x0040001E, UserName);                                    // PR_RECEIVED_BY_NAME
            m.SetProp(0x003F0102, AddressEntryId(UserName, UserAddress));      // PR_RECEIVED_BY_ENTRYID
            foreach (string f in attachments ?? new string[0]) m.Atts.Add(new Attach { FileName = Path.GetFileName(f), Data = File.ReadAllBytes(f) });
            Save(m);
            return m;
        }

        /// <summary>The value of a header in a block of transport headers, or null.</summary>
        public static string Header(string headers, string name)
        {
            string[] lines = (headers ?? "").Replace("\r\n", "\n").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                if (!lines[i].StartsWith(name + ":", StringComparison.OrdinalIgnoreCase)) continue;
                StringBuilder v = new StringBuilder(lines[i].Substring(name.Length + 1).Trim());
                while (i + 1 < lines.Length && lines[i + 1].Length > 0 && char.IsWhiteSpace(lines[i + 1][0])) v.Append(' ').Append(lines[++i].Trim());
                return v.ToString();
            }
            return null;
        }

        // ---- MAPI properties of an item (Fields[tag]) and named properties

        static int Tag(object tag) { return unchecked((int)Convert.ToInt64(tag)); }

        public object ReadField(Message m, object tag)
        {
            int t = Tag(tag);
            object v = m.GetProp(t);
            int id = (int)((uint)t >> 16);
            if (v == null && id >= 0x8000)
            {
                // an internet header not stored as a property is read from the transport headers
                string guid, name = NamedPropName(id, out guid);
                if (name != null && guid == PS_INTERNET_HEADERS) v = Header(Convert.ToString(m.GetProp(0x007D001E)), name);
            }
            return v;
        }

        public void WriteField(Message m, object tag, object value) { m.SetProp(Tag(tag), value); }

        static string NamedKey(string guid, object name)
        {
            return (guid ?? "").Trim().ToUpperInvariant() + " "
                + (name is string ? (string)name : "#" + Convert.ToInt32(name).ToString("X4"));
        }

        /// <summary>GetIDsFromNames: the same tag (id in the upper 16 bits, no type) for the same
        /// (guid, name) in every process.</summary>
        public int NamedPropTag(string guid, object name)
        {
            string key = NamedKey(guid, name);
            lock (this)
            {
                int id;
                if (!named.TryGetValue(key, out id))
                    using (Lock())
                    {
                        ReadNamed();
                        if (!named.TryGetValue(key, out id))
                        {
                            id = named.Count == 0 ? 0x8000 : named.Values.Max() + 1;
                            File.AppendAllText(Path.Combine(root, "namedprops.txt"), key + " " + id.ToString("X4") + "\n");
                            named[key] = id;
                        }
                    }
                return unchecked((int)((uint)id << 16));
            }
        }

        void ReadNamed()
        {
            string path = Path.Combine(root, "namedprops.txt");
            if (!File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path))
            {
                int sp = line.LastIndexOf(' ');
                if (sp > 0) named[line.Substring(0, sp)] = int.Parse(line.Substring(sp + 1), NumberStyles.HexNumber);
            }
        }

        string NamedPropName(int id, out string guid)
        {
            lock (this)
            {
                if (!named.ContainsValue(id)) ReadNamed();
                string key = named.FirstOrDefault(kv => kv.Value == id).Key;
                guid = key == null ? null : key.Substring(0, key.IndexOf(' '));
                return key == null ? null : key.Substring(key.IndexOf(' ') + 1);
            }
        }

        // ---- address book

        /// <summary>The address book: the user, then addressbook.txt; each { name, address }.</summary>
        public List<string[]> AddressBook()
        {
            List<string[]> l = new List<string[]> { new[] { UserName, UserAddress } };
            string p = Path.Combine(root, "addressbook.txt");
            if (File.Exists(p))
                foreach (string line in File.ReadAllLines(p))
                {
                    string n, a;
                    Arg.SplitAddress(line, out n, out a);
                    if (a.Length > 0) l.Add(new[] { n, a });
                }
            return l;
        }

        public static byte[] AddressEntryId(string name, string address)
        {
            // An address entry ID here is only the UTF-8 bytes of a marker, the name and the
            // address, separated by tabs; FromAddressEntryId reads them back. MAPI address entry
            // IDs instead begin with four flag bytes followed by a provider UID.
            return Encoding.UTF8.GetBytes("ERAB\t" + name + "\t" + address);
        }

        /// <summary>{ name, address } of an address entry ID (hex), or null.</summary>
        public static string[] FromAddressEntryId(string hex)
        {
            try
            {
                string[] p = Encoding.UTF8.GetString(Message.FromHex(hex ?? "")).Split('\t');
                return p.Length == 3 && p[0] == "ERAB" ? new[] { p[1], p[2] } : null;
            }
            catch (FormatException) { return null; }
        }
    }
}
