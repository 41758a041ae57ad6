using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Optimization;

namespace com.qualavan.optquest
{
    /// <summary>
    /// A constraint written as text ("x + 2*y &lt;= 10", "x &gt;= 3 or y &gt;= 3", "x + y &lt;= (10, 8, 6)"): at the start (buildConstraintsAndRequirements) a linear
    /// one becomes linear constraints, any other requirements the engine computes (calculateRequirementValues); a list bound makes a variable constraint.
    /// </summary>
    public class COptQuestStringConstraint
    {
        private string name = "";
        private string equation;
        private double tolerance = 0.00001;
        private int id;
        private bool changed;
        internal SearchEngine engine;
        private List<Clause> clauses;
        private bool linear;
        private List<COptQuestConstraint> constraints = new List<COptQuestConstraint>();
        private List<COptQuestRequirement> requirements = new List<COptQuestRequirement>();
        private COptQuestOrConstraint orConstraint;
        private COptQuestOrRequirement orRequirement;

        public COptQuestStringConstraint(string name, string equation)
        {
            this.name = name;
            this.equation = equation;
        }

        public virtual string GetName()
        {
            return name;
        }

        public virtual string GetEquation()
        {
            return equation;
        }

        public virtual void SetTolerance(double tolerance)
        {
            this.tolerance = tolerance;
            foreach (COptQuestConstraint constraint in constraints)
            {
                constraint.SetTolerance(tolerance);
            }
            foreach (COptQuestRequirement requirement in requirements)
            {
                requirement.SetTolerance(tolerance);
            }
        }

        /// <summary> Parses the expression; throws COptQuestException -11064 with the parser's error code and fragment if it fails. </summary>
        public virtual void CheckExpression()
        {
            Parse();
        }

        /// <summary> True if every clause is linear in the decision variables. </summary>
        public virtual bool IsLinear()
        {
            foreach (Clause clause in Clauses())
            {
                if (!clause.linear)
                    return false;
            }
            return true;
        }

        /// <summary> True if the expression uses user-controlled variables. </summary>
        public virtual bool HasUserVariables()
        {
            foreach (Clause clause in Clauses())
            {
                if (clause.parser.HasUserControlledVariables())
                    return true;
            }
            return false;
        }

        public virtual bool IsOrClauses()
        {
            return SplitClauses().Length > 1;
        }

        /// <summary> True if a bound is a list of values (a variable constraint). </summary>
        public virtual bool IsVariable()
        {
            foreach (Clause clause in Clauses())
            {
                if (clause.IsList())
                    return true;
            }
            return false;
        }

        private string[] SplitClauses()
        {
            return Regex.Split(equation, @"\bor\b", RegexOptions.IgnoreCase);
        }

        private List<Clause> Parse()
        {
            List<Clause> result = new List<Clause>();
            foreach (string text in SplitClauses())
            {
                if (text.Trim().Length == 0)
                    throw new COptQuestException(-11061);
                EquationParser2 parser = new EquationParser2(engine);
                string expression = parser.ParseConstraint(text);
                if (parser.GetErrorCode() != 0 || expression.Length == 0)
                    throw new COptQuestException(-11064, parser.GetErrorCode(), text.Trim());
                bool isLinear = parser.TryLinearize(expression);
                if (!parser.ParseExpression(expression))
                    throw new COptQuestException(-11064, parser.GetErrorCode(), parser.GetErrorFragment());
                result.Add(new Clause(parser, expression, isLinear));
            }
            return result;
        }

        private List<Clause> Clauses()
        {
            if (clauses == null)
                clauses = Parse();
            return clauses;
        }

        internal virtual void setEngine(SearchEngine engine)
        {
            this.engine = engine;
        }

        internal virtual void setID(int id)
        {
            this.id = id;
        }

        internal virtual int getID()
        {
            return id;
        }

        /// <summary> Builds the linear constraints, or else the requirements, that stand for the expression in the model. </summary>
        internal virtual void buildConstraintsAndRequirements()
        {
            clauses = Parse();
            constraints.Clear();
            requirements.Clear();
            orConstraint = null;
            orRequirement = null;

            // an Or of ranges is no Or of single linear constraints
            linear = true;
            foreach (Clause clause in clauses)
            {
                if (!clause.linear || (clauses.Count > 1 && clause.IsRange()))
                    linear = false;
            }

            foreach (Clause clause in clauses)
            {
                if (linear)
                {
                    AddLinearConstraints(clause);
                }
                else
                {
                    int kind = clause.Kind();
                    if (kind == EquationParser2.ConstraintKindUpper)
                        clause.requirement = new COptQuestUpperRequirement(name, clause.Upper());
                    else if (kind == EquationParser2.ConstraintKindLower)
                        clause.requirement = new COptQuestLowerRequirement(name, clause.Lower());
                    else
                        clause.requirement = new COptQuestDualRequirement(name, clause.Lower(), clause.Upper());
                    clause.requirement.setUserVariables(false);
                    clause.requirement.SetTolerance(tolerance);
                    requirements.Add(clause.requirement);
                }
            }

            if (clauses.Count > 1)
            {
                if (linear)
                {
                    orConstraint = new COptQuestOrConstraint(name);
                    foreach (COptQuestConstraint constraint in constraints)
                    {
                        orConstraint.AddConstraint(constraint);
                    }
                }
                else
                {
                    orRequirement = new COptQuestOrRequirement(name);
                    foreach (COptQuestRequirement requirement in requirements)
                    {
                        requirement.markInOrRequirement();
                        orRequirement.AddRequirement(requirement);
                    }
                }
            }
        }

        private void AddLinearConstraints(Clause clause)
        {
            int kind = clause.Kind();
            if (kind == EquationParser2.ConstraintKindEqual)
                clause.constraints.Add(new COptQuestEQConstraint(name, clause.LinearUpper()));
            if (kind == EquationParser2.ConstraintKindUpper || kind == EquationParser2.ConstraintKindRangeLowerFirst || kind == EquationParser2.ConstraintKindRangeUpperFirst)
                clause.constraints.Add(new COptQuestLEConstraint(name, clause.LinearUpper()));
            if (kind == EquationParser2.ConstraintKindLower || kind == EquationParser2.ConstraintKindRangeLowerFirst || kind == EquationParser2.ConstraintKindRangeUpperFirst)
                clause.constraints.Add(new COptQuestGEConstraint(name, clause.LinearLower()));

            foreach (COptQuestConstraint constraint in clause.constraints)
            {
                foreach (COptQuestVariable var in engine.GetVariables())
                {
                    double coefficient = clause.parser.GetCoefficient(var);
                    if (!SearchEngine.IsNear(coefficient, 0.0))
                        constraint.AddVariable(var, coefficient);
                }
                constraint.SetTolerance(tolerance);
                constraint.setID(id);
                constraints.Add(constraint);
            }
        }

        /// <summary> Puts the current bounds of the clauses into the constraints or requirements built from them. </summary>
        internal virtual void updateBounds()
        {
            if (clauses == null)
                return;
            foreach (Clause clause in clauses)
            {
                if (clause.constraints.Count > 0)
                {
                    clause.parser.TryLinearize(clause.expression);
                    foreach (COptQuestConstraint constraint in clause.constraints)
                    {
                        constraint.SetRHS(constraint is COptQuestGEConstraint ? clause.LinearLower() : clause.LinearUpper());
                    }
                }
                if (clause.requirement != null)
                {
                    if (clause.Kind() != EquationParser2.ConstraintKindUpper)
                        clause.requirement.SetLowerBound(clause.Lower());
                    if (clause.Kind() != EquationParser2.ConstraintKindLower)
                        clause.requirement.SetUpperBound(clause.Upper());
                }
            }
        }

        internal virtual int getNumberOfConstraints()
        {
            return constraints.Count;
        }

        internal virtual COptQuestConstraint getConstraintAt(int index)
        {
            return constraints[index];
        }

        internal virtual int getNumberOfRequirements()
        {
            return requirements.Count;
        }

        internal virtual COptQuestRequirement getRequirementAt(int index)
        {
            return requirements[index];
        }

        internal virtual List<COptQuestRequirement> getRequirements()
        {
            return requirements;
        }

        internal virtual COptQuestOrConstraint getOrConstraint()
        {
            return orConstraint;
        }

        internal virtual COptQuestOrRequirement getOrRequirement()
        {
            return orRequirement;
        }

        /// <summary> Sets the values of the requirements built from the expression for the solution. </summary>
        internal virtual void calculateRequirementValues(Solution sol)
        {
            foreach (Clause clause in clauses)
            {
                if (clause.requirement != null)
                    sol.setRequirementValue(clause.requirement, clause.parser.Evaluate(sol));
            }
        }

        /// <summary> The value of the expression of the clause (1-based) for the solution. </summary>
        internal virtual double getLHSValue(Solution sol, int clause)
        {
            return Clauses()[clause - 1].parser.Evaluate(sol);
        }

        /// <summary>
        /// The bound of the clause (1-based) the solution was found under: of the bounds in force from its evaluation on,
        /// the tightest it meets, else the one in force when it was evaluated.
        /// </summary>
        internal virtual double getRHSValue(Solution sol, int clause)
        {
            Clause c = Clauses()[clause - 1];
            List<double> bounds = new List<double>();
            foreach (KeyValuePair<int, double> held in c.heldBounds)
            {
                if (sol.getIteration() <= held.Key)
                    bounds.Add(held.Value);
            }
            bounds.Add(c.Rhs());
            double value = c.parser.Evaluate(sol), rhs = bounds[0], tightest = double.MaxValue;
            foreach (double bound in bounds)
            {
                double slack = (c.Kind() == EquationParser2.ConstraintKindLower || c.Kind() == EquationParser2.ConstraintKindRangeUpperFirst) ? value - bound : bound - value;
                if (slack >= -tolerance && slack < tightest)
                {
                    tightest = slack;
                    rhs = bound;
                }
            }
            return rhs;
        }

        /// <summary> True if some clause holds for the solution, give or take the tolerance. </summary>
        internal virtual bool isFeasible(Solution sol, bool zeroTolerance)
        {
            foreach (Clause clause in Clauses())
            {
                if (clause.Holds(clause.parser.Evaluate(sol), zeroTolerance ? 0.0 : tolerance))
                    return true;
            }
            return false;
        }

        // variable constraints

        /// <summary> True if a list bound has values left. </summary>
        internal virtual bool hasNextBound()
        {
            foreach (Clause clause in Clauses())
            {
                if (clause.HasMoreTerms())
                    return true;
            }
            return false;
        }

        /// <summary> Moves each list bound to its next value; false if none had one left. </summary>
        internal virtual bool moveToNextBound()
        {
            bool moved = false;
            foreach (Clause clause in Clauses())
            {
                if (clause.HasMoreTerms())
                {
                    clause.heldBounds.Add(new KeyValuePair<int, double>(engine.CurrentIteration, clause.Rhs()));
                    clause.parser.ReparseSides();
                    moved = true;
                }
            }
            if (moved)
            {
                updateBounds();
                changed = true;
            }
            return moved;
        }

        /// <summary> True when the iterations done reach the share of the iteration limit that the current bound had. </summary>
        internal virtual bool isNextBoundDueByIteration(int iteration, int iterationLimit)
        {
            return IsDue(iteration, iterationLimit);
        }

        /// <summary> True when the seconds elapsed reach the share of the time limit that the current bound had. </summary>
        internal virtual bool isNextBoundDueByTime(int seconds, int timeLimit)
        {
            return IsDue(seconds, timeLimit);
        }

        private bool IsDue(int progress, int limit)
        {
            if (limit <= 0)
                return false;
            foreach (Clause clause in Clauses())
            {
                if (clause.HasMoreTerms() && progress >= (long) limit * clause.parser.GetParsedTermCount() / clause.parser.GetListTermCount())
                    return true;
            }
            return false;
        }

        internal virtual bool getChanged()
        {
            return changed;
        }

        internal virtual void setChanged(bool changed)
        {
            this.changed = changed;
        }

        internal virtual string toXML()
        {
            StringBuilder xml = new StringBuilder(256);
            xml.Append(XmlHelper.OpenTag(XmlTags.StringConstraint));
            xml.Append(XmlHelper.NamedElement(XmlHelper.EscapeXml(name)));
            xml.Append(XmlHelper.ElementWithValue(XmlTags.ConstraintID, Convert.ToString(id)));
            xml.Append(XmlHelper.ElementWithValue(XmlTags.Equation, XmlHelper.EscapeXml(equation)));
            xml.Append(XmlHelper.CloseTag(XmlTags.StringConstraint));
            return xml.ToString();
        }

        /// <summary>
        /// One clause: its expression and bounds as EquationParser2 parsed them. Kind 0: expression &lt;= upper,
        /// 1: = upper, 2: &gt;= lower, 3: lower &lt; expression &lt; upper, 4: upper &gt; expression &gt; lower.
        /// </summary>
        private class Clause
        {
            internal EquationParser2 parser;
            internal string expression;
            internal bool linear;
            internal List<COptQuestConstraint> constraints = new List<COptQuestConstraint>();
            internal COptQuestRequirement requirement;
            // each bound a list bound moved from, with the last iteration it held for
            internal List<KeyValuePair<int, double>> heldBounds = new List<KeyValuePair<int, double>>();

            internal Clause(EquationParser2 parser, string expression, bool linear)
            {
                this.parser = parser;
                this.expression = expression;
                this.linear = linear;
            }

            internal int Kind()
            {
                return parser.GetConstraintKind();
            }

            internal bool IsRange()
            {
                return Kind() == EquationParser2.ConstraintKindRangeLowerFirst || Kind() == EquationParser2.ConstraintKindRangeUpperFirst;
            }

            // an equality keeps its value in the upper limit
            internal double Lower()
            {
                return Kind() == EquationParser2.ConstraintKindEqual ? parser.GetUpperLimit() : parser.GetLowerLimit();
            }

            internal double Upper()
            {
                return parser.GetUpperLimit();
            }

            internal double LinearLower()
            {
                return Kind() == EquationParser2.ConstraintKindEqual ? parser.GetUpperLinearBound() : parser.GetLowerLinearBound();
            }

            internal double LinearUpper()
            {
                return parser.GetUpperLinearBound();
            }

            internal double Rhs()
            {
                return (Kind() == EquationParser2.ConstraintKindLower || Kind() == EquationParser2.ConstraintKindRangeUpperFirst) ? Lower() : Upper();
            }

            internal bool Holds(double value, double tolerance)
            {
                if (Kind() != EquationParser2.ConstraintKindUpper && value < Lower() - tolerance)
                    return false;
                if (Kind() != EquationParser2.ConstraintKindLower && value > Upper() + tolerance)
                    return false;
                return true;
            }

            internal bool IsList()
            {
                return parser.GetListTermCount() > 1;
            }

            internal bool HasMoreTerms()
            {
                return IsList() && parser.GetParsedTermCount() < parser.GetListTermCount();
            }
        }
    }
}
