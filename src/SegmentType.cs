/// <summary>
/// Which stat a segmented bar draws.
/// </summary>
public enum SegmentType
{
    Health,
    Magic,
    Hunger
}
