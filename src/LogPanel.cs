/*
 * Shows log text from Engine: Awake loads the errors collected so far and subscribes to
 * Engine.logCallBack for new lines, and OnDestroy unsubscribes.
 */
using UnityEngine;

public class LogPanel : MonoBehaviour
{
    public UIButton btn;
    public UITextList textList;

    void Awake()
    {
        textList.Add(Engine.instance.GetLogError());
        Engine.logCallBack += _OnLogChange;
    }

    public void _OnBtnClick(GameObject go)
    {
        Object.Destroy(gameObject);
        Engine.instance._logPanel = null;
    }

    private void _OnLogChange(string content)
    {
        textList.Add(content);
    }

    public void ClearLog(GameObject go)
    {
        textList.Clear();
        // Emptying Engine's strBuilder clears the stored text as well as the list.
        Engine.instance.strBuilder.Length = 0;
    }

    void OnDestroy()
    {
        Engine.logCallBack -= _OnLogChange;
        textList = null;
        btn = null;
    }
}
