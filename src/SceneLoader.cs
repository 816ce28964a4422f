/*
 * Persistent singleton that switches scenes through a Loading scene. GotoScene loads Loading,
 * stores the callback and starts _LoadScene. When assets are not local, _LoadScene first loads the
 * scene's bundle through AssetMgr for the first half of the progress bar. It then loads the level
 * additively with activation held back and advances the reported progress one percent per frame.
 * After activation it sets checkLoading so Update runs the callback once Unity stops loading, then
 * cleans the bundle, static-batches the Scene object and runs AssetMgr's GC.
 */
using UnityEngine;
using System.Collections;
using Core;

public class SceneLoader : MonoBehaviour
{
    private static SceneLoader _instance;

    public static SceneLoader instance
    {
        get { return _instance; }
    }

    private AsyncOperation asyncObject;
    private float process;

    private GameObject _goLight;
    private System.Action loadingAction = null;
    private bool checkLoading = false;

    protected void Awake()
    {
        if (_instance != null)
        {
            // Only the duplicate component is destroyed, not its GameObject.
            Destroy(this);
            return;
        }

        _instance = this;
        DontDestroyOnLoad(this);
    }

    private void Update()
    {
        // The callback runs once, on the first frame after activation in which Unity reports no
        // level loading.
        if (checkLoading && !Application.isLoadingLevel)
        {
            if (loadingAction != null)
            {
                loadingAction();
                loadingAction = null;
            }

            checkLoading = false;
        }
    }

    /// <summary>
    /// 跳轉到場景
    /// </summary>
    /// <param name="levelName">場景名稱</param>
    public void GotoScene(string levelName, System.Action callBack, System.Action<float> onProgress)
    {
        //移除旧场景
        Application.LoadLevel("Loading");
        loadingAction = callBack;
        StartCoroutine(_LoadScene(levelName, onProgress));
    }

    IEnumerator _LoadScene( string levelName, System.Action<float> onProgress)
    {
        yield return null;

        // Share of the bar given to the bundle phase; it stays 1 when that phase is skipped, so
        // the scene load then fills the whole bar.
        float progressSplit = 1.0f;

        #region 加載資源包
        if ( !GameConfig.instance.useLocalAssets)
        {
            AssetMgr.instance.DestroyLastScene();
            yield return null;
            float progress = 0;
            progressSplit = 0.5f;

            bool completed = false;
            
            AssetMgr.instance.LoadUpdateScene( levelName, ( value ) =>
             {
                 progress = value;
             }, (obj) =>
              {
                  completed = true;
              } );

            

           while ( !completed)
            {
                if(onProgress != null)
                {
                    onProgress(progress*progressSplit);
                }
                yield return new WaitForEndOfFrame();
            }

            yield return new WaitForEndOfFrame();
        }
        #endregion

        #region 加載場景
        asyncObject = Application.LoadLevelAdditiveAsync( levelName );

        int displayProgress = 0;
        int toProgress = 0;
        // With activation held back the progress stops at 0.9, which is why the loop waits for 0.9
        // rather than 1.
        asyncObject.allowSceneActivation = false;
        while ( asyncObject.progress < 0.9f)
        {
            toProgress = (int)( asyncObject.progress * 100 );
            while ( displayProgress < toProgress )
            {
                displayProgress++;
                float p = displayProgress / 100.0f;
                if ( progressSplit != 1 )
                {
                    // Maps the scene percentage into the upper half, e.g. 40 percent gives 0.4 *
                    // 0.5 + 0.5 = 0.7.
                    p = p * ( 1 - progressSplit ) + progressSplit;
                }
                if(onProgress != null)
                {
                    onProgress(p);
                }
                yield return new WaitForEndOfFrame();
            }

            yield return new WaitForEndOfFrame();
        }

        // Once 0.9 is reached, the display is run on to 100 before activation.
        toProgress = 100;

        while ( displayProgress < toProgress)
        {
            displayProgress++;
            float p = displayProgress/ 100.0f;
            if ( progressSplit != 1 )
            {
                p = p * ( 1 - progressSplit ) + progressSplit;
            }
            if (onProgress != null)
            {
                onProgress(p);
            }
            yield return null;
        }

        
        asyncObject.allowSceneActivation = true;
        checkLoading = true;
        #endregion

        yield return new WaitForEndOfFrame();

        yield return new WaitForEndOfFrame();
        if ( progressSplit != 1 )
        {
            AssetMgr.instance.CleanSceneBundle();
        }


        yield return new WaitForEndOfFrame();

        CombineGO( GameObject.Find( "Scene" ) );

        yield return new WaitForEndOfFrame();

        AssetMgr.instance.GC( true );
    }

    public void CombineGO( GameObject go )
    {
        if ( go )
        {
            StaticBatchingUtility.Combine( go );
        }
    }

    public void SetLightActive( bool active )
    {
        // The light prefab is fetched only the first time activation is requested; a false call
        // before that does nothing.
        if ( _goLight == null && active )
        {
            _goLight = Core.Utilities.Resourcer.Get( "Prefabs/Others", "Directional_light" );
        }
        if ( _goLight != null )
        {
            _goLight.SetActive( active );
        }
    }
}
