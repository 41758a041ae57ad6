using System.Collections;
using System.Collections.Generic;

namespace Optimization
{

	using COptQuestContinuousVariable = com.qualavan.optquest.COptQuestContinuousVariable;
	using COptQuestDesignVariable = com.qualavan.optquest.COptQuestDesignVariable;
	using COptQuestDiscreteVariable = com.qualavan.optquest.COptQuestDiscreteVariable;
	using COptQuestEnumerationVariable = com.qualavan.optquest.COptQuestEnumerationVariable;
	using COptQuestPermutationVariable = com.qualavan.optquest.COptQuestPermutationVariable;
	using COptQuestProjectVariable = com.qualavan.optquest.COptQuestProjectVariable;
	using COptQuestUserControlledVariable = com.qualavan.optquest.COptQuestUserControlledVariable;
	using COptQuestVariable = com.qualavan.optquest.COptQuestVariable;

	/// <summary>
	/// This class handles different types of variable parsing of optimization
	/// definition. Provides access to different kinds of variables within
	/// the optimization definition. Keeps track of all the variables in a
	/// list.
	/// </summary>
	internal class VariableClassifier
	{
		/// <summary>
		/// All variables. </summary>
		public const int AllVariables = 1;
		/// <summary>
		/// All variables except for identifier variables. </summary>
		public const int RealVariables = 2;
		/// <summary>
		/// Project variables. </summary>
		internal const int ProjectVariables = 3;
		/// <summary>
		/// Identifier variables. </summary>
		internal const int IdVariables = 4;
		/// <summary>
		/// Variables that are not user controlled. </summary>
		internal const int NonUserVariables = 5;
		/// <summary>
		/// Design variables. </summary>
		internal const int DesignVariables = 6;
		/// <summary>
		/// User controlled variables. </summary>
		public const int UserControlledVariables = 7;
		/// <summary>
		/// Permutated variables. </summary>
		internal const int SearchVariables = 8;
		/// <summary>
		/// Permutated variables WITHOUT DesignVariables. </summary>
		public const int OptimizableVariables = 9;
		/// <summary>
		/// Variables that are neither user controlled nor identifier variables. </summary>
		internal const int NonIdVariables = 10;

		/// <summary>
		/// List of all variables </summary>
		private IList<com.qualavan.optquest.COptQuestVariable> allVariables;
		/// <summary>
		/// List of variables which has everything except for identifier variables </summary>
		private IList<com.qualavan.optquest.COptQuestVariable> realVariables;
		/// <summary>
		/// List of project variables </summary>
		private IList<com.qualavan.optquest.COptQuestVariable> projectVariables;
		/// <summary>
		/// List of identifier variables </summary>
		private IList<com.qualavan.optquest.COptQuestVariable> idVariables;
		/// <summary>
		/// List of all variables that are not user controlled </summary>
		private IList<com.qualavan.optquest.COptQuestVariable> nonUserVariables;
		/// <summary>
		/// List of variables that are neither user controlled nor identifier variables. </summary>
		private IList<com.qualavan.optquest.COptQuestVariable> nonIdVariables;
		/// <summary>
		/// List of design variables </summary>
		private IList<com.qualavan.optquest.COptQuestVariable> designVariables;
		/// <summary>
		/// List of user controlled variables </summary>
		private IList<com.qualavan.optquest.COptQuestVariable> userControlledVariables;
		/// <summary>
		/// List of permutated variables </summary>
		private IList<com.qualavan.optquest.COptQuestVariable> searchVariables;
		/// <summary>
		/// List of permutated variables without DesignVariables </summary>
		private IList<com.qualavan.optquest.COptQuestVariable> optimizableVariables;
		/// <summary>
		/// True, if identifier variables exist. </summary>
		private bool hasIdVariables;
		/// <summary>
		/// True, if there are exclusive variables. </summary>
		private bool hasExclusiveVariables;
		/// <summary>
		/// True, if there are permutation variables. </summary>
		private bool hasPermutationVariables;
		/// <summary>
		/// True, if there are project variables. </summary>
		private bool hasProjectVariables;
		/// <summary>
		/// True, if there are design variables. </summary>
		private bool hasDesignVariables;
		/// <summary>
		/// True, if there are zero one variables </summary>
		private bool hasZeroOneVariables;
		/// <summary>
		/// True, if there are discrete variables </summary>
		private bool hasDiscreteVariables;
		/// <summary>
		/// True, if there are enumeration variables </summary>
		private bool hasEnumerationVariables;
		/// <summary>
		/// True, if every variable the user does not control is a permutation variable </summary>
		private bool onlyPermutationVariables;

		/// <summary>
		/// Constructor which parses everything out of the optmization
		/// definition for easy access later on. </summary>
		/// <param name="def"> Optimization definition </param>
		internal VariableClassifier(SearchEngine def)
		{
			// All lists start empty and are filled only here. Later changes to the definition's
			// variables are not reflected, and every flag stays false unless a matching variable
			// is found.
			allVariables = new List<com.qualavan.optquest.COptQuestVariable>();
			realVariables = new List<com.qualavan.optquest.COptQuestVariable>();
			projectVariables = new List<com.qualavan.optquest.COptQuestVariable>();
			idVariables = new List<com.qualavan.optquest.COptQuestVariable>();
			nonUserVariables = new List<com.qualavan.optquest.COptQuestVariable>();
			nonIdVariables = new List<com.qualavan.optquest.COptQuestVariable>();
			designVariables = new List<com.qualavan.optquest.COptQuestVariable>();
			userControlledVariables = new List<com.qualavan.optquest.COptQuestVariable>();
			searchVariables = new List<com.qualavan.optquest.COptQuestVariable>();
			optimizableVariables = new List<com.qualavan.optquest.COptQuestVariable>();

			foreach (com.qualavan.optquest.COptQuestVariable v in def.GetVariables())
			{
				// The checks below are not exclusive. A variable matching several tests lands in
				// each matching list, possibly more than once in the same list.
				if (v.isZeroOne())
				{
					hasZeroOneVariables = true;
				}
				if (v is COptQuestEnumerationVariable)
				{
					hasEnumerationVariables = true;
				}
				// Continuous variables go into the real, all and optimizable lists.
				if (v is COptQuestContinuousVariable)
				{
					realVariables.Add(v);
					allVariables.Add(v);
					optimizableVariables.Add(v);
					// Among continuous variables, only enumeration or fixed ones also join
					// searchVariables.
					if (v is COptQuestEnumerationVariable || v.isFixed())
					{
						searchVariables.Add(v);
					}
				}
				// Discrete variables always join searchVariables.
				if (v is COptQuestDiscreteVariable)
				{
					hasDiscreteVariables = true;
					realVariables.Add(v);
					allVariables.Add(v);
					optimizableVariables.Add(v);
					searchVariables.Add(v);
				}

				// OrConstraintVariable entries join the real and id lists but not allVariables.
				// That list therefore gets only continuous and discrete variables.
				if (v is OrConstraintVariable)
				{
					hasIdVariables = true;
					realVariables.Add(v);
					idVariables.Add(v);
				}

				// Project variables are listed here only. They reach no other list through this
				// test.
				if (v is COptQuestProjectVariable)
				{
					projectVariables.Add(v);
					hasProjectVariables = true;
				}

				// nonIdVariables leaves out both user-controlled variables and
				// OrConstraintVariable entries.
				if (!(v is COptQuestUserControlledVariable))
				{
					nonUserVariables.Add(v);
					if (!(v is OrConstraintVariable))
					{
						nonIdVariables.Add(v);
					}
				}

				if (v is COptQuestDesignVariable)
				{
					designVariables.Add(v);
					hasDesignVariables = true;
				}

				if (v is COptQuestUserControlledVariable)
				{
					userControlledVariables.Add(v);
				}

				// Permutation variables join the optimizable and search lists without passing the
				// continuous or discrete tests.
				if (v is COptQuestPermutationVariable)
				{
					optimizableVariables.Add(v);
					searchVariables.Add(v);
					hasPermutationVariables = true;
				}
			}

			// Runs after the loop because it reads the finished realVariables list. Only exclusive
			// variables in that list set the flag.
			foreach (COptQuestVariable v in GetVariables(RealVariables))
			{
				if (v is OrExclusiveVariable)
				{
					hasExclusiveVariables = true;
				}
			}
		}

		/// <summary>
		/// Get a list of variables depending on the type requested. </summary>
		/// <param name="listType"> type of variable requested </param>
		/// <returns> list of variables.  Can return null. </returns>
		public virtual IList<com.qualavan.optquest.COptQuestVariable> GetVariables(int listType)
		{
			// return the appropriate variables
			switch (listType)
			{
				case AllVariables:
					// The named lists are returned live, not copied.
					return allVariables;
				case RealVariables:
					return realVariables;
				case ProjectVariables:
					return projectVariables;
				case IdVariables:
					return idVariables;
				case NonUserVariables:
					return nonUserVariables;
				case DesignVariables:
					return designVariables;
				case UserControlledVariables:
					return userControlledVariables;
				case SearchVariables:
					return searchVariables;
				case OptimizableVariables:
					return optimizableVariables;
				case NonIdVariables:
					return nonIdVariables;
				default:
					// Unknown codes get a new empty list on each call, so the result is never
					// null.
					return new List<com.qualavan.optquest.COptQuestVariable>();
			}
		}

		/// <summary>
		/// Find out if identifier type variables exist </summary>
		/// <returns> true, if they exist; false, otherwise. </returns>
		internal virtual bool HasIdVariables()
		{
			return hasIdVariables;
		}

		/// <summary>
		/// Find out if exclusive variables exist </summary>
		/// <returns> true, if they exist; false, otherwise. </returns>
		internal virtual bool HasExclusiveVariables()
		{
			return hasExclusiveVariables;
		}

		/// <summary>
		/// Find out if permutation variables exist </summary>
		/// <returns> true, if they exist; false, otherwise. </returns>
		public virtual bool HasPermutationVariables()
		{
			return hasPermutationVariables;
		}

		/// <summary>
		/// Find out if project variables exist </summary>
		/// <returns> true, if they exist; false, otherwise. </returns>
		internal virtual bool HasProjectVariables()
		{
			return hasProjectVariables;
		}

		/// <summary>
		/// Find out if enumeration variables exists </summary>
		/// <returns> true, if they exist; false, otherwise. </returns>
		internal virtual bool HasEnumerationVariables()
		{
			return hasEnumerationVariables;
		}

		/// <summary>
		/// Find out if design variables exist </summary>
		/// <returns> true, if they exist; false, otherwise. </returns>
		public virtual bool HasDesignVariables()
		{
			return hasDesignVariables;
		}

		/// <summary>
		/// Find out if zero one variables exist </summary>
		/// <returns> true, if they exist; false, otherwise. </returns>
		internal virtual bool HasZeroOneVariables()
		{
			return hasZeroOneVariables;
		}

		/// <summary>
		/// Find out if discrete variables exist </summary>
		/// <returns> true, if they exist; false, otherwise. </returns>
		public virtual bool HasDiscreteVariables()
		{
			return hasDiscreteVariables;
		}

		/// <summary>
		/// Set on when every variable the user does not control is a permutation variable </summary>
		/// <param name="onOff"> true, if they are; false, otherwise. </param>
		internal virtual void SetOnlyPermutationVariables(bool onOff)
		{
			// Not derived in the constructor. It stays false until a caller sets it.
			onlyPermutationVariables = onOff;
		}

		/// <summary>
		/// Find out if every variable the user does not control is a permutation variable </summary>
		/// <returns> true, if they are; false, otherwise. </returns>
		internal virtual bool HasOnlyPermutationVariables()
		{
			return onlyPermutationVariables;
		}
	}
}
