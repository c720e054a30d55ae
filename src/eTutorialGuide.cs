/// <summary>
/// Tutorial guide steps reached by winning a battle of each kind.
/// </summary>
public enum eTutorialGuide
{
    ExploreVictory,
    MazeVictory,
    LairVictory,
    DungeonVictory,
}
