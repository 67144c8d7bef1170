// Stand-in for Unity Addressables: LoadAssetAsync over a key -> asset registry the game stand-in fills.
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        internal AsyncOperationHandle(TObject result) { Result = result; }
        public TObject Result { get; }
        public TObject WaitForCompletion() => Result;
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        static readonly Dictionary<string, object> registry = new Dictionary<string, object>();

        public static void Register(string key, object asset) => registry[key] = asset;

        // An unknown key or an asset of another type gives a null result.
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key) =>
            new AsyncOperationHandle<TObject>(registry.TryGetValue(key.ToString(), out var asset) && asset is TObject t ? t : default);
    }
}
