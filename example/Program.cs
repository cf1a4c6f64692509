/*
 * Hosts the SystemManager view in a Windows Forms window and plays the pendant framework around
 * it: once the form is shown it installs and then activates the view, and while it closes it
 * deactivates, uninstalls and disposes it. Two buttons act on the view's selected system.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Taf;

/// <summary>
/// The start: does the pendant framework's part for the SystemManager view, and calls its public jobs.
/// </summary>
static class Program
{
  [STAThread]
  static void Main()
  {
    // ExceptionHelp.HandleException reports through Trace, so this makes those reports appear on
    // the console.
    Trace.Listeners.Add(new ConsoleTraceListener());
    Form form = new Form { ClientSize = new Size(640, 390) };
    SystemManager view = new SystemManager();
    Button activate = new Button { Text = "Activate", Location = new Point(4, 340), Width = 100 };
    Button delete = new Button { Text = "Delete", Location = new Point(110, 340), Width = 100 };
    form.Controls.AddRange(new Control[] { view, activate, delete });
    view.SelectedSystemChanged += delegate { form.Text = view.SelectedSystem; };
    activate.Click += delegate { Try(delegate { view.ActivateSystem(view.SelectedSystem); }); };
    delete.Click += delegate { Try(delegate { view.DeleteSystem(view.SelectedSystem); }); };
    form.Shown += delegate
    {
      ((ITpsViewSetup)view).Install(form, null);
      ((ITpsViewActivation)view).Activate();
    };
    // Teardown runs in the reverse order of the setup in Shown.
    form.FormClosing += delegate
    {
      ((ITpsViewActivation)view).Deactivate();
      ((ITpsViewSetup)view).Uninstall();
      view.Dispose();
    };
    Application.Run(form);
  }

  /// <summary>
  /// Any exception from the job is shown as a message box instead of escaping the Click handler.
  /// </summary>
  static void Try( MethodInvoker job )
  {
    try
    {
      job();
    }
    catch(Exception e)
    {
      MessageBox.Show(e.Message);
    }
  }
}
