using Doozy.Engine.UI;

public class UIManager : Singleton<UIManager>
{
    public void ShowTips(string text)
    {
        var popup = UIPopup.GetPopup("Tips");
        popup.Data.SetLabelsTexts(text);
        popup.Show();
    }

    public UIPopup ShowConfirm(string text)
    {
        var popup = UIPopup.GetPopup("Confirm");
        popup.Data.SetLabelsTexts(text);
        popup.Show();
        return popup;
    }

    public UIPopup ShowPopup(string popupName)
    {
        var popup = UIPopup.GetPopup(popupName);
        popup.Show();
        return popup;
    }

    public void HidePopup(string popupName)
    {
        foreach (var popup in UIPopup.VisiblePopups.ToArray())
        {
            if (popup.PopupName == popupName)
            {
                popup.Hide(false);
            }
        }
    }

    public void ShowLoading(string text)
    {
        var popup = UIPopup.GetPopup("Loading");
        popup.Data.SetLabelsTexts(text);
        popup.Show();
    }

    public void HideLoading()
    {
        HidePopup("Loading");
    }
}
