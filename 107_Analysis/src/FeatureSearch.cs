/*
 * Keeps a queue of candidate part layouts over a Width×Height grid and wraps a native channel used
 * to process images. Each LayerStack row is a 4-int header (size, orientation, sign, level)
 * followed by 7-int parts that start with x and y. GetAt decodes a flat index into a one-part
 * candidate and filters it with Contains. Merge, Remove and Expand each clear the shared candidate
 * queue and refill it, and GetCurrent then drains it one at a time. ShiftRange sets the grid and
 * fills the static lookup tables, while Process allocates the native channel on first use and
 * Dispose frees it.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Drawing;

public class FeatureSearch : IDisposable, IObjectList {

	/// <summary>
	/// Record the size the native channel was built for; Process rebuilds it when any requested
	/// value exceeds these.
	/// </summary>
	int channelHeight, channelStride;

	/// <summary>
	/// Side length for each level index, filled by the static constructor as 2, 4, 8 and 16.
	/// </summary>
	private static readonly int[] LevelSizes;

	public int Width = 1,
		Height = 1;

	/// <summary>
	/// Holds the hypotheses from the last Merge, Remove or Expand until GetCurrent takes them off
	/// the front.
	/// </summary>
	private readonly LinkedList<LayerStack>
		candidates = new LinkedList<LayerStack>();

	LinkedListNode<LayerStack> current;

	/// <summary>
	/// Indices into a row: slots 0–3 are the header shared by all its parts and slots 4–10 are the
	/// first part, so a row with k parts has length 4 + 7k.
	/// </summary>
	public const int SizeSlot = 0;
	public const int OrientationSlot = 1;
	public const int SignSlot = 2;
	public const int LevelSlot = 3;
	public const int XSlot = 4;
	public const int YSlot = 5;
	public const int FlipSlot = 6;
	public const int AngleSlot = 7;
	public const int AngleCount = 8;
	public const int HeaderSlot = 9;
	public const int ExtraSlot = 10;
	public const int PartLength = 11;

	public const int LevelCount = 4;
	public const int MaxAngleIndex = 7;
	public const int MaxPartCount = 8;
	public const int ScaleCount = 4;

	public static double[]
		ScaleSteps = {6, 9, 12, 16},
		ScaleRatios = {0.130, 0.133, 0.139, 0.147},
		CosTable = new double[AngleCount],
		SinTable = new double[AngleCount]; const double NearFactor = 0.5, StepFactor = 0.25;

	public const int ShiftSteps = 3;
	public const int MaxTrees = 8;

	public static double[] LevelWeights = null;

	public const int FastTanh = 1;
	public const int BlockSize = 4;
	public const int BaseShift = 1;
	public const int TanhScale = 100;

	/// <summary>
	/// Index n holds tanh(n/100 − 1), so index 100 holds 0 and index 0 holds tanh(−1); it is static
	/// and so shared by every instance.
	/// </summary>
	public static double[] TanhTable = new double[25600];
	bool isConfigured = false;

	/// <summary>
	/// a starts at 2^BaseShift = 2 and doubles per level, giving sizes 2, 4, 8, 16 and weights
	/// equal to the inverse areas 1/4, 1/16, 1/64, 1/256.
	/// </summary>
	static FeatureSearch() {
		LevelSizes = new int[LevelCount];
		LevelWeights = new double[LevelCount];

		int a = 1;
		for (int c = 0; c < BaseShift; c++)
			a *= 2;
		for (int b = 0; b <= 3; b++) {
			LevelSizes[b] = a;
			LevelWeights[b] = 1d / (a * a);
			a *= 2;
		}
	}

	IntPtr channel = IntPtr.Zero;
	int channelWidth = -1;
	/// <summary>
	/// The channel is rebuilt only when width, height or stride grows past its recorded size, so
	/// smaller requests reuse it.
	/// </summary>
	public unsafe void Process(int width, int height, int stride,
		byte* image, int imageWidth, int imageHeight, int* results, int resultCount, int options) {
		if (channel == IntPtr.Zero || channelWidth < width ||
			channelHeight < height || channelStride < stride) {
			if (channel != IntPtr.Zero)
				NativeMethods.FreeChannel(ref channel);
			channel = IntPtr.Zero;
			NativeMethods.InitChannel(ref channel, width, height);

			channelWidth = width;
			channelHeight = height;
			channelStride = stride;
		}
		NativeMethods.Process(ref channel, image,
			stride, imageWidth, imageHeight, results, resultCount, options);
	}
	public void Dispose() {
		if (channel != IntPtr.Zero) NativeMethods.FreeChannel(ref channel);
		// A width of -1 makes the next Process call allocate again for any nonnegative width.
		channelWidth = -1;
	}

	int count = 1;
	/// <summary>
	/// Returns at once when the size is unchanged, so calling it with 1×1 on a new instance leaves
	/// count at 1, the tables unfilled and IsConfigured false.
	/// </summary>
	public void ShiftRange(int width, int height) {
		if (Width == width && Height == height) return;
		Width = width;
		Height = height;
		count = ComputeCount();
		FillTrigTables();
		FillTanhTable();
		isConfigured = true;
	}
	void FillTrigTables() {
		for (int n = 0; n < AngleCount; n++) {
			// Angles are n·π/8, covering half a turn in 22.5° steps, with index 4 at 90°.
			CosTable[n] = Math.Cos(n * Math.PI / AngleCount);
			SinTable[n] = Math.Sin(n * Math.PI / AngleCount);
		}
	}

	void FillTanhTable() {
		for (int n = 0; n < 25600; n++) TanhTable[n] = Math.Tanh(n / 100.0 - 1);
	}
	public bool IsConfigured { get { return isConfigured; } }
	public int GetCount() { return count; }
	// Gets an instance by its index
	public LayerStack GetAt(int index) {
		if (index >= count || index < 0) return null;
		LayerStack result = new LayerStack(PartLength);
		int[] cnd = result.rows[0];
		int len = 0;

		// Deserialize
		if (Width <= 0 || Height <= 0)
			return null;

		// With a 10×10 grid, len is 12800, and index 12804 decodes to level 1 (size 4), x 0, y 0,
		// angle 0, orientation 1, sign 0, flip 0. Any odd index sets flip to 1, which Contains
		// rejects, so that index yields null.
		len = Width * Height * 8 * 4 * 2 * 2;
		cnd[3] = index / len % 4;
		cnd[0] = LevelSizes[cnd[3]];
		index %= len;

		len /= Width;
		cnd[4] = index / len % Width;
		index %= len;

		len /= Height;
		cnd[5] = index / len % Height;
		index %= len;

		len /= 8;
		cnd[7] = index / len % 8;
		index %= len;

		len /= 4;
		cnd[1] = index / len % 4;
		index %= len;

		len /= 2;
		cnd[2] = index / len % 2;
		index %= len;
		cnd[6] = index % 2;

		// A true result from Contains marks the candidate as excluded, not as already present.
		if (Contains(result))
			return null;

		return result;
	}
	public bool Contains(LayerStack instance) {
		return ContainsIn(instance, new Rectangle(0, 0, Width, Height));
	}
	/// <summary>
	/// Returns true for a null or empty stack, a flipped part, sign 0 with size above 4, sign 1
	/// with size below 4, or a size-sided square at (x, y) that leaves the area. It returns false
	/// for several rows or a row not exactly one part long, and it checks only that first part.
	/// </summary>
	public bool ContainsIn(LayerStack instance, Rectangle area) {
		if (instance == null || instance.rows.Count == 0) return true;
		if (instance.rows.Count > 1) return false;
		int[] x = instance.rows[0];
		if (x.Length != PartLength) return false;

		if (x[FlipSlot] > 0) return true;
		if (x[SignSlot] == 0 && x[SizeSlot] > 4) return true;
		if (x[SignSlot] == 1 && x[SizeSlot] < 4) return true;
		return instance.rows[0][XSlot] < area.X ||
			instance.rows[0][YSlot] < area.Y || instance.rows[0][XSlot] +
			instance.rows[0][SizeSlot] > area.X + area.Width || instance.rows[0][YSlot] +
			instance.rows[0][SizeSlot] > area.Y + area.Height;
	}
	/// <summary>
	/// The number of indices GetAt decodes, for example 51200 on a 10×10 grid.
	/// </summary>
	int ComputeCount() {
		return 4
			* Width * Height * 8 * 4 *
			2 * 2;
	}
	public void Merge(LayerStack first, LayerStack second) { MergeAt(first, second, int.MaxValue); }
	public void MergeAt(LayerStack first, LayerStack second, int maxTrees) {
		candidates.Clear();
		if (CountParts(first) + CountParts(second) > maxTrees) return;
		if (first.level == 0 && second.level == 0) {
			if (SameHeader(first.rows[0], second.rows[0])) {
				LayerStack s = new LayerStack(first);
				int[] u1;
				if ((u1 = Combine(s.rows[0], second.rows[0])) != null) {
					s.rows[0] = u1;
					candidates.AddLast(s);
				}
			} else {
				// The loop body runs once, so differing headers yield exactly one level-1 stack
				// built from first and second's first row.
				for (int t = 1; t < 2; t++) {
					LayerStack s = new LayerStack(first, second.rows[0]) { level = t }; candidates.AddLast(s);
				}
			}
		} else {
			// Level 0 merges with any level and takes the other one's level. Two nonzero levels
			// merge only when equal; otherwise no candidate is made.
			int newLevel = -1;
			if (first.level == 0 || second.level == 0) newLevel = first.level == 0 ? second.level : first.level;
			else if (first.level == second.level) newLevel = first.level;
			else newLevel = -1;

			if (newLevel >= 0) {
				LayerStack s = new LayerStack(first) { level = newLevel };
				bool r = false;
				// Each row of first is combined with the first row of second that shares its
				// header, and combining stops once the copy holds more than 8 rows.
				for (int t = 0; t < first.rows.Count && s.rows.Count <= 8; t++) {
					bool found = false;
					int nag = 0;
					for (; nag < second.rows.Count && !found; nag++) {
						found = SameHeader(first.rows[t], second.rows[nag]);

						if (found) {
							int[] u;
							if ((u = Combine(s.rows[t], second.rows[nag])) != null) {
								s.rows[t] = u;
								r = true;
							}
						}
					}
				}
				// Rows of second that match no header in first are deep-copied and appended. r
				// stays false if nothing changed, and then no candidate is queued.
				for (int nag = 0; nag < second.rows.Count; nag++) {
					bool found = false;
					for (int t = 0; t < first.rows.Count && !found; t++)
						found = SameHeader(first.rows[t], second.rows[nag]);
					if (!found) {
						r = true;
						int[] u = new int[second.rows[nag].Length];
						Array.Copy(second.rows[nag], u, second.rows[nag].Length);
						s.rows.Add(u);
					}
				}
				if (r && s.rows.Count <= 8) candidates.AddLast(s);
			}
		}
	}
	/// <summary>
	/// Compares slots 0–3; the comparison sits in the loop's increment clause and stops at the
	/// first mismatch.
	/// </summary>
	bool SameHeader(int[] xCnd, int[] yCnd) {
		bool same = true;
		for (int t = 0; t < 4 && same; same = xCnd[t] == yCnd[t], t++) { }
		return same;
	}
	int[] Combine(int[] xCnd, int[] yCnd) {
		int xLength = xCnd.Length,
			yLength = yCnd.Length;
		// A yCnd part is kept only if, for every xCnd part, x or y differs by at least
		// minDistance. For example, size 8 gives 4, so a part at (12,20) against one at (10,10) is
		// kept, while one at (12,13) is dropped. Parts appended during this call are not compared
		// with each other.
		int minDistance = (int)(NearFactor * xCnd[SizeSlot]);
		// Concatenate everything from xCnd, and add a member of yCnd that is far enough
		int[] u = new int[xLength + yLength - 4];
		int i;
		for (i = 0; i < xLength; i++) u[i] = xCnd[i];
		int j = xLength;

		for (i = 4; i < yLength; i += 7) {
			int t = 4;
			bool s = true;
			for (; t < xLength && s; t += 7) {
				s = false;
				for (int n = 0; n <= 1; n++) s |= Math.Abs(yCnd[i + n] - xCnd[t + n]) >= minDistance;
			}

			if (s) {
				for (int n = 0; n < 7; n++) {
					u[j] = yCnd[i + n];
					j++;
				}
			}
		}
		if (j <= xLength) return null;
		int[] result = new int[j];
		for (i = 0; i < j; i++) result[i] = u[i];

		return result;
	}

	/// <summary>
	/// For each row with two or more parts, queues one copy per part with that part cut out and the
	/// rest kept in order; rows with a single part give nothing.
	/// </summary>
	public void Remove(LayerStack instance) {
		candidates.Clear();
		int skip = 4;
		for (int t = 0; t < instance.rows.Count; t++) {
			int length = instance.rows[t].Length;
			if (length <= PartLength) continue;
			// remove the trees one by one
			for (skip = 4; skip < length; skip += 7) {
				LayerStack r = new LayerStack(instance, t, -7);
				int i = 0;
				for (; i < 4; i++) r.rows[t][i] = instance.rows[t][i];
				int j = i;
				// (re)Construct everything beside this part
				while (i < length) {
					// When i reaches the removed part's offset, its 7 ints are skipped rather than
					// copied.
					if (skip == i) {
						i += 7;
						continue;
					} else {
						for (int n = 0; n < 7; n++) {
							r.rows[t][j] = instance.rows[t][i];
							i++;
							j++;
						}
					}
				}
				current = new LinkedListNode<LayerStack>(r);
				candidates.AddLast(current); // Add a new hypothesis
			} //for (int tree)
		} //for (int hyp)
	}

	/// <summary>
	/// Places a new part near the first part of each row, and near the last part when the row holds
	/// several. It queues every variant of position, flip and angle that stays inside the grid and
	/// lies far enough from all existing parts.
	/// </summary>
	public void Expand(LayerStack instance, int maxTrees) {
		candidates.Clear();
		if (CountParts(instance) >= maxTrees) return;
		for (int nac = 0; nac < instance.rows.Count; nac++) {
			int size = instance.rows[nac][SizeSlot],
				treesOld = instance.rows[nac].Length,
				currX = instance.rows[nac][XSlot],
				currY = instance.rows[nac][YSlot];
			for (int flip = 0; flip < 2; flip++) {
				// The scale is 0.5·size when the new flip matches the first part's and the full
				// size otherwise, and it also sets minDistance. For example, size 8 with a
				// matching flip and dx 2 gives nx = currX ± 8.
				double me = flip == instance.rows[nac][FlipSlot] ? NearFactor : 1;
				int minDistance = (int)(size * me);
				for (int dx = 0; dx < 3; dx++) {
					for (int sx = -1; sx < 2; sx += 2) { // X
						int nx = currX + (int)(sx * size * (me + dx * StepFactor));
						// The part must end strictly inside the grid, so a part touching the edge
						// is rejected.
						if (nx < 0 || nx + size >= Width)
							continue;
						for (int dy = 0; dy < 3; dy++) {
							for (int sy = -1; sy < 2; sy += 2) { // Y
								int ny = currY + (int)(sy * size * (me + dy * StepFactor));
								if (ny < 0 || ny + size >= Height)
									continue;
								for (int angle = 0; angle < 8; angle++) {
									LayerStack minss = new LayerStack(instance, nac, 7);
									int slot = 0;
									for (; slot < 4; slot++) { minss.rows[nac][slot] = instance.rows[nac][slot]; }
									// The new part takes slot 4, and the old parts are copied 7
									// places further on.
									minss.rows[nac][XSlot] = nx;
									minss.rows[nac][YSlot] = ny;
									minss.rows[nac][FlipSlot] = flip;
									minss.rows[nac][AngleSlot] = angle;
									bool far = false;
									slot = 4;
									int pos = 4;
									for (; pos < treesOld; pos++) {
										// Each old part's x, then its y, is compared with the new
										// part. At its y, a far part has its remaining five ints
										// copied, while a near part pushes pos past treesOld to
										// abandon the candidate.
										far |= Math.Abs(instance.rows[nac][pos] - minss.rows[nac][slot]) >= minDistance;
										minss.rows[nac][pos + 7] = instance.rows[nac][pos];

										if (slot == YSlot) {
											if (far) {
												slot = 6;
												for (; slot < PartLength; slot++) {
													pos++;
													minss.rows[nac][pos + 7] = instance.rows[nac][pos];
												}
												far = false;
												slot = 4;
											} else { pos = treesOld + 1; }
										} else { slot++; }
									}
									// pos equals treesOld only when every old part was far enough.
									if (pos == treesOld) {
										// Add a new hypothesis
										current = new LinkedListNode<LayerStack>(minss);
										candidates.AddLast(current);
									} //pos == treesOld
								} //for (int angle)
							} //for (int sy)
						} //for (int dy)
					} //for (int sx)
				} //for (int dx)
			} //for (int flip)

			// This second pass works around the last part, appends the new part at the row's end
			// and uses steps 1–3 so that it lands further out.
			if (treesOld > PartLength) {
				// treesOld − PartLength + 4 is treesOld − 7, the start of the last part.
				currX = instance.rows[nac][treesOld - PartLength + 4];
				currY = instance.rows[nac][treesOld - PartLength + 5];
				for (int op = 0; op < 2; op++) {
					double me = op == instance.rows[nac][treesOld - PartLength + 6] ? NearFactor : 1;
					int minDistance = (int)(size * me);
					for (int dx = 1; dx < 4; dx++) {
						for (int sx = -1; sx < 2; sx += 2) { // X
							int nx = currX + (int)(sx * size * (me + dx * StepFactor));
							if (nx < 0 || nx + size >= Width)
								continue;
							for (int dy = 1; dy < 4; dy++) {
								for (int sy = -1; sy < 2; sy += 2) { // Y
									int ny = currY + (int)(sy * size * (me + dy * StepFactor));
									if (ny < 0 || ny + size >= Height)
										continue;
									for (int angle = 0; angle < 8; angle++) {
										LayerStack minss = new LayerStack(instance, nac, 7);
										int slot = 0;
										for (; slot < 4; slot++) { minss.rows[nac][slot] = instance.rows[nac][slot]; }
										int pos = treesOld - 4;
										minss.rows[nac][pos + 4] = nx;
										minss.rows[nac][pos + 5] = ny;
										minss.rows[nac][pos + 6] = op;
										minss.rows[nac][pos + 7] = angle;
										bool far = false;
										pos = 4;
										slot = treesOld;
										for (; pos < treesOld; pos++) {
											far |= Math.Abs(instance.rows[nac][pos] - minss.rows[nac][slot]) >= minDistance;
											minss.rows[nac][pos] = instance.rows[nac][pos];

											if (slot == treesOld + YSlot - 4) {
												if (far) {
													slot = 6;
													for (; slot < PartLength; slot++) { pos++; minss.rows[nac][pos] = instance.rows[nac][pos]; }
													far = false;
													slot = treesOld;
												} else { pos = treesOld + 1; }
											} else { slot++; }
										}
										if (pos == treesOld) {
											// Add a new hypothesis
											current = new LinkedListNode<LayerStack>(minss);
											candidates.AddLast(current);
										} //pos == treesOld
									} //for (int angle)
								} //for (int sy)
							} //for (int dy)
						} //for (int sx)
					} //for (int dx)
				} //for (int op)
			} //if treesOld
		} // for (nac)
	}
	public void Expand(LayerStack instance) { Expand(instance, int.MaxValue); }

	/// <summary>
	/// Returns null once the queue is empty; otherwise it removes and returns the first candidate
	/// and keeps its node in current.
	/// </summary>
	public LayerStack GetCurrent() {
		if ((current = candidates.First) == null) return null;
		else { candidates.RemoveFirst(); return current.Value; }
	}
	// Reverses an instance
	public void Store(LayerStack instance) {
		// Mirrors each part in place as x → Width − x − size, using the row's header size. For
		// example, with Width 20 and size 4, x 3 becomes 13, and a second call restores it.
		foreach (int[] row in instance.rows) {
			int size = row[0];
			for (int t = 4; t < row.Length; t += 7) { row[t] = Width - row[t] - size; }
		}
	}
	int CountParts(LayerStack instance) {
		int parts = 0;
		// The header is excluded, so each row adds (length − 4)/7 parts.
		foreach (int[] row in instance.rows) parts += (row.Length - 4) / 7;
		return parts;
	}

	/// <summary>
	/// The channel handle is passed by reference so the native side can set or clear it.
	/// </summary>
	private class NativeMethods {
		const string DllName = "adaboost32.dll";
		[DllImport(DllName, EntryPoint = "InitChannel")]
		public static extern void InitChannel(ref IntPtr channel, int width, int height);
		[DllImport(DllName, EntryPoint = "FreeChannel")]
		public static extern void FreeChannel(ref IntPtr channel);
		[DllImport(DllName, EntryPoint = "Process")]
		public static extern unsafe void Process(ref IntPtr channel,
			byte* image, int stride, int imageWidth, int imageHeight,
			int* results, int resultCount, int options);
	};
}
