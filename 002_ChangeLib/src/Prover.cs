/*
 * Proves a touch one change at a time: each change permutes the last row, or rounds if there is
 * none, and a hash store refuses any row already produced. Methods are applied as leads that
 * record their starting row index, so RollBackLead can strip the latest lead's rows from both Rows
 * and the hash store.
 */
using System.Collections.Generic;

namespace ChangeLib
{
    public class Prover
    {
        public List<Row> Rows { get; } = new List<Row>(8192); // must be enough for some bells!
        public List<Lead> Leads { get; } = new List<Lead>(1024); // can accommodate big compositions
        private readonly HashStore hashStore = new HashStore();

        public bool TryChange(Change change)
        {
            // Before any row exists the change is applied to rounds; a refused row leaves Rows and
            // the hash store unchanged.
            Row curRow = (Rows.Count > 0) ? Rows[Rows.Count - 1] : Row.Rounds;
            Row nextRow = curRow.PermutedBy(change);
            bool unique = hashStore.TryAdd(nextRow);
            if (unique)
                Rows.Add(nextRow);
            return unique;
        }

        public bool TryMethod(Method method)
        {
            int startingIndex = Rows.Count;
            int spillOver = 0;
            if (Leads.Count > 0)
                spillOver = Leads[Leads.Count - 1].Method.SpillOver;
            bool noClash = true;
            // The previous lead's SpillOver changes at the start of this method are skipped, e.g.
            // SpillOver 1 starts at change index 1.
            for (int i = spillOver; i < method.Changes.Length; i++)
            {
                if (!TryChange(method.Changes[i]))
                {
                    noClash = false;
                    break;
                }
                if (RanRound)
                    break; // this is a snap
            }
            Row leadHead = Row.Rounds;
            // spillover only counts if round wasn't reached by the lead
            if (noClash && (!RanRound))
                leadHead = Rows[Rows.Count - 1 - method.SpillOver];
            // The lead is recorded even after a clash, so RollBackLead can still remove the rows
            // it added.
            Leads.Add(new Lead(method, leadHead, startingIndex, null));
            return noClash;
        }

        public bool RanRound { get => (Rows.Count > 0) && (Rows[Rows.Count - 1] == Row.Rounds); }

        public void RollBack(int index)
        {
            if (index < 0)
                index = 0;
            // Hashes are removed before the rows are cut, keeping the store in step with Rows; a
            // negative index clears everything.
            for (int i = Rows.Count - 1; i >= index; i--)
                hashStore.Remove(Rows[i]);
            Rows.RemoveRange(index, Rows.Count - index);
        }

        public void RollBackLead()
        {
            if (Leads.Count > 0)
            {
                RollBack(Leads[Leads.Count - 1].StartingRowIndex);
                Leads.RemoveAt(Leads.Count - 1);
            }
        }

        public bool EndsWith(MusicPattern pattern)
        {
            // Needs at least one row; with Rows empty the index is out of range and throws.
            return pattern.Matches(Rows[Rows.Count - 1]);
        }

    }

}
