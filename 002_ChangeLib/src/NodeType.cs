namespace ChangeLib
{
    /// <summary>
    /// UNKNOWN is the first member, so it is also the default value of this type.
    /// </summary>
    public enum NodeType
    {
        UNKNOWN,    // Node types not explicitly set by constructors
        OR,         // OrNode types created by orExpression
        FILTER,     // Filter Node types created by singleExpression
        METHOD,     // Method Node types created by tokenExpression
        FUNC        // Func Node types created by tokenExpression
    }
}
