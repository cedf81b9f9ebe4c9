// Stands in for the Kii Cloud SDK (KiiCorp.Cloud.Storage): users and bucket objects kept in a JSON file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace KiiCorp.Cloud.Storage
{
    public static class Kii
    {
        static string StorePath => Path.GetFullPath(Environment.GetEnvironmentVariable("KII_STORE") ?? "kii-store.json");

        public static KiiBucket Bucket(string name)
        {
            return new KiiBucket { name = name };
        }

        // Read on every call; a missing file is an empty store, a missing folder an unreachable cloud.
        internal static JsonObject Load()
        {
            string path = StorePath;
            if (!Directory.Exists(Path.GetDirectoryName(path)))
            {
                throw new DirectoryNotFoundException("Kii store folder not found: " + path);
            }
            JsonObject store = File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)).AsObject() : new JsonObject();
            store["users"] ??= new JsonObject();
            store["buckets"] ??= new JsonObject();
            return store;
        }

        // Written whole through a temporary file, so another process never reads half a store.
        internal static void Write(JsonObject store)
        {
            string temp = StorePath + "." + Guid.NewGuid().ToString("N") + ".tmp";
            File.WriteAllText(temp, store.ToJsonString());
            File.Move(temp, StorePath, true);
        }
    }

    public class KiiUser
    {
        public class Builder
        {
            internal string name;

            public KiiUser Build()
            {
                return new KiiUser { name = name };
            }
        }

        string name;

        public static KiiUser CurrentUser { get; private set; }

        public string ID { get; private set; }

        public static bool IsValidUserName(string name)
        {
            return name != null && Regex.IsMatch(name, @"\A[a-zA-Z0-9\-_.]{3,64}\z");
        }

        public static bool IsValidPassword(string password)
        {
            return password != null && Regex.IsMatch(password, @"\A[\x20-\x7E]{4,50}\z");
        }

        public static Builder BuilderWithName(string name)
        {
            return new Builder { name = name };
        }

        public void Register(string password)
        {
            if (!IsValidUserName(name) || !IsValidPassword(password))
            {
                throw new ArgumentException("invalid user name or password: " + name);
            }
            JsonObject store = Kii.Load();
            if (store["users"][name] != null)
            {
                throw new InvalidOperationException("user name already taken: " + name);
            }
            string id = Guid.NewGuid().ToString("N");
            store["users"][name] = new JsonObject { ["id"] = id, ["password"] = Hash(id, password) };
            Kii.Write(store);
            ID = id;
        }

        public static KiiUser LogIn(string name, string password)
        {
            JsonNode user = Kii.Load()["users"][name ?? ""];
            if (user == null || (string)user["password"] != Hash((string)user["id"], password))
            {
                throw new UnauthorizedAccessException("unknown user name or wrong password: " + name);
            }
            CurrentUser = new KiiUser { name = name, ID = (string)user["id"] };
            return CurrentUser;
        }

        static string Hash(string id, string password)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(id + ":" + password)));
        }
    }

    public class KiiBucket
    {
        internal string name;

        public KiiObject NewKiiObject()
        {
            return new KiiObject { bucket = name };
        }

        public KiiQueryResult<KiiObject> Query(KiiQuery query)
        {
            IEnumerable<KiiObject> found = KiiObject.Records(Kii.Load(), name).Select(r => new KiiObject
            {
                bucket = name, id = (string)r["id"], owner = (string)r["owner"],
                fields = r["fields"].AsObject().ToDictionary(f => f.Key,
                    f => (string)f.Value["type"] == "int" ? (object)(int)f.Value["value"] : (string)f.Value["value"])
            }).Where(o => query.clause == null || query.clause.Matches(o)).ToList();
            if (query.sortKey != null)
            {
                // Stable; objects without an int in the sort field go last.
                found = found.OrderByDescending(o => o.fields.GetValueOrDefault(query.sortKey) is int ? 1 : 0)
                    .ThenByDescending(o => o.fields.GetValueOrDefault(query.sortKey) is int n ? n : 0);
            }
            var result = new KiiQueryResult<KiiObject>();
            result.AddRange(query.Limit > 0 ? found.Take(query.Limit) : found);
            return result;
        }

        public void Query(KiiQuery query, Action<KiiQueryResult<KiiObject>, Exception> callback)
        {
            KiiQueryResult<KiiObject> result;
            try
            {
                result = Query(query);
            }
            catch (Exception e)
            {
                callback(null, e);
                return;
            }
            callback(result, null);
        }
    }

    public class KiiObject
    {
        internal string bucket, id, owner;
        internal Dictionary<string, object> fields = new Dictionary<string, object>();

        public object this[string key]
        {
            get { return fields[key]; }
            set { fields[key] = value is int || value is string ? value : throw new ArgumentException("a field value must be an int or a string: " + key); }
        }

        public string GetString(string key)
        {
            return fields[key] is int n ? n.ToString(CultureInfo.InvariantCulture) : (string)fields[key];
        }

        public int GetInt(string key)
        {
            return fields[key] is int n ? n : throw new InvalidCastException("field is not an int: " + key);
        }

        // A new object is appended, owned by the logged-in user; a saved one is updated by its id.
        public void Save()
        {
            JsonObject store = Kii.Load();
            JsonArray records = Records(store, bucket);
            var saved = new JsonObject();
            foreach (var field in fields)
            {
                saved[field.Key] = new JsonObject { ["type"] = field.Value is int ? "int" : "string", ["value"] = JsonValue.Create(field.Value) };
            }
            if (id != null)
            {
                JsonNode record = records.FirstOrDefault(r => (string)r["id"] == id) ?? throw new InvalidOperationException("object not found: " + id);
                record["fields"] = saved;
                Kii.Write(store);
                return;
            }
            string newOwner = KiiUser.CurrentUser?.ID ?? throw new InvalidOperationException("no user is logged in");
            string newId = Guid.NewGuid().ToString("N");
            records.Add(new JsonObject { ["id"] = newId, ["owner"] = newOwner, ["fields"] = saved });
            Kii.Write(store);
            id = newId;
            owner = newOwner;
        }

        internal static JsonArray Records(JsonObject store, string bucket)
        {
            return (store["buckets"][bucket] ??= new JsonArray()).AsArray();
        }
    }

    public class KiiQuery
    {
        internal KiiClause clause;
        internal string sortKey;

        public KiiQuery()
        {
        }

        public KiiQuery(KiiClause clause)
        {
            this.clause = clause;
        }

        public int Limit { get; set; }

        public void SortByDesc(string key)
        {
            sortKey = key;
        }
    }

    public class KiiClause
    {
        string key;
        object value;

        // Takes a string key, so it overloads rather than hides object.Equals(object, object): no `new`.
        public static KiiClause Equals(string key, object value)
        {
            return new KiiClause { key = key, value = value };
        }

        internal bool Matches(KiiObject obj)
        {
            return key == "_owner" ? object.Equals(obj.owner, value) : obj.fields.TryGetValue(key, out object v) && object.Equals(v, value);
        }
    }

    public class KiiQueryResult<T> : List<T>
    {
    }
}
