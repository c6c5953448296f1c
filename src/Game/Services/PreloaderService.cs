/*
 * Keeps one persistent loading screen across scene changes and runs scene transitions through it.
 * The first instance registers itself and survives loads, while later copies destroy themselves.
 * LoadScene picks a random hint and starts a coroutine that hides the old scene, tears down the
 * uFrame kernel and loads the new scene while filling a progress bar. The coroutine then waits for
 * the new kernel when the scene has a uFrame Scene, reveals the result, and keeps sceneLoaded
 * false until the end. Update keeps the window's fullscreen state in line with the saved options.
 */
using System.Collections;
using System.Collections.Generic;
using Game.Classes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using uFrame.Kernel;

namespace Game.Services
{

    public class PreloaderService : MonoBehaviour
    {
        public static PreloaderService instance
        {
            get { return _instance; }
        }

        private static PreloaderService _instance;
        private Transform preloaderTransform;
        private Image preloaderProgress;
        private Image fader;
        private CanvasGroup group;
        public bool sceneLoaded = false;

        Timer timer = new Timer(0.5f);


        // Awake is called when the preloader component is loaded for the first time
        public void Awake()
        {
            // Runs before the duplicate check, so a duplicate instance also triggers it before
            // destroying itself.
            TranslationsDataBase.InitTranslations();

            if (_instance != null)
            {
                Destroy(gameObject);
                return;
            }

            _instance = this;

            preloaderTransform = GameObject.Find("preloader-panel").transform;
            preloaderProgress = preloaderTransform.FindChild("preloader-progress-front").GetComponent<Image>();
            preloaderTransform.gameObject.SetActive(true);
            fader = GameObject.Find("preloader-fade").GetComponent<Image>();
            // The fader starts fully transparent, so it shows nothing until a fade runs.
            fader.color = new Color(0, 0, 0, 0);
            group = preloaderTransform.gameObject.GetComponent<CanvasGroup>();

            DontDestroyOnLoad(gameObject);
        }

        public void Start()
        {
            if (!OptionsManager.isLoaded)
            {
                OptionsManager.LoadOptions();
            }

            // SceneToLoad is set to "mainmenu" and never reassigned in this class, so startup
            // loads the main menu without fades.
            if (!string.IsNullOrEmpty(SceneToLoad))
            {
                LoadScene("mainmenu", false);
                sceneLoaded = false;
            }
            else
            {
                preloaderTransform.gameObject.SetActive(false);
                sceneLoaded = true;
            }
        }

        public void Update()
        {
            // Applies the saved fullscreen option only when the timer reports a tick rather than
            // on every frame, and only if it differs from the current state.
            if (OptionsManager.isLoaded && timer.Tick())
            {
                if (Screen.fullScreen != OptionsManager.Fullscreen)
                {
                    Screen.fullScreen = OptionsManager.Fullscreen;
                }
            }
        }

        static string SceneToLoad = "mainmenu";


        public void LoadScene(string scene, bool fadeTransition = true)
        {
            SetupRandomHint();
            StartCoroutine(LoadSceneCoroutine(scene, fadeTransition));
        }

        public void SetupRandomHint()
        {
            var kRange = ConfigDatabase.instance.GetSection("globalsettings", "global").GetInt("misc.hints_number", 20);
            // Unity's integer Random.Range excludes the upper bound, so the default of 20 picks
            // hint keys 0 through 19.
            transform.FindChild("preloader-panel/preloader-hint").GetComponent<Text>().text = TR.@_("ui.preloader.hint." + UnityEngine.Random.Range(0, kRange));
        }

        /// <summary>
        /// Raises the fader's alpha from 0 to 1 over about one second of unscaled time, so it still
        /// runs when the time scale is 0; the alpha is clamped to exactly 1 on the last frame.
        /// </summary>
        private IEnumerator FadeIn()
        {
            var value = 0f;
            while (value < 1f)
            {
                value += Time.unscaledDeltaTime;
                if (value > 1f)
                {
                    value = 1f;
                }
                fader.color = new Color(0, 0, 0, value);
                yield return null;
            }
        }

        /// <summary>
        /// The reverse of FadeIn: alpha falls from 1 to 0 over about one second of unscaled time
        /// and ends at exactly 0.
        /// </summary>
        private IEnumerator FadeOut()
        {
            var value = 1f;
            while (value > 0f)
            {
                value -= Time.unscaledDeltaTime;
                if (value < 0f)
                {
                    value = 0f;
                }
                fader.color = new Color(0, 0, 0, value);
                yield return null;
            }
        }

        /// <summary>
        /// Order matters: the preloader group is hidden while the fader darkens the old scene, made
        /// visible behind the black fader, then uncovered. The same pattern runs in reverse to hide
        /// it over the new scene. Without fades, each group.alpha change happens in the same frame
        /// as the step that follows it.
        /// </summary>
        private IEnumerator LoadSceneCoroutine(string scene, bool fadeTransition)
        {
            preloaderTransform.gameObject.SetActive(true);
            sceneLoaded = false;
            preloaderProgress.fillAmount = 0;

            // Show preloader screen
            group.alpha = 0f;


            // Fade in previous scene
            if (fadeTransition)
            {
                yield return StartCoroutine(FadeIn());
            }
            group.alpha = 1f;

            // Подготовка уфрейма к установки новой сцены
            if (uFrameKernel.Instance != null)
            {
                uFrameKernel.DestroyKernel();
            }

            // Fade out current preloader
            if (fadeTransition)
            {
                yield return StartCoroutine(FadeOut());
            }

            // Load gameplay scene (and wait until it's finished)
            var op = SceneManager.LoadSceneAsync(scene);

            // Copies op.progress each frame while loading; the loop ends before a final copy, so
            // the bar is topped up below.
            while (op != null && !op.isDone)
            {
                preloaderProgress.fillAmount = op.progress;

                yield return null;
            }

            var sceneInstance = GameObject.FindObjectOfType<uFrame.Kernel.Scene>();
            if (sceneInstance != null)
            {
                while (!uFrameKernel.IsKernelLoaded)  
                {
                    // Сцена загружена, но ядро уфрейма еще не проинициализировано - ждем,
                    // пока все скрыто прелоадером
                    yield return null;
                }
            }

            // Animate progress bar
            while (preloaderProgress.fillAmount < 1f)
            {
                // Moves 0.01 per frame, so filling from empty takes up to 100 frames.
                preloaderProgress.fillAmount = preloaderProgress.fillAmount + 0.01f;
                yield return null;
            }


            // Fade in current preloader
            if (fadeTransition)
            {
                yield return StartCoroutine(FadeIn());
            }

            group.alpha = 0f;


            // Fade out and reveal scene to user
            if (fadeTransition)
            {
                yield return StartCoroutine(FadeOut());
            }

            // close preloader
            preloaderTransform.gameObject.SetActive(false);
            // Set only after the preloader is hidden, so anything polling it sees the new scene
            // already visible.
            sceneLoaded = true;
        }
    }
}
