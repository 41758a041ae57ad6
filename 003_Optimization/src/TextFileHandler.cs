using System;
using System.IO;
namespace Optimization
{
internal class TextFileHandler
{
  private bool useConsole;
  private string fileName;
  private int accessMode;
  private StreamWriter writer;
  private StreamReader reader;
  private bool fileExists;
  internal const int ModeWrite = 1;

  internal const int ModeAppend = 2;

  internal const int ModeRead = 3;

  internal TextFileHandler(string fileName, int AccessMode)
  {
    useConsole = false;
    this.fileName = fileName;
    accessMode = AccessMode;
    Open();
  }

  internal TextFileHandler()
  {
    useConsole = true;
  }

  /// <summary>
  /// Opens the file using the specified file attributes (mode, access).
  /// </summary>
  /// <returns> true if the file was successfully opened, and false otherwise </returns>
  internal virtual bool Open()
  {
    if (useConsole)
    {
      return true;
    }
    else if (accessMode < ModeWrite || accessMode > ModeRead)
    {
      return false;
    }

    try
    {
      FileInfo f = new FileInfo(fileName);
      if (accessMode == ModeRead)
      {
        // Open mode
        if (f.Exists)
        {
          fileExists = true;
          reader = new StreamReader(fileName);
        }
      }
      else if (accessMode == ModeWrite)
      {
        // Create mode
        writer = new StreamWriter(fileName);
      }
      else
      {
        // Append mode
        writer = new StreamWriter(fileName, true);
      }
      return true;
    }
    catch (IOException)
    {
      System.Console.Out.WriteLine("File Not Found " + fileName);
      return false;
    }
  }

  /// <summary>
  /// Closes the managed file.
  /// </summary>
  internal virtual void Close()
  {
    if (useConsole)
    {
      return;
    }
    if (accessMode == ModeRead)
    {
      // Open mode
      if (reader != null)
      {
        try
        {
          reader.Close();
        }
        catch (IOException ex)
        {
          System.Console.Out.WriteLine(ex.StackTrace);
        }
      }
    }
    else if (accessMode == ModeWrite || accessMode == ModeAppend)
    {
      // Create or Append mode
      if (writer != null)
      {
        writer.Close();
      }
    }
  }

  internal bool FileExists()
  {
    return fileExists;
  }

  /// <summary>
  /// Reads the next line in the file.
  /// </summary>
  internal virtual string ReadLine()
  {
    try
    {
      return reader.ReadLine();
    }
    catch (IOException ex)
    {
      System.Console.Out.WriteLine(ex.StackTrace);
      return null;
    }
    catch (Exception ex)
    {
      System.Console.Out.WriteLine(ex.StackTrace);
      return null;
    }
  }

  internal virtual void Write(string str)
  {
    if (useConsole)
    {
      System.Console.Write(str);
      return;
    }
    if (writer != null)
    {
      // Create or Append mode
      writer.Write(str);
      writer.Flush();
    }
  }

  internal virtual void WriteLine(string str)
  {
    if (useConsole)
    {
      System.Console.WriteLine(str);
      return;
    }
    if (writer != null)
    {
      // Create or Append mode
      writer.WriteLine(str);
      writer.Flush();
    }
  }

  internal virtual void Write(double arg)
  {
    if (useConsole)
    {
      System.Console.Write(arg);
      return;
    }
    if (writer != null)
    {
      // Create or Append mode
      writer.Write(arg);
      writer.Flush();
    }
  }

  internal virtual void WriteLine(double arg)
  {
    if (useConsole)
    {
      System.Console.WriteLine(arg);
      return;
    }
    if (writer != null)
    {
      // Create or Append mode
      writer.WriteLine(arg);
      writer.Flush();
    }
  }

  internal virtual void Write(int arg)
  {
    if (useConsole)
    {
      System.Console.Write(arg);
      return;
    }
    if (writer != null)
    {
      // Create or Append mode
      writer.Write(arg);
      writer.Flush();
    }
  }

  internal virtual void WriteLine(int arg)
  {
    if (useConsole)
    {
      Console.WriteLine(arg);
      return;
    }
    if (writer != null)
    {
      // Create or Append mode
      writer.WriteLine(arg);
      writer.Flush();
    }
  }

  /// <summary>
  /// Deletes a file from disk.
  /// </summary>
  internal static void DeleteFile(string filePath)
  {
    File.Delete(filePath);
  }

  /// <summary>
  /// Create a directory (and any parent directories as needed).
  /// </summary>
  internal static void EnsureDirectory(string dirPath)
  {
    if (Directory.Exists(dirPath))
    {
      return;
    }
    Directory.CreateDirectory(dirPath);
  }
}
}
