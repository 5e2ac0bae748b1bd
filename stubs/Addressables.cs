// Stand-in for Unity's Addressables package: each key gives one blank asset named by that key, the
// same instance on every load, ready at once. Not the real library.
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
	public static class Addressables
	{
		private static readonly Dictionary<System.Object, Object> assets = new Dictionary<System.Object, Object>();

		public static AsyncOperationHandle<T> LoadAssetAsync<T>(System.Object key) where T : Object, new()
		{
			if (!assets.TryGetValue(key, out Object asset))
			{
				assets[key] = asset = new T { name = key.ToString() };
			}

			return new AsyncOperationHandle<T>((T)asset);
		}
	}
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
	public struct AsyncOperationHandle<T>
	{
		private readonly T result;

		public AsyncOperationHandle(T result)
		{
			this.result = result;
		}

		public T WaitForCompletion() => result;
	}
}
