// Replaces MonoMod's hook manager (MonoMod.RuntimeDetour.HookGen.HookEndpointManager), which is not
// served here, and hands the detours on to Lib.Harmony. Only the shape that the plug-in hooks:
// instance methods with no parameters that return nothing, hooked with Action<Action<T>, T>.
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace MonoMod.RuntimeDetour.HookGen
{
	public static class HookEndpointManager
	{
		private static readonly Harmony harmony = new Harmony("MonoMod.RuntimeDetour.HookGen");
		private static readonly Dictionary<MethodBase, List<Delegate>> hooks = new Dictionary<MethodBase, List<Delegate>>();

		// Set just before a hook chain calls the method's own body, so that the prefix lets it run.
		[ThreadStatic]
		private static Boolean runningOriginal;

		public static void Add(MethodBase method, Delegate hookDelegate)
		{
			if (!hooks.TryGetValue(method, out List<Delegate> methodHooks))
			{
				hooks[method] = methodHooks = new List<Delegate>();
				harmony.Patch(method, prefix: new HarmonyMethod(typeof(HookEndpointManager).GetMethod(nameof(Prefix), BindingFlags.NonPublic | BindingFlags.Static)));
			}

			methodHooks.Add(hookDelegate);
		}

		public static void Remove(MethodBase method, Delegate hookDelegate)
		{
			if (hooks.TryGetValue(method, out List<Delegate> methodHooks))
			{
				methodHooks.Remove(hookDelegate);
			}
		}

		private static Boolean Prefix(Object __instance, MethodBase __originalMethod)
		{
			if (runningOriginal)
			{
				runningOriginal = false;

				return true;
			}

			Delegate[] chain = hooks[__originalMethod].ToArray();

			if (chain.Length == 0)
			{
				return true;
			}

			typeof(HookEndpointManager).GetMethod(nameof(Run), BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(__originalMethod.DeclaringType)
				.Invoke(null, BindingFlags.DoNotWrapExceptions, null, new Object[] { __originalMethod, chain, chain.Length - 1, __instance }, null);

			return false;
		}

		// Runs the hook at index, the newest first; its orig runs the hook added before it, or at
		// the end of the chain the method's own body.
		private static void Run<T>(MethodBase method, Delegate[] chain, Int32 index, T self)
		{
			if (index < 0)
			{
				runningOriginal = true;
				method.Invoke(self, BindingFlags.DoNotWrapExceptions, null, null, null);
			}
			else
			{
				((Action<Action<T>, T>)chain[index])(orig => Run(method, chain, index - 1, orig), self);
			}
		}
	}
}
