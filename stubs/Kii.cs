// Stands in for the Kii Cloud SDK (KiiCorp.Cloud.Storage): users and bucket objects kept in the KII_STORE file, read and
// written under a lock on each call, so games given one file share them; a store that can't be reached makes the call throw.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;

namespace KiiCorp.Cloud.Storage
{
    public static class Kii
    {
        public static KiiBucket Bucket(string name)
        {
            return new KiiBucket { name = name };
        }

        /// <summary>Runs work on the store while holding the file, and writes the store back when asked to.</summary>
        internal static T Use<T>(bool write, Func<JsonObject, T> work)
        {
            string path = Environment.GetEnvironmentVariable("KII_STORE") ?? "kii-store.json";
            for (int tries = 0; ; tries++)
            {
                FileStream file;
                try
                {
                    file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException e) when (!(e is DirectoryNotFoundException) && tries < 500)
                {
                    // Another game holds the store.
                    Thread.Sleep(10);
                    continue;
                }
                using (file)
                {
                    string text = new StreamReader(file).ReadToEnd();
                    JsonObject store = text == "" ? new JsonObject { ["users"] = new JsonObject() } : JsonNode.Parse(text).AsObject();
                    T result = work(store);
                    if (write)
                    {
                        file.SetLength(0);
                        StreamWriter writer = new StreamWriter(file);
                        writer.Write(store.ToJsonString());
                        writer.Flush();
                    }
                    return result;
                }
            }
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
            return Regex.IsMatch(name, @"\A[a-zA-Z0-9\-_.]{3,64}\z");
        }

        public static bool IsValidPassword(string password)
        {
            return Regex.IsMatch(password, @"\A[\x20-\x7E]{4,50}\z");
        }

        public static Builder BuilderWithName(string name)
        {
            return new Builder { name = name };
        }

        public void Register(string password)
        {
            ID = Kii.Use(true, store =>
            {
                if (store["users"][name] != null)
                {
                    throw new InvalidOperationException("user name already taken: " + name);
                }
                string id = Guid.NewGuid().ToString("N");
                store["users"][name] = new JsonObject { ["id"] = id, ["password"] = password };
                return id;
            });
        }

        public static KiiUser LogIn(string name, string password)
        {
            JsonNode user = Kii.Use(false, store => store["users"][name]?.DeepClone());
            if (user == null || (string)user["password"] != password)
            {
                throw new UnauthorizedAccessException("unknown user name or wrong password: " + name);
            }
            CurrentUser = new KiiUser { name = name, ID = (string)user["id"] };
            return CurrentUser;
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
            IEnumerable<KiiObject> found = Kii.Use(false, store => KiiObject.Records(store, name).Select(r => new KiiObject
            {
                bucket = name, id = (string)r["id"], owner = (string)r["owner"],
                fields = r["fields"].AsObject().ToDictionary(f => f.Key, f => f.Value.GetValueKind() == System.Text.Json.JsonValueKind.Number ? (object)(int)f.Value : (string)f.Value)
            }).Where(o => query.clause == null || query.clause.Matches(o)).ToList());
            if (query.sortKey != null)
            {
                found = found.OrderByDescending(o => o.GetInt(query.sortKey));
            }
            KiiQueryResult<KiiObject> result = new KiiQueryResult<KiiObject>();
            result.AddRange(query.Limit > 0 ? found.Take(query.Limit) : found);
            return result;
        }

        /// <summary>
        /// The callback gets either a result or an exception, as in the SDK's callback form. In
        /// this stub, though, it runs before Query returns rather than once a cloud reply arrives.
        /// </summary>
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
            set { fields[key] = value; }
        }

        public string GetString(string key)
        {
            return fields[key].ToString();
        }

        public int GetInt(string key)
        {
            return (int)fields[key];
        }

        /// <summary>A new object is added, owned by the logged-in user; a saved one is updated.</summary>
        public void Save()
        {
            owner = owner ?? KiiUser.CurrentUser.ID;
            id = id ?? Guid.NewGuid().ToString("N");
            Kii.Use(true, store =>
            {
                JsonArray records = Records(store, bucket);
                JsonNode record = records.FirstOrDefault(r => (string)r["id"] == id);
                if (record == null)
                {
                    records.Add(record = new JsonObject { ["id"] = id, ["owner"] = owner });
                }
                record["fields"] = new JsonObject(fields.Select(f => KeyValuePair.Create(f.Key, f.Value is int n ? (JsonNode)n : (string)f.Value)));
                return record;
            });
        }

        internal static JsonArray Records(JsonObject store, string bucket)
        {
            return (store[bucket] ??= new JsonArray()).AsArray();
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

        public static KiiClause Equals(string key, object value)
        {
            return new KiiClause { key = key, value = value };
        }

        internal bool Matches(KiiObject obj)
        {
            return object.Equals(key == "_owner" ? obj.owner : obj.fields.GetValueOrDefault(key), value);
        }
    }

    public class KiiQueryResult<T> : List<T>
    {
    }
}
