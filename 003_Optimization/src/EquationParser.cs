using System;
using System.Collections.Generic;

using C=com.qualavan.optquest;

namespace Optimization {
	/// <summary>
	/// Splits constraint text on standalone "or" words and cuts comparisons such as "x&lt;=5" or
	/// "1&lt;x&lt;5" into sides, operands and operator; failures are recorded in errorCode rather
	/// than thrown.
	/// </summary>
	internal class EquationParser {
		
		private const int ErrorNone = 0;
		private const int ErrorBadFirst = 9;
		private const int ErrorBadSecond = 10;
		private const int ErrorNoOperator = 11;
		
		private int errorCode;
		
		private String errorEquation = "";
		
		internal EquationParser() {
		}
		
		/// <summary>
		/// Returns the which-th clause, counting from 1, cut from the original-case text. For "a or
		/// b", which 1 gives "a " and which 2 gives " b"; surrounding spaces are kept.
		/// </summary>
		internal virtual String GetOrClause(String Equation, int which) {
			
			// convert Equation to lower case
			String equation = Equation.ToLower();
			
			// initialize first position and last position pointers
			int first = 0;
			int last = equation.Length;
			
			// check for starting { and ending } or starting [ and ending ]
			int start = -1;
			int end = - 1;
			List<int> startArray = null;
			List<int> endArray = null;
			// Once both an opening and a closing bracket have been seen, every later character
			// appends the latest pair again, so the lists can hold repeated pairs. An "or" is
			// treated as nested when it lies strictly inside any recorded pair.
			for (int i = 0; i < equation.Length; i++) {
				if (equation[i] == '{' || equation[i] == '[') {
					start = i;
				}
				if (equation[i] == '}' || equation[i] == ']') {
					end = i;
				}
				if (start >= 0 && end >= 0) {
					if (startArray == null)
						startArray = new List<int>();
					if (endArray == null)
						endArray = new List<int>();
					startArray.Add(start);
					endArray.Add(end);
				}
			}
			
			// setup up counter
			int count = 1;
			
			// last found
			int lastFound = 0;
			
			// get first position of an or
			int index = 0;
			while((index = equation.IndexOf("or", index + 1, StringComparison.Ordinal)) >= 0) {
				
				// should we really consider the ors, or could they be nested in a bracket or parenthesis?
				bool found = false;
				if (startArray != null) {
					for (int i = 0; i < startArray.Count; i++) {
						if (index > startArray[i] && index < endArray[i]) {
							found = true;
						}
					}
				}
				
				if (found == false) {
					
					// make sure words are separated by a space
					char charat = ' ';
					char charnext = ' ';
					if (index > 0) {
						charat = equation[index - 1];
					}
					if (index + 2 < equation.Length) {
						charnext = equation[index + 2];
					}
					// Only a standalone "or" splits the text: a space is required on both sides,
					// and the string edges count as spaces. This keeps words like "color" or "a
					// or(b)" whole.
					if (charat == ' ' && charnext == ' ') {
						
						// check to see if we're looking for this one
						if (count == which) {
							first = lastFound;
							last = index;
						}
						count++;
						
						// set last found to this location
						lastFound = index + 2;
					}
				}
			}
			
			// check to see if this was the last one
			if (count == which) {
				first = lastFound;
			}
			
			// append into a string
			return Equation.Substring(first, last - first);
		}
		
		/// <summary>
		/// Uses the same bracket and spacing rules as GetOrClause, so its result matches the
		/// highest which that GetOrClause accepts. The result is separators plus one, for example 3
		/// for "a or b or c".
		/// </summary>
		internal virtual int CountOrClauses(String Equation) {
			
			// convert Equation to lower case
			String equation = Equation.ToLower();
			
			// check for starting { and ending } or starting [ and ending ]
			int start = -1;
			int end = - 1;
			List<int> startArray = null;
			List<int> endArray = null;
			for (int i = 0; i < equation.Length; i++) {
				if (equation[i] == '{' || equation[i] == '[') {
					start = i;
				}
				if (equation[i] == '}' || equation[i] == ']') {
					end = i;
				}
				if (start >= 0 && end >= 0) {
					if (startArray == null)
						startArray = new List<int>();
					if (endArray == null)
						endArray = new List<int>();
					startArray.Add(start);
					endArray.Add(end);
				}
			}
			
			// setup up counter
			int count = 1;
			
			// get first position of an or
			int index = 0;
			while((index = equation.IndexOf("or", index + 1, StringComparison.Ordinal)) >= 0) {
				
				// should we really consider the ors, or could they be nested in a bracket or parenthesis?
				bool found = false;
				if (startArray != null) {
					for (int i = 0; i < startArray.Count; i++) {
						if (index > startArray[i] && index < endArray[i]) {
							found = true;
						}
					}
				}
				
				if (found == false) {
					
					// make sure words are separated by a space
					char charat = ' ';
					char charnext = ' ';
					if (index > 0) {
						charat = equation[index - 1];
					}
					if (index + 2 < equation.Length) {
						charnext = equation[index + 2];
					}
					if (charat == ' ' && charnext == ' ') {
						count++;
					}
				}
			}
			
			return count;
		}
		
		/// <summary>
		/// Splits a chained comparison into two comparisons that share the middle term. For
		/// "1&lt;x&lt;5", which 1 gives "1&lt;x" and which 2 gives "x&lt;5".
		/// </summary>
		internal virtual String GetComparisonSide(String Equation, int which) {
			
			// initialize values being returned
			String OQString = "";
			
			// trim spaces
			int first = 0;
			// Equation must be non-empty, because index 0 is read without a check.
			char firstchar = Equation[first];
			// Any character at or below a space, control characters included, is trimmed as blank.
			while (firstchar <= ' ') {
				first = first + 1;
				if (first == Equation.Length) {
					break;
				}
				firstchar = Equation[first];
			}
			int start = first;
			first = Equation.Length - 1;
			firstchar = Equation[first];
			while (firstchar <= ' ') {
				first = first - 1;
				if (first == 0) {
					break;
				}
				firstchar = Equation[first];
			}
			int last = first;
			Equation = Equation.Substring(start, last + 1 - start);
			
			// while there are parenthesis around equation, remove them
			while ((Equation.Length > 0 && (Equation[0] == '(' && Equation[Equation.Length - 1] == ')'))) {
				
				// check to see if ending ) on left-most ( surrounds whole equation
				int numParenthesis = 1;
				for (int i = 1; i < (Equation.Length - 1); i++) {
					if (Equation[i] == ')')
						numParenthesis = numParenthesis - 1;
					if (Equation[i] == '(')
						numParenthesis = numParenthesis + 1;
					if (numParenthesis <= 0) {
						break;
					}
				}
				if (numParenthesis <= 0) {
					break;
				}
				
				// remove surrounding parenthesis
				Equation = Equation.Substring(1, (Equation.Length - 1) - 1);
			}
			
			// check for invalid syntax
			start = 0;
			last = Equation.Length - 1;
			// A leading or trailing operator sets errorCode and returns an empty string.
			if (Equation[start] == '=' || Equation[start] == '<' || Equation[start] == '>') {
				
				// record error code
				this.errorCode = ErrorBadFirst;
				
				// return
				return OQString;
			}
			if (Equation[last] == '=' || Equation[last] == '<' || Equation[last] == '>') {
				
				// record error code
				this.errorCode = ErrorBadSecond;
				
				// return
				return OQString;
			}
			
			// determine operator type
			char op;
			// '<' wins over '>', and '>' wins over '='. With mixed operators, only the first kind
			// in this order is used for splitting.
			if (Equation.IndexOf('<') >= 0) {
				op = '<';
			}
			else if (Equation.IndexOf('>') >= 0) {
				op = '>';
			}
			else if (Equation.IndexOf('=') >= 0) {
				op = '=';
			}
			else {
				
				// record error code
				this.errorCode = ErrorNoOperator;
				
				// return
				return OQString;
			}
			
			// get end of lhs
			int end = Equation.Length;
			int lhsfirst = 0;
			int lhslast = 0;
			while (lhslast <= (end - 1)) {
				if (Equation[lhslast] == op) {
					lhslast = lhslast - 1;
					break;
				}
				lhslast = lhslast + 1;
			}
			if (lhslast > (end - 1)) {
				lhslast = end - 1;
			}
			
			// save starting position for rhs
			int rhsfirst = lhslast + 2;
			if (rhsfirst <= (end - 1)) {
				// Skips the '=' after '<' or '>', so "<=" and ">=" are read as a single operator.
				if (Equation[rhsfirst] == '=') {
					rhsfirst = rhsfirst + 1;
				}
			}
			
			// look for end of rhs
			int rhslast = rhsfirst;
			while (rhslast <= (end - 1)) {
				if (Equation[rhslast] == op) {
					rhslast = rhslast - 1;
					break;
				}
				rhslast = rhslast + 1;
			}
			if (rhslast > (end - 2)) {
				rhslast = end - 1;
			}
			
			// rhs
			int lastIndex = end - 1;
			
			// append them into a string
			OQString = "";
			
			// For a single comparison, the right-side scan reaches the end, so rhslast equals
			// lastIndex and the result is empty. Only chained comparisons produce text.
			if (rhslast != lastIndex) {
				if (which == 1) {
					OQString = Equation.Substring(lhsfirst, rhslast + 1 - lhsfirst);
				}
				else if (which == 2) {
					OQString = Equation.Substring(rhsfirst, lastIndex + 1 - rhsfirst);
				}
			}
			
			return OQString;
		}
		
		/// <summary>
		/// Strict and non-strict forms map to the same result: both '&lt;' and "&lt;=" return
		/// "&lt;=", and both '&gt;' and "&gt;=" return "&gt;=".
		/// </summary>
		internal virtual String GetComparisonOperator(String Equation) {
			
			// trim spaces
			int first = 0;
			char firstchar = Equation[first];
			while (firstchar <= ' ') {
				first = first + 1;
				if (first == Equation.Length) {
					break;
				}
				firstchar = Equation[first];
			}
			int start = first;
			first = Equation.Length - 1;
			firstchar = Equation[first];
			while (firstchar <= ' ') {
				first = first - 1;
				if (first == 0) {
					break;
				}
				firstchar = Equation[first];
			}
			int last = first;
			Equation = Equation.Substring(start, last + 1 - start);
			
			// while there are parenthesis around equation, remove them
			while ((Equation.Length > 0 && (Equation[0] == '(' && Equation[Equation.Length - 1] == ')'))) {
				
				// check to see if ending ) on left-most ( surrounds whole equation
				int numParenthesis = 1;
				for (int i = 1; i < (Equation.Length - 1); i++) {
					if (Equation[i] == ')')
						numParenthesis = numParenthesis - 1;
					if (Equation[i] == '(')
						numParenthesis = numParenthesis + 1;
					if (numParenthesis <= 0) {
						break;
					}
				}
				if (numParenthesis <= 0) {
					break;
				}
				
				// remove surrounding parenthesis
				Equation = Equation.Substring(1, (Equation.Length - 1) - 1);
			}
			
			// check for invalid syntax
			start = 0;
			last = Equation.Length - 1;
			if (Equation[start] == '=' || Equation[start] == '<' || Equation[start] == '>') {
				
				// record error code
				this.errorCode = ErrorBadFirst;
				
				// return
				return "";
			}
			if (Equation[last] == '=' || Equation[last] == '<' || Equation[last] == '>') {
				
				// record error code
				this.errorCode = ErrorBadSecond;
				
				// return
				return "";
			}
			
			// determine operator type
			String OQOperator;
			if (Equation.IndexOf('<') >= 0) {
				OQOperator = "<=";
			}
			else if (Equation.IndexOf('>') >= 0) {
				OQOperator = ">=";
			}
			else if (Equation.IndexOf('=') >= 0) {
				OQOperator = "=";
			}
			else {
				
				// record error code
				this.errorCode = ErrorNoOperator;
				
				// return
				return "";
			}
			
			// return
			return OQOperator;
		}
		
		/// <summary>
		/// For "x&lt;=5", rhs true gives "5" and false gives "x". For "1&lt;x&lt;5", the operands
		/// are "1" and "x".
		/// </summary>
		internal virtual String GetComparisonOperand(String Equation, bool rhs) {
			
			// initialize things
			String OQConstraint = "";
			
			// trim spaces
			int first = 0;
			char firstchar = Equation[first];
			while (firstchar <= ' ') {
				first = first + 1;
				if (first == Equation.Length) {
					break;
				}
				firstchar = Equation[first];
			}
			int start = first;
			first = Equation.Length - 1;
			firstchar = Equation[first];
			while (firstchar <= ' ') {
				first = first - 1;
				if (first == 0) {
					break;
				}
				firstchar = Equation[first];
			}
			int last = first;
			Equation = Equation.Substring(start, last + 1 - start);
			
			// while there are parenthesis around equation, remove them
			while ((Equation.Length > 0 && (Equation[0] == '(' && Equation[Equation.Length - 1] == ')'))) {
				
				// check to see if ending ) on left-most ( surrounds whole equation
				int numParenthesis = 1;
				for (int i = 1; i < (Equation.Length - 1); i++) {
					if (Equation[i] == ')')
						numParenthesis = numParenthesis - 1;
					if (Equation[i] == '(')
						numParenthesis = numParenthesis + 1;
					if (numParenthesis <= 0) {
						break;
					}
				}
				if (numParenthesis <= 0) {
					break;
				}
				
				// remove surrounding parenthesis
				Equation = Equation.Substring(1, (Equation.Length - 1) - 1);
			}
			
			// check for invalid syntax
			start = 0;
			last = Equation.Length - 1;
			if (Equation[start] == '=' || Equation[start] == '<' || Equation[start] == '>') {
				
				// record error code
				this.errorCode = ErrorBadFirst;
				// errorEquation is only set here, and it holds the trimmed, unwrapped text.
				this.errorEquation = Equation;
				
				// return
				return "";
			}
			if (Equation[last] == '=' || Equation[last] == '<' || Equation[last] == '>') {
				
				// record error code
				this.errorCode = ErrorBadSecond;
				this.errorEquation = Equation;
				
				// return
				return "";
			}
			
			// determine operator type
			char op;
			if (Equation.IndexOf('<') >= 0) {
				op = '<';
			}
			else if (Equation.IndexOf('>') >= 0) {
				op = '>';
			}
			else if (Equation.IndexOf('=') >= 0) {
				op = '=';
			}
			else {
				
				// record error code
				this.errorCode = ErrorNoOperator;
				this.errorEquation = Equation;
				
				// return
				return "";
			}
			
			// get end of lhs
			int end = Equation.Length;
			int lhsfirst = 0;
			int lhslast = 0;
			while (lhslast <= (end - 1)) {
				if (Equation[lhslast] == op) {
					lhslast = lhslast - 1;
					break;
				}
				lhslast = lhslast + 1;
			}
			if (lhslast > (end - 1)) {
				lhslast = end - 1;
			}
			
			// save starting position for rhs
			int rhsfirst = lhslast + 2;
			if (rhsfirst <= (end - 1)) {
				if (Equation[rhsfirst] == '=') {
					rhsfirst = rhsfirst + 1;
				}
			}
			
			// look for end of rhs
			int rhslast = rhsfirst;
			while (rhslast <= (end - 1)) {
				if (Equation[rhslast] == op) {
					rhslast = rhslast - 1;
					break;
				}
				rhslast = rhslast + 1;
			}
			if (rhslast > (end - 2)) {
				rhslast = end - 1;
			}
			
			// append them into a string
			OQConstraint = "";
			if (rhs) {
				OQConstraint = Equation.Substring(rhsfirst, rhslast + 1 - rhsfirst);
			}
			else {
				OQConstraint = Equation.Substring(lhsfirst, lhslast + 1 - lhsfirst);
			}
			return OQConstraint;
		}
		
		internal virtual bool HasError() {
			// Nothing here resets errorCode to ErrorNone, so once any call fails, HasError stays
			// true for this instance.
			return this.errorCode != ErrorNone;
		}
		
		internal virtual int GetErrorCode() {
			return this.errorCode;
		}
		
		internal virtual String GetErrorEquation() {
			return this.errorEquation;
		}
	}
}
