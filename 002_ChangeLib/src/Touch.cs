/*
 * Holds the result of a proven touch (bell count, length, music counts and leads) and turns it
 * into a TouchReport. Consecutive leads with the same Tag collapse into one report line with a
 * repeat count.
 */
using System.Collections.Generic;
using System.Linq;

namespace ChangeLib
{
    public class Touch
    {
        public int NumBells { get; init; }

        public int Length { get; init; }

        public string ToString(bool verbose) { return CreateReport().ToString(verbose); }   

        public override string ToString() { return ToString(false); }

		// extra information

		public List<KeyValuePair<string, int>> Music { get; init; } = new List<KeyValuePair<string, int>>();

		public List<Lead> Leads { get; init; } = new List<Lead>();

		private IEnumerable<(string row, string method)> CollapsedLeads()
		{
			if (Leads.Count > 0)
			{
				int ctr = 1;
				Lead prev = Leads[0];
				// For tags A, A, B the result is ("…", "A*2") and ("…", "B"); prev moves on at
				// every step, so each line shows the lead head of the last lead in its run.
				foreach (var lead in Leads.Skip(1))
				{
					if (lead.Tag == prev.Tag)
					{
						ctr++;
					}
					else
					{
						yield return TouchLine(prev, ctr);
						ctr = 1;
					}
					prev = lead;
				}
				yield return TouchLine(prev, ctr);
			}
		}


		private (string, string) TouchLine(Lead lead, int repeat)
		{
			// The row is formatted for NumBells bells, and "*n" is added only for runs longer than
			// one.
			return (lead.LeadHead.ToString(NumBells), lead.Tag + (repeat > 1 ? "*" + repeat.ToString() : ""));
		}

		public TouchReport CreateReport()
		{
			var leadInfo = CollapsedLeads().Select(li=> new LeadInfo { Method=li.method, Row=li.row }).ToArray();

			return new TouchReport
			{
				NBells = NumBells,
				Length = Length,
				Music = Music.Select(kvp => new PatternCount() { Pattern = kvp.Key, Count = kvp.Value }).ToArray(),
				Leads = leadInfo
			};
        }
	}
}
