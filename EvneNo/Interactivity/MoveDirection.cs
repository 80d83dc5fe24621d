namespace EvneNo.Interactivity
{
    public enum MoveDirection
    {
        Up,
        Down,
        Top,
        Bottom
    }
}
