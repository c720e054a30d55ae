public class Exploring : AnimationMenuBase
{
}
