using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using com.qualavan.optquest;
using LinearAlgebra;
using Xunit;

namespace Optimization.Tests
{
	public class EngineHelpersTests
	{
		private static double[][] Rows(params double[][] rows)
		{
			return rows;
		}

		[Fact]
		public void SquareSolveNeedsRowExchangeAndInverseGivesIdentity()
		{
			// a zero first pivot forces a row exchange
			Matrix a = new Matrix(Rows(new double[] { 0, 2, 1 }, new double[] { 1, 1, 1 }, new double[] { 2, 1, 3 }));
			Matrix b = new Matrix(Rows(new double[] { 7 }, new double[] { 6 }, new double[] { 13 }));

			double[][] x = a.Solve(b).GetArray();
			Assert.Equal(1, x[0][0], 10);
			Assert.Equal(2, x[1][0], 10);
			Assert.Equal(3, x[2][0], 10);

			double[][] inverse = a.Inverse().GetArray();
			for (int i = 0; i < 3; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					double sum = 0;
					for (int k = 0; k < 3; k++)
					{
						sum += a.GetArray()[i][k] * inverse[k][j];
					}
					Assert.Equal(i == j ? 1 : 0, sum, 10);
				}
			}
		}

		[Fact]
		public void LeastSquaresSetsTheUnknownOfAZeroColumnToZero()
		{
			// the regression's layout: an unused column 0, the intercept, one variable; y = 1 + 2x + noise
			Matrix x = new Matrix(Rows(
				new double[] { 0, 1, 0 }, new double[] { 0, 1, 1 }, new double[] { 0, 1, 2 }, new double[] { 0, 1, 3 }));
			Matrix y = new Matrix(Rows(new double[] { 1.1 }, new double[] { 2.9 }, new double[] { 5.1 }, new double[] { 6.9 }));

			double[] fit = x.Solve(y).Transpose().GetArray()[0];
			Assert.Equal(0, fit[0]);
			Assert.Equal(1.06, fit[1], 10);
			Assert.Equal(1.96, fit[2], 10);
		}

		[Fact]
		public void CholeskyFactorsAnSpdMatrixAndFlagsOneThatIsNot()
		{
			double[][] spd = Rows(new double[] { 4, 2 }, new double[] { 2, 3 });
			CholeskyDecomposition chol = new CholeskyDecomposition(new Matrix(spd));
			double[][] l = (double[][])Field(chol, "factor");
			Assert.True((bool)Field(chol, "isSymmetricPositiveDefinite"));
			Assert.Equal(2, l[0][0], 12);
			Assert.Equal(0, l[0][1]);
			Assert.Equal(1, l[1][0], 12);
			Assert.Equal(Math.Sqrt(2), l[1][1], 12);

			CholeskyDecomposition indefinite = new CholeskyDecomposition(new Matrix(Rows(new double[] { 1, 2 }, new double[] { 2, 1 })));
			Assert.False((bool)Field(indefinite, "isSymmetricPositiveDefinite"));
			CholeskyDecomposition notSquare = new CholeskyDecomposition(new Matrix(Rows(new double[] { 1, 0, 0 }, new double[] { 0, 1, 0 })));
			Assert.False((bool)Field(notSquare, "isSymmetricPositiveDefinite"));
		}

		[Fact]
		public void PausedTimerGivesTheSameTimeInMillisecondsAsInSeconds()
		{
			ElapsedTimer timer = new ElapsedTimer();
			timer.Pause();
			DateTime now = DateTime.Now;
			typeof(ElapsedTimer).GetField("startTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(timer, now.AddSeconds(-5));
			typeof(ElapsedTimer).GetField("pauseTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(timer, now.AddSeconds(-2));
			Assert.Equal(3, timer.GetElapsedSeconds());
			Assert.Equal(3000, timer.GetElapsedMilliseconds());
		}

		[Fact]
		public void NextIntIsUniformOverARangeAcrossZero()
		{
			RandomGenerator random = new RandomGenerator(7);
			int[] counts = new int[4];
			for (int i = 0; i < 8000; i++)
			{
				counts[random.NextInt(-2, 2) + 2]++;
			}
			// -2, -1, 0, 1 each about 2000 times
			Assert.All(counts, count => Assert.InRange(count, 1800, 2200));
		}

		[Fact]
		public void SubsetSizeLimitCountsBeyondTheIntRange()
		{
			// 13! and 34!/21! (13 factors), as the subset enumeration compares them with the iteration limit
			MethodInfo size = typeof(EnumerationSearch).GetMethod("enumerationSize", BindingFlags.NonPublic | BindingFlags.Static);
			Assert.Equal(6227020800.0, Convert.ToDouble(size.Invoke(null, new object[] { 13, 1 })));
			Assert.Equal(927983760, Convert.ToDouble(size.Invoke(null, new object[] { 34, 22 })) / 6227020800.0, 6);
		}

		[Fact]
		public void KrigingObjectiveErrorsUseTheWholeRangeAndPredictionGivesItsError()
		{
			COptQuestOptimization p = new COptQuestOptimization();
			COptQuestContinuousVariable x = new COptQuestContinuousVariable("x", 0, 1);
			p.AddVariable(x);
			COptQuestUserControlledObjective f = new COptQuestUserControlledObjective("f");
			p.AddObjective(f);
			SearchEngine engine = BehindLicence.Context(p.Wrapper);
			List<Solution> solutions = new List<Solution>();
			double[] xs = { 0, 0.5, 1 }, ys = { 0, 10, 5 };
			for (int i = 0; i < 3; i++)
			{
				Solution s = new Solution(engine);
				s.setVariableValue(x, xs[i]);
				s.setPenalizedObjectiveValue(ys[i]);
				s.setEvaluated();
				solutions.Add(s);
			}

			KrigingObjective kriging = new KrigingObjective(new List<COptQuestVariable> { x }, f, solutions, 0.1);
			// the range of the values is 10: each error is 10 * 0.1
			Assert.Equal(new double[] { 1, 1, 1 }, (double[])Field(kriging.predictor, "errors"));

			Solution between = new Solution(engine);
			between.setVariableValue(x, 0.25);
			double? error;
			kriging.PredictObjective(between, out error);
			Assert.True(error.HasValue);
			Assert.Equal(kriging.predictor.PredictWithError(new double[] { 0.25 }).GetError(), error.Value, 12);
			Assert.True(error.Value > 0);
		}

		private static object Field(object target, string name)
		{
			return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
		}

		[Fact]
		public void KrigingInterpolatesItsDataThroughTheIndefiniteSystem()
		{
			double[][] points = Rows(new double[] { 0.0 }, new double[] { 0.5 }, new double[] { 1.0 });
			double[] values = { 1, 3, 2 };
			IVariogram variogram = new PowerVariogram(points, values, new EuclideanDistance(), 1.5, 0);
			KrigingModel model = new KrigingModel(points, values, new double[3], variogram);

			for (int i = 0; i < 3; i++)
			{
				Assert.Equal(values[i], model.Predict(points[i]), 8);
				Assert.Equal(0, model.PredictWithError(points[i]).GetError(), 4);
			}
		}

		[Fact]
		public void RandomGeneratorRepeatsItsStreamWithinRange()
		{
			RandomGenerator first = new RandomGenerator();
			RandomGenerator second = new RandomGenerator();
			for (int i = 0; i < 1000; i++)
			{
				double value = first.NextDouble();
				Assert.Equal(value, second.NextDouble());
				Assert.InRange(value, 0.0, 0.9999999999);
			}
		}

		[Fact]
		public void RecurrenceSequenceStartsAtTheCentreAndStepsByTheGoldenRatio()
		{
			RecurrenceSequence one = new RecurrenceSequence(1);
			Assert.Equal(0.5, one.NextPoint()[0], 12);
			Assert.Equal((0.5 + (Math.Sqrt(5) - 1) / 2) % 1.0, one.NextPoint()[0], 12);

			RecurrenceSequence a = new RecurrenceSequence(3);
			RecurrenceSequence b = new RecurrenceSequence(3);
			double[][] points = a.NextPoint(200);
			Assert.All(points[0], coordinate => Assert.Equal(0.5, coordinate, 12));
			for (int i = 0; i < points.Length; i++)
			{
				Assert.Equal(points[i], b.NextPoint());
				foreach (double coordinate in points[i])
				{
					Assert.InRange(coordinate, 0.0, 0.9999999999);
				}
			}
		}

		[Fact]
		public void CombinatoricsCountsWithNegativesSingletonsAndEmptyArrays()
		{
			Assert.Equal(-2, Combinatorics.ArrayMax(new int[] { -5, -2, -9 }));
			Assert.Equal(4, Combinatorics.ArrayMax(new int[] { 4 }));
			Assert.Equal(6.5, Combinatorics.ArraySum(new double[] { 1, 2.5, 3 }));
			Assert.Equal(0, Combinatorics.ArraySum(new double[0]));
		}

		[Fact]
		public void ConfidenceWidthUsesStudentT()
		{
			ReplicationConfidence type1at95 = new ReplicationConfidence(1, 3, 70);
			Assert.Equal(ReplicationConfidence.ConfidenceType.ConfidenceOnly, type1at95.getConfidenceType());
			Assert.Equal(ReplicationConfidence.ConfidenceType.ConfidenceOrWorseThanBest, new ReplicationConfidence(2, 3, 70).getConfidenceType());

			// two values, one degree of freedom (odd branch): t = 12.7062
			Assert.Equal(12.7062, type1at95.getConfidenceWidth(new List<double> { 0, 2 }), 3);
			// five values, four degrees of freedom (even branch): t = 2.7764, s = sqrt(2.5)
			List<double> five = new List<double> { 1, 2, 3, 4, 5 };
			Assert.Equal(2.7764 * Math.Sqrt(2.5 / 5), type1at95.getConfidenceWidth(five), 3);
			Assert.True(type1at95.metConfidence(five));
			Assert.False(new ReplicationConfidence(1, 3, 50).metConfidence(five));

			Assert.True(double.IsPositiveInfinity(type1at95.getConfidenceWidth(new List<double> { 3 })));
			Assert.False(type1at95.metConfidence(new List<double> { 3 }));
		}
	}

	/// <summary>The enumeration search on small binary and discrete problems, behind the licence check.</summary>
	internal static class Enumeration
	{
		internal static SearchEngine Begin(SearchProblem p, int iterations)
		{
			p.SetMaximumIterations(iterations);
			return BehindLicence.Begin(p);
		}

		/// <summary>n binaries, the first 'counted' of them in the constraint's sum, minimize the sum of i * b_i.</summary>
		internal static SearchEngine Binaries(int n, int counted, COptQuestConstraint sum, int iterations)
		{
			SearchProblem p = new SearchProblem(0);
			List<COptQuestBinaryVariable> b = new List<COptQuestBinaryVariable>();
			for (int i = 0; i < n; i++)
			{
				b.Add(p.Add(new COptQuestBinaryVariable("b" + i)));
				if (i < counted)
					sum.AddVariable(b[i], 1);
			}
			p.AddConstraint(sum);
			p.Set(false, s => b.Select((v, i) => (i + 1) * s.GetVariableValue(v)).Sum());
			return Begin(p, iterations);
		}
	}

	public class SubsetEnumerationTests
	{
		[Fact]
		public void EachSubsetOfOnesComesOnce()
		{
			// 5 binaries, at most 2 ones; 32 points > 20 iterations, so subsets of 1, then 2 ones are enumerated
			SearchEngine engine = Enumeration.Binaries(5, 5, new COptQuestLEConstraint("c", 2), 20);
			EnumerationSearch search = new EnumerationSearch(engine, 0.0001, new EnumerationState { IsEnabled = true });
			int duplicates = engine.SolutionStatistics.DuplicateCount;
			for (int round = 0; round < 3; round++)
			{
				search.Generate();
			}
			Assert.True(engine.IsEnumerationComplete);
			Assert.Equal(15, search.GetGeneratedSolutions().Count);
			Assert.Equal(duplicates, engine.SolutionStatistics.DuplicateCount);
		}
	}

	public class NoOnesEnumerationTests
	{
		[Fact]
		public void AFixedCountOfNoOnesEndsTheSubsetEnumeration()
		{
			// b0 + b1 + b2 = 0, b3..b7 free: 32 points > 20 iterations, a fixed count of ones, none
			SearchEngine engine = Enumeration.Binaries(8, 3, new COptQuestEQConstraint("c", 0), 20);
			Assert.True(engine.IsFixedRange);
			Assert.Equal(0, engine.LowerBound);
			EnumerationSearch search = new EnumerationSearch(engine, 0.0001, new EnumerationState { IsEnabled = true });
			search.Generate();
			Assert.True(engine.IsEnumerationComplete);
		}
	}

	public class DiscreteEnumerationTests
	{
		[Fact]
		public void EveryStepOfAFractionalStepVariableIsEnumerated()
		{
			SearchProblem p = new SearchProblem(0);
			COptQuestDiscreteVariable x = p.Add(new COptQuestDiscreteVariable("x", 0, 0.3, 0.1));
			p.Set(false, s => s.GetVariableValue(x));
			SearchEngine engine = Enumeration.Begin(p, 20);
			EnumerationState state = new EnumerationState { IsEnabled = true };
			new EnumerationSearch(engine, 0.0001, state).Generate();
			Assert.Equal(new double[] { 0, 0.1, 0.2, 0.3 }, state.Values[0].Select(v => Math.Round(v, 12)));
		}
	}
}
