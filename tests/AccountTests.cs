using System.Linq;
using System.Threading.Tasks;
using Xunit;

public class AccountTests : Scene
{
    [Fact]
    public void LoginSetsUserConnectsSocketAndChecksAntiAddiction()
    {
        Nakama();
        AntiAddiction();
        var login = LoginManager.Instance.LoginAsync();
        Run(() => login.IsCompleted);
        login.GetAwaiter().GetResult();
        Assert.True(NakamaManager.Instance.IsSocketConnected);
        Assert.NotNull(GameDataManager.Instance.user.Id);
        Assert.Contains(Doozy.Engine.UI.UIPopup.VisiblePopups, p => p.PopupName == "AntiAddictionTips");
    }
}
