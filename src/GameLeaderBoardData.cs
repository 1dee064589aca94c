/// <summary>
/// One leaderboard row: a player's name, display name, score and kills, and whether the row belongs
/// to the local player.
/// </summary>
public class GameLeaderBoardData
{
    public string name;
    public string displayName;
    public int score;
    public int kill;
    public bool isMine;

    public GameLeaderBoardData(string name, string displayName, int score, int kill, bool isMine)
    {
        this.name = name;
        this.displayName = displayName;
        this.score = score;
        this.kill = kill;
        this.isMine = isMine;
    }
}
