// Stand-in for UnityEngine.AssetBundleModule. It reads the placeholder bundle, a text file:
// one asset a line at depth 0 ("GameObject NAME COMPONENT...", "Material NAME", "Sprite NAME"),
// and under a GameObject one child a line, indented one space per level:
// "NAME [x y z] [inactive] [COMPONENT...]", with _ for a space in a name. A Material gets a blank
// _MainTex.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> assets;

        private AssetBundle(Dictionary<string, Object> assets) { this.assets = assets; }

        public static AssetBundle LoadFromStream(Stream stream)
        {
            using (var reader = new StreamReader(stream)) return new AssetBundle(Parse(reader.ReadToEnd()));
        }

        public T LoadAsset<T>(string name) where T : Object => assets.TryGetValue(name, out var asset) ? asset as T : null;

        /// <summary>Builds the assets a text in the format above describes; its GameObjects are prefabs.</summary>
        internal static Dictionary<string, Object> Parse(string text)
        {
            var result = new Dictionary<string, Object>();
            var stack = new List<GameObject>();
            foreach (var raw in text.Split('\n'))
            {
                var line = raw.TrimEnd('\r');
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
                int depth = line.Length - line.TrimStart(' ').Length;
                var words = line.Trim().Split(' ');
                if (depth == 0 && words[0] == "Material")
                {
                    var material = new Material(words[1]);
                    material.SetTexture("_MainTex", new Texture2D { name = words[1] });
                    result[words[1]] = material;
                    continue;
                }
                if (depth == 0 && words[0] == "Sprite")
                {
                    result[words[1]] = new Sprite { name = words[1], texture = new Texture2D { name = words[1] } };
                    continue;
                }
                if (depth == 0) words = words.Skip(1).ToArray();
                var go = new GameObject(words[0].Replace('_', ' '));
                stack.RemoveRange(depth, stack.Count - depth);
                if (depth == 0) { go.isPrefab = true; result[go.name] = go; }
                else go.transform.SetParent(stack[depth - 1].transform, false);
                stack.Add(go);
                var rest = words.Skip(1).ToList();
                if (rest.Count >= 3 && float.TryParse(rest[0], NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                {
                    var v = rest.Take(3).Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray();
                    go.transform.localPosition = new Vector3(v[0], v[1], v[2]);
                    rest.RemoveRange(0, 3);
                }
                foreach (var word in rest)
                {
                    if (word == "inactive") go.SetActive(false);
                    else go.AddComponent(typeof(Object).Assembly.GetTypes().First(t => t.Name == word && typeof(Component).IsAssignableFrom(t)));
                }
            }
            return result;
        }
    }
}
