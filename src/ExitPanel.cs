/*
 * Exit confirmation panel whose OK button quits the application and whose Cancel button destroys
 * the panel; Start wires the click handlers, and OnDestroy removes them and clears
 * SDKHelper.showExitPanel.
 */
using UnityEngine;

public class ExitPanel : MonoBehaviour
{
    public UIButton btnOk;
    public UIButton btnCancle;

    void Start()
    {
        btnOk.GetComponent<UIEventListener>().onClick += _OnClickBtnOk;
        btnCancle.GetComponent<UIEventListener>().onClick += _OnClickBtnCancel;
        // Only when SDKHelper.liveness is false is the label replaced by the localized exit hint.
        if (!SDKHelper.liveness)
        {
            transform.Find("trsContent/txt_label").GetComponent<UILabel>().text = GameConfig.instance.GetLanguageById(LanguageId.ExitGameHint);
        }
    }

    void OnDestroy()
    {
        btnOk.GetComponent<UIEventListener>().onClick -= _OnClickBtnOk;
        btnCancle.GetComponent<UIEventListener>().onClick -= _OnClickBtnCancel;

        btnOk = null;
        btnCancle = null;
        SDKHelper.showExitPanel = false;
    }

    private void _OnClickBtnOk(GameObject go)
    {
        Application.Quit();
    }

    private void _OnClickBtnCancel(GameObject go)
    {
        //关闭退出面板
        Destroy(gameObject);
    }
}
