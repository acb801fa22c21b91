// Stand-in for the Unity engine's platform services (not the engine): prefs in memory, JSON through
// System.Text.Json, WWW through HttpClient, and an Android activity that stands for the store's billing
// and answers unpaid.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        /// <summary>
        /// Prefs live only in this dictionary for the life of the process, whereas Unity keeps them
        /// on disk between runs.
        /// </summary>
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static int GetInt(string key, int defaultValue = 0) { return values.ContainsKey(key) ? (int) values[key] : defaultValue; }
        public static void SetInt(string key, int value) { values[key] = value; }
        public static string GetString(string key, string defaultValue = "") { return values.ContainsKey(key) ? (string) values[key] : defaultValue; }
        public static void SetString(string key, string value) { values[key] = value; }
        public static void DeleteAll() { values.Clear(); }
    }

    public static class Application
    {
        /// <summary>Beside the built program unless the host points it elsewhere.</summary>
        public static string persistentDataPath = Path.Combine(AppContext.BaseDirectory, "PersistentData");

        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

        /// <summary>
        /// Only logs the address, where Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static string ToJson(object obj) { return JsonSerializer.Serialize(obj, obj.GetType(), options); }
        public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, options); }
    }

    public class Texture2D : Object
    {
        public int width;
        public int height;

        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>Reads the size from a PNG's header; the pixels are not kept.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24) return false;
            width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect }; }
    }

    public class WWW
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private readonly Task<HttpResponseMessage> request;
        private byte[] body;

        public WWW(string url)
        {
            request = client.GetAsync(url);
        }

        /// <summary>Frames run faster than the clock, so the reply is waited for here, bounded by the client's timeout.</summary>
        public bool isDone { get { return Task.WaitAny(request) == 0; } }

        public string error
        {
            get
            {
                if (request.IsFaulted || request.IsCanceled) return request.Exception == null ? "canceled" : request.Exception.GetBaseException().Message;
                return request.Result.IsSuccessStatusCode ? null : ((int) request.Result.StatusCode).ToString();
            }
        }

        public byte[] bytes
        {
            get { return body ?? (body = request.Result.Content.ReadAsByteArrayAsync().Result); }
        }

        public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
    }

    public class AndroidJavaObject
    {
        private readonly string className;

        public AndroidJavaObject(string className) { this.className = className; }

        /// <summary>
        /// Only logs the call as class.method(args), where Unity forwards it to the Java object.
        /// </summary>
        public void Call(string methodName, params object[] args)
        {
            Debug.Log(className + "." + methodName + "(" + string.Join(", ", args) + ")");
        }

        /// <summary>The billing side answers unpaid: a purchase is never started.</summary>
        public T Call<T>(string methodName, params object[] args)
        {
            Call(methodName, args);
            return default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }

        public T GetStatic<T>(string fieldName) where T : AndroidJavaObject
        {
            return (T) new AndroidJavaObject(fieldName);
        }
    }
}
