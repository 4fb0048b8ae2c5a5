/*
 * Records one lead of a touch: its method, lead head row, starting row index, optional tag and
 * function references. When no tag is given, Tag falls back to the method name.
 */
namespace ChangeLib
{
    public class Lead
    {
        private string? tag;

        public Lead(Method method, Row leadHead, int index, string? tag = null)
        {
            Method = method;
            this.tag = tag;
            LeadHead = leadHead;
            StartingRowIndex = index;
        }

        public Method Method { get; init; }
        public string? Tag 
        { 
            get => tag ?? Method.Name;
            init { tag = value; }
        }

        public List<FuncRef>? FuncRefs { get; set; } = null;

        public Row LeadHead { get; init; }
        public int StartingRowIndex { get; init; }

        public override string ToString()
        {
            // Prints the index of the row that ends the lead. A lead starting at row 64 with a
            // 32-row method shows "at 96".
            return $"{Tag ?? Method.Name} {LeadHead} at {StartingRowIndex + Method.LeadLength}";
        }
    }
}
