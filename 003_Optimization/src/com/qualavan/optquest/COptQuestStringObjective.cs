using Optimization;

namespace com.qualavan.optquest
{
    /// <summary> An objective given as an expression of the variables, evaluated by the engine. </summary>
    public class COptQuestStringObjective : COptQuestSingleObjective
    {
        private string equation;
        private EquationParser2 parser;
        private EquationParser2 linearParser;
        private bool? linear;

        public COptQuestStringObjective(string equation) : base("")
        {
            this.equation = equation;
        }

        public virtual string GetEquation()
        {
            return equation;
        }

        /// <summary> Parses the expression; throws COptQuestException -11064 with the parser's error code and fragment if it fails. </summary>
        public virtual void CheckExpression()
        {
            Parse();
        }

        private EquationParser2 Parse()
        {
            EquationParser2 exp = new EquationParser2(engine);
            if (!exp.ParseExpression(equation))
                throw new COptQuestException(-11064, exp.GetErrorCode(), exp.GetErrorFragment());
            return exp;
        }

        internal override void prepareForRun(SearchEngine engine)
        {
            base.prepareForRun(engine);
            parser = Parse();
            linear = null;
        }

        public override bool IsLinear()
        {
            if (linear == null)
            {
                linearParser = new EquationParser2(engine);
                linear = linearParser.TryLinearize(equation);
            }
            return linear.Value;
        }

        /// <summary> The coefficient of the variable when the expression is linear, else 0. </summary>
        internal virtual double getLinearCoefficient(COptQuestVariable var)
        {
            return IsLinear() ? linearParser.GetCoefficient(var) : 0.0;
        }

        internal override void computeValue(Solution sol)
        {
            if (parser == null)
                parser = Parse();
            sol.setObjectiveValue(this, parser.Evaluate(sol));
        }

        internal override string TypeName()
        {
            return "String";
        }

        internal override string ExtraXml()
        {
            return XmlHelper.ElementWithValue(XmlTags.Equation, XmlHelper.EscapeXml(equation)) + base.ExtraXml();
        }
    }
}
