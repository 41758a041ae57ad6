/*
 * Writes solution data and variable step sizes to a text log, debug.txt, that OpenLog creates the
 * first time a writer finds the shared static logFile null; CloseLog closes it. The list writers
 * walk a solution manager by index and pass each solution on. WriteSolutionSummaries goes through
 * WriteSolution, and WriteSolutionDetails goes through WriteSolutionDetail, which first builds a
 * padded prefix and suffix; both paths end in WriteSolutionFormatted. WriteSolutionValues and
 * WriteStepSizes write to the file themselves and print exceptions from their try blocks to the
 * console instead of throwing.
 */
using System;
using System.Text;
using com.qualavan.optquest;

namespace Optimization
{
	internal class DebugLog
	{
		
		private const bool Enabled = false;
		/// <summary>
		/// Shared by every writer and null until the first write, so each writer checks it and
		/// calls OpenLog before using it.
		/// </summary>
		private static TextFileHandler logFile;
		
		internal static void WriteHeader(string arg)
		{
		}
		
		internal static void WriteText(string arg)
		{
			return ;
		}
		
		internal static void WriteNumber(double arg)
		{
			return ;
		}
		
		internal static void WriteArray(double[] arr)
		{
			return ;
		}
		
		internal static void WriteArray(int[] arr)
		{
			return ;
		}
		
		internal static void WriteSolution(Solution s)
		{
            WriteSolutionFormatted(s, "", "\n");
		}
		
		/// <summary>
		/// Writes one line holding every engine variable in GetVariables order, each formatted by
		/// FormatEightDecimals, with commas between values and a newline after the last one, so
		/// three variables give three values and two commas. A null solution returns before the log
		/// is opened, while an empty variable list still opens it and writes an empty string.
		/// </summary>
		internal static void WriteSolutionValues(Solution s)
		{
			try
			{
				if (s == null)
                {
					return ;
                }
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
				System.Collections.Generic.List<COptQuestVariable> vars = s.engine.GetVariables();
                COptQuestVariable next;
				for (int i = 0; i < vars.Count; i++)
				{
                    next = vars[i];
					sb.Append(Formatter.FormatEightDecimals(s.getVariableValue(next)));
					if (i == vars.Count - 1)
					{
						sb.Append("\n");
					}
					else
					{
						sb.Append(',');
                    }
                }
                if (logFile == null)
                {
                    OpenLog();
                }
                logFile.Write(sb.ToString());
            }
			catch (Exception e)
			{
				Console.WriteLine(e.ToString());
				Console.Write(e.StackTrace);
			}
		}
		
		internal static void WriteSolutionFormatted(Solution s, string prefix, string suffix)
		{
		}
		
		/// <summary>
		/// Writes one column per variable returned for RealVariables, followed by a space. Discrete
		/// variables show their step size, and any other variable gets a fixed-width N\A
		/// placeholder. Only the write is inside the try, so a null def reaches the caller.
		/// </summary>
		internal static void WriteStepSizes(SearchEngine def)
		{
			System.Text.StringBuilder line = new System.Text.StringBuilder();
			System.Collections.Generic.IList<COptQuestVariable> vars = def.GetVariablesByType(VariableClassifier.RealVariables);
			var val = vars.GetEnumerator();
			while (val.MoveNext())
			{
				COptQuestVariable var = val.Current;
				if (var is COptQuestDiscreteVariable)
				{
					line.Append(Formatter.FormatEightDecimals(var.GetStepSize()));
				}
				else
				{
					line.Append("      N\\A         ");
                }
				line.Append(' ');
            }
			string str = line.ToString();
			try
			{
                if (logFile == null)
                {
                    OpenLog();
                }
                logFile.WriteLine("Variable Step Size: " + str);
                
			}
			catch (Exception e)
			{
				Console.WriteLine(e.ToString());
				Console.Write(e.StackTrace);
			}
		}
		
		internal static void WriteSolutionSummaries(SolutionManager sm)
		{
			for (int i = 0; i < sm.GetCount(); i++)
			{
				WriteSolution(sm.GetSolutionAt(i));
			}
		}
		
		internal static void WriteSolutionDetails(SolutionManager2 usm)
		{
			WriteSolutionDetails(usm.solutions);
		}
		
		internal static void WriteSolutionDetails(SolutionManager sm)
		{
			for (int i = 0; i < sm.GetCount(); i++)
			{
				WriteSolutionDetail(sm.GetSolutionAt(i));
			}
		}
		
		internal static void WriteSolutionDetail(Solution sol)
		{
			// Left-pads "(hash): " to ten characters, e.g. hash 42 gives the six-character "(42):
			// ", which gains four leading spaces.
			StringBuilder scenTag = new StringBuilder();
			scenTag.Append("(");
			scenTag.Append(sol.getHashValue());
			scenTag.Append("): ");
			while (scenTag.Length < 10)
			{
				scenTag.Insert(0, ' ');
            }
			// Puts the objective and penalized objective on an indented second line and pads the
			// suffix to 100 characters before the final newline.
			StringBuilder suffix = new StringBuilder();
			suffix.Append("\n                    Objective: ");
			suffix.Append(sol.getObjectiveValue());
			suffix.Append("/");
			suffix.Append(sol.getPenalizedObjectiveValue());
			while (suffix.Length < 100)
			{
				suffix.Append(' ');
            }
			suffix.Append("\n");
			WriteSolutionFormatted(sol, sol.getSolutionInfo().Describe() + scenTag.ToString(), suffix.ToString());
		}
		
		internal static void WriteSolutionComparison(Solution sol, Solution sol1, Solution sol2)
		{
			WriteHeader("Solution      :");
			WriteSolutionDetail(sol);
			if (sol1 != null)
			{
				WriteHeader("    Solution 1:");
				WriteSolutionDetail(sol1);
            }
			if (sol2 != null)
			{
				WriteHeader("    Solution 2:");
				WriteSolutionDetail(sol2);
            }
		}
		
		internal static void CloseLog()
		{
			// Skipped when no write ever opened the log.
			if (logFile != null)
			{
				try
				{
					logFile.Close();
				}
				catch (Exception e)
				{
					Console.WriteLine(e.ToString());
					Console.Write(e.StackTrace);
                }
            }
		}
		
		internal static void LogException(System.Exception e)
		{
			return ;
		}

        private static void OpenLog()
        {
            logFile = new TextFileHandler("debug.txt", TextFileHandler.ModeWrite);
        }
    }
}
