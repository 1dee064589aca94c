/*
 * One entry in an add-friend list. SetUserData fills in the name, display name and icon, and
 * AddFriendAsync sends the request for the stored user id.
 */
using Doozy.Engine.UI;
using UnityEngine;
using UnityEngine.UI;

public class UIAddFriendIcon : MonoBehaviour
{
   public FriendUserData data;
   
   public Text nameText;
   public Text displayNameText;
   public Image iconImage;

   public UIButton button;
   
   private void Awake()
   {

   }

   public void SetUserData(FriendUserData data)
   {
      this.data = data;
      nameText.text = data.username;
      displayNameText.text = data.display_name;
      iconImage.sprite = Singleton<FriendManager>.Instance.GetFriendIcon(data.avatar_url);
   }

   public async void AddFriendAsync()
   {
      // Disabled before awaiting so a pending request cannot be sent again; after success it stays
      // disabled and relabelled.
      button.Interactable = false;
      await Singleton<FriendManager>.Instance.AddFriendAsync(data.id);
      button.SetLabelText("已申请");
      Singleton<UIManager>.Instance.ShowTips("申请成功");
   }
}
