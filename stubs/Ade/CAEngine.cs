// Stand-in for ADE, the Analytica Decision Engine: a Windows COM server (ProgID "ADE.CAEngine") that cannot run here.
// It has only the members AdeMcpServer's AdeWrapper calls, under the type names of ADE's type library, and does their
// work in memory: a model holds objects, each with a class, an identifier and attributes. A model file is plain text,
// one object per block ("<Class> <Ident>" then "<Attribute>: <value>" lines); a command is one line
// ("<Class> <Ident>" creates, "<Attribute> <Ident>: <value>" sets, "<Attribute> <Ident>" prints); a result evaluates
// a Definition that is a number, a bracketed list of numbers (indexed by the object itself) or another identifier.
using System.Globalization;

namespace ADE;

public class CAEngine
{
    // The classes a command or CreateObject may create.
    private static readonly HashSet<string> Classes = new(StringComparer.OrdinalIgnoreCase)
        { "Module", "Variable", "Index", "Chance", "Decision", "Objective", "Constant", "Constraint", "Determ", "Text", "Picture", "Button", "Form" };

    private readonly OrderedDictionary<string, CAObject> _objects = new(StringComparer.OrdinalIgnoreCase);
    private string? _model;

    public string Version => "stand-in " + typeof(CAEngine).Assembly.GetName().Version;
    public string ErrorText { get; private set; } = "";
    public string OutputBuffer { get; private set; } = "";

    public bool CreateModel(string name)
    {
        _objects.Clear();
        _model = name;
        _objects[name] = new CAObject(this, "Model", name);
        return Ok();
    }

    // Returns the model's identifier, or "" on failure.
    public string OpenModel(string path)
    {
        _objects.Clear();
        _model = null;
        if (!Read(path, false)) return "";
        if (_model == null) Fail($"'{path}' holds no Model.");
        return _model ?? "";
    }

    public bool CloseModel()
    {
        if (_model == null) return Fail("No model is open.");
        _objects.Clear();
        _model = null;
        return Ok();
    }

    public bool SaveModel(string path)
    {
        if (_model == null) return Fail("No model is open.");
        try
        {
            File.WriteAllLines(path, _objects.Values.SelectMany(o =>
                o.Attributes.Select(a => $"{a.Key}: {a.Value}").Prepend($"{o.Class} {o.Name}").Append("")));
        }
        catch (Exception e) { return Fail(e.Message); }
        return Ok();
    }

    // Reads the file's objects into the open model: merge keeps existing objects, else the file's replace them.
    public bool AddModule(string path, bool merge) => _model == null ? Fail("No model is open.") : Read(path, merge);

    public bool SendCommand(string command)
    {
        OutputBuffer = "";
        int colon = command.IndexOf(':');
        string[] words = (colon < 0 ? command : command[..colon]).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length != 2)
            return Fail($"'{command}' is not '<Class> <Ident>', '<Attribute> <Ident>' or '<Attribute> <Ident>: <value>'.");
        if (colon < 0 && Classes.Contains(words[0])) return CreateObject(words[1], words[0]) != null;
        CAObject? obj = GetObjectByName(words[1]);
        if (obj == null) return false;
        if (colon < 0) OutputBuffer = obj.GetAttribute(words[0]);
        else obj.SetAttribute(words[0], command[(colon + 1)..].Trim());
        return Ok();
    }

    public CAObject? CreateObject(string name, string cls)
    {
        if (_model == null) { Fail("No model is open."); return null; }
        if (!Classes.Contains(cls)) { Fail($"'{cls}' is not a class."); return null; }
        if (_objects.ContainsKey(name)) { Fail($"Identifier '{name}' is already in use."); return null; }
        Ok();
        return _objects[name] = new CAObject(this, cls, name);
    }

    public CAObject? GetObjectByName(string name)
    {
        if (_objects.TryGetValue(name, out CAObject? obj)) { Ok(); return obj; }
        Fail($"Unknown identifier '{name}'.");
        return null;
    }

    // The result of obj's Definition; null (ErrorText says why) when it is none of the forms this stand-in evaluates.
    internal CATable? Evaluate(CAObject obj, int depth)
    {
        string def = obj.GetAttribute("Definition").Trim();
        if (double.TryParse(def, NumberStyles.Float, CultureInfo.InvariantCulture, out double x))
        {
            Ok();
            return new CATable([], [], x);
        }
        if (def.Length > 1 && def[0] == '[' && def[^1] == ']')
        {
            string[] items = def[1..^1].Split(',');
            double[] values = new double[items.Length];
            bool numbers = true;
            for (int i = 0; i < items.Length; i++)
                numbers &= double.TryParse(items[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]);
            if (numbers)
            {
                Ok();
                return new CATable([obj.Name], [values.Cast<object>().ToArray()], values);
            }
        }
        // a chain longer than the model has objects is a cycle
        if (_objects.TryGetValue(def, out CAObject? other) && depth < _objects.Count) return Evaluate(other, depth + 1);
        Fail($"Cannot evaluate '{obj.Name}': its Definition '{def}' is not a number, a list of numbers or an identifier (without a cycle).");
        return null;
    }

    private bool Read(string path, bool merge)
    {
        if (!File.Exists(path)) return Fail($"File '{path}' not found.");
        CAObject? obj = null;
        foreach (string raw in File.ReadLines(path))
        {
            string line = raw.Trim();
            int colon = line.IndexOf(':');
            if (line.Length == 0) continue;
            if (colon > 0)
            {
                obj?.SetAttribute(line[..colon].Trim(), line[(colon + 1)..].Trim());
                continue;
            }
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length != 2) return Fail($"'{path}': '{line}' is neither '<Class> <Ident>' nor '<Attribute>: <value>'.");
            string cls = words[0];
            // the first Model read names the model; a Model added to an open one comes in as a Module
            if (cls.Equals("Model", StringComparison.OrdinalIgnoreCase))
            {
                if (_model == null) _model = words[1];
                else cls = "Module";
            }
            obj = new CAObject(this, cls, words[1]);
            if (!merge || !_objects.ContainsKey(obj.Name)) _objects[obj.Name] = obj;
        }
        return Ok();
    }

    private bool Ok()
    {
        ErrorText = "";
        return true;
    }

    private bool Fail(string error)
    {
        ErrorText = error;
        return false;
    }
}

public class CAObject
{
    private readonly CAEngine _engine;
    internal readonly OrderedDictionary<string, string> Attributes = new(StringComparer.OrdinalIgnoreCase);

    internal CAObject(CAEngine engine, string cls, string name)
    {
        _engine = engine;
        Class = cls;
        Name = name;
    }

    public string Name { get; }
    public string Class { get; }
    // Mid, Mean, Sample, ...: this stand-in's values are deterministic, so every result type gives the same.
    public short ResultType { get; set; }
    public CATable? ResultTable => _engine.Evaluate(this, 0);

    public string GetAttribute(string attribute) => Attributes.TryGetValue(attribute, out string? value) ? value : "";

    public bool SetAttribute(string attribute, string value)
    {
        Attributes[attribute] = value;
        return true;
    }
}

// A result: the names and elements of its indexes, and its data (a value, or an array with one rank per index).
public class CATable(string[] indexNames, object[][] indexElements, object data)
{
    public string[] IndexNames { get; } = indexNames;
    public object[][] IndexElements { get; } = indexElements;
    public object Data { get; } = data;
}
