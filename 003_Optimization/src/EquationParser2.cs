/*
 * Turns formula text into a postfix program and runs it, and splits constraint text into numeric
 * bounds and an expression. Parse drives the recursive ParseTerm, ParseOperator, ParseName and
 * ParseFunctionCall. These consume the shared remaining string from the front and append flagged
 * opcodes, with constants kept in a separate table, while stackPointer tracks the depth the
 * program's stack would reach; a parse is accepted only when that depth ends at 0, one value left.
 * Evaluate replays the opcodes on valueStack with variable values from a Solution, and
 * ApplyFunction runs the built-ins. ParseConstraint finds the comparison, stores the bounds (list
 * bounds are read term by term through NextLowerValue, NextUpperValue and ReparseSides) and
 * returns the expression text, which TryLinearize probes at variable bounds to recover linear
 * coefficients. All state lives in instance fields that each call overwrites.
 */
namespace Optimization
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Text;
	using System.Threading;
	using com.qualavan.optquest;
	
	/// <summary>
	/// Each instance is tied to one SearchEngine, whose variable list decides which names resolve
	/// to variables and which ID a variable opcode carries.
	/// </summary>
	internal class EquationParser2
	{
		/// <summary>
		/// An opcode is one of these four flag bits plus an index: a constant-table slot, a
		/// variable ID, a function kind or an operator number (1 to 5 for + * - / ^). Indexes must
		/// stay below 1048576 so they never set a flag bit themselves; Evaluate tests the flags in
		/// the order constant, variable, function, operator.
		/// </summary>
		public const int ConstantFlag = 1048576;
		
		public const int VariableFlag = 2097152;
		
		public const int FunctionFlag = 4194304;
		
		public const int OperatorFlag = 8388608;
		/// <summary>
		/// Function kinds are stored in the low bits of a FunctionFlag opcode and dispatched by
		/// ApplyFunction; Sum, Array, SumProduct and Average are the only kinds
		/// UsesNonlinearFunctions lets through.
		/// </summary>
		public const int FunctionAbs = 1;
		public const int FunctionSqrt = 2;
		public const int FunctionSin = 3;
		public const int FunctionCos = 4;
		public const int FunctionExp = 5;
		public const int FunctionPow = 6;
		public const int FunctionMin = 7;
		public const int FunctionMax = 8;
		public const int FunctionCosh = 9;
		public const int FunctionFloor = 10;
		public const int FunctionAtan2 = 11;
		public const int FunctionLog10 = 12;
		public const int FunctionFmod = 13;
		public const int FunctionTanh = 14;
		public const int FunctionSinh = 15;
		public const int FunctionAcos = 16;
		public const int FunctionAsin = 17;
		public const int FunctionAtan = 18;
		public const int FunctionCeil = 19;
		public const int FunctionLog = 20;
		public const int FunctionTan = 21;
		public const int FunctionDtor = 22;
		public const int FunctionRtod = 23;
		public const int FunctionRand = 24;
		public const int FunctionSum = 25;
		public const int FunctionArray = 26;
		public const int FunctionSumProduct = 27;
		public const int FunctionAverage = 28;

		/// <summary>
		/// Values left in errorCode for GetErrorCode; ParseValue also passes a sub-parser's code
		/// into the exception it throws.
		/// </summary>
		private const int ErrorEmptyEquation = 1;
		private const int ErrorGrammar = 2;
		private const int ErrorMissingBracket = 4;
		private const int ErrorNoDelimiter = 5;
		private const int ErrorUnknownName = 6;
		private const int ErrorPrematureEnd = 7;
		private const int ErrorMissingEndSign = 8;
		private const int ErrorLeadingOperator = 9;
		private const int ErrorTrailingToken = 10;
		private const int ErrorNoComparison = 11;
		private const int ErrorParenMismatch = 15;
		private const int ErrorDescriptor = 16;
		private const int ErrorNonConstantBounds = 17;
		
		/// <summary>
		/// Unconsumed rest of the text being parsed; each parse step removes what it read from the
		/// front, and ParseNumber may prepend a '*' for implicit multiplication.
		/// </summary>
		private String remaining = "";
		
		/// <summary>
		/// Expression part found by ParseConstraint; the stack and array exceptions also carry it
		/// as context.
		/// </summary>
		private String constraintExpression = "";
		
		/// <summary>
		/// An instance field, so it is false in every constructor and each new parser builds its
		/// own function table.
		/// </summary>
		private bool functionsInitialized;
		
		/// <summary>
		/// Set by ParseTerm when the item it just consumed was a list separator; ParseFunctionCall
		/// reads it to allow a unary minus at the start of the next argument.
		/// </summary>
		private bool lastWasSeparator;
		
		/// <summary>
		/// Number text is read with the thread's current culture, so in English-only mode
		/// ParseConstraint and ReparseSides swap this culture in and restore the old one in
		/// finally.
		/// </summary>
		private static CultureInfo englishCulture = new CultureInfo("en-US", false);
		
		/// <summary>
		/// Sizes the grow-in-chunks code compares against; each grows by 100 when its pointer would
		/// pass the end of its array.
		/// </summary>
		private int constantCapacity = 100;
		
		private int opcodeCapacity = 100;
		
		private int stackCapacity = 100;
		
		/// <summary>
		/// Supplies the variable list, the variable bounds used for linear probing and the
		/// English-only switch.
		/// </summary>
		private SearchEngine engine;
		
		/// <summary>
		/// Index of the top value, -1 when empty. While parsing it is only a depth counter moved by
		/// EmitOpcode; in Evaluate it indexes valueStack.
		/// </summary>
		private int stackPointer = - 1;
		
		/// <summary>
		/// Evaluation-time index into arraySizes of the last array() call run; Sum, Average and
		/// SumProduct set it back to -1 after using the recorded sizes.
		/// </summary>
		private int arrayCounter = - 1;
		
		/// <summary>
		/// Parse-time count of array() calls minus one; Evaluate sizes arraySizes from it, and
		/// ApplyFunction throws if more array() calls run than were parsed.
		/// </summary>
		private int arrayCount = - 1;
		
		/// <summary>
		/// Index of the last opcode written, -1 for none; every loop over the program runs from 0
		/// to opcodePointer inclusive.
		/// </summary>
		private int opcodePointer = - 1;
		
		/// <summary>
		/// Index of the last constant stored; the caller of AddConstant reads it to build the
		/// constant opcode.
		/// </summary>
		private int constantPointer = - 1;
		
		/// <summary>
		/// Current bracket nesting: '(' and function calls raise it, and the ')' case of ParseTerm
		/// lowers it, which ends the loop that raised it.
		/// </summary>
		private int parenDepth = 0;
		
		private int errorCode;
		
		/// <summary>
		/// Text at or after the failing point; Parse fills in the remaining text when the failing
		/// step left this empty.
		/// </summary>
		private String errorFragment = "";
		
		/// <summary>
		/// The postfix program, valid up to opcodePointer.
		/// </summary>
		private int[] opcodes;
		
		private double[] constants;
		
		/// <summary>
		/// Runtime stack used by Evaluate and ApplyFunction; grown by Push.
		/// </summary>
		private double[] valueStack;
		
		/// <summary>
		/// Element count of each array() call in the current evaluation, indexed by arrayCounter.
		/// </summary>
		private double[] arraySizes;
		
		/// <summary>
		/// Slope per variable index, filled by TryLinearize; it has one more slot than there are
		/// variables.
		/// </summary>
		private double[] linearCoefficients;
		
		/// <summary>
		/// ParseConstraint sets these when the left, right or middle part of a constraint contains
		/// a list separator or a parenthesis.
		/// </summary>
		internal bool leftHasListSeparator = false;
		
		internal bool rightHasListSeparator = false;
		
		internal bool middleHasListSeparator = false;
		
		/// <summary>
		/// Details of the entry StartsWithFunction last matched; ParseFunctionCall reads them, so
		/// they are only meaningful right after a successful match.
		/// </summary>
		private String functionName;
		
		private int functionType = 0;
		
		private int functionArity;
		
		/// <summary>
		/// Overwritten for every table entry checked, so after a failed search it holds the last
		/// entry's length; ParseName uses it only after a match.
		/// </summary>
		private int functionLength = - 1;
		
		/// <summary>
		/// Upper has only an upper limit, Equal has lower equal to upper, Lower has only a lower
		/// limit; the two range kinds record whether the lower bound came first (lo &lt; expr &lt;
		/// hi) or the upper one (hi &gt; expr &gt; lo).
		/// </summary>
		internal const int ConstraintKindUpper = 0;
		
		internal const int ConstraintKindEqual = 1;
		
		internal const int ConstraintKindLower = 2;
		
		internal const int ConstraintKindRangeLowerFirst = 3;
		
		internal const int ConstraintKindRangeUpperFirst = 4;
		
		/// <summary>
		/// Stays -99 until ParseConstraint picks a kind.
		/// </summary>
		private int constraintKind = - 99;
		
		private bool linearized;
		
		/// <summary>
		/// Bounds read from the constraint text; int.MinValue and int.MaxValue mark a side with no
		/// bound.
		/// </summary>
		private double lowerLimit;
		
		private double upperLimit;
		
		/// <summary>
		/// The limits minus the constant term of the linear form, set by TryLinearize.
		/// </summary>
		private double lowerLinearBound;
		
		private double upperLinearBound;
		
		/// <summary>
		/// Unread rest of a list bound; each NextLowerValue or NextUpperValue read consumes one
		/// number from the front.
		/// </summary>
		private String lowerText = "";
		
		private String upperText = "";
		
		/// <summary>
		/// True when that bound is a list that ReparseSides should advance.
		/// </summary>
		private bool lowerIsList;
		
		private bool upperIsList;
		
		/// <summary>
		/// Separators plus one in the last bound text read, as CountTerms counts them.
		/// </summary>
		private int listTermCount = 1;
		
		/// <summary>
		/// Terms consumed so far; a pair of list bounds read together counts once.
		/// </summary>
		private int parsedTermCount = 0;
		
		/// <summary>
		/// Fixed seed, so rand() gives the same sequence in each new parser instance.
		/// </summary>
		private System.Random random = new System.Random(1352452);
		
		//Do not include "or", "pi", or "e" in the function table since they are dealt with differently
		private FunctionEntry[] functions;
		
		/// <summary>
		/// Names found in name-collection mode, in order of appearance; each ParseNames call
		/// appends to this list.
		/// </summary>
		internal System.Collections.Generic.List<String> collectedNames = new System.Collections.Generic.List<string>();
		
		/// <summary>
		/// Name-collection mode keeps the case, allows ':' in numbers, records identifier-like runs
		/// instead of resolving them and skips the stack-depth check.
		/// </summary>
		private bool collectingNames;
		
		/// <summary>
		/// A variable opcode carries getID, and this class uses that ID as a position in this list
		/// and in a Solution.
		/// </summary>
		internal System.Collections.Generic.List<COptQuestVariable> variables;

		/// <summary>
		/// The table is in descending order of name length. StartsWithFunction takes the first
		/// entry that is a prefix, so 'sinh' wins over 'sin', 'log10' over 'log' and 'sumproduct'
		/// over 'sum'; IsKnownName stops at the first entry shorter than the name. Arity -1 marks a
		/// variadic function whose argument count is pushed as a constant.
		/// </summary>
		private void  InitFunctions()
		{
			functions = new FunctionEntry[]{new FunctionEntry(this, "sumproduct", - 1, FunctionSumProduct), new FunctionEntry(this, "average", - 1, FunctionAverage), new FunctionEntry(this, "floor", 1, FunctionFloor), new FunctionEntry(this, "atan2", 2, FunctionAtan2), new FunctionEntry(this, "log10", 1, FunctionLog10), new FunctionEntry(this, "array", - 1, FunctionArray), new FunctionEntry(this, "fmod", 2, FunctionFmod), new FunctionEntry(this, "sqrt", 1, FunctionSqrt), new FunctionEntry(this, "acos", 1, FunctionAcos), new FunctionEntry(this, "asin", 1, FunctionAsin), new FunctionEntry(this, "atan", 1, FunctionAtan), new FunctionEntry(this, "ceil", 1, FunctionCeil), new FunctionEntry(this, "sinh", 1, FunctionSinh), new FunctionEntry(this, "cosh", 1, FunctionCosh), new FunctionEntry(this, "tanh", 1, FunctionTanh), new FunctionEntry(this, "dtor", 1, FunctionDtor), new FunctionEntry(this, "rtod", 1, FunctionRtod), new FunctionEntry(this, "rand", 0, FunctionRand), new FunctionEntry(this, "abs", 1, FunctionAbs), new FunctionEntry(this, "cos", 1, FunctionCos), new FunctionEntry(this, "exp", 1, FunctionExp), new FunctionEntry(this, "max", 2, FunctionMax), new FunctionEntry(this, "min", 2, FunctionMin), new FunctionEntry(this, "pow", 2, FunctionPow), new FunctionEntry(this, "sin", 1, FunctionSin), new FunctionEntry(this, "log", 1, FunctionLog), new FunctionEntry(this, "tan", 1, FunctionTan), new FunctionEntry(this, "sum", - 1, FunctionSum)};
		}

		internal EquationParser2(SearchEngine def)
		{
			if (!functionsInitialized)
			{
				InitFunctions();
				functionsInitialized = true;
			}

			// All three arrays start with 100 slots, the same value the capacity fields hold.
			opcodes = new int[constantCapacity];
			constants = new double[constantCapacity];
			valueStack = new double[constantCapacity];

			constantCapacity = 100;
			opcodeCapacity = 100;
			stackCapacity = 100;
			
			engine = def;
			variables = engine.GetVariables();
		}

		private void  SetConstraintKind(int type)
		{
			constraintKind = type;
		}
		
		internal virtual int GetConstraintKind()
		{
			return constraintKind;
		}
		
		internal virtual void  SetLinearized(bool type)
		{
			linearized = type;
		}
		
		internal virtual bool IsLinearized()
		{
			return linearized;
		}
		
		internal virtual int GetErrorCode()
		{
			return errorCode;
		}
		
		internal virtual String GetErrorFragment()
		{
			return errorFragment;
		}
		
		internal virtual int GetListTermCount()
		{
			return listTermCount;
		}
		
		internal virtual int GetParsedTermCount()
		{
			return parsedTermCount;
		}
		
		/// <summary>
		/// Runs the parser in name-collection mode and returns the shared list, now ending with the
		/// names found in Equation; whether the parse succeeded is not reported.
		/// </summary>
		internal System.Collections.Generic.List< String> ParseNames(String Equation)
		{
			collectingNames = true;
			Parse(Equation);
			return collectedNames;
		}

		
		/// <summary>
		/// Normal mode: the text is lower-cased and names resolve to variables, functions, pi or e.
		/// On success the program is ready for Evaluate; on failure GetErrorCode and
		/// GetErrorFragment describe the error.
		/// </summary>
		internal virtual bool ParseExpression(String Equation)
		{
			collectingNames = false;
			return Parse(Equation);
		}

		
		/// <summary>
		/// Resets every parse pointer and consumes the text term by term. Only the first top-level
		/// term may be a unary minus, so a later '-' at the top level is subtraction.
		/// </summary>
		private bool Parse(String Equation)
		{
			CultureInfo orgCulture = null;
			// Double.TryParse in ParseNumber uses the current culture, so English-only mode
			// switches it for the length of the parse.
			if (engine.UseEnglishOnly)
			{
				orgCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
				System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
			}
			try
			{
				stackPointer = - 1;
				arrayCounter = - 1;
				arrayCount = - 1;
				opcodePointer = - 1;
				constantPointer = - 1;
				parenDepth = 0;
				errorCode = 0;
				errorFragment = "";
				if (Equation.Length <= 0)
				{
					errorCode = ErrorEmptyEquation;
					return false;
				}
				
				// Normal parsing lower-cases everything, which makes variable, function and
				// constant names case-insensitive because MatchingVariable lower-cases the labels
				// too; name mode keeps the text as typed.
				if (collectingNames)
					remaining = Equation;
				else
					remaining = Equation.ToLower();
				
				remaining = remaining.Trim();				
				bool unaryAllowed = true;
				while (remaining.Length > 0)
				{
					// A failing step may leave errorFragment empty, so the unparsed rest is
					// reported instead.
					if (!ParseTerm(unaryAllowed, 0))
					{
						if (errorFragment.Length == 0)
							errorFragment = remaining;
						return false;
					}
					unaryAllowed = false;
				}
				
				// In name mode only success matters, so the depth check is skipped.
				if (collectingNames == true)
					return true;
				
				// A program made only of constants, such as '2 3', leaves one value per constant.
				// Each constant adds 1 to the depth, so stackPointer equals opcodePointer here,
				// and copying the last opcode into slot 0 makes Evaluate return that last constant
				// (3) from valueStack[0].
				if (stackPointer != 0)
				{
					// all opcodes are constants
					bool allConstants = true;
					for (int i = 0; i <= opcodePointer; i++)
					{
						if (((opcodes[i] & ConstantFlag) == 0))
							allConstants = false;
					}
					if (allConstants)
					{
						opcodes[0] = opcodes[stackPointer];
						stackPointer = 0;
					}
				}
				
				// Depth 0 means the program leaves exactly one value on the stack.
				if (stackPointer == 0)
					return true;
				
				// Any other depth fails, such as 1 for 'x y' when both are variables, which pushes
				// two values.
				errorCode = ErrorGrammar;
				
				if (errorFragment.Length == 0)
					errorFragment = remaining;
				return false;
			}
			catch (COptQuestException ex)
			{
				throw ex;
			}
			finally
			{
				// Restores the caller's culture whether the parse returned or threw.
				if (engine.UseEnglishOnly)
				{
					System.Threading.Thread.CurrentThread.CurrentCulture = orgCulture;
				}
			}
		}
		
		// ----------------------------------------------------------------------------------------
		// takes the first number in the equation and pushes on the stack 
		// and removes from the equation
		// ----------------------------------------------------------------------------------------
		
		private bool ParseNumber()
		{
			// Consumes the longest run of digits, decimal separators and exponent markers at the
			// front of remaining, parses it as a double and emits a constant opcode.
			char ch;
			
			System.Text.StringBuilder num = new System.Text.StringBuilder();
			ch = remaining[0];
			bool colon = false;
			while (System.Char.IsDigit(ch) || Localization.IsDecimalSeparator(ch) || ch == 'e' || (ch == ':' && collectingNames))
			{
				if (ch == ':')
					colon = true;
				// 'e' counts as an exponent only when followed by '-' or a digit, and both
				// characters are then taken together so the '-' is not read as an operator. '2e-3'
				// gives 0.002, while in '2e+3' or '2exp(1)' the 'e' ends the number.
				if (ch == 'e')
				{
					if (remaining.Length <= 1)
						break; // reached end of equation, not an exponent
					char nxt = remaining[1];
					if (nxt != '-' && !(System.Char.IsDigit(nxt)))
						break;
					else
					{
						num.Append(ch);
						num.Append(nxt);
						remaining = remaining.Substring(2);
					}
				}
				else
				{
					num.Append(ch);
					remaining = remaining.Substring(1);
				}
				if (remaining.Length == 0)
				{
					// A NUL character ends the loop and, not being a letter or bracket, prevents
					// the implicit '*' below.
					ch = '\x0000';
					break;
				}
				ch = remaining[0];
			}
			// In name mode a digit run containing ':' is recorded as a name and emits variable
			// opcode 0 in place of a constant.
			if (collectingNames & colon)
			{
				collectedNames.Add(num.ToString());
				EmitOpcode(VariableFlag, 1);
			}
			else
			{
				// a number that does not read as one fails here (ParseValue would read it again, with no end)
				double value;
				if (!System.Double.TryParse(num.ToString(), out value))
				{
					errorCode = ErrorGrammar;
					errorFragment = num.ToString();
					return false;
				}
				AddConstant(value);
				
				// Implicit multiplication: a number directly followed by a letter or an opening
				// bracket gets a '*' inserted, so '2x' parses as 2*x and '3(a+b)' as 3*(a+b). A
				// space in between prevents this, since ch is then the space.
				if (Char.IsLetter(ch) || ch == '(' || ch == '[' || ch == '{')
					remaining = "*" + remaining;
				// The opcode refers to the constant just stored; +1 because it pushes one value.
				EmitOpcode(ConstantFlag + constantPointer, 1);
			}
			return true;
		}

		// *** Parse Operator ***
		
		private bool ParseOperator(char c, bool unary)
		{
			// Binary operators parse their right operand first and then emit the operator, so the
			// output is postfix: 'a-b' becomes a b -. The precedence passed to ParseTerm lets the
			// right operand absorb tighter operators. For '1+2*3' the '+' reads 2, ParseTerm sees
			// '*' and parses it, and the program is 1 2 3 * +.
			if ((c == '-') & unary)
			{
				// A leading minus becomes 0 minus the operand: '-x' emits 0 x -, reusing ordinary
				// subtraction.
				AddConstant(0);
				EmitOpcode(ConstantFlag + constantPointer, 1);
			}
			// Percent is postfix and takes no right operand: '50%' emits 50 0.01 * and evaluates
			// to 0.5.
			if (c == '%')
			{
				AddConstant(0.01);
				EmitOpcode(ConstantFlag + constantPointer, 1);
			}
			// '**' is an alias for '^'; one '*' is removed here and the other by the Substring
			// below.
			if (c == '*' && remaining.Length > 1 && remaining[1] == '*')
			{
				remaining = remaining.Substring(1);
				c = '^';
			}
			remaining = remaining.Substring(1);             // delete the operator character
			// Depth before the right operand, compared with the depth after it is parsed.
			int prevStack = stackPointer;
			// Precedence is 1 for + and -, 2 for * / ^, and -1 for %, which skips the operand
			// step. The right operand is a single term at this precedence, so '1-2-3' groups as
			// (1-2)-3 because the second '-' is left to the caller, while '2^3^2' groups to the
			// right because ParseTerm at precedence 2 takes a following '^'.
			int precedence = 0;
			if (c == '+' || c == '-')
				precedence = 1;
			if (c == '*' || c == '/' || c == '^')
				precedence = 2;
			if (c == '%')
				precedence = - 1;
			
			if (precedence >= 0)
			{
				// get the right operand 
				if (!ParseTerm(true, precedence))
					return false;
				// The right operand must add exactly one value; an operand that is only a ')' or a
				// list separator leaves the depth unchanged and fails here.
				if (prevStack + 1 != stackPointer)
				{
					errorCode = ErrorGrammar;
					return false;
				}
			}
			
			// Each binary operator pops two values and pushes one, hence the -1 depth change; '%'
			// reuses multiply (code 2) against the 0.01 pushed above.
			switch (c)
			{
				
				case '+': 
					EmitOpcode(OperatorFlag + 1, - 1);
					break;
				case '*': 
					EmitOpcode(OperatorFlag + 2, - 1);
					break;
				case '-': 
					EmitOpcode(OperatorFlag + 3, - 1);
					break;
				case '/': 
					EmitOpcode(OperatorFlag + 4, - 1);
					break;
				case '^': 
					EmitOpcode(OperatorFlag + 5, - 1);
					break;
				case '%': 
					// percentage: multiply by 0.01
					EmitOpcode(OperatorFlag + 2, - 1);  
					break;

				case ',': 
					break;

				case '.': 
					break;
			}
			return true;
		}
		
        // * start the SumProduct, Sum, Array and Average functions
        internal virtual bool ParseFunctionCall()
		{
			// Relies on functionName, functionArity and functionType from the StartsWithFunction
			// match that ParseName just made. Arguments are parsed as terms until the ')' closing
			// the call brings parenDepth back down; each argument must push one value, and
			// separators push none.
			int reqParams = functionArity;
			int kind = functionType;
			
			// Anything between the name and the '(' is skipped without checks.
			remaining = remaining.Substring(functionName.Length);            // delete function name
			if (remaining.Length == 0)
			{
				errorCode = ErrorTrailingToken;
				errorFragment = functionName;
				return false;
			}
			while (remaining[0] != '(')
			{
				remaining = remaining.Substring(1);
				if (remaining.Length == 0)
				{
					errorCode = ErrorMissingBracket;
					errorFragment = functionName;
					return false;
				}
			}
			remaining = remaining.Substring(1);             // remove '(', prepare to read first parameter
			
			// Nested brackets raise and lower parenDepth in between; the loop ends when the ')'
			// matching this call returns it to startDepth.
			int startDepth = parenDepth;
			parenDepth++;
			bool unary = true;
			int stackBegin = stackPointer;
			while (parenDepth > startDepth)
			{
				if (!ParseTerm(unary, 0))
					return false;
				if (parenDepth == startDepth)
					break;
				//end of function
				if (remaining.Length == 0)
				{
					errorCode = ErrorNoDelimiter;
					errorFragment = functionName;
					return false;
				}
				unary = false;  //the first is unary but the next may not be
				if (lastWasSeparator)        //after a list separator
					unary = true;
			}
			
			
			// A fixed-arity function must have pushed exactly its arity: 'max(1)' pushes 1 against
			// 2 and fails.
			if ((reqParams != - 1) && (stackBegin + reqParams != stackPointer))
			{
				errorCode = ErrorGrammar;
				errorFragment = functionName;
				return false;
			}
			
			bool needsParamCount = false;
			// A variadic function gets its argument count pushed as a constant ahead of its opcode
			// so ApplyFunction knows how many values to take. For 'sum(a,b,c)' the program is a b
			// c 3 sum; the depth rose by 4, and changeStack below is 1-3-1 = -3, which leaves one
			// value.
			if (reqParams == - 1)
			{
				needsParamCount = true;
				reqParams = stackPointer - stackBegin;
				AddConstant(reqParams);
				EmitOpcode(ConstantFlag + constantPointer, 1);
			}
			
			// Counts array() calls across the whole formula so Evaluate can size arraySizes.
			if (kind == FunctionArray)
				arrayCount++;
			
			// Net depth change: the function consumes its arguments, plus the count if one was
			// pushed, and leaves one result. rand, with arity 0, gives +1 and a one-argument
			// function gives 0.
			int changeStack = 1 - reqParams;
			if (needsParamCount)
				changeStack--;
			EmitOpcode(FunctionFlag + kind, changeStack);
			return true;
		}
		
		// * parses functions and variables
		
		private bool ParseName(char c)
		{
			// Candidates are the longest matching variable, a built-in function, 'pi' and 'e'. A
			// variable or function wins only if it is strictly longer than the rivals it is
			// compared with, so a variable named 'pi' still yields the constant pi, while a
			// variable named 'e' beats the constant e. A variable and a function of equal length,
			// such as a variable 'sin', pass neither of the first two tests and, unless pi or e
			// applies, fail as an unknown name.
			int functionNameLength = 0;
			int varLength = 0;
			int collectedNameLength = 0;
			int piLength = 0;
			int eLength = 0;
			COptQuestVariable tempV = null;
			tempV = MatchingVariable;
			if (tempV != null)
				varLength = tempV.GetName().Length;
			// In name mode functions, pi and e are not looked up, so every identifier, function
			// names included, is recorded.
			if (collectingNames)
			{
				if (varLength <= 0)
				{
					// Scans the raw name from a copy of remaining: identifier characters,
					// brackets, braces, quotes and a few symbols, plus any character while a
					// bracket, brace or quote is open. After a ':' inside parentheses, spaces are
					// also taken as part of the name. The length found is used below to cut the
					// same text from remaining.
					int bracketCount = 0, braceCount = 0;
					bool q = false, space = false;
					String equation = remaining;
					System.Text.StringBuilder name = new System.Text.StringBuilder();
					while (System.Char.IsLetter(c) || System.Char.IsDigit(c) || Localization.IsDecimalSeparator(c) || c == '\'' || c == ']' || c == '}' || c == '[' || c == '{' || c == ':' || c == '_' || c == '!' || c == '$' || c == '|' || (((bracketCount > 0 || braceCount > 0) | q) || (c == ' ' & space)))
					{
						if (c == '[')
							bracketCount++;
						if (c == ']')
							bracketCount--;
						if (c == '{')
							braceCount++;
						if (c == '}')
							braceCount--;
						if (c == '\'')
							q = !q;
						if (c == ':' && parenDepth > 0)
							space = true;
						
						name.Append(c);
						// At the last character the loop appends it and stops, since there is no
						// next character to read.
						if (equation.Length <= 1)
							break;
						equation = equation.Substring(1);
						c = equation[0];
					}
					collectedNames.Add(name.ToString());
					collectedNameLength = name.Length;
				}
				else
				{
					collectedNames.Add(tempV.GetName());
				}
			}
			else
			{
				if (StartsWithFunction(remaining))
					functionNameLength = functionLength;
				if (StartsWithPi(remaining))
					piLength = 2;
				if (StartsWithE(remaining))
					eLength = 1;
			}

			// The variable opcode carries getID, and remaining is cut by the name's length.
			if (varLength > functionNameLength && varLength > piLength)
			{
				EmitOpcode(VariableFlag + tempV.getID(), 1);
				remaining = remaining.Substring(varLength);
			}
			else if (functionNameLength > varLength && functionNameLength > piLength)
			{
				return ParseFunctionCall();
			}
			else if (piLength > 0)
			{
				// Exactly two characters are consumed, so in 'pix' the 'x' is left for the next
				// term.
				remaining = remaining.Substring(2);
				//push pi
				AddConstant(3.14159265358979d);
				EmitOpcode(ConstantFlag + constantPointer, 1);
			}
			else if (eLength > 0)
			{
				remaining = remaining.Substring(1);
				//push e
				AddConstant(2.71828182845905d);
				EmitOpcode(ConstantFlag + constantPointer, 1);
			}
			else if (collectedNameLength > 0)
			{
				EmitOpcode(VariableFlag, 1);
				remaining = remaining.Substring(collectedNameLength);
			}
			else
			{
				errorCode = ErrorUnknownName;
				errorFragment = remaining;
				return false;
			}
			return true;
		}
		
		// ----------------------------------------------------------------------------------------
		// Main evaluation tree
		// ----------------------------------------------------------------------------------------
		
		private bool ParseTerm(bool unary, int precedence)
		{
			// Parses one item from remaining and emits its opcodes: a number, a name, a bracketed
			// name, an operator with its operand, a parenthesised group, a ')' or a list
			// separator. The precedence argument is that of the operator whose right operand is
			// being read; the block after the switch uses it to decide what else to take before
			// returning.
			lastWasSeparator = false;
			remaining = remaining.Trim();
			if (remaining.Length == 0)
			{
				errorCode = ErrorPrematureEnd;
				errorFragment = remaining;
				return false;
			}
			
			char ch = remaining[0];
			if (System.Char.IsDigit(ch) || Localization.IsDecimalSeparator(ch))
			{
				if (!ParseNumber())
					return false;
			}
			else if (System.Char.IsLetter(ch) || ch == '$' || ch == ':')
			{
				if (!ParseName(ch))
					return false;
			}
			else
			{
				switch (ch)
				{
					// A name beginning with '[', '{' or a quote is first tried whole, which
					// matches a variable whose name includes the mark or, in name mode, scans up
					// to the closing mark. Otherwise the opening mark is dropped, the inner name
					// is parsed, and one closing ']', '}' or quote is required; any of the three
					// closes any opener.
					case '[': case '{': case '\'': 
						if (ParseName(ch))
							break; 
						
						remaining = remaining.Substring(1);
						if ((remaining.Length <= 0))
							return false;
						ch = remaining[0];
						if (!ParseName(ch))
							return false;
						
						if ((remaining.Length <= 0))
							return false;
						ch = remaining[0];
						switch (ch)
						{
							
							case ']':  case '}':  case '\'': 
								remaining = remaining.Substring(1);
								break;
							
							default: 
								errorCode = ErrorMissingEndSign;
								return false;
						}
						break;
					
					case '-':  case '+':  case '/':  case '*':  case '^':  case '%': 
						if (ParseOperator(ch, unary))
							break; 
						return false;
					
					// A group is parsed like a function call without a function: terms until the
					// matching ')' restores parenDepth. Each term in it adds to the depth, which
					// Parse checks at the end.
					case '(': 
						remaining = remaining.Substring(1);
						int startDepth = parenDepth;
						parenDepth++;
						bool unaryAllowed = true; //unary allowed on the first term
						while (parenDepth > startDepth)
						{
							if (!ParseTerm(unaryAllowed, 0))
								return false; 
							if (parenDepth == startDepth)
								break;
							if ((remaining.Length == 0))
							{
								errorCode = ErrorParenMismatch;
								return false;
							}
							unaryAllowed = false;
						}
						break;
					// Only lowers the depth; the loop in the '(' case or in ParseFunctionCall that
					// raised it sees the change and stops.
					case ')': 
						remaining = remaining.Substring(1);
						parenDepth--;
						break;
					
					default: 
						// A list separator pushes nothing; it only splits function arguments.
						if (Localization.IsListSeparator(ch))
						{
							remaining = remaining.Substring(1);
							lastWasSeparator = true;
							break;
						}
						return false;

				}
			}
			
			{
				remaining = remaining.Trim();
				// At precedence 1 a following * / or ^ is parsed before returning, at precedence 2
				// only a following ^ or **, and at 0 nothing more, which leaves later operators to
				// the caller's loop. With '+' then '2*4' pending, the '*' and the 4 are taken
				// here, so 2*4 is complete before the '+' is emitted.
				if (precedence == 1)
				{
					if (remaining.Length > 0 && (remaining[0] == '*' || remaining[0] == '/' || remaining[0] == '^'))
						if (!ParseTerm(false, precedence))
							return false;
				}
				else if (precedence == 2)
				{
					if (remaining.Length >= 2)
					{
						if ((remaining[0] == '*' && remaining[1] == '*') || remaining[0] == '^')
							if (!ParseTerm(false, precedence))
								return false;
					}
				}
			}
			return true;
		}

		// *** Get Variable and Constant ***
		
		private COptQuestVariable MatchingVariable
		{
			get
			{
				// Returns the variable whose name is the longest prefix of remaining, or null.
				// Labels are lower-cased in normal mode to match the lower-cased text. With
				// variables 'x' and 'x1' and the text 'x1+2', both match and 'x1' is chosen;
				// variables with empty names are skipped.
				int matchingLength = 0;
				COptQuestVariable matchingControlObject = null;
				
				foreach(COptQuestVariable control in variables)
				{
					String controlLabel = control.GetName();
					if (!collectingNames)
						controlLabel = controlLabel.ToLower();
					int controlLen = controlLabel.Length;
					if (controlLen != 0)
					{
						int equationLen = remaining.Length;
						if (controlLen <= equationLen && controlLabel.Equals(remaining.Substring(0, (controlLen) - (0))))
						{
							if (controlLen > matchingLength)
							{
								matchingControlObject = control;
								matchingLength = controlLen;
							}
						}
					}
				}
				return matchingControlObject;
			}
			
		}
		
		// ----------------------------------------------------------------------------------------
		// search for built-in functions.
		// ----------------------------------------------------------------------------------------
		
		internal virtual bool IsKnownName(String vName)
		{
			// Tells whether a name is reserved: a built-in function, 'or', 'pi' or 'e'. The early
			// return on a shorter entry depends on the descending length order of the table; a
			// 12-letter name returns false at the first entry.
			int pointers = vName.Length;
			
			for (int i = 0; i < functions.Length; i++)
			{
				if (functions[i].nameLength < pointers)
				{
					return false;
				}
				else if (functions[i].nameLength == pointers)
				{
					if (vName.Equals(functions[i].name))
					{
						return true;
					}
				}
			}
			if (vName.Equals("or"))
				return true;
			if (vName.Equals("pi"))
				return true;
			if (vName.Equals("e"))
				return true;
			return false;
		}

		
		/// <summary>
		/// Prefix test on lower-cased text; ParseName gives it priority over a variable of the same
		/// length.
		/// </summary>
		private bool StartsWithPi(String equation)
		{
			if (equation.Length < 2)
				return false;
			if (equation.Substring(0, (2) - (0)).Equals("pi"))
				return true;
			return false;
		}
		
		/// <summary>
		/// Matches any text starting with 'e'; ParseName uses it only after variable, function and
		/// pi have not matched.
		/// </summary>
		private bool StartsWithE(String equation)
		{
			if (equation.Length < 1)
				return false;
			if (equation.Substring(0, (1) - (0)).Equals("e"))
				return true;
			return false;
		}
		
		/// <summary>
		/// Scans the table in order and records the first entry whose name is a prefix of the text,
		/// for ParseFunctionCall to use. Because longer names come first, 'sinh(x)' picks sinh, not
		/// sin. No '(' is required here; ParseFunctionCall looks for it.
		/// </summary>
		private bool StartsWithFunction(String equation)
		{
			int equationLength = equation.Length;
			for (int i = 0; i < functions.Length; i++)
			{
				functionLength = functions[i].nameLength;
				if (functionLength <= equationLength)
				{
					if (equation.Substring(0, (functionLength) - (0)).Equals(functions[i].name))
					{
						functionName = functions[i].name;
						functionArity = functions[i].arity;
						functionType = functions[i].kind;
						return true;
					}
				}
			}
			return false;
		}
		
		/// <summary>
		/// Largest absolute value among the constants that opcodes reference, or 0 if there are
		/// none. It includes constants the parser adds itself: the 0 of a unary minus, the 0.01 of
		/// '%', pi, e and the argument counts of variadic functions.
		/// </summary>
		internal virtual double GetMaxConstant()
		{
			int formulaID;
			double maxConstant = 0.0;
			for (int index = 0; index <= opcodePointer; index++)
			{
				if ((opcodes[index] & ConstantFlag) > 0)
				{
					formulaID = opcodes[index] & ~ConstantFlag;
					if (System.Math.Abs(constants[formulaID]) > maxConstant)
						maxConstant = System.Math.Abs(constants[formulaID]);
				}
			}
			return maxConstant;
		}

		/// <summary>
		/// Runs the postfix program once on a fresh stack and returns the bottom value, which for a
		/// program that passed Parse is the only one left. Constants come from the table, variables
		/// from sol by ID, or 0 when sol is null, which is how ParseValue evaluates constant
		/// expressions. Monitor locks are re-entrant, so the inner lock on the same object does not
		/// block.
		/// </summary>
		internal virtual double Evaluate(Solution sol)
		{
			lock (this)
			{
				CultureInfo orgCulture = null;
				try
				{
					int formulaID;
					
					lock (this)
					{
						if (engine.UseEnglishOnly)
						{
							orgCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
							System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
						}
						// One slot per parsed array() call plus one extra; null when the formula
						// has none.
						if (arrayCount >= 0)
							arraySizes = new double[arrayCount + 2];
						else
							arraySizes = null;
						// Resetting the depth lets Evaluate run right after Parse, which left
						// stackPointer at 0.
						stackPointer = - 1;
						for (int i = 0; i <= opcodePointer; i++)
						{
							if ((opcodes[i] & ConstantFlag) > 0) //constant
							{
								formulaID = opcodes[i] & ~ConstantFlag;
								Push(constants[formulaID]);
							}
							else if ((opcodes[i] & VariableFlag) > 0) //variable
							{
								formulaID = opcodes[i] & ~VariableFlag;
								if (sol != null)
									Push(sol.getVariableValue(formulaID));
								else
									Push(0.0);
							}
							else if ((opcodes[i] & FunctionFlag) > 0) //function
							{
								formulaID = opcodes[i] & ~FunctionFlag;
								ApplyFunction(formulaID);
							}
							else if ((opcodes[i] & OperatorFlag) > 0) //standard operators
							{
								formulaID = opcodes[i] & ~OperatorFlag;
								// The right operand is on top, so for 'a-b' the stack holds a then
								// b and the result is next-to-last minus last.
								double doubleArrayLastElement = Pop();
								double doubleArrayNextToLast = Pop();
								switch (formulaID)
								{
									
									case 1:  //+
										Push(doubleArrayNextToLast + doubleArrayLastElement);
										break;
									
									case 2:  //* 
										Push(doubleArrayNextToLast * doubleArrayLastElement);
										break;
									
									case 3:  //-
										Push(doubleArrayNextToLast - doubleArrayLastElement);
										break;
									
									case 4: // /
										Push(doubleArrayNextToLast / doubleArrayLastElement);
										break;
									
									case 5:  //^
										Push(System.Math.Pow(doubleArrayNextToLast, doubleArrayLastElement));
										break;
								}
							}
						}
						return valueStack[0];
					}
				}
				catch (COptQuestException ex)
				{
					throw ex;
				}
				finally
				{
					if (engine.UseEnglishOnly)
					{
						System.Threading.Thread.CurrentThread.CurrentCulture = orgCulture;
					}
				}
			}
		}
		
		/// <summary>
		/// One-argument functions overwrite the top in place, which matches the zero depth change
		/// recorded at parse time. Two-argument functions pop the right argument, then the left, so
		/// pow(a,b) is a to the power b and atan2(y,x) passes y first.
		/// </summary>
		private void  ApplyFunction(int function)
		{
			try
			{
				switch (function)
				{
					
					case FunctionAbs: //"abs"
						ReplaceTop(System.Math.Abs(Peek));
						break;
					
					case FunctionSqrt: //"sqrt": 
						ReplaceTop(System.Math.Sqrt(Peek));
						break;
					
					case FunctionSin: //"sin"
						ReplaceTop(System.Math.Sin(Peek));
						break;
					
					case FunctionCos: //"cos"
						ReplaceTop(System.Math.Cos(Peek));
						break;
					
					case FunctionExp: //"exp"
						ReplaceTop(System.Math.Exp(Peek));
						break;
					
					case FunctionFloor: //"floor"
						ReplaceTop(System.Math.Floor(Peek));
						break;
					
					case FunctionAcos: //"acos"
						ReplaceTop(System.Math.Acos(Peek));
						break;
					
					case FunctionAsin: //"asin"
						ReplaceTop(System.Math.Asin(Peek));
						break;
					
					case FunctionAtan: //"atan"
						ReplaceTop(System.Math.Atan(Peek));
						break;
					
					case FunctionCeil: //"ceil"
						ReplaceTop(System.Math.Ceiling(Peek));
						break;
					
					case FunctionDtor: //"dtor"
						ReplaceTop(0.017453292519943278 * Peek);
						break;
					
					case FunctionRtod: //"rtod"
						ReplaceTop(57.29577951308238 * Peek);
						break;
					
					case FunctionLog10: // log 10
						// Base-10 logarithm by change of base: log10(1000) = ln 1000 / ln 10 = 3,
						// up to rounding.
						ReplaceTop(System.Math.Log(Peek) / System.Math.Log(10));
						break;
					
					case FunctionLog: // log e
						ReplaceTop(System.Math.Log(Peek));
						break;
					
					case FunctionTan: //"tan"
						ReplaceTop(System.Math.Tan(Peek));
						break;
					
					case FunctionSinh: // sinh(x) = .5*(exp(x)-exp(-x))

						double x = Peek;
						ReplaceTop(.5 * (System.Math.Exp(x) - System.Math.Exp(- x)));
						break;
					
					case FunctionCosh: // cosh(x) = .5*(exp(x)+exp(-x))
						double x2 = Peek;
						ReplaceTop(.5 * (System.Math.Exp(x2) + System.Math.Exp(- x2)));
						break;
					
					case FunctionTanh: // tanh(x) = (exp(x)-exp(-x))/(exp(x)+exp(-x))
						double x3 = Peek;
						ReplaceTop((System.Math.Exp(x3) - System.Math.Exp(- x3)) / (System.Math.Exp(x3) + System.Math.Exp(- x3)));
						break;
					
					case FunctionPow: //"pow"
						double x4 = Pop();
						double x5 = Pop();
						Push(System.Math.Pow(x5, x4));
						break;
					
					case FunctionMin: //min
						double x6 = Pop();
						double x7 = Pop();
						Push(System.Math.Min(x7, x6));
						break;
					
					case FunctionMax: //"max"
						double x8 = Pop();
						double x9 = Pop();
						Push(System.Math.Max(x9, x8));
						break;
					
					case FunctionAtan2: //"atan2"
						double x10 = Pop();
						double x11 = Pop();
						Push(System.Math.Atan2(x11, x10));
						break;
					// IEEERemainder rounds the quotient to the nearest integer, so fmod(5,3) gives
					// 5 - 3*2 = -1; the result can be negative for positive inputs.
					case FunctionFmod: //"fmod" IEEE remainder
						double x12 = Pop();
						double x13 = Pop();
						Push(System.Math.IEEERemainder(x13, x12));
						break;  
					
					// Each call advances the instance's seeded generator, so two evaluations of
					// the same formula give different values.
					case FunctionRand: /* Uniformly distributed random number between 0-1*/
						Push(random.NextDouble());
						break;
					
					// Each argument is expected to be an array(...) call: the count pushed by
					// ParseFunctionCall must equal the number of sizes recorded since the last
					// reset, and all sizes must agree. It then pops size values per argument,
					// filling dims from the last argument backwards, and sums the elementwise
					// products. For sumproduct(array(1,2),array(3,4)) the stack holds 1 2 3 4;
					// dims[0] gets 4,3 and dims[1] gets 2,1, giving 4*2 + 3*1 = 11, the same as
					// 1*3 + 2*4.
					case FunctionSumProduct:
						int dimCount = (int) Pop();
						
						//Check if all are same size, and if not give error
						if ((dimCount != (arrayCounter + 1)))
						{
							throw new COptQuestException(- 10000, "Arrays are not the same length");
						}
						else
						{
							int size = - 1;
							for (int i = 0; i <= arrayCounter; i++)
							{
								int currSize = (int) arraySizes[i];
								if ((size != - 1) && size != currSize)
								{
									throw new COptQuestException(- 11063, "Arrays are not the same length");
								}
								else
								{
									size = currSize;
								}
							}
							arrayCounter = - 1; //Reset the counter now that we are done with the array counting
							
							double[][] dims = new double[dimCount][];
							
							//Create an array of correct size
							for (int i = 0; i < dimCount; i++)
							{
								dims[i] = new double[size];
							}
							
							//Load the values
							for (int i = 0; i < dimCount; i++)
							{
								for (int j = 0; j < size; j++)
								{
									dims[i][j] = Pop();
								}
							}
							
							double sumOfProducts = 0.00;
							
							//Now compute Sum(a*b*...)
							for (int j = 0; j < size; j++)
							{
								double myVal = 1.0;
								
								//Iterate over dims
								for (int i = 0; i < dimCount; i++)
								{
									myVal = myVal * dims[i][j];
								}
								sumOfProducts = sumOfProducts + myVal;
							}
							
							//push the result back on the stack
							Push(sumOfProducts);
						}
                        break;  
					
					// The popped count counts each argument once, but an array argument left all
					// its elements on the stack, so size minus 1 is added per recorded array. For
					// sum(1, array(2,3,4)) the count is 2, the array recorded 3, readCount becomes
					// 4 and the values 4, 3, 2 and 1 sum to 10; average gives 10/4 = 2.5.
					// average() with no arguments yields 0/0, which is NaN.
					case FunctionSum: //"sum"
					case FunctionAverage: //average
						int readCount = (int) Pop();
						for (int i = 0; i <= arrayCounter; i++)
						{
							readCount = readCount + (int) (arraySizes[i] - 1);
						}
						arrayCounter = - 1;
						
						double sum = 0.0;
						//Now we just iterate and read all values that have been computed
						for (int i = 0; i < readCount; i++)
						{
							sum = sum + Pop();
						}
						if (function == FunctionAverage)
						{
							sum = sum / (double) readCount;
						}
						Push(sum);
						break; 
					
					// Pops its count and records it in the next arraySizes slot, but leaves the
					// elements on the stack for the enclosing Sum, Average or SumProduct.
					case FunctionArray:  //Start array notation
						int arraySize = (int) Pop();
						arrayCounter++;
						if (arrayCounter < 0 || arrayCounter > arrayCount)
						{
							throw new COptQuestException(- 11001, 0, constraintExpression);
						}
						else
						{
							arraySizes[arrayCounter] = arraySize;
							break;
						}
				}
			}
			catch (COptQuestException qee)
			{
				throw qee;
			}
		}
		
		/// <summary>
		/// Report the flags ParseConstraint sets when a part holds a list separator or a
		/// parenthesis.
		/// </summary>
		internal virtual bool HasLeftSeparator()
		{
			return leftHasListSeparator;
		}
		
		internal virtual bool HasMiddleSeparator()
		{
			return middleHasListSeparator;
		}
		
		internal virtual bool HasRightSeparator()
		{
			return rightHasListSeparator;
		}
		
		/// <summary>
		/// Returns the expression text, or an empty string with errorCode set on error. The
		/// comparison is '&lt;' if the text has one, else '&gt;', else '='; an '=' right after it
		/// is skipped, so '&lt;=' and '&gt;=' are handled like '&lt;' and '&gt;'. Two comparisons
		/// make a range whose outer parts must be constants; with one, a constant side becomes the
		/// bound, and with no constant side the expression becomes left-(right) compared with 0.
		/// </summary>
		internal virtual System.String ParseConstraint(System.String Equation)
		{
			// Each side has no bound until the text sets one.
			lowerLimit = System.Int32.MinValue;
			upperLimit = System.Int32.MaxValue;
			lowerLinearBound = System.Int32.MinValue;
			upperLinearBound = System.Int32.MaxValue;
			listTermCount = 1;
			parsedTermCount = 0;
			lowerIsList = false;
			upperIsList = false;
			constraintExpression = "";
			
			char ch;
			CultureInfo orgCulture = null;
			if (engine.UseEnglishOnly)
			{
				orgCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
				System.Threading.Thread.CurrentThread.CurrentCulture = englishCulture;
			}
			try
			{
				Equation = Equation.Trim();
				Equation = Equation.ToLower();
				
				// strip enclosing parentheses
				while (Equation.Length > 0 && (Equation[0] == '(' && Equation[Equation.Length - 1] == ')'))
				{
					// The outer pair is removed only if the first '(' is closed by the last ')':
					// in '(a)+(b)' the count reaches 0 at the first ')' and stripping stops, while
					// '((x<3))' loses both pairs.
					int count = 1;
					for (int i = 1; i < Equation.Length - 1; i++)
					{
						if (Equation[i] == ')')
							count--;
						if (Equation[i] == '(')
							count++;
						if (count <= 0)
							break;
					}
					if (count <= 0)
						break;
					Equation = Equation.Substring(1, (Equation.Length - 1) - (1));
				}
				
				int firstIndex = 0;
				int lastIndex = Equation.Length - 1;
				
				// A comparison at either end would leave one side empty, so it is rejected before
				// splitting.
				if (Equation[firstIndex] == '=' || Equation[firstIndex] == '<' || Equation[firstIndex] == '>')
				{
					errorCode = ErrorLeadingOperator;
					return constraintExpression;
				}
				
				if (Equation[lastIndex] == '=' || Equation[lastIndex] == '<' || Equation[lastIndex] == '>')
				{
					errorCode = ErrorTrailingToken;
					return constraintExpression;
				}
				
				
				char op;
				if (Equation.IndexOf('<') >= 0)
					op = '<';
				else if (Equation.IndexOf('>') >= 0)
					op = '>';
				else if (Equation.IndexOf('=') >= 0)
					op = '=';
				else
				{
					errorCode = ErrorNoComparison;
					return constraintExpression;
				}
				
				// leftEnd is the last index before the first comparison, middleStart the first
				// after it and after any '=' that follows, and middleEnd the last index before a
				// second comparison. For '1 <= x+y < 5' the parts are '1 ', ' x+y ' and ' 5'.
				int exLen = Equation.Length;
				int leftStart = 0;
				int leftEnd = 0;
				for (int i = 0; i <= exLen - 1; i++)
				{
					if (Equation[i] == op)
					{
						leftEnd = i - 1;
						break;
					}
				}
				if (leftEnd > exLen - 1)
				{
					leftEnd = exLen - 1;
				}
				int middleStart = leftEnd + 2;
				if (middleStart <= exLen - 1 && Equation[middleStart] == '=')
					middleStart++;
				int middleEnd = exLen;
				for (int i = middleStart; i <= exLen - 1; i++)
				{
					if (Equation[i] == op)
					{
						middleEnd = i - 1;
						break;
					}
				}
				// With no second comparison middleEnd stays at exLen and is pulled back to the
				// last index, so middleEnd equals rightEnd exactly when there is a single
				// comparison.
				if (middleEnd > exLen - 2)
				{
					middleEnd = exLen - 1;
				}
				int rightStart = middleEnd + 2;
                if (rightStart <= exLen - 1 && Equation[rightStart] == '=')
					rightStart++;
				int rightEnd = exLen - 1;
				
				
				// range constraint: lo < expr < hi or hi > expr > lo
				if (middleEnd != rightEnd)
				{
					// Both outer parts must contain only digits, decimal separators, spaces, '-',
					// list separators, parentheses and an 'e' followed by '-' or a digit; '1e+3',
					// 'pi' or a variable there gives ErrorNonConstantBounds. A part with a
					// separator or parenthesis is a list, and its first term is read now.
					bool leftVarIsConstType = true;
					for (int i = leftStart; i <= leftEnd; i++)
					{
						ch = Equation[i];
						if (!Localization.IsDecimalSeparator(ch) && !(System.Char.IsWhiteSpace(ch)) && ch != '-' && !(System.Char.IsDigit(ch)) && !(Localization.IsListSeparator(ch)) && ch != '(' && ch != ')' && ch != 'e')
							leftVarIsConstType = false;
						else if (ch == 'e')
						{
							if (Equation.Length <= i + 1)
							{
								leftVarIsConstType = false;
							}
							else
							{
								char ne = Equation[i + 1];
								if (ne != '-' && !System.Char.IsDigit(ne))
								{
									leftVarIsConstType = false;
								}
							}
						}
						if (Localization.IsListSeparator(ch) || ch == '(' || ch == ')')
						{
							leftHasListSeparator = true;
						}
					}

					bool rightVarIsConstType = true;
					for (int i = rightStart; i <= rightEnd; i++)
					{
						ch = Equation[i];
						if (!Localization.IsDecimalSeparator(ch) && !(System.Char.IsWhiteSpace(ch)) && ch != '-' && !(System.Char.IsDigit(ch)) && !(Localization.IsListSeparator(ch)) && ch != '(' && ch != ')' && ch != 'e')
							rightVarIsConstType = false;
						else if (ch == 'e')
						{
							if (Equation.Length <= i + 1)
							{
								rightVarIsConstType = false;
							}
							else
							{
								char ne = Equation[i + 1];
								if (ne != '-' && !System.Char.IsDigit(ne))
								{
									rightVarIsConstType = false;
								}
							}
						}
						if (Localization.IsListSeparator(ch) || ch == '(' || ch == ')')
						{
							rightHasListSeparator = true;
						}
					}

					if (!leftVarIsConstType || !rightVarIsConstType)
					{
						errorCode = ErrorNonConstantBounds;
						return constraintExpression;
					}
					
					
					// With '<' the left part is the lower bound and the right part the upper: '0 <
					// x < 10' gives 0 and 10 with the expression ' x '.
					if (op == '<')
					{
						lowerIsList = leftHasListSeparator;
						System.String myS = Equation.Substring(leftStart, (leftEnd + 1) - (leftStart));
						if (lowerIsList)
						{
							listTermCount = CountTerms(myS);
							lowerText = myS;
							if (!NextLowerValue)
							{
								errorCode = ErrorDescriptor;
								return constraintExpression;
							}
						}
						else
						{
							lowerLimit = ParseValue(myS);
						}
						
						upperIsList = rightHasListSeparator;
						myS = Equation.Substring(rightStart, (rightEnd + 1) - (rightStart));
						if (upperIsList)
						{
							listTermCount = CountTerms(myS);
							upperText = myS;
							if (!NextUpperValue())
							{
								errorCode = ErrorDescriptor;
								return constraintExpression;
							}
						}
						else
						{
							upperLimit = ParseValue(myS);
						}
						
						constraintExpression = Equation.Substring(middleStart, (middleEnd + 1) - (middleStart));
						SetConstraintKind(ConstraintKindRangeLowerFirst);
					}
					else if (op == '>')
					{
						upperIsList = leftHasListSeparator;
						System.String myS = Equation.Substring(leftStart, (leftEnd + 1) - (leftStart));
						if (upperIsList)
						{
							listTermCount = CountTerms(myS);
							upperText = myS;
							if (!NextUpperValue())
							{
								errorCode = ErrorDescriptor;
								return constraintExpression;
							}
						}
						else
						{
							upperLimit = ParseValue(myS);
						}
						
						lowerIsList = rightHasListSeparator;
						myS = Equation.Substring(rightStart, (rightEnd + 1) - (rightStart));
						if (lowerIsList)
						{
							listTermCount = CountTerms(myS);
							lowerText = myS;
							if (!NextLowerValue)
							{
								errorCode = ErrorDescriptor;
								return constraintExpression;
							}
						}
						else
						{
							lowerLimit = ParseValue(myS);
						}
						
						constraintExpression = Equation.Substring(middleStart, (middleEnd + 1) - (middleStart));
						SetConstraintKind(ConstraintKindRangeUpperFirst);
					}
					
					// two list bounds move together: one term for both
					if (lowerIsList && upperIsList)
						parsedTermCount--;
					return constraintExpression;
				}
				
				// Single comparison: the left and right parts are tested with the same constant
				// rules, the right part being the middle range here.
				bool leftIsConstant = true;
				bool leftHasSeparator = false;
				for (int i = leftStart; i <= leftEnd; i++)
				{
					ch = Equation[i];
					if (!Localization.IsDecimalSeparator(ch) && !(System.Char.IsWhiteSpace(ch)) && ch != '-' && !(System.Char.IsDigit(ch)) && !(Localization.IsListSeparator(ch)) && ch != '(' && ch != ')' && ch != 'e')
						leftIsConstant = false;
					else if (ch == 'e')
					{
						if (Equation.Length <= i + 1)
						{
							leftIsConstant = false;
						}
						else
						{
							char ne = Equation[i + 1];
							if (ne != '-' && !System.Char.IsDigit(ne))
							{
								leftIsConstant = false;
							}
						}
					}
					if (Localization.IsListSeparator(ch) || ch == '(' || ch == ')')
					{
						leftHasSeparator = true;
					}
				}
				bool middleIsConstant = true;
				for (int i = middleStart; i <= middleEnd; i++)
				{
					ch = Equation[i];
					if (!Localization.IsDecimalSeparator(ch) && !(System.Char.IsWhiteSpace(ch)) && ch != '-' && !(System.Char.IsDigit(ch)) && !(Localization.IsListSeparator(ch)) && ch != '(' && ch != ')' && ch != 'e')
						middleIsConstant = false;
					else if (ch == 'e')
					{
						if (Equation.Length <= i + 1)
						{
							middleIsConstant = false;
						}
						else
						{
							char ne = Equation[i + 1];
							if (ne != '-' && !System.Char.IsDigit(ne))
							{
								middleIsConstant = false;
							}
						}
					}
					if (Localization.IsListSeparator(ch) || ch == '(' || ch == ')')
					{
						middleHasListSeparator = true;
					}
				}
				
				// Both sides constant and both lists leave no expression to bound.
				if (leftIsConstant && leftHasSeparator && middleIsConstant && middleHasListSeparator)
				{
					errorCode = ErrorDescriptor;
					return constraintExpression;
				}
				
				// constant on the left side
				if (leftIsConstant)
				{
					// A constant on the left bounds the right side from the other direction: '10 >
					// x' is an upper bound of 10, '0 < x' a lower bound of 0, and '5 = x' sets
					// both limits to 5. The value goes through NextUpperValue or NextLowerValue
					// even when it is a single number, since CountTerms gives 1 and the reader
					// handles plain numbers too.
					if (op == '>')
					{
						lowerLimit = System.Int32.MinValue;
						SetConstraintKind(ConstraintKindUpper);
						upperIsList = leftHasSeparator;
						System.String myS = Equation.Substring(leftStart, (leftEnd + 1) - (leftStart));
						listTermCount = CountTerms(myS);
						upperText = myS;
						if (!NextUpperValue())
						{
							errorCode = ErrorDescriptor;
							return constraintExpression;
						}
					}
					else if (op == '<')
					{
						upperLimit = System.Int32.MaxValue;
						SetConstraintKind(ConstraintKindLower);
						lowerIsList = leftHasSeparator;
						System.String myS = Equation.Substring(leftStart, (leftEnd + 1) - (leftStart));
						listTermCount = CountTerms(myS);
						lowerText = myS;
						if (!NextLowerValue)
						{
							errorCode = ErrorDescriptor;
							return constraintExpression;
						}
					}
					else
					{
						SetConstraintKind(ConstraintKindEqual);
						upperIsList = leftHasSeparator;
						System.String myS = Equation.Substring(leftStart, (leftEnd + 1) - (leftStart));
						listTermCount = CountTerms(myS);
						upperText = myS;
						if (!NextUpperValue())
						{
							errorCode = ErrorDescriptor;
							return constraintExpression;
						}
						else
						{
							/* It's a constant equal to the upper limit */
							lowerLimit = upperLimit;
						}
					}
					
					constraintExpression = Equation.Substring(middleStart, (middleEnd + 1) - (middleStart));
					
					return constraintExpression;
				}
				
				// constant on the right side
				if (middleIsConstant)
				{
					// 'x > 0' gives a lower bound of 0, 'x < 10' an upper bound of 10, and 'x = 5'
					// sets both to 5; the left part is returned as the expression.
					if (op == '>')
					{
						upperLimit = System.Int32.MaxValue;
						SetConstraintKind(ConstraintKindLower);
						lowerIsList = middleHasListSeparator;
						System.String myS = Equation.Substring(middleStart, (middleEnd + 1) - (middleStart));
						listTermCount = CountTerms(myS);
						lowerText = myS;
						if (!NextLowerValue)
						{
							errorCode = ErrorDescriptor;
							return constraintExpression;
						}
					}
					else if (op == '<')
					{
						lowerLimit = System.Int32.MinValue;
						SetConstraintKind(ConstraintKindUpper);
						upperIsList = middleHasListSeparator;
						System.String myS = Equation.Substring(middleStart, (middleEnd + 1) - (middleStart));
						listTermCount = CountTerms(myS);
						upperText = myS;
						if (!NextUpperValue())
						{
							errorCode = ErrorDescriptor;
							return constraintExpression;
						}
					}
					else
					{
						SetConstraintKind(ConstraintKindEqual);
						upperIsList = middleHasListSeparator;
						System.String myS = Equation.Substring(middleStart, (middleEnd + 1) - (middleStart));
						listTermCount = CountTerms(myS);
						upperText = myS;
						if (!NextUpperValue())
						{
							errorCode = ErrorDescriptor;
							return constraintExpression;
						}
						else
						{
							/* It's a constant equal to the upper limit */
							lowerLimit = upperLimit;
						}
					}
					constraintExpression = Equation.Substring(leftStart, (leftEnd + 1) - (leftStart)); 

					return constraintExpression;
				}
				
				
				// Neither side is constant, so the constraint is moved to left - (right) against
				// 0: 'x+y <= 2*z' returns 'x+y -( 2*z)' with an upper limit of 0.
				if (op == '<')
				{
					upperLimit = 0.0f;
					SetConstraintKind(ConstraintKindUpper);
				}
				else if (op == '>')
				{
					lowerLimit = 0.0f;
					SetConstraintKind(ConstraintKindLower);
				}
				else
				{
					lowerLimit = 0.0f;
					upperLimit = 0.0f;
					SetConstraintKind(ConstraintKindEqual);
				}
				constraintExpression = Equation.Substring(leftStart, (leftEnd + 1) - (leftStart)) + "-(" + Equation.Substring(middleStart, (middleEnd + 1) - (middleStart)) + ")";
			}
			finally
			{
				if (engine.UseEnglishOnly)
				{
					System.Threading.Thread.CurrentThread.CurrentCulture = orgCulture;
				}
			}
			
			return constraintExpression;
		}

		// * See if user controlled, design or permutation variables exist in the function
		
		private bool UsesControlledVariables()
		{
			// True if any variable opcode refers to a user-controlled, design or permutation
			// variable; TryLinearize refuses such formulas without probing.
			for (int i = 0; i <= opcodePointer; i++)
			{
				if ((opcodes[i] & VariableFlag) > 0)
				{
					int id = opcodes[i] & ~VariableFlag;
					if (variables[id] is COptQuestUserControlledVariable)
					{
						return true;
					}
					if (variables[id] is COptQuestDesignVariable)
					{
						return true;
					}
					if (variables[id] is COptQuestPermutationVariable)
					{
						return true;
					}
				}
			}
			return false;
		}
		
		/// <summary>
		/// Fills two solutions with per-variable probe points from the engine's bounds.
		/// BoundsShrink moves the upper point to 90% of the range (0 and 10 become 0 and 9), and
		/// BoundsHalfNegative moves it to half of a negative lower bound (-8 and 10 become -8 and
		/// -4), so later checks run on a different interval. The points are then kept near the
		/// range -1000 to 1000 and made distinct.
		/// </summary>
		private void  SetProbeBounds(Solution lbounds, Solution ubounds, int type)
		{
			for (int i = 0; i < variables.Count; i++)
			{
				double up;
				double lo;
				up = engine.GetVariableAt(i).GetUpperBound();
				lo = engine.GetVariableAt(i).GetLowerBound();
				switch (type)
				{
					
					case BoundsShrink:
						up = lo + 0.9 * (up - lo);
						break;
					
					case BoundsHalfNegative:
						if (lo < 0)
							up = lo / 2.0;
						break;
					
					case BoundsDefault:
						break;
				}
				
				// Only a lower bound below -1000 paired with an upper bound above -1000 is raised;
				// a box lying entirely below -1000 is left as it is.
				if (lo < - 1000 && up > - 1000)
				{
					lo = - 1000;
				}
				//move the upper bound away from the lower bound if they are equal
				if (NearlyEqual(up, lo))
				{
					// Equal points would make the slope divide by zero: 2 and 2 become 2 and 2.2;
					// for 0 and 0 the first step leaves 0, so the second gives 0.1.
					up = lo + 0.1 * lo;
				}
				if (NearlyEqual(up, lo))
				{
					up = lo + 0.1;
				}
				
				// The span is capped at 1000 above lo only when the upper point itself exceeds
				// 1000: -5000 and 5000 first become -1000 and 5000, then -1000 and 0.
				if (up > 1000)
				{
					up = lo + 1000;
				}
				ubounds.setVariableValue(i, up);
				lbounds.setVariableValue(i, lo);
			}
		}

		/// <summary>
		/// Estimates each variable's slope by moving only that variable between its two probe
		/// points while the others keep their scratch values. A nonzero slope is then checked at lo
		/// + (up-lo)/divisor, which must lie on the same line within 1e-5. For x*x with points 0
		/// and 10 the slope is 10; with divisor 2 the point 5 gives 25 against 10*5 = 50, so the
		/// formula is not linear. The scratch value is restored after each variable so the next is
		/// probed from the same base.
		/// </summary>
		private bool EstimateCoefficients(Solution lbounds, Solution ubounds, Solution scratch, double[] coefficients, double divisor)
		{
			for (int i = 0; i < variables.Count; i++)
			{
				double yUp, yLo;
				double varVal = scratch.getVariableValue(i);
				scratch.setVariableValue(i, ubounds.getVariableValue(i));
				yUp = Evaluate(scratch);
				scratch.setVariableValue(i, lbounds.getVariableValue(i));
				yLo = Evaluate(scratch);
				
				coefficients[i] = (yUp - yLo) / (ubounds.getVariableValue(i) - lbounds.getVariableValue(i));
				if (!NearlyEqual(coefficients[i], 0.0))
				{
					//check that an intermediate point lies on the same line
					scratch.setVariableValue(i, lbounds.getVariableValue(i) + (ubounds.getVariableValue(i) - lbounds.getVariableValue(i)) / divisor);
					if (!NearlyEqual((Evaluate(scratch) - yLo), (coefficients[i]) * (scratch.getVariableValue(i) - lbounds.getVariableValue(i))))
					{
						return false;
					}  
				}
				scratch.setVariableValue(i, varVal); //restore the scratch value
			}
			return true;
		}
		
		/// <summary>
		/// Compares the first variables.Count slopes with the absolute tolerance of NearlyEqual; a
		/// slope that depends on where it is measured, as for x*y, fails here.
		/// </summary>
		private bool CoefficientsMatch(double[] co1, double[] co2)
		{
			for (int i = 0; i < variables.Count; i++)
			{
				if (!NearlyEqual(co1[i], co2[i]))
				{
					return false;
				}
			}
			return true;
		}

		// * Check if the equation is a linear one
		// * Used to make faster and more accurate regression fits.  
		
		internal virtual bool TryLinearize(System.String Equation)
		{
			// Slopes are estimated three times: on the default box from its lower corner with a
			// midpoint check, and on the shrunk and half-negative boxes from their upper corners
			// with a one-third check, and all three sets must agree. The constant term is f at the
			// default lower corner minus each slope times that corner, and it is subtracted from
			// both limits last set by ParseConstraint: for 2x+3 with x from 0 and a limit of 10,
			// the offset 3 gives an upper linear bound of 7.
			try
			{
				if (!ParseExpression(Equation))
				{
					return false;
				}

				if (UsesNonlinearFunctions())
				{
					return false;
				}
				
				if (UsesControlledVariables())
				{
					return false;
				}
				
				// Set to true only after every check below has passed.
				linearized = false;

				Solution lowerProbe = new Solution(engine);
				Solution upperProbe = new Solution(engine);

				linearCoefficients = new double[variables.Count + 1];

				SetProbeBounds(lowerProbe, upperProbe, BoundsDefault);

				Solution scratch = new Solution(engine);
				scratch.copyValuesFrom(lowerProbe);

				if (!EstimateCoefficients(lowerProbe, upperProbe, scratch, linearCoefficients, 2))
				{
					return false;
				}
				double[] checkCoefficients = new double[variables.Count];
				
				SetProbeBounds(lowerProbe, upperProbe, BoundsShrink);
				
				scratch.copyValuesFrom(upperProbe);

				if (!EstimateCoefficients(lowerProbe, upperProbe, scratch, checkCoefficients, 3))
				{
					return false;
				}
				if (!CoefficientsMatch(linearCoefficients, checkCoefficients))
				{
					return false;
				}


				SetProbeBounds(lowerProbe, upperProbe, BoundsHalfNegative);
				scratch.copyValuesFrom(upperProbe);

				if (!EstimateCoefficients(lowerProbe, upperProbe, scratch, checkCoefficients, 3))
				{
					return false;
				}
				if (!CoefficientsMatch(linearCoefficients, checkCoefficients))
				{
					return false;
				}
				SetProbeBounds(lowerProbe, upperProbe, BoundsDefault);

				//  Get bounds
				scratch.copyValuesFrom(lowerProbe);
				double offset = Evaluate(scratch);
				for (int i = 0; i < variables.Count; i++)
				{
					offset = offset - (linearCoefficients[i]) * lowerProbe.getVariableValue(i);
				}
				lowerLinearBound = lowerLimit - offset;
				upperLinearBound = upperLimit - offset;
				linearized = true;
				
				return true;
			}
			catch (COptQuestException ex)
			{
				throw ex;
			}
		}
		
		/// <summary>
		/// Reads the slope by variable ID, the same index used for the variable's opcode and
		/// Solution value.
		/// </summary>
		internal virtual double GetCoefficient(COptQuestVariable @var)
		{
			return linearCoefficients[@var.getID()];
		}
		
		internal virtual double GetLowerLimit()
		{
			return lowerLimit;
		}
		
		internal virtual double GetUpperLimit()
		{
			return upperLimit;
		}
		
		// * Returns the adjusted lower bound for the linear constraint
		internal virtual double GetLowerLinearBound()
		{
			return lowerLinearBound;
		}
		
		// * Returns the adjusted upper bound for the linear constraint
		internal virtual double GetUpperLinearBound()
		{
			return upperLinearBound;
		}
		
		/// <summary>
		/// Any function other than sum, average, sumproduct and array counts as nonlinear, whatever
		/// its arguments. sumproduct can still multiply variables together, which the numeric
		/// probes in TryLinearize then detect.
		/// </summary>
		private bool UsesNonlinearFunctions()
		{
			int formulaID;
			for (int index = 0; index <= opcodePointer; index++)
			{
				if ((opcodes[index] & FunctionFlag) > 0)
				{
					formulaID = opcodes[index] & ~FunctionFlag;
					switch (formulaID)
					{
						
						default:
							return true;
						
						case FunctionSum:
							break;
						
						case FunctionAverage:
							break;
						
						case FunctionSumProduct:
							break;
						
						case FunctionArray:
							break;
					}
				}
			}
			
			//If we reach this line, then we only have SumProduct etc...
			return false;
		}
		
		/// <summary>
		/// Narrower than UsesControlledVariables: only the user-controlled type counts.
		/// </summary>
		internal virtual bool HasUserControlledVariables()
		{
			for (int i = 0; i <= opcodePointer; i++)
			{
				if ((opcodes[i] & VariableFlag) > 0)
				{
					int id = opcodes[i] & ~VariableFlag;
					if (variables[id] is COptQuestUserControlledVariable)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Grows valueStack by 100 slots when the new top would pass stackCapacity, copying the old
		/// contents; the negative test catches stackPointer wrapping past int.MaxValue.
		/// </summary>
		private void  Push(double val)
		{
			stackPointer++;
			
			//Overflow check
			if (stackPointer < 0)
			{
				throw new COptQuestException(- 11001, 0, constraintExpression);
			}
			
			//grow in chunks
			if (stackPointer + 1 > stackCapacity)
			{
				double[] newRPNValues = new double[stackCapacity + 100 + 1];
				System.Array.Copy((System.Array) valueStack, 0, (System.Array) newRPNValues, 0, stackCapacity);
				stackCapacity = stackCapacity + 100;
				valueStack = newRPNValues;
			} 

			valueStack[stackPointer] = val;
		}
		
		/// <summary>
		/// Overwrites the top without changing the depth; used by the one-argument functions.
		/// </summary>
		private void  ReplaceTop(double val)
		{
			if (stackPointer < 0)
			{
				throw new COptQuestException(- 11001, 0, constraintExpression);
			} 

			valueStack[stackPointer] = val;
		}
		
		/// <summary>
		/// Stack underflow, for example when array counts disagree with the parse, throws
		/// COptQuestException -11001 with the constraint text.
		/// </summary>
		private double Pop()
		{
			if (stackPointer < 0)
			{
				throw new COptQuestException(- 11001, 0, constraintExpression);

			}
			double d = valueStack[stackPointer];
			stackPointer--;
			return d;
		}

		/// <summary> Peek-function. It will return the last element pushed</summary>
		private double Peek
		{
			// Reads the top without removing it; throws on an empty stack like Pop.
			get
			{
				if (stackPointer < 0)
				{
					throw new COptQuestException(- 11001, 0, constraintExpression);
				}
				return valueStack[stackPointer];
			}
		}

		/// <summary>
		/// Appends an opcode and adds stackChange to stackPointer, which is how parsing tracks
		/// depth: +1 for a constant or variable, -1 for a binary operator, and 1 minus the
		/// arguments (and the count, for a variadic function) for a function. Parse accepts the
		/// program when this running sum ends at 0.
		/// </summary>
		private void  EmitOpcode(int val, int stackChange)
		{
			stackPointer += stackChange;

			opcodePointer++;
			if (opcodePointer < 0)
			{
				throw new COptQuestException(- 11001, 0, constraintExpression);
			} 

			//grow in chunks
			if (opcodePointer + 1 > opcodeCapacity)
			{
				int[] opArray = new int[opcodeCapacity + 100 + 1];
				System.Array.Copy((System.Array) opcodes, 0, (System.Array) opArray, 0, opcodeCapacity);
				opcodeCapacity += 100;
				opcodes = opArray;
			} 

			opcodes[opcodePointer] = val;
		}
		
		/// <summary>
		/// Appends to the constant table; the caller then emits ConstantFlag + constantPointer to
		/// refer to it. Equal values get separate slots.
		/// </summary>
		private void  AddConstant(double val)
		{
			constantPointer++;

			if (constantPointer < 0)
			{
				throw new COptQuestException(- 11001, 0, constraintExpression);
			}
			
			//grow in chunks
			if (constantPointer + 1 > constantCapacity)
			{
				double[] newRPNValues = new double[constantCapacity + 100 + 1];
				System.Array.Copy((System.Array) constants, 0, (System.Array) newRPNValues, 0, constantCapacity);
				constantCapacity = constantCapacity + 100;
				constants = newRPNValues;
			} 

			constants[constantPointer] = val;
		}
		
		/// <summary>
		/// Reading this property consumes the next number of lowerText into lowerLimit, counts it
		/// in parsedTermCount, and returns false once only spaces, parentheses and separators are
		/// left. A separator or ')' that stopped the number is not part of it but stays at the
		/// front of lowerText for the next read to skip. Where ',' is the list separator, '(1, 2,
		/// 3)' yields 1, then 2, then 3, and a fourth read returns false.
		/// </summary>
		private bool NextLowerValue
		{
			get
			{
				char chrx;
				int i;
				int numberStart, numberEnd;
				System.String num;

				int length = lowerText.Length;
				
				//skip past space, list separator and brackets
				if (length <= 0)
					return false;
				i = 0;
				chrx = lowerText[i];
				while (System.Char.IsWhiteSpace(chrx) || chrx == '(' || chrx == ')' || Localization.IsListSeparator(chrx))
				{
					i++;
					if (i == length)
						return false;
					chrx = lowerText[i];
				}
				
				numberStart = i;
				
				//skip the number
				chrx = lowerText[i];
				while (Localization.IsDecimalSeparator(chrx) || System.Char.IsWhiteSpace(chrx) || chrx == '-' || System.Char.IsDigit(chrx) || chrx == 'e')
				{
					i++;
					if (i == length)
						break;
					chrx = lowerText[i];
				}
				
				if (i == length)
				{
					numberEnd = i - 1;
				}
				else
				{
					numberEnd = i;
				}
				
				// When start and end coincide the single character there is taken, even if the
				// number run was empty.
				if (numberStart == numberEnd)
				{
					num = lowerText.Substring(numberStart, (numberEnd + 1) - (numberStart));
				}
				else if (Localization.IsListSeparator(chrx) || chrx == ')')
				{
					num = lowerText.Substring(numberStart, ((numberEnd - 1) + 1) - (numberStart));
				}
				else
				{
					num = lowerText.Substring(numberStart, (numberEnd + 1) - (numberStart));
				}
				
				// Spaces inside the run, as in '- 5', are removed before parsing.
				num = TextUtil.RemoveSpaces(num);
				
				lowerLimit = ParseValue(num);
				if (numberEnd >= length - 1)
				{
					lowerText = "";
				}
				else
				{
					lowerText = lowerText.Substring(numberEnd, ((length - 1) + 1) - (numberEnd));
				}
				parsedTermCount++;
				return true;
			}
		}
		
		/// <summary>
		/// Same reader as NextLowerValue, working on upperText and upperLimit.
		/// </summary>
		private bool NextUpperValue()
		{
			char chrx;
			int i;
			int numberStart, numberEnd;
			System.String num;
			
			
			int length = upperText.Length;
			
			//skip past space, list separator and brackets
			if (length <= 0)
				return false;
			i = 0;
			chrx = upperText[i];
			while (System.Char.IsWhiteSpace(chrx) || chrx == '(' || chrx == ')' || Localization.IsListSeparator(chrx))
			{
				i++;
				if (i == length)
					return false;
				chrx = upperText[i];
			}
			
			numberStart = i;
			
			//skip the number
			chrx = upperText[i];
			while (Localization.IsDecimalSeparator(chrx) || System.Char.IsWhiteSpace(chrx) || chrx == '-' || System.Char.IsDigit(chrx) || chrx == 'e')
			{
				i++;
				if (i == length)
					break;
				chrx = upperText[i];
			}
			
			if (i == length)
			{
				numberEnd = i - 1;
			}
			else
			{
				numberEnd = i;
			}
			
			if (numberStart == numberEnd)
			{
				num = upperText.Substring(numberStart, (numberEnd + 1) - (numberStart));
			}
			else if (Localization.IsListSeparator(chrx) || chrx == ')')
			{
				num = upperText.Substring(numberStart, ((numberEnd - 1) + 1) - (numberStart));
			}
			else
			{
				num = upperText.Substring(numberStart, (numberEnd + 1) - (numberStart));
			}
			
			num = TextUtil.RemoveSpaces(num);
			
			upperLimit = ParseValue(num);
			if (numberEnd >= length - 1)
			{
				upperText = "";
			}
			else
			{
				upperText = upperText.Substring(numberEnd, ((length - 1) + 1) - (numberEnd));
			}
			parsedTermCount++;
			return true;
		}
		
		/// <summary>
		/// Reads a bound with double.Parse in the current culture; if that throws, the text is
		/// parsed as a formula by a new parser on the same engine and evaluated with no solution,
		/// so variables count as 0. '2*3' gives 6. A formula that fails to parse throws
		/// COptQuestException -11064 with the sub-parser's error code.
		/// </summary>
		private double ParseValue(System.String str)
		{
			try
			{
				return System.Double.Parse(str);
			}
			catch (System.Exception)
			{
				EquationParser2 parser = new EquationParser2(engine);
				if (!parser.ParseExpression(str))
					throw new COptQuestException(- 11064, parser.GetErrorCode(), str);
				return parser.Evaluate(null);
			}
		}
		
		/// <summary>
		/// List separators plus one: an empty string and '5' both give 1, and '(1,2,3)' gives 3
		/// where ',' is the separator.
		/// </summary>
		private static int CountTerms(System.String str)
		{
			int j = 0;
			for (int i = 0, length = str.Length; i < length; i++)
			{
				if (Localization.IsListSeparator(str[i]))
					j++;
			}
			return j + 1;
		}
		
		/// <summary>
		/// Advances each list bound to its next term, so the limits move to the next element; a
		/// side with a single value is left alone.
		/// </summary>
		internal virtual void  ReparseSides()
		{
			CultureInfo orgCulture = null;
			if (engine.UseEnglishOnly)
			{
				orgCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
				System.Threading.Thread.CurrentThread.CurrentCulture = englishCulture;
			}
			try
			{
				if (lowerIsList)
				{
					// The property read is what consumes the term; its result is not needed.
					bool test = NextLowerValue;
				}
				if (upperIsList)
				{
					NextUpperValue();
				}
				// two list bounds move together: one term for both
				if (lowerIsList && upperIsList)
					parsedTermCount--;
				// an equality keeps its lower limit equal to the upper one
				if (constraintKind == ConstraintKindEqual)
				{
					lowerLimit = upperLimit;
				}
			}
			finally
			{
				if (engine.UseEnglishOnly)
				{
					System.Threading.Thread.CurrentThread.CurrentCulture = orgCulture;
				}
			}
		}
		
		//Checks if the first argument is within tolerance of the second
		private static bool NearlyEqual(double x, double v)
		{
			// Absolute tolerance 1e-5 with strict bounds, so 1.000005 matches 1 but 1.00002 does
			// not; for large values this demands near-exact agreement.
			return v - 0.00001 < x && x < v + 0.00001;
		}
		/// <summary>
		/// Modes for SetProbeBounds.
		/// </summary>
		public const int BoundsDefault = 1;
		public const int BoundsShrink = 2;
		public const int BoundsHalfNegative = 3;

		/// <summary>
		/// One row of the function table: the name, its cached length, the kind code and the arity,
		/// -1 for a variadic function.
		/// </summary>
		private class FunctionEntry
		{
			private readonly EquationParser2 owner;
			internal String name;
			internal int nameLength;
			internal int kind;
			internal int arity;

			internal FunctionEntry(EquationParser2 outerInstance, String functionName, int numParameters, int functionType)
			{
				owner = outerInstance;
				name = functionName;
				nameLength = functionName.Length;
				kind = functionType;
				arity = numParameters;
			}
		}
	}

}
