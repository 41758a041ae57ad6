namespace AdeMcpServer;

/// <summary>
/// A result as the ResultTable tool returns it: values as nested arrays, one level per index (a single value when
/// the result has no index), and each index's name and values.
/// </summary>
public class ResultTableData
{
    public string Identifier { get; set; } = "";
    public List<ResultIndex> Indexes { get; set; } = new();
    public object? Values { get; set; }
    /// <summary>True when maxCells cut the result.</summary>
    public bool Truncated { get; set; }
}

public class ResultIndex
{
    public string Name { get; set; } = "";
    public object[] Values { get; set; } = [];
}
