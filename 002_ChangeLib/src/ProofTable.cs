namespace ChangeLib;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// table of the rows reached from every row of up to ten bells by each
/// change, with one slot per thread marking the rows already used
/// </summary>
public class ProofTable {
	private readonly Lock threadLock = new();
	private readonly ChangeTable changeTable = new();
	/// <summary>
	/// Each entry has slots 1 to 88 for the row reached by each change, and slots 0 and 89 to 95
	/// for per-thread markers.
	/// </summary>
	private const int TableEntrySize = 96;
	/// <summary>
	/// There is one entry for every 22-bit index.
	/// </summary>
	private readonly int[] storage = new int[TableEntrySize * 0x400000];
	private readonly List<int> threads;

	public ProofTable() {
		threads = [0, 89, 90, 91, 92, 93, 94, 95];

		// 3628800 is 10!, so every ten-bell row is filled once. Each row writes only its own
		// entry, so the parallel writes never overlap.
		Parallel.ForEach(Enumerable.Range(0, 3628800), (rowNum) => {
			NumberedRow row = NumberedRow.FromRowNumber(rowNum), r;
			Span<int> span = new(storage, row.IndexTen * TableEntrySize, ProofTable.TableEntrySize);
			for(int i = 1; i < 89; i++) {
				r = row.PermuteBy(changeTable[i]);
				span[i] = r.IndexTen;
			}
		});
	}

	/// <summary>
	/// allocates a free thread slot and clears its row markers.
	/// Returns -1 if there isn't one available
	/// </summary>
	public int AllocThread() {
		// The count is checked again under the lock, because another caller may have taken the
		// last slot.
		if(threads.Count > 0) {
			lock(threadLock) {
				if(threads.Count == 0) {
					return -1;
				}
				int thread = threads.Last();
				threads.RemoveAt(threads.Count - 1);
				// Clearing marks all rows unused, which costs 4M writes per allocation.
				for(int i = 0; i < 0x400000; i++) {
					FreeRow(i, thread);
				}
				return thread;
			}
		} else {
			return -1;
		}
	}

	public void FreeThread(int threadNum) {
		if(threadNum != 0 && (threadNum < 89 || threadNum > 95)) {
			throw new ArgumentException($"{threadNum} is not a valid thread number");
		}
		lock(threadLock) {
			if(!threads.Contains(threadNum)) {
				threads.Add(threadNum);
			}
		}
	}

	public int Permute(int idx10, int chNum) {
		return storage[idx10 * ProofTable.TableEntrySize + chNum];
	}

	/// <summary>
	/// The reached row is claimed only if its marker is unused. The marker then records the row it
	/// was reached from, and -1 means the row is already taken.
	/// </summary>
	public int TryRow(int idx10, int chNum, int thread) {
		int newIndex10 = Permute(idx10, chNum);
		ref int val = ref storage[newIndex10 * ProofTable.TableEntrySize + thread];
		if(val < 0) {
			val = idx10;
			return newIndex10;
		}
		return -1;
	}

	public int RowVal(int idx10, int thread) {
		return storage[idx10 * ProofTable.TableEntrySize + thread];
	}

	public void FreeRow(int idx10, int thread) {
		storage[idx10 * ProofTable.TableEntrySize + thread] = -1;
	}

	private void BuildRow(int rowNum) {
		NumberedRow row = NumberedRow.FromRowNumber(rowNum), r;
		Span<int> span = new(storage, row.IndexTen * ProofTable.TableEntrySize, ProofTable.TableEntrySize);
		for(int i = 1; i < 89; i++) {
			r = row.PermuteBy(changeTable[i]);
			span[i] = r.IndexTen;
		}
	}
}
