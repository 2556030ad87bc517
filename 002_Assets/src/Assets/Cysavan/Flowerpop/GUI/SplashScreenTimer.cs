/*
 * Keeps a splash screen up for DisplayTime seconds, then either lets the "loadScreen" scene
 * activate or, when HideGameObject is set, just deactivates this object. Start begins the async
 * load at once with activation held back, and Update accumulates frame time and acts a single time
 * when the delay has passed, guarded by isLoading.
 */
using UnityEngine;

namespace Assets.Cysavan.Flowerpop.GUI
{
    public class SplashScreenTimer : SweetMonoBehaviour
    {
        private static bool hasInitialized = false;


        public bool HideGameObject;
        public float DisplayTime;

        private float time;
        private bool isLoading = false;

        AsyncOperation load;

        private bool hasPro = true;

        public void Start()
        {
            time = 0f;

            if(!HideGameObject)
            {
                load = Application.LoadLevelAsync("loadScreen");
                if(hasPro)
                {
                    // Holding activation lets the scene load in the background during the splash
                    // without switching to it early.
                    load.allowSceneActivation = false;
                }
            }
        }

        public void Update()
        {
            if (time < DisplayTime)
            {
                time += Time.deltaTime;
            }
            else if (!isLoading)
            {
                if(!HideGameObject)
                {
                    if(hasPro)
                    {
                        load.allowSceneActivation = true;
                    }
                }
                else
                {
                    gameObject.SetActive(false);
                }

                isLoading = true;
            }
        }

    }
}
