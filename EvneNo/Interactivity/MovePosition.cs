namespace EvneNo.Interactivity
{
    /// <summary>
    /// Where a moved item ends up relative to the item that held its destination.
    /// </summary>
    public enum MovePosition
    {
        Before,
        After
    }
}
