// Stand-in for Unity Addressables: LoadAssetAsync over a key -> asset registry the game stand-in fills.
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    public struct AsyncOperationHandle<TObject>
    {
        internal AsyncOperationHandle(TObject result, AsyncOperationStatus status) { Result = result; Status = status; }
        public TObject Result { get; }
        public AsyncOperationStatus Status { get; }
        public bool IsDone => Status != AsyncOperationStatus.None;
        public TObject WaitForCompletion() => Result;
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        static readonly Dictionary<string, object> registry = new Dictionary<string, object>();

        public static void Register(string key, object asset) { lock (registry) registry[key] = asset; }

        // An unknown key or an asset of another type fails with a null result.
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            object asset = null;
            if (key != null) lock (registry) registry.TryGetValue(key.ToString(), out asset);
            return asset is TObject t
                ? new AsyncOperationHandle<TObject>(t, AsyncOperationStatus.Succeeded)
                : new AsyncOperationHandle<TObject>(default, AsyncOperationStatus.Failed);
        }
    }
}
