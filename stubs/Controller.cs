// Stand-in for the robot controller, a device that is absent here. It works on a folder that plays the
// controller's storage: DCL_CONTROLLER, else "controller" beside the running program (README.md).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DRAVEVIO.Robotics
{
  internal static class KeyValueFile
  {
    /// <summary>The key=value lines of a file, in file order.</summary>
    public static List<string[]> Read( string file )
    {
      return File.ReadAllLines(file).Where(l => l.Contains("=")).Select(l => l.Split(new[] { '=' }, 2)).ToList();
    }

    public static string Value( List<string[]> pairs, string key )
    {
      return pairs.First(p => p[0] == key)[1];
    }
  }
}

namespace DRAVEVIO.Robotics.Dcl
{
  public enum ControllerType { Real, Virtual, VirtualMgmtSystem }

  public class Controller : IDisposable
  {
    public enum RestartModeType { Warm }

    private string _folder = Folder;

    internal static string Folder
    {
      get
      {
        return Environment.GetEnvironmentVariable("DCL_CONTROLLER")
          ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "controller");
      }
    }

    /// <summary>The controller's folder; throws once disposed, as a closed connection would.</summary>
    private string Dir
    {
      get
      {
        if(_folder == null)
          throw new ObjectDisposedException("Controller");
        return _folder;
      }
    }

    private string Settings
    {
      get { return Path.Combine(Dir, "controller.txt"); }
    }

    public ControllerType Type
    {
      get { return (ControllerType)Enum.Parse(typeof(ControllerType), Read("type")); }
    }

    /// <summary>The running system.</summary>
    public string SystemName
    {
      get { return Read("system"); }
    }

    /// <summary>The system that the next restart starts.</summary>
    public string SelectedSystem
    {
      get { return Read("selected"); }
      set
      {
        SystemFolder(value);
        Write("selected", value);
      }
    }

    public string[] InstalledSystems
    {
      get
      {
        return Directory.GetDirectories(Path.Combine(Dir, "systems"))
          .Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
      }
    }

    public string VersionName
    {
      get
      {
        List<string[]> info = KeyValueFile.Read(Path.Combine(SystemFolder(SystemName), "system.txt"));
        return KeyValueFile.Value(info, "version") + " " + KeyValueFile.Value(info, "buildtag");
      }
    }

    public void DeleteSystem( string name )
    {
      string folder = SystemFolder(name);
      if(name == SystemName)
        throw new InvalidOperationException("The running system cannot be deleted: " + name);
      Directory.Delete(folder, true);
    }

    /// <summary>The chosen system becomes the running one.</summary>
    public void Restart( RestartModeType mode )
    {
      Write("system", SelectedSystem);
    }

    public void Dispose()
    {
      _folder = null;
    }

    /// <summary>The folder of an installed system; throws for one that is not installed.</summary>
    private string SystemFolder( string name )
    {
      if(Array.IndexOf(InstalledSystems, name) < 0)
        throw new ArgumentException("System not installed: " + name);
      return Path.Combine(Dir, "systems", name);
    }

    private string Read( string key )
    {
      return KeyValueFile.Value(KeyValueFile.Read(Settings), key);
    }

    private void Write( string key, string value )
    {
      File.WriteAllLines(Settings, KeyValueFile.Read(Settings).Where(p => p[0] != key)
        .Select(p => p[0] + "=" + p[1]).Concat(new[] { key + "=" + value }));
    }
  }
}

namespace DRAVEVIO.Robotics.Dcl.SystemInfo
{
  public enum ModuleType { Controller, Drive }

  public class Option
  {
    public string Name { get; set; }
    public List<Option> SubOptions { get; } = new List<Option>();
  }

  public class Module
  {
    public List<Option> Options { get; } = new List<Option>();
  }

  /// <summary>Reads systems/NAME/system.txt of the controller's folder.</summary>
  public class SystemInfoEx : IDisposable
  {
    private readonly string _folder = Controller.Folder;
    private string _name;
    private List<string[]> _info;

    public string Name
    {
      get { return _name; }
      set
      {
        _info = KeyValueFile.Read(Path.Combine(_folder, "systems", value, "system.txt"));
        _name = value;
      }
    }

    public int Major { get { return Version(0); } }
    public int Minor { get { return Version(1); } }
    public int Revision { get { return Version(2); } }
    public int SubRevision { get { return Version(3); } }
    public string BuildTag { get { return KeyValueFile.Value(_info, "buildtag"); } }

    /// <summary>The modules of that type, in file order, each with its options and their sub-options.</summary>
    public Module[] GetInstalledModules( ModuleType type )
    {
      List<Module> modules = new List<Module>();
      Module module = null;
      foreach(string[] p in _info)
      {
        if(p[0] == "module")
        {
          module = p[1] == type.ToString() ? new Module() : null;
          if(module != null)
            modules.Add(module);
        }
        else if(module != null && p[0] == "option")
          module.Options.Add(new Option { Name = p[1] });
        else if(module != null && p[0] == "suboption")
          module.Options.Last().SubOptions.Add(new Option { Name = p[1] });
      }
      return modules.ToArray();
    }

    public void Dispose()
    {
      _info = null;
    }

    private int Version( int part )
    {
      return int.Parse(KeyValueFile.Value(_info, "version").Split('.')[part]);
    }
  }
}
