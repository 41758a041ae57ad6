using System.Collections.Generic;

namespace Optimization
{
	/// <summary>
	/// A design of experiments: one row of factor levels per experiment, one digit per variable,
	/// or numbers separated by spaces when delimited.
	/// </summary>
	internal class Template
	{
		internal int VariableCount;
		internal int LevelCount;
		internal bool IsDelimited;
		private List<string> rows = new List<string>();

		internal Template(int variableCount, int levelCount, bool isDelimited)
		{
			VariableCount = variableCount;
			LevelCount = levelCount;
			IsDelimited = isDelimited;
		}

		internal virtual void AddRow(string row)
		{
			rows.Add(row);
		}

		/// <summary>
		/// Takes the variable and level counts from the rows added. </summary>
		internal virtual void Complete()
		{
			if (rows.Count == 0)
			{
				return;
			}
			int maxLevel = 0;
			foreach (string row in rows)
			{
				string[] levels = IsDelimited ? row.Split(' ') : null;
				int count = IsDelimited ? levels.Length : row.Length;
				for (int i = 0; i < count; i++)
				{
					int level = IsDelimited ? int.Parse(levels[i]) : row[i] - '0';
					if (level > maxLevel)
					{
						maxLevel = level;
					}
				}
				VariableCount = count;
			}
			LevelCount = maxLevel + 1;
		}

		internal virtual string GetRow(int index)
		{
			return rows[index];
		}

		internal virtual int GetRowCount()
		{
			return rows.Count;
		}
	}
}
