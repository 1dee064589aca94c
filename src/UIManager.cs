/*
 * Shows and hides popups by name, with shortcuts for the Tips, Confirm and Loading popups; the
 * text overload sets the labels before showing.
 */
using Doozy.Engine.UI;

public class UIManager : Singleton<UIManager>
{
    public void ShowTips(string text)
    {
        ShowPopup("Tips", text);
    }

    public UIPopup ShowConfirm(string text)
    {
        return ShowPopup("Confirm", text);
    }

    public UIPopup ShowPopup(string popupName)
    {
        var popup = UIPopup.GetPopup(popupName);
        popup.Show();
        return popup;
    }

    private UIPopup ShowPopup(string popupName, string text)
    {
        var popup = UIPopup.GetPopup(popupName);
        popup.Data.SetLabelsTexts(text);
        popup.Show();
        return popup;
    }

    public void HidePopup(string popupName)
    {
        // ToArray walks over a copy, so Hide can change VisiblePopups without breaking the loop,
        // and every visible popup with that name is hidden.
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
        ShowPopup("Loading", text);
    }

    public void HideLoading()
    {
        HidePopup("Loading");
    }
}
