/*
 * Opens the privacy agreement popup when a click lands on any link inside the assigned TextMeshPro
 * text; the click handler finds the link and then calls ShowPrivacyAgreement.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class AntiAddictionClickRichText : MonoBehaviour,IPointerClickHandler
{
   public TextMeshProUGUI text;
   
   public void OnPointerClick(PointerEventData eventData)
   {
      Vector3 mousePos = new Vector3(eventData.position.x,eventData.position.y,0);
      // FindIntersectingLink returns the index of the link under the point, or -1 when the click
      // misses every link.
      int select = TMP_TextUtilities.FindIntersectingLink(text, mousePos,Camera.current);
      if (select > -1)
      {
         TMP_LinkInfo info= text.textInfo.linkInfo[select];
         Debug.Log(info.GetLinkText());
         ShowPrivacyAgreement();
      }
   }

   public void ShowPrivacyAgreement()
   {
      Debug.Log("ShowPrivacyAgreement");
      var panel = Singleton<UIManager>.Instance.ShowPopup("PrivacyAgreement");
      var data = panel.Data;
      data.SetButtonsCallbacks(() =>
      {
         panel.Hide(false);
      }, () =>
      {
         
      });
   }
}
