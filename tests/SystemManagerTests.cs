using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Taf;
using Xunit;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;

/// <summary>The view in a shown Form, installed as the framework does, on controller folders written here.</summary>
public class SystemManagerTests : IDisposable
{
  /// <summary>
  /// xUnit builds a new instance for each test, so each test gets its own folder, which Dispose
  /// deletes.
  /// </summary>
  private readonly string _root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
  private readonly Form _form = new Form();
  private readonly SystemManager _view = new SystemManager();

  public void Dispose()
  {
    _form.Dispose();
    // Every test calls WriteController, so the folder exists here.
    Directory.Delete(_root, true);
  }

  /// <summary>Systems A (running), B (chosen next) and C; the first controller module follows a drive module.</summary>
  private void WriteController( string type )
  {
    string folder = Path.Combine(_root, type);
    // The settings file makes A the running system and B the one the next restart starts.
    File.WriteAllText(Path.Combine(Directory.CreateDirectory(folder).FullName, "controller.txt"),
      "type=" + type + "\nsystem=A\nselected=B\n");
    for(int i = 0; i < 3; i++)
    {
      string sys = "ABC".Substring(i, 1);
      File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "systems", sys)).FullName, "system.txt"),
        "version=6.1.2." + i + "\nbuildtag=T" + sys + "\nmodule=Drive\noption=Drive" + sys + "\nmodule=Controller\noption=Opt" + sys +
        "\nsuboption=Sub" + sys + "\noption=Two" + sys + "\nmodule=Controller\noption=Other" + sys + "\n");
    }
    // This is process-wide, and it is read when a Controller is constructed, so a controller built
    // before a later call keeps the earlier folder.
    Environment.SetEnvironmentVariable("DCL_CONTROLLER", folder);
  }

  private ListView Install()
  {
    _form.Controls.Add(_view);
    _form.Show();
    ((ITpsViewSetup)_view).Install(_form, null);
    // Handles the pending window messages before the list is read.
    Application.DoEvents();
    return (ListView)_view.Controls[0];
  }

  private string Text()
  {
    return _view.Controls[1].Text;
  }

  private static string[] Names( ListView list )
  {
    return list.Items.Cast<System.Windows.Forms.ListViewItem>().Select(i => i.Text).ToArray();
  }

  [Fact]
  public void InstallListsSystemsMarksActiveOnesAndShowsRunningOne()
  {
    WriteController("Real");
    ListView list = Install();
    Assert.Equal(new[] { "A", "B", "C" }, Names(list));
    // Rows for A (running) and B (selected) expect image 0, and C expects image 1.
    Assert.Equal(new[] { 0, 0, 1 }, list.Items.Cast<System.Windows.Forms.ListViewItem>().Select(i => i.ImageIndex));
    Assert.Equal("A", _view.SelectedSystem);
    Assert.Contains(":\n     6.1.2.0 TA\n\n", Text());
    Assert.Contains("Options:\n     OptA\n          - SubA\n     TwoA\n     ", Text());
    Assert.DoesNotContain("Drive", Text());
    Assert.DoesNotContain("Other", Text());
  }

  [Fact]
  public void SelectingShowsThatSystemsInfoAndNoneShowsDefaultText()
  {
    WriteController("Real");
    ListView list = Install();
    int changed = 0;
    _view.SelectedSystemChanged += delegate { changed++; };
    list.Items[2].Selected = true;
    Assert.True(changed > 0);
    Assert.Equal("C", _view.SelectedSystem);
    Assert.Contains(":\n      6.1.2.2 TC\n\n", Text());
    Assert.Contains("OptC", Text());
    list.Items[2].Selected = false;
    // Clearing the selection gives an empty name and the default text from the resource key
    // SYSTEM_TXT_SELECT.
    Assert.Equal("", _view.SelectedSystem);
    Assert.Equal(new TpsResourceManager().GetString("SYSTEM_TXT_SELECT"), Text());
  }

  [Fact]
  public void VirtualManagementControllerListsNothing()
  {
    WriteController("VirtualMgmtSystem");
    // A VirtualMgmtSystem controller is expected to give no rows.
    Assert.Empty(Install().Items);
    Assert.Equal(new TpsResourceManager().GetString("SYSTEM_TXT_SELECT"), Text());
  }

  [Fact]
  public void ThrowingListenerIsReportedAndListIsFilled()
  {
    WriteController("Real");
    StringWriter trace = new StringWriter();
    TextWriterTraceListener listener = new TextWriterTraceListener(trace);
    Trace.Listeners.Add(listener);
    try
    {
      _view.SelectedSystemChanged += delegate { throw new InvalidOperationException("listener failed"); };
      Assert.Equal(3, Install().Items.Count);
      // The view is expected to catch the listener's exception and report it in HandleException's
      // "Type.Method failed: message" form, while still filling all three rows.
      Assert.Contains("OnSelectedSystemChanged failed: listener failed", trace.ToString());
    }
    finally
    {
      // Trace.Listeners is shared by the process, so the listener is removed even if an assert
      // fails.
      Trace.Listeners.Remove(listener);
    }
  }

  [Fact]
  public void DeleteSystemRemovesFolderAndRow()
  {
    WriteController("Real");
    ListView list = Install();
    _view.DeleteSystem("C");
    Assert.False(Directory.Exists(Path.Combine(_root, "Real", "systems", "C")));
    Application.DoEvents();
    Assert.Equal(new[] { "A", "B" }, Names(list));
    // An empty name, meaning no selection, is expected not to throw.
    _view.DeleteSystem("");
    // An unknown name is expected to come back wrapped as by GenerateException: the message names
    // DeleteSystem, and the inner exception is the stub's ArgumentException.
    Exception e = Assert.Throws<Exception>(() => _view.DeleteSystem("Z"));
    Assert.Contains("DeleteSystem", e.Message);
    Assert.IsType<ArgumentException>(e.InnerException);
  }

  [Fact]
  public void ActivateSystemMakesItTheRunningOne()
  {
    WriteController("Real");
    Install();
    _view.ActivateSystem("C");
    Assert.Equal("C", new Controller().SystemName);
    // Unlike DeleteSystem, the ArgumentException is expected here unwrapped.
    Assert.Throws<ArgumentException>(() => _view.ActivateSystem("Z"));
  }

  [Fact]
  public void HandedInControllerIsUsedAndNotDisposed()
  {
    WriteController("Real");
    Controller controller = new Controller();
    // DCL_CONTROLLER now names a controller with no rows, so three rows prove that Init's
    // controller, which still reads the Real folder, is used.
    WriteController("VirtualMgmtSystem");
    _view.Init(controller);
    Assert.Equal(3, Install().Items.Count);
    _view.Dispose();
    // The stub throws ObjectDisposedException once disposed, so this read shows the view left the
    // handed-in controller open.
    Assert.Equal("A", controller.SystemName);
  }
}
