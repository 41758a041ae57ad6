/*
 * Chooses a stored template with at least the search's free-variable count and at least the
 * requested level count, then trims it to fit. FindBest scans Candidates, stops at an exact match,
 * and otherwise keeps the best larger candidate it has seen. Adapt then rebuilds that candidate
 * row by row. Rows are either space-delimited numbers or one digit character per variable.
 */
namespace Optimization
{
	using System.Collections.Generic;

	internal class TemplateMatcher
	{
		/// <summary>
		/// Free-variable count of the search; only candidates with at least this many variables can
		/// be chosen.
		/// </summary>
		private int variableCount;
		protected internal List<Template> Candidates = new List<Template>();

		internal TemplateMatcher(SearchEngine def)
		{
			this.variableCount = def.FreeVariableIndices.Length;
		}

		internal virtual Template FindBest(int levels)
		{
			Template best = null;
			// Both limits start at int.MaxValue, so the first qualifying candidate is accepted.
			int bestVariables = int.MaxValue;
			int bestLevels = int.MaxValue;
			for (int index = 0; index < this.Candidates.Count; index++)
			{
				Template candidate = this.Candidates[index];
				if (candidate.VariableCount == this.variableCount && candidate.LevelCount == levels)
				{
					best = candidate;
					break;
				}
				if (candidate.VariableCount > this.variableCount && candidate.LevelCount == levels)
				{
					if (candidate.VariableCount < bestVariables)
					{
						best = candidate;
						bestVariables = candidate.VariableCount;
						bestLevels = candidate.LevelCount;
					}
					continue;
				}
				// A candidate with larger level count must not exceed the current best in either
				// count. For example, with the best at 6 variables and 4 levels, a template with 5
				// variables and 5 levels is skipped.
				if (candidate.VariableCount > this.variableCount && candidate.LevelCount > levels && candidate.VariableCount <= bestVariables && candidate.LevelCount <= bestLevels)
				{
					best = candidate;
					bestVariables = candidate.VariableCount;
					bestLevels = candidate.LevelCount;
				}
			}
			if (best != null)
			{
				best = this.Adapt(best, levels);
			}
			return best;
		}

		private Template Adapt(Template exp, int levels)
		{
			Template result = new Template(exp.VariableCount, exp.LevelCount, exp.IsDelimited);
			for (int row = 0; row < exp.GetRowCount(); row++)
			{
				string line = exp.GetRow(row);
				// Only the first variableCount columns of each row are kept.
				if (exp.VariableCount > this.variableCount)
				{
					if (exp.IsDelimited)
					{
						string[] parts = line.Split(new char[] { ' ' });
						line = "";
						for (int e = 0; e < this.variableCount; e++)
						{
							if (e > 0)
							{
								line += " ";
							}
							line += parts[e];
						}
					}
					else
					{
						line = line.Substring(0, this.variableCount);
					}
				}
				if (exp.LevelCount > levels)
				{
					if (exp.IsDelimited)
					{
						string[] values = line.Split(new char[] { ' ' });
						for (int f = 0; f < values.Length; f++)
						{
							// Values the target level count can't express become 0. For example,
							// with levels 3, the row "0 4 2" becomes "0 0 2".
							if (int.Parse(values[f]) >= levels)
							{
								values[f] = "0";
							}
						}
						line = "";
						for (int h = 0; h < values.Length; h++)
						{
							if (h > 0)
							{
								line += " ";
							}
							line += values[h];
						}
					}
					else
					{
						for (int pos = 0; pos < line.Length; pos++)
						{
							// Each digit is compared by character code. With levels 3, any
							// character from '3' upward becomes '0'.
							if (line[pos] >= (ushort)('0' + levels))
							{
								string head = "";
								if (pos > 0)
								{
									head = line.Substring(0, pos);
								}
								string tail = line.Substring(pos + 1, line.Length - (pos + 1));
								line = head + "0" + tail;
							}
						}
					}
				}
				result.AddRow(line);
			}
			result.Complete();
			return result;
		}
	}
}
