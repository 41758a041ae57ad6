// the factorial design's name for a design of experiments
global using ExperimentSet = Optimization.Template;
