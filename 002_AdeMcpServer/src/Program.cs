/*
 * Exposes an Analytica engine wrapper as MCP tools that a client reaches over stdin and stdout.
 * Program builds a generic host, registers one AdeWrapper for the whole container, and has the MCP
 * server find AdeTools through its attributes. Each tool passes its arguments to that shared
 * wrapper and turns the outcome into a string: plain text for most tools, JSON for OpenModel and
 * ResultTable. Tools catch exceptions and return their message as text, so a failed call still
 * sends the client a reply instead of faulting the request.
 */
using ModelContextProtocol.Server;
using System.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace AdeMcpServer;

/// <summary>
/// Defines the tools exposed by the MCP server.
/// </summary>
[McpServerToolType]
public class AdeTools
{
    /// <summary>
    /// Holds the wrapper instance resolved from the container; every AdeTools instance gets the
    /// same one, so an open model and its state carry over between tool calls.
    /// </summary>
    private readonly AdeWrapper _ade;

    public AdeTools(AdeWrapper ade)
    {
        _ade = ade;
        // Only the first AdeTools constructed on a fresh wrapper calls Initialize; any later
        // instance sees IsInitialized set and skips it.
        if (!_ade.IsInitialized)
        {
            _ade.Initialize();
        }
    }

    /// <summary>
    /// Returns the version of the ADE component being used.
    /// </summary>
    [McpServerTool(Name = "GetVersion")]
    [Description("Returns the ADE version this MCP server is using.")]
    public string GetVersion()
    {
        // Reports which binding the wrapper chose, for example "ADE version: X (binding: early)"
        // when UsesEarlyBinding is true and "late/dynamic" otherwise.
        return $"ADE version: {_ade.AdeVersion} (binding: {(_ade.UsesEarlyBinding ? "early" : "late/dynamic")})";
    }

    /// <summary>
    /// Creates a new Analytica model with the given name.
    /// </summary>
    [McpServerTool(Name = "CreateModel")]
    [Description("Creates a new Analytica model with the specified name.")]
    public string CreateModel(
        [Description("The name for the new model")] string modelName)
    {
        try
        {
            bool result = _ade.CreateModel(modelName);
            // ErrorText is read only after a false return, so the message reflects whatever the
            // wrapper recorded for this failed call.
            return result ? $"Model '{modelName}' created successfully." : $"Failed to create model '{modelName}'. Error: {_ade.ErrorText}";
        }
        catch (Exception ex)
        {
            return $"Exception creating model: {ex.Message}";
        }
    }

    /// <summary>
    /// Opens a model from a file path.
    /// </summary>
    [McpServerTool(Name = "OpenModel")]
    [Description("Opens an existing Analytica model from a file path. If successful, returns model's identifier.")]
    public string OpenModel(
        [Description("Full path to the .ana model file")] string filePath)
    {
        try
        {
            string modelId = _ade.OpenModel(filePath);
            // An empty identifier from the wrapper means the open failed; any other string is
            // taken as the opened model's identifier.
            if (modelId != "")
            {
                // No naming policy is set, so the JSON keys keep their C# names, for example
                // {"success":true,"modelIdentifier":"M1","filePath":"C:\\m.ana"}.
                var outcome = new { success = true, modelIdentifier = modelId, filePath };
                return System.Text.Json.JsonSerializer.Serialize(outcome);
            }
            else
            {
                // On failure both the error text and the engine's output buffer are returned,
                // since the buffer can hold messages printed during the load.
                var errors = new { success = false, errorString = _ade.ErrorText, output = _ade.OutputBuffer};
                return System.Text.Json.JsonSerializer.Serialize(errors);
            }
        }
        catch (Exception ex)
        {
            // Exception replies carry the message under "error", while a failed open in the branch
            // above uses "errorString" and "output", so a client reading failures has to check
            // both shapes.
            var errorResult = new { success = false, error = ex.Message };
            return System.Text.Json.JsonSerializer.Serialize(errorResult);
        }
    }

    /// <summary>
    /// Executes an Analytica script command.
    /// </summary>
    [McpServerTool(Name = "ExecCommand")]
    [Description("Executes an Analytica typescript command and returns the output.")]
    public string ExecCommand(
        [Description("The Analytica typescript command to execute")] string command)
    {
        try
        {
            string? output = _ade.ExecCommand(command);
            // A null output from the wrapper becomes an empty string, so the client always gets a
            // string.
            return output ?? string.Empty;
        }
        catch (Exception ex)
        {
            return $"Exception executing command: {ex.Message}";
        }
    }

    /// <summary>
    /// Closes the currently open model.
    /// </summary>
    [McpServerTool(Name = "CloseModel")]
    [Description("Closes the currently open Analytica model.")]
    public string CloseModel()
    {
        try
        {
            bool result = _ade.CloseModel();
            return result ? "Model closed successfully." : $"Failed to close model. Error: {_ade.ErrorText}";
        }
        catch (Exception ex)
        {
            return $"Exception closing model: {ex.Message}";
        }
    }

    /// <summary>
    /// Creates a new object in the current model.
    /// </summary>
    [McpServerTool(Name = "CreateObject")]
    [Description("Creates a new Analytica object in the current model.")]    
    public string CreateObject(
        [Description("The identifier name for the new object")] string objName,
        [Description("The type of object to create (e.g., 'Variable', 'Index', 'Module', 'Chance', 'Decision', 'Objective', 'Constant', 'Constraint', 'Determ', 'Text', 'Picture', 'Button', 'Form')")] string objType)
    {
        try
        {
            // The wrapper returns a dynamic engine object; only null versus non-null is checked
            // here, and the object itself is not used further.
            dynamic? result = _ade.CreateObject(objName, objType);
            
            if (result != null)
            {
                return $"Object '{objName}' of type '{objType}' created successfully.";
            }
            else
            {
                return $"Failed to create object '{objName}'. Error: {_ade.ErrorText}";
            }
        }
        catch (Exception ex)
        {
            return $"Exception creating object: {ex.Message}";
        }
    }

    /// <summary>
    /// Saves the current model to a file.
    /// </summary>
    [McpServerTool(Name = "SaveModel")]
    [Description("Saves the current Analytica model to a file.")]
    public string SaveModel(
        [Description("Full path where the model should be saved (.ana extension)")] string filePath)
    {
        try
        {
            bool result = _ade.SaveModel(filePath);
            return result ? $"Model saved successfully to '{filePath}'." : $"Failed to save model to '{filePath}'. Error: {_ade.ErrorText}";
        }
        catch (Exception ex)
        {
            return $"Exception saving model: {ex.Message}";
        }
    }

    /// <summary>
    /// Adds a module to the current model.
    /// </summary>
    [McpServerTool(Name = "AddModule")]
    [Description("Adds a filed module to the current model.")]
    public string AddModule(
        [Description("Full path to the module file (.ana)")] string filePath,
        [Description("If true, merges into existing module; if false, replaces")] bool merge = false)
    {
        try
        {
            string result = _ade.AddModule(filePath, merge);
            // Here an empty or null string means success, and any other text from the wrapper is
            // passed back unchanged as the failure message.
            return string.IsNullOrEmpty(result) ? $"Module '{filePath}' added successfully (merge={merge})." : result;
        }
        catch (Exception ex)
        {
            return $"Exception adding module: {ex.Message}";
        }
    }

    /// <summary>
    /// Gets an attribute value from an object.
    /// </summary>
    [McpServerTool(Name = "GetAttribute")]
    [Description("Gets an attribute value from an Analytica object.")]
    public string GetAttribute(
        [Description("The identifier of the object")] string ident,
        [Description("The attribute name to retrieve (e.g., 'Definition', 'Title', 'Description', 'Units')")] string attribute)
    {
        try
        {
            string? value = _ade.GetAttribute(ident, attribute);

            // Any null from the wrapper is reported as a missing object, whatever the underlying
            // reason was.
            if (value != null)
            {
                return value;
            }
            else
            {
                return $"Object '{ident}' not found.";
            }
        }
        catch (Exception ex)
        {
            return $"Exception getting attribute: {ex.Message}";
        }
    }

    /// <summary>
    /// Sets an attribute value on an object.
    /// </summary>
    [McpServerTool(Name = "SetAttribute")]
    [Description("Sets an attribute value on an Analytica object.")]
    public string SetAttribute(
        [Description("The identifier of the object")] string ident,
        [Description("The attribute name to set (e.g., 'Definition', 'Title', 'Description', 'Units')")] string attribute,
        [Description("The value to set")] string value)
    {
        try
        {
            bool result = _ade.SetAttribute(ident, attribute, value);

            // A false return is likewise reported as "not found", even if the object exists and
            // the set itself failed.
            if (result)
            {
                return $"Attribute '{attribute}' set to '{value}' on object '{ident}'.";
            }
            else
            {
                return $"Object '{ident}' not found.";
            }
        }
        catch (Exception ex)
        {
            return $"Exception setting attribute: {ex.Message}";
        }
    }

    /// <summary>
    /// Gets the result of an object.
    /// Returns formatted text representation of the computed result.
    /// </summary>
    [McpServerTool(Name = "Result")]
    [Description("Gets the computed result of an Analytica object.")]
    public string Result(
        [Description("The identifier of the object")] string ident,
        [Description("Result type: 0=Mid (default), 1=Mean, 2=Sample, 3=Statistics, 4=PDF, 5=CDF")] short resultType = 0,
        [Description("Maximum length of result string (0 = no limit). Long results will be truncated.")] int maxLength = 0)
    {
        try
        {
            // resultType and maxLength go to the wrapper unchanged; per the parameter
            // descriptions, 0 selects the Mid result and a maxLength of 0 means no truncation.
            string? result = _ade.GetResult(ident, resultType, maxLength);

            if (result != null)
            {
                return result;
            }
            else
            {
                return $"Object '{ident}' not found.";
            }
        }
        catch (Exception ex)
        {
            return $"Exception getting result: {ex.Message}";
        }
    }

    /// <summary>
    /// Gets the result of an object as a structured table with index information.
    /// Returns indented camel-case JSON.
    /// </summary>
    [McpServerTool(Name = "ResultTable")]
    [Description("Gets the computed result of an Analytica object as a structured JSON table with index information. Returns nested arrays matching the dimensionality, plus index names and values.")]
    public string ResultTable(
        [Description("The identifier of the object")] string ident,
        [Description("Result type: 0=Mid (default), 1=Mean, 2=Sample, 3=Statistics, 4=PDF, 5=CDF")] short resultType = 0,
        [Description("Maximum number of cells to return (0 = no limit).")] int maxCells = 0)
    {
        try
        {
            ResultTableData? result = _ade.GetResultTable(ident, resultType, maxCells);

            if (result != null)
            {
                // Indented, camel-cased output turns property names such as IndexNames into
                // indexNames in the returned JSON.
                var options = new System.Text.Json.JsonSerializerOptions
                {
                    WriteIndented = true,
                    PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase
                };
                return System.Text.Json.JsonSerializer.Serialize(result, options);
            }
            else
            {
                return $"Object '{ident}' not found.";
            }
        }
        catch (Exception ex)
        {
            return $"Exception getting result table: {ex.Message}";
        }
    }
}

public static class Program
{
    public static async Task Main(string[] args)
    {
        // The logging setup below sends console logs of every level, from Trace up, to standard
        // error, leaving standard output for the protocol.
        var builder = Host.CreateApplicationBuilder(args);
        // stdout carries the protocol
        builder.Logging.AddConsole(options => options.LogToStandardErrorThreshold = LogLevel.Trace);
        // Registered as a singleton, so one wrapper, and the one engine session it holds, serves
        // every tool call for the life of the host.
        builder.Services.AddSingleton<AdeWrapper>();
        // The stdio transport reads requests from standard input; WithToolsFromAssembly scans this
        // assembly for McpServerToolType classes such as AdeTools and publishes their
        // McpServerTool methods under the given names.
        builder.Services.AddMcpServer().WithStdioServerTransport().WithToolsFromAssembly();
        // Runs until the host is stopped, serving tool requests for that whole time.
        await builder.Build().RunAsync();
    }
}
