using AdeMcpServer;

namespace AdeMcpServer.Tests;

// Each tool through AdeTools, with the real AdeWrapper over the ADE stand-in (stubs/Ade).
public class AdeToolsTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("ade-tests").FullName;
    private readonly AdeTools _tools = new(new AdeWrapper());

    public void Dispose() => Directory.Delete(_dir, true);

    private string WriteFile(string name, string text)
    {
        string path = Path.Combine(_dir, name);
        File.WriteAllText(path, text);
        return path;
    }

    // A model M with X (a number) and L (a list).
    private void CreateModelWithObjects()
    {
        _tools.CreateModel("M");
        _tools.ExecCommand("Variable X");
        _tools.ExecCommand("Definition X: 2.5");
        _tools.ExecCommand("Variable L");
        _tools.ExecCommand("Definition L: [1, 2, 3]");
    }

    [Fact]
    public void GetVersion_SaysEarlyBinding() =>
        Assert.EndsWith("(binding: early)", _tools.GetVersion());

    [Fact]
    public void CreateModel_CreatesIt()
    {
        Assert.Equal("Model 'M' created successfully.", _tools.CreateModel("M"));
        Assert.Equal("", _tools.GetAttribute("M", "Title"));
    }

    [Fact]
    public void OpenModel_ReadsFile()
    {
        string path = WriteFile("m.ana", "Model Demo\nTitle: A demo\n\nVariable X\nDefinition: 4\n");
        Assert.Contains("\"modelIdentifier\":\"Demo\"", _tools.OpenModel(path));
        Assert.Equal("4", _tools.Result("X"));
    }

    [Fact]
    public void OpenModel_MissingFile_ReportsIt()
    {
        string result = _tools.OpenModel(Path.Combine(_dir, "none.ana"));
        Assert.Contains("\"success\":false", result);
        Assert.Contains("not found", result);
    }

    [Fact]
    public void ExecCommand_CreatesSetsAndPrints()
    {
        _tools.CreateModel("M");
        Assert.Equal("", _tools.ExecCommand("Variable X"));
        Assert.Equal("", _tools.ExecCommand("Title X: Price"));
        Assert.Equal("Price", _tools.ExecCommand("Title X"));
    }

    [Fact]
    public void ExecCommand_UnknownIdentifier_ReportsIt()
    {
        _tools.CreateModel("M");
        Assert.Equal("Error: Unknown identifier 'Nope'.", _tools.ExecCommand("Definition Nope"));
    }

    [Fact]
    public void CloseModel_ClosesOnlyAnOpenModel()
    {
        _tools.CreateModel("M");
        Assert.Equal("Model closed successfully.", _tools.CloseModel());
        Assert.Equal("Failed to close model. Error: No model is open.", _tools.CloseModel());
    }

    [Fact]
    public void CreateObject_RefusesAnIdentifierInUse()
    {
        _tools.CreateModel("M");
        Assert.Equal("Object 'X' of type 'Decision' created successfully.", _tools.CreateObject("X", "Decision"));
        Assert.Equal("Failed to create object 'X'. Error: Identifier 'X' is already in use.", _tools.CreateObject("X", "Chance"));
    }

    [Fact]
    public void SaveModel_SavedModelOpensAgain()
    {
        CreateModelWithObjects();
        string path = Path.Combine(_dir, "saved.ana");
        Assert.Equal($"Model saved successfully to '{path}'.", _tools.SaveModel(path));
        _tools.CloseModel();
        Assert.Contains("\"modelIdentifier\":\"M\"", _tools.OpenModel(path));
        Assert.Equal("[1, 2, 3]", _tools.Result("L"));
    }

    [Fact]
    public void AddModule_MergeKeepsExistingObjects()
    {
        CreateModelWithObjects();
        string path = WriteFile("mod.ana", "Module Mod\n\nVariable X\nDefinition: 7\n\nVariable Y\nDefinition: X\n");
        Assert.Equal($"Module '{path}' added successfully (merge=True).", _tools.AddModule(path, true));
        Assert.Equal("2.5", _tools.Result("X"));
        Assert.Equal("2.5", _tools.Result("Y"));
    }

    [Fact]
    public void AddModule_MissingFile_ReportsIt()
    {
        _tools.CreateModel("M");
        string path = Path.Combine(_dir, "none.ana");
        Assert.Equal($"File '{path}' not found.", _tools.AddModule(path));
    }

    [Fact]
    public void GetAttribute_UnknownIdentifier_ReportsIt() =>
        Assert.Equal("Object 'Nope' not found.", _tools.GetAttribute("Nope", "Definition"));

    [Fact]
    public void SetAttribute_SetsIt()
    {
        CreateModelWithObjects();
        Assert.Equal("Attribute 'Definition' set to 'L' on object 'X'.", _tools.SetAttribute("X", "Definition", "L"));
        Assert.Equal("L", _tools.GetAttribute("X", "Definition"));
        Assert.Equal("Object 'Nope' not found.", _tools.SetAttribute("Nope", "Definition", "1"));
    }

    [Fact]
    public void Result_CutsToMaxLength()
    {
        CreateModelWithObjects();
        Assert.Equal("2.5", _tools.Result("X"));
        Assert.Equal("[1, 2...", _tools.Result("L", maxLength: 5));
    }

    [Fact]
    public void Result_DefinitionNotEvaluable_ReportsIt()
    {
        CreateModelWithObjects();
        _tools.SetAttribute("X", "Definition", "Nope + 1");
        Assert.StartsWith("Exception getting result: Cannot evaluate 'X'", _tools.Result("X"));
    }

    [Fact]
    public void ResultTable_ListIsIndexedByItsObject()
    {
        CreateModelWithObjects();
        var table = System.Text.Json.JsonDocument.Parse(_tools.ResultTable("L", maxCells: 2)).RootElement;
        Assert.Equal("L", table.GetProperty("indexes")[0].GetProperty("name").GetString());
        Assert.Equal("[1,2]", table.GetProperty("values").GetRawText().Replace(" ", "").Replace("\n", "").Replace("\r", ""));
        Assert.True(table.GetProperty("truncated").GetBoolean());
    }
}
