using System.Collections.Generic;
using com.qualavan.optquest;

namespace Optimization
{
/// <summary>
/// Cycles through the positions of the variables of one type, flipping the
/// direction after each full pass.
/// </summary>
internal class VariableCursor
{
  private IList<COptQuestVariable> variables;
  internal int position;
  internal bool ascending = true;

  internal VariableCursor(SearchEngine def)
  {
    variables = def.GetVariablesByType(VariableClassifier.RealVariables);
  }

  internal virtual void Advance()
  {
    position++;
    if (position >= variables.Count)
    {
      position = 0;
      ascending = !ascending;
    }
  }
}
}
