namespace ChangeLib
{
    /// <summary>
    /// NONE is the first member, so an unset value means still undecided.
    /// </summary>
    public enum OrPath {
        NONE,           // The optimiser hasn't decided which path to preferentially expand yet
        LOWER,          // Expand the lower level first
        UPPER           // Expand the upper level first
    }
}
