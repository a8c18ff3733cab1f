/*
 * Subclasses reach the loop through three hooks. RunLoader puts a new T on its own persistent
 * object and runs LoadPackage as a coroutine on it. DoAfterLoadingItem receives each finished WWW
 * and may set _isRetryLoad to ask for another pass or _isBreakPackRequest to stop.
 * DoBeforeRetryLoadingPackage runs between passes, and DoAfterLoadingPackage runs once at the end,
 * just before the object is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Downloads a package of items (key to uri) one after another with WWW, loads it again while an item asks
/// for a retry and retries are left, then reports through DoAfterLoadingPackage and destroys itself.
/// </summary>
public class DLCLoader : MonoBehaviour
{
    public enum LoadingState
    {
        None,
        Ready,
        Run,
        Stop,
        Finalize
    }

    public enum ActionState
    {
        Complete,
        Abort,
        /// <summary>
        /// These aliases share values with Complete and Abort, so comparisons cannot tell them
        /// apart.
        /// </summary>
        AfterDone = Complete,
        AfterBreak = Abort
    }

    protected bool _isRetryLoad = false;
    protected bool _isBreakPackRequest = false;

    public static void RunLoader<T>(Dictionary<string, string> keyToUri, float delayBetweenItems, int retries, float retryDelay, float waitBeforeComplete, float startDelay) where T : DLCLoader
    {
        T loader = new GameObject(typeof(T).Name).AddComponent<T>();
        DontDestroyOnLoad(loader.gameObject);
        loader.StartCoroutine(loader.LoadPackage(keyToUri, delayBetweenItems, retries, retryDelay, waitBeforeComplete, startDelay));
    }

    IEnumerator LoadPackage(Dictionary<string, string> keyToUri, float delayBetweenItems, int retries, float retryDelay, float waitBeforeComplete, float startDelay)
    {
        yield return new WaitForSeconds(startDelay);
        while (true)
        {
            foreach (KeyValuePair<string, string> item in keyToUri)
            {
                WWW www = new WWW(item.Value);
                // The coroutine waits until the request finishes, and the hook receives it whether
                // or not it failed.
                yield return www;
                DoAfterLoadingItem(item.Key, www);
                // A break request skips the delay and the remaining items, then ends the outer
                // loop below without a retry.
                if (_isBreakPackRequest) break;
                yield return new WaitForSeconds(delayBetweenItems);
            }

            // retries-- is evaluated only when a retry is asked for and no break is set, so there
            // are at most retries + 1 passes; with retries 2, the checks see 2, then 1, then 0,
            // and stop on the third.
            if (!_isRetryLoad || _isBreakPackRequest || retries-- <= 0) break;
            yield return new WaitForSeconds(retryDelay);
            DoBeforeRetryLoadingPackage();
        }

        yield return new WaitForSeconds(waitBeforeComplete);
        DoAfterLoadingPackage();
        Destroy(gameObject);
    }

    protected virtual void DoAfterLoadingItem(string key, WWW www)
    {
    }

    protected virtual void DoBeforeRetryLoadingPackage()
    {
        // The base clears the flag, so the next pass repeats only if an item asks again; an
        // override that skips base keeps it set.
        _isRetryLoad = false;
    }

    protected virtual void DoAfterLoadingPackage()
    {
    }
}
