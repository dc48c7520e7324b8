/*
 * Static helpers to run an action after a delay, load or unload a scene additively by name, and
 * pick the first supported option from a preference list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace FIX
{

    public static class Utils {

        /// <summary>
        /// A coroutine body: pass it to StartCoroutine, and the action runs once the delay
        /// instruction completes.
        /// </summary>
        public static IEnumerator MakeDelayedRun(Action a, YieldInstruction delay) {
            yield return delay;
            a();
        }


        /// <summary>
        /// Returns null when a scene with that name is already loaded, so callers must check for
        /// null before waiting on the operation.
        /// </summary>
        public static AsyncOperation AddOneScene(string name) {
            var scene = SceneManager.GetSceneByName(name);
            return scene.IsValid() ?
                null : SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);
        }
        /// <summary>
        /// Returns null when no scene with that name is loaded.
        /// </summary>
        public static AsyncOperation UnloadScene(string name) {
            var scene = SceneManager.GetSceneByName(name);
            return scene.IsValid() ?
                SceneManager.UnloadSceneAsync(name) : null;
        }


        /// <summary>
        /// Example: a support test of x &gt; 2 over [1, 3, 5] returns 3 with defaulted false. An
        /// empty or fully unsupported list returns default_value with defaulted true.
        /// </summary>
        public static T SelectSupported<T>(Func<T, bool> support_func, IEnumerable<T> affinity_list, T default_value, out bool defaulted) {
            foreach (T element in affinity_list) {
                if (support_func(element)) { defaulted = false; return element; }
            }
            defaulted = true;
            return default_value;
        }
        public static T SelectSupported<T>(Func<T, bool> support_func, IEnumerable<T> affinity_list, T default_value) {
            bool defaulted; return SelectSupported(support_func, affinity_list, default_value, out defaulted);
        }

    }//class Utils
}
