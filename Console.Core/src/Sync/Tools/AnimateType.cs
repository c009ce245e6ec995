namespace Console.Core.Sync.Tools
{
    /// <summary>
    /// The kinds of GHelp.Animate: a Right type changes the width, a Top type the height (bottom
    /// edge fixed), a Move type the left edge.
    /// </summary>
    internal enum AnimateType
    {
        ExpandRight,
        CollapseRight,
        ExpandTop,
        CollapseTop,
        MoveLeft,
        MoveRight
    }
}
