namespace com.qualavan.optquest
{
    /// <summary>
    /// The settings of the search. META_DEFAULT picks the search: 0 and 1 the default search,
    /// 2 diversity, 8 design of experiments, 15 kriging.
    /// </summary>
    public class COptQuestSearchParameters
    {
        public int META_DEFAULT = 0;
        public bool generateNewSolutions = true;
        public int DEFAULTNUMSOLUTIONS = 1000;

        // precision of the variables (a fraction of the range) and of the objective, reduced by tenths from start to end
        public double STARTING_VARIABLE_PRECISION = 0.01;
        public double ENDING_VARIABLE_PRECISION = 1e-08;
        public double STARTING_OBJECTIVE_PRECISION = 0.001;
        public double ENDING_OBJECTIVE_PRECISION = 1e-08;

        public bool bAUTOSTOPCYCLES = false;
        public int AUTOSTOPCYCLES = 3;
        public bool bAUTOSTOPPERCENTIMPROVE = false;
        public int AUTOSTOPNUMSOLUTIONS = 500;
        public double AUTOSTOPPERCENTIMPROVE = 0.0001;
        public bool bDUPLICATESALLOWED = true;
        public bool bHANDLE_NONLINEAR = false;

        // the generators and heuristics of the default search
        public bool bGRADIENTANALYSIS = true;
        public bool bREGRESSIONANALYSIS = true;
        public bool bDISCRETEMOVE = true;
        public bool bBINARYIMPROVEMENTALGORITHMS = true;
        public bool bBINARYDOUBLEREFSET = true;
        public bool bCOMBINEPREMAPPED = true;
        public bool bZEROONEDISCRETE = true;
        public bool bGREEDY = false;
        public bool bMPICKNHEURISTIC = true;
        public bool bSELECTIONHEURISTIC = true;
        public bool bTABUHEURISTIC = true;
        public bool bRESOURCEMAPPING = true;
        public bool bCROSSENTROPY = false;
        public bool bKRIG_GENERATOR = false;
        public bool bPORTFOLIOALGORITHMS = false;
        public bool bDOE = false;
        public bool bMULTI_ALWAYS_DO_GAP = false;

        // reference set sizes, and those used with many parallel evaluations
        public int REFSET_STARTING_SIZE = 10;
        public int REFSET_ENDING_SIZE = 20;
        public int REFSET_NUM_REMAIN = 5;
        public int REFSET_LG_PRLL_STARTING_SIZE = 20;
        public int REFSET_LG_PRLL_ENDING_SIZE = 40;
        public int REFSET_LG_PRLL_NUM_REMAIN = 10;

        // genetic operators: each group of probabilities sums to 1
        public double GA_ARITHMETICPROBABILITY = 0.5;
        public double GA_CROSSOVER_ORDER1 = 0.2;
        public double GA_CROSSOVER_ORDER2 = 0.2;
        public double GA_CROSSOVER_PMX = 0.2;
        public double GA_CROSSOVER_CYCLE = 0.2;
        public double GA_CROSSOVER_POSITION = 0.2;
        public double GA_MUTATECENTRALANDLIMITSPROB = 0.2;
        public double GA_MUTATENORMALPROB = 0.4;
        public double GA_MUTATEUNIFORMPROB = 0.4;
        public double GA_MUTATELIMITPROBABILITY = 0.1;
        public double GA_MUTATE_SWAPVALUES = 0.4;
        public double GA_MUTATE_MOVEANDINSERT = 0.3;
        public double GA_MUTATE_REVERSESUBSEQUENCE = 0.3;

        // discriminant analysis: percent of the solutions in the good and in the bad group
        public int DA_GOOD = 25;
        public int DA_BAD = 25;

        public int DISCRETEMOVE_NUMBER = 5;
        public int DIVERSITY_MEGA_INIT = 100;
        public int DIVERSITY_MEGA_MAX = 10000;
        public double DIVERSITY_EXPANSION_FACTOR = 2.0;
        public int DIVERSITY_NUMSOLUTIONS = 10;
        public int DOE_TYPE = 1;
        public int DOE_MAX_VAR = 30;
        public int ENUM_SUBSET_MAX_TRUE = 100;
        public int ENUM_SUBSET_MAX_PSEUDO = 100;
        public double GRADIENT_START = 0.2;
        public double GRADIENT_INCREMENT = 0.5;
        public double IP_GAP = 0.0001;
        public int KRIG_MAX_ITER = 200;
        public int KRIG_MAX_TIME = 0;
        public int NONLINEAR_FEAS_MAX_ITER = 100;
        public int NONLINEAR_INFEAS_MAX_ITER = 300;
        public int MULTI_MAXPERPHASE = 3;
        public int MULTI_MAXTABU = 10;
        public double MULTI_PERCENTSTART = 0.25;
        public int PORTFOLIO_MAX_SOLUTION = 10;
        public int REGRESSION_MAX_VARIABLES = 50;
        public double REGRESSION_MULT = 2.0;

        // problem sizes above which the problem counts as large
        public int LARGEVARIABLES = 1000;
        public int LARGECONSTRAINTS = 1000;
        public int LARGEPRODUCT = 1000000;
        public int LARGEPARALLEL = 20;

        // simplify the linear constraints before the search
        internal bool bSIMPLIFY_CONSTRAINTS = true;
        // the partner of the best solution in the gradient analysis: 1 the nearest in objective, 2 the nearest in the variables
        internal int GRADIENT_SELECTION_OPERATOR = 2;
        // discriminant analysis is enabled
        internal bool bDISCRIMINANT_ANALYSIS = false;

        internal virtual void validateSearchParameters()
        {
            if (META_DEFAULT != 0 && META_DEFAULT != 1 && META_DEFAULT != 2 && META_DEFAULT != 8 && META_DEFAULT != 15)
            {
                throw new COptQuestException(-10000, "META_DEFAULT must be 0, 1, 2, 8 or 15.");
            }
            if (ENDING_VARIABLE_PRECISION <= 0 || STARTING_VARIABLE_PRECISION < ENDING_VARIABLE_PRECISION || ENDING_OBJECTIVE_PRECISION <= 0 || STARTING_OBJECTIVE_PRECISION < ENDING_OBJECTIVE_PRECISION)
            {
                throw new COptQuestException(-10000, "The ending precisions must be positive and no larger than the starting precisions.");
            }
        }
    }
}
