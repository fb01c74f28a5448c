// Stand-in for Unity's asset and loading types (WWW, AssetBundle, AssetBundleManifest, Resources,
// TextAsset, Sprite, AudioSource, UI.Image): not Unity, only what the game's scripts call.
// WWW reads a local file at once (a plain path or file://); a missing file gives an error.
// No sound device and no renderer: AudioSource keeps state only, Image.SetNativeSize does nothing.
//
// A bundle here is a text file that a person writes by hand, one asset a line, "#" for a comment:
//   audio NAME             a GameObject NAME carrying an AudioSource (a sound)
//   object NAME            a plain object NAME (a sprite, say)
//   manifest NAME          an AssetBundleManifest NAME (in the manifest bundle: AssetBundleManifest)
//   bundle NAME DEP ...    after the manifest line: bundle NAME depends directly on each DEP
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine {
    public class WWW : IDisposable {
        private byte[] data;
        private AssetBundle bundle;

        public WWW(string url) {
            try {
                data = File.ReadAllBytes(url.StartsWith("file://") ? url.Substring(7) : url);
            } catch (IOException e) {
                error = e.Message;
            }
        }

        public string error { get; private set; }

        public bool isDone {
            get { return true; }
        }

        public byte[] bytes {
            get { return data ?? new byte[0]; }
        }

        public string text {
            get { return Encoding.UTF8.GetString(bytes); }
        }

        public AssetBundle assetBundle {
            get {
                if (bundle == null && data != null) {
                    bundle = AssetBundle.Read(text);
                }
                return bundle;
            }
        }

        public void Dispose() {
            data = null;
            bundle = null;
        }
    }

    public class AssetBundle : Object {
        private List<Object> assets = new List<Object>();

        internal static AssetBundle Read(string text) {
            AssetBundle bundle = new AssetBundle();
            AssetBundleManifest manifest = null;
            foreach (string line in text.Split('\n')) {
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length < 2 || words[0].StartsWith("#")) {
                    continue;
                }
                if (words[0] == "audio") {
                    GameObject sound = new GameObject(words[1]);
                    sound.AddComponent<AudioSource>();
                    bundle.assets.Add(sound);
                } else if (words[0] == "object") {
                    bundle.assets.Add(new Object { name = words[1] });
                } else if (words[0] == "manifest") {
                    manifest = new AssetBundleManifest { name = words[1] };
                    bundle.assets.Add(manifest);
                } else if (words[0] == "bundle") {
                    manifest.dependencies[words[1]] = words[2..];
                }
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object {
            return LoadAsset(name) as T;
        }

        public Object LoadAsset(string name) {
            return assets.Find(asset => asset.name == name);
        }

        public Object[] LoadAllAssets() {
            return assets.ToArray();
        }

        public string[] GetAllAssetNames() {
            return assets.ConvertAll(asset => asset.name).ToArray();
        }

        public void Unload(bool unloadAllLoadedObjects) {
            if (unloadAllLoadedObjects) {
                assets.ForEach(Destroy);
            }
            assets.Clear();
        }
    }

    public class AssetBundleManifest : Object {
        internal Dictionary<string, string[]> dependencies = new Dictionary<string, string[]>();

        // Direct and indirect dependencies, each once; none for a name it doesn't know.
        public string[] GetAllDependencies(string assetBundleName) {
            List<string> all = new List<string>();
            Collect(assetBundleName, all);
            return all.ToArray();
        }

        private void Collect(string name, List<string> all) {
            string[] direct;
            if (!dependencies.TryGetValue(name, out direct)) {
                return;
            }
            foreach (string dependency in direct) {
                if (!all.Contains(dependency)) {
                    all.Add(dependency);
                    Collect(dependency, all);
                }
            }
        }
    }

    public class TextAsset : Object {
        public string text { get; internal set; }
    }

    public class Sprite : Object {
    }

    public static class Resources {
        // path is relative to the data folder's Resources/, without the file's extension.
        // A TextAsset holds the file's text; another type is a blank placeholder of that type.
        public static T Load<T>(string path) where T : Object {
            string full = Path.Combine(Application.dataPath, "Resources", path);
            string folder = Path.GetDirectoryName(full);
            if (!Directory.Exists(folder)) {
                return null;
            }
            foreach (string file in Directory.GetFiles(folder)) {
                if (Path.GetFileNameWithoutExtension(file) == Path.GetFileName(full)) {
                    Object asset = typeof(T) == typeof(TextAsset) ? new TextAsset { text = File.ReadAllText(file) } : (Object)Activator.CreateInstance(typeof(T));
                    asset.name = Path.GetFileName(full);
                    return asset as T;
                }
            }
            return null;
        }
    }

    public class AudioSource : Component {
        public float volume = 1;

        public bool isPlaying { get; private set; }

        public void Play() {
            isPlaying = true;
        }

        public void Stop() {
            isPlaying = false;
        }
    }
}

namespace UnityEngine.UI {
    public class Image : MonoBehaviour {
        public virtual void SetNativeSize() {
        }
    }
}
