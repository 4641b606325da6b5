using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EVDENIX.Unity {

    public class AdditiveLevelLoader : MonoBehaviour {

        public bool m_DestroyPreviousLevel;

        /// <summary>
        /// Additive level loading
        /// </summary>
        public AsyncOperation m_AsyncLoadOperation;

        public void LoadLevelAdditive(string p_sceneName)
        {
            if(m_DestroyPreviousLevel)
            {
                // With activation held back, the objects already in the scene can be recorded
                // before the new level appears.
                StartCoroutine(LoadNewLevelThenDestroyPrevious(p_sceneName));
            }
            else
            {
                StartCoroutine(LoadNewLevel(p_sceneName));
            }
        }

        /// <summary>
        /// Load new level without destroying previous level. BEWARNING requier too much memory
        /// </summary>
        /// <returns>coroutine</returns>
        public IEnumerator LoadNewLevel(string p_sceneName)
        {
            // The Application loads the Scene in the background as the current Scene runs.
            m_AsyncLoadOperation = Application.LoadLevelAdditiveAsync(p_sceneName);

            // Wait until the asynchronous scene fully loads
            m_AsyncLoadOperation.allowSceneActivation = true;
            while (!m_AsyncLoadOperation.isDone)
            {
                yield return new WaitForEndOfFrame();
            }

            // The loader removes its own object once the level is fully loaded.
            Destroy(gameObject);
        }


        /// <summary>
        /// Loads new level, then destroys the previous. Works better than LoadNewLevel.
        /// </summary>
        /// <returns>coroutine</returns>
        public IEnumerator LoadNewLevelThenDestroyPrevious(string p_sceneName)
        {

            m_AsyncLoadOperation = Application.LoadLevelAdditiveAsync(p_sceneName);

            // Hold the Scene activation while loading
            m_AsyncLoadOperation.allowSceneActivation = false;

            // Check if the load has finished
            while (m_AsyncLoadOperation.progress < 0.9f)
            {
                yield return null;
            }

            // Snapshot of every object taken before the new level's objects are expected to exist.
            GameObject[] prior = FindObjectsOfType<GameObject>();

            // Activate the Scene
            m_AsyncLoadOperation.allowSceneActivation = true;

            yield return new WaitForEndOfFrame();

            yield return null;

            // Wait until the asynchronous scene fully loads
            while (!m_AsyncLoadOperation.isDone)
            {
                yield return new WaitForEndOfFrame();
                yield return null;
            }

            //find any GameObject that doesn't appear in our 'prior' array, and hence, was added
            IEnumerable<GameObject> objects = FindObjectsOfType<GameObject>().Except(prior).Select(o => o.transform.root.gameObject).Distinct();

            //name each of those after the loaded scene
            foreach (var go in objects)
            {
                go.name = p_sceneName;
            }

            // The snapshot also holds this loader's own object, so it is destroyed with the
            // previous level.
            foreach (var go in prior)
            {
                Destroy(go);
            }
        }

    }
}
