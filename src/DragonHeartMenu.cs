/// <summary>
/// Empty menu type; all of its behaviour comes from AnimationMenuBase.
/// </summary>
public class DragonHeartMenu : AnimationMenuBase
{
}
