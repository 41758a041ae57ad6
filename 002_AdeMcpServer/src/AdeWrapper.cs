using System.Globalization;
using System.Runtime.CompilerServices;
using ADE;

namespace AdeMcpServer;

/// <summary>
/// Drives ADE through its types (early binding) when its engine can be created so,
/// else through its COM ProgID with <c>dynamic</c> (late binding).
/// </summary>
public class AdeWrapper
{
    private const string ProgId = "ADE.CAEngine";

    private CAEngine? _engine;
    private dynamic? _com;

    public bool IsInitialized { get; private set; }
    public bool UsesEarlyBinding => _engine != null;
    public string AdeVersion => _engine != null ? _engine.Version : (string)_com!.Version;
    public string ErrorText => _engine != null ? _engine.ErrorText : (string)_com!.ErrorText;
    public string OutputBuffer => _engine != null ? _engine.OutputBuffer : (string)_com!.OutputBuffer;

    public void Initialize()
    {
        try
        {
            _engine = CreateEngine();
        }
        catch (Exception)
        {
            Type type = (OperatingSystem.IsWindows() ? Type.GetTypeFromProgID(ProgId) : null) ?? throw new InvalidOperationException($"ADE ({ProgId}) is not registered.");
            _com = Activator.CreateInstance(type);
        }
        IsInitialized = true;
    }

    // Apart, so that a missing engine assembly fails here rather than in Initialize.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static CAEngine CreateEngine() => new CAEngine();

    public bool CreateModel(string modelName) => _engine != null ? _engine.CreateModel(modelName) : (bool)_com!.CreateModel(modelName);

    /// <summary>Returns the model's identifier, or "" on failure.</summary>
    public string OpenModel(string filePath) => _engine != null ? _engine.OpenModel(filePath) : (string)_com!.OpenModel(filePath);

    public bool CloseModel() => _engine != null ? _engine.CloseModel() : (bool)_com!.CloseModel();

    public bool SaveModel(string filePath) => _engine != null ? _engine.SaveModel(filePath) : (bool)_com!.SaveModel(filePath);

    /// <summary>Returns the command's output, or its error.</summary>
    public string? ExecCommand(string command)
    {
        bool ok = _engine != null ? _engine.SendCommand(command) : (bool)_com!.SendCommand(command);
        return ok ? OutputBuffer : $"Error: {ErrorText}";
    }

    /// <summary>Returns the new object, or null on failure.</summary>
    public dynamic? CreateObject(string objName, string objType) =>
        _engine != null ? _engine.CreateObject(objName, objType) : _com!.CreateObject(objName, objType);

    /// <summary>Returns "" on success, else the error text.</summary>
    public string AddModule(string filePath, bool merge) =>
        (_engine != null ? _engine.AddModule(filePath, merge) : (bool)_com!.AddModule(filePath, merge)) ? "" : ErrorText;

    /// <summary>Returns null when the object is not found.</summary>
    public string? GetAttribute(string ident, string attribute)
    {
        if (_engine != null) return _engine.GetObjectByName(ident)?.GetAttribute(attribute);
        dynamic? obj = _com!.GetObjectByName(ident);
        return obj == null ? null : (string)obj.GetAttribute(attribute);
    }

    /// <summary>Returns false when the object is not found.</summary>
    public bool SetAttribute(string ident, string attribute, string value)
    {
        if (_engine != null) return _engine.GetObjectByName(ident)?.SetAttribute(attribute, value) ?? false;
        dynamic? obj = _com!.GetObjectByName(ident);
        return obj == null ? false : (bool)obj.SetAttribute(attribute, value);
    }

    /// <summary>The result as text, cut to maxLength (0 = no limit); null when the object is not found.</summary>
    public string? GetResult(string ident, short resultType, int maxLength)
    {
        var result = ReadResult(ident, resultType);
        if (result == null) return null;
        var (_, elements, data) = result.Value;
        string text = Format(Nest(data, elements.Select(e => e.Length).ToArray()));
        return maxLength > 0 && text.Length > maxLength ? text[..maxLength] + "..." : text;
    }

    /// <summary>The result with its indexes, cut to at most maxCells cells (0 = no limit); null when the object is not found.</summary>
    public ResultTableData? GetResultTable(string ident, short resultType, int maxCells)
    {
        var result = ReadResult(ident, resultType);
        if (result == null) return null;
        var (names, elements, data) = result.Value;
        int[] counts = elements.Select(e => e.Length).ToArray();
        if (maxCells > 0)
        {
            // keep the inner indexes whole as far as maxCells allows, then cut the outer ones
            for (int d = counts.Length - 1, left = maxCells; d >= 0; d--)
            {
                counts[d] = Math.Min(counts[d], left);
                left = Math.Max(1, left / Math.Max(1, counts[d]));
            }
        }
        return new ResultTableData
        {
            Identifier = ident,
            Indexes = names.Select((name, d) => new ResultIndex { Name = name, Values = elements[d].Take(counts[d]).ToArray() }).ToList(),
            Values = Nest(data, counts),
            Truncated = counts.Where((n, d) => n < elements[d].Length).Any()
        };
    }

    // The object's index names, index elements and data (a value, or an array with one rank per index);
    // null when the object is not found; throws with the engine's error when the result cannot be computed.
    private (string[] Names, object[][] Elements, object Data)? ReadResult(string ident, short resultType)
    {
        if (_engine != null)
        {
            CAObject? obj = _engine.GetObjectByName(ident);
            if (obj == null) return null;
            obj.ResultType = resultType;
            CATable table = obj.ResultTable ?? throw new InvalidOperationException(_engine.ErrorText);
            return (table.IndexNames, table.IndexElements, table.Data);
        }
        dynamic? com = _com!.GetObjectByName(ident);
        if (com == null) return null;
        com.ResultType = resultType;
        dynamic t = com.ResultTable ?? throw new InvalidOperationException((string)_com.ErrorText);
        return ((string[])t.IndexNames, (object[][])t.IndexElements, (object)t.Data);
    }

    // The data as nested arrays, the first counts[d] elements along each dimension d.
    private static object? Nest(object data, int[] counts, int[]? at = null, int dim = 0)
    {
        if (counts.Length == 0) return data;
        var array = (Array)data;
        at ??= new int[counts.Length];
        if (dim == counts.Length) return array.GetValue(at);
        var row = new object?[counts[dim]];
        for (int i = 0; i < row.Length; i++)
        {
            at[dim] = array.GetLowerBound(dim) + i;
            row[i] = Nest(data, counts, at, dim + 1);
        }
        return row;
    }

    private static string Format(object? value) => value is object?[] row
        ? "[" + string.Join(", ", row.Select(Format)) + "]"
        : Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
}
